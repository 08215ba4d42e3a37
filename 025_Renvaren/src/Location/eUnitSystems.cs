namespace Renvaren.Location
{
    /// <summary>
    /// System of measurement units.
    /// </summary>
    public enum eUnitSystems
    {
        /// <summary>
        /// Explicit values keep stored or serialized settings stable.
        /// </summary>
        Metric = 0,
        Imperial = 1
    }
}
