using System;

namespace Renvaren.Controls
{
    /// <summary>
    /// Event arguments for the DetailItemValueChanged event.
    /// </summary>
    public class DetailItemValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the detail item that will be affected by this event.
        /// </summary>
        public DetailItem Item { get; private set; }

        /// <summary>
        /// Gets the new value of the detail item.
        /// </summary>
        public object NewValue { get; private set; }
        
        /// <summary>
        /// Gets the old value of the detail item.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// Takes the old value before the new one, unlike the property order; a swapped call
        /// reports the change backwards.
        /// </summary>
        public DetailItemValueChangedEventArgs(DetailItem item, object oldValue, object newValue)
        {
            // Setters are private, so these values stay fixed after construction.
            this.Item = item;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
