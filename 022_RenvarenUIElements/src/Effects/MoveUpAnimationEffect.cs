/*
 * Slides the destination image up into the animation area, scrolling the shown rows up by each
 * frame's step and drawing the newly exposed rows from the image.
 */
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;
using System.Drawing;

namespace Renvaren.UIElements.Effects
{
	internal class MoveUpAnimationEffect : MoveLeftAnimationEffect
	{
		protected override void OnPrepareScene(int diff)
		{
			int widthPart = m_animationArea.Width;
			int heightPart = m_animationArea.Height;
			m_curPos = (heightPart * m_perc) / 100;
			int step = m_curPos - m_oldPos;
			// With no row change since the last frame, nothing is scrolled or drawn.
			if (step == 0) return;

			Rectangle r = m_animationArea;
			if (ScrollDCApi.ScrollDC(m_graphics, 0, -step, m_animationArea, m_animationArea, out r))
				m_graphics.DrawImageEx(m_dst, r, new Rectangle(0, m_oldPos, widthPart, r.Height));

			// Updated only after drawing, because the source strip starts at the previous
			// m_oldPos.
			m_oldPos = m_curPos;
		}
	}
}
