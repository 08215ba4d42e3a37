using System;
using System.ComponentModel;
using System.Device.Location;

using Renvaren.Location.Services.GeoRoute;
using Renvaren.Location.Services.Internals;
using Renvaren.Location.Services.Internals.Bing;
using Renvaren.Location.Services.Internals.Google;

namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Class for route queries to Bing™ and Google™ services.
    /// </summary>
    public class GeoRoute
    {
	    private eServiceProvider _Provider;
	    RouteOptions _Options = new RouteOptions();

	    static GeoRoute()
	    {
		    // Runs once, before the first GeoRoute is created or its static members are used.
		    RenvarenLicenseMessage.ShowEvaluationMessage("GeoRoute", null);
	    }

	    /// <summary>
	    /// Route specific options
	    /// </summary>
	    public RouteOptions Options { get { return _Options; } set { _Options = value; } }
	    /// <summary>Provider specification.</summary>
	    public eServiceProvider ServiceProvider
	    {
		    get
		    {
			    // Auto is resolved on every read, so changing the default provider affects routes
			    // that leave this as Auto.
			    if (_Provider == eServiceProvider.Auto) return ServiceSettings.Instance.DefaultProvider;
			    return _Provider;
		    }
		    set { _Provider = value; }
	    }

        /// <summary>
        /// Create route model.
        /// </summary>
        public GeoRoute()
        {
        }

	    /// <summary>Occurs when an asynchronous route request completes.</summary>
	    public event EventHandler<GetRouteCompletedEventArgs> GetRouteCompleted;

	    /// <summary>Raises the GetRouteCompleted event.</summary>
	    protected void OnGetRouteCompleted(object sender, AsyncCompletedEventArgs args)
	    {
		    if (GetRouteCompleted != null)
			    GetRouteCompleted(this, (GetRouteCompletedEventArgs)args);
	    }

	    /// <summary>Starts an asynchronous route request between two locations given as text.</summary>
	    public IAsyncServiceRequest GetRouteAsync(string src, string dst, object userState, params string[] waypoints)
	    {
		    GeoRequest request;
		    switch (ServiceProvider)
		    {
			    case eServiceProvider.Google:
				    // The current Options object is shared with the request, so changing it while
				    // a request runs can affect that request.
				    request = new Internals.Google.Direction(src, dst, userState, waypoints) { RouteOptions = Options };
				    break;
			    case eServiceProvider.Bing:
				    request = new Internals.Bing.Direction(src, dst, userState, waypoints) { RouteOptions = Options };
				    break;
			    default:
				    // Reached when both this value and the default provider are Auto.
				    throw new NotSupportedException("Specified ServiceProvider is not supported.");
		    }
		    // Each call adds a handler to a new request only, so GetRouteCompleted fires once per
		    // request.
		    request.Completed += new EventHandler<AsyncCompletedEventArgs>(OnGetRouteCompleted);
		    return request.BeginGetResponse();
	    }

	    /// <summary>Starts an asynchronous route request between two addresses.</summary>
	    public IAsyncServiceRequest GetRouteAsync(Address src, Address dst, object userState, params Address[] waypoints)
	    {
		    string[] waypointStrings = null;
		    // A null waypoint array is passed on as null rather than as an empty array.
		    if (waypoints != null)
		    {
			    waypointStrings = new string[waypoints.Length];
			    for (int i = 0; i < waypoints.Length; i++)
				    waypointStrings[i] = waypoints[i].ToUrl(ServiceProvider);
		    }
		    return GetRouteAsync(src.ToUrl(ServiceProvider), dst.ToUrl(ServiceProvider), userState, waypointStrings);
	    }

	    /// <summary>Starts an asynchronous route request between two coordinates.</summary>
	    public IAsyncServiceRequest GetRouteAsync(GeoPoint src, GeoPoint dst, object userState, params GeoPoint[] waypoints)
	    {
		    string[] waypointStrings = null;
		    if (waypoints != null)
		    {
			    waypointStrings = new string[waypoints.Length];
			    for (int i = 0; i < waypoints.Length; i++)
				    waypointStrings[i] = waypoints[i].ToString();
		    }
		    // Coordinates are sent as the GeoPoint's text form, through the same path as typed
		    // addresses.
		    return GetRouteAsync(src.ToString(), dst.ToString(), userState, waypointStrings);
	    }

	    /// <summary>Options for route request.</summary>
        public class RouteOptions
        {
            private eWayType _AvoidWayType;
            private eTravelModes _TravelMode;
            /// <summary>
            /// The default unit system is copied when the options are created; later changes to
            /// ServiceSettings do not alter existing options.
            /// </summary>
            private eUnitSystems _Units = ServiceSettings.Instance.DefaultUnitSystem;
            private eRouteOptimization _Optimization;
            private bool _RequirePathPoints;


            /// <summary>
            /// Specifies route restrictions regarding the route construction
            /// </summary>
            public eWayType AvoidWayType { get { return _AvoidWayType; } set { _AvoidWayType = value; } }
            /// <summary>Specification of travel modes.</summary>
            public eTravelModes TravelMode { get { return _TravelMode; } set { _TravelMode = value; } }
            /// <summary>Unit system.</summary>
            public eUnitSystems Units { get { return _Units; } set { _Units = value; } }
            /// <summary>Route optimization.</summary>
            public eRouteOptimization Optimization { get { return _Optimization; } set { _Optimization = value; } }

            /// <summary>
            /// Weather to request path points. With Bing you can optimize the number of path points by setting this value to false, because the rough drawing without curvature is enough to represent route.
            /// </summary>
            public bool RequirePathPoints { get { return _RequirePathPoints; } set { _RequirePathPoints = value; } }
        }
    }
}
