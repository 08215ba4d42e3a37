/*
 * Forwards left-button mouse activity on the designer's adorner layer to the real control as Win32
 * mouse messages, so a scroll bar can be dragged and clicked in design view. Each handler turns
 * the adorner-window point into control client coordinates by subtracting the control's
 * adorner-window origin, packs it into LParam, and delivers the message to the window target that
 * WindowTarget digs out of the designer by reflection. Mouse-down also makes the control the
 * primary selection. Returning true marks the event handled, and any other button goes to the base
 * behavior.
 */
using System;
using System.Windows.Forms.Design.Behavior;

using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;


namespace Renvaren.Controls.CommonControls.Design
{
	public class ScrollBarBehavior : Behavior
	{
		/// <summary>
		/// Win32 message values; MK_LBUTTON in WParam tells the control that the left button is
		/// down during the message.
		/// </summary>
		public const int MK_LBUTTON = 0x1;
		public const int WM_MOUSEMOVE = 0x0200;
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_LBUTTONUP = 0x0202;

		private System.Windows.Forms.Design.Behavior.BehaviorService m_behaviorService;
		private ISelectionService m_selectionService;
		private System.Windows.Forms.Control m_control;
		private System.Drawing.Point m_lastMouseLoc;
		private System.Windows.Forms.Design.ControlDesigner m_designer;

		/// <summary>
		/// Passing true to the base lets calls this behavior does not handle go on to the parent
		/// behavior on the stack.
		/// </summary>
		public ScrollBarBehavior(System.Windows.Forms.Design.Behavior.BehaviorService behaviorService, ISelectionService selectionService, Control control, ControlDesigner designer) : base(true, behaviorService)
		{
			m_behaviorService = behaviorService;
			m_selectionService = selectionService;
			m_control = control;
			m_designer = designer;
		}

		/// <summary>
		/// Reads ControlDesigner's non-public DesignerTarget property, then the private oldTarget
		/// field of the object it returns, and yields null when either member cannot be found.
		/// </summary>
		private IWindowTarget WindowTarget
		{
			get
			{
				IWindowTarget retVal = null;
				System.Reflection.PropertyInfo pi = typeof(ControlDesigner).GetProperty("DesignerTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (pi != null)
				{
					object o = pi.GetValue(m_designer, null);
					System.Reflection.FieldInfo fi = o.GetType().GetField("oldTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					if (fi != null)
					{
						o = fi.GetValue(o);
						retVal = o as IWindowTarget;
					}
				}
				return retVal;
			}
		}

		public override bool OnMouseDown(System.Windows.Forms.Design.Behavior.Glyph g, MouseButtons button, System.Drawing.Point mouseLoc)
		{
			// Recorded before the button check because OnMouseUp receives no point and reuses the
			// last one seen here or in OnMouseMove.
			m_lastMouseLoc = mouseLoc;
			if (button == MouseButtons.Left)
			{
				if (m_selectionService != null)
				{
					// Reselects only when the control is not already primary, so repeated clicks
					// cause no extra selection change.
					if (!m_control.Equals(m_selectionService.PrimarySelection as Control))
					{
						m_selectionService.SetSelectedComponents(new object[]{m_control}, SelectionTypes.Click);
					}
				}

				// Control origin in adorner-window coordinates; subtracting it gives client
				// coordinates.
				System.Drawing.Point point = m_behaviorService.ControlToAdornerWindow(m_control);
				Message message = new Message();

				message.HWnd = m_control.Handle;
				message.Msg = ScrollBarBehavior.WM_LBUTTONDOWN;
				message.WParam = (IntPtr)ScrollBarBehavior.MK_LBUTTON;
				// X goes in the low 16 bits and Y in the high bits, e.g. mouse (130,75) with
				// origin (100,50) gives 30 | 25<<16 = 1638430.
				message.LParam = (IntPtr)((mouseLoc.X - point.X) & 0xFFFF | (mouseLoc.Y - point.Y) << 16);

				WindowTarget.OnMessage(ref message);

				return true;
			}
			return base.OnMouseDown(g, button, mouseLoc);
		}

		public override bool OnMouseUp(System.Windows.Forms.Design.Behavior.Glyph g, MouseButtons button)
		{
			if (button == MouseButtons.Left)
			{
				System.Drawing.Point point = m_behaviorService.ControlToAdornerWindow(m_control);
				Message message = new Message();

				message.HWnd = m_control.Handle;
				message.Msg = ScrollBarBehavior.WM_LBUTTONUP;
				message.WParam = (IntPtr)ScrollBarBehavior.MK_LBUTTON;
				// Uses the position from the last down or move event.
				message.LParam = (IntPtr)((m_lastMouseLoc.X - point.X) & 0xFFFF | (m_lastMouseLoc.Y - point.Y) << 16);

				WindowTarget.OnMessage(ref message);

				return true;
			}
			return base.OnMouseUp(g, button);
		}

		public override bool OnMouseMove(System.Windows.Forms.Design.Behavior.Glyph g, MouseButtons button, System.Drawing.Point mouseLoc)
		{
			m_lastMouseLoc = mouseLoc;
			if (button == MouseButtons.Left)
			{
				System.Drawing.Point point = m_behaviorService.ControlToAdornerWindow(m_control);
				Message message = new Message();

				message.HWnd = m_control.Handle;
				message.Msg = ScrollBarBehavior.WM_MOUSEMOVE;
				message.WParam = (IntPtr)ScrollBarBehavior.MK_LBUTTON;
				message.LParam = (IntPtr)((mouseLoc.X - point.X) & 0xFFFF | (mouseLoc.Y - point.Y) << 16);

				WindowTarget.OnMessage(ref message);

				return true;
			}
			return base.OnMouseMove(g, button, mouseLoc);
		}

	}
}
