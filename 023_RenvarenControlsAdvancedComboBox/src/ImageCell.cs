using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Renvaren.Drawing;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// A cell showing an image of the box's ImageLists: ImageListIndex picks the image list and
    /// the cell's value the image in it.
    /// </summary>
    public class ImageCell : Cell
    {
        public ImageCell()
        {
            AutoResize = true;
            AutoTransparent = true;
        }

        public ImageCell(ImageCell cell)
            : base(cell)
        {
            ImageListIndex = cell.ImageListIndex;
            AutoResize = cell.AutoResize;
            AutoTransparent = cell.AutoTransparent;
        }

        public int ImageListIndex { get; set; }

        /// <summary>
        /// When set, the image is stretched to the cell; otherwise it keeps its size.
        /// </summary>
        public bool AutoResize { get; set; }

        /// <summary>
        /// When set, the colour of the image's top left pixel is drawn transparent.
        /// </summary>
        public bool AutoTransparent { get; set; }

        internal override void Draw(Graphics g, Rectangle bounds, object value, AdvancedComboBox owner, Color foreColor)
        {
            int index;
            if (ImageListIndex < 0 || ImageListIndex >= owner.ImageLists.Count || value == null
                || !int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                return;
            }
            ImageList images = owner.ImageLists[ImageListIndex];
            if (index < 0 || index >= images.Images.Count)
            {
                return;
            }
            Image image = images.Images[index];
            Rectangle target = AutoResize ? bounds : new Rectangle(bounds.Location, image.Size);
            g.DrawImageAutoTransparent(image, target, AutoTransparent);
        }
    }
}
