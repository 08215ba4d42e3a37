using System;
using System.Drawing;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// A cell showing its value as text in the box's font and the item's text colour.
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

        internal override void Draw(Graphics g, Rectangle bounds, object value, AdvancedComboBox owner, Color foreColor)
        {
            using (StringFormat format = CreateFormat(Alignment))
            using (SolidBrush brush = new SolidBrush(foreColor))
            {
                g.DrawString(Convert.ToString(value), owner.Font, brush, bounds, format);
            }
        }
    }
}
