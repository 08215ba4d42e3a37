/*
 * Resolves types in the Renvaren.Controls.CommonControls namespace from short names and reads,
 * writes or invokes their members by name through reflection. A second group of helpers reads a
 * setting from the registry by trying up to three keys in a fixed order and falling back to a
 * caller-supplied default. Each method is static and stateless. Only the two registry key names
 * are shared between calls.
 */
namespace Renvaren.Controls.CommonControls.Design
{
	using System;
	using System.Reflection;
	using Microsoft.Win32;
	using System.IO;

	internal class ReflectionHelper
	{
		#region Reflection helpers
		/// <summary>
		/// The short name is appended to the namespace prefix, so "X" becomes
		/// "Renvaren.Controls.CommonControls.X". Being unqualified by assembly, Type.GetType looks
		/// only in the calling assembly and mscorlib, and returns null when neither has the type.
		/// </summary>
		internal static Type GetType(string name)
		{
			return Type.GetType("Renvaren.Controls.CommonControls." + name);
		}

		internal static bool IsType(object obj, string type)
		{
			string typeName = "Renvaren.Controls.CommonControls." + type;
			Type desiredType = Type.GetType(typeName);
			// The full-name comparison still matches when desiredType cannot be resolved. The
			// subclass test also accepts any type derived from the named one.
			return (obj.GetType().FullName == typeName) || ((desiredType != null) && obj.GetType().IsSubclassOf(desiredType));
		}

		internal static object CreateInstance(string type, Type[] types, object[] parameters)
		{
			// The types array selects which constructor overload to call, and parameters must
			// match it in count and order.
			ConstructorInfo info = Type.GetType("Renvaren.Controls.CommonControls." + type).GetConstructor(types);
			return info.Invoke(parameters);
		}

		/// <summary>
		/// Searches public members only and returns null when no property has that name, so callers
		/// cannot tell a missing property from one whose value is null.
		/// </summary>
		internal static object GetPropertyValue(object obj, string propertyName)
		{
			PropertyInfo info = obj.GetType().GetProperty(propertyName);
			if (info != null)
				return info.GetValue(obj, null);
			return null;
		}

		internal static object GetPropertyValue(object obj, string propertyName, BindingFlags bindingFlags)
		{
			PropertyInfo info = obj.GetType().GetProperty(propertyName, bindingFlags);
			if (info != null)
				return info.GetValue(obj, null);
			return null;
		}

		internal static object GetPropertyValue(object obj, string propertyName, Type propertyType)
		{
			PropertyInfo info = obj.GetType().GetProperty(propertyName, propertyType);
			if (info != null)
				return info.GetValue(obj, null);
			return null;
		}

		internal static void SetPropertyValue(object obj, string propertyName, object value)
		{
			obj.GetType().GetProperty(propertyName).SetValue(obj, value, null);
		}

		internal static void SetPropertyValue(object obj, string propertyName, Type propertyType, object value)
		{
			obj.GetType().GetProperty(propertyName, propertyType).SetValue(obj, value, null);
		}

		internal static object GetStaticPropertyValue(string type, string propertyName)
		{
			return Type.GetType("Renvaren.Controls.CommonControls." + type).GetProperty(propertyName).GetValue(null, null);
		}

		internal static void SetStaticPropertyValue(string type, string propertyName, object value)
		{
			Type.GetType("Renvaren.Controls.CommonControls." + type).GetProperty(propertyName).SetValue(null, value, null);
		}

		internal static object GetFieldValue(object obj, string fieldName)
		{
			return obj.GetType().GetField(fieldName).GetValue(obj);
		}

		internal static object GetFieldValue(object obj, string fieldName, BindingFlags bindingFlags)
		{
			return obj.GetType().GetField(fieldName, bindingFlags).GetValue(obj);
		}

		internal static object InvokeMethod(object obj, string methodName, object[] parameters)
		{
			MethodInfo info = obj.GetType().GetMethod(methodName);
			if (info != null)
				return info.Invoke(obj, parameters);
			return null;
		}

		internal static object InvokeMethodInternal(object obj, string methodName, object[] parameters)
		{
			return obj.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, parameters);
		}

		internal static object InvokeMethod(object obj, string methodName, Type[] types, object[] parameters)
		{
			// Matches the overload by parameter types across both public and non-public instance
			// methods.
			return obj.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, types, null).Invoke(obj, parameters);
		}
		#endregion

		#region Registry helpers
		static readonly string MFT2010RegName = "Software\\Renvaren\\Renvaren MobileForms Toolkit 2010";
		static readonly string MFTRegName = "Software\\Renvaren\\Renvaren MobileForms Toolkit - Windows Mobile";

		/// <summary>
		/// The first non-null value found wins, searched in this order: the toolkit key under
		/// CurrentUser, then under LocalMachine, then the 2010 key under CurrentUser. A stored zero
		/// or empty string is still non-null, so it is returned instead of the default.
		/// </summary>
		internal static object GetRegistrySetting(string subkeyName, string name, object defaultValue)
		{
			object value = GetRegistryValue(Registry.CurrentUser, MFTRegName, subkeyName, name);
			if (value == null)
				value = GetRegistryValue(Registry.LocalMachine, MFTRegName, subkeyName, name);
			if (value == null)
				value = GetRegistryValue(Registry.CurrentUser, MFT2010RegName, subkeyName, name);
			if (value == null)
				return defaultValue;
			return value;
		}

		private static object GetRegistryValue(RegistryKey rootKey, string rootName, string subkeyName, string name)
		{
			object value = null;
			// With a null or empty subkeyName the root key itself is read. Otherwise Path.Combine
			// joins the names with a backslash, giving for example rootName\Design.
			RegistryKey key = rootKey.OpenSubKey(string.IsNullOrEmpty(subkeyName) ? rootName : System.IO.Path.Combine(rootName, subkeyName));
			if (key != null)
			{
				value = key.GetValue(name);
				key.Close();
			}
			return value;
		}
		#endregion
	}
}
