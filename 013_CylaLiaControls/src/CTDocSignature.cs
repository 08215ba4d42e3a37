/*
 * A PictureBox that captures a freehand signature with the mouse. A press records the start point
 * and turns drawing on. Each move while the button is down draws a 2-pixel black segment from the
 * last point onto a white bitmap held in Image, which is created at the first stroke. Release
 * turns drawing off. Every repaint draws a dark gray frame over the picture, and ClearWindow drops
 * the bitmap so the next stroke starts on a fresh one.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CylaLia.Controls
{
    public class CTDocSignature : System.Windows.Forms.PictureBox
    {
        #region private elements
        private System.ComponentModel.IContainer components;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

        }

        #region public elements

        /// <summary>
        /// isMouseDown gates MouseMove, and lastPoint is where the next segment starts.
        /// </summary>
        private bool isMouseDown = false;
        private Point lastPoint = Point.Empty;

        public CTDocSignature()
        {
            InitializeComponent();
            this.MouseDown += new MouseEventHandler(PictureBox_MouseDown);
            this.MouseMove += new MouseEventHandler(PictureBox_MouseMove);
            this.MouseUp += new MouseEventHandler(PictureBox_MouseUp);
            this.BackColor = Color.White;
            this.Paint += new PaintEventHandler(pictureBox1_Paint);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Storing the press position makes the first segment begin exactly where the button went
        /// down, not at the previous stroke's end.
        /// </summary>
        private void PictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            lastPoint.X = e.X;
            lastPoint.Y = e.Y;
            isMouseDown = true;
        }

        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            int padding = 2;
            Pen DarkGrayPen = new Pen(Color.DarkGray);
            // The frame starts at (1,1) and is 4 pixels smaller than the control. For a 100×50
            // control it spans x 1 to 97 and y 1 to 47, leaving a thin margin inside the edges.
            e.Graphics.DrawRectangle(DarkGrayPen, 1, 1, this.Width - padding * 2, this.Height - padding * 2);
            DarkGrayPen.Dispose();
        }

        private void PictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // The bitmap is sized to the control at the first stroke; later resizes do not
                // resize it.
                if (this.Image == null)
                {
                    Bitmap bmp = new Bitmap(this.Width, this.Height);
                    this.Image = bmp;
                    using (Graphics g = Graphics.FromImage(this.Image))
                    {
                        g.Clear(Color.White);
                    }
                }

                using (Graphics g = Graphics.FromImage(this.Image))
                    g.DrawLine(new Pen(System.Drawing.Color.Black, 2), lastPoint.X, lastPoint.Y, e.X, e.Y);

                // Invalidate makes the new segment and the frame repaint.
                this.Invalidate();

                // Moving lastPoint forward chains the segments into one continuous line.
                lastPoint.X = e.X;
                lastPoint.Y = e.Y;
            }
        }

        private void PictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            isMouseDown = false;
            lastPoint = Point.Empty;
        }

        /// <summary>
        /// Does nothing when there is no image. After it runs, the next MouseMove with the button
        /// down creates a new white bitmap.
        /// </summary>
        public void ClearWindow()
        {
            if (this.Image != null)
            {
                this.Image = null;
                this.Invalidate();
            }
        }

        #endregion
    }
}
