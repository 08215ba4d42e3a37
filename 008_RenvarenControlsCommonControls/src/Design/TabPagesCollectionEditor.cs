/*
 * Collection editor for tab pages. Creating, destroying and editing items are left to
 * CollectionEditor unchanged, and the edited control is repainted once the editor returns.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Renvaren.Controls.CommonControls.Design {
    /// <summary>
    /// UITypeEditor for TabPage editing.
    /// </summary>
    internal class TabPagesCollectionEditor : CollectionEditor {
		public TabPagesCollectionEditor(Type type) : base(type) {
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider isp, object value)
		{
            Control c = context.Instance as Control;
            // The editing control is taken from the context before editing and invalidated
            // afterwards, so the changed page set is drawn.
            object result = base.EditValue(context, isp, value);
			if (c != null)
                c.Invalidate();
            return result;
		}

		/// <summary>
		/// Passes straight through to the base class.
		/// </summary>
		protected override object CreateInstance(Type itemType) {
            return base.CreateInstance(itemType);
		}
		/// <summary>
		/// Passes straight through to the base class.
		/// </summary>
		protected override void DestroyInstance(object instance) {
            base.DestroyInstance(instance);
		}
    }
}
