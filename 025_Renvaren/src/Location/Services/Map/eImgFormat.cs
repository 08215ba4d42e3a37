namespace Renvaren.Location.Services.Map
{
    /// <summary>
    /// Image format of a map.
    /// </summary>
    public enum eImgFormat
    {
        /// <summary>
        /// Png is 0, the value an unset format holds.
        /// </summary>
        Png = 0,
        Png32 = 1,
        Gif = 2,
        Jpg = 3
    }
}
