/*
 * Internal drawing contracts: a text-drawing callback, copy and fill primitives on an image, and a
 * section record for repeated image tiling.
 */
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	#region IDrawText interface
	internal interface IDrawText
	{
		void DrawText(Brush brush, string line, float x, float y, float width, float height, int textIndex);
	}
	#endregion

	#region IImagePrimitives interface
	internal interface IImagePrimitives
	{
		void Copy(int dstX, int dstY, Rectangle srcRect);
		void Copy(Rectangle destRect, Rectangle srcRect);
		void Fill(Rectangle r, int imgX, int imgY);
		void Fill(Rectangle r, Color col);
	}
	#endregion

	#region ImageRepeatSection structure
	/// <summary>
	/// Maps a span of the source image, given by start and length, to a start position in the view.
	/// </summary>
	internal struct ImageRepeatSection
	{
		public int imgPos;
		public int imgSize;
		public int viewPos;
	}
	#endregion
}
