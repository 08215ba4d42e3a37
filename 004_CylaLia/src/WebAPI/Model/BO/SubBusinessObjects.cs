/*
 * A list of SubBusinessObject items whose Clone builds a new list with matching capacity, filled
 * with each element's own Clone result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CylaLia.WebAPI.Model.BO
{
    public class SubBusinessObjects : List<SubBusinessObject> ,ICloneable
    {
        public SubBusinessObjects() : base() { }
        public SubBusinessObjects(int count) : base(count) { }

        public object Clone()
        {
            var result = new SubBusinessObjects(this.Count);
            result.AddRange(this.Select(sbo => sbo.Clone() as SubBusinessObject));
            return result;
        }
    }
}
