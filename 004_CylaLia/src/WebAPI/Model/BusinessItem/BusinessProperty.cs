using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    /// <summary>
    /// A named value of a business item.
    /// </summary>
    public class BusinessProperty
    {
        /// <summary>
        /// Declaration order sets the values the server sends, so Unknown is 0.
        /// </summary>
        public enum PropertyDataType
        {
            Unknown,
            Int,
            Double,
            String,
            Date,
            Boolean
        }

        public string Name { get; set; }

        public object Value { get; set; }

        public PropertyDataType DataType { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// JSON gives whole numbers as Int64; Int values are turned into Int32 (and Double values,
        /// also "1,5" text, into Double) once the property is read, so callers can unbox them as
        /// their type. Text that is no number stays as it came.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            try
            {
                if (DataType == PropertyDataType.Int && Value != null && !(Value is int))
                    Value = Convert.ToInt32(Value, CultureInfo.InvariantCulture);
                else if (DataType == PropertyDataType.Double && Value is string)
                    Value = NumberParser.ParseToDouble((string)Value);
                else if (DataType == PropertyDataType.Double && Value != null && !(Value is double))
                    Value = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// True when the property holds something: not null and not empty text.
        /// </summary>
        public bool IsValue()
        {
            if (Value == null)
                return false;
            if (Value is string)
                return !String.IsNullOrEmpty(((string)Value).Trim());
            return true;
        }

        /// <summary>
        /// True when the property holds a value its DataType can read, e.g. "12" for Int but not
        /// "abc".
        /// </summary>
        public bool IsValidValue()
        {
            if (!IsValue())
                return false;
            try
            {
                switch (DataType)
                {
                    case PropertyDataType.Int:
                        Convert.ToInt32(Value, CultureInfo.InvariantCulture);
                        break;
                    case PropertyDataType.Double:
                        if (Value is string)
                            NumberParser.ParseToDouble((string)Value);
                        else
                            Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                        break;
                    case PropertyDataType.Date:
                        Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
                        break;
                    case PropertyDataType.Boolean:
                        Convert.ToBoolean(Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The value as text, "" for null.
        /// </summary>
        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
        }
    }
}
