using System;
using Android.Content;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Cell that displays text on the list.
    /// </summary>
    public class TextCell : Cell
    {
        /// <summary>
        /// Creates new TextCell instance
        /// </summary>
        /// <param name="context">Application context</param>
        public TextCell(Context context): base(context)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="cell">Text cell</param>
        public TextCell(TextCell cell) : base(cell)
        {
        }

        /// <summary>
        /// Creates a copy of this cell.
        /// </summary>
        /// <returns>A copy of this cell</returns>
        public override Cell Clone()
        {
            return new TextCell(this);
        }

        /// <summary>
        /// Computes rows and cells height, if cell has <see cref="ListCellStyle.AutoHeight"/> set to true
        /// </summary>
        /// <param name="data">Data associated with the row</param>
        /// <param name="parentWidth">Width of a row</param>
        /// <returns>Required height of the row</returns>
        public override int RequiredHeight(DataSourceItem data, int parentWidth)
        {
            if (Style.AutoHeight)
            {
                string text = GetText(data.Data);
                if (!string.IsNullOrEmpty(text))
                {
                    Android.Graphics.Paint paint = Paint;
                    // A negative bounds width means the cell stretches to the row's right edge, so
                    // the row width minus the left offset is used.
                    int width = Bounds.Width;
                    if (width < 0)
                        width = parentWidth - Bounds.Left;
                    int lines = 0;
                    int requiredHeight = Renvaren.Controls.Tools.TextDrawer.GetTextHeight(text, paint, width, out lines);
                    // Auto height only grows a cell; it never shrinks below its template height.
                    int newHeight = Math.Max(requiredHeight, Bounds.Height);
                    // Heights are keyed by the cell's hash code, so each cell instance, including
                    // each clone, has its own entry per data item.
                    int cellHash = GetHashCode();
                    if (data.AutoHeightCellsHeights.ContainsKey(cellHash))
                        data.AutoHeightCellsHeights[cellHash] = newHeight;
                    else
                        data.AutoHeightCellsHeights.Add(cellHash, newHeight);
                    return newHeight;
                }
            }
            return base.RequiredHeight(data, parentWidth);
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
            string text = GetText(data.Data);
            if (string.IsNullOrEmpty(text))
                return;

            paint.Color = selected ? this.SelectedForeColor : this.ForeColor;
            int lines = 0;
            int textHeight = Renvaren.Controls.Tools.TextDrawer.GetTextHeight(text, paint, frame.Width, out lines);
            // When wrapped text is too tall, it is cut down to whole lines that fit. Example: 3
            // lines at 60 px, frame 45 gives 3 lines of 20 px each, which trims to 2 lines and 40
            // px.
            if (textHeight > frame.Height && lines > 1)
            {
                int lineHeight = textHeight / lines;
                if (lineHeight > 0)
                {
                    lines = frame.Height / lineHeight;
                    textHeight = lines * lineHeight;
                }
            }
            Renvaren.Controls.Tools.TextDrawer.DrawText(canvas, text, AlignVertically(frame, textHeight), GetTextAlignment(), paint, true, 1.0f);
        }

        /// <summary>
        /// Gets text to display from cell data
        /// </summary>
        /// <param name="data">Data object associated with the cell</param>
        /// <returns>Text to display</returns>
        protected virtual string GetText(object data)
        {
            if (CellSource == null)
                return null;
            object text = GetValue(data);

            if (text == null)
                return null;

            string s = null;
            // The format string receives the raw value as {0}; a format that does not match the
            // value throws FormatException.
            if (!string.IsNullOrEmpty(Style.FormatString))
                s = string.Format(Style.FormatString, text);
            else
                s = text.ToString();

            // An empty result is turned into null so callers need only one check.
            return string.IsNullOrEmpty(s) ? null : s;
        }
    }
}
