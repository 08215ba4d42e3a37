using System;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Where a cell draws its content inside its bounds. The two low bits give the horizontal
    /// place (left 0, center 1, right 2); bit 4 moves it to the vertical middle.
    /// </summary>
    [Flags]
    public enum Alignment
    {
        /// <summary>Top left, the same as Left.</summary>
        Default = 0,
        Left = 0,
        Center = 1,
        Right = 2,
        CenterLeft = 4,
        MiddleCenter = 5,
    }

    /// <summary>
    /// What a tap on a row does. Single and SelectOnly only select; SelectDeselect and MultiSimple
    /// toggle the row. MultiSimple keeps the other rows selected, and so does any mode but Single
    /// when MultiSelect is set.
    /// </summary>
    public enum SelectionMode
    {
        Single,
        SelectOnly,
        SelectDeselect,
        MultiSimple,
    }

    /// <summary>
    /// How the text of a cut text cell is shown while the cell is pressed.
    /// </summary>
    public enum ToolTipType
    {
        /// <summary>No tool tip.</summary>
        None,
        /// <summary>The whole text in a tool tip beside the cell, until the press ends.</summary>
        Static,
    }
}
