using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Renvaren.Drawing;
using Renvaren.Controls.CommonControls.Design;


namespace Renvaren.Controls.CommonControls
{

	/// <summary>
	/// This Control provides a checkbox control with extended styling options.
	/// USage is similar to that of native CheckBox control.
	/// </summary>
	[Designer(typeof(TouchCheckBoxDesigner), typeof(IDesigner))]
	public class TouchCheckBox : Control
	{
		#region Private members

		RenvarenBorderStyle m_borderStyle;
		int m_borderSize = 1;
		Color m_borderColor = SystemColors.WindowFrame;
		int m_borderCornerSize = 10;

		/// <summary>
		/// Graphical properties for checkbox
		/// </summary>
		Rectangle m_Box;
		int m_BoxPadding;
		StringFormat m_TextFormat = new StringFormat();
		Rectangle m_TextPosition;
		Point m_TextBoxLocation;
		Pen m_BoxPen;
		Pen m_TextBoxPen;
		Color m_TransparentColor = Color.Transparent;
		Color m_BoxColor = Color.Black;
		ImageAttributes m_ImageAttributes = new ImageAttributes();

		/// <summary>
		/// Indicates checkbox state
		/// </summary>
		CheckState m_CheckState;
		Color m_backColor = Color.Transparent;
		HorizontalAlignment m_TextAlignment;
		RenvarenCheckBoxLocation m_CheckBoxLocation;
		bool m_ThreeState;
		bool m_AutoCheck = true;
		bool m_CheckBoxBorder = true;
		bool m_AutoTransparent;

		/// <summary>
		/// Images for chekbox states
		/// </summary>
		Image m_CheckedImage;
		Image m_UncheckedImage;
		Image m_IndeterminateImage;

		/// <summary>
		/// Parent needed so we can refresh() upon parent scrolling
		/// </summary>
		Control m_parent;

		/// <summary>
		/// Parent eventhandler needed for updating liveCheckbox position on screen
		/// </summary>
		EventHandler m_parentBackgroundInvalidated;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public TouchCheckBox()
		{
			SizeF dpi = GraphicsEx.CurrentDpi;

			// Set needed default values
			m_parent = null;
			m_parentBackgroundInvalidated = null;
			m_Box = new Rectangle(2, 2, 15, 15);
			m_BoxPadding = 0;
			m_BoxPen = new Pen(Color.Black);
			m_TextBoxPen = new Pen(Color.Gray, dpi.Width / 96);
			m_TextPosition = new Rectangle((m_Box.Width + 8), 0, (this.Size.Width - m_Box.Width - 5), Height);
			m_TextFormat.LineAlignment = StringAlignment.Center;
			m_TextFormat.FormatFlags = StringFormatFlags.NoWrap;
			m_CheckBoxLocation = TouchCheckBox.RenvarenCheckBoxLocation.Left;
			m_TextBoxLocation = new Point(m_Box.Width + 6, Height / 2);
			Size = new Size(150, 20);
		}

		#region IDesignable methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{

				if (m_BoxPen != null)
					m_BoxPen.Dispose();
				if (m_TextBoxPen != null)
					m_TextBoxPen.Dispose();
				if (m_ImageAttributes != null)
				{
					// ImageAttributes is disposed through IDisposable. Its references are cleared
					// even when disposing is false.
					IDisposable disposable = (IDisposable)m_ImageAttributes;
					if (disposable != null)
					{
						disposable.Dispose();
						disposable = null;
					}
				}
				if (m_TextFormat != null)
					m_TextFormat.Dispose();
			}
			m_BoxPen = null;
			m_TextBoxPen = null;
			m_ImageAttributes = null;
			m_TextFormat = null;
			m_CheckedImage = null;
			m_UncheckedImage = null;
			m_IndeterminateImage = null;
			m_parent = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Scaling support

