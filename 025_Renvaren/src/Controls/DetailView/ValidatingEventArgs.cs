using System.Linq;
using System.ComponentModel;

namespace Renvaren.Controls.DetailView
{
	/// <summary>
	/// Provides data for the validation of a new value or text of a DetailItem.
	/// </summary>
	public class ValidatingEventArgs : CancelEventArgs
	{
        /// <summary>
        /// Gets/sets the detail item
        /// </summary>
		public DetailItem Item;

        /// <summary>
        /// Gets/sets the detail item value
        /// </summary>
		public object NewValue;

        /// <summary>
        /// Gets/sets the detail item text
        /// </summary>
		public string NewText;

        /// <summary>
        /// Indicates if the conversion is performed from the user input (entered on-screen) to the value, or the other way
        /// </summary>
		public readonly bool TextToValue;
			
        /// <summary>
        /// Creates a ValidatingEventArgs class instance
        /// </summary>
		public ValidatingEventArgs(DetailItem i, object newValue, string newText, bool textToValue) : base(false)
		{
			// The old value and text are read live from this item, so it must not be null when
			// they are used.
			Item = i;
			this.NewValue = newValue;
			this.NewText = newText;
			// This is read-only after construction because it tells handlers which way the
			// conversion is going.
			this.TextToValue = textToValue;
		}


        /// <summary>
        /// Returns the current value of the detail item
        /// </summary>
        public object OldValue
        {
            get
            {
                // This is read when the property is accessed, so the result shows the item's state
                // at that moment, not at construction.
                return Item.Value;
            }
        }

        /// <summary>
        /// Returns the current text of the detail item
        /// </summary>
        public object OldText
        {
            get
            {
                return Item.Text;
            }
        }
	}
}
