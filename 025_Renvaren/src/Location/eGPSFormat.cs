namespace Renvaren.Location
{
    /// <summary>
    /// Format of GPS coordinates.
    /// </summary>
    public enum eGPSFormat
    {
        /// <summary>
        /// Numeric values are explicit, so stored values keep their meaning.
        /// </summary>
        DDMMSS1 = 0,
        DDMMSS2 = 1,
        DDMMSS3 = 2,
        DDMMSS4 = 3,
        URL = 4,
        GPS1 = 5,
        GPS2 = 6,
        DecimalDegrees = 7
    }
}
