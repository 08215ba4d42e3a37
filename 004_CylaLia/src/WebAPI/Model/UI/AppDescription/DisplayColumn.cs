namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// One column of a list or combo row.
    /// </summary>
    public class DisplayColumn
    {
        /// <summary>
        /// Field of the row shown in this column.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// 0 text, 1 image, 2 button (see DisplayColumnType and ColumnType).
        /// </summary>
        public int ColumnType { get; set; }

        public bool Visible { get; set; }

        public int FontSize { get; set; }

        /// <summary>
        /// "x,y,width,height" in layout units (see RectangleTools).
        /// </summary>
        public string Bounds { get; set; }

        /// <summary>
        /// 0 left, 1 centre, 2 right.
        /// </summary>
        public int ContentAlignment { get; set; }

        /// <summary>
        /// Caption of a button column.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Name of a button column's cell; the Alias when empty.
        /// </summary>
        public string CommandId { get; set; }

        /// <summary>
        /// Columns meant only for newer clients; this client leaves them out.
        /// </summary>
        public bool HideOnOldClient { get; set; }
    }

    /// <summary>
    /// Values of DisplayColumn.ColumnType.
    /// </summary>
    public static class DisplayColumnType
    {
        public const int Text = 0;
        public const int STRING_LABEL = Text;
    }

    /// <summary>
    /// Values of DisplayColumn.ColumnType.
    /// </summary>
    public static class ColumnType
    {
        public const int Text = 0;
        public const int Image = 1;
        public const int Button = 2;
    }
}
