/*
 * Builds the request for a static map image from map options, marker groups and an optional path.
 * GetUrl starts the query with either a center and zoom or a visible view point. It then appends
 * the marker parameters from ParseMarkers and the styled, encoded path from ParsePath. Image size,
 * format and map type are kept in a separate string, and both strings are passed to
 * Request.CreateUrl.
 */
using System;
using System.Collections.Generic;
using _Map = Renvaren.Location.Services.Map.GeoMap;
using Renvaren.Location.Services.GeoRoute;
using Renvaren.Location.Services.Map;

namespace Renvaren.Location.Services.Internals.Google
{
	static class Map
	{

		// http://code.google.com/apis/maps/documentation/webservices/#StaticMaps
		// http://maps.google.com/staticmap?center=<center>&zoom=<zoom>&size=<w>x<h>&markers=color:name|label:L|lat,lng
    public static string GetUrl(_Map.MapOptions Options, List<GeoMapMarkers> markers, GeoMapPath path)
    {
       string url = string.Empty;
       // MapType.None and ImageFormat.None leave those parameters out. For example, a 640 by 480
       // image gives "&size=640x480", followed by "&format=" and the enum member's name when a
       // format is set.
       string size = string.Format("&size={0}x{1}", Options.ImageSize.Width, Options.ImageSize.Height);

        if (Options.Format != ImageFormat.None)
            size += "&format=" + Options.Format.ToString();

        if (Options.MapType != MapType.None)
            size += "&maptype=" + Options.MapType.ToString();

        // A center takes precedence over ViewPoint. A center that is neither a GeoPoint nor an
        // Address adds nothing, and in that case the view point is not used either.
        if (Options.Center != null)
        {
            if (Options.Center is GeoPoint)
            {
                url = string.Format("center={0}&zoom={1}",
                    ((GeoPoint)Options.Center).ToString(eGPSFormat.URL, ","),
                    Options.Zoom);
            }
            else if (Options.Center is Address)
            {
                url = string.Format("center={0}&zoom={1}",
                    ((Address)Options.Center).ToUrl(eServiceProvider.Google),
                    Options.Zoom);
            }
        }  
        else if (Options.ViewPoint != null)
        {
         url = string.Format("visible={0}",Options.ViewPoint.ToString());
        }
        string origmarkers;
        if (markers != null)
        {
            origmarkers = ParseMarkers(markers);
            if (!string.IsNullOrEmpty(origmarkers))
            {
                // A separator is added only between non-empty parts; the strings from ParseMarkers
                // and ParsePath already begin with "&".
                if (!string.IsNullOrEmpty(url) && !origmarkers.StartsWith("&"))
                    url += "&";

                url += origmarkers;
            }
        }

        string orgpath;
        if (path != null)
        {
            orgpath = ParsePath(path);
            if (!string.IsNullOrEmpty(orgpath))
            {
                if (!string.IsNullOrEmpty(url) && !orgpath.StartsWith("&"))
                    url += "&";

                url += orgpath;
            }
        }

        return Request.CreateUrl("staticmap", url, size);
    }

