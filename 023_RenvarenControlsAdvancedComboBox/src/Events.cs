namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Represents the method that will handle the ValidateDataSource event.
    /// </summary>
    public delegate void ValidateDataEventHandler(object sender, ValidateDataArgs e);

    /// <summary>
    /// Represents the method that will handle the ItemEntered event.
    /// </summary>
    public delegate void ItemEnteredEventHandler(object sender, ItemEnteredEventArgs e);

    /// <summary>
    /// Represents the method that handles the ItemAdding event.
    /// </summary>
    public delegate void ItemAddingEventHandler(object sender, ItemAddingEventArgs e);



    /// <summary>
    /// Represents a method that handles Selection, TemplateIndex or ActiveItem Changed events.
    /// </summary>
    internal delegate void ItemChangedEventHandler(object sender, ItemEventArgsType e, ComboBoxArgs args);

	/// <summary>
	/// Represents a method that handles Selection, TemplateIndex or ActiveItem Changed events.
	/// </summary>
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);

    /// <summary>
    /// Represents a method that handles Link event
    /// </summary>
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);
}
