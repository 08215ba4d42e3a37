using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Device.Location;

namespace Renvaren.Location.Services.GeoRoute
{
	/// <summary>
	/// Route summary. Each route has at least one summary (entire leg) but can have more (individually for each itinerary item).
	/// </summary>
	public class GeoRouteSummary
	{
		/// <summary>
		/// Coordinates of start location
		/// </summary>
		public GeoPoint StartLocation { get; set; }

		/// <summary>
		/// Distance
		/// </summary>
		public GeoDistance Distance { get; set; }

		/// <summary>
		/// Estimated time
		/// </summary>
		public TimeSpan Duration { get; set; }

		/// <summary>
		/// Enclosing rectangle
		/// </summary>
		public GeoArea Bounds { get; set; } 
	}

	/// <summary>
	/// Itinerary item (route segment) - describes the navigation answer in finer grained detail with instructions and travel mode for each segment
	/// </summary>
	public class ItineraryItem
	{
		private eCompassDirection _Direction = eCompassDirection.Unknown;
		private eIconType _IconType = eIconType.Auto;

		/// <summary>
		/// Compass direction
		/// </summary>
		public eCompassDirection Direction { get { return _Direction; } internal set { _Direction = value; } }

		/// <summary>
		/// Type of travel. Actually you have no direct travel options however in this class (only for itinerary). Likelwy train stop. 
		/// </summary>
		public eTravelModes TravelMode { get; set; }

		/// <summary>
		/// Type of icon to be used, once display - depend on way type.
		/// </summary>
		public eIconType IconType { get { return _IconType; } internal set { _IconType = value; } }

		/// <summary>
		/// Route summary of this segment.
		/// </summary>
		public GeoRouteSummary Summary { get; set; }

		/// <summary>
		/// Polyline. In some cases it might be null.
		/// </summary>
		public GeoPolyline Polyline { get; set; }

		/// <summary>
		/// Human-readable text of direction instruction
		/// </summary>
		public string Instructions { get; set; }
	}

	/// <summary>
	/// Route leg which consists of route only between two points. There might be more of them if there are waypoints between start and end.
	/// </summary>
	public class GeoRouteLeg
	{
		/// <summary>
		/// Human-readable form of start address
		/// </summary>
		public string StartAddress { get; set; }
		/// <summary>
		/// Human-readable form of end address
		/// </summary>
		public string EndAddress { get; set; }

		/// <summary>
		/// Route summary
		/// </summary>
		public GeoRouteSummary Summary { get; set; }
		/// <summary>
		/// Coordinates of end location
		/// </summary>
		public GeoPoint EndLocation { get; set; } 

		/// <summary>
		/// This is the sum of all polylines
		/// </summary>
		public GeoPolyline Polyline { get; set; }

		/// <summary>
		/// List of itinerary items in this leg.
		/// </summary>
		public List<ItineraryItem> ItineraryItems { get; set; }
	}

	/// <summary>
	/// Result of route request.
	/// </summary>
	public class GeoRouteResult
	{
		/// <summary>
		/// List of route legs
		/// </summary>
		public List<GeoRouteLeg> RouteLegs { get; set; }
				
		/// <summary>
		/// Copyrights string. 
		/// </summary>
		public string Copyrights { get; set; }
	}

	/// <summary>
	/// Completed event args for asynchronous route request
	/// </summary>
	public class GetRouteCompletedEventArgs : AsyncCompletedEventArgs
	{
		GeoRouteResult _Route;

		/// <summary>
		/// Result of route request
		/// </summary>
		public GeoRouteResult Route
		{
			get
			{
				// Throws the request's error, wrapped, when the request failed, so callers must
				// check Error before reading Route.
				RaiseExceptionIfNecessary();
				return _Route;
			}
			internal set
			{
				_Route = value;
			}
		}

		internal GetRouteCompletedEventArgs(GeoRouteResult result,
							Exception error,
							object userState)
			: base(error, false, userState)
		{
			_Route = result;
		}
	}
}
