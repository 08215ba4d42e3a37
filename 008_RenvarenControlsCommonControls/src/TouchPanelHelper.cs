using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace Renvaren.Controls.CommonControls
{
	internal static class TouchPanelHelper
	{
		[DllImport("coredll.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Unicode)]
		private extern static int GetWindowLongCE(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Unicode)]
		private extern static int GetWindowLongDSK(IntPtr hWnd, int nIndex);
		private const int GWL_STYLE = -16;
		private const int WS_VISIBLE = 0x10000000;

		/// <summary>
		/// Computes the scrollable content size from the children's far edges plus the margin.
		/// Without a true AutoScroll property the content is just the display rectangle.
		/// </summary>
		public static void ComputeContentSize(Control control, Control panel, Rectangle displayRectangle, Size autoScrollMinSize, Size autoScrollMargin, ref Size contentSize, object host)
		{
			System.ComponentModel.PropertyDescriptor pdAutoScroll = System.ComponentModel.TypeDescriptor.GetProperties(control)["AutoScroll"];

			if (pdAutoScroll == null || pdAutoScroll.GetValue(control).Equals(false))
			{
				contentSize = displayRectangle.Size;
				return;
			}

			// Starts from AutoScrollMinSize, so the result is never smaller than it before the
			// margin is added.
			Size cs = autoScrollMinSize;	// first get the minimum area taken from the panel
			foreach (Control childControl in panel.Controls)
			{
				// With a designer host, children that have no designer are skipped and do not
				// widen the content.
				if (host != null && ((IDesignerHost)host).GetDesigner(childControl) == null) continue;				// not all controls have to be visible in design mode
				bool bControlVisible = GetControlVisible(childControl);
				// Outside design mode only children whose window is actually visible count, read
				// from the window style rather than from Visible.
				if((control.Site == null || !control.Site.DesignMode) && !bControlVisible) continue;	// if not design, it has to be visible already

				// A child anchored right or docked anywhere but Left follows the panel width, so
				// measuring its right edge would feed back into the width it depends on.
				bool xAnchored = (childControl.Anchor & AnchorStyles.Right) != AnchorStyles.Right && (childControl.Dock == DockStyle.None || childControl.Dock == DockStyle.Left);	// if anchored to right -> don't change the width
				bool yAnchored = (childControl.Anchor & AnchorStyles.Bottom) != AnchorStyles.Bottom && (childControl.Dock == DockStyle.None || childControl.Dock == DockStyle.Top);	// if anchored to bottom -> don't change the height

				Rectangle cBounds = childControl.Bounds;
				// get these coordinates as extreme
				if (xAnchored && cBounds.Right > cs.Width) cs.Width = cBounds.Right;
				if (yAnchored && cBounds.Bottom > cs.Height) cs.Height = cBounds.Bottom;
			}
			cs = new Size(cs.Width + autoScrollMargin.Width, cs.Height + autoScrollMargin.Height);	// always add the margin

			contentSize = cs;
		}

		/// <summary>
		/// Sizes both scroll bars, the corner filler and the scrolled panel. Returns how far the
		/// content overflows the client area in each direction, which may be negative or zero.
		/// </summary>
		internal static Size LayoutControls(Control control, Size contentSize, HScrollBarProperties hScrollBar, VScrollBarProperties vScrollBar, Control panel, Control dummyPanel)
		{
			if (control == null) return System.Drawing.Size.Empty;


			bool hneeded = false;
			bool vneeded = false;
			Size cs = contentSize;
			Size ccs = control.ClientSize;

			// A disabled bar pins that dimension to the client size, so that direction never
			// scrolls.
			if (!hScrollBar.Enabled) cs.Width = ccs.Width;	// no horizontal scrolling -> content width = control width
			if (!vScrollBar.Enabled) cs.Height = ccs.Height;	// no vertical scrolling -> content height = control height

			// desktop version has interesting behavior - when getting the vertical needed arrow first, client width decreases and one need horizontal arrow to be present and everything is messed up (dammit)
			// do not change ccs in the desktop version - otherwise it will not work, because some behind-the-curtains changes in the size of the client area take place, even without changing the value in the property grid
			if (cs.Width > ccs.Width) hneeded = hScrollBar.Enabled;	// if width overdraws, turn the horizontal ruller on
			// The height test subtracts the horizontal bar only when it is shown, because a hidden
			// bar takes no room.
			if (cs.Height <= ccs.Height - (hneeded && hScrollBar.Show ? hScrollBar.Height : 0)) cs.Height = ccs.Height - (hneeded && hScrollBar.Show ? hScrollBar.Height : 0);	// if height not overdraw (even with hscroll present), do not allow less than client height
			else vneeded = vScrollBar.Enabled;	// if height overdraws, turn the vertical ruller on
			// A shown vertical bar narrows the usable width, so the horizontal need is checked
			// again. Example: client 200 wide, content 190, bar 16 means 190 > 184, so horizontal
			// is needed too.
			if (vneeded && vScrollBar.Show && !hneeded && cs.Width > ccs.Width - vScrollBar.Width) hneeded = hScrollBar.Enabled;	// new width and there is vertical ruller -> if too wide, another check on horizontal needed
			// Content narrower than the available width is stretched to it, so the panel always
			// fills the area beside the vertical bar.
			if (cs.Width <= ccs.Width - (vneeded && vScrollBar.Show ? vScrollBar.Width : 0)) cs.Width = ccs.Width - (vneeded && vScrollBar.Show ? vScrollBar.Width : 0);   // no width overdraw, do not allow less than clientwith, even with vscroll turned off

			// A bar can be needed yet hidden by Show=false. It then still scrolls, but it takes no
			// space and draws no corner.
			bool dh = hneeded && hScrollBar.Show;
			bool dv = vneeded && vScrollBar.Show;
			
			vScrollBar.AllowScroll = vneeded;
			
			// set ScrollBar properties
			if (vneeded)
			{
				vScrollBar.SuspendLayout();	// without this, ScrollBars may behave strangely
				vScrollBar.Bounds = new Rectangle(ccs.Width - vScrollBar.Width, 0, vScrollBar.Width, control.ClientSize.Height - (dh ? hScrollBar.Height : 0));

				vScrollBar.Minimum = 0;
				// Maximum is inclusive, hence the -1. With LargeChange equal to the client height
				// the thumb spans one page.
				vScrollBar.Maximum = cs.Height - 1 + (dh ? hScrollBar.Height : 0);
				vScrollBar.LargeChange = ccs.Height;
				// Assigned to itself, keeping the existing step after the range changes.
				vScrollBar.SmallChange = vScrollBar.SmallChange;
				
				// The largest reachable Value is Maximum-LargeChange+1. Example: Maximum 499,
				// LargeChange 200 gives 300, and Value is clamped down to it after shrinking.
				int max = vScrollBar.Maximum-vScrollBar.LargeChange + 1;
				if(max < 0) max = 0;
				if(vScrollBar.Value > max) vScrollBar.Value = max;
				
				vScrollBar.Visible = dv;
				vScrollBar.ResumeLayout();
			}
			else
			{
				vScrollBar.Visible = false;
				// Value is reset before Maximum, so that Value is never left above the new Maximum
				// of 0.
				vScrollBar.Value = 0;
				vScrollBar.Maximum = 0;
			}
			
			hScrollBar.AllowScroll = hneeded;
			if (hneeded)
			{
				hScrollBar.SuspendLayout();	// without this, ScrollBars may behave strangely
				hScrollBar.Bounds = new Rectangle(0, ccs.Height - hScrollBar.Height, ccs.Width - (dv ? vScrollBar.Width : 0), hScrollBar.Height);

				hScrollBar.Minimum = 0;
				hScrollBar.Maximum = cs.Width - 1 + (dv ? vScrollBar.Width : 0);
				hScrollBar.LargeChange = ccs.Width;
				hScrollBar.SmallChange = hScrollBar.SmallChange;

				int max = hScrollBar.Maximum-hScrollBar.LargeChange + 1;
				if(max < 0) max = 0;
				if(hScrollBar.Value > max) hScrollBar.Value = max;
				
				hScrollBar.Visible = dh;
				hScrollBar.ResumeLayout();
			}
			else
			{
				hScrollBar.Visible = false;
				hScrollBar.Value = 0;
				hScrollBar.Maximum = 0;
			}

			// show where the scrollbars meet
			if (dh & dv)
			{
				// Fills the square where both visible bars meet, so that content does not show
				// through there.
				dummyPanel.Bounds = new Rectangle(control.ClientSize.Width - vScrollBar.Width, control.ClientSize.Height - hScrollBar.Height, vScrollBar.Width, hScrollBar.Height);
				dummyPanel.Visible = true;
			}
			else dummyPanel.Visible = false;

			// if any scroll ruller present, panel will be moved from top left to produce scrolling
			panel.Bounds = new Rectangle(-hScrollBar.Value, -vScrollBar.Value, cs.Width, cs.Height);
			// we need to refresh the site, since scrollbar effect on background will change
			System.Reflection.MethodInfo mi = panel.GetType().GetMethod("InvalidateBackground");
			if(mi != null)
				mi.Invoke(panel, new object[]{true});
			else
			panel.Invalidate();

			// calculate content difference - in either measure we could scroll vertically or horizontally
			return new Size(cs.Width + (dv ? vScrollBar.Width : 0)-ccs.Width, cs.Height + (dh ? hScrollBar.Height : 0)-ccs.Height);
		}

		/// <summary>
		/// Reads WS_VISIBLE straight from the window style. This reflects the real window state
		/// even when the parent is hidden. On any failure, such as a missing native library, it
		/// falls back to Visible.
		/// </summary>
		internal static bool GetControlVisible(Control c)
		{
			if (c == null) return false;
			bool visible = false;

			try
			{
				int style = 0;
				// On Windows CE the function lives in coredll.dll. Elsewhere it comes from
				// user32.dll.
				if (Environment.OSVersion.Platform == PlatformID.WinCE)
				{
					// Reading Handle creates the window if it does not exist yet.
					style = GetWindowLongCE(c.Handle, GWL_STYLE);
				}
				else
				{
					style = GetWindowLongDSK(c.Handle, GWL_STYLE);
				}
				visible = ((style & WS_VISIBLE) == WS_VISIBLE);
			}
			catch
			{
				// Backup
				visible = c.Visible;
			}

			return visible;
		}
	}


	// RadioButton
	#region Summary
	///<summary>
	/// Provides an implementation of a Mobile RadioButton Control.
	///</summary>
	#endregion
	public class TouchRadioButton : TouchCheckBox
	{
		#region class data
		private Rectangle m_Circle;
		#endregion

		#region constructors
		#region Summary
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.Controls.CommonControls.TouchRadioButton"></see> class.
		/// </summary>
		#endregion
		public TouchRadioButton()
		{
			// Default circle bounds. RefreshVariables replaces them before every paint.
			m_Circle = new Rectangle(2, 2, 14, 14);
		}
		#endregion

		#region external properties
		#region Summary
		/// <summary>
		/// Gets or sets the name of the Group.
		/// </summary>
		#endregion
		[Category("Appearance")]
		[Description("Gets or sets the name of the Group.")]
		[DefaultValue("")]
		public string Group
		{
			get { return m_Group; }
			set
			{
				m_Group = value;
				this.Invalidate();
			}
		}
		private string m_Group = "";

		#region Summary
		/// <summary>
		/// Gets or sets the state of the control; specifies whether the control is in the checked or pressed state.
		/// </summary>
		#endregion
		public override bool Checked
		{
			get { return base.Checked; }
			set
			{
				// Checking a button clears the others first, but only when the group name is
				// non-empty. Unchecking never touches the others.
				if (!m_Group.Equals("") & value) this.GroupCheck();
				if (base.Checked != value)
				{
					base.Checked = value;
				}
				Invalidate();
			}
		}

		private System.Drawing.Color m_IndeterminateColor = System.Drawing.Color.Gray;
		#endregion

		#region class methods
		/// <summary>
		/// Unchecks siblings of the same group under the same parent. Only this instance is
		/// skipped, whatever the siblings' Name. Parent must not be null.
		/// </summary>
		private void GroupCheck()
		{
			foreach (Control c in Parent.Controls)
			{
				// Each sibling's setter runs again with false, so it does not recurse back into
				// GroupCheck.
				if (c is TouchRadioButton && c != this && m_Group == ((TouchRadioButton)c).Group) ((TouchRadioButton)c).Checked = false;
			}
		}
		#endregion
		#region overrides
		protected override void OnPaintBox(PaintEventArgs e)
		{
			this.RefreshVariables();

			// The insets scale with DPI. Example: at 144 DPI the ratio is 1.5, giving offsets 4
			// and 9.
			float ratio = e.Graphics.DpiX / 96f;

			// The fill is inset by offset on each side and shrunk by offset2, which is twice the
			// offset, so it stays centred inside the border.
			Int32 offset = (Int32)(3 * ratio);
			Int32 offset2 = (Int32)(6 * ratio);

			if (this.CheckBoxBorder)// border:
			{
				using (Pen pen = new Pen(this.BoxColor, ratio))
				{
					e.Graphics.DrawEllipse(
						pen,
						 m_Circle.X,
						Height / 2 - m_Circle.Height / 2,
						 m_Circle.Width,
						 m_Circle.Height
					);
				}
			}
			if (this.Checked)// check state:
			{
				if (this.CheckedImage == null)
				{
					using (SolidBrush sb = new SolidBrush(this.BoxColor))
					{
						e.Graphics.FillEllipse(
							sb,
 							m_Circle.X + offset,
							Height / 2 - m_Circle.Height / 2 + offset,
 							m_Circle.Width - offset2,
 							m_Circle.Height - offset2
						);
					}

				}
			}
			// check state:
			if (this.CheckState == CheckState.Indeterminate)
			{
				if (this.IndeterminateImage == null)
				{
					using (SolidBrush sb = new SolidBrush(m_IndeterminateColor))
					{
						e.Graphics.FillEllipse(
							sb,
 							m_Circle.X + offset,
							Height / 2 - m_Circle.Height / 2 + offset,
 							m_Circle.Width - offset2,
 							m_Circle.Height - offset2);
					}
				}
			}
		}

		private void RefreshVariables()
		{
			if (this.CheckBoxLocation == RenvarenCheckBoxLocation.Left)
			{
				m_Circle.Size = this.CheckBoxSize;
				m_Circle.X = this.CheckBoxPadding + 2;
				m_Circle.Y = Height / 2 - this.CheckBoxSize.Height / 2;
			}
			else
			{
				m_Circle.Size = this.CheckBoxSize;
				m_Circle.X = Width - this.CheckBoxSize.Width - 2 - this.CheckBoxPadding;
				m_Circle.Y = Height / 2 - this.CheckBoxSize.Height / 2;
			}
		}
		protected override void OnPaintCheckedArrow(PaintEventArgs e)
		{
			return;// we dont want this behavior:
		}
		protected override void OnPaintIndeterminate(PaintEventArgs e)
		{
			return;// we dont want this behavior:
		}
		/// <summary>
		/// A radio button only goes from unchecked to checked by click. Clicking a checked one does
		/// nothing and returns false.
		/// </summary>
		public override bool PerformClick()
		{
			if (!Checked)
			{
				Checked = !Checked;
				return true;
			}
			return false;
		}
		#endregion
	}

	///<summary>
	/// Defines the event data for TouchScroll events.
	///</summary>
	public class TouchScrollEventArgs : EventArgs
	{
		#region local data
		TouchScrollType m_type;
		int m_x;
		int m_y;
		#endregion
		#region constructor
		///<summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.Controls.CommonControls.TouchScrollEventArgs"/> class.
		///</summary>
		///<param name="type"><see cref="P:Renvaren.Controls.CommonControls.TouchScrollEventArgs.Type"/> property value. Specifies which type of scroll event occurs.</param>
		///<param name="x">Horizontal scroll value.</param>
		///<param name="y">Vertical scroll value.</param>
		public TouchScrollEventArgs(TouchScrollType type, int x, int y)
		{
			m_type = type;
			m_x = x;
			m_y = y;
		}
		#endregion
		#region public properties
		///<summary>
		/// Gets which type of scroll event occurs.
		///</summary>
		public TouchScrollType Type
		{
			get { return m_type; }
		}

		///<summary>
		/// Gets the horizontal scroll value.
		///</summary>
		public int X
		{
			get { return m_x; }
		}

		///<summary>
		/// Gets the vertical scroll value.
		///</summary>
		public int Y
		{
			get { return m_y; }
		}
		#endregion
	}
}
