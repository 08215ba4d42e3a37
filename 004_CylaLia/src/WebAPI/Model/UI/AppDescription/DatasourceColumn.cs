using System;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// Klasa opisuj¹ca definicjê kolumny
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Column")]
    public class DatasourceColumn
    {
        /// <summary>
        /// nazwa kolumny
        /// </summary>
        private string _name;

        /// <summary>
        /// Alias kolumny móg³ (aktualnie) nie dzia³aæ
        /// </summary>
        private string _alias;

        /// <summary>
        /// TYP kolumny...
        /// </summary>
        private int _type;
        /// <summary>
        /// konsturkotr
        /// </summary>
        public DatasourceColumn()
        {
            // Name and Alias start empty rather than null, so a new column always has values for
            // the "name" and "alias" attributes.
            Name = "";
            Alias = "";
        }

        /// <summary>
        /// nazwa kolumny
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Alias kolumny mog³ (aktualnie) nie dzia³aæ
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("alias")]
        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                _alias = value;
            }
        }

        /// <summary>
        /// TYP kolumny...
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("type")]
        public int Type
        {
            // Type is a plain int with no range check here; an unset column keeps the default 0.
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
    }
}