    /// <summary>
    /// Emits one markers parameter for each group that has Points: style options first, each ending
    /// in "|", then the points joined by "|". Example: a red group with no size, labelled "A", with
    /// two points gives "&amp;markers=color:0xFF0000|label:A|p1|p2". Groups with null Points are
    /// skipped.
    /// </summary>
    private static string ParseMarkers(List<GeoMapMarkers> markers)
    {
        string urlvalue = "";

        foreach (GeoMapMarkers marker in markers)
        {
            if (marker.Points != null)
            {
                string longmarker = "";

                if (marker.MarkerSize != MarkerSize.None)
                    longmarker += string.Format("size:{0}|", marker.MarkerSize.ToString());

                if (marker.HasColor())
                    longmarker += string.Format("color:0x{0}{1}{2}|",
                            marker.Color.R.ToString("X2"),
                            marker.Color.G.ToString("X2"),
                            marker.Color.B.ToString("X2"));

                // An icon URL takes precedence; a label is used only when there is no icon, and
                // only its first character counts.
                if (!string.IsNullOrEmpty(marker.IconUrl))
                    longmarker += string.Format("icon:{0}|", Uri.EscapeUriString(marker.IconUrl));
                else if (!string.IsNullOrEmpty(marker.Label))
                {
                    char label = marker.Label[0];

                    // The first character must be an uppercase ASCII letter or a digit; "a" or "#"
                    // adds no label at all.
                    if ((label >= 'A' && label <= 'Z') ||
                        (label >= '0' && label <= '9'))
                        longmarker += string.Format("label:{0}|", label);
                }

                urlvalue += string.Format("&markers={0}", longmarker == "" ? "" : longmarker);

                for (int i = 0; i < marker.Points.Count; i++)
                {
                    object point = marker.Points[i];

                    if (point is GeoPoint)
                        urlvalue += string.Format("{0}{1}", i == 0 ? "" : "|"
                            , ((GeoPoint)point).ToString(eGPSFormat.URL, ","));
                    else if (point is Address)
                        urlvalue += string.Format("{0}{1}", i == 0 ? "" : "|"
                            , ((Address)point).ToUrl(eServiceProvider.Google));
                }
            }
        }

        return urlvalue;
    }

    /// <summary>
    /// Produces "&amp;path=weight:&lt;RouteWeight&gt;" plus optional route and fill colours and the
    /// route as an encoded polyline, or "" when Route is null. Example: weight 5 with a blue route
    /// colour gives "&amp;path=weight:5|color:0x0000FF|enc:...".
    /// </summary>
    private static string ParsePath(GeoMapPath p)
    {
        if(p.Route==null)
          return "";
        GeoPolyline poly = null;
        string pathvalue = string.Format("&path=weight:{0}", p.RouteWeight);

        if (p.HasRouteColor())
            pathvalue += string.Format("|color:0x{0}{1}{2}",
                p.RouteColor.R.ToString("X2"),
                p.RouteColor.G.ToString("X2"),
                p.RouteColor.B.ToString("X2"));

        if (p.HasMapFill())
            pathvalue += string.Format("|fillcolor:0x{0}{1}{2}",
                p.MapFill.R.ToString("X2"),
                p.MapFill.G.ToString("X2"),
                p.MapFill.B.ToString("X2"));

        // Route may be a GeoPolyline, a plain point list or a routing result; any other type
        // leaves the path styled but without points.
        if (p.Route is GeoPolyline)
            poly = (GeoPolyline)p.Route;
        else if (p.Route is List<GeoPoint>)
            poly = new GeoPolyline((List<GeoPoint>)p.Route);
        else if (p.Route is GeoRouteResult)
        {
            List<GeoPoint> points = new List<GeoPoint>();
            GeoRouteResult res = (GeoRouteResult)p.Route;

            foreach (GeoRouteLeg leg in res.RouteLegs)
            {
                // A leg's own polyline is preferred. Only legs without one fall back to decoding
                // each itinerary item's polyline, and all points are concatenated in leg order.
                if (leg.Polyline != null && leg.Polyline.Points != null)
                    points.AddRange(leg.Polyline.Points);
                else
                {
                    foreach (ItineraryItem item in leg.ItineraryItems)
                    {
                        if (item.Polyline != null)
                        {
                            List<GeoPoint> ipoints = GeoPolyline.DecodePoints(item.Polyline.Polyline);
                            points.AddRange(ipoints);
                        }
                    }
                }
            }

            if (points != null)
                poly = new GeoPolyline(points);
        }

        if (poly != null)
            pathvalue += string.Format("|enc:{0}", Uri.EscapeDataString(poly.Polyline));

        return pathvalue;
    }
  }
}
