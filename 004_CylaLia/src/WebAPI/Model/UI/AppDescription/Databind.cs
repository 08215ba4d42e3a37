using CylaLia.WebAPI.Model.UI.ApplicationDescription;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// Where a list or combo gets its rows: "local" from a child of the workflow's business item
    /// (Url names the child's Id, empty for the first), "remote" from the server address in Url.
    /// </summary>
    public class Databind
    {
        public string Type { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Parameter values whose business items are sent along with a remote request.
        /// </summary>
        public string UrlContent { get; set; }

        /// <summary>
        /// Business item field the selected value is written to.
        /// </summary>
        public string BindField { get; set; }

        public string DatasourceId { get; set; }

        /// <summary>
        /// Column whose value is the control's value.
        /// </summary>
        public string ValueMember { get; set; }

        public bool MultiSelect { get; set; }

        public DisplayColumn[] DisplayColumns { get; set; }

        public Template[] Templates { get; set; }
    }
}
