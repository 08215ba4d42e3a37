using System.Drawing;
using Renvaren.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    public partial class RowTemplate
    {
        /// <summary>
        /// Gradient painted over the row's BackColor; null for none.
        /// </summary>
        public GradientColor GradientBackColor { get; set; }

        partial void PaintGradient(Graphics g, Rectangle bounds)
        {
            if (GradientBackColor != null)
            {
                GradientBackColor.Draw(g, bounds);
            }
        }
    }
}
