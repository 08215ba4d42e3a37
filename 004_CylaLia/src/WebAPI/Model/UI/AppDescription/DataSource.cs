/*
 * Describes the columns of a data source. XML serialization writes them as a Columns element with
 * one Column element per entry.
 */
using System.Xml.Serialization;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    public class DataSource
    {
        private DatasourceColumn[] _columns;
        [XmlArrayItem("Column"),XmlArray("Columns")]
        public DatasourceColumn[] Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
  
    }
    
}
