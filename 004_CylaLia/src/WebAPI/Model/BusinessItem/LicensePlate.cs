using System.Collections.Generic;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    /// <summary>
    /// A storage unit (licence plate) of a business item; it may hold further storage units.
    /// </summary>
    public class LicensePlate
    {
        public LicensePlate()
        {
            Header = new BusinessProperties();
            LicensePlates = new List<LicensePlate>();
        }

        /// <summary>
        /// The unit's values, e.g. SUCode and SUFullyPicked.
        /// </summary>
        public BusinessProperties Header { get; set; }

        /// <summary>
        /// Storage units inside this one.
        /// </summary>
        public List<LicensePlate> LicensePlates { get; set; }

        public object this[string name]
        {
            get { return Header[name]; }
            set { Header[name] = value; }
        }
    }
}
