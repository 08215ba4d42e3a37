namespace Renvaren.Controls.CommonControls
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using Renvaren.Drawing;
	using Renvaren.Controls.CommonControls.Design;

	/// <summary>
	/// <para>Represents a label that has transparent background.</para>
	/// <para>The background must be set by the parent control using Paint method or by using <c>IDrawBackground</c> implementation.</para>
	/// </summary>
	[Designer(typeof(TransparentLabelDesigner))]
	public class TransparentLabel : Control, ISupportInitialize
	{
		#region Fields
		static TransparentLabel()
		{
		}

		#region Variables
		private int m_border;
		private System.Double m_backgroundOpacity = 1.0;
		private RenvarenBorderStyle m_borderStyle;
		private Color m_borderColor = System.Drawing.SystemColors.WindowFrame;
		private int m_borderCornerSize = 10;
		private Color m_backColor = System.Drawing.Color.Transparent;
		private Alignment m_textAlign = new Alignment();
		private System.Drawing.SolidBrush m_foreBrush;
		private bool m_initializing;
		private bool m_performAutoSize;
		private int m_autoWidth;
		private System.Windows.Forms.Control m_parent;
		private System.EventHandler m_parentBackgroundInvalidated;
		#endregion
		#endregion

		#region Constructor and desctructor
		/// <summary>
		/// Creates new instance of <c>TransparentLabel</c> control.
		/// </summary>
		public TransparentLabel()
		{
			// Border width scales with screen DPI: 1 pixel at 96 DPI, 2 at 192; below 96 DPI the
			// cast truncates it to 0.
			System.Drawing.SizeF dpi = GraphicsEx.CurrentDpi;
			this.m_border = (int)(dpi.Width / 96);
			// Double buffering avoids flicker, since every paint redraws the parent background and
			// then the text.
			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// Sets the base color directly because the BackColor override only stores m_backColor
			// and never reaches the base control.
			base.BackColor = System.Drawing.Color.Transparent;
			base.AutoSize = true;
			this.m_foreBrush = new System.Drawing.SolidBrush(base.ForeColor);
			this.m_parent = null;
			this.m_parentBackgroundInvalidated = null;
			base.TabStop = false;
			// A label takes no focus when pressed, so the control that had it keeps it.
			this.SetStyle(ControlStyles.Selectable, false);
			this.Size = new System.Drawing.Size(100, 20);
		}

		/// <summary>
		/// Scaling during form load can arrive before EndInit's deferred autosize has run, so it is
		/// applied here once scaling is done.
		/// </summary>
		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			if (this.m_performAutoSize)
				UpdateAutoSize();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <c>TransparentLabel</c> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The brush is only disposed on an explicit Dispose; the fields are cleared in
				// both paths so no paint can reuse it.
				if (m_foreBrush != null)
					m_foreBrush.Dispose();
			}
			this.m_foreBrush = null;
			this.m_parent = null;
			base.Dispose(disposing);
		}
		#endregion

		#region Public members
		#region Properties
		/// <summary>
		/// The opacity between 0 and 1 of the control background.
		/// </summary>
		[DefaultValue(1.0), Category("Appearance"), Description("The opacity between 0 and 1 of the control background.")]
		public double BackgroundOpacity
		{
			get { return this.m_backgroundOpacity; }
			set
			{
				// The equality check runs before clamping, so setting 2.0 when already 1.0 still
				// clamps and stores 1.0 without harm.
				if (this.m_backgroundOpacity != value)
				{
					if (value > 1.0)
						value = 1.0;
					if (value < 0.0)
						value = 0.0;
					this.m_backgroundOpacity = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// The style used to display the border around the control.
		/// </summary>
		[Category("Appearance"), Description("Indicates whether the edit control should have a border")]
		public RenvarenBorderStyle BorderStyle
		{
			get { return this.m_borderStyle; }
			set
			{
				if (this.m_borderStyle != value)
				{
					this.m_borderStyle = value;
					this.UpdateAutoSize();
					this.Invalidate();
				}
			}
		}

		protected virtual bool ShouldSerializeBorderStyle() => this.BorderStyle != RenvarenBorderStyle.None;

		/// <summary>
		/// The border color used to display the border in the control.
		/// </summary>
		[DefaultValue(typeof(System.Drawing.Color), "WindowFrame"), Category("Appearance"), Description("The border color used to display the border in the control.")]
		public Color BorderColor
		{
			get { return this.m_borderColor; }
			set
			{
				if (this.m_borderColor != value)
				{
					// An empty color maps back to the default so the border always has a color to
					// draw with.
					if (value.IsEmpty)
						value = System.Drawing.SystemColors.WindowFrame;
					this.m_borderColor = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// The rounded border corner size used to display the border in the control.
		/// </summary>
		[DefaultValue(10), Category("Appearance"), Description("The rounded border corner size used to display the border in the control.")]
		public int BorderCornerSize
		{
			get { return this.m_borderCornerSize; }
			set
			{
				if (this.m_borderCornerSize != value)
				{
					if (value < 0)
						value = 0;
					this.m_borderCornerSize = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color of the background of the control.
		/// </summary>
		[DefaultValue(typeof(System.Drawing.Color), "Transparent")]
		public override Color BackColor
		{
			// Kept in a field rather than in the base so the base background painting can be
			// redirected in DrawBackground.
			get => this.m_backColor;
			set
			{
				if (this.m_backColor != value)
				{
					this.m_backColor = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color of the text of the label.
		/// </summary>
		public override Color ForeColor
		{
			get => base.ForeColor;
			set
			{
				base.ForeColor = value;
				// The brush may be null after Dispose; it is recreated here so later paints have
				// one.
				if (this.m_foreBrush == null)
					this.m_foreBrush = new System.Drawing.SolidBrush(base.ForeColor);
				else
					this.m_foreBrush.Color = base.ForeColor;
			}
		}

		/// <summary>
		/// Gets or sets if the control is automatically resized to fit its contents.
		/// </summary>
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Enables automatic resizing based on text and font size.")]
		public override bool AutoSize
		{
			get => base.AutoSize;
			set
			{
				if (base.AutoSize != value)
				{
					base.AutoSize = value;
					if (value)
						this.UpdateAutoSize();
				}
			}
		}

		/// <summary>
		/// Specifies the maximum width of the control when <c>AutoSize</c> is set.
		/// </summary>
		[DefaultValue(0), Category("Layout"), Description("The maximum size of the control when AutoSize is set.")]
		public int AutoWidth
		{
			get { return this.m_autoWidth; }
			set
			{
				if (this.m_autoWidth != value)
				{
					if (value < 0)
						value = 0;
					this.m_autoWidth = value;
					if (this.AutoSize)
						this.UpdateAutoSize();
				}
			}
		}

		/// <summary>
		/// Specifies the alignment of the text within the label.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Obsolete("Use TextAlignment property instead.", false)]
		public virtual ContentAlignment TextAlign
		{
			// Only the horizontal part survives the round-trip: every middle and bottom alignment
			// reads back as a top alignment.
			get
			{
				switch (TextAlignment)
				{
					case Alignment.TopCenter:
					case Alignment.MiddleCenter:
					case Alignment.BottomCenter:
						return System.Drawing.ContentAlignment.TopCenter;
					case Alignment.TopRight:
					case Alignment.MiddleRight:
					case Alignment.BottomRight:
						return System.Drawing.ContentAlignment.TopRight;
					case Alignment.TopLeft:
					case Alignment.MiddleLeft:
					case Alignment.BottomLeft:
					default:
						return System.Drawing.ContentAlignment.TopLeft;
				}
			}
			set
			{
				// Any value other than TopCenter or TopRight, including middle and bottom ones,
				// becomes TopLeft.
				switch (value)
				{
					case System.Drawing.ContentAlignment.TopCenter:
						TextAlignment = Alignment.TopCenter;
						break;
					case System.Drawing.ContentAlignment.TopRight:
						TextAlignment = Alignment.TopRight;
						break;
					default:
						TextAlignment = Alignment.TopLeft;
						break;
				}
			}
		}

		/// <summary>
		/// <para>Specifies the alignment of the text within the label.</para>
		/// <para>Default value is <c>Alignment.TopLeft</c>.</para>
		/// </summary>
		[Localizable(true), Description("Determines the position of the text within the label."), Category("Appearance")]
		public virtual Alignment TextAlignment
		{
			get { return this.m_textAlign; }
			set
			{
				if (this.m_textAlign != value)
				{
					this.m_textAlign = value;
					this.Invalidate();
				}
			}
		}

		protected virtual bool ShouldSerializeTextAlignment() => this.TextAlignment != Alignment.TopLeft;
		#endregion

		#region Overriden properties
		/// <summary>
		/// Gets or sets the text associated with the control.
		/// </summary>
		public override string Text
		{
			get => base.Text;
			set
			{
				if (base.Text != value)
				{
					base.Text = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the background image of the control.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Image BackgroundImage
		{
			get => base.BackgroundImage;
			set => base.BackgroundImage = value;
		}

		/// <summary>
		/// Gets or sets the background image layout of the control.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override ImageLayout BackgroundImageLayout
		{
			get => base.BackgroundImageLayout;
			set => base.BackgroundImageLayout = value;
		}

		/// <summary>
		/// Gets or sets the value indicating whether the control can receive tab focus.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool TabStop
		{
			get => base.TabStop;
			set => base.TabStop = value;
		}
		#endregion
		#endregion

		#region Protected members
		#region Event Handling
		/// <summary>
		/// Raises the TextChanged event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnTextChanged(EventArgs e)
		{
			this.UpdateAutoSize();
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Raises the <c>Resize</c> event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnResize(EventArgs e)
		{
			this.UpdateAutoSize();
			base.OnResize(e);
		}

		/// <summary>
		/// Raises the <c>FontChanged</c> event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnFontChanged(EventArgs e)
		{
			this.UpdateAutoSize();
			base.OnFontChanged(e);
		}
		#endregion

		#region Invoking parent methods
		/// <summary>
		/// Forwards the <c>MouseDown</c> event to the parent control.
		/// </summary>
		/// <param name="e">A MouseEventArgs that contains the event data.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Coordinates are moved from this control's client space to the parent's via screen
			// space, so the parent sees the point where the click actually landed.
			System.Drawing.Point pt = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
			if (this.Parent != null)
			{
				pt = this.Parent.PointToClient(pt);
				// The parent's protected OnMouseDown is reached by reflection; the click count is
				// forced to 1 and the wheel delta to 0.
				InvokeMember(this.Parent, "OnMouseDown", new object[] { new MouseEventArgs(e.Button, 1, pt.X, pt.Y, 0) });
			}
		}

		/// <summary>
		/// Forwards the <c>MouseMove</c> event to the parent control.
		/// </summary>
		/// <param name="e">A MouseEventArgs that contains the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			System.Drawing.Point pt = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
			if (this.Parent != null)
			{
				pt = this.Parent.PointToClient(pt);
				InvokeMember(this.Parent, "OnMouseMove", new object[] { new MouseEventArgs(e.Button, 1, pt.X, pt.Y, 0) });
			}
		}

		/// <summary>
		/// Forwards the <c>MouseUp</c> event to the parent control.
		/// </summary>
		/// <param name="e">A MouseEventArgs that contains the event data.</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			System.Drawing.Point pt = this.PointToScreen(new System.Drawing.Point(e.X, e.Y));
			if (Parent != null)
			{
				pt = Parent.PointToClient(pt);
				InvokeMember(this.Parent, "OnMouseUp", new object[] { new MouseEventArgs(e.Button, 1, pt.X, pt.Y, 0) });
			}
		}

		/// <summary>
		/// Looks up an instance method by name, public or not, and invokes it; returns null when
		/// the target is null or has no such method. Throws if more than one overload matches the
		/// name.
		/// </summary>
		private object InvokeMember(object target, string methodName, object[] args)
		{
			if (target != null)
			{
				System.Reflection.MethodInfo methodInfo = target.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (methodInfo != null)
					return methodInfo.Invoke(target, args);
			}
			return null;
		}
		#endregion

		#region Auto size
		private void UpdateAutoSize()
		{
			// Clearing the pending flag first means a deferred request is consumed even if this
			// call does nothing while initializing or with AutoSize off.
			this.m_performAutoSize = false;
			if (!this.m_initializing && this.AutoSize)
			{
				System.Drawing.Point location = this.Location;
				bool move = false;
				System.Drawing.Size size = this.ClientSize;
				System.Drawing.Size preferred = this.GetPreferredSize(System.Drawing.Size.Empty);
				// When the size changes, anchored edges are kept in place: right-anchored shifts
				// by the width change, and anchored on both sides shifts by half of it, so a label
				// shrinking from 100 to 60 moves 40 or 20 to the right.
				if (size != preferred)
				{
					this.ClientSize = preferred;
					if ((Anchor & AnchorStyles.Right) == AnchorStyles.Right)
					{
						int dX = size.Width - preferred.Width;
						if ((Anchor & AnchorStyles.Left) == AnchorStyles.Left)
							dX /= 2;
						location = new System.Drawing.Point(location.X + dX, location.Y);
						move = true;
					}
					if ((Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
					{
						int dY = size.Height - preferred.Height;
						if ((Anchor & AnchorStyles.Top) == AnchorStyles.Top)
							dY /= 2;
						location = new System.Drawing.Point(location.X, location.Y + dY);
						move = true;
					}
				}
				if (move)
					this.Location = location;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Retrieves the size of a rectangular area into which a control can be fitted.
		/// </summary>
		/// <param name="proposedSize">The custom-sized area for a control.</param>
		public override Size GetPreferredSize(Size proposedSize)
		{
			System.Drawing.Size result = base.GetPreferredSize(proposedSize);
			// CreateGraphics needs a window handle, so this can create the handle when called
			// early.
			using (System.Drawing.Graphics gr = this.CreateGraphics())
			{
				// The base preferred size is discarded; the result comes from measuring the text,
				// wrapped at AutoWidth when it is positive, otherwise unwrapped.
				result = GraphicsEx.MeasureString(gr, this.Text, this.Font, this.AutoWidth > 0 ? this.AutoWidth : int.MaxValue);
				if (this.AutoWidth > 0)
					result.Width = this.AutoWidth;
				if (this.BorderStyle != RenvarenBorderStyle.None)
				{
					result.Width += 2 * this.m_border;
					result.Height += 2 * this.m_border;
				}
			}
			return result;
		}
		#endregion

		#region Background painting
		/// <summary>
		/// Raises the <c>ParentChanged</c> event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnParentChanged(EventArgs e)
		{
			// The same delegate instance is reused so the unsubscribe from the old parent removes
			// exactly what was added.
			if (this.m_parentBackgroundInvalidated == null)
				this.m_parentBackgroundInvalidated = new System.EventHandler(this.ParentBackgroundInvalidated);
			// Detach from the previous parent before attaching to the new one, otherwise the old
			// parent keeps a reference and keeps invalidating this label.
			if (this.m_parent is IDrawBackground parent)
				parent.BackgroundInvalidated -= this.m_parentBackgroundInvalidated;
			if (this.Parent is IDrawBackground parent2)
				parent2.BackgroundInvalidated += this.m_parentBackgroundInvalidated;
			this.m_parent = this.Parent;
			base.OnParentChanged(e);
		}

		private void ParentBackgroundInvalidated(object sender, EventArgs e)
		{
			// Repaints are skipped while initializing to avoid painting before EndInit.
			if (!this.m_initializing)
				this.Invalidate();
		}
		#endregion

		#region Painting
		/// <summary>
		/// Suppresses the default background painting; the background is drawn in <c>OnPaint</c>.
		/// </summary>
		/// <param name="e">A PaintEventArgs that contains the event data.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Raises the <c>Paint</c> event.
		/// </summary>
		/// <param name="e">A PaintEventArgs that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Completes an autosize deferred by EndInit once the control is actually painted.
			if (this.m_performAutoSize)
				this.UpdateAutoSize();
			System.Drawing.Graphics gr = e.Graphics;
			this.DrawBackground(gr);
			this.Draw(gr);
			base.OnPaint(e);
		}

		#region Private Functions
		private void DrawBackground(System.Drawing.Graphics gr)
		{
			bool transparent = this.BackColor == System.Drawing.Color.Transparent;
			System.Drawing.Color backColor = transparent && this.Parent != null ? this.Parent.BackColor : this.BackColor;
			// BackgroundOpacity is clamped to 0..1, so this maps it to 0..255 with truncation; 0.5
			// gives 127.
			byte opacity = (byte)(this.BackgroundOpacity * 255.0);
			int corners = this.BorderCornerSize;
			// Corner radius is capped at half the smaller side so opposite arcs never overlap; a
			// 40x16 label limits 10 to 8.
			int minSize = System.Math.Min(this.Width, this.Height);
			if (corners > (minSize / 2))
				corners = minSize / 2;

			// Swapping m_backColor to Transparent around the base call makes the base paint the
			// parent background behind the control rather than a solid color; the original value
			// is restored right after.
			if (transparent || opacity != 255 || this.BorderStyle == RenvarenBorderStyle.Shadow)
			{
				// transparent => paint background from parent manually
				// blended => call base class to force creation of background image
				// or shadow => need to draw background clear first without raising BackgroundInvalidated event for parent
				System.Drawing.Color orig = this.m_backColor;
				this.m_backColor = System.Drawing.Color.Transparent;
				base.OnPaintBackground(new PaintEventArgs(gr, this.ClientRectangle));
				this.m_backColor = orig;
			}
			else
				gr.Clear(backColor);

			// Blending applies only to an opaque-looking color at partial opacity; fully opaque is
			// handled by Clear or the rounded fill, and zero opacity draws nothing.
			bool blend = !transparent && opacity != 0 && !(opacity == 255);
			// Pen offset derived from the DPI-scaled border width; at 96 DPI m_border is 1 and
			// adjust is 0, at 192 DPI m_border is 2 and adjust is 1.
			int adjust = this.m_border - 1;
			switch (this.BorderStyle)
			{
				case RenvarenBorderStyle.Shadow:
					// A solid rounded fill is used here instead of Clear so the corners keep the
					// parent background painted above.
					if (!transparent && opacity == 255)
					{
						// fill only the area of the control, leave rounded corners transparent
						using (SolidBrush backBrush = new SolidBrush(backColor))
							GraphicsEx.FillRoundedRectangle(gr, backBrush, 0, 0, this.Width, this.Height, corners, RoundedCornerStyles.AllCorners);
					}
					if (blend)
					{
						// fill only the area of the control, leave rounded corners transparent
						using (Region blendRegion = GraphicsEx.RoundedRegion(0, 0, this.Width, this.Height, corners, RoundedCornerStyles.AllCorners))
						{
							// Clipping to the rounded region keeps the blended rectangle out of
							// the corners.
							gr.Clip = blendRegion;
							if (blend)
								GraphicsEx.BlendRectangle(gr, this.ClientRectangle, ColorEx.FromColor(opacity, backColor));
							gr.ResetClip();
						}
					}
					if (this.m_borderColor != System.Drawing.Color.Transparent)
					{
						using (Pen borderPen = new Pen(this.m_borderColor, m_border))
							GraphicsEx.DrawRoundedRectangle(gr, borderPen, adjust, adjust, this.ClientSize.Width - adjust, this.ClientSize.Height - adjust, corners, RoundedCornerStyles.AllCorners);
					}
					break;

				case RenvarenBorderStyle.FixedSingle:
				case RenvarenBorderStyle.Fixed3D:
				default:
					if (blend)
						GraphicsEx.BlendRectangle(gr, this.ClientRectangle, ColorEx.FromColor(opacity, backColor));
					if (this.m_borderColor != System.Drawing.Color.Transparent)
					{
						using (Pen borderPen = new Pen(this.m_borderColor, m_border))
							gr.DrawRectangle(borderPen, adjust, adjust, this.ClientSize.Width - adjust - m_border, this.ClientSize.Height - adjust - m_border);
					}
					break;

				case RenvarenBorderStyle.None:
					if (blend)
						GraphicsEx.BlendRectangle(gr, this.ClientRectangle, ColorEx.FromColor(opacity, backColor));
					break;
			}
		}

		private void Draw(System.Drawing.Graphics gr)
		{
			if (this.m_foreBrush == null)
				this.m_foreBrush = new System.Drawing.SolidBrush(this.ForeColor);
			else
				this.m_foreBrush.Color = this.ForeColor;
			if (this.m_foreBrush != null)
			{
				System.Drawing.Rectangle ret = this.ClientRectangle;
				if (this.BorderStyle != RenvarenBorderStyle.None)
					ret.Inflate(-m_border, -m_border);

				// Measurement result is discarded; text layout comes from DrawAlignedString with
				// the border-inset rectangle.
				_ = GraphicsEx.MeasureString(gr, this.Text, this.Font, this.AutoSize && this.AutoWidth > 0 ? this.AutoWidth : int.MaxValue);
				Renvaren.Drawing.Alignment textAlign = Renvaren.Drawing.Alignment.North | Renvaren.Drawing.Alignment.West;
				switch (this.TextAlignment)
				{
					case Alignment.TopLeft:
						textAlign = Renvaren.Drawing.Alignment.North | Renvaren.Drawing.Alignment.West;
						break;
					case Alignment.TopCenter:
						textAlign = Renvaren.Drawing.Alignment.North;
						break;
					case Alignment.TopRight:
						textAlign = Renvaren.Drawing.Alignment.North | Renvaren.Drawing.Alignment.East;
						break;
					case Alignment.MiddleLeft:
						textAlign = Renvaren.Drawing.Alignment.West;
						break;
					case Alignment.MiddleCenter:
						textAlign = Renvaren.Drawing.Alignment.None;
						break;
					case Alignment.MiddleRight:
						textAlign = Renvaren.Drawing.Alignment.East;
						break;
					case Alignment.BottomLeft:
						textAlign = Renvaren.Drawing.Alignment.South | Renvaren.Drawing.Alignment.West;
						break;
					case Alignment.BottomCenter:
						textAlign = Renvaren.Drawing.Alignment.South;
						break;
					case Alignment.BottomRight:
						textAlign = Renvaren.Drawing.Alignment.South | Renvaren.Drawing.Alignment.East;
						break;
				}
				GraphicsEx.DrawAlignedString(gr, this.Text, this.Font, this.m_foreBrush, ret, textAlign, DrawStringOptions.None);
			}
		}
		#endregion
		#endregion
		#endregion

		#region ISupportInitialize Members
		/// <summary>
		/// While set, autosize and background-triggered repaints are suppressed; EndInit schedules
		/// one autosize for the next paint or scale.
		/// </summary>
		void ISupportInitialize.BeginInit() => this.m_initializing = true;

		void ISupportInitialize.EndInit()
		{
			this.m_initializing = false;
			this.m_performAutoSize = true;
		}
		#endregion
	}
}
