using System;
using System.ComponentModel;
using System.Globalization;

namespace Renvaren.Controls.DetailView
{
    /// <summary>
    /// Reflection helpers used by data binding. Every method swallows lookup and conversion
    /// failures, so a bad member name never throws to the caller.
    /// </summary>
    class TypeHelper
    {
        /// <summary>
        /// Returns type of the item's property with given name.
        /// </summary>
        /// <param name="item">Object instance.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Type of the property. If an error occurs (object has no property with given
        /// name, for example) a result is type of 'object' class.</returns>
        internal static Type GetPropertyType(Object item, String propertyName)
        {
            if (item != null && propertyName != null && propertyName.Length > 0)
            {
                try
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    // The second argument makes the name match ignore case, so "name" also finds a
                    // property declared as "Name".
                    PropertyDescriptor prop = properties.Find(propertyName, true);
                    
                    if (prop != null)
                        return prop.PropertyType;
                }
                catch (Exception)
                {}
            }

            // This is the fallback for a null item, an empty name, an unknown property or any
            // exception.
            return typeof(object);
        }

        /// <summary>
        /// Returns value of the property of given object. If operation failed returns
        /// the object itself.
        /// </summary>
        /// <param name="item">Object instance.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Result value of the specified property or the object itself if the property
        /// is not found.</returns>
        internal static Object GetPropertyValue(Object item, String propertyName)
        {
            if (item != null && propertyName != null && propertyName.Length > 0)
            {
                try
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    PropertyDescriptor prop = properties.Find(propertyName, true);

                    if (prop != null)
                        item = prop.GetValue(item);
                }
                catch (Exception)
                {}
            }

            // When no property is found the item itself is returned, not null, so a missing member
            // looks like a property that returns the whole object.
            return item;
        }

        /// <summary>
        /// Sets the value of the property of given object. Operation has no effect if the property
        /// isn't implemented by the object or the value can't be assigned.
        /// </summary>
        /// <param name="item">Object instance.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="value">New value of the property.</param>
        internal static void SetPropertyValue(Object item, String propertyName, Object value)
        {
            PropertyDescriptor prop = null;

            if (item != null && propertyName != null && propertyName.Length > 0)
            {
                try
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    prop = properties.Find(propertyName, true);

                    // Only Nullable targets are converted first. Any other type mismatch makes
                    // SetValue throw and falls through to the IConvertible retry below.
                    if (prop != null)
                        prop.SetValue(item, ConvertWithNullable(value,prop.PropertyType));
                }
                catch (Exception)
                {
                    // This retry converts through IConvertible with the current culture. If
                    // GetProperties or Find itself threw, prop is still null and nothing is set.
                    try
                    {
                        IConvertible iFace = value as IConvertible;
                        if (iFace != null && prop != null)
                        {
                            prop.SetValue(item, iFace.ToType(prop.PropertyType, CultureInfo.CurrentCulture));
                        }
                    }
                    catch (Exception)
                    {
                        // don't touch
                    }
                }
            }
        }

        private static bool IsNullable(Type t)
        {
            if (!t.IsGenericType)
                return false;
            Type g = t.GetGenericTypeDefinition();
            return (g.Equals(typeof(Nullable<>)));
        }

        /// <summary>
        /// Converts a non-null value to the underlying type of a Nullable target, for example the
        /// string "12" to int for an int? property. Null values and non-nullable targets pass
        /// through unchanged.
        /// </summary>
        private static Object ConvertWithNullable(Object value, Type T)
        {
            if (value!= null && IsNullable(T))
            {
                Type underlying = Nullable.GetUnderlyingType(T);
                // An exact type match is returned as is, which skips a culture-dependent round
                // trip.
                if (value.GetType()==underlying)
                {
                    return value;  // no need for conversion
                }
                try
                {
                    // The current culture is tried first so text typed on the device parses by its
                    // locale, with the invariant culture as the fallback. If both fail, the
                    // exception reaches SetPropertyValue, which then tries its IConvertible retry.
                    return Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
                }
                catch
                {
                    return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                }
            }
            else
                return value;
        }


    }
}
