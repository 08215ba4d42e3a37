/*
 * Declares SubItemDataType with three values: Item, Batches and Serials.
 */
using CylaLia.WebAPI.Model;
using CylaLia.WebAPI.Model.UI;
using CylaLia.WebAPI.Model.Document;
using OpenNETCF.IoC;
using CylaLia.Controls.Api;

namespace CylaLia.Controls.Datasources
{
    public enum SubItemDataType
    {
        Item,
        Batches,
        Serials
    }
    
}
