using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    /// <summary>
    /// The properties of a business item, read and written by name (case ignored).
    /// </summary>
    public class BusinessProperties : List<BusinessProperty>, ICloneable
    {
        /// <summary>
        /// The business item the properties belong to.
        /// </summary>
        public object Owner { get; set; }

        /// <summary>
        /// Value of the named property, null when there is none. Setting a name that is not
        /// there adds the property.
        /// </summary>
        public object this[string name]
        {
            get
            {
                var property = FindProperty(name);
                return property == null ? null : property.Value;
            }
            set
            {
                var property = FindProperty(name);
                if (property == null)
                    Add(new BusinessProperty() { Name = name, Value = value });
                else
                    property.Value = value;
            }
        }

        /// <summary>
        /// Value of the named property as T; default(T) when the property is missing or null.
        /// Int32 and Double are read from the value's text ("12", "1,5"), other types are cast or
        /// converted.
        /// </summary>
        public T GetValue<T>(string name)
        {
            object value = this[name];
            if (value == null)
                return default(T);
            if (value is T)
                return (T)value;
            if (typeof(T) == typeof(Int32))
                return (T)(object)Int32.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (typeof(T) == typeof(Double))
                return (T)(object)NumberParser.ParseToDouble(Convert.ToString(value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private BusinessProperty FindProperty(string name)
        {
            return this.FirstOrDefault(p => p.Name != null && p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each property is copied, so values set on the copy leave this list unchanged; the
        /// owner is kept.
        /// </summary>
        public object Clone()
        {
            var result = new BusinessProperties();
            result.Owner = Owner;
            result.AddRange(this.Select(p => new BusinessProperty() { Name = p.Name, Value = p.Value, DataType = p.DataType, Required = p.Required }));
            return result;
        }
    }
}
