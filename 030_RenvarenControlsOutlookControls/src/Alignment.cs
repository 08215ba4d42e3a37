namespace Renvaren.Controls.OutlookControls
{
    /// <summary>
    /// Position of an image (or text) within a control.
    /// </summary>
    public enum Alignment
    {
        MiddleCenter = 0,
        MiddleLeft,
        MiddleRight,
        TopCenter,
        TopLeft,
        TopRight,
        BottomCenter,
        BottomLeft,
        BottomRight
    }
}
