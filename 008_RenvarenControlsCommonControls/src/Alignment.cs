namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Specifies the position of content (text) within a control. TopLeft is the default (0).
	/// </summary>
	public enum Alignment
	{
		TopLeft = 0,
		TopCenter = 1,
		TopRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		BottomLeft = 6,
		BottomCenter = 7,
		BottomRight = 8,
		/// <summary>
		/// Same as MiddleCenter.
		/// </summary>
		Center = MiddleCenter,
	}
}
