/*
 * Keeps appearance per element state in four slots, each pairing a text style with a background
 * brush and indexed by the ElementState value. Only the normal slot, index 0, is filled by the
 * constructor; the setters create other slots on demand and the getters return null until then.
 * Dispose releases every brush and text and drops the array.
 */
using System;

namespace Renvaren.UIElements
{
	internal class UIBaseAppearance : IDisposable
	{
		const int m_stateCount = 4;
		/// <summary>
		/// The slot index is the cast ElementState, so states must map to 0 through 3.
		/// </summary>
		AppearanceObjects[] m_state = new AppearanceObjects[m_stateCount];

		public UIBaseAppearance(object owner)
		{
			this.Owner = owner;
			this.m_state[0] = new AppearanceObjects();
			this.m_state[0].Text = new UIText();
			this.m_state[0].Background = new UIBrush();
		}

		#region IDisposable members

		public void Dispose()
		{
			if (m_state != null)
			{
				foreach (AppearanceObjects state in m_state)
				{
					if (state != null)
					{
						if (state.Background != null)
						{
							state.Background.Dispose();
						}
						if (state.Text != null)
						{
							state.Text.Dispose();
						}
					}
				}
				m_state = null;
			}
		}

		#endregion

		public object Owner { get; private set; }

		/// <summary>
		/// Only backgrounds are scaled; text styles are left unchanged.
		/// </summary>
		public void Scale(float dx, float dy)
		{
			if (m_state != null)
			{
				foreach (AppearanceObjects state in m_state)
				{
					if (state != null && state.Background != null)
					{
						state.Background.Scale(dx, dy);
					}
				}
			}
		}

		public UIBaseAppearance Clone(UIElement owner)
		{
			UIBaseAppearance clone = new UIBaseAppearance(owner);
			for (int i = 0; i < m_stateCount; i++)
			{
				if (m_state[i] != null)
				{
					// Present slots are copied through the AppearanceObjects copy constructor,
					// replacing the clone's default normal slot; empty slots stay null.
					clone.m_state[i] = new AppearanceObjects(m_state[i]);
				}
			}
			return clone;
		}

		public AppearanceObjects NormalStyle { get { return m_state[0]; } }
		public AppearanceObjects Style(ElementState state) { return m_state[(int)state]; }

		public UIText Text(ElementState state)
		{
			if (m_state[(int)state] == null) return null;
			return m_state[(int)state].Text;
		}
		public void SetText(ElementState state, UIText txt)
		{
			if (m_state[(int)state] == null) m_state[(int)state] = new AppearanceObjects();
			m_state[(int)state].Text = txt;
		}

		public bool HasBackground(ElementState state)
		{
			// A null slot, or a brush that UIBrush.IsNull rejects, counts as no background.
			return (m_state[(int)state] != null && !UIBrush.IsNull(m_state[(int)state].Background));
		}
		public UIBrush GetBackground(ElementState state)
		{
			if (m_state[(int)state] == null) return null;
			return m_state[(int)state].Background;
		}
		public void SetBackground(ElementState state, UIBrush stateBkgnd)
		{
			if (m_state[(int)state] == null) m_state[(int)state] = new AppearanceObjects();
			m_state[(int)state].Background = stateBkgnd;
		}

		public UIBrush Background 
		{ 
			get 
			{
				// A missing normal brush is created on first read, and a UIElement owner is then
				// told through SetBackground for the normal state.
				if (m_state[0].Background == null)
				{
					m_state[0].Background = new UIBrush();
					if (Owner != null && Owner is UIElement)
						((UIElement)Owner).SetBackground(ElementState.Normal);
				}				
				return m_state[0].Background; 
			} 
		}
	}
}
