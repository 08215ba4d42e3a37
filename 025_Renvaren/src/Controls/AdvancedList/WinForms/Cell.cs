using System;
using System.Drawing;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Where a cell's value comes from: a constant, or a field of the row.
    /// </summary>
    public class CellSource
    {
        public CellSource()
        {
            SourceType = CellSourceType.DataRowField;
        }

        internal CellSource(CellSource source)
        {
            SourceType = source.SourceType;
            ColumnName = source.ColumnName;
            ConstantData = source.ConstantData;
        }

        public CellSourceType SourceType { get; set; }

        /// <summary>
        /// Name of the row field shown by a DataRowField cell.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Value shown by a ConstantData cell.
        /// </summary>
        public string ConstantData { get; set; }

        internal object GetValue(Row row)
        {
            if (SourceType == CellSourceType.ConstantData)
            {
                return ConstantData;
            }
            return row[ColumnName];
        }
    }

    /// <summary>
    /// A cell of a row template. Bounds are relative to the row; a negative width or height
    /// reaches to the row's right or bottom edge. The base cell draws nothing.
    /// </summary>
    public class Cell
    {
        public Cell()
        {
            CellSource = new CellSource();
            Visible = true;
        }

        /// <summary>
        /// A copy of the cell with its own CellSource.
        /// </summary>
        public Cell(Cell cell)
        {
            CellSource = new CellSource(cell.CellSource);
            Bounds = cell.Bounds;
            Visible = cell.Visible;
            Alignment = cell.Alignment;
            AutoHeight = cell.AutoHeight;
            Name = cell.Name;
        }

        public CellSource CellSource { get; private set; }

        public Rectangle Bounds { get; set; }

        /// <summary>
        /// An invisible cell is neither drawn nor found at a point.
        /// </summary>
        public bool Visible { get; set; }

        public Alignment Alignment { get; set; }

        /// <summary>
        /// When set, the cell grows downwards to fit its content.
        /// </summary>
        public bool AutoHeight { get; set; }

        public string Name { get; set; }

        internal Rectangle GetBounds(Rectangle row)
        {
            int x = row.X + Bounds.X;
            int y = row.Y + Bounds.Y;
            int width = Bounds.Width < 0 ? row.Right - x : Bounds.Width;
            int height = Bounds.Height < 0 ? row.Bottom - y : Bounds.Height;
            return new Rectangle(x, y, width, height);
        }

        internal virtual void Draw(Graphics g, Rectangle bounds, object value, AdvancedList list, Color foreColor, bool pressed)
        {
        }

        /// <summary>
        /// The text the cell cannot show whole in bounds, or null.
        /// </summary>
        internal virtual string GetCutText(Graphics g, Rectangle bounds, object value, Font font)
        {
            return null;
        }

        internal static StringFormat CreateFormat(Alignment alignment, bool wrap)
        {
            StringFormat format = new StringFormat();
            format.Alignment = ToStringAlignment((int)alignment & 3);
            format.LineAlignment = ToStringAlignment(((int)alignment >> 2) & 3);
            format.Trimming = StringTrimming.EllipsisCharacter;
            if (!wrap)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            return format;
        }

        private static StringAlignment ToStringAlignment(int place)
        {
            return place == 1 ? StringAlignment.Center : place == 2 ? StringAlignment.Far : StringAlignment.Near;
        }

        /// <summary>
        /// Places a box of the given size inside bounds as the alignment says.
        /// </summary>
        internal static Rectangle Align(Size size, Rectangle bounds, Alignment alignment)
        {
            int horizontal = (int)alignment & 3;
            int vertical = ((int)alignment >> 2) & 3;
            int x = bounds.X + (horizontal == 1 ? (bounds.Width - size.Width) / 2 : horizontal == 2 ? bounds.Width - size.Width : 0);
            int y = bounds.Y + (vertical == 1 ? (bounds.Height - size.Height) / 2 : vertical == 2 ? bounds.Height - size.Height : 0);
            return new Rectangle(x, y, size.Width, size.Height);
        }
    }
}
