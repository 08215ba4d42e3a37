/*
 * Control designer for a transparent label. Initialize runs the base setup, requires a license and
 * throws when none is granted, then enables transparent back color by calling SetStyle through
 * reflection. The selection rules remove every resize handle while the component's AutoSize
 * property is true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Renvaren.Controls.CommonControls;
using System.Reflection;

namespace Renvaren.Controls.CommonControls.Design
{
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	internal class TransparentLabelDesigner : ControlDesigner
	{

		public TransparentLabelDesigner()
		{
		}

		#region Properties & Methods

		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
			
			System.ComponentModel.License license = null;
			try
			{
				// An ArgumentException from validation is treated as no license, so it also leads
				// to the LicenseException below.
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
			
			MethodInfo mi = component.GetType().GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(mi != null)
				mi.Invoke(component, new object[] { ControlStyles.SupportsTransparentBackColor, true });
		}

		public override SelectionRules SelectionRules
		{
			get 
			{ 
				SelectionRules selRule = base.SelectionRules;
				PropertyDescriptor pdAutoSize = TypeDescriptor.GetProperties (this.Component)["AutoSize"];
				// AutoSize is looked up by name, so a component without it keeps the base rules;
				// when it exists, its value is cast to bool.
				if(pdAutoSize != null && (bool)pdAutoSize.GetValue (this.Component))
				{
					// Only the four sizeable flags are cleared, and other flags such as Moveable
					// stay as the base returned them, so an auto-sized label can still be dragged.
					selRule &= ~(SelectionRules.LeftSizeable | SelectionRules.RightSizeable | SelectionRules.TopSizeable | SelectionRules.BottomSizeable);
				}
				return selRule;
			}
		}


		#endregion
	}
}
