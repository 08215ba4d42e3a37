/*
 * Queues scroll animations and later plays them together, blocking the calling thread. Each
 * AnimateElement call builds an AnimationInfo with the shared duration and keeps it only when it
 * reports motion. DoAnimation flags elements as animating, sets start positions, steps them by
 * elapsed time until the duration ends or nothing moves, then sets end positions and empties the
 * queue.
 */
using System;
using System.Collections.Generic;
using Renvaren.Controls;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls.SmartGrid;

namespace Renvaren.UIElements.Internals
{
	class AnimationHelper
	{
		/// <summary>
		/// Pending animations, cleared after each DoAnimation run.
		/// </summary>
		List<AnimationInfo> m_list = new List<AnimationInfo>();
		uint m_animationDuration = 500;
		public AnimationHelper(uint duration)
		{
			m_animationDuration = duration;
		}

		public void AnimateElement(UIScrollView element, Point to)
		{
			AnimationInfo info = new AnimationInfo(element, element.ScrollPosition, to, m_animationDuration);
			if (info.m_animate)
				m_list.Add(info);
		}
		public void AnimateElement(UIListView element, int selFrom, int selTo)
		{
			// Selection indices become scroll positions, so list animations use the same path.
			Point from = element.IndexToScrollPos(selFrom);
			Point to = element.IndexToScrollPos(selTo);
			AnimationInfo info = new AnimationInfo(element, from, to, m_animationDuration);
			if (info.m_animate)
				m_list.Add(info);
		}

		/// <summary>
		/// Blocks the calling thread until the duration passes or every element reaches its end, then empties
		/// the queue.
		/// </summary>
		public void DoAnimation()
		{
			if (m_list.Count == 0)
				return;

			uint startTime = (uint)Environment.TickCount;
			// For a 500 ms duration starting at tick 1000, the loop runs until tick 1500.
			uint endTime = startTime + m_animationDuration;
			uint currentTime = startTime;
			bool atLeastOneAnimated = true;

			foreach (AnimationInfo info in m_list)
			{
				info.m_element.SetFlags(ElementInternalFlags.IsAnimating, true);
				// When SetScrollPosition returns false, OnTouchScroll is called directly with a
				// Start event.
				if(!info.m_element.SetScrollPosition(info.m_startPosition, ScrollType.Start))
					info.m_element.OnTouchScroll(new UIScrollEventArgs(ScrollType.Start, info.m_element.ScrollPosition, info.m_startPosition));
			}
			while (endTime > (currentTime = (uint)Environment.TickCount))
			{
				// Stop early once a whole pass found every element at its end position.
				if (!atLeastOneAnimated)
					break;
				
				atLeastOneAnimated = false;
				foreach (AnimationInfo info in m_list)
				{
					Point currentPos = info.m_element.ScrollPosition;
					if (currentPos != info.m_endPosition)
					{
						atLeastOneAnimated = true;
						// Position comes from elapsed time, so slow passes skip ahead instead of
						// lagging.
						Point timePos = info.GetPositionAtTime((int)(currentTime - startTime));
						if (timePos != currentPos)
						{
							atLeastOneAnimated = true;
							info.m_element.SetScrollPosition(timePos, ScrollType.Scroll);
						}
					}
				}
			}
			foreach (AnimationInfo info in m_list)
			{
				// End positions are set after the loop whatever the timing, so each element
				// finishes on its target.
				if (!info.m_element.SetScrollPosition(info.m_endPosition, ScrollType.End))
					info.m_element.OnTouchScroll(new UIScrollEventArgs(ScrollType.End, info.m_element.ScrollPosition, info.m_endPosition));
				info.m_element.SetFlags(ElementInternalFlags.IsAnimating, false);
			}
			m_list.Clear();
		}
	}
}
