using System;

namespace Renvaren.Controls.DetailView
{
    /// <summary>
    /// Arguments for events related to a single detail item
    /// </summary>
	public class ItemEventArgs
	{
        /// <summary>
        /// Gets/sets the item
        /// </summary>
		public DetailItem Item;
		
        /// <summary>
        /// Gets/sets the index of the item in the detail view
        /// </summary>
        public int Index;

        /// <summary>
        /// Creates an ItemEventArgs instance
        /// </summary>
		public ItemEventArgs()
		{
			// Index 0 is only a default; set Index before raising the event.
			Item = null;
			Index = 0;
		}
	}
}
