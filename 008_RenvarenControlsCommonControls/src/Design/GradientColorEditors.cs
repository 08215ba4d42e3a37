using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Renvaren.Drawing;

namespace Renvaren.CommonControls.Design
{
	/// <summary>
	/// Shows a <see cref="GradientColor"/> in the property grid as an expandable object.
	/// </summary>
	public class GradientColorTypeConverter : ExpandableObjectConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}

	/// <summary>
	/// Paints a small preview of a <see cref="GradientColor"/> in the property grid.
	/// </summary>
	public class GradientColorTypeEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			GradientColor gradient = e.Value as GradientColor;
			if (gradient != null)
			{
				gradient.Draw(e.Graphics, e.Bounds);
			}
		}
	}
}
