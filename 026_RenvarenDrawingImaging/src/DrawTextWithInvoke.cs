/*
 * Draws one line of text by invoking a reflected drawing method on a stored Graphics, first
 * painting an offset shadow copy when a shadow brush is given. The constructor fixes graphics,
 * method and font for every later DrawText call.
 */
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Drawing.Imaging
{
    struct DrawTextWithInvoke : IDrawText
    {
        Font font;
        Brush shadowBrush;
        Graphics graphics;
        MethodInfo m_drawString;

        public DrawTextWithInvoke(Graphics gr, MethodInfo drawString, Font fnt, Brush shadowBrsh)
        {
            this.font = fnt;
            this.graphics = gr;
            this.m_drawString = drawString;
            this.shadowBrush = shadowBrsh;
        }

        public void DrawText(Brush brush, string line, float x, float y, float width, float height, int textIndex)
        {
            // The shadow is drawn first so the main text paints over it, and a null shadow brush
            // skips it.
            if (shadowBrush != null)
                m_drawString.Invoke(graphics, new object[] { line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset, DrawTextHelper.GenericTypographic });
            m_drawString.Invoke(graphics, new object[] { line, font, brush, x, y, DrawTextHelper.GenericTypographic });
        }
    }
}
