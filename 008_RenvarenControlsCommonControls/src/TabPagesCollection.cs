using System;
using System.Windows.Forms;

using Renvaren.Controls.CommonControls.Design;

namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Collection of tab pages
	/// </summary>
	[System.ComponentModel.Editor(typeof(TabPagesCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class TabPagesCollection : System.Collections.IList
	{
		Control				m_parent;
		TabControl			m_tabControl;
		System.Collections.ArrayList	m_list;

        ToolbarItemCollection m_ToolbarItemCollection;
        /// <summary>
        /// Creates tabpage collection
        /// </summary>
		/// <param name="aToolbarItemCollection">collection of tablbar items (for tab buttons)</param>
		/// <param name="tabControl">tab control reference</param>
		/// <param name="parent">parent control</param>
		public TabPagesCollection(TabControl tabControl, Control parent,ToolbarItemCollection aToolbarItemCollection)
		{
			m_parent  = parent;
			m_tabControl = tabControl;
			m_list = new System.Collections.ArrayList();
            m_ToolbarItemCollection = aToolbarItemCollection;
		}

		/// <summary>
		/// Adds new page
		/// </summary>
		/// <param name="page">tab page</param>
		public void Add(TabPage page)
		{

			Insert(Count, page);
		}

		/// <summary>
		/// Clears the collection
		/// </summary>
		public void Clear()
		{
			// Pages go from the front one at a time, so the tab control refreshes once per removed
			// page.
			while(Count>0)
				RemoveAt(0);
		}

		/// <summary>
		/// Determines whether page is in collection
		/// </summary>
		/// <param name="page">tab page</param>
		/// <returns>true if page is in collection, otherwise false</returns>
		public bool Contains(TabPage page)
		{
			return m_list.Contains(page);
		}

		/// <summary>
		/// Gets index of tab page
		/// </summary>
		/// <param name="page">tab page</param>
		/// <returns>index of tab page or -1 if not found</returns>
		public int IndexOf(TabPage page)
		{
			return m_list.IndexOf(page);
		}

		/// <summary>
		/// Inserts page at position
		/// </summary>
		/// <param name="index">position</param>
		/// <param name="page">tab page</param>
		public void Insert(int index, TabPage page)
		{
			// The list is updated first, so an out-of-range index throws here before any control
			// or tab button changes, and Count below already includes the new page.
			m_list.Insert(index, page);
			page.Dock = DockStyle.Fill;
            // Only a page that becomes the sole page keeps its panel visible; every later insert,
            // even at position 0, starts hidden.
            if (Count>1)
            {
                page.VisiblePanel = false;
            }

			m_parent.Controls.Add(page);
            // The tab button goes in at the same index, so buttons stay in page order.
            m_ToolbarItemCollection.Insert(index,page.TabItem);
			m_tabControl.OnChanged();
		}

		/// <summary>
		/// Removes page from collection
		/// </summary>
		/// <param name="page">tab page</param>
		public void Remove(TabPage page)
		{
			// For a page not in the collection the list stays unchanged, yet the tab control is
			// still told to refresh.
			m_parent.Controls.Remove(page);
			m_list.Remove(page);
            m_ToolbarItemCollection.Remove(page.TabItem);
			m_tabControl.OnChanged();
		}

		/// <summary>
		/// Removes page at specified position
		/// </summary>
		/// <param name="index">index position</param>
		public void RemoveAt(int index)
		{
			Remove((TabPage)m_list[index]);
		}

		/// <summary>
		/// Gets collection of pages
		/// </summary>
		/// <returns>enumerator of pages</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		/// <summary>
		/// Gets whether collection is read only
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets tab page at specified position
		/// </summary>
		public TabPage this[int index]
		{
			get
			{
				return((TabPage)m_list[index]);
			}
			set
			{
				RemoveAt(index);
				Insert(index, value);
			}
		}

		/// <summary>
		/// Gets or sets tab page by name
		/// </summary>
		public TabPage this[string name]
		{
			get
			{
				// The first page whose name matches wins; null when none matches.
				for(int num = m_list.Count, i = 0; i < num; i++)
				{
					TabPage page = (TabPage)m_list[i];
					if(page.Name == name)
					{
						return(page);
					}
				}
				return(null);
			}
			set
			{
				// Only the first match is replaced; with no match the collection stays as it is.
				for(int num = m_list.Count, i = 0; i < num; i++)
				{
					if(((TabPage)m_list[i]).Name == name)
					{
						this[i] = value;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Gets number of tab pages
		/// </summary>
		public int Count
		{
			get
			{
				return m_list.Count;
			}
		}

		#region IList Members

		/// <summary>
		/// A value that is not a TabPage throws InvalidCastException here and in the other IList
		/// members.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			Add((TabPage)value);
			// If the same page was added before, this returns its earlier position.
			return IndexOf((TabPage)value);
		}

		bool System.Collections.IList.Contains(object value)
		{
			return Contains((TabPage)value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return IndexOf((TabPage)value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			Insert(index, (TabPage)value);
		}

		bool System.Collections.IList.IsFixedSize
		{
			get { return false; }
		}

		void System.Collections.IList.Remove(object value)
		{
			Remove((TabPage)value);
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (TabPage)value;
			}
		}

		#endregion


		void System.Collections.ICollection.CopyTo(System.Array array, int index)
		{
			m_list.CopyTo(array, index);
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return false; }
		}

		object System.Collections.ICollection.SyncRoot
		{
			get { return this; }
		}

	}
}
