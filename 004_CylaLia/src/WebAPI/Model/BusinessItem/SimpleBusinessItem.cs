using CylaLia.WebAPI.Model.BusinessItem.Base;

namespace CylaLia.WebAPI.Model.BusinessItem
{
    /// <summary>
    /// element biznesowy (plain)
    /// </summary>
    public class SimpleBusinessItem : BusinessItemBase
    {
    }
}
