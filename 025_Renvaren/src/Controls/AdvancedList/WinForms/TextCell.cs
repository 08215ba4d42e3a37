using System;
using System.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// A cell showing its value as text, in the list's font and the row's text colour. Text that
    /// does not fit ends in an ellipsis unless AutoHeight lets it wrap.
    /// </summary>
    public class TextCell : Cell
    {
        public TextCell()
        {
        }

        public TextCell(TextCell cell)
            : base(cell)
        {
        }

        internal override void Draw(Graphics g, Rectangle bounds, object value, AdvancedList list, Color foreColor, bool pressed)
        {
            string text = Convert.ToString(value);
            if (text.Length == 0)
            {
                return;
            }
            using (StringFormat format = CreateFormat(Alignment, AutoHeight))
            using (SolidBrush brush = new SolidBrush(foreColor))
            {
                if (AutoHeight)
                {
                    SizeF size = g.MeasureString(text, list.Font, bounds.Width, format);
                    bounds.Height = Math.Max(bounds.Height, (int)Math.Ceiling(size.Height));
                }
                g.DrawString(text, list.Font, brush, bounds, format);
            }
        }

        internal override string GetCutText(Graphics g, Rectangle bounds, object value, Font font)
        {
            string text = Convert.ToString(value);
            if (AutoHeight || text.Length == 0)
            {
                return null;
            }
            SizeF size = g.MeasureString(text, font);
            return size.Width > bounds.Width || size.Height > bounds.Height + 1 ? text : null;
        }
    }
}