		/// <summary>
		/// Scales the control.
		/// </summary>
		protected override void ScaleControl(SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			// Scaling runs only when both factors differ from 1. A factor of (1.5, 1) leaves the
			// box, padding, border and corner sizes unscaled while the base class still scales the
			// bounds.
			if (factor.Width != 1 && factor.Height != 1)
			{
				// Values are truncated, not rounded. A 15 px box at a factor of 1.25 becomes 18 px
				// (18.75 truncated).
				CheckBoxSize = new Size((int)(CheckBoxSize.Width * factor.Width), (int)(CheckBoxSize.Height * factor.Height));
				m_BoxPadding = (int)(CheckBoxPadding * factor.Width);

				m_borderSize = (int)(BorderSize * factor.Width);
				// Truncation can drop a 1 px border to 0 at factors below 1, so the border is held
				// at a minimum of 1.
				if (m_borderSize < 1)
					m_borderSize = 1;
				m_borderCornerSize = (int)(BorderCornerSize * factor.Width);
			}

			base.ScaleControl(factor, specified);
		}

		#endregion

		#region Properties

		#region Border style related members
		/// <summary>
		/// Gets or sets the border style for the control
		/// </summary>
		[Category("Appearance"), Description("Indicates whether the edit control should have a border")]
		public RenvarenBorderStyle BorderStyle
		{
			get { return m_borderStyle; }
			set
			{
				if (m_borderStyle != value)
				{
					m_borderStyle = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Property serialization information. 
		/// Indicates whether the property has been set to a non default value so it needs to be serialized. 
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldSerializeBorderStyle()
		{
			return (BorderStyle != RenvarenBorderStyle.None);
		}

		/// <summary>
		/// Resets the border style to none. 
		/// Called when property is reset and also by the Forms Designer after "Reset" context menu item is invoked.
		/// </summary>
		public virtual void ResetBorderStyle()
		{
			this.BorderStyle = RenvarenBorderStyle.None;
		}

		/// <summary>
		/// Gets or sets the size used to draw the border of the control. Measured in pixels.
		/// </summary>
		[Category("Appearance"), Description("The border size used to display the border in the control.")]
		[DefaultValue(1)]
		public int BorderSize
		{
			get { return m_borderSize; }
			set
			{
				if (m_borderSize != value)
				{
					if (value < 1)
						value = 1;
					m_borderSize = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color used to draw the border of the control.
		/// </summary>
		[Category("Appearance"), Description("The border color used to display the border in the control.")]
		[DefaultValue(typeof(Color), "WindowFrame")]
		public Color BorderColor
		{
			get { return m_borderColor; }
			set
			{
				if (m_borderColor != value)
				{
					if (value.IsEmpty)
						value = SystemColors.WindowFrame;
					m_borderColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the size used to display the corners of the border of the control. Measured in pixels.
		/// </summary>
		[Category("Appearance"), Description("The rounded border corner size used to display the border in the control.")]
		[DefaultValue(10)]
		public int BorderCornerSize
		{
			get { return m_borderCornerSize; }
			set
			{
				if (m_borderCornerSize != value)
				{
					if (value < 0)
						value = 0;
					m_borderCornerSize = value;
					Invalidate();
				}
			}
		}
		#endregion

		/// <summary>
		/// Sets or gets the CheckBox color.
		/// </summary>
		[Browsable(true), Description("Gets or sets the checkBox color."), Category("Appearance"),
		DefaultValue(typeof(Color), "Black")]
		public Color BoxColor
		{
			get
			{
				return m_BoxColor;
			}
			set
			{

				if (value.IsEmpty)
					value = Color.Black;
				m_BoxColor = value;
				// The pen colour is set directly here, so a BoxColor set while disabled shows only
				// after the control is enabled again through OnEnabledChanged.
				m_BoxPen.Color = m_BoxColor;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the Image transparent color.
		/// </summary>
		[Browsable(true), Description("Gets or sets the transparent color."), Category("Images"),
		DefaultValue(typeof(Color), "Transparent")]
		public Color TransparentColor
		{
			get
			{
				return m_TransparentColor;
			}
			set
			{
				if (value.IsEmpty)
					value = Color.Transparent;
				m_TransparentColor = value;
				m_ImageAttributes.ClearColorKey();
				m_ImageAttributes.SetColorKey(m_TransparentColor, m_TransparentColor);
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the checked image.
		/// </summary>
		[Browsable(true), Description("Gets or sets the checked image."), Category("Images"), DefaultValue(null)]
		public Image CheckedImage
		{

			get
			{
				return m_CheckedImage;
			}
			set
			{
				m_CheckedImage = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the unchecked image.
		/// </summary>
		[Browsable(true), Description("Gets or sets the unchecked image."), Category("Images"), DefaultValue(null)]
		public Image UncheckedImage
		{

			get
			{
				return m_UncheckedImage;
			}
			set
			{
				m_UncheckedImage = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Sets or gets the indeterminate image.
		/// </summary>
		[Browsable(true), Description("Gets or sets the indeterminate image."), Category("Images"), DefaultValue(null)]
		public Image IndeterminateImage
		{

			get
			{
				return m_IndeterminateImage;
			}
			set
			{
				m_IndeterminateImage = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the CheckBox size.
		/// </summary>
		[Browsable(true), Description("Gets or sets the CheckBox size."), Category("Appearance"),
		DefaultValue(typeof(Size), "14,14")]
		public Size CheckBoxSize
		{
			get
			{
				return m_Box.Size;
			}
			set
			{
				m_Box.Size = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the CheckBox padding.
		/// </summary>
		[Browsable(true), Description("Gets or sets the CheckBox padding."), Category("Appearance"), DefaultValue(0)]
		public int CheckBoxPadding
		{
			get
			{
				return m_BoxPadding;
			}
			set
			{
				if (m_BoxPadding != value)
				{
					m_BoxPadding = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Sets or gets the Alignment of text in the Control.
		/// </summary>
		[Browsable(true), Description("Gets or sets the Alignment of a text diplayed in the CheckBox."),
		Category("Appearance"), DefaultValue(typeof(HorizontalAlignment), "Left")]
		public HorizontalAlignment TextAlignment
		{
			get
			{
				return m_TextAlignment;
			}
			set
			{
				m_TextAlignment = value;
				switch (value)
				{
					case HorizontalAlignment.Left:
						{
							m_TextFormat.Alignment = StringAlignment.Near;
							break;
						}
					case HorizontalAlignment.Center:
						{
							m_TextFormat.Alignment = StringAlignment.Center;
							break;
						}
					case HorizontalAlignment.Right:
						{
							m_TextFormat.Alignment = StringAlignment.Far;
							break;
						}
				};
				Invalidate();
			}
		}

		/// <summary>
		/// Sets or gets the Alignment of a checkbox control.
		/// </summary>
		[Browsable(true), Description("Gets or sets the Alignment of a sqaure CheckBox."),
		Category("Appearance"), DefaultValue(typeof(RenvarenCheckBoxLocation), "Left")]
		public RenvarenCheckBoxLocation CheckBoxLocation
		{
			get
			{
				return m_CheckBoxLocation;
			}
			set
			{
				m_CheckBoxLocation = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Property serialization information. 
		/// Indicates whether the property has been set to a non default value so it needs to be serialized. 
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldSerializeCheckBoxLocation()
		{
			return (CheckBoxLocation != RenvarenCheckBoxLocation.Left);
		}

		/// <summary>
		/// Gets/sets the CheckBox transparency used in image drawing mode.
		/// </summary>
		[Browsable(true), Description("Gets or sets autotransparency."),
		Category("Images"), DefaultValue(typeof(bool), "False")]
		public bool AutoTransparent
		{
			get
			{
				return m_AutoTransparent;
			}
			set
			{
				m_AutoTransparent = value;
				if (m_AutoTransparent == false)
				{
					m_ImageAttributes.ClearColorKey();
					m_ImageAttributes.SetColorKey(m_TransparentColor, m_TransparentColor);
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the CheckBox is in the checked state.
		/// </summary>
		[Description("Indicates whether the check box is checked or unchecked."),
		Category("Appearance"), DefaultValue(false)]
		public virtual bool Checked
		{
			get
			{
				if (m_CheckState == CheckState.Checked || m_CheckState == CheckState.Indeterminate)
					return true;
				return false;
			}
			set
			{
				if (Checked != value)
				{
					CheckState = value ? CheckState.Checked : CheckState.Unchecked;
				}
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the check box changes its state automatically when clicked.
		/// </summary>
		[Browsable(true), Description("Causes the check box to automatically change state when clicked."),
		Category("Behavior"), DefaultValue(typeof(bool), "True")]
		public bool AutoCheck
		{
			get { return m_AutoCheck; }
			set
			{
				m_AutoCheck = value;
				Invalidate();
			}

		}

		/// <summary>
		/// Sets/gets visible border for CheckBox
		/// </summary>
		[Browsable(true), Description("Enables or disables border."),
		Category("Appearance"), DefaultValue(typeof(bool), "True")]
		public bool CheckBoxBorder
		{
			get { return m_CheckBoxBorder; }
			set
			{
				m_CheckBoxBorder = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the state of the CheckBox.
		/// </summary>
		[Description("Enables or disables border."),
		Category("Appearance"), DefaultValue(typeof(CheckState), "Unchecked")]
		public CheckState CheckState
		{
			get
			{
				return m_CheckState;
			}
			set
			{
				if (value != m_CheckState)
				{
					// Checked is true for both Checked and Indeterminate, so CheckedChanged fires
					// only when crossing to or from Unchecked. Moving from Checked to
					// Indeterminate raises CheckStateChanged alone.
					bool wasChecked = Checked;
					m_CheckState = value;
					// The control repaints synchronously before any handler runs, so handlers see
					// the new state already drawn.
					Refresh();
					if (wasChecked != Checked)
						OnCheckedChanged(EventArgs.Empty);
					OnCheckStateChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets if is three state.
		/// </summary>
		[Description("Causes the check box to automatically change state when clicked."), Category("Behavior"),
		DefaultValue(false)]
		public bool ThreeState
		{
			get { return m_ThreeState; }
			set
			{
				if (m_ThreeState != value)
				{
					m_ThreeState = value;
					// Leaving three-state mode while Indeterminate moves to Checked rather than
					// Unchecked. Checked stays true, so only CheckStateChanged is raised.
					if (value == false && m_CheckState == CheckState.Indeterminate)
						this.CheckState = CheckState.Checked;
				}
			}
		}
		#region Appearance

		/// <summary>
		/// Gets or sets the background color for the control.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return m_backColor;
			}
			set
			{
				if (value != m_backColor)
				{
					if (value.IsEmpty)
						value = Color.Transparent;
					m_backColor = value;
					// A transparent BackColor is passed to the base control as the parent's
					// colour, since the base control may not accept a transparent back colour. The
					// getter still returns Transparent.
					if ((value == Color.Transparent) && (Parent != null))
						base.BackColor = Parent.BackColor;
					else if (value != Color.Transparent)
						base.BackColor = value;
					Invalidate();
				}
			}
		}

		#endregion

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the value of the CheckedState property changes.
		/// </summary>
		public event EventHandler CheckStateChanged;

		[System.Obsolete("This event is obsolete. Use CheckedChanged event instead.")]
		[Browsable(false)]
		public event EventHandler CheckChanged;

		/// <summary>
		/// Occurs when the value of the Checked property changes.
		/// </summary>
		public event EventHandler CheckedChanged;

		/// <summary>
		/// Raises the CheckStateChanged event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected virtual void OnCheckStateChanged(EventArgs e)
		{
			if (CheckStateChanged != null)
				CheckStateChanged(this, e);
		}

		/// <summary>
		/// Raises the CheckedChanged event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected virtual void OnCheckedChanged(EventArgs e)
		{
			// The obsolete CheckChanged event is raised alongside CheckedChanged, so existing
			// subscribers to either event keep working.
			if (CheckChanged != null)
				CheckChanged(this, e);
			if (CheckedChanged != null)
				CheckedChanged(this, e);
		}

		/// <summary>
		/// Occurs when the CheckBox control loses focus.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			Invalidate();
			base.OnLostFocus(e);
		}

		/// <summary>
		/// Eventually attaches to parents' BackgroundInvalidated event.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// The handler delegate is created once and reused, so the same instance can be removed
			// later. A fresh delegate would not unsubscribe the earlier one.
			if (m_parentBackgroundInvalidated == null)
				m_parentBackgroundInvalidated = new EventHandler(ParentBackgroundInvalidated);

			// The handler is detached from the previous parent before attaching to the new one.
			// Without this, moving the control would leave it repainting on an old parent's
			// background changes.
			IDrawBackground bgDrawer = m_parent as IDrawBackground;
			if (bgDrawer != null)
				bgDrawer.BackgroundInvalidated -= m_parentBackgroundInvalidated;
			bgDrawer = Parent as IDrawBackground;
			if (bgDrawer != null)
				bgDrawer.BackgroundInvalidated += m_parentBackgroundInvalidated;

			// The parent is remembered here because Parent already holds the new value by the time
			// this override runs.
			m_parent = Parent;
			base.OnParentChanged(e);
		}

		/// <summary>
		/// Background of parent has changed.
		/// </summary>
		private void ParentBackgroundInvalidated(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// We don't want paints for background so that back buffer control can work.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// App Owner drawn.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Box and text positions are recomputed on every paint because Width, Height, padding
			// and box location can all change without a layout pass.
			VariablesRefresh();
			BackBuffer tempBuffer = BackBufferManager.GetBackBuffer("TempBuffer");
			// When a shared back buffer is available, drawing goes to it and is copied to the
			// screen in one step at the end. Otherwise drawing goes straight to the screen.
			PaintEventArgs newArgs = new PaintEventArgs(tempBuffer != null ? tempBuffer.GetGraphics(this) : e.Graphics, e.ClipRectangle);

			bool transparent = (this.BackColor == Color.Transparent);
			int borderCornerSize = this.BorderCornerSize;
			int minsize = Math.Min(Width, Height);
			// Limits the corner radius to half the smaller side. A 150 by 20 control with corner
			// size 10 gets 10, and with corner size 30 it gets 10 as well.
			if (borderCornerSize > minsize / 2)
				borderCornerSize = minsize / 2;

			// Transparent or rounded controls first take the parent's background, so areas outside
			// the rounded corners or behind a transparent fill match what lies beneath.
			if (transparent || m_borderStyle == RenvarenBorderStyle.RoundedFlat)
			{
				IDrawBackground bgDrawer = Parent as IDrawBackground;
				if (bgDrawer != null)
					bgDrawer.DrawBackground(newArgs.Graphics, this.Bounds);
				else
					newArgs.Graphics.Clear(Parent != null ? Parent.BackColor : this.BackColor);
			}
			else
				newArgs.Graphics.Clear(this.BackColor);

			// Half the pen width keeps a thick border inside the bounds, because GDI+ centres the
			// pen on the rectangle edge. A 4 px border is drawn at offset 2.
			int offset = m_borderSize / 2;
			if (offset < 0)
				offset = 0;

			switch (m_borderStyle)
			{
				case RenvarenBorderStyle.None:
				default:
					// no border, just draw content
					DrawContent(newArgs);
					break;
				case RenvarenBorderStyle.Flat:
					// draw content
					DrawContent(newArgs);
					if (this.BorderColor != Color.Transparent)
					{
						// draw border
						using (Pen borderPen = new Pen(this.BorderColor, BorderSize))
							newArgs.Graphics.DrawRectangle(borderPen, offset, offset, Width - m_borderSize, Height - m_borderSize);
					}
					break;
				case RenvarenBorderStyle.RoundedFlat:
					// draw background
					if (!transparent)
					{
						using (Brush bgBrush = new SolidBrush(BackColor))
							GraphicsEx.FillRoundedRectangle(newArgs.Graphics, bgBrush, 0, 0, Width, Height, borderCornerSize, RoundedCornerStyles.All);
					}
					// draw content
					using (Region reg = GraphicsEx.RoundedRegion(0, 0, Width, Height, borderCornerSize, RoundedCornerStyles.All))
					{
						// The clip keeps content from painting past the rounded corners. It is
						// reset before the border is drawn so the border itself is not clipped.
						newArgs.Graphics.Clip = reg;
						DrawContent(newArgs);
						newArgs.Graphics.ResetClip();
					}
					//draw border
					if (this.BorderColor != Color.Transparent)
					{
						using (Pen borderPen = new Pen(this.BorderColor, BorderSize))
							GraphicsEx.DrawRoundedRectangle(newArgs.Graphics, borderPen, offset, offset, Width - m_borderSize + 1, Height - m_borderSize + 1, borderCornerSize, RoundedCornerStyles.All);
					}
					break;
			}

			base.OnPaint(newArgs);
			// The back buffer is copied after base.OnPaint, so anything drawn by Paint event
			// handlers also reaches the screen.
			if (tempBuffer != null)
				e.Graphics.DrawImage(tempBuffer.GetImage(this), 0, 0);
		}

		/// <summary>
		/// Draws CheckBox together with its image, text, states.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		private void DrawContent(PaintEventArgs e)
		{

			//for image 
			if (this.CheckState == CheckState.Checked)
				this.OnPaintChecked(e);

			//for indeterminate image 
			if (this.CheckState == CheckState.Indeterminate)
				this.OnPaintIndeterminate(e);

			// If not checked, but image availabe, paint
			if (m_CheckState == CheckState.Unchecked && m_UncheckedImage != null)
			{
				DrawImage(e, m_UncheckedImage);
			}
			if (m_CheckBoxBorder)
				this.OnPaintBox(e);
			this.OnPaintText(e);

			if (this.Focused)
				this.OnPaintTextBox(e);
		}

		/// <summary>
		/// Paint squre box.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		protected virtual void OnPaintBox(PaintEventArgs e)
		{
			// The pen width follows the device DPI, for example 1.5 at 144 DPI. The offset shifts
			// and shrinks the rectangle so the wider pen stays inside the box.
			m_BoxPen.Width = e.Graphics.DpiX / 96.0F;
			int offset = (int)(m_BoxPen.Width - 1);
			e.Graphics.DrawRectangle(m_BoxPen, m_Box.X + offset, (Height - m_Box.Height) / 2 + offset, m_Box.Width - offset - (int)m_BoxPen.Width, m_Box.Height - offset - (int)m_BoxPen.Width);
		}

		/// <summary>
		/// Gets current sizes and positions.
		/// </summary>
		private void VariablesRefresh()
		{
			m_TextPosition.Y = 0;
			m_TextPosition.Height = Height;
			if (m_CheckBoxLocation == TouchCheckBox.RenvarenCheckBoxLocation.Left)
			{
				// With the box on the left, text starts 8 px after the box and the focus outline 6
				// px after it. With the default 15 px box and no padding, text starts at x = 23.
				m_TextPosition.X = m_BoxPadding + m_Box.Width + 8;
				m_TextPosition.Width = Width - m_TextPosition.X;
				m_TextBoxLocation.X = m_BoxPadding + m_Box.Width + 6;
				m_Box.X = m_BoxPadding + 2;
				m_Box.Y = Height / 2 - m_Box.Height / 2;
			}
			else
			{
				// With the box on the right, it sits 2 px plus padding from the right edge, and
				// the text ends 6 px before the box. On a 150 px control with a 15 px box, the box
				// is at x = 133 and the text is 127 px wide.
				m_Box.X = Width - m_Box.Width - 2 - m_BoxPadding;
				m_Box.Y = Height / 2 - m_Box.Height / 2;
				m_TextPosition.X = 2;
				m_TextPosition.Width = m_Box.X - 6;
				m_TextBoxLocation.X = 0;
			}
		}

		/// <summary>
		/// Paint text.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		private void OnPaintText(PaintEventArgs e)
		{
			// Disabled text is always drawn in LightGray, whatever ForeColor is.
			using (SolidBrush textBrush = this.Enabled ? new SolidBrush(this.ForeColor) : new SolidBrush(Color.LightGray))
			{
				e.Graphics.DrawString(this.Text, this.Font, textBrush, m_TextPosition, m_TextFormat);
			}
		}

		/// <summary>
		/// Paint text box.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		private void OnPaintTextBox(PaintEventArgs e)
		{
			// The focus outline is sized to the measured text plus 3 px. When text and box
			// together would reach the control's width, the outline is clamped to the space beside
			// the box.
			System.Drawing.SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
			int textBoxWidth = (int)textSize.Width + 3;

			if (m_TextAlignment == System.Windows.Forms.HorizontalAlignment.Right)
				m_TextBoxLocation.X = m_TextPosition.Width - (int)textSize.Width;
			if (m_TextAlignment == System.Windows.Forms.HorizontalAlignment.Center)
				m_TextBoxLocation.X = m_TextPosition.Width / 2 - (int)textSize.Width / 2 - 1;
			if ((textBoxWidth + m_Box.Width + 3) >= this.Width)
			{
				if (m_CheckBoxLocation == RenvarenCheckBoxLocation.Right)
					m_TextBoxLocation.X = 0;
				else
					m_TextBoxLocation.X = m_TextPosition.X - 4;
				textBoxWidth = this.Width - m_Box.Width - 6;
			}

			e.Graphics.DrawRectangle(m_TextBoxPen,
				m_TextBoxLocation.X, (int)(this.Height / 2 - textSize.Height / 2), textBoxWidth, (int)textSize.Height);
		}

		/// <summary>
		/// Paints indeterminate image.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		protected virtual void OnPaintIndeterminate(PaintEventArgs e)
		{
			// If indeterminate image is null, paint standard arrow image
			if (m_IndeterminateImage == null)
			{
				// Two chevron strokes are drawn about 3.5 px apart at device scale, and the
				// vertical lines at each end join them into the indeterminate mark.
				float ratio = e.Graphics.DpiY / 96.0F;
				m_BoxPen.Width = ratio;
				int i = 0;
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 5.0), m_Box.Y + (int)(m_Box.Height / 2.7272 + i),
					m_Box.X + (int)(m_Box.Width / 2.5), m_Box.Y + (int)(m_Box.Height / 1.7640 + i));
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 2.307), m_Box.Y + (int)(m_Box.Height / 1.7640 + i),
					m_Box.X + (int)(m_Box.Width / 1.3043), m_Box.Y + (int)(m_Box.Height / 4.285 + i));
				i = ((int)(3.5 * ratio)) - 1;
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 5.0), m_Box.Y + (int)(m_Box.Height / 2.7272 + i),
					m_Box.X + (int)(m_Box.Width / 2.5), m_Box.Y + (int)(m_Box.Height / 1.7640 + i));
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 2.307), m_Box.Y + (int)(m_Box.Height / 1.7640 + i),
					m_Box.X + (int)(m_Box.Width / 1.3043), m_Box.Y + (int)(m_Box.Height / 4.285 + i));
				int j = ((int)(ratio)) - 1;
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 5.0), m_Box.Y + (int)(m_Box.Height / 2.7272 + j),
					m_Box.X + (int)(m_Box.Width / 5.0), m_Box.Y + (int)(m_Box.Height / 2.7272 + i + j));
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 1.3043), m_Box.Y + (int)(m_Box.Height / 5.0 + j),
					m_Box.X + (int)(m_Box.Width / 1.3043), m_Box.Y + (int)(m_Box.Height / 5.0 + i + j));
			}
			else
			{
				DrawImage(e, m_IndeterminateImage);
			}
		}

		/// <summary>
		/// Paints checked image.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		private void OnPaintChecked(PaintEventArgs e)
		{
			// If checked image is null, paint standard arrow image
			if (m_CheckedImage == null)
				OnPaintCheckedArrow(e);
			else
				DrawImage(e, m_CheckedImage);
		}

		/// <summary>
		/// Paints the standard check mark.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		protected virtual void OnPaintCheckedArrow(PaintEventArgs e)
		{
			// The check mark is thickened by drawing the same two strokes at successive 1 px rows.
			// There are about 3.5 rows per 96 DPI, so 3 at 96 DPI and 5 at 144 DPI.
			m_BoxPen.Width = 1;
			float ratio = e.Graphics.DpiY / 96.0F;
			for (int i = 0; i < (int)(3.5 * ratio); i++)
			{
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 5.0), m_Box.Y + (int)(m_Box.Height / 2.7272 + i),
					m_Box.X + (int)(m_Box.Width / 2.5), m_Box.Y + (int)(m_Box.Height / 1.7640 + i));
				e.Graphics.DrawLine(m_BoxPen,
					m_Box.X + (int)(m_Box.Width / 2.307), m_Box.Y + (int)(m_Box.Height / 1.7640 + i),
					m_Box.X + (int)(m_Box.Width / 1.3043), m_Box.Y + (int)(m_Box.Height / 4.285 + i));
			}
		}

		/// <summary>
		/// Draws images of right checked/unchecked states.
		/// </summary>
		/// <param name="e">An PaintEventArgs that contains the event data.</param>
		/// <param name="img">The image to draw.</param>
		private void DrawImage(PaintEventArgs e, Image img)
		{
			if (img != null)
			{
				if (m_AutoTransparent)
				{
					Bitmap bitmap;
					bool shouldDispose = false;
					if (img is Bitmap)
					{
						bitmap = (Bitmap)img;
					}
					else
					{
						bitmap = new Bitmap(img);
						shouldDispose = true;
					}

					// With AutoTransparent, the top-left pixel of each image becomes the
					// transparent colour key. A non-Bitmap image is converted to a temporary
					// bitmap only to read that pixel, then disposed.
					Color transparentPixel = bitmap.GetPixel(0, 0);
					// The colour key set here stays on the shared attributes until
					// TransparentColor changes or AutoTransparent is turned off.
					m_ImageAttributes.SetColorKey(transparentPixel, transparentPixel);
					if (shouldDispose)
						bitmap.Dispose();
				}

				GraphicsEx.DrawImageEx(
					e.Graphics,
					img,
					new Rectangle(m_Box.X, m_Box.Y, m_Box.Width + 1, m_Box.Height + 1),
					new Rectangle(0, 0, img.Width, img.Height),
					m_ImageAttributes);
			}
		}

		/// <summary>
		/// Overrides resize.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		/// <summary>
		/// Set BoxColor values.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// The box pen turns LightGray while the control is disabled and goes back to BoxColor
			// when it is enabled again.
			m_BoxPen.Color = Enabled ? m_BoxColor : Color.LightGray;
			Invalidate();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnDoubleClick(System.EventArgs e)
		{
			if (AutoCheck)
				PerformClick();
			Invalidate();
			base.OnDoubleClick(e);
		}

		protected override void OnClick(System.EventArgs e)
		{
			bool execOnClick = false;
			// Clicking takes focus so the focus outline is drawn around the text.
			Focus();
			if (AutoCheck)
				execOnClick = PerformClick();
			Invalidate();
			// The Click event is raised only when the click changed the state. With AutoCheck off,
			// clicks do not raise Click.
			if (execOnClick)
				base.OnClick(e);
		}

		/// <summary>
		/// Simulates click on control.
		/// </summary>
		public virtual bool PerformClick()
		{
			CheckBoxStatus();
			return true;
		}

		/// <summary>
		/// Changes CheckBox state.
		/// </summary>
		private void CheckBoxStatus()
		{
			// In two-state mode a click toggles Checked. In three-state mode it cycles Checked,
			// then Indeterminate, then Unchecked, then back to Checked.
			if (m_ThreeState == false)
			{
				Checked = !Checked;
				return;
			}

			switch (m_CheckState)
			{
				case CheckState.Checked:
					CheckState = CheckState.Indeterminate;
					break;
				case CheckState.Indeterminate:
					CheckState = CheckState.Unchecked;
					break;
				case CheckState.Unchecked:
					CheckState = CheckState.Checked;
					break;
			}

		}

		#endregion

		/// <summary>
		/// Enum containing RenvarenCheckBoxLocation.
		/// Specifies where to position check box.
		/// </summary>
		public enum RenvarenCheckBoxLocation
		{
			/// <summary>
			/// Specifies the right alignment of check box.
			/// </summary>
			Right,
			/// <summary>
			/// Specifies the left alignment of check box.
			/// </summary>
			Left,
		}
	}
}
