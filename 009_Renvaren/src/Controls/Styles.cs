/*
 * Border and tooltip style enums; no border style uses the value 2.
 */
namespace Renvaren.Controls
{
	public enum RenvarenBorderStyle
	{
		None = 0,
		FixedSingle = 1,		
		Rounded = 3,
		Fixed3D = 4,
		Flat = 5,
		RoundedFlat = 6,
		RoundedEx = 7,
		Shadow = 8,
		Raised = 9,
		SingleLine = 10,
		Standard = 11,
		Gray3D = 12,
		Black3D = 13
	}

	public enum ToolTipType
	{
		Triangle,
		Dots,
		Balloon
	}
}
