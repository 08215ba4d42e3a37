/*
 * Animates a horizontal slide to the left inside a rectangle, driven by a completion percentage.
 * OnInit validates and stores the two bitmaps, the graphics and the area and resets progress;
 * PrepareScene must follow it and redraws only when the percentage has risen. Each step first
 * scrolls the painted pixels left and draws the exposed strip from the destination bitmap; if
 * scrolling fails it repaints both bitmaps as two adjoining bands.
 */
using System.Drawing;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements.Effects
{
	internal class MoveLeftAnimationEffect : IAnimationEffect
	{

		protected VirtualBitmap m_src;
		protected VirtualBitmap m_dst;
		protected Graphics m_graphics;
		protected Rectangle m_animationArea;

		protected int m_perc;
		#region IAnimationEffect Members

		public bool OnInit(Graphics g, Rectangle rect, VirtualBitmap src, VirtualBitmap dst)
		{
			if (src == null || dst == null)				
				return false;

			if (src.Width == 0 || dst.Width == 0)
				return false;

			int areaWidth = rect.Width;
			int areaHeight = rect.Height;
			// Both bitmaps must cover the whole area and share one pixel format, otherwise the
			// effect does not start.
			if (src.Width < areaWidth || dst.Width < areaWidth || src.Height < areaHeight || dst.Height < areaHeight || src.PixelFormat != dst.PixelFormat)
				return false;

			// set local members
			m_perc = 0;
			m_src = src;
			m_dst = dst;
			m_graphics = g;
			m_animationArea = rect;
			return true;
		}

		public bool PrepareScene(int perc)
		{
			if (perc > 100) perc = 100;
			else if (perc < 0) perc = 0;

			// Only forward progress redraws; a repeated or lower value returns true until 100 is
			// reached, after which it returns false.
			int diff = perc - m_perc;
			if (diff > 0)
			{
				m_perc = perc;
				OnPrepareScene(diff);
				return true;
			}
			if (m_perc < 100) return true;
			return false;

		}

		#endregion

        protected virtual void OnPrepareScene(int diff) 
        {			
			int width = m_animationArea.Width;
			// number of pixels that need to be moved
			int moveSize = (width * diff) / 100;
			int height = m_animationArea.Height;
			Rectangle clipRect = m_animationArea;
					 
			Rectangle clippedBoundary;
			// With a width of 200 and a diff of 10, the area scrolls by 20 pixels.
			if (ScrollDCApi.ScrollDC(m_graphics, -moveSize, 0, m_animationArea, m_animationArea, out clippedBoundary) == true)		
			{
                int dstX = (width * (m_perc - diff)) / 100;
                GraphicsEx.DrawImageEx(m_graphics, m_dst, clippedBoundary, new Rectangle(dstX, 0, clippedBoundary.Width, height));				
				return;
			}
			
			int top = m_animationArea.Top;
			int left = m_animationArea.Left;
			int imageSize1 = (width * m_perc) / 100;
			int imageSize2 = width - imageSize1;
            GraphicsEx.DrawImageEx(m_graphics, m_src, new Rectangle(left, top, imageSize1, height), new Rectangle(imageSize2, 0, imageSize1, height));
            GraphicsEx.DrawImageEx(m_graphics, m_dst, new Rectangle(imageSize1 + left, top, imageSize2, height), new Rectangle(0, 0, imageSize2, height));		
		}
	}
}
