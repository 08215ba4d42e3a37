using System;

namespace Renvaren.Controls.AdvancedTree
{
    /// <summary>
    /// BorderHighlight and BorderShadow carry the same summary. Both are frame colours, and
    /// BorderFlat is the border colour.
    /// </summary>
    public enum ColorCategory
    {
        /// <summary>
        /// Color of background of the cell.
        /// </summary>
        Background,
        /// <summary>
        /// Color of foreground of the cell.
        /// </summary>
        Foreground,
        /// <summary>
        /// Color of the 3D border of the cell.
        /// </summary>
        BorderFlat,
        /// <summary>
        /// Color of the 3D frame of the cell.
        /// </summary>
        BorderHighlight,
        /// <summary>
        /// Color of the 3D frame of the cell.
        /// </summary>
        BorderShadow
    };

    /// <summary>
    /// Determines how nodes are filled within the tree.
    /// </summary>
    public enum FillDirection
    {
        /// <summary>
        /// Fills nodes horizontaly.
        /// </summary>
        Horizontal,
        /// <summary>
        /// Fills nodes vertically.
        /// </summary>
        Vertical
    }

    /// <summary>
    /// Determines how should the cell get its content.
    /// </summary>
    public enum CellSourceType
    {
        /// <summary>
        /// Values are single bits, 1, 2 and 4, so each member has its own flag. The enum has no
        /// Flags attribute and no member for a combination such as 3.
        /// </summary>
        Constant = 0x0001,
        ColumnIndex = 0x0002,
        ColumnName = 0x0004,
    }

    /// <summary>
    /// Speicifies how a node is selected in the tree.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Select node on mouse-down or on down-arrow.
        /// </summary>
        SelectOnly,
        /// <summary>
        /// Select node on mouse-down or on down-arrow, deselect on mouse-up or up-arrow.
        /// </summary>
        SelectDeselect,
        /// <summary>
        /// Don't select node.
        /// </summary>
        NoSelect
    }

    /// <summary>
    /// Indicates type of tooltip to created when cell content is larger then cell width.
    /// </summary>
    public enum ToolTipType
    {
        /// <summary>
        /// Small yellow box that appeas automaticaly after mouse moves over the cell. 
        /// </summary>
        Triangle,
        /// <summary>
        /// Three dots indicate that the content is larger then cell width, no tooltip is created. 
        /// </summary>
        Dots
    }

    /// <summary>
    /// Type of separator displayed between cells.
    /// </summary>
    public enum SeparatorType
    {
        /// <summary>
        /// Empty is the default value of this enum. A separator field left unset starts as Empty.
        /// </summary>
        Empty,
        Horizontal,
        Vertical
    }
}
