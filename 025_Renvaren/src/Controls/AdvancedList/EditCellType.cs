using System;

namespace Renvaren.Controls.AdvancedList
{
	public enum EditCellType
	{
		/// <summary>Cell is not editable.</summary>
		None,
		/// <summary>Cell value is edited as simple text.</summary>
		Text,
		/// <summary>Cell value is edited as decimal number.</summary>
		Numeric,
		/// <summary>Cell value is edited by <see cref="DateTimePicker">DateTime editor</see>.</summary>
		DateTime,
		/// <summary>
		/// Cell value is edited as a time span.
		/// </summary>
		TimeSpan,
		/// <summary>Cell value is edited as list of given items.</summary>
		Choice,
		/// <summary>Cell value is edited as boolean check (checkbox).</summary>
		Check,
	}
}
