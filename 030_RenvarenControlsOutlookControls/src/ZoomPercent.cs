namespace Renvaren.Controls.OutlookControls
{
    /// <summary>
    /// Thumbnail zoom levels in steps of 25 percent; GetThumbnail scales by ((int)value + 1) * 0.25.
    /// </summary>
    internal enum ZoomPercent
    {
        Zoom25,
        Zoom50,
        Zoom75,
        Zoom100
    }
}
