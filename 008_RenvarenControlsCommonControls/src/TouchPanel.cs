#region Imports

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Renvaren.Controls.CommonControls.Design;
using Renvaren.Drawing;

#endregion Imports

namespace Renvaren.Controls.CommonControls
{
	#region TouchPanel

	/// <summary>
	/// TouchPanel control.
	/// </summary>
	[Docking(DockingBehavior.Ask)]
	[DefaultEvent("GotFocus")]
	[DefaultProperty("BackColor")]
	[Designer(typeof(TouchPanelDesigner), typeof(IDesigner))]
	public class TouchPanel : Control
	{
		#region Fields

		private bool m_autoScroll = true;
		private VScrollBarProperties m_vScrollBar;
		private HScrollBarProperties m_hScrollBar;
		private Size m_autoScrollMargin = Size.Empty;
		private Size m_autoScrollMinSize = Size.Empty;
		private TouchContainer m_panel = new TouchContainer();
		private Control.ControlCollection m_controls;
		private Control m_dummyPanel = new Control();
		private Size m_contentSize = Size.Empty;
		private int m_suspendLayout;
		private bool m_refreshLayout;
		private SizeF m_scaleFactor = new SizeF(1f, 1f);
		private bool m_suspendScrollBars = false;
		private Control m_focusedPanel;
		private Control m_focusedControl;

		#endregion Fields

		#region Constructor/Destructor

		/// <summary>
		/// Initializes static instance of <see cref="TouchPanel"/> class.
		/// </summary>
		static TouchPanel()
		{
		}

		/// <summary>
		/// Initializes new instance of <see cref="TouchPanel"/> class.
		/// </summary>
		public TouchPanel()
		{
			// The base collection is kept because Controls is hidden to return the inner panel's
			// children; scroll bars and internal panels must be added to this control itself.
			m_controls = base.Controls;
			base.SuspendLayout();

			BackColor = SystemColors.Window;
			TabStop = true;
			
			m_vScrollBar = new VScrollBarProperties(m_controls);
			m_vScrollBar.Visible = false;
			m_vScrollBar.ValueChanged += ScrollBarValueChanged;
			m_vScrollBar.Changed += ScrollBarChanged;
			m_hScrollBar = new HScrollBarProperties(m_controls);
			m_hScrollBar.Visible = false;
			m_hScrollBar.ValueChanged += ScrollBarValueChanged;
			m_hScrollBar.Changed += ScrollBarChanged;

			m_dummyPanel.BackColor = SystemColors.Window;
			m_dummyPanel.Visible = false;
			m_dummyPanel.TabStop = false;
			// The dummy panel is added before the inner panel. It is hidden, takes the window
			// colour and is passed to the layout helper together with the scroll bars.
			m_controls.Add(m_dummyPanel);

			m_panel.BackColor = SystemColors.Window;
			m_panel.Visible = true;
			m_panel.TabStop = true;
			// The panel's children are scaled explicitly through PerformAutoScale, not by the
			// container.
			m_panel.EnableScaleChildren = false;
			m_panel.ControlAdded += PanelControlAdded;
			m_panel.ControlRemoved += PanelControlRemoved;
			m_panel.TouchScroll += PanelTouchScroll;
			m_panel.GotFocus += PanelGotFocus;
			m_panel.Click += PanelClick;
			m_panel.DoubleClick += PanelDoubleClick;
			m_panel.MouseDown += PanelMouseDown;
			m_panel.MouseMove += PanelMouseMove;
			m_panel.MouseUp += PanelMouseUp;
			m_panel.Paint += PanelPaint;
			m_controls.Add(m_panel);

			base.ResumeLayout();
		}

		#endregion Constructor/Destructor

		#region Overriden methods

		/// <summary>
		/// Called when <see cref="Control.Visible"/> property changed.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnVisibleChanged(EventArgs e)
		{
			UpdateLayout();
			base.OnVisibleChanged(e);
		}

		#endregion Overriden methods

		#region Overriden code

