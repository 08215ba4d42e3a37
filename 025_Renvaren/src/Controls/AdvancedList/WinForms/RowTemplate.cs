using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// How a row looks: its height, colours and the cells drawn in it, in drawing order. Cell
    /// bounds are relative to the row. GradientBackColor is in RowTemplate.Gradient.cs.
    /// </summary>
    public partial class RowTemplate
    {
        private readonly List<Cell> _cellTemplates = new List<Cell>();

        public RowTemplate()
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
        /// Row background; Color.Empty leaves the list's BackColor.
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Text colour; Color.Empty leaves the list's ForeColor.
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// Paints the row's gradient over its BackColor, where it has one.
        /// </summary>
        partial void PaintGradient(Graphics g, Rectangle bounds);

        internal void PaintBackground(Graphics g, Rectangle bounds)
        {
            PaintGradient(g, bounds);
        }
    }

    /// <summary>
    /// The row templates of a list; Add returns the index rows and the list refer to it by.
    /// </summary>
    public class RowTemplateCollection : Collection<RowTemplate>
    {
        private readonly AdvancedList _owner;

        internal RowTemplateCollection(AdvancedList owner)
        {
            _owner = owner;
        }

        public new int Add(RowTemplate template)
        {
            base.Add(template);
            return Count - 1;
        }

        protected override void InsertItem(int index, RowTemplate item)
        {
            base.InsertItem(index, item);
            _owner.OnRowChanged();
        }

        protected override void SetItem(int index, RowTemplate item)
        {
            base.SetItem(index, item);
            _owner.OnRowChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _owner.OnRowChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.OnRowChanged();
        }
    }
}
