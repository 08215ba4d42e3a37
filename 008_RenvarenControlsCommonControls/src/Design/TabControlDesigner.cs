/*
 * Gives design-time support to a tab control whose types and members are reached mostly by
 * reflection through their names. Initialize validates a license and then subscribes to the
 * selection and component-change services. Through those subscriptions, TabPages changes are
 * re-raised as Controls changes, deleted page panels are taken out of TabPages, and selecting
 * anything inside a page brings that page to the front. Drag-and-drop events go to the designer of
 * the selected page. Verbs and smart-tag items both run Themes, Load and Save. Load and Themes
 * call the control's LoadXml with a CFInstantiate callback, wrapped in change notifications, while
 * Save writes through TabControlXMLSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using Renvaren.Controls.CommonControls;
using System.Reflection;

namespace Renvaren.Controls.CommonControls.Design
{
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	public class TabControlDesigner : ControlDesigner
	{
        internal class DesignerException : Exception
        {
            internal DesignerException()
                : base("Designer not found!")
            { }
        }

		/// <summary>
		/// Built once in the constructor; Verbs wraps the same array in a new collection on each
		/// get.
		/// </summary>
		private DesignerVerb[] m_verbs;
		/// <summary>
		/// Created once and reused by every Load and Save run.
		/// </summary>
		private OpenFileDialog ofd;
		private SaveFileDialog sfd;
		
		public override DesignerVerbCollection Verbs
		{
			get
			{
				return new DesignerVerbCollection(m_verbs);
			}
		}


		public TabControlDesigner()
			: base()
		{
			m_verbs = new DesignerVerb[] {
				new DesignerVerb("Themes", new EventHandler(OnThemes)),
				new DesignerVerb("Load", new EventHandler(OnLoad)),
				new DesignerVerb("Save", new EventHandler(OnSave)) };

			ofd = new OpenFileDialog();
			ofd.Filter = "XML files|*.xml|All files|*.*";

			sfd = new SaveFileDialog();
			sfd.Filter = "XML files|*.xml|All files|*.*";
		}


		public override void Initialize(IComponent component)
		{
            base.Initialize(component);
            // A null license, including the ArgumentException case, throws LicenseException before
            // any event subscriptions, so an unlicensed designer tracks no selection or component
            // changes.
            System.ComponentModel.License lic = null;
            try
            {
                // this should throw ArgumentException if the designer license is not present
                lic = LicenseManager.Validate(this.GetType(), this.Component);
            }
            catch (ArgumentException)
            {
                lic = null;
            }
            if (lic == null)
                throw new LicenseException(this.Component.GetType(), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");

			ISelectionService selSvc = (ISelectionService)GetService(typeof(ISelectionService));
			if (selSvc != null)
				selSvc.SelectionChanged += new System.EventHandler(OnSelectionChanged);

			IComponentChangeService iccs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iccs != null)
			{
				iccs.ComponentChanging += new ComponentChangingEventHandler(OnComponentChanging);
				iccs.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
				iccs.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);
			}		
		}


		/// <summary>
		/// When this component's TabPages member is about to change, raises the matching Changing
		/// notification for its Controls property, looked up by descriptor name, so listeners
		/// tracking Controls hear of it too.
		/// </summary>
		private void OnComponentChanging(object sender, ComponentChangingEventArgs e)
		{
			if (e.Component == this.Component && e.Member != null && e.Member.Name == "TabPages")
			{
				RaiseComponentChanging((MemberDescriptor)TypeDescriptor.GetProperties(this.Component)["Controls"]);
			}
		}


		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component == this.Component && e.Member != null && e.Member.Name == "TabPages")
			{
				// This raises the matching Changed notification for Controls.
				RaiseComponentChanged((MemberDescriptor)TypeDescriptor.GetProperties(this.Component)["Controls"], null, null);
			}
		}

		
		/// <summary>
		/// Walks up the parent chain until a control whose type matches "TabPage", returning it as
		/// a Panel; it yields null for non-controls, for controls outside any page, and for a page
		/// that is not a Panel.
		/// </summary>
		private Panel GetTabPageParent(object c)
		{
			if (!(c is Control))
				return null;
			Control ctrl = c as Control;

			while (ctrl != null && !ReflectionHelper.IsType(ctrl, "TabPage"))
				ctrl = ctrl.Parent;

			return ctrl as Panel;
		}


		/// <summary>
		/// When a deleted component is a Panel directly inside this control, also removes it from
		/// the TabPages collection by invoking Remove through reflection.
		/// </summary>
		private void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			Panel p = e.Component as Panel;
			if (p != null && p.Parent == this.Component)
			{
				Control t = this.Component as Control;
				if (t != null)
				{
					object o = ReflectionHelper.GetPropertyValue(t, "TabPages");
					ReflectionHelper.InvokeMethod(o, "Remove", new object[] { p });
				}
			}
		}


		/// <summary>
		/// For each selected component, finds its enclosing page; if that page sits in this control
		/// or one level below it, the page becomes SelectedTab unless it already is, and the loop
		/// stops at the first match. For example, selecting a button on the second page switches
		/// the control to that page.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			ISelectionService selSvc = (ISelectionService)GetService(typeof(ISelectionService));
			if (selSvc != null)
			{
				ICollection selCollection = selSvc.GetSelectedComponents();
				Control c = (Control)this.Component;
				foreach (object o in selCollection)
				{
					Panel p = GetTabPageParent(o);
					if (p != null && p.Parent != null)
						if (p.Parent == c || p.Parent.Parent == c)
						{
							if ((Panel)ReflectionHelper.GetPropertyValue(c, "SelectedTab") != p)
								ReflectionHelper.SetPropertyValue(c, "SelectedTab", p);
							break;
						}
				}
			}	
		}


		protected override void OnSetCursor()
		{
			// MousePosition is in screen coordinates, so it is converted to client coordinates
			// before being compared with the client-area rectangle.
			Point pt=Control.PointToClient(System.Windows.Forms.Control.MousePosition);
			System.Windows.Forms.Control p = this.Control;
			if (p != null)
			{
				// Inside the rectangle from the control's GetClientArea the arrow cursor is forced
				// and base is skipped; elsewhere the base cursor logic applies.
				Rectangle r = (Rectangle)ReflectionHelper.InvokeMethod(p, "GetClientArea", null);
				if (r.Contains(pt))
				{
					Cursor.Current = System.Windows.Forms.Cursors.Arrow;
					return;
				}
			}
			base.OnSetCursor();
		}
		
		protected override void OnMouseEnter()
		{		
			base.OnMouseEnter();
		}

		/// <summary>
		/// x and y are screen coordinates. When the drag starts over a ToolbarControl child inside
		/// the client area, that child's InvokeOnClick(Point) receives the point in this control's
		/// client coordinates. Base drag handling runs in every case.
		/// </summary>
		protected override void OnMouseDragBegin(int x, int y)
		{
			Point pt = Control.PointToClient(new Point(x, y));
			System.Windows.Forms.Control p = this.Control;
			if (p != null)
			{
				Rectangle r = (Rectangle)ReflectionHelper.InvokeMethod(p, "GetClientArea", null);
				if (r.Contains(pt))
				{
					System.Windows.Forms.Control c = Control.GetChildAtPoint(pt);
					if (c != null && ReflectionHelper.IsType(c, "ToolbarControl"))
					{
						ReflectionHelper.InvokeMethod(c, "InvokeOnClick", new Type[] { typeof(Point) }, new object[] { pt });
					}
				}
			}
			base.OnMouseDragBegin(x, y);
		}


		/// <summary>
		/// Drag events go to the selected page's designer so that drops land on the visible page;
		/// the base handling is not called, and nothing happens when there is no such designer.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs de)
		{
			TabPageDesigner tpd = GetSelectedTabPageDesigner();
			if (tpd != null)
				tpd.OnDragDropInternal(de);
		}


		protected override void OnDragEnter(DragEventArgs de)
		{
			TabPageDesigner tpd = GetSelectedTabPageDesigner();
			if (tpd != null)
				tpd.OnDragEnterInternal(de);
		}


		protected override void OnDragLeave(EventArgs e)
		{
			TabPageDesigner tpd = GetSelectedTabPageDesigner();
			if (tpd != null)
				tpd.OnDragLeaveInternal(e);
		}


		protected override void OnDragOver(DragEventArgs de)
		{
			TabPageDesigner tpd = GetSelectedTabPageDesigner();
			if (tpd != null)
				tpd.OnDragOverInternal(de);
		}


		/// <summary>
		/// Returns null unless this control matches "TabControl", SelectedTab is non-null, and the
		/// host's designer for that page is a TabPageDesigner.
		/// </summary>
		private TabPageDesigner GetSelectedTabPageDesigner()
		{
			if (!ReflectionHelper.IsType(this.Control, "TabControl"))
				return null;

			TabPageDesigner tpd = null;
			Panel p = (Panel)ReflectionHelper.GetPropertyValue(this.Component, "SelectedTab");
			if (p != null)
			{
				IDesignerHost idh = (IDesignerHost)GetService(typeof(IDesignerHost));
				if (idh != null)
					tpd = idh.GetDesigner(p) as TabPageDesigner;
			}
			return tpd;
		}
		
		// used for load
		private void CFInstantiate(Object obj, Object obj2)
		{
			// Callback that the control's LoadXml reaches through the DesignTimeCallback delegate.
			// For a TabPagesCollection, it destroys each existing page component through the host.
			// For a TabPage, it adds the page to the designer container under its Name.
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;

			if (ReflectionHelper.IsType(obj, "TabPagesCollection"))
			{
				// remove tab pages, because tab page designer fails on tab pages children, 
				// the control is deserialized into empty
				// tab pages, so moving to the tab pre-designer place would cause error
				foreach (object o in (System.Collections.IList)obj)
				{
					IComponent component = o as IComponent;
					if (component != null)
						host.DestroyComponent(component);
				}
			}
			else if (ReflectionHelper.IsType(obj, "TabPage"))
			{
				object tabPage = null;
				if (obj == null || !ReflectionHelper.IsType(obj, "TabPage"))
				{
					obj = ReflectionHelper.CreateInstance("TabPage", new Type[0], null);
				}
				tabPage = obj;
				try
				{
					string name = ((string)ReflectionHelper.GetPropertyValue(tabPage, "Name")); 
					// An empty or null Name lets the container generate one; a duplicate name
					// throws, and the message box below reports it without stopping the load.
					if (name == null || name == "")
						host.Container.Add((IComponent)tabPage);
					else
						host.Container.Add((IComponent)tabPage, name);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, "TabControl Design-Time Support");
				}
			}
		}


		protected void OnLoad(object sender, EventArgs e)
		{
			try
			{
				if (ofd.ShowDialog() == DialogResult.OK)
				{
					IComponentChangeService iccs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
					if (iccs != null)
					{
						iccs.OnComponentChanging(Control, null);
					}

					// Type.GetType without an assembly name searches only the calling assembly and
					// mscorlib. CreateDelegate then binds the non-public CFInstantiate to this
					// instance, so its signature must match the delegate.
					Type t = Type.GetType("Renvaren.Controls.CommonControls.TabControl+DesignTimeCallback");
					MethodInfo mi = this.GetType().GetMethod("CFInstantiate", BindingFlags.Instance | BindingFlags.NonPublic);

					Control.GetType().GetMethod("LoadXml", new Type[] { typeof(string), t }).Invoke(Control,
						new object[] { ofd.FileName, Delegate.CreateDelegate(t, this, mi) });

					// If LoadXml throws, this Changed notification is skipped and the error goes
					// to DisplayError; a LoadXml failure arrives wrapped in
					// TargetInvocationException.
					if (iccs != null)
						iccs.OnComponentChanged(Control, null, null, null);
				}
			}
			catch (Exception ex)
			{
				DisplayError(ex);
			}
		}


		protected void OnSave(object sender, EventArgs e)
		{
			try
			{
				if (sfd.ShowDialog() == DialogResult.OK)
				{
					// Writes the control to the chosen file; no change notifications are raised
					// because the component itself is not modified.
					TabControlXMLSerializer.SaveXml(sfd.FileName, Control);
				}
			}
			catch (Exception ex)
			{
				DisplayError(ex);
			}
		}


		protected void OnThemes(object sender, EventArgs e)
		{
			try
			{
				string path = ReflectionHelper.GetRegistrySetting(null, "Path", null) as string;
				string dll = ReflectionHelper.GetRegistrySetting(null, "ThemeDialog", null) as string;
				string cType = ReflectionHelper.GetRegistrySetting(null, "ThemeClass", null) as string;
				string themes = ReflectionHelper.GetRegistrySetting(null, "Themes", null) as string;
				string tabcontrolThemes = ReflectionHelper.GetRegistrySetting(null, "TabControlThemes", null) as string;

				// Only Path, ThemeDialog and ThemeClass are required; a null Themes or
				// TabControlThemes value concatenates as an empty string.
				if (path == null || dll == null || cType == null)
					throw new Exception("Registry not found. Please reinstall Mobile Forms Toolkit.");

				// Parts are joined with no separator, e.g. P + S + T, so the stored values must
				// carry their own backslashes, whereas the dialog DLL path gets one inserted.
				string theme = path + themes + tabcontrolThemes;
				// Loads the dialog assembly from disk and constructs the ThemeClass type with the
				// theme folder as its only constructor argument; a result that is not a Form
				// becomes null.
				Form f = Activator.CreateInstance(System.Reflection.Assembly.LoadFile(path + @"\" + dll).GetType(cType), new object[] { theme }) as Form;


				if (ShowDialog(f) == DialogResult.OK)
				{
					string xmlFile;
					// A null XmlPath makes ?. yield null, leaving just path plus themes as the
					// file name.
					xmlFile = path + themes + f.GetType().GetProperty("XmlPath").GetValue(f, null)?.ToString();
					LoadXml(xmlFile);
				}
			}
			catch (Exception ex)
			{
				DisplayError(ex);
			}
		}


		/// <summary>
		/// Same steps as OnLoad, minus the file dialog and its own catch; OnThemes' catch handles
		/// any failure here.
		/// </summary>
		void LoadXml(string fileName)
		{
			IComponentChangeService iccs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (iccs != null)
			{
				iccs.OnComponentChanging(Control, null);
			}

			Type t = Type.GetType("Renvaren.Controls.CommonControls.TabControl+DesignTimeCallback");
			MethodInfo mi = this.GetType().GetMethod("CFInstantiate", BindingFlags.Instance | BindingFlags.NonPublic);

			Control.GetType().GetMethod("LoadXml", new Type[] { typeof(string), t }).Invoke(Control,
				new object[] { fileName, Delegate.CreateDelegate(t, this, mi) });

			if (iccs != null)
				iccs.OnComponentChanged(Control, null, null, null);
		}


		private DialogResult ShowDialog(Form dialog)
		{
			// Prefers IUIService so the host shows the dialog; otherwise the component is used as
			// owner, and `as` gives null when it is not an IWin32Window.
			IUIService dialogService = this.Component.Site.GetService(typeof(IUIService)) as IUIService;
			if (dialogService != null)
				return dialogService.ShowDialog(dialog);
			return dialog.ShowDialog(this.Component as IWin32Window);
		}

		private DesignerActionListCollection m_actionLists;

		/// <summary>
		/// Built lazily on the first ActionLists access; AutoShow asks the designer to open the
		/// smart-tag panel automatically.
		/// </summary>
		private void BuildActionLists()
		{
			m_actionLists = new DesignerActionListCollection();
			m_actionLists.Add(new TabControlActionList(this));
			m_actionLists[0].AutoShow = true;
		}

		private class TabControlActionList : DesignerActionList
		{
			private TabControlDesigner m_owner;
			public TabControlActionList(TabControlDesigner owner)
				: base(owner.Component)
			{
				m_owner = owner;
			}

			public override DesignerActionItemCollection GetSortedActionItems()
			{
				// Each item names a public parameterless method of this list, which is invoked by
				// reflection; true also offers the item as a designer verb.
				return new DesignerActionItemCollection()
				{
					new DesignerActionMethodItem(this, "OnThemes", "Themes", true),
					new DesignerActionMethodItem(this, "OnLoad", "Load", true),
					new DesignerActionMethodItem(this, "OnSave", "Save", true)
				};
			}

			public void OnLoad()
			{
				m_owner.OnLoad(this, EventArgs.Empty);
			}
			public void OnSave()
			{
				m_owner.OnSave(this, EventArgs.Empty);
			}
			public void OnThemes()
			{
				m_owner.OnThemes(this, EventArgs.Empty);
			}
		}


		public override DesignerActionListCollection ActionLists
		{
			get
			{
				if (m_actionLists == null)
					BuildActionLists();
				return m_actionLists;
			}
		}
	}
}
