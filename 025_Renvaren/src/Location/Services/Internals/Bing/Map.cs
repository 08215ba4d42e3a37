/*
 * Builds a Bing static map request URL from map options, marker groups and an optional route.
 * GetUrl picks the imagery type and endpoint, then lets ParseMarkers append pushpin parameters and
 * ParsePath append waypoint parameters to one shared query string, each also producing an area to
 * frame. Those areas, plus any view point, are merged into a bounding box that is sent only when
 * no route was parsed. The size parameter is always appended last, and null is returned when no
 * endpoint could be chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using Renvaren.Location.Services.Map;
using Renvaren.Location.Services.GeoRoute;
using System.Globalization;

namespace Renvaren.Location.Services.Internals.Bing
{
    #region Map
    /// <summary>
    /// Class with all static functions for Bing map.
    /// </summary>
    internal static class Map
    {
        #region GetUrl

        /// <summary>
        /// Gets url of request intersection of all provider depended parameters.
        /// </summary>
        /// <param name="Options">Base map options.</param>
        /// <param name="markers">Supperted geo references to show in map.</param>
        /// <param name="path">Route data.</param>
        /// <returns>Returns url of request for use in web browser in response body or null when error occure.</returns>
        public static string GetUrl(GeoMap.MapOptions Options, List<GeoMapMarkers> markers, GeoMapPath path)
        {
            GeoArea markerArea = null;
            GeoArea areaBBox = new GeoArea();
            string query = "";
            string mapType;
            string api = null;
            string mapTypeString;
            bool isArea = true;

            if (Options.MapType == eMapType.Satellite)
                mapTypeString = "Aerial";
            else if (Options.MapType == eMapType.Hybrid)
                mapTypeString = "AerialWithLabels";
            else
                mapTypeString = "Road";

            // Starts as the size parameter; the area parameter may be appended to it, and it
            // always ends the query. For a 400x300 image it reads "ms=400,300".
            mapType = string.Format("ms={0},{1}", Options.ImageSize.Width, Options.ImageSize.Height);

            if (markers != null)
            {
                api = string.Format("Imagery/Map/{0}", mapTypeString);
                // Must run before ParsePath, because that method continues the query string built
                // here.
                ParseMarkers(Options, markers, ref query, out markerArea);

                if (markerArea != null)
                    areaBBox.EnlargeArea(markerArea);

            }

            if (path != null && path.Route is GeoRouteResult)
            {
                GeoRouteResult res = (GeoRouteResult)path.Route;
                List<GeoRouteLeg> legs;
                List<ItineraryItem> items;
                eTravelModes tmodes;
                legs = res.RouteLegs;

                if (legs != null && legs.Count > 0)
                {
                    items = legs[0].ItineraryItems;
                    // Only the first itinerary item of the first leg decides the route mode;
                    // anything other than Walking is requested as Driving.
                    tmodes = items != null && items.Count > 0 ? items[0].TravelMode : eTravelModes.Driving;
                    
                    api = string.Format("Imagery/Map/{0}/Routes/{1}", mapTypeString, tmodes == eTravelModes.Walking ? "Walking" : "Driving");
                    // ParsePath returns true whenever it finds legs, so isArea turns false and the
                    // area parameter is left out of the query.
                    isArea = !ParsePath(Options, path, ref query, out markerArea);

                    if (markerArea != null)
                    {
                        if (isArea)
                            areaBBox.EnlargeArea(markerArea);
                    }
                }
            }

            if (Options.ViewPoint != null)
                areaBBox.EnlargeArea(Options.ViewPoint);

            // With no pushpins or waypoints in the query, a center point wins over a view point.
            // If neither is set, api keeps any earlier value or stays null.
            if (string.IsNullOrEmpty(query))
            {
                //If simple center at geo point is required.
                if (Options.Center is GeoPoint)
                    api = string.Format("Imagery/Map/{0}/{1}/{2}", mapTypeString, ((GeoPoint)Options.Center).ToString(eGPSFormat.URL, ","), Options.Zoom);
                else if (Options.ViewPoint != null)
                    api = string.Format("Imagery/Map/{0}", mapTypeString);

            }
            // The area is sent only when it is valid and NorthEast and SouthWest compare unequal.
            if (isArea && areaBBox != null && areaBBox.IsValid && areaBBox.NorthEast != areaBBox.SouthWest)
                mapType += string.Format("&ma={0}", areaBBox);
           
            //finalization
            if (string.IsNullOrEmpty(query))
                query = mapType;
            else
                query += string.Format("&{0}", mapType);

            // api stays null when there are no markers, no route with legs, no center point and no
            // view point.
            if (api != null)
                return Request.CreateUrl(api, query);
            else
                return null;
        }

        /// <summary>
        /// Parse markers list to provider url parameters.
        /// </summary>
        /// <param name="Options">Base map options.</param>
        /// <param name="markers">Supported map markers collection.</param>
        /// <param name="query">Query string to be modified.</param>
        /// <param name="viewArea">Area for view.</param>
        private static void ParseMarkers(GeoMap.MapOptions Options, List<GeoMapMarkers> markers, ref string query, out GeoArea viewArea)
        {
            viewArea = new GeoArea();

            for (int i = 0; i < markers.Count; i++)
            {
                GeoMapMarkers currMarker = markers[i];
                for (int j = 0; j < currMarker.Points.Count; j++)
                {
                    string point = null;
                    //Get string from point depends on point type
                    if (currMarker.Points[j] is GeoPoint)
                    {
                        GeoPoint p = (GeoPoint)currMarker.Points[j];
                        // Only GeoPoint markers enlarge the view area; Address markers are added
                        // to the query but do not affect framing.
                        point = p.ToString(eGPSFormat.URL, ",");
                        viewArea.EnlargeArea(p);
                    }
                    else if (currMarker.Points[j] is Address)
                        point = ((Address)currMarker.Points[j]).ToUrl(eServiceProvider.Bing);

                    //Can convert to url
                    if (point != null)
                    {
                        // An empty label becomes "A" and a longer one is cut to two characters, so
                        // "Home" becomes "Ho".
                        string text = string.IsNullOrEmpty(currMarker.Label) ? "A" : currMarker.Label.Length > 2 ? currMarker.Label.Substring(0, 2) : currMarker.Label;
                        // Each pushpin is written as point;type;label, and any type above 36 is
                        // sent as 1. The "&" separator is skipped only for the first parameter in
                        // the query.
                        query += string.Format("{0}pp={1};{2};{3}", string.IsNullOrEmpty(query) ? "" : "&", point, currMarker.BingMarkerType > 36 ? 1 : currMarker.BingMarkerType, text);
                    }
                }
            }

            GeoDistance dist = viewArea.Width;
            // Pads the box by a tenth of its width on each inflation, so a 2000 m wide area is
            // inflated by 200 m. A zero-width box, such as one built from a single point, is left
            // as it is.
            if (dist.Meters > 0)
            {
                dist.Meters = dist.Meters / 10.0;
                viewArea.InflateArea(dist);
            }
        }

        /// <summary>
        /// Parse GeoMapPath to provider url parameters.
        /// </summary>
        /// <param name="Options">Base map options.</param>
        /// <param name="path">Supported path structure to draw route in map.</param>
        /// <param name="query">Query string to be modified.</param>
        /// <param name="viewArea">Area for view.</param>
        /// <returns>Returns true for success.</returns>
        private static bool ParsePath(GeoMap.MapOptions Options, GeoMapPath path, ref string query, out GeoArea viewArea)
        {
            GeoRouteResult route = (GeoRouteResult)path.Route;
            viewArea = new GeoArea();
            List<GeoRouteLeg> legs = route.RouteLegs;

            if (legs != null && legs.Count > 0)
            {
            
                viewArea = new GeoArea();
                int index = 1;
                int i = 0;

                GeoPoint p;
                StringBuilder buff = new StringBuilder(query);
                // Continues the query built from the markers, so the separator is needed only when
                // that query is non-empty.
                if (!string.IsNullOrEmpty(query))
                    buff.Append("&");

                while (i < legs.Count)
                {
                    p = legs[i].Summary.StartLocation;

                    // Uses the leg's bounds when they are valid, otherwise just its start point.
                    if (legs[i].Summary.Bounds.IsValid)
                        viewArea.EnlargeArea(legs[i].Summary.Bounds);
                    else
                        viewArea.EnlargeArea(p);

                    // Waypoints are numbered from 1, one for each leg's start point.
                    buff.AppendFormat(CultureInfo.CurrentCulture, "wp.{0}={1}&", index++, p.ToString(eGPSFormat.URL, ","));
                    i++;
                }

                // After the loop i equals the number of legs, so this is the last leg's end point.
                // It becomes the final waypoint; two legs give wp.1 and wp.2 for the starts and
                // wp.3 for the end.
                p = legs[i - 1].EndLocation;
                viewArea.EnlargeArea(p);
                buff.AppendFormat(CultureInfo.CurrentCulture, "wp.{0}={1}", index++, p.ToString(eGPSFormat.URL, ","));
                query = buff.ToString();
                return true;
            }
            else
                return false;
        }
        #endregion
        #endregion
    }
}
