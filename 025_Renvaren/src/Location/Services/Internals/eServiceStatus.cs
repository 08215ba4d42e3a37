/*
 * Names each status a location service response can carry, with every code set explicitly; OK is 0
 * and the failure codes run from 1 to 13.
 */
namespace Renvaren.Location.Services.Internals
{
    /// <summary>
    /// Status of a service response.
    /// </summary>
    public enum eServiceStatus
    {
        UNRESOLVED = -1,
        OK = 0,
        NOT_FOUND = 1,
        ZERO_RESULTS = 2,
        MAX_WAYPOINTS_EXCEEDED = 3,
        INVALID_REQUEST = 4,
        OVER_QUERY_LIMIT = 5,
        REQUEST_DENIED = 6,
        UNKNOWN_ERROR = 7,
        INTERNAL_SERVER_ERROR = 8,
        SERVICE_UNAVAILABLE = 9,
        UNAUTORIZED = 10,
        HTTP_REQUEST_FAILED = 11,
        XML_DESERIALIZE_FAILED = 12,
        SERVICE_NOT_SUPPORTED = 13
    }
}
