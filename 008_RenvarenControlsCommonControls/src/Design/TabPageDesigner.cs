using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Renvaren.Controls.CommonControls.Design {
	/// <summary>
	/// Designer for TabPage.
	/// </summary>
    public class TabPageDesigner : ControlDesigner {
		public TabPageDesigner() : base() {
		}

		// Can TabPage be parented to a specific parent designer?
		public override bool CanBeParentedTo(IDesigner parentDesigner) {
			// A page can only be dropped onto a tab control in the designer, never onto a form or
			// another container.
			return parentDesigner is TabControlDesigner;
		}

		public override void Initialize(IComponent comp) {
			base.Initialize(comp);

			TabPage tabPage = comp as TabPage;
			if (tabPage != null) {
				// The border is removed at design time as soon as the designer is attached.
				tabPage.BorderStyle = BorderStyle.None;
			}
		}

		public override DesignerVerbCollection Verbs {
            // A new empty collection on each call, so a page shows no verbs of its own.
            get { return new DesignerVerbCollection(); }
		}

		// The following are required for backward compatibility because
		// these APIs use to be public methodson Control and thus 
		// lead people to depend on them.
		internal void OnDragDropInternal(DragEventArgs de) {
			OnDragDrop(de);
		}

		internal void OnDragEnterInternal(DragEventArgs de) {
			OnDragEnter(de);
		}

		internal void OnDragLeaveInternal(EventArgs e) {
			OnDragLeave(e);
		}

		internal void OnDragOverInternal(DragEventArgs e) {
			OnDragOver(e);
		}

		internal void OnGiveFeedbackInternal(GiveFeedbackEventArgs e) {
			OnGiveFeedback(e);
		}
	}
}
