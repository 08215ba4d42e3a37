/*
 * Mirrors the left slide: each step scrolls the painted area to the right and fills the exposed
 * strip from the destination bitmap, and the fallback repaint swaps which bitmap fills each band.
 * Validation and percentage tracking come from the base class.
 */
using System.Drawing;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements.Effects
{
	internal class MoveRightAnimationEffect : MoveLeftAnimationEffect
	{
		protected override void OnPrepareScene(int diff)
		{
 			int width = m_animationArea.Width;
			// number of pixels that need to be moved
			int moveSize = (width * diff) / 100;
			int height = m_animationArea.Height;
			Rectangle clipRect = m_animationArea;

			Rectangle clippedBoundary;
			if (ScrollDCApi.ScrollDC(m_graphics, moveSize, 0, m_animationArea, m_animationArea, out clippedBoundary) == true)			
			{
                // The strip's source x comes from the remaining percentage, for example 150 for
                // width 200 at 25 percent.
                int dstX = (width * (100 - m_perc)) / 100;                
                GraphicsEx.DrawImageEx(m_graphics, m_dst, clippedBoundary, new Rectangle(dstX, 0, clippedBoundary.Width, height));
				return;
			}
			
			int top = m_animationArea.Top;
			int left = m_animationArea.Left;
			int imageSize1 = (width * m_perc) / 100;
			int imageSize2 = width - imageSize1;
            GraphicsEx.DrawImageEx(m_graphics, m_dst, new Rectangle(left, top, imageSize1, height), new Rectangle(imageSize2, 0, imageSize1, height));
            GraphicsEx.DrawImageEx(m_graphics, m_src, new Rectangle(imageSize1 + left, top, imageSize2, height), new Rectangle(0, 0, imageSize2, height));		
		}


	}
}