		private void DisposeControls(bool disposing)
		{
			#region Controls

			if (disposing)
			{
				if (m_panel != null)
				{
					m_panel.ControlAdded -= PanelControlAdded;
					m_panel.ControlRemoved -= PanelControlRemoved;
					m_panel.TouchScroll -= PanelTouchScroll;
					m_panel.GotFocus -= PanelGotFocus;
					m_panel.Click -= PanelClick;
					m_panel.DoubleClick -= PanelDoubleClick;
					m_panel.MouseDown -= PanelMouseDown;
					m_panel.MouseMove -= PanelMouseMove;
					m_panel.MouseUp -= PanelMouseUp;
					m_panel.Paint -= PanelPaint;
					m_panel.Dispose();
				}

				if (m_dummyPanel != null)
				{
					m_dummyPanel.Dispose();
				}

				if (m_hScrollBar != null)
				{
					m_hScrollBar.ValueChanged -= ScrollBarValueChanged;
					m_hScrollBar.Changed -= ScrollBarChanged;
					m_hScrollBar.Dispose();
				}

				if (m_vScrollBar != null)
				{
					m_vScrollBar.ValueChanged -= ScrollBarValueChanged;
					m_vScrollBar.Changed -= ScrollBarChanged;
					m_vScrollBar.Dispose();
				}
			}

			#endregion Controls

			// References are cleared even when disposing is false, so later calls to the
			// properties fall back to their empty defaults.
			m_panel = null;
			m_dummyPanel = null;
			m_hScrollBar = null;
			m_vScrollBar = null;
			m_controls = null;

			m_focusedControl = null;
			m_focusedPanel = null;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="Control"/> and its child controls and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			DisposeControls(disposing);
			m_vScrollBar = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets a value indicating whether the control resizes its child controls when its size changes.
		/// </summary>
		protected override bool ScaleChildren
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Scales a control's location, size, padding and margin.
		/// </summary>
		/// <param name="factor">The factor by which the control is scaled.</param>
		public void Scale(SizeF factor)
		{
			float x = factor.Width;
			float y = factor.Height;
			// Unlike ScaleControl, this scales by the full factor on both axes every time and does
			// not record it in m_scaleFactor. Truncation to int drops fractions, so a width of 15
			// scaled by 1.5 gives 22.
			m_autoScrollMargin = new Size((int)(AutoScrollMargin.Width * x), (int)(AutoScrollMargin.Height * y));
			m_autoScrollMinSize = new Size((int)(AutoScrollMinSize.Width * x), (int)(AutoScrollMinSize.Height * y));
			if (m_hScrollBar != null)
			{
				m_hScrollBar.Scale(factor);
			}
			if (m_vScrollBar != null)
			{
				m_vScrollBar.Scale(factor);
			}
			if (m_panel != null)
			{
				m_panel.Scale(factor);
			}
			base.ScaleControl(factor, BoundsSpecified.All);
		}

		/// <summary>
		/// This member overrides <see cref="Control.ScaleControl"/>.
		/// </summary>
		/// <param name="factor">The factor by which the height and width of the control will be scaled.</param>
		/// <param name="specified">A <see cref="BoundsSpecified"/> value that specifies the bounds of the control to use when defining its scale.</param>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			float x = 1f, y = 1f;
			// Only an axis whose factor differs from the last one applied is rescaled; the other
			// axis uses 1, so that repeated calls with the same factor do not compound the margin
			// and minimum size. For example, a margin of 10 with factor 1.5 gives 15 once, not 22
			// on a second call.
			if ((specified & BoundsSpecified.Width) == BoundsSpecified.Width && m_scaleFactor.Width != factor.Width)
			{
				x = factor.Width;
				m_scaleFactor.Width = x;
			}
			if ((specified & BoundsSpecified.Height) == BoundsSpecified.Height && m_scaleFactor.Height != factor.Height)
			{
				y = factor.Height;
				m_scaleFactor.Height = y;
			}
			m_autoScrollMargin = new Size((int)(AutoScrollMargin.Width * x), (int)(AutoScrollMargin.Height * y));
			m_autoScrollMinSize = new Size((int)(AutoScrollMinSize.Width * x), (int)(AutoScrollMinSize.Height * y));
			SizeF newFactor = new SizeF(x, y);
			if (m_hScrollBar != null)
			{
				m_hScrollBar.Scale(newFactor);
			}
			if (m_vScrollBar != null)
			{
				m_vScrollBar.Scale(newFactor);
			}
			if (m_panel != null)
			{
				// The inner panel is scaled here with the child layout suspended, because
				// ScaleChildren returns false and the base class therefore does not scale it.
				PerformAutoScale(m_panel, factor);
			}
			base.ScaleControl(factor, specified);
		}

		/// <summary>
		/// Performs autoscaling of specified control.
		/// </summary>
		/// <param name="control">Control to perform autoscale on.</param>
		/// <param name="factor">The factor by which the control will be scaled.</param>
		private void PerformAutoScale(Control control, SizeF factor)
		{
			bool suspended = false;
			try
			{
				SuspendAllLayout(control);
				suspended = true;
				// This looks up a Scale overload taking (SizeF, SizeF, Control) by reflection, in
				// any visibility. If it exists, it is used instead of the public Scale(SizeF).
				MethodInfo scaleMethod = control.GetType().GetMethod("Scale", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(SizeF), typeof(SizeF), typeof(Control) }, null);
				if (scaleMethod != null)
				{
					scaleMethod.Invoke(control, new object[] { factor, SizeF.Empty, control });
					return;
				}
				control.Scale(factor);
			}
			finally
			{
				// Resume runs only if the suspend completed, so the m_suspendLayout counter stays
				// balanced even when scaling throws.
				if (suspended)
				{
					ResumeAllLayout(control, false);
				}
			}
		}

		/// <summary>
		/// Suspends layout logic for specified control and all its child controls.
		/// </summary>
		/// <param name="start">Control that start layout logic.</param>
		private void SuspendAllLayout(Control start)
		{
			// Every control in the subtree adds one to m_suspendLayout, and ResumeAllLayout
			// subtracts one per control; the two walks must cover the same tree.
			m_suspendLayout++;
			start.SuspendLayout();
			foreach (Control c in start.Controls)
			{
				SuspendAllLayout(c);
			}
		}

