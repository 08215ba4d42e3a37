/*
 * Defines the XML shape of a directions response for XmlSerializer and converts its route into a
 * GeoRouteResult. DRoute.Convert maps each leg to a GeoRouteLeg and each step within it to an
 * ItineraryItem, keeping the order of the response.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Renvaren.Location.Services.GeoRoute;

namespace Renvaren.Location.Services.Internals.Google.DirectionRequest
{
    [XmlRoot("DirectionsResponse")]
    public class Result : XMLGoogleResult
    {
        [XmlElement("route")]
        public DRoute Route { get; set; }
    }

    public class DRoute
    {
        [XmlElement("summary")]
        public string Summary { get; set; }

        [XmlElement("leg")]
        public List<Leg> Legs { get; set; }

        public GeoRouteResult Convert()
        {
            // With no leg elements there is no route to build, so the caller receives null rather
            // than an empty route.
            if (Legs == null) return null;

            var route = new GeoRouteResult() { RouteLegs = new List<GeoRouteLeg>() };
            foreach (Leg gleg in Legs)
            {
                var rleg = new GeoRouteLeg();
                route.RouteLegs.Add(rleg);
                rleg.StartAddress = gleg.StartAddress;
                rleg.EndAddress = gleg.EndAddress;
                rleg.EndLocation = gleg.EndLocation.GeoPoint;
                rleg.Summary = new GeoRouteSummary()
                {
                    StartLocation = gleg.StartLocation.GeoPoint,
                    Duration = new System.TimeSpan(0, 0, (int)gleg.Duration.Value),
                    Distance = new GeoDistance(gleg.Distance.Value)
                };
				// Created even when the leg has no steps, so a converted leg's item list is never
				// null.
				rleg.ItineraryItems = new List<ItineraryItem>();
				if (gleg.Steps != null)
				{
					foreach (var gstep in gleg.Steps)
					{
						ItineraryItem rstep = new ItineraryItem();
						rleg.ItineraryItems.Add(rstep);
						rstep.Summary = new GeoRouteSummary()
						{
								StartLocation = gstep.StartLocation.GeoPoint,
								Duration = new System.TimeSpan(0, 0, (int)gstep.Duration.Value),
								Distance = new GeoDistance(gstep.Distance.Value)
						};
						rstep.TravelMode = gstep.TravelMode;
						if (gstep.Polyline.Points != null)
							rstep.Polyline = new GeoPolyline(gstep.Polyline.Points);
						// Only the <b> and </b> tags are stripped; any other markup stays in the
						// instruction text.
						if (!string.IsNullOrEmpty(gstep.HtmlInstructions))
							rstep.Instructions = gstep.HtmlInstructions.Replace("<b>", "").Replace("</b>", "");
						if (gstep.Bounds != null)
							rstep.Summary.Bounds = gstep.Bounds.GeoArea;
					}
				}
            }

            return route;
        }

    }
}
