using System;
using System.Linq;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// klasa opisuj¹ca element const menu
    /// </summary>
    [System.Xml.Serialization.XmlRoot("item")]
    public class ContextMenuItem : ICloneable
    {
        /// <summary>
        /// tytu³ elementu/ wygoda
        /// </summary>
        private string _title;
        /// <summary>
        /// lista akcji w elemencie
        /// </summary>
        private ActionDescription[] _actions;
        /// <summary>
        /// konstruktor
        /// </summary>
        public ContextMenuItem()
        {
            // Title starts as an empty string rather than null, so a new item always has a title
            // value to write to the "title" attribute.
            Title = "";
        }

        /// <summary>
        /// tytu³ elementu
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("title")]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// lista akcji w elemencie
        /// </summary>
        [System.Xml.Serialization.XmlArray("itemActions")]
        [System.Xml.Serialization.XmlArrayItem("action")]
        public ActionDescription[] Actions
        {
            get
            {
                return _actions;
            }
            set
            {
                _actions = value;
            }
        }

        /// <summary>
        /// metoda klonuj¹ca obiekt
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies Title and the Actions reference, so Actions must be replaced
            // to keep the clone independent of the source.
            var res = this.MemberwiseClone() as ContextMenuItem;
            // A null Actions array stays null in the clone instead of becoming an empty array;
            // each entry must not be null, or p.Clone() throws.
            if (Actions != null)
                res.Actions = Actions.Select(p => (p.Clone() as ActionDescription)).ToArray();
            return res;
        }
    }
}