		/// <summary>
		/// Resumes layout logic for specified control and all its child controls.
		/// </summary>
		/// <param name="start">Control that resumes logic.</param>
		/// <param name="performLayout">Indicates whether to perform layout logic.</param>
		private void ResumeAllLayout(Control start, bool performLayout)
		{
			foreach (Control c in start.Controls)
			{
				ResumeAllLayout(c, performLayout);
			}
			start.ResumeLayout(performLayout);
			m_suspendLayout--;
		}

		#endregion Overriden code

		#region Panel members

		/// <summary>
		/// Gets content controls of the TouchPanel.
		/// </summary>
		public new Control.ControlCollection Controls
		{
			get
			{
				// After disposal m_panel is null, and callers get this control's own collection.
				if (m_panel != null)
				{
					return m_panel.Controls;
				}
				return base.Controls;
			}
		}

		/// <summary>
		/// Gets or sets background color of the control.
		/// </summary>
		[DefaultValue(typeof(Color), "Window")]
		public override Color BackColor
		{
			get
			{
				if (m_panel != null)
				{
					return m_panel.BackColor;
				}
				return base.BackColor;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.BackColor = value;
					// The dummy panel is kept in the same colour as the inner panel. Both are
					// recoloured only while the inner panel exists.
					if (m_dummyPanel != null)
					{
						m_dummyPanel.BackColor = value;
					}
				}
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Sets gradient colors for the control's panel background. This property has no effect if <seealso cref="GradientColor.EndColor"/> is
		/// <seealso cref="Color"/> value, set to <b>Transparent</b> or <b>null</b> value; or if <seealso cref="BackgroundImage"/> is not <b>null</b>.
		/// </summary>
		public GradientColor GradientBackColor
		{
			get
			{
				if (m_panel == null)
				{
					return null;
				}
				return m_panel.GradientBackColor;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.GradientBackColor = value;
				}
			}
		}

