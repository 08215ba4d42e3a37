namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Optimization of the calculated route.
    /// </summary>
    public enum eRouteOptimization
    {
        /// <summary>
        /// MinimizeTime is 0, the value an unset option holds.
        /// </summary>
        MinimizeTime = 0,
        MinimizeDistance = 1,
        MinimizeTimeWithTraficInfo = 2
    }
}
