using System.Collections.Generic;

namespace CylaLia.WebAPI.Model.Placeholders
{
    /// <summary>
    /// Several business items sent as one request body.
    /// </summary>
    public class BusinessItemPlaceholder
    {
        public BusinessItemPlaceholder()
        {
            BusinessItems = new List<BusinessItem.BusinessItem>();
        }

        public List<BusinessItem.BusinessItem> BusinessItems { get; set; }
    }
}
