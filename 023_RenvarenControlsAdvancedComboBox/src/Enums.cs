using System;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Where a cell draws its content inside its bounds. The two low bits give the horizontal
    /// place (left 0, center 1, right 2); bit 4 moves it to the vertical middle. Combined values
    /// add up: MiddleLeft | Center is the middle of the cell.
    /// </summary>
    [Flags]
    public enum Alignment
    {
        Left = 0,
        TopLeft = 0,
        Center = 1,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 4,
    }

    /// <summary>
    /// Where a cell takes its value from.
    /// </summary>
    public enum CellSourceType
    {
        /// <summary>The item's field named CellSource.ColumnName.</summary>
        ColumnName,
    }
}
