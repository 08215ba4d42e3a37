/*
 * Holds an Id and a collection of property containers, and copies itself so that the copy gets its
 * own collection of cloned containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    public class SubBusinessItem : ICloneable
    {
        private string _Id;
        private SubBusinessItemContainers _Properties;

        public SubBusinessItem()
        {
            Properties = new SubBusinessItemContainers();
            Id = "";
        }

        public string Id { get => _Id; set => _Id = value; }
        public SubBusinessItemContainers Properties { get => _Properties; set => _Properties = value; }

        public object Clone()
        {
            // MemberwiseClone copies Id and the Properties reference; that reference is replaced
            // below so the copy does not share the original's collection.
            var clone = this.MemberwiseClone() as SubBusinessItem;

            // With null Properties, the clone keeps null.
            if (this.Properties != null)
            {
                var propertiesToAdd = this.Properties.Select(p => p.Clone() as SubBusinessItemContainer);
                clone.Properties = new SubBusinessItemContainers();
                clone.Properties.AddRange(propertiesToAdd);
            }

            return clone;
        }
    }
}
