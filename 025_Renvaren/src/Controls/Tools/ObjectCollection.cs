using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Renvaren.Controls.Tools
{
    /// <summary>
    /// Represents a collection of objects.
    /// </summary>
    public class ObjectCollection : Collection<object>
    {
        /// <summary>
        /// Initializes a new instance of the ObjectCollection class that is empty and has default initial capacity.
        /// </summary>
        public ObjectCollection()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObjectCollection class that contains elements copied from the specified collection.
        /// </summary>
        /// <param name="collection">The collection whose elements are copied to the new list.</param>
        public ObjectCollection(IEnumerable collection)
        {
            // Items are copied in enumeration order. A null collection throws.
            foreach (object o in collection)
            {
                this.Add(o);
            }
        }
    }
}
