namespace Renvaren.Controls
{
	/// <summary>
	/// Value 2 is unused; stored values must keep these numbers.
	/// </summary>
	public enum RenvarenBorderStyle
	{
		None = 0,
		FixedSingle = 1,		
		Rounded = 3,
		Standard = 11
	}

	/// <summary>
	/// Member order gives the stored values, so new members go at the end.
	/// </summary>
	public enum ToolTipType
	{
		Triangle,
		Dots
	}
}
