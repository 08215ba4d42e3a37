namespace Renvaren.Controls
{
	/// <summary>
	/// Alignment of content along one axis.
	/// </summary>
	public enum ContentAlignment
	{
		//
		// Summary:
		//     Absolute alignment towards top or left.
		Near = 0,
		//
		// Summary:
		//     Absolute alignment towards bottom or right.
		Far = 1,
		//
		// Summary:
		//     Content is centered in the available space.
		Center = 2,
	}
}
