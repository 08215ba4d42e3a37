using System.Collections.Generic;using System.Linq;using System.Text;namespace CylaLia.WebAPI.Client.Datasources
{
    /// <summary>
    /// Value for rememample for step data binding
    /// </summary>
    public enum SubItemDataType
    {
        /// <summary>
        /// Item data type
        /// </summary>
        Item,
        /// <summary>
        /// Batches data type
        /// </summary>
        Batches,
        /// <summary>
        /// Serials data type
        /// </summary>
        Serials
    }
}
