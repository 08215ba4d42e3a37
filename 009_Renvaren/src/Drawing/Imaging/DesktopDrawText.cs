/*
 * Draws a line of text onto a Graphics surface, first painting an optional shadow copy shifted by
 * DrawTextHelper.ShadowOffset when a shadow brush is given.
 */
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
    internal struct DesktopDrawText : IDrawText
    {
        private Font font;
        private Brush shadowBrush;
        private Graphics graphics;

        public DesktopDrawText(Graphics gr, Font fnt, Brush shadowBrsh)
        {
            font = fnt;
            graphics = gr;
            shadowBrush = shadowBrsh;
        }

        public void DrawText(Brush brush, string line, float x, float y, float width, float height, int textIndex)
        {
            // The shadow is painted before the main text so that the main text covers it, and a
            // null shadow brush leaves only the plain text.
            if (shadowBrush != null)
            {
                graphics.DrawString(line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset, StringFormat.GenericTypographic);
            }
            graphics.DrawString(line, font, brush, x, y, StringFormat.GenericTypographic);
        }

    }
}
