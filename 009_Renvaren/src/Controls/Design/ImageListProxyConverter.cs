/*
 * Converter that lists only image lists in the property grid. The Component base type covers every
 * component, and IsValueAllowed then filters them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.Controls.Design
{
	public class ImageListProxyConverter : ComponentConverter
	{
		public ImageListProxyConverter() : base(typeof(System.ComponentModel.Component))
		{
		}

		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			if (value is ImageList)
				return true;
			// Type.GetType with no assembly name only searches the calling assembly and the core
			// library, so a null result just skips this check.
			Type listType = Type.GetType("Renvaren.Controls.ImageListEx");
			if (listType != null && listType.IsInstanceOfType(value))
				return true;
			return false;
		}
	}
}
