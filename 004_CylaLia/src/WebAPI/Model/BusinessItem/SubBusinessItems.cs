using CylaLia.WebAPI.Model.BusinessItem.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    /// <summary>
    /// klasa opisuj¹ca kolekcjê elementów biznesowych podrzêdncych
    /// </summary>
    public class SubBusinessItems : List<SubBusinessItem>, ICloneable
    {
        /// <summary>
        /// cloner
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds a new list and clones each element, so adding to or changing items in the
            // copy leaves the source untouched; an empty list gives an empty copy.
            var result = new SubBusinessItems();
            result.AddRange(this.Select(p => (p.Clone() as SubBusinessItem)));
            return result;
        }
    }

    /// <summary>
    /// kontener danych dla elementu podrzêdnego (plain)
    /// </summary>
    public class SubBusinessItemContainers : List<SubBusinessItemContainer>, System.ComponentModel.ITypedList, ICloneable
    {
        /// <summary>
        /// pobierz deskryptory elementów
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public System.ComponentModel.PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors)
        {
            // Only the top-level list is supported; binding that asks for a nested list through
            // listAccessors gets an exception.
            if (listAccessors == null || listAccessors.Length == 0)
            {
                List<System.ComponentModel.PropertyDescriptor> result = new List<System.ComponentModel.PropertyDescriptor>();
                // Columns come from the first row only, so every row is expected to expose the
                // same property names; an empty list yields no columns at all.
                if (this.Count > 0)
                {
                    var p0 = this[0];
                    foreach (var prop in p0.Properties)
                    {
                        // One descriptor per property name; reads and writes go through the
                        // container's name indexer rather than reflection.
                        result.Add(new SubBusinessItemContainerPropertyDescriptor(prop.Name));
                    }
                }
                return new System.ComponentModel.PropertyDescriptorCollection(result.ToArray());
            }
            else
                throw new NotImplementedException("Relations not implemented");
        }

        /// <summary>
        /// not implemented
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public string GetListName(System.ComponentModel.PropertyDescriptor[] listAccessors)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// cloner
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Deep copy: each container is cloned so the copy can be edited without changing rows
            // bound to a grid.
            var result = new SubBusinessItemContainers();
            result.AddRange(this.Select(p => (p.Clone() as SubBusinessItemContainer)));
            return result;
        }
    }

    /// <summary>
    /// deskryptor elementu podrzêdnego plain
    /// </summary>
    public class SubBusinessItemContainerPropertyDescriptor : System.ComponentModel.PropertyDescriptor
    {
        /// <summary>
        /// konstruktor
        /// </summary>
        /// <param name="name"></param>
        public SubBusinessItemContainerPropertyDescriptor(string name)
            : base(name, null)
        {
        }

        /// <summary>
        /// getter
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override object GetValue(object component)
        {
            // The component must be a SubBusinessItemContainer, or the cast throws
            // InvalidCastException.
            return ((SubBusinessItemContainer)component)[this.Name];
        }

        /// <summary>
        /// setter
        /// </summary>
        /// <param name="component"></param>
        /// <param name="value"></param>
        public override void SetValue(object component, object value)
        {
            ((SubBusinessItemContainer)component)[this.Name] = value;
        }

        /// <summary>
        /// reset
        /// </summary>
        /// <param name="component"></param>
        public override void ResetValue(object component)
        {
            ((SubBusinessItemContainer)component)[this.Name] = null;
        }

        /// <summary>
        /// czy mo¿na zrobiæ reset
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override bool CanResetValue(object component)
        {
            // Reset is always allowed and sets the value to null.
            return true;
        }

        /// <summary>
        /// czy serializowaæ
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override bool ShouldSerializeValue(object component)
        {
            // A value is worth serializing only when it is not null.
            return ((SubBusinessItemContainer)component)[this.Name] == null ? false : true;
        }

        /// <summary>
        /// Typ property
        /// </summary>
        public override Type PropertyType
        {
            // Every column is reported to binding as string, whatever object the container
            // actually holds for that name.
            get { return typeof(string); }
        }

        /// <summary>
        /// czy mo¿na zapisaæ
        /// </summary>
        public override bool IsReadOnly
        {
            // Grid cells are editable, and edits are written straight back through the indexer.
            get { return false; }
        }

        /// <summary>
        /// typ komponentu
        /// </summary>
        public override Type ComponentType
        {
            get { return typeof(SubBusinessItemContainer); }
        }
    }
}
