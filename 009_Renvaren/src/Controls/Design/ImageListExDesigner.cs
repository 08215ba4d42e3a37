/*
 * Designer for the extended image list: Initialize checks the license at design time, and
 * PreFilterProperties swaps the component's NativeImageList property for the designer's own. When
 * that shadow property is read, it fetches the component's list by reflection. It then tags the
 * list with the owning component and with ImageListCodeDomSerialzier, so the generated code refers
 * back to the owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.Controls.Design
{
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	public class ImageListExDesigner : ComponentDesigner
	{
		public ImageListExDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// Runtime use skips validation, so only design-time hosts can hit the exception below.
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
			{
				System.ComponentModel.License l = null;
				try
				{
					l = LicenseManager.Validate(this.GetType(), Component);
				}
				catch (ArgumentException)
				{
					// A provider that rejects the arguments counts the same as having no license.
					l = null;
				}
				if (l == null)
				{
					throw new LicenseException(Component.GetType(), Component, Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
				}
			}
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);
			if (properties.Contains("NativeImageList"))
			{
				PropertyDescriptor desc = properties["NativeImageList"] as PropertyDescriptor;
				if (desc != null)
				{
					Attribute[] attributes = new Attribute[] {};
					// CreateProperty with the designer type makes a shadow descriptor: the grid
					// reads the private NativeImageList below instead of the component's. No
					// attributes are added beyond those copied from desc.
					properties["NativeImageList"] = TypeDescriptor.CreateProperty(typeof(ImageListExDesigner), desc, attributes);
				}
			}
		}



		private ImageList NativeImageList
		{
			get
			{

				if (Component != null)
				{
					// The reflection type is used so a type description provider for the component
					// still resolves the real property.
					System.Reflection.PropertyInfo prop = TypeDescriptor.GetReflectionType(Component).GetProperty("NativeImageList");
					if (prop != null)
					{
						ImageList list = (ImageList)prop.GetValue(Component, new object[] { });
						// The attribute check makes the tagging run once per list instance, since
						// AddAttributes registers another provider on every call.
						if (TypeDescriptor.GetAttributes(list)[typeof(DefaultValueAttribute)] == null)
						{
							TypeDescriptor.AddAttributes(list, new DefaultValueAttribute(Component), new DesignerSerializerAttribute(typeof(ImageListCodeDomSerialzier), typeof(CodeDomSerializer)));
						}
						return list;
					}
				}
				return null;
			}
		}

	}
}
