/*
 * Flag and plain enums for cell anchoring, font style, alignment and borders. Anchor and border
 * values combine bitwise, and All covers all four sides.
 */
using System;

namespace Renvaren.Controls.AdvancedList
{
	[Flags()]
	public enum ListCellAnchor
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8
	}

	public enum FontStyle
	{
		Regular,
		Bold,
		Italic
	}

	public enum ContentAlignment
	{
		Near,
		Center,
		Far
	}

	[Flags]
	public enum ListCellBorder
	{
		None = 0x0,
		Left = 0x1,
		Top = 0x2,
		Right = 0x4,
		Bottom = 0x8,
		All = Left | Top | Right | Bottom
	}

}
