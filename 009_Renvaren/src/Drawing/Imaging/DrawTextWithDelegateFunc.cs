using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	///<summary>
	///Struct to wrap arguments of DrawString implementation using DrawTextLine delegate.
	///</summary>
	internal struct DrawTextWithDelegateFunc : IDrawText
	{
		/// <summary>
		/// Holds the drawing state; being a struct, it is copied by value when handed on.
		/// </summary>
		private Font font;
		private Brush shadowBrush;
		private Graphics graphics;
		private GraphicsEx.DrawTextLine drawTextLineDelegate;
		
		///<summary>
		///Constructor - assigns arguments to members
		///</summary>
		public DrawTextWithDelegateFunc(Graphics gr, GraphicsEx.DrawTextLine drawDelegate, Font fnt, Brush shadowBrsh)
		{
			font = fnt;
			graphics = gr;
			shadowBrush = shadowBrsh;
			drawTextLineDelegate = drawDelegate;
		}

		///<summary>
		///Draws Text using DrawTextLine delegates Invoke
		///</summary>
		public void DrawText(Brush brush, string line, float x, float y, float width, float height, int textIndex)
		{
			// The shadow is drawn first, moved by ShadowOffset on both axes, so the main text
			// paints over it.
			if (shadowBrush != null)
				drawTextLineDelegate.Invoke(graphics, line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset, width, height, textIndex);
			drawTextLineDelegate.Invoke(graphics, line, font, brush, x, y, width, height, textIndex);
		}
	}
}
