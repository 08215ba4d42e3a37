/*
 * Declares the three sub item data kinds: item, batches and serials.
 */
namespace CylaLia.Controls.Datasources
{
    public enum SubItemDataType
    {
        Item, Batches, Serials
    }
}
