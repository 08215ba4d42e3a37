/*
 * Control designer for a text box that owns buttons. Initialize runs the base setup, then requires
 * a license and throws when none is granted, then enables transparent back color by calling the
 * control's SetStyle through reflection. The control's Buttons list is reported as associated
 * components, and those components are destroyed through the designer host when this designer is
 * disposed.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Renvaren.Controls.CommonControls;

using System.Reflection;

namespace Renvaren.Controls.CommonControls.Design
{
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	internal class TouchTextBoxDesigner : ControlDesigner
	{

		public TouchTextBoxDesigner()
		{
		}

		#region Properties & Methods

		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
			
			System.ComponentModel.License license = null;
			try
			{
				// An ArgumentException from validation counts as no license, so that case also
				// ends in the LicenseException below.
				license = LicenseManager.Validate (this.GetType (), this.Component);
			}
			catch (ArgumentException)
			{
				license = null;
			}

			if (license == null)
			{
				throw new LicenseException(this.Component.GetType (), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
			}
			
			// SetStyle is found by reflection, including non-public methods; if no such method
			// exists, the step is skipped.
			MethodInfo mi = component.GetType().GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(mi != null)
				mi.Invoke(component, new object[] { ControlStyles.SupportsTransparentBackColor, true });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IDesignerHost designerHost = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (designerHost != null && Control != null && !Control.IsDisposed)
				{
					// Buttons is read by name through the helper, and any value that is not an
					// IList is ignored.
					object prop = ReflectionHelper.GetPropertyValue(Control, "Buttons");
					if (prop != null && prop is IList )
					{
						IList buttons = (IList)prop;
						foreach (IComponent comp in buttons)
							designerHost.DestroyComponent(comp);
					}
				}
			}

			base.Dispose (disposing);
		}

		public override ICollection AssociatedComponents
		{
			get
			{
				// Only a control that the helper identifies as TouchTextBox has its Buttons
				// entries copied into a new list; any other control gets the base set.
				if(ReflectionHelper.IsType (Control, "TouchTextBox"))
				{
					ArrayList comps = new ArrayList();
					foreach (IComponent comp in (IList)ReflectionHelper.GetPropertyValue(Control, "Buttons"))
						comps.Add(comp);
					return comps;
				}
				else
					return base.AssociatedComponents;

			}
		}
		#endregion

	}
}
