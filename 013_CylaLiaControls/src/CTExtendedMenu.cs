/*
 * A plain white control that draws a one-pixel gray border after base painting, sized from the
 * clip rectangle rather than from the control bounds.
 */
using Renvaren.Controls.OutlookControls;
using System.Windows.Forms;
using System.Drawing;

namespace CylaLia.Controls
{
    public class CTExtendedMenu : Control
    {
        public CTExtendedMenu()
        {
            this.BackColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.DrawRectangle(new Pen(Color.FromArgb(168,178,186)), 0, 0, e.ClipRectangle.Width - 1, e.ClipRectangle.Height-1);
        }
    }
}
