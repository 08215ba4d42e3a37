namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// The part of an item that depends on its control type: caption, actions, images, binding.
    /// </summary>
    public class Specyfic
    {
        public string Title { get; set; }

        /// <summary>
        /// Name of a System.Windows.Forms.Keys member (case ignored), e.g. "F1".
        /// </summary>
        public string KeyBinding { get; set; }

        /// <summary>
        /// Run in order when the event named by the first action's OnEvent fires.
        /// </summary>
        public ActionDescription[] Actions { get; set; }

        public bool Multiline { get; set; }

        /// <summary>
        /// File name in the client's Images folder.
        /// </summary>
        public string DefaultImage { get; set; }

        public string PressedImage { get; set; }

        /// <summary>
        /// 0 left, 1 centre, 2 right.
        /// </summary>
        public int ContentAlignment { get; set; }

        public int RowHeight { get; set; }

        /// <summary>
        /// When set, a numeric item gets large minus and plus buttons.
        /// </summary>
        public string Numeric { get; set; }

        public Databind Databind { get; set; }
    }
}
