namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Mode of travel.
    /// </summary>
    public enum eTravelModes
    {
        /// <summary>
        /// Driving is 0, the value an unset mode holds.
        /// </summary>
        Driving = 0,
        Walking = 1,
        Bicycling = 2
    }
}
