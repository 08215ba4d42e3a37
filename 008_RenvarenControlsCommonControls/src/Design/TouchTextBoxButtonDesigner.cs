/*
 * Design-time support that points the component's Name property at this designer, so the name is
 * read from and written to the component's site, and writes are ignored while the designer host is
 * loading.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;

namespace Renvaren.Controls.CommonControls.Design
{
	internal class TouchTextBoxButtonDesigner : ComponentDesigner
	{
		public TouchTextBoxButtonDesigner()
		{

		}

		#region Properties & Methods

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);

			Attribute [] empty = new Attribute [0];
			PropertyDescriptor namePD = (PropertyDescriptor)properties ["Name"];
			if(namePD != null)
				properties ["Name"] = TypeDescriptor.CreateProperty (typeof(TouchTextBoxButtonDesigner), namePD, empty);
		}

		private string Name
		{
			get {return this.Component.Site.Name;}
			set
			{
				IDesignerHost designerHost = GetService (typeof (IDesignerHost)) as IDesignerHost;
				
				if (designerHost != null && designerHost.Loading)
					return;

				this.Component.Site.Name = value;
			}
		}

		#endregion
	}
}
