using System;
using System.ComponentModel;

namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Provides data for events about one item of a <see cref="ToolbarControl"/>.
	/// </summary>
	public class ToolbarItemEventArgs : EventArgs
	{
		private ToolbarItem m_item;
		private int m_index;

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolbarItemEventArgs"/> class.
		/// </summary>
		/// <param name="item">The toolbar item.</param>
		/// <param name="index">Index of the item in its toolbar, or -1 when it is in none.</param>
		public ToolbarItemEventArgs(ToolbarItem item, int index)
		{
			m_item = item;
			m_index = index;
		}

		/// <summary>
		/// Gets the toolbar item.
		/// </summary>
		public ToolbarItem Item
		{
			get { return m_item; }
		}

		/// <summary>
		/// Gets the index of the item.
		/// </summary>
		public int Index
		{
			get { return m_index; }
		}
	}

	/// <summary>
	/// Provides data for the SelectionChanging event: the selection that is about to change and
	/// whether the change is cancelled.
	/// </summary>
	public class SelectionChaningEventArgs : CancelEventArgs
	{
		private int m_oldIndex;
		private int m_newIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionChaningEventArgs"/> class.
		/// </summary>
		/// <param name="oldIndex">Index selected now, or -1.</param>
		/// <param name="newIndex">Index about to be selected, or -1.</param>
		public SelectionChaningEventArgs(int oldIndex, int newIndex)
		{
			m_oldIndex = oldIndex;
			m_newIndex = newIndex;
		}

		/// <summary>
		/// Gets the index selected now.
		/// </summary>
		public int OldIndex
		{
			get { return m_oldIndex; }
		}

		/// <summary>
		/// Gets the index about to be selected.
		/// </summary>
		public int NewIndex
		{
			get { return m_newIndex; }
		}
	}
}
