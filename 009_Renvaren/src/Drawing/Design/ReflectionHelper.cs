using System;
using System.Reflection;

namespace Renvaren.Drawing.Design
{
	/// <summary>
	/// Reflection lookups for the design-time editors of the drawing types.
	/// </summary>
	internal static class ReflectionHelper
	{
		/// <summary>
		/// Value of a public static field (an enum member, for instance); throws when it is missing.
		/// </summary>
		internal static object GetStaticFieldValue(Type type, string fieldName)
		{
			return type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null);
		}
	}
}
