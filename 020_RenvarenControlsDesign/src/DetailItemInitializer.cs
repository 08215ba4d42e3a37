/*
 * Sets designer defaults on a new detail item model: the placeholder label "Label", and horizontal
 * alignment cleared back to its default.
 */
using System;
using Microsoft.Windows.Design.Model;

namespace Renvaren.Controls.Design
{
    class DetailItemInitializer : DefaultInitializer
    {
        public override void InitializeDefaults(ModelItem modelItem)
        {
            if (modelItem == null)
                throw new ArgumentNullException("modelItem");

            modelItem.Properties["Label"].SetValue("Label");
            modelItem.Properties["HorizontalAlignment"].ClearValue();
        }
    }
}
