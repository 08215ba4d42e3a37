/*
 * A nested line record that holds a property bag, user fields, and four child lists: sub-lines,
 * batch numbers, serial numbers and bin allocations. All of these are empty after construction.
 * Values are read or written by key through the indexer, or converted to a type through GetValue.
 * Clone copies the record recursively: each child list in the copy is a new list of cloned
 * children, and each property set is replaced by its own Clone result.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    public class SubBusinessItemContainer : ICloneable
    {
        public SubBusinessItemContainer()
        {
            Properties = new BusinessProperties();
            BatchNumbers = new SubBusinessItemContainers();
            SerialNumbers = new SubBusinessItemContainers();
            BinAllocations = new SubBusinessItemContainers();
            SubLines = new SubBusinessItemContainers();
            UserFields = new BusinessProperties();
        }
    
        private BusinessProperties _properties;

        public BusinessProperties Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// Passes through to Properties, so it throws if Properties has been set to null.
        /// </summary>
        public object this[string key]
        {
            get { return Properties[key]; }
            set { Properties[key] = value; }
        }

        /// <summary>
        /// Int32 and Double are parsed from the string form of the stored value, so a stored "12"
        /// reads as 12. Any other T is a direct cast of the stored object. A null stored value
        /// makes both parsing branches throw.
        /// </summary>
        public T GetValue<T>(string key)
        {
            Type t = typeof(T);
            if (t.Equals(typeof(Int32)))
            {
                // Int32.Parse uses the current culture and throws FormatException on text such as
                // "1.5".
                return (T)(object)Int32.Parse(Properties[key].ToString());
            }
            else if (t.Equals(typeof(Double)))
            {
                return (T)(object)NumberParser.ParseToDouble(Properties[key].ToString());
            }
            // Unboxing needs an exact type match, so a stored boxed Int32 read with GetValue<long>
            // throws InvalidCastException.
            return (T)Properties[key];
        }

        private SubBusinessItemContainers _subLines;

        public SubBusinessItemContainers SubLines
        {
            get { return _subLines; }
            set { _subLines = value; }
        }

        private SubBusinessItemContainers _batchNumbers;

        public SubBusinessItemContainers BatchNumbers
        {
            get { return _batchNumbers; }
            set { _batchNumbers = value; }
        }



        private SubBusinessItemContainers _serialNumbers;

        public SubBusinessItemContainers SerialNumbers
        {
            get { return _serialNumbers; }
            set { _serialNumbers = value; }
        }

        private SubBusinessItemContainers _binAllocations;

        public SubBusinessItemContainers BinAllocations
        {
            get { return _binAllocations; }
            set { _binAllocations = value; }
        }
        private BusinessProperties _userFields;
        public BusinessProperties UserFields
        {
            get { return _userFields; }
            set { _userFields = value; }
        }

        public object Clone()
        {
            // After MemberwiseClone, the copy still shares the source's lists and property sets.
            // Each non-null one is replaced below, and null members stay null.
            SubBusinessItemContainer result = this.MemberwiseClone() as SubBusinessItemContainer;

            // Each child is cloned by this same method, so the copy recurses through nested
            // containers to any depth.
            if (BatchNumbers != null)
            {
                result.BatchNumbers = new SubBusinessItemContainers();
                result.BatchNumbers.AddRange(BatchNumbers.Select(p => p.Clone() as SubBusinessItemContainer));
            }
            if (BinAllocations != null)
            {
                result.BinAllocations = new SubBusinessItemContainers();
                result.BinAllocations.AddRange(BinAllocations.Select(p => p.Clone() as SubBusinessItemContainer));
            }
            if (Properties != null)
            {
                result.Properties = Properties.Clone() as BusinessProperties;
            }
            if (SerialNumbers != null)
            {
                result.SerialNumbers = new SubBusinessItemContainers();
                result.SerialNumbers.AddRange(SerialNumbers.Select(p => p.Clone() as SubBusinessItemContainer));
            }
            if (SubLines != null)
            {
                result.SubLines = new SubBusinessItemContainers();
                result.SubLines.AddRange(SubLines.Select(p => p.Clone() as SubBusinessItemContainer));
            }
            if (UserFields != null) result.UserFields = UserFields.Clone() as BusinessProperties;
            return result;
        }
    }
    
}
