using System.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// An icon cell that also shows a value which is an Image itself.
    /// </summary>
    public class ImageCell : IconCell
    {
        public ImageCell()
        {
        }

        public ImageCell(ImageCell cell)
            : base(cell)
        {
        }

        internal override Image GetImage(object value, AdvancedList list)
        {
            Image image = value as Image;
            return image ?? base.GetImage(value, list);
        }
    }
}
