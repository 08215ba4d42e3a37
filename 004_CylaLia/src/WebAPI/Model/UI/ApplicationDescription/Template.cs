using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.WebAPI.Model.UI.ApplicationDescription
{
    /// <summary>
    /// A row template of a list; a row picks it by naming its TemplateType.
    /// </summary>
    public class Template
    {
        public string TemplateType { get; set; }

        public DisplayColumn[] DisplayColumns { get; set; }

        /// <summary>
        /// Row height in layout units.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// "R;G;B", e.g. "255;255;0".
        /// </summary>
        public string BackgroundColor { get; set; }
    }
}
