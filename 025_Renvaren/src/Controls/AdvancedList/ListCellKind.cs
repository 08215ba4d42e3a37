namespace Renvaren.Controls.AdvancedList
{
	public enum ListCellKind
	{
		/// <summary>Cell containter plain text. Text cells are usually placed on right side of they row.</summary>
		Text,

		/// <summary>Cell containter image. Image cells are usually placed on left side of they row.</summary>
		Image,

		/// <summary>
		/// Cell that acts as a button.
		/// </summary>
		Button,
	}
}
