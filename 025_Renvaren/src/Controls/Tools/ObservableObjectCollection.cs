using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Renvaren.Controls.Tools
{
    /// <summary>
    /// Represents a dynamic data collection of objects that provides notifications when items get added, removed, or when the whole list is refreshed.  
    /// </summary>
    public class ObservableObjectCollection : ObservableCollection<object>
    {
        /// <summary>
        /// Initializes a new instance of the ObservableObjectCollection class that is empty and has default initial capacity.
        /// </summary>
        public ObservableObjectCollection()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObservableObjectCollection class that contains elements copied from the specified collection.
        /// </summary>
        /// <param name="collection">The collection whose elements are copied to the new list.</param>
        public ObservableObjectCollection(IEnumerable collection)
        {
            // Items are added one at a time, so a CollectionChanged notification is raised for
            // each one. A null collection throws.
            foreach (object o in collection)
            {
                this.Add(o);
            }
        }
    }
}
