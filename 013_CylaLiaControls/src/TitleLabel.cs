/*
 * Plain control with a light gray background that draws its text centred, in its own font and
 * colour.
 */
using System.Windows.Forms;
using System.Drawing;
using CylaLia.Tools.CF;

namespace CylaLia.Controls
{
    public class TitleLabel : Control
    {

        public TitleLabel()
        {
            BackColor = Color.LightGray;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
            // Centres by halving the spare space: width 100 and text 40 wide give x 30; the value
            // turns negative when the text is wider than the control.
            int x = (this.Width - (int)textSize.Width) / 2;
            int y = (this.Height - (int)textSize.Height) / 2;
            e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), new Rectangle(x,y,(int)textSize.Width+1,(int)textSize.Height));
        }


    }
}
