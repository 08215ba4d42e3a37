/*
 * Adds an "Add Item" dropdown to the designer context menu of the primary selection, with one
 * entry per detail item type. Each entry stores its index into DetailItemTypes. When an entry is
 * clicked, the handler creates that type as a model item with defaults, sets its label, and
 * appends it to the selection's Children collection in one editing scope.
 */
using System;
using System.Windows;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;

namespace Renvaren.Controls.Design
{
   internal class FeedbackMenuAction : MenuAction
   {
      private int _value;
      public FeedbackMenuAction(string displayName, int value)
         : base(displayName)
      {
         this._value = value;
      }

      public int Value
      {
         get { return _value; }
      }
   }

   internal class DetailViewMenu : PrimarySelectionContextMenuProvider
   {
      /// <summary>
      /// The array order sets the menu order, and each menu action keeps its position here as its
      /// Value.
      /// </summary>
      public static Type[] DetailItemTypes = {
                typeof(DetailItem),
                typeof(DetailItemTextBox),
                typeof(DetailItemNumeric),
                typeof(DetailItemComboBox),
                typeof(DetailItemDateTime),
                typeof(DetailItemCheckBox),
                typeof(DetailItemLink) 
      };

      private MenuGroup m_menu;

      public DetailViewMenu()
      {
         m_menu = new MenuGroup("AddDetailItem", "Add Item");
         m_menu.HasDropDown = true;

         for (int i = 0; i < DetailItemTypes.Length; i++)
         {
            FeedbackMenuAction action = new FeedbackMenuAction(DetailItemTypes[i].Name, i);
            m_menu.Items.Add(action);
            action.Execute += new System.EventHandler<MenuActionEventArgs>(FeedbackSetValueMenuAction_Execute);
         }

         this.Items.Add(m_menu);
      }

      private void FeedbackSetValueMenuAction_Execute(object sender, MenuActionEventArgs e)
      {
         FeedbackMenuAction action = sender as FeedbackMenuAction;
         if (action != null)
         {
            try
            {
               ModelItem detailView = e.Selection.PrimarySelection;
               
               // Value is the index captured when the menu was built; for example, the entry made
               // at i = 2 creates a DetailItemNumeric.
               Type type = DetailItemTypes[action.Value];
               ModelItem detailItem = ModelFactory.CreateItem(
                   e.Context, type, CreateOptions.InitializeDefaults);

               detailItem.Properties["Label"].SetValue("Label");
               detailItem.Properties["HorizontalAlignment"].ClearValue();
               
               // The add is one undoable change; if the scope is disposed without Complete, the
               // edit is reverted.
               using (ModelEditingScope change = detailView.BeginEdit("AddDetailItem"))
               {
                  detailView.Properties["Children"].Collection.Add(detailItem);
                  change.Complete();
               }
            }
            catch
            {
            }
         }
      }
   }
}
