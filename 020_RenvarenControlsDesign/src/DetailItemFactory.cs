/*
 * Creates a DetailItem-derived instance of the requested type for the property editor, with
 * placeholder label "Label" and stretched horizontal alignment.
 */
using System;
using Microsoft.Windows.Design.PropertyEditing;
using System.Windows;

namespace Renvaren.Controls.Design
{
    class DetailItemFactory : NewItemFactory
    {
        public override object CreateInstance(Type type)
        {
            // The cast throws InvalidCastException unless type is DetailItem or derives from it.
            DetailItem item = (DetailItem)Activator.CreateInstance(type);
            
            item.Label = "Label";
            item.HorizontalAlignment = HorizontalAlignment.Stretch;

            return item;
        }
    }
}
