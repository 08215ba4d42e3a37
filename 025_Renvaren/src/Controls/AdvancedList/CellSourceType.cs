namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Flags indication where cell get its value from.
	/// </summary>
	public enum CellSourceType
	{
		/// <summary>Value is constant, retrieved form cell <see cref="ListCell.Value">Value</see> property.</summary>
		Constant = 1,

		/// <summary>Value is retrieved by <see cref="ListCell.ColumnIndex">column index</see> from <see cref="DataRow">DataRow</see> in current <see cref="AdvancedListBase.DataSource">DataSource</see>.</summary>
		ColumnIndex = 2,

		/// <summary>Value is retrieved by <see cref="ListCell.ColumnName">column name</see> from <see cref="DataRow">DataRow</see> in current <see cref="AdvancedListBase.DataSource">DataSource</see>.</summary>
		ColumnName = 4,
	}
}
