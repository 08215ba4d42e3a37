/*
 * Slides the destination image down into the animation area, scrolling the shown rows by each
 * frame's step and painting only the exposed strip.
 */
using Renvaren.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Internals;
using System.Drawing;

namespace Renvaren.UIElements.Effects
{
	internal class MoveDownAnimationEffect : MoveLeftAnimationEffect
	{
		protected override void OnPrepareScene(int diff)
		{
			int widthPart = m_animationArea.Width;
			int heightPart = m_animationArea.Height;
			m_curPos = (heightPart * m_perc) / 100;
			int step = m_curPos - m_oldPos;
			if (step == 0) return;
			m_oldPos = m_curPos;

			Rectangle r = m_animationArea;
			// Source rows start at height minus m_curPos, e.g. 150 when the height is 200 at 25%.
			if (ScrollDCApi.ScrollDC(m_graphics, 0, step, m_animationArea, m_animationArea, out r))
				m_graphics.DrawImageEx(m_dst, r, new Rectangle(0, heightPart - m_curPos, widthPart, r.Height));
		}
	}
}
