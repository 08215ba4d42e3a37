/*
 * A plain data holder for drawing a route on a map: the route object, its weight, and optional
 * route and fill colours.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Renvaren.Controls;
using Renvaren.Location.Services.GeoRoute;

namespace Renvaren.Location.Services.Map
{
	public class GeoMapPath
	{
        static internal Color DefaultColor = new Color();

		/// <summary>
		/// A colour counts as set only when it differs from a default-constructed Color, which is
		/// also the value an unassigned RouteColor holds.
		/// </summary>
		public bool HasRouteColor()
		{
			return RouteColor != DefaultColor;
		}
		public bool HasMapFill()
		{
			return MapFill != DefaultColor;
		}

		public Color MapFill = DefaultColor;
		public int RouteWeight = 3;
		public GeoMapPath(GeoPolyline polyline)
		{
			Route = polyline;
		}
		public GeoMapPath(GeoRouteResult route)
		{
			Route = route;
		}
		public GeoMapPath(IEnumerable points)
		{
			Route = new GeoPolyline(points);
		}
		public GeoMapPath()
		{
		}
		public object Route;
		public Color RouteColor;
	}
}
