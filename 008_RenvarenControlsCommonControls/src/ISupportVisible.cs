namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Defines a member for getting or setting the visibility of an item.
	/// </summary>
    public interface ISupportVisible
	{
		/// <summary>
		/// Gets or sets the value to indicate if the item is visible
		/// </summary>
		bool Visible { get; set; }
	}
}
