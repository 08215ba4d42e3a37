using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Renvaren.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// A cell showing an image of the list's ImageLists: ImageListIndex picks the image list and
    /// the cell's value the image in it (for example the constant "0").
    /// </summary>
    public class IconCell : Cell
    {
        public IconCell()
        {
            AutoResize = true;
            AutoTransparent = true;
        }

        public IconCell(IconCell cell)
            : base(cell)
        {
            ImageListIndex = cell.ImageListIndex;
            AutoResize = cell.AutoResize;
            AutoTransparent = cell.AutoTransparent;
        }

        public int ImageListIndex { get; set; }

        /// <summary>
        /// When set, the image is stretched to the cell; otherwise it keeps its size and is placed
        /// by Alignment.
        /// </summary>
        public bool AutoResize { get; set; }

        /// <summary>
        /// When set, the colour of the image's top left pixel is drawn transparent.
        /// </summary>
        public bool AutoTransparent { get; set; }

        internal virtual Image GetImage(object value, AdvancedList list)
        {
            int index;
            if (ImageListIndex < 0 || ImageListIndex >= list.ImageLists.Count || value == null
                || !int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                return null;
            }
            ImageList images = list.ImageLists[ImageListIndex];
            return index >= 0 && index < images.Images.Count ? images.Images[index] : null;
        }

        internal override void Draw(Graphics g, Rectangle bounds, object value, AdvancedList list, Color foreColor, bool pressed)
        {
            Image image = GetImage(value, list);
            if (image == null)
            {
                return;
            }
            Rectangle target = AutoResize ? bounds : Align(image.Size, bounds, Alignment);
            g.DrawImageAutoTransparent(image, target, AutoTransparent);
        }
    }
}
