namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// One control of a form, step or tool tip menu. Type picks the control (ControlFactory):
    /// 0 text box, 2 combo, 3 button, 4 label, 7 image button, 9 check box, 11 date, 12 list,
    /// 13 numeric, 14/15 labels, 16 picture, 17 combo picker, 18 signature, 19 expander.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Becomes the control's Name; actions and key bindings find the control by it.
        /// </summary>
        public string Uid { get; set; }

        public int Type { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// When true the size follows the screen factors; otherwise it keeps the layout size.
        /// </summary>
        public bool ScaleDimensions { get; set; }

        /// <summary>
        /// 1 and 2 select bold styles, anything else regular.
        /// </summary>
        public int TextStyle { get; set; }

        public int FontSize { get; set; }

        /// <summary>
        /// 1 enables the control.
        /// </summary>
        public int Enabled { get; set; }

        /// <summary>
        /// ARGB value; 0 keeps the control's own colour.
        /// </summary>
        public int ForeColor { get; set; }

        /// <summary>
        /// "R;G;B", e.g. "255;255;255".
        /// </summary>
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Expression binding a control property to the business item (see ControlFactory).
        /// </summary>
        public string CustomPropertyBinding { get; set; }

        public Specyfic Specyfic { get; set; }
    }
}
