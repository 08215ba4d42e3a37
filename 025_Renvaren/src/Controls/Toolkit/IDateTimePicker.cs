using System;

namespace Renvaren.Controls.Toolkit {
	/// <summary>Represents a DateTimePicker control that allows user to set a <see cref="System.DateTime"/>.</summary>
	/// <seealso cref="System.DateTime"/>
	public interface IDateTimePicker {
		/// <summary>Gets or sets the date and time value.</summary>
		DateTime Value {
			// Setting Value replaces the whole date and time.
			get;
			set;
		}
	}
}
