namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Kind of ways to avoid on the route.
    /// </summary>
    public enum eWayType
    {
        /// <summary>
        /// Ignore is 0, meaning nothing is avoided by default.
        /// </summary>
        Ignore = 0,
        AvoidTolls = 1,
        AvoidHighways = 2
    }
}
