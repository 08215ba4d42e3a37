using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// How an item looks: its height, colours and the cells drawn in it. Cell bounds are relative
    /// to the item.
    /// </summary>
    public class ItemTemplate
    {
        private readonly List<Cell> _cellTemplates = new List<Cell>();

        public ItemTemplate()
        {
            Height = 20;
            Name = string.Empty;
            BackColor = Color.Empty;
            ForeColor = Color.Empty;
        }

        public List<Cell> CellTemplates
        {
            get { return _cellTemplates; }
        }

        public int Height { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Item background; Color.Empty leaves the box's BackColor.
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Text colour; Color.Empty leaves the box's ForeColor.
        /// </summary>
        public Color ForeColor { get; set; }
    }

    /// <summary>
    /// The item templates of a combo box; Add returns the index the box refers to it by.
    /// </summary>
    public class ItemTemplateCollection : Collection<ItemTemplate>
    {
        private readonly AdvancedComboBox _owner;

        internal ItemTemplateCollection(AdvancedComboBox owner)
        {
            _owner = owner;
        }

        public new int Add(ItemTemplate template)
        {
            base.Add(template);
            return Count - 1;
        }

        protected override void InsertItem(int index, ItemTemplate item)
        {
            base.InsertItem(index, item);
            _owner.Invalidate();
        }

        protected override void SetItem(int index, ItemTemplate item)
        {
            base.SetItem(index, item);
            _owner.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _owner.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.Invalidate();
        }
    }
}
