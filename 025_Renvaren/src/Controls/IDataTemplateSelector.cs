using System.Windows;

namespace Renvaren.Controls
{
    /// <summary>
    /// Allows to apply different templates based on content properties of items.
    /// </summary>
    public interface IDataTemplateSelector
    {
        /// <summary>
        /// Allows object to provide a DataTemplate to show the given item.
        /// </summary>
        /// <param name="item">item object for which the actual template is to be selected</param>
        /// <param name="container">current instance of the element whose DataContext equals the item parameter</param>
        /// <param name="forSelectedState">true for the selected item; false, otherwise.</param>
        /// <returns>The template to use to show the item.</returns>
        DataTemplate SelectTemplate(object item, DependencyObject container, bool forSelectedState);
    }
}
