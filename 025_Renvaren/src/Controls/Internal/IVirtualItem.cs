using System;
using System.Collections.Generic;

namespace Renvaren.Controls.Internal {
	/// <summary>Represents an item of a virtual collection.</summary>
	/// <typeparam name="T">Type of the list item.</typeparam>
	/// <seealso cref="T:System.Collections.Generic.IList`1"/>
	public interface IVirtualItem<T> {

		/// <summary>Gets or sets an index of the item. Index of the first item is 0.</summary>
		/// <returns>Index of the item.</returns>
		int VirtualIndex {
			// The first item has index 0.
			get;
			set;
        }

        /// <summary>Gets or sets pointer to the next item.</summary>
        /// <returns>Pointer to the next item.</returns>
        T Next {
            // Items form a forward chain through Next, each item pointing at the one after it.
            get;
            set;
        }
	}
}
