/*
 * Adds a Cancel flag and a CancelFallbackValue, which starts as null, to the value-changed
 * arguments, so a handler can veto a pending change.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Renvaren.Controls
{
	public class DetailItemValueChangingEventArgs : DetailItemValueChangedEventArgs
	{
		public bool Cancel { get; set; }
		public object CancelFallbackValue { get; set; }
		public DetailItemValueChangingEventArgs(DetailItem item, object oldValue, object newValue) : base(item, oldValue, newValue) 
		{
			CancelFallbackValue = null;
		}
	}
}
