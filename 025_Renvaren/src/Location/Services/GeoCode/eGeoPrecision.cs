namespace Renvaren.Location.Services.GeoCode
{
    /// <summary>
    /// Precision of a geocoded location.
    /// </summary>
    public enum eGeoPrecision
    {
        /// <summary>
        /// Unknown is -1, so 0 stands for a precise result.
        /// </summary>
        Unknown = -1,
        Precise = 0,
        Interpolated = 1,
        GeoCenter = 2,
        Aproximated = 3
    }
}
