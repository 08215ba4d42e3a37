using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using Renvaren.Controls.CommonControls.Design;

namespace Renvaren.Controls.CommonControls
{
	#region TabPage

	/// <summary>
	/// A page of a <see cref="TabControl"/>: a panel with the toolbar item that is its tab button.
	/// </summary>
	[Designer(typeof(TabPageDesigner), typeof(IDesigner))]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class TabPage : Panel
	{
		private ToolbarItem m_tabItem = new ToolbarItem();

		/// <summary>
		/// Initializes a new instance of the <see cref="TabPage"/> class.
		/// </summary>
		public TabPage()
		{
		}

		/// <summary>
		/// Gets the tab button of the page.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ToolbarItem TabItem
		{
			get { return m_tabItem; }
		}

		/// <summary>
		/// Gets or sets the text of the page; it is shown on the tab button as well.
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				m_tabItem.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the page's panel is shown; the tab control shows only the selected
		/// page.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool VisiblePanel
		{
			get { return Visible; }
			set { Visible = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_tabItem.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	#endregion TabPage

	#region TabControl

	/// <summary>
	/// A set of pages of which one is shown at a time, chosen by the buttons of a toolbar docked
	/// to one side.
	/// </summary>
	[Designer(typeof(TabControlDesigner), typeof(IDesigner))]
	[DefaultEvent("SelectedIndexChanged")]
	[DefaultProperty("TabPages")]
	public class TabControl : Control, ISupportInitialize
	{
		/// <summary>
		/// Called while loading from XML for the page collection and for each page, so a designer
		/// can site them.
		/// </summary>
		public delegate void DesignTimeCallback(object obj, object param);

		private ToolbarControl m_toolbar;
		private TabPagesCollection m_tabPages;
		private TabsDockType m_dockType = TabsDockType.Top;
		private int m_selectedIndex = -1;
		private bool m_initializing;

		/// <summary>
		/// Occurs when another page was selected.
		/// </summary>
		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="TabControl"/> class.
		/// </summary>
		public TabControl()
		{
			m_toolbar = new ToolbarControl();
			m_toolbar.Size = new Size(100, 30);
			m_toolbar.Dock = DockStyle.Top;
			m_toolbar.SelectionChanged += ToolbarSelectionChanged;
			Controls.Add(m_toolbar);
			m_tabPages = new TabPagesCollection(this, this, m_toolbar.Items);
		}

		/// <summary>
		/// Gets the pages.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TabPagesCollection TabPages
		{
			get { return m_tabPages; }
		}

		/// <summary>
		/// Gets or sets the side the tab buttons are on.
		/// </summary>
		[DefaultValue(TabsDockType.Top)]
		public TabsDockType DockType
		{
			get { return m_dockType; }
			set
			{
				m_dockType = value;
				switch (value)
				{
					case TabsDockType.Left:
						m_toolbar.Dock = DockStyle.Left;
						m_toolbar.DockType = ToolbarDockType.Vertical;
						break;
					case TabsDockType.Right:
						m_toolbar.Dock = DockStyle.Right;
						m_toolbar.DockType = ToolbarDockType.Vertical;
						break;
					case TabsDockType.Bottom:
						m_toolbar.Dock = DockStyle.Bottom;
						m_toolbar.DockType = ToolbarDockType.Horizontal;
						break;
					default:
						m_toolbar.Dock = DockStyle.Top;
						m_toolbar.DockType = ToolbarDockType.Horizontal;
						break;
				}
				PerformLayout();
			}
		}

		/// <summary>
		/// Gets or sets the size of the tab button bar (its height when the tabs are on top or
		/// bottom, its width when they are on a side).
		/// </summary>
		public Size ToolbarSize
		{
			get { return m_toolbar.Size; }
			set { m_toolbar.Size = value; }
		}

		/// <summary>
		/// Gets or sets the background image; it is drawn behind the tab buttons.
		/// </summary>
		public override Image BackgroundImage
		{
			get { return base.BackgroundImage; }
			set
			{
				base.BackgroundImage = value;
				m_toolbar.BackgroundImage = value;
			}
		}

		/// <summary>
		/// Gets or sets the index of the selected page, or -1. A value set before the pages are
		/// added takes effect once the page exists.
		/// </summary>
		[DefaultValue(-1)]
		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			set
			{
				m_selectedIndex = value;
				ApplySelection();
			}
		}

		/// <summary>
		/// Gets or sets the selected page.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TabPage SelectedTab
		{
			get { return (m_selectedIndex >= 0 && m_selectedIndex < m_tabPages.Count) ? m_tabPages[m_selectedIndex] : null; }
			set { SelectedIndex = m_tabPages.IndexOf(value); }
		}

		/// <summary>
		/// Area the pages are shown in: the client area less the tab buttons.
		/// </summary>
		public Rectangle GetClientArea()
		{
			Rectangle area = ClientRectangle;
			switch (m_dockType)
			{
				case TabsDockType.Left:
					area.X += m_toolbar.Width;
					area.Width -= m_toolbar.Width;
					break;
				case TabsDockType.Right:
					area.Width -= m_toolbar.Width;
					break;
				case TabsDockType.Bottom:
					area.Height -= m_toolbar.Height;
					break;
				default:
					area.Y += m_toolbar.Height;
					area.Height -= m_toolbar.Height;
					break;
			}
			return area;
		}

		/// <summary>
		/// Called by <see cref="TabPagesCollection"/> after pages were added, removed or replaced.
		/// </summary>
		public void OnChanged()
		{
			// The toolbar must be last in the Controls collection so that it is docked first and
			// the pages fill the rest.
			m_toolbar.SendToBack();
			ApplySelection();
			Invalidate();
		}

		/// <summary>
		/// Shows the selected page, hides the others and selects its tab button.
		/// </summary>
		private void ApplySelection()
		{
			if (m_initializing)
			{
				return;
			}
			int count = m_tabPages.Count;
			if (m_selectedIndex >= count)
			{
				m_selectedIndex = count - 1;
			}
			if (m_selectedIndex < 0 && count > 0)
			{
				m_selectedIndex = 0;
			}
			for (int i = 0; i < count; i++)
			{
				m_tabPages[i].VisiblePanel = (i == m_selectedIndex);
			}
			if (m_toolbar.SelectedIndex != m_selectedIndex)
			{
				m_toolbar.SelectedIndex = m_selectedIndex;
			}
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		private int m_lastRaisedIndex = -1;

		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (m_lastRaisedIndex == m_selectedIndex)
			{
				return;
			}
			m_lastRaisedIndex = m_selectedIndex;
			if (SelectedIndexChanged != null)
			{
				SelectedIndexChanged(this, e);
			}
		}

		private void ToolbarSelectionChanged(object sender, EventArgs e)
		{
			// A click on a tab button selects its page.
			if (m_toolbar.SelectedIndex != m_selectedIndex && m_toolbar.SelectedIndex >= 0)
			{
				SelectedIndex = m_toolbar.SelectedIndex;
				if (SelectedTab != null)
				{
					SelectedTab.Focus();
				}
			}
		}

		#region ISupportInitialize

		/// <summary>
		/// Defers page selection until <see cref="EndInit"/>.
		/// </summary>
		public void BeginInit()
		{
			m_initializing = true;
		}

		/// <summary>
		/// Applies the selection set during initialization.
		/// </summary>
		public void EndInit()
		{
			m_initializing = false;
			OnChanged();
		}

		#endregion ISupportInitialize

		/// <summary>
		/// Loads the tab control's properties and pages from an XML file written by the designer's
		/// Save verb.
		/// </summary>
		public void LoadXml(string fileName, DesignTimeCallback callback)
		{
			Hashtable imageLists;
			System.Xml.XmlElement root = XmlLoader.LoadControl(this, fileName, "TabControl", out imageLists);
			if (callback != null)
			{
				callback(m_tabPages, null);
			}
			m_tabPages.Clear();
			foreach (System.Xml.XmlNode node in root.ChildNodes)
			{
				if (node.LocalName != "TabPage")
				{
					continue;
				}
				TabPage page = new TabPage();
				XmlLoader.LoadProperties(page, (System.Xml.XmlElement)node, imageLists);
				System.Xml.XmlElement tabItem = XmlLoader.FindElement((System.Xml.XmlElement)node, "TabItem");
				if (tabItem != null && tabItem != node)
				{
					XmlLoader.LoadProperties(page.TabItem, tabItem, imageLists);
				}
				if (callback != null)
				{
					callback(page, null);
				}
				m_tabPages.Add(page);
			}
		}
	}

	#endregion TabControl
}
