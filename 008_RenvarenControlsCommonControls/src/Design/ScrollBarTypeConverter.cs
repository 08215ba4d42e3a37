/*
 * Limits the components offered for a reference-typed property to controls whose runtime type
 * exposes properties named SmallChange, LargeChange, Minimum, Maximum and Value, plus a
 * ValueChanged event. ReferenceConverter calls IsValueAllowed for each candidate component, and
 * the checks are done by reflection on that component's type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Renvaren.Controls.CommonControls.Design
{
	public class ScrollBarTypeConverter : ReferenceConverter
	{
		public ScrollBarTypeConverter(Type type) : base(type)
		{
			
		}

		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			if (value != null && value is Control && ImplementRequired(value))
				return true;

			return false;
		}

		private bool ImplementRequired(object component)
		{
			if (!HasProperty(component, "SmallChange"))
				return false;

			if (!HasProperty(component, "LargeChange"))
				return false;

			if (!HasProperty(component, "Minimum"))
				return false;

			if (!HasProperty(component, "Maximum"))
				return false;

			if (!HasProperty(component, "Value"))
				return false;

			if (!HasEvent(component, "ValueChanged"))
				return false;
			
			return true;
		}

		private bool HasProperty(object component, string name)
		{
			// Type.GetProperty(string) finds public instance or static properties only.
			return component.GetType().GetProperty(name) != null;
		}


		private bool HasEvent(object component, string name)
		{
			// Accepts the event only when its delegate type is exactly EventHandler, so an
			// EventHandler<T> or a custom delegate fails the check.
			EventInfo ei = component.GetType().GetEvent("ValueChanged");
			if (ei != null && ei.EventHandlerType == typeof(EventHandler))
				return true;

			return false;
		}
	}
}
