namespace Renvaren.Location.Services
{
    /// <summary>
    /// Provider of the location services.
    /// </summary>
    public enum eServiceProvider
    {
        /// <summary>
        /// Default is 0, the value an unset field holds.
        /// </summary>
        Default = 0,
        Google = 1,
        Bing = 2
    }
}
