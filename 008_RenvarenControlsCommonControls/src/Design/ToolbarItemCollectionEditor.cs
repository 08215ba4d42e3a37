/*
 * Collection editor for toolbar items that keeps the counter m_nUnique in step with the number of
 * items. EditValue sets the counter to the current item count plus one before the editor opens,
 * CreateInstance adds one after each new item, and DestroyInstance subtracts one. For example, a
 * toolbar with 3 items starts the counter at 4, and adding one item makes it 5. The control is
 * repainted after editing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Renvaren.Controls.CommonControls.Design {
    /// <summary>
    /// UITypeEditor for ToolbarItem editing.
    /// </summary>
    internal class ToolbarItemCollectionEditor : CollectionEditor {
        private int m_nUnique = 1;
		public ToolbarItemCollectionEditor(Type type) : base(type) {
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider isp, object value)
		{
            Control c = context.Instance as Control;
            if (c != null)
                m_nUnique = ((IList)ReflectionHelper.GetPropertyValue(c, "Items")).Count + 1;
            object result = base.EditValue(context, isp, value);
			if (c != null)
                c.Invalidate();
            return result;
		}

		protected override object CreateInstance(Type itemType) {
            object newItem = base.CreateInstance(itemType);
            // Incremented only after the base class has created the item.
            m_nUnique++;
            return newItem;
		}
		protected override void DestroyInstance(object instance) {
            // Decremented before the base class destroys the instance.
            m_nUnique--;
            base.DestroyInstance(instance);
		}
    }
}
