namespace Renvaren.Controls
{
	/// <summary>
	/// Determines how the label is displayed with respect to the field value.
	/// </summary>
	public enum DetailItemLabelAlignment
	{
		/// <summary><b>Text</b>: 5.0</summary>
		Left, 
		/// <summary>Text: <b>5.0</b></summary>
		Right, 
		/// <summary><b>Text</b>: 5.0</summary>
		Top
	}
}
