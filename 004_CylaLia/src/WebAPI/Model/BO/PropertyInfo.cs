using System;
using System.Collections.Generic;
using System.Linq;
using CylaLia.WebAPI.Model.BusinessItem;

namespace CylaLia.WebAPI.Model.BO
{
    /// <summary>
    /// Definition of one header property of a business object; a new BusinessItem starts each
    /// property from it.
    /// </summary>
    public class PropertyInfo
    {
        public string Name { get; set; }

        public BusinessProperty.PropertyDataType DataType { get; set; }

        public object DefaultValue { get; set; }

        public bool Required { get; set; }
    }

    /// <summary>
    /// The header definition of a business object.
    /// </summary>
    public class PropertyInfos : List<PropertyInfo>, ICloneable
    {
        /// <summary>
        /// Each definition is copied.
        /// </summary>
        public object Clone()
        {
            var result = new PropertyInfos();
            result.AddRange(this.Select(p => new PropertyInfo() { Name = p.Name, DataType = p.DataType, DefaultValue = p.DefaultValue, Required = p.Required }));
            return result;
        }
    }

    /// <summary>
    /// Definition of a child of a business object.
    /// </summary>
    public class SubBusinessObject : ICloneable
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
