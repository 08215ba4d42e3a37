/*
 * Defines the kinds of grid change notification and an event argument that pairs one kind with an
 * untyped parameter, delivered through the ParameterizedChangedEventHandler delegate.
 */
namespace Renvaren.Controls.AdvancedTree
{
	internal enum GridEventArgsType
	{
		Empty			= 0,
		Repaint			= 1,
		Resize			= 3,
		Refresh			= 5,
		VScroll			= 9,
		NodeChange		= 19,
		BeforeExpand    = 51,
		AfterExpand		= 52,
		BeforeCollapse  = 53,
		AfterCollapse	= 54,
	}

	internal delegate void ParameterizedChangedEventHandler(object sender, ParameterizedChangedEventArgs e);

	internal class ParameterizedChangedEventArgs : System.EventArgs
	{
		GridEventArgsType m_Type;
		object m_oParam;

		public ParameterizedChangedEventArgs(GridEventArgsType type, object oParam)
		{
			m_Type	= type;
			m_oParam = oParam;
		}

		public virtual GridEventArgsType Type
		{
			get
			{
				return m_Type;
			}
		}

		public object Param
		{
			get
			{
				return m_oParam;
			}
			// Unlike Type, Param can be replaced after construction, so any code holding this same
			// instance sees the new value.
			set
			{
				m_oParam = value;
			}
		}
	}
}
