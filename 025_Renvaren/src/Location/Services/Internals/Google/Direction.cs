using System;
using System.Xml.Serialization;

using Renvaren.Location.Services.GeoRoute;

namespace Renvaren.Location.Services.Internals.Google
{
    /// <summary>
    /// Directions request.
    /// </summary>
    internal class Direction : Request
    {
        public GeoRoute.GeoRoute.RouteOptions RouteOptions;

        private string _Query;

        /// <summary>
        /// Creates a directions request from the origin to the destination via optional waypoints.
        /// </summary>
        public Direction(string src, string dst, object userState, params string[] waypoints)
            : base(typeof(DirectionRequest.Result), userState)
        {
            // Values are inserted as given, without URL encoding, so callers must pass them
            // already escaped.
            _Query = string.Format("origin={0}&destination={1}", src, dst);
            if (waypoints != null)
            {
                string sep = "&waypoints=";
                foreach (string wayp in waypoints)
                {
                    // All waypoints go in one "waypoints=" parameter, separated by "|", in the order given.
                    _Query += sep + wayp;
                    sep = "|";
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous operation to get response.
        /// </summary>
        override public IAsyncServiceRequest BeginGetResponse()
        {
            if (RouteOptions != null)
            {
                string options = string.Format("&mode={0}&units={1}", RouteOptions.TravelMode, RouteOptions.Units);
                // The avoid parameter is sent only when some avoidance is set. The enum name is
                // used as the value.
                if (RouteOptions.AvoidWayType != eRouteWayOptions.None)
                    options += "&avoid=" + RouteOptions.AvoidWayType;
                return BeginGetResponse("directions", _Query, options);
            }
            else
            {
                return BeginGetResponse("directions", _Query, null);
            }
        }

        /// <summary>
        /// In a derived class, parses a response, creates the actual result and fires the Completed event.
        /// </summary>
        override protected void OnResolved(XMLResult data, eServiceStatus status, ServiceRequestException excp)
        {
            GeoRouteResult result = null;
            // A transport-level failure becomes an exception that carries that status, and the
            // result is null.
            if (status != eServiceStatus.OK)
                excp = new ServiceRequestException(string.Empty, status);
            else if (data != null)
            {
                DirectionRequest.Result resp = (DirectionRequest.Result)data;
                // On success the status comes from the response body. An error status there is
                // passed on with no exception when a route is present, and the route may be empty.
                // With no route, an error status becomes an exception that carries it.
                status = resp.ServiceStatusCode;
                if (resp.Route != null)
                    result = resp.Route.Convert();
                else if (status != eServiceStatus.OK)
                    excp = new ServiceRequestException(string.Empty, status);
            }
            else excp = new ServiceRequestException(string.Empty, eServiceStatus.UNKNOWN_ERROR);

            // Completed is always raised once, whether or not the request succeeded.
            OnCompleted(new GetRouteCompletedEventArgs(result, excp, _UserState));
        }
    }
}
