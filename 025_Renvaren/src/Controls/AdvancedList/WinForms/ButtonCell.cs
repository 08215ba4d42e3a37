using System;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// A push button in a row. A tap on it raises the list's ButtonClick (and CellClick) instead of
    /// selecting the row. It shows Text, or its value when Text is empty.
    /// </summary>
    public class ButtonCell : Cell
    {
        public ButtonCell()
        {
            Text = string.Empty;
            AutoTransparent = true;
            BackColor = SystemColors.Control;
            PressedBackColor = SystemColors.ControlDark;
        }

        public string Text { get; set; }

        /// <summary>
        /// When set, the button is drawn without its own background while not pressed.
        /// </summary>
        public bool AutoTransparent { get; set; }

        public Color BackColor { get; set; }

        public Color PressedBackColor { get; set; }

        internal override void Draw(Graphics g, Rectangle bounds, object value, AdvancedList list, Color foreColor, bool pressed)
        {
            Rectangle face = Rectangle.Inflate(bounds, -1, -1);
            if (pressed || !AutoTransparent)
            {
                using (SolidBrush back = new SolidBrush(pressed ? PressedBackColor : BackColor))
                {
                    g.FillRectangle(back, face);
                }
            }
            using (Pen border = new Pen(ControlPaint.Dark(BackColor)))
            {
                g.DrawRectangle(border, face.X, face.Y, face.Width - 1, face.Height - 1);
            }
            string text = !string.IsNullOrEmpty(Text) ? Text : Convert.ToString(value);
            using (StringFormat format = CreateFormat(Alignment.MiddleCenter, false))
            using (SolidBrush brush = new SolidBrush(foreColor))
            {
                g.DrawString(text, list.Font, brush, face, format);
            }
        }
    }
}
