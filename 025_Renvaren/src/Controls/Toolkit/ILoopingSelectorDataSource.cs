using System;
using Renvaren.Controls;
using System.Windows.Controls;

namespace Renvaren.Controls.Toolkit
{
    /// <summary>
    /// Represents a data source for picker style that allows user to pick an item from a collection.
    /// </summary>
    public interface ILoopingSelectorDataSource
    {
        /// <summary>
        /// Returns next item for a given relative item if any; or null, otherwise.
        /// </summary>
        /// <param name="relativeTo">The given item.</param>
        /// <returns>Next item.</returns>
        object GetNext(object relativeTo);

        /// <summary>
        /// Returns previous item for a given relative item if any; or null, otherwise.
        /// </summary>
        /// <param name="relativeTo">The given item.</param>
        /// <returns>Previous item.</returns>
        object GetPrevious(object relativeTo);

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        object SelectedItem { get; set; }

        /// <summary>
        /// Occurs when SelectedItem is set manually or from the UI.
        /// </summary>
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
