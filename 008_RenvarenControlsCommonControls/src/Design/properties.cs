/*
 * Supplies design-time designers for two touch controls. The check box designer validates a
 * license after base initialization and throws a LicenseException when validation yields none. The
 * container designer caches designer services in Initialize, which GetHitTest then relies on to
 * find its parent's designer.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using Renvaren.Controls.CommonControls;
using Renvaren.Controls.OutlookControls;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;

namespace Renvaren.Controls.CommonControls.Design
{
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	internal class TouchCheckBoxDesigner: ControlDesigner
	{
		public TouchCheckBoxDesigner()
		{}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);

			//validate license
			System.ComponentModel.License lic = null;
			try
			{
				// An ArgumentException from validation is treated as a missing license, so both
				// failure paths reach the throw below.
				lic = LicenseManager.Validate(this.GetType(), this.Component);
			}
			catch (ArgumentException)
			{
				//this should not happen at design time
				lic = null;
			}
			if (lic == null)
				throw new LicenseException(this.Component.GetType(), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
		}
	}

	public class TouchContainerDesigner : ParentControlDesigner
	{
		public TouchContainerDesigner()
		{ }

		private IDesignerHost m_host;
		private IComponentChangeService m_componentChangeService;

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);

			// GetHitTest uses m_host without a null check, so Initialize must run before any hit
			// testing.
			m_host = (IDesignerHost)GetService(typeof(IDesignerHost));
			m_componentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
		}

		protected override bool GetHitTest(Point point)
		{
			ParentControlDesigner parent = m_host.GetDesigner(ParentComponent) as ParentControlDesigner;
			TouchPanelDesigner parentPanel = parent as TouchPanelDesigner;
			// An inherited parent panel skips the internal-designer scan and gets plain base hit
			// testing.
			if (parentPanel != null && parentPanel.IsInherited)
			{
				return base.GetHitTest(point);
			}

			if (parent != null)
			{
				// If this designer is one of the parent's internal designers, it claims the hit
				// whatever the point.
				for (int i = parent.NumberOfInternalControlDesigners(), j = 0; j < i; j++)
				{
					if (this == parent.InternalControlDesigner(j))
					{
						return true;
					}
				}
			}

			return base.GetHitTest(point);
		}

		/// <summary>
		/// True while the base designer holds a mouse drag tool.
		/// </summary>
		internal bool Dragging
		{
			get
			{
				return this.MouseDragTool != null;
			}
		}
	}
}
