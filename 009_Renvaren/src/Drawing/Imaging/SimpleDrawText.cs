using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	///<summary>
	///Struct to wrap texts arguments for simple drawing (without delegate)
	///</summary>
	internal struct SimpleDrawText : IDrawText
	{
		/// <summary>
		/// Draws through GenericTypographic so drawn widths match the widths measured for wrapping.
		/// </summary>
		private Font font;
		private Brush shadowBrush;
		private Graphics graphics;

		///<summary>
		///Constructor - assigns arguments to members
		///</summary>
		public SimpleDrawText(Graphics gr, Font fnt, Brush shadowBrsh)
		{
			font = fnt;
			graphics = gr;
			shadowBrush = shadowBrsh;
		}

		///<summary>
		///Draws Text
		///</summary>
		public void DrawText(Brush brush, string line, float x, float y, float width, float height, int textIndex)
		{
			// The shadow goes first at ShadowOffset so the main text lies on top of it.
			if (shadowBrush != null)
				DrawTextHelper.DrawString(graphics, line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset);
			DrawTextHelper.DrawString(graphics, line, font, brush, x, y);
		}
	}
}