		/// <summary>
		/// Gets instance of horizontal scroll bar.
		/// </summary>
		[Category("ScrollBars")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public HScrollBarProperties HScrollBarProperties
		{
			get
			{
				return m_hScrollBar;
			}
		}

		/// <summary>
		/// Gets instance of vertical scroll bar.
		/// </summary>
		[Category("ScrollBars")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public VScrollBarProperties VScrollBarProperties
		{
			get
			{
				return m_vScrollBar;
			}
		}
		#endregion Panel members

		#region Scroll code

		/// <summary>
		/// Gets or sets value indicating whether the content autoscrolling.
		/// Horizontal/ vertical scrollbar position can be limited using <seealso cref="HScrollBarProperties.Range">HScrollBarProperties.Range</seealso> and
		/// <seealso cref="VScrollBarProperties.Range">VScrollBarProperties.Range</seealso>;
		/// the actual size of the autoscrolling area can be set using <seealso cref="AutoScrollMinSize"/>.
		/// </summary>
		[Category("Layout")]
		[DefaultValue(true)]
		public bool AutoScroll
		{
			get
			{
				return m_autoScroll;
			}
			set
			{
				if (m_autoScroll != value)
				{
					m_autoScroll = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// Gets or sets current autoscroll position.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point AutoScrollPosition
		{
			get
			{
				if (m_panel != null)
				{
					return m_panel.TouchScrollPosition;
				}
				return Point.Empty;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.TouchScrollPosition = value;
				}
			}
		}

		/// <summary>
		/// The size of the margin to honor while auto-scrolling.
		/// </summary>
		[Category("Layout")]
		public Size AutoScrollMargin
		{
			get
			{
				return m_autoScrollMargin;
			}
			set
			{
				if (m_autoScrollMargin != value)
				{
					m_autoScrollMargin = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// The minimum size of the auto-scroll.
		/// </summary>
		[Category("Layout")]
		public Size AutoScrollMinSize
		{
			get
			{
				return m_autoScrollMinSize;
			}
			set
			{
				if (m_autoScrollMinSize != value)
				{
					m_autoScrollMinSize = value;
					UpdateLayout();
				}
			}
		}

		#endregion Scroll code

		#region Background code

		/// <summary>
		/// Gets or sets the background image for the control's panel. <para/>
		/// Background image can have transparent regions: these regions allow the control panel
		/// color to show through the control for each pixel of the image that is transparent.
		/// </summary>
		public override Image BackgroundImage
		{
			get
			{
				if (m_panel == null)
				{
					return null;
				}
				return m_panel.BackgroundImage;
			}
			set
			{
				if (m_panel != null)
				{
					if (m_panel.BackgroundImage != value)
					{
						m_panel.BackgroundImage = value;
					}
				}
			}
		}

		/// <summary>
		/// The background image layout as defined in the ImageLayout enumeration. <para/>
		/// For the background color to be displayed, the background image must have transparent regions.
		/// </summary>
		public override ImageLayout BackgroundImageLayout
		{
			get
			{
				if (m_panel == null)
				{
					return ImageLayout.Tile;
				}
				return m_panel.BackgroundImageLayout;
			}
			set
			{
				if (m_panel != null)
				{
					if (m_panel.BackgroundImageLayout != value)
					{
						m_panel.BackgroundImageLayout = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets background style of the control's panel; defines its extent.
		/// </summary>
		public BackgroundStyle BackgroundStyle
		{
			get
			{
				if (m_panel == null)
				{
					return BackgroundStyle.ContentSize;
				}
				return m_panel.BackgroundStyle;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.BackgroundStyle = value;
				}
			}
		}

		#endregion Background code

		#region Layout code

		/// <summary>
		/// Gets control display rectangle.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				if (m_hScrollBar != null && m_vScrollBar != null)
				{
					// The origin is the negated scroll position, and the size excludes any visible
					// scroll bar. For example, with a 300x200 client area, a 17-pixel-wide visible
					// vertical bar and a vertical value of 50, the result is (0, -50, 283, 200).
					return new Rectangle(-m_hScrollBar.Value, -m_vScrollBar.Value, ClientSize.Width - (m_vScrollBar.Visible ? m_vScrollBar.Width : 0), ClientSize.Height - (m_hScrollBar.Visible ? m_hScrollBar.Height : 0));
				}
				return Rectangle.Empty;
			}
		}

		/// <summary>
		/// Gets value indicating whether the scrolling is started by touch.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool TouchScrolling
		{
			get
			{
				if (m_panel == null)
				{
					return false;
				}
				return m_panel.TouchScrolling;
			}
		}

		/// <summary>
		/// Gets or sets value determining how the scrolling is caused by touch (none, horizontal, vertical or both).
		/// </summary>
		public TouchScrollMode TouchScrollMode
		{
			get
			{
				if (m_panel == null)
				{
					return TouchScrollMode.None;
				}
				return m_panel.TouchScrollMode;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.TouchScrollMode = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets value determining bounce mode for scrolling (default, none, expand or adjacent).
		/// </summary>
		public TouchScrollBounceMode TouchScrollBounceMode
		{
			get
			{
				if (m_panel == null)
				{
					return TouchScrollBounceMode.None;
				}
				return m_panel.TouchScrollBounceMode;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.TouchScrollBounceMode = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets value determining the relative speed of the scrolling by touch. The value is adjusted depending on the control size
		/// and it does not affect scrolling by scrollbars. According to experience the good values are cca in the range &lt;120;200&gt;.
		/// </summary>
		[Category("TouchScroll")]
		[DefaultValue(150)]
		public int TouchScrollSpeed
		{
			get
			{
				if (m_panel == null)
				{
					return 0;
				}
				return m_panel.TouchScrollSpeed;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.TouchScrollSpeed = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets value determining how many pixels the pen has to move before it is recognized as a scroll gesture.
		/// </summary>
		[Category("TouchScroll")]
		[DefaultValue(15)]
		public int TouchScrollSensitivity
		{
			get
			{
				if (m_panel == null)
				{
					return 0;
				}
				return m_panel.TouchScrollSensitivity;
			}
			set
			{
				if (m_panel != null)
				{
					m_panel.TouchScrollSensitivity = value;
				}
			}
		}

		/// <summary>
		/// Suspends layout logic for the TouchPanel control and its child controls.
		/// </summary>
		public void SuspendLayout()
		{
			// Each call must be matched by ResumeLayout. The shared counter also blocks
			// UpdateLayout and focus scrolling until it returns to zero.
			m_suspendLayout++;
			base.SuspendLayout();
			if (m_panel != null)
			{
				m_panel.SuspendLayout();
			}
		}

		/// <summary>
		/// Resumes layout logic for the Control and its child controls.
		/// </summary>
		public void ResumeLayout()
		{
			ResumeLayout(true);
		}

		/// <summary>
		/// Resumes layout logic for the Control and its child controls, and optionally forces an immediate layout of pending layout requests.
		/// </summary>
		/// <param name="performLayout"><b>true</b> to execute pending layout requests; otherwise, <b>false</b>.</param>
		public void ResumeLayout(bool performLayout)
		{
			// When this is the outermost suspend, drop the count to zero just long enough for
			// UpdateLayout to run, so the scroll bars and content size are settled before the
			// panel and base layouts resume; the count is then restored and decremented normally
			// below.
			if (m_suspendLayout == 1)
			{
				m_suspendLayout--;
				UpdateLayout();
				m_suspendLayout++;
			}
			if (m_panel != null)
			{
				m_panel.ResumeLayout(performLayout);
			}
			base.ResumeLayout(performLayout);
			if (m_suspendLayout > 0)
			{
				m_suspendLayout--;
			}
			// Only the outermost ResumeLayout reaches zero; it relays out once more and brings the
			// last focused child back into view, because the layout may have moved it.
			if (m_suspendLayout == 0)
			{
				UpdateLayout();
				ScrollControlIntoView(m_focusedControl);
			}
		}

		/// <summary>
		/// Updates layout of the control and its child controls.
		/// </summary>
		public void UpdateLayout()
		{
			// Layout runs only when nothing holds a suspend and all parts still exist; otherwise
			// the request is remembered in m_refreshLayout and replayed by PanelResumeLayout once
			// the count falls back to zero.
			if (m_suspendLayout == 0 && m_panel != null && m_hScrollBar != null && m_vScrollBar != null && m_dummyPanel != null)
			{
				TouchPanelHelper.ComputeContentSize(this, m_panel, this.DisplayRectangle, AutoScrollMinSize, AutoScrollMargin, ref m_contentSize, null);
				// LayoutControls moves the panel and scroll bars, which can fire child Resize and
				// scroll bar Changed events that call UpdateLayout again; raising the suspend
				// count here turns those calls into a deferred refresh instead of recursion.
				PanelSuspendLayout();
				m_panel.TouchScrollSize = TouchPanelHelper.LayoutControls(this, m_contentSize, m_hScrollBar, m_vScrollBar, m_panel, m_dummyPanel);
				PanelResumeLayout();
			}
			else
			{
				m_refreshLayout = true;
			}
		}

		/// <summary>
		/// Suspends layout of panel.
		/// </summary>
		private void PanelSuspendLayout()
		{
			if (m_panel != null)
			{
				m_panel.SuspendLayout();
			}
			m_suspendLayout++;
		}

		/// <summary>
		/// Resumes layout of panel. 
		/// </summary>
		private void PanelResumeLayout()
		{
			if (m_panel != null)
			{
				m_panel.ResumeLayout();
			}
			if (m_suspendLayout > 0)
			{
				m_suspendLayout--;
			}
			// A refresh requested while layout was suspended is applied here, once, when the last
			// suspend is released. The flag is cleared first so the nested UpdateLayout call does
			// not loop on it.
			if (m_suspendLayout == 0 && m_refreshLayout)
			{
				m_refreshLayout = false;
				UpdateLayout();
			}
		}

		/// <summary>
		/// Performs the autoscrolling activation logic for a given control.
		/// </summary>
		/// <param name="activeControl">The control that is been activated.</param>
		public void ScrollControlIntoView(Control activeControl)
		{
			if (AutoScroll && activeControl != null && IsDescendant(activeControl))
			{
				if (m_hScrollBar.Enabled || m_vScrollBar.Enabled)
				{
					Point scroll = ScrollToControl(activeControl);
					// ScrollToControl returns a display offset, which is negative when scrolled,
					// whereas AutoScrollPosition takes a positive scroll position, hence the sign
					// flip.
					AutoScrollPosition = new Point(-scroll.X, -scroll.Y);
				}
			}
		}

		/// <summary>
		/// Calculates the currect scroll amount given the ClientRectangle and child control.
		/// </summary>
		/// <param name="activeControl">The control that is to be moved into the control's visible area.</param>
		/// <returns>The location the client region should be scrolled to in order for the specified control to become visible.</returns>
		protected virtual Point ScrollToControl(Control activeControl)
		{
			// start with the current display offset
			Rectangle displayRect = DisplayRectangle;
			int x = displayRect.X;
			int y = displayRect.Y;

			int width = AutoScrollMargin.Width;
			int height = AutoScrollMargin.Height;

			Rectangle ctlRect = activeControl.Bounds;
			// Bounds are relative to the direct parent. A control nested deeper is mapped through
			// screen coordinates into this control's client area.
			if (activeControl.Parent != this)
			{
				// translate this rect into client coordinates
				ctlRect = RectangleToClient(activeControl.Parent.RectangleToScreen(ctlRect));
			}

			if (ctlRect.X < width)
			{
				//decrement location of x (by how much the controls <left> exceeds the <client's left> plus the specified x offset)
				x = displayRect.X + (width - ctlRect.X);
			}
			else if (ctlRect.Right + width > displayRect.Width)
			{
				//calculate the maximum integer value, while also keeping the client rectangle fully visible.
				x = displayRect.Width - (ctlRect.Right + width - displayRect.X);
				// If the control is wider than the visible area minus the margins, aligning its
				// right edge would push its left edge out of view, so the left edge wins.
				if (ctlRect.X + x - displayRect.X < width)
				{
					//clamp x to left position (x < left + specifiedOffset)
					x = displayRect.X + (width - ctlRect.X);
				}
			}

			if (ctlRect.Y < height)
			{
				//decrement location of y (by how much the controls <top> exceeds the <client's top> plus the specified y offset)
				y = displayRect.Y + (height - ctlRect.Y);
			}
			else if (ctlRect.Bottom + height > displayRect.Height)
			{
				//calculate the maximum integer value, while also keeping the client rectangle fully visible.
				y = displayRect.Height - (ctlRect.Bottom + height - displayRect.Y);
				// If the control is taller than the visible area minus the margins, its top edge
				// takes priority over its bottom edge.
				if (ctlRect.Y + y - displayRect.Y < height)
				{
					//clamp y to top position (y < top + specifiedOffset)
					y = displayRect.Y + (height - ctlRect.Y);
				}
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Returns whether the specified control is a descendant of this control.
		/// </summary>
		/// <param name="descendant">The descendant control we wish to gain information about.</param>
		/// <returns><b>true</b> if <paramref name="descendant"/> is a descendant; otherwise, <b>false</b>.</returns>
		private bool IsDescendant(Control descendant)
		{
			// The walk goes up the Parent chain, so a control inside the inner panel counts as a
			// descendant; null yields false.
			for (Control control = descendant; control != null; control = control.Parent)
			{
				if (control == this)
				{
					return true;
				}
			}
			return false;
		}

		#endregion Layout code

		#region Scroll events

		/// <summary>
		/// Occurs after the user or code positions a scroll bar control along one of its axes.
		/// </summary>
		[Category("Scroll")]
		public event ScrollEventHandler Scroll;

		/// <summary>
		/// Raises the <see cref="Scroll"/> event.
		/// </summary>
		/// <param name="e">A <see cref="ScrollEventArgs"/> that contains the event data.</param>
		protected virtual void OnScroll(ScrollEventArgs e)
		{
			if (Scroll != null)
			{
				Scroll(this, e);
			}
		}

		#endregion Scroll events

		#region Paint events

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The whole client area is cleared in the panel's colour, because BackColor reads the
			// inner panel's value while it exists.
			e.Graphics.Clear(this.BackColor);
		}

		/// <summary>
		/// Occurs when content of a control needs repainting.
		/// </summary>
		[Category("Appearance")]
		[Description("Occurs when content of a control needs repainting.")]
		public event PaintEventHandler PaintContent;

		/// <summary>
		/// Raises the <see cref="PaintContent"/> event.
		/// </summary>
		/// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
		protected virtual void OnPaintContent(PaintEventArgs e)
		{
			if (PaintContent != null)
			{
				PaintContent(this, e);
			}
		}

		#endregion Paint events

		#region Control events

		/// <summary>
		/// See <seealso cref="Control.OnGotFocus"/> for more information.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			// If focus came back from the inner panel, for example through reverse tabbing, it is
			// passed back to the previous control. Otherwise the focus is handed on to the inner
			// panel, so that the outer control itself never keeps it.
			// The marker is cleared after each use, so only the focus change that follows the
			// panel's own GotFocus is treated as a return from the panel.
			Control focusedPanel = m_focusedPanel;
			m_focusedPanel = null;
			if (focusedPanel != null && focusedPanel == m_panel && Parent != null)
			{
				Parent.SelectNextControl(this, false, true, true, true);
			}
			else
			{
				if (m_panel != null)
				{
					m_panel.Focus();
				}
				else
				{
					Parent.SelectNextControl(this, true, true, true, true);
				}
			}
			base.OnGotFocus(e);
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected override void OnResize(EventArgs e)
		{
			if (m_suspendLayout == 0)
			{
				UpdateLayout();
			}
			else if (m_panel != null)
			{
				m_panel.Size = this.Size;
			}
			if (m_suspendLayout == 0)
			{
				ScrollControlIntoView(m_focusedControl);
			}
			base.OnResize(e);
		}

		#endregion Control events

		#region Panel event handlers

		/// <summary>
		/// Occurs as a result of external resize or from <seealso cref="UpdateLayout"/> method.
		/// </summary>
		/// <param name="sender">Control.Resize() transmits the control as a sender.</param>
		/// <param name="e">Always empty.</param>
		private void PanelControlResize(object sender, EventArgs e)
		{
			Control ctl = sender as Control;
			if (ctl != null)
			{
				// A child that raises Resize after it has moved to another parent is unhooked, so
				// that it stops driving this control's layout.
				if (ctl.Parent == m_panel)
				{
					UpdateLayout();
				}
				else
				{
					// This passes this control as the sender; only the event data is used for
					// unhooking.
					PanelControlRemoved(this, new ControlEventArgs(ctl));
				}
			}
			else
			{
				UpdateLayout();
			}
		}

		/// <summary>
		/// Occurs as a result of setting focus by touch.
		/// </summary>
		/// <param name="sender">Some control added to the touch panel.</param>
		/// <param name="e">Always empty.</param>
		private void PanelControlGotFocus(object sender, EventArgs e)
		{
			// The remembered child is scrolled back into view again after a resize and after the
			// outermost ResumeLayout.
			m_focusedControl = sender as Control;
			if (m_suspendLayout == 0)
			{
				ScrollControlIntoView(m_focusedControl);
			}
		}

		/// <summary>
		/// Occurs as a result of losing focus by touch.
		/// </summary>
		/// <param name="sender">Some control added to the touch panel.</param>
		/// <param name="e">Always empty.</param>
		private void PanelControlLostFocus(object sender, EventArgs e)
		{
			m_focusedControl = null;
		}

		/// <summary>
		/// Occurs after adding control to the panel.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelControlAdded(object sender, ControlEventArgs e)
		{
			if (e.Control != null)
			{
				// Every child added to the panel is hooked so that its size changes trigger a
				// relayout and its focus brings it into view. PanelControlRemoved must undo
				// exactly these subscriptions.
				e.Control.Resize += PanelControlResize;
				e.Control.GotFocus += PanelControlGotFocus;
				e.Control.LostFocus += PanelControlLostFocus;
			}
			UpdateLayout();
		}

		/// <summary>
		/// Occurs after removing control from the panel.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelControlRemoved(object sender, ControlEventArgs e)
		{
			if (e.Control != null)
			{
				e.Control.Resize -= PanelControlResize;
				e.Control.GotFocus -= PanelControlGotFocus;
				e.Control.LostFocus -= PanelControlLostFocus;
			}
			UpdateLayout();
		}

		/// <summary>
		/// Occurs when content of the panel is scrolled by touch.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelTouchScroll(object sender, TouchScrollEventArgs e)
		{
			if (m_panel == null)
			{
				return;
			}
			switch (e.Type)
			{
				case TouchScrollType.Start:
					// The start and end events carry no orientation. Both positions are the
					// panel's current location, since the movement is reported by the Scroll
					// events in between.
					OnScroll(new ScrollEventArgs(ScrollOrientation.None, ScrollEventType.Start, m_panel.Location, m_panel.Location));
					break;
				case TouchScrollType.Scroll:
					SetAutoScrollPosition(m_panel.TouchScrollPosition);
					break;
				case TouchScrollType.End:
					OnScroll(new ScrollEventArgs(ScrollOrientation.None, ScrollEventType.End, m_panel.Location, m_panel.Location));
					break;
			}
		}

		/// <summary>
		/// Occurs after touch panel had focus or its descendant control had focus.
		/// Fires also if gets focus programmatically - by other event.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelGotFocus(object sender, EventArgs e)
		{
			m_focusedPanel = sender as Control;
		}
		/// <summary>
		/// Occurs when value of selected scroll bar changed.
		/// </summary>
		/// <param name="sender">Scroll bar.</param>
		/// <param name="e">Event data.</param>
		private void ScrollBarValueChanged(object sender, EventArgs e)
		{
			if (m_suspendScrollBars || m_panel == null)
			{
				return;
			}
			// Both branches set the same position, built from both bars, so a change on either
			// axis keeps the other axis unchanged.
			if (sender == m_hScrollBar)
			{
				m_panel.TouchScrollPosition = new Point(m_hScrollBar.Value, m_vScrollBar.Value);
			}
			else
			{
				m_panel.TouchScrollPosition = new Point(m_hScrollBar.Value, m_vScrollBar.Value);
			}
		}

		/// <summary>
		/// Occurs when change of scroll bar position.
		/// </summary>
		/// <param name="sender">Scroll bar.</param>
		/// <param name="e">Always empty.</param>
		private void ScrollBarChanged(object sender, EventArgs e)
		{
			UpdateLayout();
		}

		/// <summary>
		/// Occurs when panel is clicked.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelClick(object sender, EventArgs e)
		{
			OnClick(e);
		}

		/// <summary>
		/// Occurs when panel is double clicked.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelDoubleClick(object sender, EventArgs e)
		{
			OnDoubleClick(e);
		}

		/// <summary>
		/// Occurs when mouse button is pressed over panel ot control in it.
		/// </summary>
		/// <param name="sender">Panel or control in it.</param>
		/// <param name="e">Event data.</param>
		private void PanelMouseDown(object sender, MouseEventArgs e)
		{
			Control control = sender as Control;
			if (control != null)
			{
				// Coordinates are converted from the sender's client area into this control's
				// client area, so MouseDown handlers see positions relative to the TouchPanel. The
				// click count is reset to 1 and the wheel delta to 0.
				Point point = control.PointToScreen(new Point(e.X, e.Y));
				point = PointToClient(point);
				e = new MouseEventArgs(e.Button, 1, point.X, point.Y, 0);
			}
			OnMouseDown(e);
		}

		/// <summary>
		/// Occurs when mouse moves over panel ot control in it.
		/// </summary>
		/// <param name="sender">Panel or control in it.</param>
		/// <param name="e">Event data.</param>
		private void PanelMouseMove(object sender, MouseEventArgs e)
		{
			Control control = sender as Control;
			if (control != null)
			{
				Point point = control.PointToScreen(new Point(e.X, e.Y));
				point = PointToClient(point);
				e = new MouseEventArgs(e.Button, 1, point.X, point.Y, 0);
			}
			OnMouseMove(e);
		}

		/// <summary>
		/// Occurs when left mouse button released over panel ot control in it.
		/// </summary>
		/// <param name="sender">Panel or control in it.</param>
		/// <param name="e">Event data.</param>
		private void PanelMouseUp(object sender, MouseEventArgs e)
		{
			Control control = sender as Control;
			if (control != null)
			{
				Point point = control.PointToScreen(new Point(e.X, e.Y));
				point = PointToClient(point);
				e = new MouseEventArgs(e.Button, 1, point.X, point.Y, 0);
			}
			OnMouseUp(e);
		}

		/// <summary>
		/// Occurs when content of a control needs repainting.
		/// </summary>
		/// <param name="sender">Panel.</param>
		/// <param name="e">Event data.</param>
		private void PanelPaint(object sender, PaintEventArgs e)
		{
			OnPaintContent(e);
		}

		#endregion Panel event handlers

		#region PostMessages

		/// <summary>
		/// If TouchPanel contains specific Control inside, it can delegate Mouse down events to TouchPanel;
		/// TouchPanel then discriminates between touch scrolling and passing to appropriate Control.
		/// This method must not be used in designer: In ActiveX Runtime environment it results in exception.
		/// </summary>
		/// <param name="sender">Child control</param>
		/// <param name="e">Mouse event parameters</param>
		public void PostMouseDown(object sender, MouseEventArgs e)
		{
			if (m_panel != null)
			{
				m_panel.PostMouseDown(sender, e);
			}
		}

		/// <summary>
		/// If TouchPanel contains specific Control inside, it can delegate Mouse move events to TouchPanel;
		/// TouchPanel then discriminates between touch scrolling and passing to appropriate Control.
		/// This method must not be used in designer: In ActiveX Runtime environment it results in exception.
		/// </summary>
		/// <param name="sender">Child control</param>
		/// <param name="e">Mouse event parameters</param>
		public void PostMouseMove(object sender, MouseEventArgs e)
		{
			if (m_panel != null)
			{
				m_panel.PostMouseMove(sender, e);
			}
		}

		/// <summary>
		/// If TouchPanel contains specific Control inside, it can delegate Mouse up events to TouchPanel;
		/// TouchPanel then discriminates between touch scrolling and passing to appropriate Control.
		/// This method must not be used in designer: In ActiveX Runtime environment it results in exception.
		/// </summary>
		/// <param name="sender">Child control.</param>
		/// <param name="e">Mouse event parameters.</param>
		public void PostMouseUp(object sender, MouseEventArgs e)
		{
			if (m_panel != null)
			{
				m_panel.PostMouseUp(sender, e);
			}
		}

		#endregion PostMessages

		#region Autoscroll code

		/// <summary>
		/// Sets position of autoscrolling.
		/// </summary>
		/// <param name="value">New scroll position.</param>
		private void SetAutoScrollPosition(Point value)
		{
			if (m_panel == null || m_hScrollBar == null || m_vScrollBar == null)
			{
				return;
			}
			// The panel moves opposite to the scroll position, so a scroll position of (40, 120)
			// places the panel at (-40, -120).
			Point newPos = new Point(-value.X, -value.Y);
			if (m_panel.Location != newPos)
			{
				// If neither axis may scroll, the panel stays in place and no Scroll event is
				// raised.
				if (!m_hScrollBar.AllowScroll && !m_vScrollBar.AllowScroll)
				{
					return;
				}
				ScrollOrientation scroll = ScrollOrientation.None;
				if (this.AutoScrollPosition.X != newPos.X)
				{
					scroll |= ScrollOrientation.HScroll;
				}
				if (this.AutoScrollPosition.Y != newPos.Y)
				{
					scroll |= ScrollOrientation.VScroll;
				}
				// In DisplaySize mode the background is sized to the visible area, so it has to be
				// invalidated whenever the panel moves.
				if (this.BackgroundStyle == BackgroundStyle.DisplaySize)
				{
					m_panel.InvalidateBackground(true);
				}
				Point oldPos = m_panel.Location;
				if (m_hScrollBar.AllowScroll || m_vScrollBar.AllowScroll)
				{
					// An axis whose scroll bar does not allow scrolling keeps its old panel
					// coordinate, so touch scrolling along that axis has no effect.
					m_panel.Location = new Point(m_hScrollBar.AllowScroll ? newPos.X : oldPos.X, m_vScrollBar.AllowScroll ? newPos.Y : oldPos.Y);
				}
				Point pos = m_panel.Location;
				// While the scroll bars are being moved to match the panel, ScrollBarValueChanged
				// must ignore their ValueChanged events; otherwise it would write the position
				// back into the panel and scroll a second time.
				m_suspendScrollBars = true;
				if (value.X != m_hScrollBar.Value && m_hScrollBar.AllowScroll)
				{
					// The value is clamped to the bar's Minimum..Maximum range. For example, with
					// a range of 0..500, a touch position of -30 gives 0 and 620 gives 500,
					// because touch bouncing can overshoot the range.
					m_hScrollBar.Value = (value.X < m_hScrollBar.Minimum) ? m_hScrollBar.Minimum : ((value.X < m_hScrollBar.Maximum) ? value.X : m_hScrollBar.Maximum);
				}
				if (value.Y != m_vScrollBar.Value && m_vScrollBar.AllowScroll)
				{
					m_vScrollBar.Value = (value.Y < m_vScrollBar.Minimum) ? m_vScrollBar.Minimum : ((value.Y < m_vScrollBar.Maximum) ? value.Y : m_vScrollBar.Maximum);
				}
				m_suspendScrollBars = false;
				Refresh();
				m_panel.Refresh();
				// The event reports the panel location before and after the move. Because an axis
				// may be held, pos can differ from newPos.
				OnScroll(new ScrollEventArgs(scroll, ScrollEventType.Scroll, oldPos, pos));
			}
		}

		#endregion Autoscroll code

		/// <summary>
		/// Gets panel.
		/// </summary>
		private TouchContainer Panel
		{
			get
			{
				return m_panel;
			}
		}
	}
	#endregion TouchPanel
}
