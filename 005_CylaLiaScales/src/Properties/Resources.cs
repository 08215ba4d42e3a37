using System.Drawing;

namespace VelvoTor.Properties
{
    /// <summary>
    /// Images of the scale settings controls. The art is not available: each image is a blank
    /// 36 x 36 placeholder (the size of the test button).
    /// </summary>
    internal class Resources
    {
        internal static Bitmap scale
        {
            get { return new Bitmap(36, 36); }
        }

        internal static Bitmap scale_grey
        {
            get { return new Bitmap(36, 36); }
        }
    }
}
