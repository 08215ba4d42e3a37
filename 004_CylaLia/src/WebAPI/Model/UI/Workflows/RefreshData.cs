using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.WebAPI.Model.UI.Workflows
{
    /// <summary>
    /// Dane z formularza
    /// </summary>
    public class RefreshData
    {
        /// <summary>
        /// akcji kontekstowe
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("action")]
        [System.Xml.Serialization.XmlArray("itemActions")]
        public ActionDescription[] Actions { get; set; }
    }
}
