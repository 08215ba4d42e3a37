/*
 * Design-time support for a toolbar control that is reached only through reflection. Initialize
 * demands a license, and the Themes, Load and Save commands are offered both as verbs and as
 * smart-tag action items that call the same handlers. Loading, from a chosen file or a selected
 * theme, calls the control's LoadXml with a DesignTimeCallback delegate bound to CFInstantiate.
 * The call is wrapped in component changing and changed notifications, and saving goes through
 * ToolbarXMLSerializer. The control's items are reported as associated components and are
 * destroyed through the designer host when the designer is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace Renvaren.Controls.CommonControls.Design
{
    /// <summary>
    /// LicenseManager.Validate in Initialize finds its license provider through this attribute's
    /// type name.
    /// </summary>
    [LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
    internal class ToolbarControlDesigner : System.Windows.Forms.Design.ControlDesigner
    {

        /// <summary>
        /// Built once in the constructor; Verbs wraps the array in a new collection on each read.
        /// </summary>
        DesignerVerb[] m_verbs;

        /// <summary>
        /// The file dialogs live as long as the designer, so a chosen file name carries over to the
        /// next use.
        /// </summary>
        OpenFileDialog ofd;
        SaveFileDialog sfd;

        /// <summary>
        /// Built lazily by the ActionLists getter.
        /// </summary>
        private DesignerActionListCollection m_actionLists;

        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The <see cref="T:System.ComponentModel.IComponent"></see> component to associate with the designer.</param>
        public override void Initialize(IComponent component)
        {
            // The base call runs first so that Component is set before it is validated.
            base.Initialize(component);

            System.ComponentModel.License license = null;
            try
            {
                // An ArgumentException is treated as having no license; other exceptions from
                // Validate propagate.
                license = LicenseManager.Validate(this.GetType(), this.Component);
            }
            catch (ArgumentException)
            {
                license = null;
            }

            if (license == null)
            {
                // Throwing here stops the designer from initializing for this component.
                throw new LicenseException(this.Component.GetType(), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
            }
        }

        // default constructor
        public ToolbarControlDesigner()
        {
            // The verb order is Themes, Load, Save, each bound to the handler of the same name.
            m_verbs = new DesignerVerb[] {
                new DesignerVerb("Themes", new EventHandler(OnThemes)),
				new DesignerVerb("Load", new EventHandler(OnLoad)),
				new DesignerVerb("Save", new EventHandler(OnSave))
				};

            // create file dialogs
            ofd = new OpenFileDialog();
            // XML files are the first filter entry and so the default.
            ofd.Filter = "XML files|*.xml|All files|*.*";
            sfd = new SaveFileDialog();
            sfd.Filter = "XML files|*.xml|All files|*.*";
        }

        /// <summary>
        /// Disposes of the resources (other than memory) used by the <see cref="T:System.Windows.Forms.Design.ControlDesigner"></see>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Items are cleaned up only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;

                // Items are destroyed through the host so they leave the design container; this is
                // skipped once the control is already disposed.
                if (host != null && this.Control != null && !this.Control.IsDisposed)
                {
                    // A control whose Items property is missing or is not an IList skips item
                    // cleanup.
                    IList items = ReflectionHelper.GetPropertyValue(Control, "Items") as IList;
                    if (items != null)
                    {
                        foreach (IComponent ci in items)
                            host.DestroyComponent(ci);
                    }
                }
            }
            base.Dispose(disposing);
        }

        #region Properties/Events
        /// <summary>
        /// Adjusts the set of properties the component exposes through a <see cref="T:System.Windows.Forms.Design.ComponentDesigner"></see>.
        /// </summary>
        /// <param name="properties">An <see cref="T:System.Collections.IDictionary"></see> object that contains the properties for the class of the component.</param>
        protected override void PreFilterProperties(IDictionary properties)
        {
            // Passes straight through to the base class.
            base.PreFilterProperties(properties);
        }

        /// <summary>
        /// Passes straight through to the base class.
        /// </summary>
        protected override void PostFilterProperties(IDictionary properties)
        {
            base.PostFilterProperties(properties);
        }

        /// <summary>
        /// Contains all verbs.
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get { return new DesignerVerbCollection(m_verbs); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// This member overrides <see cref="M:System.Windows.Forms.Design.ParentControlDesigner.OnSetCursor"></see>.
        /// </summary>
        protected override void OnSetCursor()
        {
            // Keeps the arrow cursor over the control rather than the base designer's cursor.
            Cursor.Current = Cursors.Arrow;
        }

        // called from XML deserialization to instantiate child items
        private void CFInstantiate(object obj, object obj2)
        {
            // Called by the control's LoadXml through the DesignTimeCallback delegate: for the
            // item collection, its current components are destroyed before new ones arrive; for a
            // single item, that item is added to the design container.
            IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (ReflectionHelper.IsType(obj, "ToolbarItemCollection"))
            {
                IList items = obj as IList;
                foreach (object o in items)
                {
                    if (o is IComponent)
                        host.DestroyComponent((IComponent)o);
                }
            }
            else if (ReflectionHelper.IsType(obj, "ToolbarItem"))
            {
                object childItem = null;
                if (obj == null || !ReflectionHelper.IsType(obj, "ToolbarItem"))
                {
                    obj = ReflectionHelper.CreateInstance("ToolbarItem", new Type[] { }, null);
                }

                childItem = obj;
                try
                {
                    // An empty or null name lets the container generate one; otherwise the loaded
                    // name is kept.
                    string toolbarName = (string) ReflectionHelper.GetPropertyValue(childItem, "Name");
                    if (toolbarName == null || toolbarName == "")
                        host.Container.Add((IComponent)childItem);
                    else
                        host.Container.Add((IComponent)childItem, toolbarName);
                }
                catch (Exception e)
                {
                    // Errors are shown in a message box and swallowed, so loading goes on with the
                    // next item.
                    System.Windows.Forms.MessageBox.Show(e.Message, "ToolbarItem Design-Time Support");
                }
            }        
        }

        /// <summary>
        /// Removes the removed component from the control's Items through a reflected Remove call.
        /// </summary>
        private void OnComponentRemoved(object sender, ComponentEventArgs e)
        {            
            ReflectionHelper.InvokeMethod(ReflectionHelper.GetPropertyValue(this.Component, "Items"), "Remove", new object[] { e.Component });            
        }

        /// <summary>
        /// Reporting the items as associated components makes designer operations on the toolbar
        /// include its items.
        /// </summary>
        public override ICollection AssociatedComponents
        {
            get
            {
                if (ReflectionHelper.IsType(this.Control, "ToolbarControl"))
                {
                    // Items is read by reflection, and each entry must be an IComponent or the
                    // loop cast throws.
                    IList items = (IList)ReflectionHelper.GetPropertyValue(this.Control, "Items");
                    ArrayList ret = new ArrayList();
                    foreach (IComponent o in items)
                    {
                        ret.Add(o);
                    }
                    return ret;
                }
                // Anything other than a toolbar control gets the base behaviour.
                return base.AssociatedComponents;
            }
        }
        #endregion
        #region OnXXX functions

        /// <summary>
        /// Lets the user pick an XML file and loads it into the control, with any error shown
        /// through DisplayError.
        /// </summary>
        protected void OnLoad(object sender, EventArgs e)
        {
            try
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {

                    // The change service is optional; without it the load happens with no change
                    // notifications.
                    IComponentChangeService iComponentChangeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
                    if (iComponentChangeService != null)
                    {
                        // Announcing the change before loading lets undo and serialization record
                        // the control's prior state.
                        iComponentChangeService.OnComponentChanging(Control, null);
                    }


                    // The nested callback type is resolved by name, which is needed to find the
                    // LoadXml overload and to build the delegate.
                    Type delType = Type.GetType("Renvaren.Controls.CommonControls.ToolbarControl+DesignTimeCallback");
                    MethodInfo mi = this.GetType().GetMethod("CFInstantiate", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Finds LoadXml(string, DesignTimeCallback) by parameter types and invokes it
                    // with a delegate bound to this designer's private CFInstantiate.
                    Control.GetType().GetMethod("LoadXml", new Type[] { typeof(string), delType }).Invoke(Control, new object[] { ofd.FileName, Delegate.CreateDelegate(delType, this, mi) });

                    if (iComponentChangeService != null)
                    {
                        iComponentChangeService.OnComponentChanged(Control, null, null, null);
                    }
                }
            }
            catch (Exception x)
            {
                DisplayError(x);
            }
        }
        /// <summary>
        /// Writes the control to the chosen file through ToolbarXMLSerializer.
        /// </summary>
        protected void OnSave(object sender, EventArgs e)
        {
            try
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    ToolbarXMLSerializer.SaveXml(sfd.FileName, Control);
                }
            }
            catch (Exception x)
            {
                DisplayError(x);
            }
        }
        /// <summary>
        /// Reads install settings through the registry helper, opens a theme dialog loaded from an
        /// assembly named there, and loads the theme XML the user selects.
        /// </summary>
        protected void OnThemes(object sender, EventArgs e)
        {
            try
            {
                string toolkitPath = ReflectionHelper.GetRegistrySetting(null, "Path", null) as string;
                string themeDialog = ReflectionHelper.GetRegistrySetting(null, "ThemeDialog", null) as string;
                string themeClass = ReflectionHelper.GetRegistrySetting(null, "ThemeClass", null) as string;
                string themesPath = ReflectionHelper.GetRegistrySetting(null, "Themes", null) as string;
                string toolbarThemesPath = ReflectionHelper.GetRegistrySetting(null, "ToolbarControlThemes", null) as string;
                // Handle registry not found (in case running in trial version which does not register in registry)
                if (toolkitPath == null || themeDialog == null || themeClass == null)
                {
                    // Path, ThemeDialog and ThemeClass are required; the themes folder values may
                    // be null.
                    throw new Exception("Registry not found. Please reinstall Mobile Forms Toolkit.");
                }
                // The parts are joined by plain concatenation, so the stored values must carry
                // their own separators.
                String initDir = toolkitPath + themesPath + toolbarThemesPath;

                // The dialog class is constructed with the initial folder as its only argument and
                // used as a Form.
                Form f = Activator.CreateInstance(Assembly.LoadFile(toolkitPath + "\\" + themeDialog).GetType(themeClass), new object[] { initDir }) as Form;
                if (ShowDialog(f) == DialogResult.OK)
                {
                    // The dialog's XmlPath property is read by reflection and appended to the
                    // toolkit and themes paths.
                    string xmlFile = toolkitPath + themesPath + f.GetType().GetProperty("XmlPath").GetValue(f, null);
                    LoadXml(xmlFile);
                }
            }
            catch (Exception x)
            {
                DisplayError(x);
            }
        }

        /// <summary>
        /// Same steps as OnLoad but for a given file, with no handling of its own; callers catch
        /// errors.
        /// </summary>
        private void LoadXml(string fileName)
        {
            IComponentChangeService iComponentChangeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
            if (iComponentChangeService != null)
            {
                iComponentChangeService.OnComponentChanging(Control, null);
            }

            Type delType = Type.GetType("Renvaren.Controls.CommonControls.ToolbarControl+DesignTimeCallback");
            MethodInfo mi = this.GetType().GetMethod("CFInstantiate", BindingFlags.NonPublic | BindingFlags.Instance);
            Control.GetType().GetMethod("LoadXml", new Type[] { typeof(string), delType }).Invoke(Control, new object[] { fileName, Delegate.CreateDelegate(delType, this, mi) });

            if (iComponentChangeService != null)
            {
                iComponentChangeService.OnComponentChanged(Control, null, null, null);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The IUIService is preferred so the dialog is parented by the design environment;
        /// otherwise the dialog is shown directly.
        /// </summary>
        private DialogResult ShowDialog(Form dialog)
        {
            IUIService service = this.Component.Site.GetService(typeof(IUIService)) as IUIService;
            if (service != null)
            {
                return service.ShowDialog(dialog);
            }
            // If the component is not an IWin32Window, the owner passed is null.
            return dialog.ShowDialog(this.Component as IWin32Window);
        }

        #endregion


        internal class DesignerException : Exception
        {
            internal DesignerException()
                : base("Designer not found!")
            { }
        }

        private void BuildActionLists()
        {
            m_actionLists = new DesignerActionListCollection();
            m_actionLists.Add(new ToolbarControlActionList(this));
            // AutoShow opens the smart-tag panel by itself when the control is placed on the
            // design surface.
            m_actionLists[0].AutoShow = true;
        }

        /// <summary>
        /// Smart-tag list whose entries forward to the owning designer's handlers.
        /// </summary>
        private class ToolbarControlActionList : DesignerActionList
        {
            private ToolbarControlDesigner m_owner;

            public ToolbarControlActionList(ToolbarControlDesigner owner)
                : base(owner.Component)
            {
                m_owner = owner;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                // Each DesignerActionMethodItem names a public method of this list, and passing
                // true also lists it as a designer verb.
                items.Add(new DesignerActionMethodItem(this, "OnThemes", "Themes", true));
                items.Add(new DesignerActionMethodItem(this, "OnLoad", "Load", true));
                items.Add(new DesignerActionMethodItem(this, "OnSave", "Save", true));
                return items;
            }

            public void OnLoad()
            {
                 // The list, not the designer, is passed as the sender.
                 m_owner.OnLoad(this, System.EventArgs.Empty);
            }

            public void OnSave()
            {
                m_owner.OnSave(this, System.EventArgs.Empty);
            }

            public void OnThemes()
            {
                m_owner.OnThemes(this, System.EventArgs.Empty);
            }
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // Built on first request and then reused.
                if (m_actionLists == null)
                    BuildActionLists();
                return m_actionLists;
            }
        }
    }
}
