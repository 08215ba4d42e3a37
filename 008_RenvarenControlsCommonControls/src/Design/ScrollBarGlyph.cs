/*
 * Lays an invisible hit region over the whole control on the adorner layer, so that mouse events
 * over it reach a ScrollBarBehavior built from the same services and designer. Bounds is
 * recomputed on every call from the control's current adorner-window position and size. GetHitTest
 * returns a cursor to claim points inside that rectangle, and null to let other glyphs handle
 * points outside it. Paint draws nothing.
 */
using System;
using System.Windows.Forms.Design.Behavior;
using System.Drawing;

using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;


namespace Renvaren.Controls.CommonControls.Design
{
	public class ScrollBarGlyph : Glyph
	{
		private System.Windows.Forms.Design.Behavior.BehaviorService m_behaviorService;
		private ISelectionService m_selectionService;
		private Control m_control;
 
		public ScrollBarGlyph(System.Windows.Forms.Design.Behavior.BehaviorService behaviorService, ISelectionService selectionService, Control control, ControlDesigner designer) : base(new ScrollBarBehavior(behaviorService, selectionService, control, designer))
		{

			m_behaviorService = behaviorService;
			m_selectionService = selectionService;
			m_control = control;
		}

		#region Overriden Methods

		public override Rectangle Bounds
		{
			get
			{
				System.Drawing.Point point = m_behaviorService.ControlToAdornerWindow(m_control);
				System.Drawing.Size size = m_control.Size;
				return new Rectangle(point, size);
			}
		}


		public override Cursor GetHitTest(System.Drawing.Point p) 
		{
			if (Bounds.Contains(p))
			{
				return Cursors.Default;
			}
			return null;
		}


		public override void Paint(PaintEventArgs pe) 
		{
		}

		#endregion Overriden Methods


	}
}
