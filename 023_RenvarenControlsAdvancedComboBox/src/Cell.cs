using System;
using System.Drawing;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Where a cell's value comes from: the item's display text, or one of its fields.
    /// </summary>
    public class CellSource
    {
        public CellSource()
        {
        }

        internal CellSource(CellSource source)
        {
            DisplayMember = source.DisplayMember;
            SourceType = source.SourceType;
            ColumnName = source.ColumnName;
        }

        /// <summary>
        /// When set, the cell shows the item's display text (its first value).
        /// </summary>
        public bool DisplayMember { get; set; }

        public CellSourceType SourceType { get; set; }

        public string ColumnName { get; set; }

        internal object GetValue(ListItem item)
        {
            if (DisplayMember || string.IsNullOrEmpty(ColumnName))
            {
                return item.ToString();
            }
            return item[ColumnName];
        }
    }

    /// <summary>
    /// A cell of an item template. Bounds are relative to the item; a negative width or height
    /// reaches to the item's right or bottom edge. The base cell draws nothing.
    /// </summary>
    public class Cell
    {
        public Cell()
        {
            CellSource = new CellSource();
        }

        /// <summary>
        /// A copy of the cell with its own CellSource.
        /// </summary>
        public Cell(Cell cell)
        {
            CellSource = new CellSource(cell.CellSource);
            Bounds = cell.Bounds;
            Alignment = cell.Alignment;
            AutoHeight = cell.AutoHeight;
            DesignName = cell.DesignName;
        }

        public CellSource CellSource { get; private set; }

        public Rectangle Bounds { get; set; }

        public Point Location
        {
            get { return Bounds.Location; }
            set { Bounds = new Rectangle(value, Bounds.Size); }
        }

        public Size Size
        {
            get { return Bounds.Size; }
            set { Bounds = new Rectangle(Bounds.Location, value); }
        }

        public Alignment Alignment { get; set; }

        /// <summary>
        /// When set, the cell reaches down to the item's bottom edge.
        /// </summary>
        public bool AutoHeight { get; set; }

        /// <summary>
        /// The name the designer knows the cell by.
        /// </summary>
        public string DesignName { get; set; }

        internal Rectangle GetBounds(Rectangle item)
        {
            int x = item.X + Bounds.X;
            int y = item.Y + Bounds.Y;
            int width = Bounds.Width < 0 ? item.Right - x : Bounds.Width;
            int height = Bounds.Height < 0 || AutoHeight ? item.Bottom - y : Bounds.Height;
            return new Rectangle(x, y, width, height);
        }

        internal virtual void Draw(Graphics g, Rectangle bounds, object value, AdvancedComboBox owner, Color foreColor)
        {
        }

        internal static StringFormat CreateFormat(Alignment alignment)
        {
            StringFormat format = new StringFormat();
            format.Alignment = ToStringAlignment((int)alignment & 3);
            format.LineAlignment = ToStringAlignment(((int)alignment >> 2) & 3);
            format.Trimming = StringTrimming.EllipsisCharacter;
            format.FormatFlags |= StringFormatFlags.NoWrap;
            return format;
        }

        private static StringAlignment ToStringAlignment(int place)
        {
            return place == 1 ? StringAlignment.Center : place == 2 ? StringAlignment.Far : StringAlignment.Near;
        }
    }
}
