namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Where a cell takes its value from. The names after the first two are other names for them.
    /// </summary>
    public enum CellSourceType
    {
        /// <summary>The cell shows CellSource.ConstantData.</summary>
        ConstantData,
        /// <summary>The cell shows the row's field named CellSource.ColumnName.</summary>
        DataRowField,
        Constant = ConstantData,
        DataField = DataRowField,
        ColumnData = DataRowField,
        TableValue = DataRowField,
    }
}
