using Android.Content;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Cell that displays image on the list.
    /// </summary>
    public class ImageCell : Cell
    {
        /// <summary>
        /// Creates new ImageCell instance
        /// </summary>
        /// <param name="context">Application context</param>
        public ImageCell(Context context): base(context)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="cell">Image cell</param>
        public ImageCell(ImageCell cell) : base(cell)
        {
        }

        /// <summary>
        /// Creates a copy of this cell.
        /// </summary>
        /// <returns>A copy of this cell</returns>
        public override Cell Clone()
        {
            return new ImageCell(this);
        }

        /// <summary>
        /// Gets image to display from cell data
        /// </summary>
        /// <param name="data">Data object associated with the cell</param>
        /// <returns>Image for the cell</returns>
        protected virtual Android.Graphics.Bitmap GetImage(object data)
        {
            // An int is taken as a resource id and decoded from the context's resources; a string
            // is taken as a file path.
            if (data is int)
                return Android.Graphics.BitmapFactory.DecodeResource(Context.Resources, (int)data);
            string image = data as string;
            if (!string.IsNullOrEmpty(image))
                return Android.Graphics.BitmapFactory.DecodeFile(image);
            // Anything else is used only if it is already a Bitmap, otherwise null and nothing is
            // drawn.
            return data as Android.Graphics.Bitmap;
        }

        /// <summary>
        /// Renders cell's content.
        /// </summary>
        /// <param name="canvas">Canvas to render in</param>
        /// <param name="frame">Cell rectangle</param>
        /// <param name="data">Data associated with the cell</param>
        /// <param name="selected">Indicates whether row is selected</param>
        /// <param name="paint">Paint for text drawing</param>
        protected override void DrawContent(Android.Graphics.Canvas canvas, System.Drawing.Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
        {
            if (CellSource == null)
                return;
 
            object imageData = GetValue(data.Data);
            if (imageData == null)
                return;

            Android.Graphics.Bitmap image = GetImage(imageData);
            if (image != null)
            {
                // The clip keeps an oversized bitmap inside the cell frame; RestoreToCount drops
                // the clip again so later cells are not cut off.
                int save = canvas.Save();
                canvas.ClipRect(frame.Left, frame.Top, frame.Right, frame.Bottom);
                System.Drawing.Rectangle imgFrame = AlignVertically(frame, image.Height);
                switch (Style.HorizontalAlignment)
                {
                    case Renvaren.Controls.AdvancedList.ContentAlignment.Center:
                        // Near alignment keeps the frame's left edge. Example: frame width 100,
                        // image width 40 gives an offset of 30 when centred and 60 when far. A
                        // wider image gives a negative offset and the clip trims both sides.
                        imgFrame.X += (frame.Width - image.Width) / 2;
                        break;
                    case Renvaren.Controls.AdvancedList.ContentAlignment.Far:
                        imgFrame.X += frame.Width - image.Width;
                        break;
                }
                canvas.DrawBitmap(image, imgFrame.Left, imgFrame.Top, paint);
                canvas.RestoreToCount(save);
            }
        }
    }
}
