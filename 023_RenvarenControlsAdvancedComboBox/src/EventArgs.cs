using System;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// An item read from the data source before it joins the list; Skip leaves it out.
    /// </summary>
    public class ValidateDataArgs : EventArgs
    {
        public ValidateDataArgs(ListItem item)
        {
            Item = item;
        }

        public ListItem Item { get; private set; }
        public bool Skip { get; set; }
    }

    /// <summary>
    /// An item the user entered in the box.
    /// </summary>
    public class ItemEnteredEventArgs : EventArgs
    {
        public ItemEnteredEventArgs(int itemIndex, ListItem item)
        {
            ItemIndex = itemIndex;
            Item = item;
        }

        public int ItemIndex { get; private set; }
        public ListItem Item { get; private set; }
    }

    /// <summary>
    /// An item about to be added; Cancel keeps it out.
    /// </summary>
    public class ItemAddingEventArgs : EventArgs
    {
        public ItemAddingEventArgs(ListItem item)
        {
            Item = item;
        }

        public ListItem Item { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The item an item change is about.
    /// </summary>
    public class ComboBoxArgs : EventArgs
    {
        public ComboBoxArgs(int itemIndex)
        {
            ItemIndex = itemIndex;
        }

        public int ItemIndex { get; private set; }
    }

    /// <summary>
    /// A change of an item's selection, template or activity.
    /// </summary>
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(ItemEventArgsType type, int itemIndex, ListItem item)
        {
            Type = type;
            ItemIndex = itemIndex;
            Item = item;
        }

        public ItemEventArgsType Type { get; private set; }
        public int ItemIndex { get; private set; }
        public ListItem Item { get; private set; }
    }

    /// <summary>
    /// A link cell of an item that was tapped.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs(int itemIndex, Cell cell)
        {
            ItemIndex = itemIndex;
            Cell = cell;
        }

        public int ItemIndex { get; private set; }
        public Cell Cell { get; private set; }
    }
}
