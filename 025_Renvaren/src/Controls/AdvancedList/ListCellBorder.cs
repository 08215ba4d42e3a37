using System;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Side of list cell to render border.
	/// </summary>
	[Flags]
	public enum ListCellBorder
	{
		/// <summary>Border <see cref="Color.Empty">is not visible.</see></summary>
		None = 0x00,

		/// <summary>Render border for top side of the cell.</summary>
		Top = 0x01,

		/// <summary>Render border for bottom side of the cell.</summary>
		Bottom = 0x02,

		/// <summary>Render border for left side of the cell.</summary>
		Left = 0x04,

		/// <summary>Render border for right side of the cell.</summary>
		Right = 0x08,

		/// <summary>Render border for all sides of the cell.</summary>
		All = 0x0F,
	}
}
