/*
 * Animates a FrameworkElement's Height in a straight line from its current value to a target over
 * a set number of milliseconds. A DispatcherTimer drives it. Each tick works out the height from
 * the time since BeginAnimation. Once the duration has passed, it sets the target height, stops
 * the timer and raises Completed.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Renvaren.Controls.Internal
{
	internal class ElementHeightAnimator
	{
		private DispatcherTimer m_timer;
		private double m_h1;
		private double m_h2;
		private int m_duration;
		private int m_startTime;
		private FrameworkElement m_element;

		public event EventHandler Completed;

		public void BeginAnimation(FrameworkElement el, double targetHeight, int durationMillisecs, int nSteps)
		{
			m_element = el;
			m_h1 = el.Height;
			m_h2 = targetHeight;
			m_duration = durationMillisecs;
			m_startTime = Environment.TickCount;
			// nSteps only sets the tick interval, rounded up: 300 ms over 4 steps gives (300+3)/4
			// = 75 ms. With one step or fewer, a single tick fires after the full duration.
			int interval = nSteps > 1 ? (durationMillisecs + nSteps - 1) / nSteps : durationMillisecs;
			m_timer = new DispatcherTimer();
			m_timer.Interval = new TimeSpan(0, 0, 0, 0, interval);
			m_timer.Tick += UpdateHeight;
			m_timer.Start();
		}

		private void Stop()
		{
			m_timer.Stop();
			m_timer.Tick -= UpdateHeight;
			m_timer = null;
			if (Completed != null)
				Completed(this, new EventArgs());
		}

		private void UpdateHeight(object sender, EventArgs e)
		{
			int elapsed = Environment.TickCount - m_startTime;
			if (elapsed >= m_duration)
			{
				m_element.Height = m_h2;
				Stop();
				return;
			}
			m_element.Height = m_h1 + (m_h2 - m_h1) / m_duration * elapsed;
		}
	}
}
