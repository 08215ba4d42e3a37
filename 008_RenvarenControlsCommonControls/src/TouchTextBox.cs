/*
 * Implements an owner-drawn text box that paints its own background, border, inline buttons, text,
 * selection and blinking caret, with no native edit box underneath. The text lives in base.Text.
 * The selection is an anchor (m_selStart) plus a signed length (m_selLength); the caret sits at
 * their sum. Every text change ends in the Text setter, and selection moves go through Select,
 * which clamps them with EnsureSelection and repaints. OnPaint draws the background, which is
 * cached in a shared back buffer until marked dirty. It then lays out the buttons to get the text
 * rectangle and stores it in m_textDisplayRectangle. Hit-testing, multiline key moves and
 * ScrollToCaret read that rectangle, so they do nothing (or return 0) until a first paint has set
 * it. Right-to-left mode mirrors the alignment and measures positions through the RTL helper
 * methods.
 */
namespace Renvaren.Controls.CommonControls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Design;
	using System.Reflection;
	using System.Windows.Forms;
	using Renvaren.Controls.CommonControls.Design;
	using Renvaren.Drawing;
	using System.Drawing.Imaging;
	using System.Text;

	/// <summary>
	/// Represents a configurable edit control (text box).
	/// </summary>
	[Designer(typeof(TouchTextBoxDesigner), typeof(IDesigner))]
	[DefaultEvent("TextChanged")]
	public class TouchTextBox : Control
	{
		/// <summary>
		/// Shared by every instance; EnterKey pastes it into multiline controls, so changing it
		/// affects all text boxes at once.
		/// </summary>
		private static string m_newLine;
		/// <summary>
		/// Last factor handed to ScaleControl; comparing against it keeps a repeated call with the
		/// same factor from multiplying sizes a second time.
		/// </summary>
		private SizeF m_scaleFactor;
		/// <summary>
		/// Holds four margins rather than a position and size: X is left, Y is top, Width is right
		/// and Height is bottom (see TextBoxMargin).
		/// </summary>
		private Rectangle m_textBoxMargin;
		private int m_borderSize;
		private RenvarenBorderStyle m_borderStyle;
		private Color m_borderColor;
		private int m_borderCornerSize;
		private bool m_borderShadow;
		private Color m_disabledForeColor;
		/// <summary>
		/// Effective back color used by the last background render; a change forces the cached
		/// background to be redrawn.
		/// </summary>
		private Color m_lastBackColor;
		/// <summary>
		/// While false and the back buffer is still valid, DrawBackground copies the cached image
		/// instead of repainting border, shadow and buttons.
		/// </summary>
		private bool m_backgroundDirty;
		private double m_backgroundOpacity;
		/// <summary>
		/// Control bounds at the last background render; moving or resizing the control invalidates
		/// the cache.
		/// </summary>
		private Rectangle m_lastBackgroundBounds;
		/// <summary>
		/// Parent whose BackgroundInvalidated event currently has our handler, kept so
		/// OnParentChanged can unsubscribe from the old parent.
		/// </summary>
		private Control m_parent;
		/// <summary>
		/// Handler delegate created once and reused, so the same instance is added to and removed
		/// from parents' events.
		/// </summary>
		private EventHandler m_parentBackgroundInvalidated;
		private Timer m_caretTimer;
		/// <summary>
		/// Current blink phase, flipped on each caret timer tick and forced on after selection
		/// moves so the caret never vanishes right after input.
		/// </summary>
		private bool m_caretVisible;
		private Color m_caretColor;
		private int m_caretWidth;
		/// <summary>
		/// Selection anchor; together with m_selLength it also fixes the caret, which sits at
		/// m_selStart + m_selLength.
		/// </summary>
		private int m_selStart;
		/// <summary>
		/// Signed length: negative means the selection extends backwards from the anchor, e.g.
		/// start 5, length -3 selects characters 2 to 4 with the caret at 2.
		/// </summary>
		private int m_selLength;
		private bool m_hideSelection;
		private TouchTextBoxSelectionMode m_textSelectionMode;
		private Color m_selectedBackColor;
		private Color m_selectedForeColor;
		private string m_defaultText;
		private TouchTextBoxDefaultTextVisibleMode m_defaultTextVisibleMode;
		private Color m_defaultTextColor;
		private Font m_defaultTextFont;
		private bool m_rightToLeft;
		private HorizontalAlignment m_textAlign;
		private char m_passwordChar;
		private bool m_readOnly;
		private int m_maxLength;
		private bool m_multiline;
		private bool m_wordWrap;
		private TouchTextBoxCharacterCasing m_characterCasing;
		private bool m_acceptsReturn;
		/// <summary>
		/// Text area computed by the last OnPaint; empty until the first paint, and used for
		/// hit-testing, scrolling and line wrapping outside of painting.
		/// </summary>
		private Rectangle m_textDisplayRectangle;
		/// <summary>
		/// Offset added to the text origin; ScrollToCaret makes it negative to bring a caret past
		/// the right or bottom edge into view.
		/// </summary>
		private Point m_textScrollPosition;
		private TouchTextBoxButtonCollection m_buttons;
		private TouchTextBoxButton m_acceptButton;
		/// <summary>
		/// Button hit at mouse down, kept until mouse up so that moves and the release go to that
		/// button even if the pointer leaves it.
		/// </summary>
		private TouchTextBoxButton m_pressedButton;
		private Rectangle m_pressedButtonBounds;
		/// <summary>
		/// Gap between neighbouring buttons; m_buttonTextSpace is the gap between the outermost
		/// button and the text on that side.
		/// </summary>
		private int m_buttonSpace;
		private int m_buttonTextSpace;

		/// <summary>
		/// Gets or sets the new line sequence inserted by the edit control.
		/// </summary>
		public static string NewLine
		{
			get { return m_newLine; }
			set { m_newLine = value; }
		}

		#region Constructors and Destructors
		/// <summary>
		/// Initializes the static fields of the <see cref="TouchTextBox"/> class.
		/// </summary>
		static TouchTextBox()
		{
			// Initialised from the platform line ending, so Enter inserts a two-character pair
			// where the platform uses one, which Backspace and Delete then remove as a unit.
			m_newLine = Environment.NewLine;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TouchTextBox"/> class.
		/// </summary>
		public TouchTextBox()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			DoubleBuffered = true;

			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				// Hack to enable transparent back color support on non WinCE .NET 2.0 platforms.
				// Hack to set DoubleBuffered = true preventing performance issues.
				Type myType = GetType();
				if (myType != null)
				{
					// Both lookups include NonPublic because SetStyle is protected; a null result
					// just skips that step instead of failing construction.
					MethodInfo setStyle = myType.GetMethod("SetStyle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
					if (setStyle != null)
					{
						setStyle.Invoke(this, new object[] { 0x0800, true });
					}

					// Passing return type bool and an empty index-type array selects the plain,
					// non-indexed DoubleBuffered property.
					PropertyInfo dblBuffered = myType.GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, typeof(bool), new Type[] { }, null);
					if (dblBuffered != null)
					{
						dblBuffered.SetValue(this, true, null);
					}
				}
			}

			// initialize fields
			m_scaleFactor = new SizeF(1.0f,1.0f);
			// Defaults here mirror the DefaultValue attributes and ShouldSerialize methods below;
			// keep them in step, or the designer will serialize values it should treat as
			// defaults.
			m_borderSize = 1;
			m_borderStyle = RenvarenBorderStyle.FixedSingle;
			m_borderColor = SystemColors.WindowFrame;
			m_borderCornerSize = 10;
			m_borderShadow = true;
			m_disabledForeColor = SystemColors.GrayText;
			// Full opacity plus a dirty flag makes the first paint render the background from
			// scratch.
			m_backgroundOpacity = 1;
			m_backgroundDirty = true;
			m_lastBackgroundBounds = Rectangle.Empty;
			m_parent = null;
			m_parentBackgroundInvalidated = null;
			BackColor = SystemColors.Window;
			m_lastBackColor = Color.Empty;

			m_buttonSpace = 5;
			m_buttonTextSpace = 5;
			// Default margins: 5 px left and right, 2 px top and bottom, inside any border.
			m_textBoxMargin = new Rectangle(5, 2, 5, 2);

			// The 500 ms timer stays off until the control gets focus; each tick toggles the
			// caret.
			m_caretTimer = new Timer();
			m_caretTimer.Enabled = false;
			m_caretTimer.Interval = 500;
			m_caretTimer.Tick += CaretTimerTick;

			m_caretVisible = false;
			m_caretColor = System.Drawing.SystemColors.WindowText;
			m_caretWidth = 2;

			m_selStart = 0;
			m_selLength = 0;

			m_hideSelection = true;
			m_textSelectionMode = TouchTextBoxSelectionMode.Always;
			m_selectedBackColor = SystemColors.Highlight;
			m_selectedForeColor = SystemColors.HighlightText;

			m_defaultText = null;
			m_defaultTextVisibleMode = TouchTextBoxDefaultTextVisibleMode.UnlessFocused;
			m_defaultTextColor = SystemColors.GrayText;
			// Placeholder font is derived from the control font at construction time, in italics;
			// DefaultTextFont rebuilds it the same way when set to null.
			m_defaultTextFont = new Font(Font.Name, Font.Size, System.Drawing.FontStyle.Italic);

			m_textAlign = HorizontalAlignment.Left;
			m_passwordChar = '\0';
			m_readOnly = false;
			// Paste enforces this limit and treats zero or negative values as 32767; assigning
			// Text directly is not truncated.
			m_maxLength = 32767;
			m_multiline = false;
			m_wordWrap = true;
			m_characterCasing = TouchTextBoxCharacterCasing.Normal;
			m_acceptsReturn = true;
			m_textDisplayRectangle = System.Drawing.Rectangle.Empty;
			m_textScrollPosition = Point.Empty;

			// Buttons are drawn into the cached background, so every collection change must mark
			// it dirty; Click is forwarded to this control's ButtonClick event.
			m_buttons = new TouchTextBoxButtonCollection();
			m_buttons.Inserted += ButtonsChanged;
			m_buttons.Removed += ButtonsChanged;
			m_buttons.Cleared += ButtonsChanged;
			m_buttons.Changed += ButtonsChanged;
			m_buttons.Click += ButtonsClick;

			m_acceptButton = null;
			m_pressedButton = null;
			m_pressedButtonBounds = Rectangle.Empty;

			Cursor = Cursors.IBeam;
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				// Looks up the static Cursors.IBeam by name with no index parameters, then assigns
				// it through the Cursor property found the same way.
				PropertyInfo ibeamPropertyInfo = typeof(Cursors).GetProperty("IBeam", typeof(Cursor), new Type[] { });
				if (ibeamPropertyInfo != null)
				{
					object ibeamValue = ibeamPropertyInfo.GetValue(null, null);
					if (ibeamValue != null)
					{
						ibeamPropertyInfo = this.GetType().GetProperty("Cursor", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, typeof(Cursor), new Type[] { }, null);
						if (ibeamPropertyInfo != null)
						{
							ibeamPropertyInfo.SetValue(this, ibeamValue, null);
						}
					}
				}
			}

			// Initial size 100 x 20; ScaleControl later rescales the internal metrics, not this
			// size.
			Size = new Size(100, 20);
		}

		/// <summary>
		/// Releases all the resources used by this instance.
		/// </summary>
		/// <param name="disposing">Indicates whether the method was called from <see cref="IDisposable.Dispose"/>, in which case managed resources will be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Handlers are removed before Clear, so clearing the collection does not call back
				// into ButtonsChanged on a control being disposed.
				if (m_buttons != null)
				{
					m_buttons.Inserted -= ButtonsChanged;
					m_buttons.Removed -= ButtonsChanged;
					m_buttons.Cleared -= ButtonsChanged;
					m_buttons.Changed -= ButtonsChanged;
					m_buttons.Click -= ButtonsClick;
					m_buttons.Clear();
				}
				if (m_caretTimer != null)
				{
					m_caretTimer.Enabled = false;
					m_caretTimer.Tick -= CaretTimerTick;
					m_caretTimer.Dispose();
				}
			}
			// Reference fields are nulled whether or not disposing is true.
			m_buttons = null;
			m_caretTimer = null;

			m_parent = null;
			m_acceptButton = null;
			m_defaultTextFont = null;
			m_pressedButton = null;

			base.Dispose(disposing);
		}
		#endregion

		#region Resizing
		/// <summary>
		/// Called by the .NET framework when the edit control is scaled.
		/// </summary>
		/// <param name="factor">The scale factor.</param>
		/// <param name="specified">The bounds that are scaled.</param>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// Scales the current pixel metrics by the factor. Example with factor (2, 1.5): corner
			// 10 becomes 20, caret width 2 becomes 4, margins (5,2,5,2) become (10,3,10,3). Casts
			// truncate, so a factor of 1.5 turns a border of 1 into 1; only the border is clamped
			// to at least 1.
			if (m_scaleFactor != factor)
			{	// scale only once
				m_borderSize = (int)(BorderSize * factor.Width);
				if (m_borderSize < 1)
				{
					m_borderSize = 1;
				}
				m_borderCornerSize = (int)(BorderCornerSize * factor.Width);
				m_caretWidth = (int)(CaretWidth * factor.Width);
				m_buttonSpace = (int)(ButtonSpace * factor.Width);
				m_buttonTextSpace = (int)(ButtonTextSpace * factor.Width);
				m_textBoxMargin = new Rectangle((int)(ContentMargin.X * factor.Width), (int)(ContentMargin.Y * factor.Height), (int)(ContentMargin.Width * factor.Width), (int)(ContentMargin.Height * factor.Height));
				// Buttons scale their own sizes, so button layout stays in proportion with the
				// margins.
				m_buttons.Scale(factor);
			}
			// Stored even when unchanged, so the next call is compared against the latest factor.
			m_scaleFactor = factor;
		}

		#endregion
		#region Border
		/// <summary>
		/// Gets or sets the border style of the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("Indicates whether the edit control should have a border")]
		public RenvarenBorderStyle BorderStyle
		{
			get { return m_borderStyle; }
			set
			{
				// Style changes alter border geometry and clipping, which live in the cached
				// background.
				if (m_borderStyle != value)
				{
					m_borderStyle = value;
					SetBackgroundDirty();
				}
			}
		}
		/// <summary>
		/// Determines whether this instance should be serialized.
		/// </summary>
		protected virtual bool ShouldSerializeBorderStyle()
		{
			// FixedSingle is the default here; together with ResetBorderStyle this lets the
			// designer skip writing the default.
			return BorderStyle != RenvarenBorderStyle.FixedSingle;
		}
		/// <summary>
		/// Resets the <see cref="BorderStyle"/> to its default value.
		/// </summary>
		public virtual void ResetBorderStyle()
		{
			BorderStyle = RenvarenBorderStyle.FixedSingle;
		}

		/// <summary>
		/// Gets or sets the border size of the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("The border size used to display the border in the control.")]
		[DefaultValue(1)]
		public int BorderSize
		{
			get { return m_borderSize; }
			set
			{
				if (m_borderSize != value)
				{
					// Values below 1 become 1 even when BorderStyle is None; layout then ignores
					// the size because TextBoxMargin and ClientArea use 0 for that style.
					if (value < 1)
					{
						value = 1;
					}
					m_borderSize = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the border color of the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("The border color used to display the border in the control.")]
		[DefaultValue(typeof(Color), "WindowFrame")]
		public Color BorderColor
		{
			get { return m_borderColor; }
			set
			{
				if (m_borderColor != value)
				{
					// Color.Empty falls back to WindowFrame, while Color.Transparent is kept and
					// suppresses both the border line and the shadow in DrawBackground.
					if (value.IsEmpty)
					{
						value = SystemColors.WindowFrame;
					}
					m_borderColor = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the corner size for rounded border.
		/// </summary>
		[Category("Appearance")]
		[Description("The rounded border corner size used to display the border in the control.")]
		[DefaultValue(10)]
		public int BorderCornerSize
		{
			get { return m_borderCornerSize; }
			set
			{
				if (m_borderCornerSize != value)
				{
					// Negative sizes become 0; DrawBackground further caps the size at half the
					// smaller control dimension.
					if (value < 0)
					{
						value = 0;
					}
					m_borderCornerSize = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the shadow border style of the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("Indicates whether the edit control should have a border shadow.")]
		[DefaultValue(true)]
		public bool BorderShadow
		{
			get { return m_borderShadow; }
			set
			{
				if (m_borderShadow != value)
				{
					m_borderShadow = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the disabled text color.
		/// </summary>
		[Category("Appearance")]
		[Description("The color used to display text in the disabled control.")]
		[DefaultValue(typeof(Color), "GrayText")]
		public Color DisabledForeColor
		{
			get
			{
				return m_disabledForeColor;
			}
			set
			{
				if (m_disabledForeColor != value)
				{
					if (value.IsEmpty)
					{
						value = SystemColors.GrayText;
					}
					m_disabledForeColor = value;
					// Only the text uses this color, and text is not part of the cached
					// background, so a plain Invalidate is enough.
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the background opacity.
		/// </summary>
		// added to draw transparent edit controls
		[Category("Appearance")]
		[Description("The opacity between 0 and 1 of the control background.")]
		[DefaultValue(1.0)]
		public double BackgroundOpacity
		{
			get { return m_backgroundOpacity; }
			set
			{
				if (m_backgroundOpacity != value)
				{
					// Clamped to 0..1; DrawBackground turns it into an alpha byte, e.g. 0.5
					// becomes (byte)127.5 = 127.
					if (value > 1.0)
					{
						value = 1.0;
					}
					if (value < 0.0)
					{
						value = 0.0;
					}
					m_backgroundOpacity = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the background image.
		/// </summary>
		public override System.Drawing.Image BackgroundImage
		{
			get
			{
				return base.BackgroundImage;
			}
			set
			{
				if (base.BackgroundImage != value)
				{
					// Reference comparison: only assigning a different image object redraws the
					// cached background.
					base.BackgroundImage = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets how the background image is layed out.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public override ImageLayout BackgroundImageLayout
		{
			get { return base.BackgroundImageLayout; }
			set { base.BackgroundImageLayout = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether text is displayed from right to left.
		/// </summary>
		// added to support right-to-left locales
		[Category("Appearance")]
		[Description("Indicates whether the component should support right-to-left locales.")]
		[DefaultValue(false)]
		public bool RightToLeft
		{
			// Declared as bool, so it hides the inherited Control.RightToLeft enum property; all
			// layout and RTL helpers in this class read this one.
			get { return m_rightToLeft; }
			set
			{
				if (m_rightToLeft != value)
				{
					m_rightToLeft = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the first text character that is selected in the edit control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectionStart
		{
			get { return m_selStart; }
			// Goes through Select, so the value is clamped and the caret is restarted like any
			// other selection move.
			set { Select(value, SelectionLength); }
		}

		/// <summary>
		/// Gets or sets the number of characters within the text of the edit control that are selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectionLength
		{
			get { return m_selLength; }
			set { Select(SelectionStart, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating the first text character that is selected in the edit control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int RealSelectionStart
		{
			// Normalises a backwards selection: start 5 with length -3 gives 2.
			get { return SelectionStart + (SelectionLength < 0 ? SelectionLength : 0); }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("RealSelectionStart", String.Format("Value of '{0}' is not valid for 'RealSelectionStart'", value));
				}
				// Re-selects forward from the new start with the current absolute length, so a
				// backwards selection becomes a forward one.
				Select(value, RealSelectionLength);
			}
		}

		/// <summary>
		/// Gets or sets the number of characters within the text of the edit control that are selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int RealSelectionLength
		{
			// Absolute length, e.g. -3 gives 3.
			get { return Math.Abs(SelectionLength); }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("RealSelectionLength", String.Format("Value of '{0}' is not valid for 'RealSelectionLength'", value));
				}
				Select(RealSelectionStart, Math.Abs(value));
			}
		}
		/// <summary>
		/// Gets or sets a string containing the currently selected text.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedText
		{
			get
			{
				int selLength = Math.Abs(SelectionLength);
				if (selLength > 0)
				{
					int selStart = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);
					// Uses the normalised start and length so backwards selections return the same
					// substring as forward ones.
					return Text.Substring(selStart, selLength);
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				// Replaces the selection and then selects the inserted text, so reading
				// SelectedText right after setting it returns the casing-adjusted value.
				Paste(value, true);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the edit control hides selection when it loses focus.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates that the selection should be hidden when the edit control loses focus.")]
		[DefaultValue(true)]
		public bool HideSelection
		{
			get { return m_hideSelection; }
			set
			{
				if (m_hideSelection != value)
				{
					m_hideSelection = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the selection background color.
		/// </summary>
		[Category("Appearance")]
		[Description("The background color used to display selected text in the control.")]
		[DefaultValue(typeof(Color), "Highlight")]
		public Color SelectedBackColor
		{
			get { return m_selectedBackColor; }
			set
			{
				if (m_selectedBackColor != value)
				{
					if (value.IsEmpty)
					{
						value = SystemColors.Highlight;
					}
					m_selectedBackColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the selection foreground color.
		/// </summary>
		[Category("Appearance")]
		[Description("The foreground color used to display selected text in the control.")]
		[DefaultValue(typeof(Color), "HighlightText")]
		public Color SelectedForeColor
		{
			get { return m_selectedForeColor; }
			set
			{
				if (m_selectedForeColor != value)
				{
					if (value.IsEmpty)
					{
						value = SystemColors.HighlightText;
					}
					m_selectedForeColor = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Text
		/// <summary>
		/// Gets or sets the text of the edit control.
		/// </summary>
		[Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
		public override string Text
		{
			get
			{
				// The base may hold null (the setter stores null for empty text); callers always
				// get a non-null string.
				return base.Text ?? string.Empty;
			}
			set
			{
				if (base.Text != value)
				{
					// Empty input collapses the selection against an empty string first, e.g.
					// start 3 length 2 becomes 0 and 0, and then stores null.
					if (string.IsNullOrEmpty(value))
					{
						EnsureSelection(string.Empty, SelectionStart, SelectionLength);
						base.Text = null;
					}
					else
					{
						// Casing may return null, e.g. in Numeric mode for "12a"; the text then
						// stays unchanged, but the control still repaints.
						value = ApplyCharacterCasing(value);

						if (!string.IsNullOrEmpty(value))
						{
							if (!Multiline)
							{
								// Single-line controls drop all CR and LF characters, so
								// "ab\r\ncd" is stored as "abcd".
								value = value.Replace("\r", "").Replace("\n", "");
							}
							// The selection is clamped against the new string before it is stored,
							// so no later reader can see a selection past the end of the text.
							EnsureSelection(value, SelectionStart, SelectionLength);
							base.Text = value;
						}
					}
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the text that is displayed.
		/// </summary>
		protected virtual string DisplayText
		{
			get
			{
				char passwordChar = PasswordChar;
				// Multiline masking keeps CR and LF so line breaks still split lines: "ab\r\nc"
				// with '*' becomes "**\r\n*". Single-line masking is a run of the mask character
				// of equal length.
				if (Multiline && passwordChar != '\0')
				{
					StringBuilder password = new StringBuilder();
					string text = Text;
					for (int i = 0; i < text.Length; ++i)
					{
						char currentChar = text[i];
						if (currentChar == '\n' || currentChar == '\r')
						{
							password.Append(currentChar);
						}
						else
						{
							password.Append(passwordChar);
						}
					}
					return password.ToString();
				}
				else if (passwordChar != '\0')
				{
					return new string(passwordChar, Text.Length);
				}
				return Text;
			}
		}

		/// <summary>
		/// Gets or sets the default text of the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("The default text contained in the control when the Text is empty.")]
		[DefaultValue("")]
		public virtual string DefaultText
		{
			get { return m_defaultText ?? string.Empty; }
			set
			{
				if (m_defaultText != value)
				{
					// Empty input is stored as null, and line breaks are removed so the
					// placeholder is always a single line; the getter turns null back into an
					// empty string.
					value = string.IsNullOrEmpty(value) ? null : value.Replace("\r", "").Replace("\n", "");
					m_defaultText = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the default text is visible or hidden.
		/// </summary>
		[Category("Appearance")]
		[Description("Determines whether the default text is visible or hidden.")]
		public TouchTextBoxDefaultTextVisibleMode DefaultTextVisibleMode
		{
			get { return m_defaultTextVisibleMode; }
			set
			{
				if (m_defaultTextVisibleMode != value)
				{
					m_defaultTextVisibleMode = value;
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Determines whether this instance should be serialized.
		/// </summary>
		protected virtual bool ShouldSerializeDefaultTextVisibleMode()
		{
			// UnlessFocused is the constructor default, so only other modes are serialized.
			return DefaultTextVisibleMode != TouchTextBoxDefaultTextVisibleMode.UnlessFocused;
		}
		/// <summary>
		/// Resets the <see cref="DefaultTextVisibleMode"/> to its default value.
		/// </summary>
		public virtual void ResetDefaultTextVisibleMode()
		{
			DefaultTextVisibleMode = TouchTextBoxDefaultTextVisibleMode.UnlessFocused;
		}

		/// <summary>
		/// Gets or sets the default text color.
		/// </summary>
		[Category("Appearance")]
		[Description("The color used to display default text in the control.")]
		[DefaultValue(typeof(Color), "GrayText")]
		public Color DefaultTextColor
		{
			get
			{
				return m_defaultTextColor;
			}
			set
			{
				if (m_defaultTextColor != value)
				{
					if (value.IsEmpty)
					{
						value = SystemColors.GrayText;
					}
					m_defaultTextColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the deafult text font.
		/// </summary>
		[Category("Appearance")]
		[Description("The font used to display default text in the control.")]
		[DefaultValue(typeof(Font), "Microsoft Sans Serif, 8.25pt, style=Italic")]
		public Font DefaultTextFont
		{
			get { return m_defaultTextFont; }
			set
			{
				if (m_defaultTextFont != value)
				{
					if (value == null)
					{
						// Setting null rebuilds the italic placeholder font from the current
						// control font.
						value = new Font(Font.Name, Font.Size, System.Drawing.FontStyle.Italic);
					}
					m_defaultTextFont = value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Caret
		/// <summary>
		/// Gets or sets the width, in pixels, of the caret in the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("The width, in pixels, of the caret in the edit control.")]
		[DefaultValue(2)]
		public int CaretWidth
		{
			get { return m_caretWidth; }
			// No repaint is triggered here; the new width appears on the next caret blink or
			// invalidation.
			set { m_caretWidth = value; }
		}

		/// <summary>
		/// Gets or sets the color of the caret in the edit control.
		/// </summary>
		[Category("Appearance")]
		[Description("The color of the caret in the edit control.")]
		[DefaultValue(typeof(Color), "WindowText")]
		public Color CaretColor
		{
			get { return m_caretColor; }
			set { m_caretColor = value; }
		}
		#endregion

		#region Input properties
		/// <summary>
		/// Gets or sets the cursor that is displayed when the mouse pointer is over the edit control.
		/// </summary>
		[DefaultValue(typeof(Cursor), "IBeam")]
		public override Cursor Cursor
		{
			get
			{
				return base.Cursor;
			}
			set
			{
				base.Cursor = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating wether the text in the edit control can span 
		/// more than one line (true) or if it is contained on a single line (false).
		/// </summary>
		[Category("Behavior")]
		[Description("Controls whether the text of the edit control can span more than one line.")]
		[DefaultValue(false)]
		public bool Multiline
		{
			get { return m_multiline; }
			set
			{
				if (m_multiline != value)
				{
					// Existing text is not reprocessed here; only later Text assignments strip
					// line breaks in single-line mode.
					m_multiline = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if lines are automatically wordwrapped for multiline edit controls.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates if lines are automatically word-wrapped for multiline edit controls.")]
		[DefaultValue(true)]
		public bool WordWrap
		{
			get { return m_wordWrap; }
			set
			{
				if (m_wordWrap != value)
				{
					m_wordWrap = value;
					// Turning wrapping on or off changes which line the caret is on and whether
					// horizontal scrolling applies, so the scroll offset is recomputed before
					// repainting.
					ScrollToCaret();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how text is aligned for edit controls.
		/// </summary>
		[Category("Appearance")]
		[Description("Indicated how the text should be aligned for edit controls.")]
		[DefaultValue(HorizontalAlignment.Left)]
		public HorizontalAlignment TextAlign
		{
			get { return m_textAlign; }
			set
			{
				if (m_textAlign != value)
				{
					m_textAlign = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the character to use for password input.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates the character to display for passwrod input.")]
		[DefaultValue('\0')]
		public char PasswordChar
		{
			get { return m_passwordChar; }
			set
			{
				if (m_passwordChar != value)
				{
					m_passwordChar = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the edit control is read only.
		/// </summary>
		[Category("Behavior")]
		[Description("Controls whether the text in the edit control can be changed or not.")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return m_readOnly; }
			set
			{
				if (m_readOnly != value)
				{
					m_readOnly = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of characters that can be entered into the edit control.
		/// </summary>
		[Category("Behavior")]
		[Description("Specifies the maximum number of characters that can be entered into the edit control.")]
		[DefaultValue(32767)]
		public int MaxLength
		{
			get { return m_maxLength; }
			set
			{
				if (m_maxLength != value)
				{
					m_maxLength = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets wheter the character casing is forced by the edit control.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates if all characters should be left alone, converted to uppercase or lowercase, or restricted to numeric.")]
		public TouchTextBoxCharacterCasing CharacterCasing
		{
			get { return m_characterCasing; }
			set
			{
				if (m_characterCasing != value)
				{
					m_characterCasing = value;
					// Reapplies casing to the existing text; in Numeric mode any non-digit makes
					// ApplyCharacterCasing return null, so the current text is cleared.
					Text = ApplyCharacterCasing(Text);
				}
			}
		}
		/// <summary>
		/// Determines whether this instance should be serialized.
		/// </summary>
		protected virtual bool ShouldSerializeCharacterCasing()
		{
			return CharacterCasing != TouchTextBoxCharacterCasing.Normal;
		}
		/// <summary>
		/// Resets the <see cref="CharacterCasing"/> to its default value.
		/// </summary>
		protected virtual void ResetCharacterCasing()
		{
			CharacterCasing = TouchTextBoxCharacterCasing.Normal;
		}

		/// <summary>
		/// Gets or sets a value indicating if a return character is accepted as input for multiline edit controls.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates if return characters are accepted as input for multiline edit controls.")]
		[DefaultValue(true)]
		public bool AcceptsReturn
		{
			get { return m_acceptsReturn; }
			set
			{
				if (m_acceptsReturn != value)
				{
					m_acceptsReturn = value;
				}
			}
		}
		#endregion

		#region Buttons
		/// <summary>
		/// Gets a collection containing the TouchTextBoxButtons that are shown is edit control.
		/// </summary>
		[Category("Behavior")]
		[Description("The collection of TouchTextBoxButtons that are shown in edit control.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TouchTextBoxButtonCollection Buttons
		{
			get
			{
				return m_buttons;
			}
		}
		/// <summary>
		/// Gets or sets the space between buttons.
		/// </summary>
		[Category("Behavior")]
		[Description("The space between buttons.")]
		[DefaultValue(5)]
		public int ButtonSpace
		{
			get { return m_buttonSpace; }
			set
			{
				if (m_buttonSpace != value)
				{
					// Button gaps are clamped at 0 and, like the buttons themselves, live in the
					// cached background.
					if (value < 0)
					{
						value = 0;
					}
					m_buttonSpace = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the space between buttons and text.
		/// </summary>
		[Category("Behavior")]
		[Description("The space between buttons and text.")]
		[DefaultValue(5)]
		public int ButtonTextSpace
		{
			get { return m_buttonTextSpace; }
			set
			{
				if (m_buttonTextSpace != value)
				{
					if (value < 0)
					{
						value = 0;
					}
					m_buttonTextSpace = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the accept button of the edit control.
		/// </summary>
		/// <remarks>If this is set, the button is 'clicked' 
		/// whenever the user presses the 'ENTER' key.</remarks>
		[Category("Behavior")]
		[Description("The accept button of the edit control.If this is set, the button is 'clicked' whenever the user presses the 'ENTER' key.")]
		public TouchTextBoxButton AcceptButton
		{
			get { return m_acceptButton; }
			set
			{
				if (m_acceptButton != value)
				{
					// EnterKey clicks this button; in multiline mode AcceptsReturn and the Ctrl
					// key decide between clicking it and inserting a line break.
					m_acceptButton = value;
				}
			}
		}
		/// <summary>
		/// Determines whether this instance should be serialized.
		/// </summary>
		protected virtual bool ShouldSerializeAcceptButton()
		{
			return AcceptButton != null;
		}
		/// <summary>
		/// Resets the <see cref="AcceptButton"/> to its default value.
		/// </summary>
		public virtual void ResetAcceptButton()
		{
			AcceptButton = null;
		}

		#endregion

		#region TextSelection and TextBox
		/// <summary>
		/// Gets or sets space between borders and context.
		/// </summary>
		[Category("Behavior")]
		[Description("The space between borders and content.")]
		[DefaultValue(typeof(Rectangle), "5,2,5,2")]
		public Rectangle ContentMargin
		{
			get { return m_textBoxMargin; }
			set
			{
				if (m_textBoxMargin != value)
				{
					// No clamping is applied; large margins can leave TextBoxMargin with zero or
					// negative width or height.
					m_textBoxMargin = value;
					SetBackgroundDirty();
				}
			}
		}

		/// <summary>
		/// Gets or sets the text selection mode.
		/// </summary>
		[Category("Behavior")]
		[Description("The input text selection mode.")]
		public TouchTextBoxSelectionMode TextSelectionMode
		{
			get { return m_textSelectionMode; }
			set
			{
				if (m_textSelectionMode != value)
				{
					// Checked by the key, mouse and double-click handlers: only Always lets Shift
					// moves, drags, Ctrl+A and double clicks create a selection.
					m_textSelectionMode = value;
				}
			}
		}
		/// <summary>
		/// Determines whether this instance should be serialized.
		/// </summary>
		protected virtual bool ShouldSerializeTextSelectionMode()
		{
			return TextSelectionMode != TouchTextBoxSelectionMode.Always;
		}
		/// <summary>
		/// Resets the <see cref="TextSelectionMode"/> to its default value.
		/// </summary>
		public virtual void ResetAcceptTextSelectionMode()
		{
			TextSelectionMode = TouchTextBoxSelectionMode.Always;
		}
		#endregion

		#region Internal properties
		private Rectangle TextBoxMargin
		{
			get
			{
				int bsize = (BorderStyle == RenvarenBorderStyle.None) ? 0 : m_borderSize;
				// Turns the four margins plus border into the inner content rectangle. Example for
				// 100 x 20, margins (5,2,5,2), border 1: X 6, Y 3, width 100-5-5-2 = 88, height
				// 20-2-2-2 = 14.
				return new Rectangle(m_textBoxMargin.X + bsize,
					m_textBoxMargin.Y + bsize,
					Width - m_textBoxMargin.X - m_textBoxMargin.Width - 2 * bsize,
					Height - m_textBoxMargin.Y - m_textBoxMargin.Height - 2 * bsize);
			}
		}

		private Rectangle ClientArea
		{
			get
			{
				// Client area inside the border, used as the target rectangle for the background
				// image.
				Rectangle rect = ClientRectangle;
				if (BorderStyle != RenvarenBorderStyle.None)
				{
					rect.Inflate(-m_borderSize, -m_borderSize);
				}
				return rect;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Selects all the text contained in the edit control.
		/// </summary>
		public void SelectAll()
		{
			Select(0, Text.Length);
		}

		/// <summary>
		/// Selects a span of characters.
		/// </summary>
		public void Select(int selStart, int selLength)
		{
			// EnsureSelection returns false for an unchanged selection, which avoids needless
			// repaints and caret restarts.
			if (EnsureSelection(Text, selStart, selLength))
			{
				if (Focused)
				{
					m_caretVisible = true;
					// Disabling and then enabling the timer restarts its interval, so the freshly
					// shown caret stays visible a full 500 ms after each move.
					m_caretTimer.Enabled = false;
					m_caretTimer.Enabled = true;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Replaces the current selection with the contents of a string.
		/// </summary>
		public void Paste()
		{
			IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
			// Only clipboard data that can be read as a string is pasted; anything else is
			// ignored.
			if (data != null && data.GetDataPresent(typeof(string)))
			{
				Paste(Convert.ToString(data.GetData(typeof(string))));
			}
		}

		/// <summary>
		/// Replaces the selected text in the edit control with the specified string.
		/// </summary>
		/// <param name="str"></param>
		public void Paste(string str)
		{
			Paste(str, false);
		}

		/// <summary>
		/// Replaces the selected text in the edit control with the specified string.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="selectStr">If true it selects only the inserted sequence of characters.</param>
		public void Paste(string str, bool selectStr)
		{
			// An existing selection is removed first, which collapses it to its start. Pasting an
			// empty string, or one that casing rejects, therefore still deletes the selection.
			if (Math.Abs(SelectionLength) > 0)
			{
				Delete();
			}

			str = ApplyCharacterCasing(str);

			if (string.IsNullOrEmpty(str))
			{
				return;
			}

			int selStart = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);

			// Same fallback as the constructor default when MaxLength is zero or negative.
			int maxLength = (MaxLength > 0) ? MaxLength : 32767;

			if (Text.Length < maxLength)
			{
				// Inserts only what fits. Example: MaxLength 10, text length 8, pasting "abcd"
				// inserts "ab". A full text inserts nothing.
				int canInputLength = maxLength - Text.Length;
				canInputLength = (canInputLength < str.Length) ? canInputLength : str.Length;

				Text = Text.Insert(selStart, str.Substring(0, canInputLength));
				// Either puts the caret after the inserted text or selects exactly the inserted
				// characters.
				Select(selStart + (selectStr ? 0 : canInputLength), selectStr ? canInputLength : 0);
			}
		}
		#endregion

		#region Background methods
		/// <summary>
		/// Used for every change that alters border, buttons, opacity or layout; text-only changes
		/// call Invalidate directly because text is drawn over the cached background.
		/// </summary>
		private void SetBackgroundDirty()
		{
			m_backgroundDirty = true;
			Invalidate();
		}
		#endregion

		#region General methods
		private bool IsDefaultText(string text)
		{
			// The placeholder shows only when the text is empty, and then either when unfocused or
			// in UnlessEditing mode, which keeps it visible while focused.
			return string.IsNullOrEmpty(text) && (!Focused || DefaultTextVisibleMode == TouchTextBoxDefaultTextVisibleMode.UnlessEditing);
		}
		/// <summary>
		/// Clamps a requested selection to the given text and stores it, returning true only when
		/// the stored values changed. It does not repaint; callers do. The text is passed in so the
		/// Text setter can validate against the new string before storing it.
		/// </summary>
		private bool EnsureSelection(string text, int selStart, int selLength)
		{
			if (selStart < 0)
			{
				selStart = 0;
			}
			else if (selStart > text.Length)
			{
				selStart = text.Length;
			}
			else if (Multiline && !m_textDisplayRectangle.IsEmpty)
			{
				int oldStart = m_selStart + m_selLength;
				int newStart = selStart + selLength;
				using (Graphics gr = CreateGraphics())
				{
					bool isDefaultText = false;
					// This creates a Graphics and wraps the whole text on each call, so every
					// selection change in multiline mode costs a full wrap. The wrap width is
					// unlimited when WordWrap is off.
					DrawTextHelper.WrapTextData wrap = DrawTextHelper.WrapText(gr, text, Font, WordWrap ? m_textDisplayRectangle.Width : Int32.MaxValue, isDefaultText, null);
					int lineCount = wrap.Lines.Length;
					int index = -1;
					for (int i = 0; i < lineCount; ++i)
					{
						DrawTextHelper.DrawLineData line = wrap.Lines[i];
						// index is the end of the previous line. Example: a line ends at 2 and the
						// next starts at 4, so a caret end of 3 is nudged to 4 when moving forward
						// or to 2 when moving backward.
						if (index >= 0 && newStart > index && newStart < line.Index)
						{
							// With no selection the caret itself moves; with a selection the
							// length is nudged so the anchor stays put.
							if (selLength == 0)
							{
								if (oldStart < newStart)
								{
									selStart += 1;
								}
								else
								{
									selStart -= 1;
								}
							}
							else if (oldStart < newStart)
							{
								selLength += 1;
							}
							else
							{
								selLength -= 1;
							}
							break;
						}
						index = line.Index + line.Length;
					}
				}
			}

			// Keeps the selection end within 0..length: for length 5, Select(3, 4) stores length 2
			// and Select(3, -5) stores length -3.
			if (selStart + selLength > text.Length)
			{
				selLength = text.Length - selStart;
			}
			else if (selStart + selLength < 0)
			{
				selLength = -selStart;
			}

			if (m_selStart != selStart || m_selLength != selLength)
			{
				m_selStart = selStart;
				m_selLength = selLength;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Indicates whether a specified key is a regular input key that the control should process.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Arrow keys (plain or with Shift) would otherwise be taken by the form for focus
			// navigation; claiming them routes them to OnKeyDown.
			switch (keyData)
			{
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
				case Keys.Shift | Keys.Left:
				case Keys.Shift | Keys.Up:
				case Keys.Shift | Keys.Right:
				case Keys.Shift | Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		private void DrawBorderShadow(Graphics gr)
		{
			if (m_borderColor != Color.Transparent)
			{
				// Draws one-pixel lines downward from just below the top border, each fainter than
				// the last, blended with the border color.
				Rectangle borderShadow = new Rectangle(0, m_borderSize, ClientSize.Width, 1);
				int alphaCount = m_borderSize * 2;
				// Fade step per line. With border 1: 2 lines, step 64, alphas 127 then 63. With
				// border 2: 4 lines, step 32, alphas 127, 95, 63, 31.
				int ca = 256 / (alphaCount * 2);
				int alpha = 0;
				for (int i = 0; i < alphaCount; ++i)
				{
					alpha = 255 - (i + alphaCount) * ca;

					Color color = ColorEx.FromArgb(alpha,
						m_borderColor.R,
						m_borderColor.G,
						m_borderColor.B);

					GraphicsEx.BlendRectangle(gr, borderShadow, color);
					++borderShadow.Y;
				}
			}
		}

		/// <summary>
		/// Renders background, image, buttons, shadow and border, into the shared back buffer when
		/// one exists. When nothing relevant has changed, the cached image is copied instead of
		/// being redrawn.
		/// </summary>
		private void DrawBackground(Graphics graphics)
		{
			bool isTransparent = (BackColor == Color.Transparent);
			// A transparent control uses its parent's back color for comparisons and fills.
			Color backColor = (isTransparent && Parent != null) ? Parent.BackColor : BackColor;

			if (m_lastBackColor != backColor)
			{
				m_backgroundDirty = true;
			}

			if (Bounds != m_lastBackgroundBounds)
			{
				m_backgroundDirty = true;
			}

			// Must run before DrawButtons: it updates each button's Visible flag, which both
			// drawing and hit-testing read. A visibility flip also has to invalidate the cache.
			if (ComputeButtonsVisibility())
			{
				m_backgroundDirty = true;
			}

			// The buffer is shared under a fixed name; it is reused only when it reports itself
			// valid for this control.
			BackBuffer backbuffer = BackBufferManager.GetBackBuffer("TempBuffer");

			bool drawFromBuffer = ((m_backgroundDirty == false) && (backbuffer != null) && backbuffer.IsValid(this));

			// Remembered before drawing so the next paint compares against this render.
			m_lastBackColor = backColor;
			m_lastBackgroundBounds = Bounds;

			if (!drawFromBuffer)
			{
				// Without a back buffer, everything is drawn straight onto the paint Graphics.
				Graphics gr = backbuffer != null ? backbuffer.GetGraphics(this) : graphics;

				byte alpha = (byte)(BackgroundOpacity * 0xFF);

				int borderCornerSize = BorderCornerSize;
				int smallerSize = Math.Min(Width, Height);

				// Caps the rounding so the corners never overlap: a 100 x 20 control allows at
				// most 10.
				if (borderCornerSize > smallerSize / 2)
				{
					borderCornerSize = smallerSize / 2;
				}

				// Anything see-through (transparent, partial opacity) and rounded corners first
				// need what lies behind the control. A parent implementing IDrawBackground
				// supplies it; otherwise the parent color is used.
				if (isTransparent || alpha != 0xFF || BorderStyle == RenvarenBorderStyle.RoundedEx)
				{
					IDrawBackground drawBackground = Parent as IDrawBackground;
					if (drawBackground != null)
					{
						drawBackground.DrawBackground(gr, Bounds);
					}
					else
					{
						gr.Clear(Parent != null ? Parent.BackColor : this.BackColor);
					}
				}
				else
				{
					gr.Clear(backColor);
				}

				// A blended fill is needed only for partial opacity on a real color; full opacity
				// was already handled by Clear or, for RoundedEx, by the filled rounded rectangle.
				bool drawBg = (!isTransparent && alpha != 0x00 && alpha != 0xFF);

				// A pen of width w is centred on its line, so insetting by w/2 keeps the whole
				// stroke inside the client area; border 3 gives offset 1.
				int offset = m_borderSize / 2;
				if (offset < 0)
				{
					offset = 0;
				}
				int adjust = 0;

				Image image = BackgroundImage;
				Rectangle imgBound = image == null ? Rectangle.Empty : new Rectangle(0, 0, image.Width, image.Height);
				switch (BorderStyle)
				{
					case RenvarenBorderStyle.None:
						if (drawBg)
						{
							GraphicsEx.BlendRectangle(gr, ClientRectangle, ColorEx.FromColor(alpha, backColor));
						}

						if (image != null)
						{
							GraphicsEx.DrawImageEx(gr, image, ClientArea, imgBound);
						}

						// Buttons are part of the cached background, so any change to a button
						// must go through SetBackgroundDirty to become visible.
						DrawButtons(gr, true);
						break;
					default:
						if (drawBg)
						{
							GraphicsEx.BlendRectangle(gr, ClientRectangle, ColorEx.FromColor(alpha, backColor));
						}

						if (image != null)
						{
							GraphicsEx.DrawImageEx(gr, image, ClientArea, imgBound);
						}

						DrawButtons(gr, true);

						if (m_borderShadow)
						{
							DrawBorderShadow(gr);
						}

						if (m_borderColor != Color.Transparent)
						{
							using (Pen borderPen = new Pen(m_borderColor, m_borderSize))
							{
								// Example for width 100 and border 1: offset 0, rectangle width
								// 99, so the stroke covers pixels 0 through 99.
								gr.DrawRectangle(borderPen, offset, offset, ClientSize.Width - adjust - m_borderSize, ClientSize.Height - adjust - m_borderSize);
							}
						}
						break;
					case RenvarenBorderStyle.RoundedEx:
						if (!isTransparent && alpha == 0xFF)
						{
							using (Brush bg = new SolidBrush(backColor))
							{
								GraphicsEx.FillRoundedRectangle(gr, bg, 0, 0, Width, Height, borderCornerSize, RoundedCornerStyles.All);
							}
						}

						// Fill, image, buttons and shadow are clipped to the rounded shape; the
						// border is drawn after ResetClip so its stroke is not cut off.
						using (Region clipRegion = GraphicsEx.RoundedRegion(0, 0, Width, Height, borderCornerSize, RoundedCornerStyles.All))
						{
							gr.Clip = clipRegion;

							if (m_borderShadow || drawBg)
							{
								if (drawBg)
								{
									GraphicsEx.BlendRectangle(gr, ClientRectangle, ColorEx.FromColor(alpha, backColor));
								}

								if (image != null)
								{
									GraphicsEx.DrawImageEx(gr, image, ClientArea, imgBound);
								}

								DrawButtons(gr, true);

								if (m_borderShadow)
								{
									DrawBorderShadow(gr);
								}
							}
							else
							{
								if (image != null)
								{
									GraphicsEx.DrawImageEx(gr, image, ClientArea, imgBound);
								}

								DrawButtons(gr, true);
							}

							gr.ResetClip();
						}

						if (m_borderColor != Color.Transparent)
						{
							using (Pen borderPen = new Pen(m_borderColor, m_borderSize))
							{
								GraphicsEx.DrawRoundedRectangle(gr, borderPen, offset, offset, ClientSize.Width - m_borderSize + 1, ClientSize.Height - m_borderSize + 1, borderCornerSize, RoundedCornerStyles.All);
							}
						}
						break;
				}
			}

			if (backbuffer != null)
			{
				// Whether freshly drawn or cached, the buffer image is what reaches the screen.
				graphics.DrawImage(backbuffer.GetImage(this), 0, 0);
			}

			// Cleared only after a full render or copy; property setters set it again through
			// SetBackgroundDirty.
			m_backgroundDirty = false;
		}

		private bool ComputeButtonsVisibility()
		{
			// Visibility depends only on whether the real text is empty, not on focus or the
			// placeholder.
			bool isEmpty = string.IsNullOrEmpty(Text);
			bool buttonsChanged = false;
			foreach (TouchTextBoxButton button in m_buttons)
			{
				// Never always hides a button; WhileEditing hides it while the text is empty;
				// UnlessEditing hides it once text exists. Every other mode shows it.
				if ((button.VisibleMode == TouchTextBoxButtonVisibleMode.Never) ||
					(button.VisibleMode == TouchTextBoxButtonVisibleMode.WhileEditing && isEmpty) ||
					(button.VisibleMode == TouchTextBoxButtonVisibleMode.UnlessEditing && !isEmpty))
				{
					// Accumulates whether any button flipped, so the caller can force a background
					// redraw.
					buttonsChanged |= button.Visible;
					button.Visible = false;
				}
				else
				{
					buttonsChanged |= !button.Visible;
					button.Visible = true;
				}
			}
			return buttonsChanged;
		}

		/// <summary>
		/// Must lay buttons out exactly as DrawButtons does, or clicks would hit different areas
		/// than the ones drawn. Left-aligned buttons stack rightward from the left edge in
		/// collection order, the others leftward from the right edge.
		/// </summary>
		private TouchTextBoxButton GetButtonFromPoint(int x, int y, out Rectangle buttonBounds)
		{
			Rectangle noButtonsBounds = TextBoxMargin;
			foreach (TouchTextBoxButton button in Buttons)
			{
				if (button.Visible)
				{
					// Each button is centred vertically in the content rectangle.
					int offY = (noButtonsBounds.Height - button.Size.Height) / 2;
					Rectangle curButtonBounds;
					if (button.Alignment == TouchTextBoxButtonAlignment.Left)
					{
						curButtonBounds = new Rectangle(noButtonsBounds.X, noButtonsBounds.Y + offY, button.Size.Width, button.Size.Height);
						int offX = curButtonBounds.Width + m_buttonSpace;
						// Example: content X 6 width 88, a 16 px left button takes 6..22, leaving
						// X 27 and width 67 (16 + 5 spacing).
						noButtonsBounds.X += offX;
						noButtonsBounds.Width -= offX;
					}
					else
					{
						curButtonBounds = new Rectangle(noButtonsBounds.X + noButtonsBounds.Width - button.Size.Width, noButtonsBounds.Y + offY, button.Size.Width, button.Size.Height);
						int offX = curButtonBounds.Width + m_buttonSpace;
						noButtonsBounds.Width -= offX;
					}

					if (curButtonBounds.Contains(x, y))
					{
						buttonBounds = curButtonBounds;
						return button;
					}
				}
			}
			buttonBounds = Rectangle.Empty;
			return null;
		}

		/// <summary>
		/// Lays out visible buttons and returns the rectangle left for text. With draw set to false
		/// it only measures, which OnPaint uses to find the text area.
		/// </summary>
		private Rectangle DrawButtons(Graphics gr, bool draw)
		{
			bool leftAlignment = false;
			bool rightAlignment = false;
			Rectangle noButtonsBounds = TextBoxMargin;
			foreach (TouchTextBoxButton button in m_buttons)
			{
				if (button.Visible)
				{
					int offY = (noButtonsBounds.Height - button.Size.Height) / 2;
					Rectangle curButtonBounds;
					if (button.Alignment == TouchTextBoxButtonAlignment.Left)
					{
						curButtonBounds = new Rectangle(noButtonsBounds.X, noButtonsBounds.Y + offY, button.Size.Width, button.Size.Height);
						int offX = curButtonBounds.Width + m_buttonSpace;
						noButtonsBounds.X += offX;
						noButtonsBounds.Width -= offX;
						leftAlignment = true;
					}
					else
					{
						curButtonBounds = new Rectangle(noButtonsBounds.X + noButtonsBounds.Width - button.Size.Width, noButtonsBounds.Y + offY, button.Size.Width, button.Size.Height);
						int offX = curButtonBounds.Width + m_buttonSpace;
						noButtonsBounds.Width -= offX;
						rightAlignment = true;
					}
					if (draw)
					{
						// Clips each button to its own bounds intersected with the current clip
						// (such as the rounded region), then restores the previous clip.
						Region prevRegion = gr.Clip;
						using (Region buttonRegion = new Region(curButtonBounds))
						{
							buttonRegion.Intersect(prevRegion);
							gr.Clip = buttonRegion;
							button.Draw(gr, curButtonBounds);
							gr.Clip = prevRegion;
						}
					}
				}
			}
			// The loop left one ButtonSpace after the last button on each occupied side; this
			// swaps it for ButtonTextSpace. With ButtonSpace 5 and ButtonTextSpace 8, the text
			// moves 3 px further.
			if (leftAlignment)
			{
				noButtonsBounds.X += m_buttonTextSpace - m_buttonSpace;
				noButtonsBounds.Width -= m_buttonTextSpace - m_buttonSpace;
			}
			if (rightAlignment)
			{
				noButtonsBounds.Width -= m_buttonTextSpace - m_buttonSpace;
			}
			return noButtonsBounds;
		}
		#endregion

		#region Painting methods
		/// <summary>
		/// Processes the paint event.
		/// </summary>
		/// <param name="e">The paint event arguments.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Ensure no flickering occurs
		}

		/// <summary>
		/// Processes the paint event.
		/// </summary>
		/// <param name="e">The paint event arguments.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Paint order matters: the background first (it also updates button visibility), then
			// the measured text rectangle, then text, then the caret on top.
			BackBuffer backbuffer = null;
			Graphics gr = e.Graphics;

			DrawBackground(gr);

			Rectangle textRect = DrawButtons(gr, false);

			string text = DisplayText;

			// The placeholder replaces the text only when the text is empty; its own font and
			// color are used unless the control is disabled.
			bool isDefaultText = IsDefaultText(text);
			if (isDefaultText)
			{
				text = DefaultText;
			}

			Font font = isDefaultText ? DefaultTextFont : Font;

			// When disabled, DisabledForeColor wins over both normal and placeholder colors.
			Color foreColor = Enabled ? (isDefaultText ? DefaultTextColor : ForeColor) : DisabledForeColor;
			// Signed selection end, which is the caret position.
			int selectionEnd = SelectionStart + SelectionLength;
			using (Region clipRegion = new Region(textRect))
			{
				gr.Clip = clipRegion;

				// Stored during paint so input handling and scrolling later work in the same
				// geometry the user sees.
				m_textDisplayRectangle = textRect;
				if (Multiline)
				{
					DrawMultiLine(gr, text, font, foreColor, textRect, isDefaultText);
				}
				else
				{
					DrawSingleLine(gr, text, font, foreColor, textRect, isDefaultText);
				}

				gr.ResetClip();
			}

			if (m_caretVisible)
			{
				// The caret is positioned in the real display text, not the placeholder, so with
				// an empty text it sits at the start.
				DrawCaret(gr, DisplayText, font, textRect, selectionEnd);
			}

			if (backbuffer != null)
			{
				e.Graphics.DrawImage(backbuffer.GetImage(this), 0, 0);
			}

			base.OnPaint(e);
		}

		/// <summary>
		/// Draws the caret at character position selectionEnd, using the same wrapping, alignment
		/// and scroll offset as the text drawing.
		/// </summary>
		private void DrawCaret(Graphics gr, string text, Font font, Rectangle rect, int selectionEnd)
		{
			if (Multiline)
			{
				bool isDefaultText = false;
				DrawTextHelper.WrapTextData wrap = DrawTextHelper.WrapText(gr, text, font, WordWrap ? rect.Width : Int32.MaxValue, isDefaultText, null);
				int newIndex = 0;
				int caretIndent = 0;
				int lineCount = wrap.Lines.Length;
				for (int i = 0; i < lineCount; ++i)
				{
					DrawTextHelper.DrawLineData line = wrap.Lines[i];
					// Offset of the caret within this line; negative means the caret lies before
					// this line's start.
					int index = selectionEnd - line.Index;

					if (!isDefaultText || index >= 0)
					{
						bool wrapLine = false;
						// A caret before this line's start, just after a wrapped line, belongs at
						// the end of that previous line; the rectangle is moved back up one line.
						if (index < 0 && i - 1 >= 0 && wrap.Lines[i - 1].Wrap)
						{
							line = wrap.Lines[i - 1];
							index = selectionEnd - line.Index;
							rect.Y -= wrap.LineHeight;
							wrapLine = true;
						}

						// The caret is on this line if it is inside the line, or at the end of a
						// line that ends without wrapping. At the end of a wrapped line it moves
						// to the start of the next line instead.
						if (index < line.Length || (!line.Wrap && index == line.Length) || wrapLine)
						{
							string substr = text.Substring(line.Index, index);
							newIndex = DrawTextHelper.MeasureString(gr, substr, font).Width;
							// The line width is kept for alignment: for Right, the indent is the
							// rectangle width minus the line width; for Center, half of that.
							caretIndent = line.Width;
							break;
						}
					}

					if (i < lineCount - 1)
					{
						rect.Y += wrap.LineHeight;
					}
				}

				if (RTLAwareTextAlign != HorizontalAlignment.Left)
				{
					int indent = rect.Width - caretIndent;
					if (RTLAwareTextAlign == HorizontalAlignment.Center)
					{
						indent /= 2;
					}
					rect.X += indent;
				}

				using (Brush brush = new SolidBrush(m_caretColor))
				{
					// The caret is drawn one pixel left of the measured position so it straddles
					// the character boundary.
					rect.X += newIndex - 1 + m_textScrollPosition.X;
					rect.Y += m_textScrollPosition.Y;
					rect.Height = wrap.LineHeight;
					rect.Width = CaretWidth;
					gr.FillRectangle(brush, rect);
				}
			}
			else
			{
				// An empty text is measured as "X" so the caret still gets the height of one text
				// line.
				Size textSize = DrawTextHelper.MeasureString(gr, string.IsNullOrEmpty(text) ? "X" : text, font);
				int width = (!string.IsNullOrEmpty(text)) ? textSize.Width : 0;
				int height = textSize.Height;
				// Width is capped at the text area, matching DrawSingleLine, so the alignment
				// indent is the same for caret and text.
				if (width > rect.Width)
				{
					width = rect.Width;
				}

				if (RTLAwareTextAlign != HorizontalAlignment.Left)
				{
					int indent = rect.Width - width;
					if (RTLAwareTextAlign == HorizontalAlignment.Center)
					{
						indent /= 2;
					}
					rect.X += indent;
				}
				rect.X += m_textScrollPosition.X;
				rect.Width = CaretWidth;
				rect.Y += (rect.Height - height) / 2;
				rect.Height = height;

				// Keeps Substring in range when the caret index is past the display text.
				if (selectionEnd > text.Length)
				{
					selectionEnd = text.Length;
				}


				int curWidth = 0;
				if (!RightToLeft)
				{
				string substr = text.Substring(0, selectionEnd);
				curWidth = DrawTextHelper.MeasureString(gr, substr, font).Width;
				}
				else
				{
                    // In RTL mode the caret x is the full text width minus RTLMeasureCharPos, the
                    // distance measured from the right edge.
                    curWidth = DrawTextHelper.MeasureString(gr, text, font).Width;
                    curWidth -= RTLMeasureCharPos(gr, text, font, selectionEnd);
				}

				using (Brush brush = new SolidBrush(m_caretColor))
				{
					rect.X += curWidth - 1;
					gr.FillRectangle(brush, rect);
				}
			}
		}

		/// <summary>
		/// Draws one line of text vertically centred in rect, aligned and scrolled horizontally;
		/// when a selection should show, the text is drawn in pieces with the selected part
		/// highlighted.
		/// </summary>
		private void DrawSingleLine(Graphics gr, string text, Font font, Color foreColor, Rectangle rect, bool isDefaultText)
		{
			using (SolidBrush foreBrush = new SolidBrush(foreColor))
			{
				Size textSize = DrawTextHelper.MeasureString(gr, string.IsNullOrEmpty(text) ? "X" : text, font);
				int width = (!string.IsNullOrEmpty(text)) ? textSize.Width : 0;
				int height = textSize.Height;
				if (width > rect.Width)
				{
					width = rect.Width;
				}

				if (RTLAwareTextAlign != HorizontalAlignment.Left)
				{
					int indent = rect.Width - width;
					if (RTLAwareTextAlign == HorizontalAlignment.Center)
					{
						indent /= 2;
					}
					rect.X += indent;
				}
				rect.X += m_textScrollPosition.X;
				// Scroll offsets are zero or negative here, so subtracting widens the drawing
				// rectangle to cover text scrolled out on the left.
				rect.Width = width - m_textScrollPosition.X;
				rect.Y += (rect.Height - height) / 2;
				rect.Height = height;

				using (StringFormat sf = new StringFormat())
				{
					sf.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
					// Plain drawing for the placeholder, for no selection, or when unfocused with
					// HideSelection on.
					if (isDefaultText || ((Focused || !HideSelection) == false || SelectionLength == 0))
					{
						DrawTextHelper.DrawString(gr, text, font, foreBrush, rect, sf);
					}
					else
					{
						int selStart = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);
						int selLength = Math.Abs(SelectionLength);

						Rectangle lnRect = rect;

						// Guards against a selection that starts before the text by dropping the
						// part below 0.
						if (selStart < 0)
						{
							selLength += selStart;
							selStart = 0;
						}

						if (RightToLeft)
						{
							// In RTL mode the selection rectangle is at least as wide as the whole
							// text, since pieces are placed relative to its right edge.
							width = DrawTextHelper.MeasureString(gr, text, font).Width;
							if (width > lnRect.Width)
							{
								lnRect.Width = width;
							}
						}

						if (RightToLeft)
						{
							if (string.IsNullOrEmpty(text))
							{
								return;
							}
							// draw text end
							if (selStart > 0)
							{
								RTLDrawStringSelection(gr, text, font, rect, foreBrush, null, sf, 0, selStart);
							}

							// draw selected text
							using (SolidBrush selectedForeBrush = new SolidBrush(SelectedForeColor))
							{
								using (SolidBrush selectedBackBrush = new SolidBrush(SelectedBackColor))
								{
									RTLDrawStringSelection(gr, text, font, rect, selectedForeBrush, selectedBackBrush, sf, selStart, selLength);
								}
							}

							// draw text beginning
							if (text.Length > selStart + selLength)
							{
								RTLDrawStringSelection(gr, text, font, rect, foreBrush, null, sf, selStart + selLength, text.Length - (selStart + selLength));
							}
						}
						else
						{
							// draw text beginning
							if (selStart > 0)
							{
								// Left-to-right path: measures each of the three pieces and places
								// them one after another, advancing lnRect.X by each measured
								// width.
								string substr = text.Substring(0, selStart);
								width = DrawTextHelper.MeasureString(gr, substr, font).Width;
								if (width > rect.Width)
								{
									width = rect.Width;
								}

								lnRect.Width = width;
								DrawTextHelper.DrawString(gr, substr, font, foreBrush, lnRect, sf);

								lnRect.X += width;
							}

							// draw selection
							using (SolidBrush selectedForeBrush = new SolidBrush(SelectedForeColor))
							{
								using (SolidBrush selectedBackBrush = new SolidBrush(SelectedBackColor))
								{
									// Pieces starting beyond the control's width are skipped, as
									// they could not be seen.
									if (lnRect.X < Width)
									{
										string substr = text.Substring(selStart, selLength);
										width = DrawTextHelper.MeasureString(gr, substr, font).Width;
										lnRect.Width = width;
										gr.FillRectangle(selectedBackBrush, lnRect);
										DrawTextHelper.DrawString(gr, substr, font, selectedForeBrush, lnRect, sf);

										lnRect.X += width;
									}
								}
							}

							// draw text end
							if (text.Length > selStart + selLength && lnRect.X < Width)
							{
								string substr = text.Substring(selStart + selLength);
								width = DrawTextHelper.MeasureString(gr, substr, font).Width;
								lnRect.Width = width;
								DrawTextHelper.DrawString(gr, substr, font, foreBrush, lnRect, sf);

								lnRect.X += width;
							}
						}
					}
				}
			}
		}

		private string RTLSubString(string text, int selStart, int selLength)
		{
			int len = text.Length;
			if (selStart > len)
			{
				return string.Empty;
			}
			if (selStart + selLength > len)
			{
				selLength = len - selStart;
			}

			bool start = RTLIsChar(text[selStart]);
			bool stop = RTLIsChar(text[selStart + selLength]);

			if (start && stop)
			{
				return text.Substring(selStart, selLength);
			}

			int adjSelStart = selStart;
			if (!start)
			{
				adjSelStart = selStart - 1;
				for (; adjSelStart > 0 && !RTLIsChar(text[adjSelStart]); --adjSelStart) ;
				if (adjSelStart < 0)
				{
					adjSelStart = 0;
				}
			}

			int adjSelStop = selStart + selLength;
			if (!stop)
			{
				for (; adjSelStop < len && !RTLIsChar(text[adjSelStop]); ++adjSelStop) ;
			}
			return text.Substring(adjSelStart, adjSelStop - adjSelStart);
		}

		/// <summary>
		/// Draws text[selStart .. selStart+selLength) with bgBrush (if any) as the highlight behind
		/// it. The piece is placed from the right edge of rect: RTLMeasureCharPos gives the
		/// distance from that edge, and an RTL piece extends leftward by its own width.
		/// </summary>
		private void RTLDrawString(Graphics gr, string text, Font font, Rectangle rect, SolidBrush brush, SolidBrush bgBrush, StringFormat sf, int selStart, int selLength, bool isRtl, bool isStart)
		{
			string substr = text.Substring(selStart, selLength);
			if (substr == null || substr.Length <= 0)
			{
				return;
			}

			int x = RTLMeasureCharPos(gr, text, font, selStart + (isStart ? 1 : 0));

			// A left-to-right piece that begins a run is shifted by the width of its first
			// character, in addition to the +1 index used for the measurement.
			if (!isRtl && isStart)
			{
				x += DrawTextHelper.MeasureString(gr, substr[0] + "", font).Width;
			}

			int width = DrawTextHelper.MeasureString(gr, substr, font).Width;
			Rectangle rectPart = new Rectangle(rect.Right - (x + (isRtl ? width : 0)), rect.Y, width, rect.Height);

			if (bgBrush != null)
			{
				gr.FillRectangle(bgBrush, rectPart);
			}

			DrawTextHelper.DrawString(gr, substr, font, brush, rectPart, sf);
		}

		/// <summary>
		/// Splits a range into directional pieces by the direction of its first and last
		/// characters. If both are RTL, the range is drawn as one RTL piece. Otherwise a leading
		/// left-to-right piece runs up to the first RTL character and a trailing one starts after
		/// the last RTL character. A middle piece is drawn only when the two ends differ in
		/// direction.
		/// </summary>
		private void RTLDrawStringSelection(Graphics gr, string text, Font font, Rectangle rect, SolidBrush brush, SolidBrush bgBrush, StringFormat sf, int selStart, int selLength)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			int len = text.Length;
			if (selStart > len)
			{
				return;
			}
			if (selStart + selLength > len)
			{
				selLength = len - selStart;
			}

			int selStop = selStart + selLength;

			bool startRt = RTLIsChar(text[selStart]);
			bool stopRt = RTLIsChar(text[(selStop > 0) ? selStop - 1 : selStop]);

			if (startRt && stopRt)
			{
				RTLDrawString(gr, text, font, rect, brush, bgBrush, sf, selStart, selLength, true, false);
				return;
			}

			// draw start
			int sLoc = selStart;
			if (!startRt)
			{
				// sLoc stops at the first RTL character inside the range, or at its end.
				for (; sLoc < len && sLoc < selStop && !RTLIsChar(text[sLoc]); ++sLoc) ;

				RTLDrawString(gr, text, font, rect, brush, bgBrush, sf, selStart, sLoc - selStart, false, RTLIsChar(text[(selStart > 0) ? selStart - 1 : 0]));
			}

			// draw end
			int eLoc = selStop;
			if (!stopRt)
			{
				// eLoc walks back to just after the last RTL character, but not before selStart.
				for (; eLoc > 0 && eLoc > selStart && !RTLIsChar(text[eLoc - 1]); --eLoc) ;
				if (eLoc != selStart)
				{
					if (eLoc < 0)
					{
						eLoc = 0;
					}
					RTLDrawString(gr, text, font, rect, brush, bgBrush, sf, eLoc, selStop - eLoc, false, true);
				}
			}

			// draw mixed
			if (startRt != stopRt)
			{
				RTLDrawString(gr, text, font, rect, brush, bgBrush, sf, sLoc, eLoc - sLoc, true, !startRt);
			}
		}

		private void DrawMultiLine(Graphics gr, string text, Font font, Color foreColor, Rectangle rect, bool isDefaultText)
		{
			// selStart -1 tells DrawAlignedString that nothing is selected; a selection is passed
			// only when it is non-empty and focus or HideSelection allows it to show.
			int selStart = -1;
			int selLength = 0;
			if (!isDefaultText)
			{
				if (Focused || !HideSelection)
				{
					if (SelectionLength != 0)
					{
						selStart = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);
						selLength = Math.Abs(SelectionLength);
					}
				}
			}

			using (SolidBrush foreBrush = new SolidBrush(foreColor))
			{
				using (SolidBrush selectedForeBrush = new SolidBrush(SelectedForeColor))
				{
					using (SolidBrush selectedBackBrush = new SolidBrush(SelectedBackColor))
					{
						DrawStringOptions opts = DrawStringOptions.IncludeTrailingSpaces;
						if (!WordWrap)
						{
							// Without WordWrap the helper is told not to wrap lines to the width;
							// the horizontal scroll offset then moves long lines.
							opts |= DrawStringOptions.NoSolidWrap;
						}
						Rectangle selectedRect = Rectangle.Empty;
						DrawTextHelper.DrawAlignedString(gr, text, selStart, selLength, font, foreBrush, selectedForeBrush, selectedBackBrush, rect, RTLAwareTextAlign, opts, null, m_textScrollPosition, out selectedRect);
					}
				}
			}
		}
		#endregion

		#region Event handling
		/// <summary>
		/// Called when the Parent property of the edit control has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnParentChanged(EventArgs e)
		{
			// The handler moves from the old parent to the new one, so when a drawing parent
			// repaints its background, this control's cached background is marked dirty.
			if (m_parentBackgroundInvalidated == null)
			{
				m_parentBackgroundInvalidated = ParentBackgroundInvalidated;
			}
			IDrawBackground parent = m_parent as IDrawBackground;
			if (parent != null)
			{
				parent.BackgroundInvalidated -= m_parentBackgroundInvalidated;
			}
			parent = Parent as IDrawBackground;
			if (parent != null)
			{
				parent.BackgroundInvalidated += m_parentBackgroundInvalidated;
			}
			m_parent = Parent;
			base.OnParentChanged(e);
		}

		#region Input handling
		//
		// Mouse handling
		//

		/// <summary>
		/// Processes the mouse down event.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// A button under the pointer takes priority; otherwise the caret is placed at the
				// clicked character.
				m_pressedButton = GetButtonFromPoint(e.X, e.Y, out m_pressedButtonBounds);
				if (m_pressedButton == null)
				{
					int index = GetCharIndexFromPoint(e.X, e.Y, false);
					Select(index, 0);
				}

				// Buttons get MouseDown, and the text scrolls, only if focus was actually
				// obtained.
				if (Focus())
				{
					if (m_pressedButton != null)
					{
						m_pressedButton.MouseDown(m_pressedButtonBounds, e.X, e.Y);
					}
					else
					{
						ScrollToCaret();
					}
				}

				base.OnMouseDown(e);
			}
		}

		/// <summary>
		/// Processes the mouse move event.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (m_pressedButton != null)
				{
					m_pressedButton.MouseMove(m_pressedButtonBounds, e.X, e.Y);
				}
				else
				{
					// selecting is true, so a pointer outside the text area moves the caret one
					// character beyond its current end on each move. Holding the drag outside the
					// area therefore scrolls step by step.
					int newIndex = GetCharIndexFromPoint(e.X, e.Y, true);
					if (TextSelectionMode == TouchTextBoxSelectionMode.Always)
					{
						// Extends from the anchor, so dragging back past the click point gives a
						// negative length.
						Select(SelectionStart, newIndex - SelectionStart);
					}
					else
					{
						Select(newIndex, 0);
					}
					ScrollToCaret();
					// Refresh rather than Invalidate, so the selection follows the pointer without
					// waiting for the message queue.
					Refresh();
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Processes the mouse up event.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (m_pressedButton != null)
				{
					m_pressedButton.MouseUp(m_pressedButtonBounds, e.X, e.Y);
				}
			}
			// Cleared for every button release, so a later drag without a press never reaches a
			// stale button.
			m_pressedButton = null;
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Processes the mouse wheel event.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
		}

		/// <summary>
		/// Processes the double click event.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			// Double-click selects everything only when nothing is selected and the click was not
			// on a button.
			if (m_pressedButton == null && SelectionLength == 0 && TextSelectionMode == TouchTextBoxSelectionMode.Always)
			{
				SelectAll();
			}

			base.OnDoubleClick(e);
		}


		//
		// Keyboard handling
		//

		/// <summary>
		/// Processes the key down event.
		/// </summary>
		/// <param name="e">The key event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Base first, so a KeyDown subscriber can set Handled and stop the built-in editing
			// below.
			base.OnKeyDown(e);

			if (!e.Handled)
			{
				// Presumed handled; only the default case and the read-only branches set it back
				// to false.
				e.Handled = true;
				switch (e.KeyData)
				{
					case Keys.A | Keys.Control:
						if (TextSelectionMode == TouchTextBoxSelectionMode.Always)
						{
							SelectAll();
						}
						break;
					case Keys.C | Keys.Control:
						// Copying works even when ReadOnly; Copy itself refuses when a password
						// character is set.
						Copy();
						break;
					case Keys.V | Keys.Control:
						if (!ReadOnly)
						{
							Paste();
						}
						else
						{
							e.Handled = false;
						}
						break;
					case Keys.X | Keys.Control:
						if (!ReadOnly)
						{
							Cut();
						}
						else
						{
							e.Handled = false;
						}
						break;
					case Keys.Delete:
						if (!ReadOnly)
						{
							Delete();
						}
						else
						{
							e.Handled = false;
						}
						break;
					case Keys.Up:
					case Keys.Up | Keys.Shift:
						UpKey(e.Shift);
						break;
					case Keys.Left:
					case Keys.Left | Keys.Shift:
						LeftKey(e.Shift);
						break;
					case Keys.Down:
					case Keys.Down | Keys.Shift:
						DownKey(e.Shift);
						break;
					case Keys.Right:
					case Keys.Right | Keys.Shift:
						RightKey(e.Shift);
						break;
					case Keys.Home:
					case Keys.Home | Keys.Shift:
						HomeKey(e.Shift);
						break;
					case Keys.End:
					case Keys.End | Keys.Shift:
						EndKey(e.Shift);
						break;
					case Keys.Clear:
						Clear();
						break;
					default:
						e.Handled = false;
						break;
				}
			}
			// Runs after every key, handled or not, so the caret stays visible after any move or
			// edit.
			ScrollToCaret();
		}

		/// <summary>
		/// Processes the key press event.
		/// </summary>
		/// <param name="e">The key event data.</param>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// ReadOnly blocks all character input, including Enter, so the accept button is not
			// clicked from the keyboard either.
			if (!ReadOnly && e.Handled == false)
			{
				char c = e.KeyChar;
				switch (c)
				{
					case '\r':
						EnterKey(false);
						break;
					// Ctrl+Enter arrives in KeyPress as a line feed rather than a carriage return,
					// which is how EnterKey tells the two apart.
					case '\n':
						EnterKey(true);
						break;
					case '\x1B':
						EscapeKey();
						break;
					case '\t':
						TabKey();
						break;
					case '\b':
						Backspace();
						break;
					default:
						// Other control characters below 0x20 are swallowed without effect;
						// printable characters go through Paste, so MaxLength, casing and
						// selection replacement apply.
						if (c >= 0x20)
						{
							InsertChar(c);
						}
						e.Handled = true;
						break;
				}
			}
			ScrollToCaret();
		}

		//
		// Legacy events
		//

		/// <summary>
		/// Processes the got focus event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

			// Focus starts the blink with the caret visible; the selection highlight also
			// reappears because drawing checks Focused.
			m_caretTimer.Enabled = true;
			m_caretVisible = true;
			Invalidate();
		}

		/// <summary>
		/// Processes the lost focus event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnLostFocus(EventArgs e)
		{
			m_caretTimer.Enabled = false;
			m_caretVisible = false;
			// Painted synchronously so the caret and any hidden selection are gone before base
			// raises LostFocus.
			Refresh();
			base.OnLostFocus(e);
		}

		/// <summary>
		/// Processes the enabled changed event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		}
		#endregion

		#endregion

		#region Control-specific events
		#region Action
		/// <summary>
		/// Occurs when the button is clicked.
		/// </summary>
		[Category("Action")]
		[Description("Occurs when the button is clicked.")]
		public event TouchTextBoxButtonEventHandler ButtonClick;
		/// <summary>
		/// Raises the <see cref="ButtonClick"/> event.
		/// </summary>
		/// <param name="e">The <see cref="TouchTextBoxButtonEventArgs"/> instance containing the event data.</param>
		protected virtual void OnButtonClick(TouchTextBoxButtonEventArgs e)
		{
			if (ButtonClick != null)
			{
				// Raised for button clicks reported by the collection, including
				// AcceptButton.PerformClick from EnterKey.
				ButtonClick(this, e);
			}
		}

		#endregion
		#endregion

		#region Event handler methods

		private void CaretTimerTick(object sender, EventArgs e)
		{
			// Each 500 ms tick flips the caret; only focus handlers and Select force it on.
			m_caretVisible = !m_caretVisible;
			Invalidate();
		}

		/// <summary>
		/// Subscribed through m_parentBackgroundInvalidated in OnParentChanged.
		/// </summary>
		private void ParentBackgroundInvalidated(object sender, EventArgs e)
		{
			SetBackgroundDirty();
		}

		private void ButtonsChanged(object sender, TouchTextBoxButtonEventArgs e)
		{
			SetBackgroundDirty();
		}

		private void ButtonsClick(object sender, TouchTextBoxButtonEventArgs e)
		{
			OnButtonClick(e);
		}
		#endregion

		#region Private methods
		private void EnterKey(bool ctrl)
		{
			// In multiline mode a line break is inserted unless an accept button exists and
			// AcceptsReturn equals ctrl. With AcceptsReturn true, Enter inserts and Ctrl+Enter
			// clicks; with false, it is the other way round.
			if (Multiline)
			{
				if ((AcceptButton == null) || (AcceptsReturn ^ ctrl))
				{
					Paste(TouchTextBox.NewLine);
				}
				else
				{
					AcceptButton.PerformClick();
				}
			}
			else
			{
				// In single-line mode Enter never inserts text; it only clicks the accept button
				// when one is set.
				if (AcceptButton != null)
				{
					AcceptButton.PerformClick();
				}
			}
		}

		private void TabKey()
		{
		}

		private void EscapeKey()
		{
		}

		private void EndKey(bool shift)
		{
			if (!Multiline)
			{
				if (shift && TextSelectionMode == TouchTextBoxSelectionMode.Always)
				{
					// Single-line Shift+End extends from the anchor to the end of the text.
					Select(SelectionStart, Text.Length - SelectionStart);
				}
				else
				{
					Select(Text.Length, 0);
				}
			}
			else
			{
				HandleMultilineKey(Keys.End, shift);
			}
		}

		private void HomeKey(bool shift)
		{
			if (!Multiline)
			{
				if (shift && TextSelectionMode == TouchTextBoxSelectionMode.Always)
				{
					// A negative length back to position 0 leaves the anchor in place with the
					// caret at the start.
					Select(SelectionStart, -SelectionStart);
				}
				else
				{
					Select(0, 0);
				}
			}
			else
			{
				HandleMultilineKey(Keys.Home, shift);
			}
		}

		private void RightKey(bool shift)
		{
			// In RTL mode the direction flips, so Right moves toward lower indices.
			int xDir = RightToLeft ? -1 : 1;

			if (shift && TextSelectionMode == TouchTextBoxSelectionMode.Always)
			{
				Select(SelectionStart, SelectionLength + xDir);
			}
			else
			{
				// The move starts from the caret, not from either selection end: with start 3 and
				// length 2, Right gives Select(6, 0).
				Select(SelectionStart + SelectionLength + xDir, 0);
			}
		}

		private void DownKey(bool shift)
		{
			if (!Multiline)
			{
				RightKey(shift);
			}
			else
			{
				HandleMultilineKey(Keys.Down, shift);
			}
		}

		private void LeftKey(bool shift)
		{
			int xDir = RightToLeft ? -1 : 1;

			if (shift && TextSelectionMode == TouchTextBoxSelectionMode.Always)
			{
				// Mirror of RightKey: Shift shrinks or extends the signed length from the fixed
				// anchor.
				Select(SelectionStart, SelectionLength - xDir);
			}
			else
			{
				Select(SelectionStart + SelectionLength - xDir, 0);
			}
		}
		private void UpKey(bool shift)
		{
			if (!Multiline)
			{
				LeftKey(shift);
			}
			else
			{
				HandleMultilineKey(Keys.Up, shift);
			}
		}

		private void Clear()
		{
			// Clearing goes through the Text setter, which also collapses the selection to 0.
			Text = null;
		}

		private void Backspace()
		{
			// With a selection, Backspace behaves like Delete and removes the selection only.
			if (Math.Abs(SelectionLength) > 0)
			{
				Delete();
				return;
			}
			if (SelectionStart > 0)
			{
				int backOffset = 1;
				int newIndex = SelectionStart - 1;
				// Skips removal when the caret index is beyond the text.
				if (newIndex < Text.Length)
				{
					// A CR LF pair (in either order) just before the caret is removed as one unit.
					// Example: "ab\r\nc" with the caret at 4 removes two characters from index 2
					// and puts the caret at 2.
					if (((Text[newIndex] == '\n') && (newIndex - 1 >= 0) && (Text[newIndex - 1] == '\r')) ||
						((Text[newIndex] == '\r') && (newIndex - 1 >= 0) && (Text[newIndex - 1] == '\n')))
					{
						--newIndex;
						++backOffset;
					}

					Text = Text.Remove(newIndex, backOffset);
					Select(newIndex, 0);
				}
			}
		}

		private void Delete()
		{
			string text = Text;
			// Normalised start of the selection, which is the caret itself when nothing is
			// selected.
			int newIndex = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);
			if (newIndex < text.Length)
			{
				int removeCharCount = Math.Abs(SelectionLength);
				// Without a selection, one character after the caret is removed, or two when they
				// form a CR LF pair in either order.
				if (removeCharCount == 0)
				{
					++removeCharCount;
					if (newIndex + 1 < text.Length)
					{
						if ((text[newIndex] == '\r' && text[newIndex + 1] == '\n') ||
							(text[newIndex] == '\n' && text[newIndex + 1] == '\r'))
						{
							++removeCharCount;
						}
					}
				}

				Text = text.Remove(newIndex, removeCharCount > 0 ? removeCharCount : 1);

				Select(newIndex, 0);

				if (Focused)
				{
					// Keeps the caret shown right after deleting; Select already did this only if
					// the selection actually changed.
					m_caretVisible = true;
				}

				Invalidate();
			}
		}

		private void InsertChar(char c)
		{
			// Typing reuses Paste, so a typed character replaces the selection and obeys MaxLength
			// and casing.
			Paste(c.ToString());
		}

		private void Copy()
		{
			// Password text is never copied; Cut checks the same condition before deleting.
			if (PasswordChar == '\0')
			{
				int selLength = Math.Abs(SelectionLength);

				if (selLength > 0)
				{
					int selStart = SelectionStart + (SelectionLength < 0 ? SelectionLength : 0);
					System.Windows.Forms.Clipboard.SetDataObject(Text.Substring(selStart, selLength));
				}
			}
		}

		private void Cut()
		{
			if (PasswordChar == '\0' && Math.Abs(SelectionLength) > 0)
			{
				// Copy runs before Delete because Delete collapses the selection that Copy reads.
				Copy();
				Delete();
			}
		}

		private string ApplyCharacterCasing(string str)
		{
			// Returns null for both empty input and rejected input, which callers treat as
			// "nothing to insert".
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}

			switch (CharacterCasing)
			{
				case TouchTextBoxCharacterCasing.Normal:
					return str;
				case TouchTextBoxCharacterCasing.Lower:
					// ToLower and ToUpper without arguments follow the current culture.
					return str.ToLower();
				case TouchTextBoxCharacterCasing.Upper:
					return str.ToUpper();
				case TouchTextBoxCharacterCasing.Numeric:
				{
					string input = str;
					for (int i = 0; i < input.Length; ++i)
					{
						// Numeric mode accepts or rejects the whole string: "123" passes
						// unchanged, "12a" returns null. char.IsNumber also accepts numeric
						// characters beyond the ASCII digits.
						if (!char.IsNumber(input[i]))
						{
							return null;
						}
					}
					return str;
				}
			}
			return str;
		}

		/// <summary>
		/// Maps a point to a character index in the display text, using the geometry of the last
		/// paint. selecting changes only what happens outside the text area: the caret end steps
		/// one character (or one line) further instead of jumping to the start or end.
		/// </summary>
		private int GetCharIndexFromPoint(int x, int y, bool selecting)
		{
			bool isRtl = RightToLeft;
			string text = DisplayText;
			if (IsDefaultText(text))
			{
				// While the placeholder shows, every point maps to index 0.
				return 0;
			}

			if (!m_textDisplayRectangle.IsEmpty)
			{
				if (!Multiline)
				{
					int selectionEnd = SelectionStart + SelectionLength;
					if ((isRtl && x > m_textDisplayRectangle.Right) || (!isRtl && x < m_textDisplayRectangle.Left))
					{
						return selecting ? selectionEnd - 1 : 0;
					}

					if ((isRtl && x < m_textDisplayRectangle.Left) || (!isRtl && x > m_textDisplayRectangle.Right))
					{
						return selecting ? selectionEnd + 1 : text.Length;
					}

					int oldCharWidth = 0;
					using (Graphics gr = CreateGraphics())
					{
						Size textSize = DrawTextHelper.MeasureString(gr, text, Font);

						if (!isRtl)
						{
							if (textSize.Width > m_textDisplayRectangle.Width)
							{
								textSize.Width = m_textDisplayRectangle.Width;
							}

							// Undo scrolling so x becomes relative to the unscrolled text start.
							x -= m_textScrollPosition.X;
						}
						else
						{
							int indent = textSize.Width - m_textDisplayRectangle.Width;
							if (indent > 0)
							{
								x -= indent + m_textScrollPosition.X;
							}
						}

						if (RTLAwareTextAlign != HorizontalAlignment.Left)
						{
							int pos = m_textDisplayRectangle.Width - textSize.Width;
							if (RTLAwareTextAlign == HorizontalAlignment.Center)
							{
								pos /= 2;
							}
							// Undo the alignment indent, computed from the text width capped at
							// the area width as in DrawSingleLine.
							x -= pos;
						}

						if (isRtl)
						{
							// RTL hit-test: for an RTL character, returns i when x is right of
							// that character's boundary minus half its width. For a left-to-right
							// character, returns i when x lies within its span. Both boundaries
							// are measured from the right edge of the text.
							for (int i = 1; i < text.Length; ++i)
							{
								int newCharWidth = RTLMeasureCharPos(gr, text, Font, i);

								int charWidth = DrawTextHelper.MeasureString(gr, text[i] + "", Font).Width;
								int halfCharWidth = charWidth / 2;

                                if (RTLIsChar(text[i]))
                                {
									if ((x > (m_textDisplayRectangle.X + textSize.Width - newCharWidth) - halfCharWidth))
									{
										return i;
									}
								}
								else
								{
									if ((x >= (m_textDisplayRectangle.X + textSize.Width - newCharWidth - charWidth) && x < (m_textDisplayRectangle.X + textSize.Width - newCharWidth)))
									{
										return i;
									}
								}

								oldCharWidth = newCharWidth;
							}
						}
						else
						{
							for (int i = 0; i < text.Length; ++i)
							{
								textSize = DrawTextHelper.MeasureString(gr, text[i] + "", Font);
								// Left-to-right hit-test rounds to the nearest boundary. With 6 px
								// characters and text X at 6, x = 14 fails at i = 0 (limit 9) and
								// returns 1 at i = 1 (limit 15).
								if (x < m_textDisplayRectangle.X + oldCharWidth + (textSize.Width / 2))
								{
									return i;
								}
								oldCharWidth += textSize.Width;
							}
						}
					}
					return text.Length;
				}
				else
				{
					using (Graphics gr = CreateGraphics())
					{
						Rectangle rect = m_textDisplayRectangle;
						Font font = Font;
                        DrawTextHelper.WrapTextData wrap = DrawTextHelper.WrapText(gr, text, font, WordWrap ? rect.Width : Int32.MaxValue, false, null);
						int lineCount = wrap.Lines.Length;
						// Line under the pointer. Example: area Y 3, scroll Y -30, line height 15,
						// y = 20 gives (20 - (-27)) / 15 = 3.
						int line = (y - (m_textDisplayRectangle.Y + m_textScrollPosition.Y)) / wrap.LineHeight;

						// Above or below the area while selecting, the line steps one further so a
						// drag scrolls line by line; otherwise the line is taken from the scroll
						// position.
						if (y < m_textDisplayRectangle.Top)
						{
							line = (selecting ? line - 1 : -m_textScrollPosition.Y / wrap.LineHeight);
						}
						if (y > m_textDisplayRectangle.Bottom)
						{
							line = (selecting ? line + 1 : -m_textScrollPosition.Y + (m_textDisplayRectangle.Height / wrap.LineHeight));
						}

						if (line < 0)
						{
							line = 0;
						}
						else if (line >= lineCount)
						{
							line = lineCount - 1;
						}

						DrawTextHelper.DrawLineData currentLine = wrap.Lines[line];
						// A click on a trailing empty last line goes to the very end of the text.
						if (line == lineCount - 1 && currentLine.Length == 0)
						{
							return text.Length;
						}
						x -= m_textScrollPosition.X;

						int width = currentLine.Width;
						if (width > m_textDisplayRectangle.Width)
						{
							width = m_textDisplayRectangle.Width;
						}

						if (RTLAwareTextAlign != HorizontalAlignment.Left)
						{
							int indent = m_textDisplayRectangle.Width - width;
							if (RTLAwareTextAlign == HorizontalAlignment.Center)
							{
								indent /= 2;
							}
							x -= indent;
						}


						float charWidth = 0;
						string substr = text.Substring(currentLine.Index, currentLine.Length);
						for (int i = 0; i < substr.Length; ++i)
						{
							Size textSize = DrawTextHelper.MeasureString(gr, substr[i] + "", font);
							// Same nearest-boundary rule as single-line mode, applied within the
							// line and offset by the line's start index.
							if (x < m_textDisplayRectangle.X + charWidth + (textSize.Width / 2))
							{
								return currentLine.Index + i;
							}
							charWidth += textSize.Width;
						}

						// Points right of the line's text map to the line's end.
						return currentLine.Index + currentLine.Length;
					}
				}
			}
			return 0;
		}

		///<summary>
		/// Scrolls the contents of the TouchTextBox to the current caret position.
		///</summary>
		public void ScrollToCaret()
		{
			if (m_textDisplayRectangle.IsEmpty)
			{
				return;
			}

			using (Graphics gr = CreateGraphics())
			{
				Rectangle rect = m_textDisplayRectangle;
				string text = DisplayText;
				bool isDefaultText = IsDefaultText(text);
				if (isDefaultText)
				{
					text = DefaultText;
				}
				Font font = isDefaultText ? DefaultTextFont : Font;
				// While the placeholder shows, scrolling keeps its start in view.
				int selectionEnd = isDefaultText ? 0 : SelectionStart + SelectionLength;

				ScrollToCaret(gr, text, font, selectionEnd, rect.Size);
			}
		}

		/// <summary>
		/// Changes only m_textScrollPosition so the character at selectionEnd fits within size; it
		/// does not repaint by itself.
		/// </summary>
		private void ScrollToCaret(Graphics gr, string text, Font font, int selectionEnd, Size size)
		{
			bool isRtl = RightToLeft;

			if (Multiline)
			{
				bool isDefaultText = false;
				DrawTextHelper.WrapTextData wrap = DrawTextHelper.WrapText(gr, text, font, WordWrap ? size.Width : Int32.MaxValue, isDefaultText, null);
				int lineCount = wrap.Lines.Length;
				int textHeight = 0;
				for (int i = 0; i < lineCount; ++i)
				{
					DrawTextHelper.DrawLineData line = wrap.Lines[i];
					int index = selectionEnd - line.Index;
					bool wrapLine = false;
					// Same rule as DrawCaret for a caret sitting at the end of a wrapped line.
					if (index < 0 && i - 1 >= 0 && wrap.Lines[i - 1].Wrap)
					{
						line = wrap.Lines[i - 1];
						index = selectionEnd - line.Index;
						wrapLine = true;
					}

					if (index < line.Length || (!line.Wrap && index == line.Length) || wrapLine)
					{
						// With WordWrap on, lines never exceed the width, so horizontal scrolling
						// is reset to 0.
						if (WordWrap)
						{
							m_textScrollPosition.X = 0;
							break;
						}

						string substr = text.Substring(line.Index, index);
						int curWidth = DrawTextHelper.MeasureString(gr, substr, font).Width + m_textScrollPosition.X;
						// Shifts left just enough to put the caret on the right edge, or right
						// just enough to put it on the left edge.
						if (curWidth > size.Width)
						{
							m_textScrollPosition.X -= curWidth - size.Width;
							break;
						}
						if (curWidth < 0)
						{
							m_textScrollPosition.X -= curWidth;
						}
						break;
					}

					if (i < lineCount - 1)
					{
						textHeight += wrap.LineHeight;
					}
				}

				int curHeight = textHeight + m_textScrollPosition.Y;

				// If all lines fit, vertical scrolling is removed entirely.
				if (wrap.Height < size.Height)
				{
					m_textScrollPosition.Y = 0;
					return;
				}

				// Caret line bottom below the area: scroll up by the overflow. Example: height 60,
				// line height 15, caret line starting at 75, scroll 0 gives 90 > 60, so Y becomes
				// -30.
				if (curHeight + wrap.LineHeight > size.Height)
				{
					m_textScrollPosition.Y -= curHeight + wrap.LineHeight - size.Height;
					return;
				}

				// Caret line above the area: scroll down until it is at the top.
				if (curHeight < 0)
				{
					m_textScrollPosition.Y -= curHeight;
					return;
				}

				// Removes blank space left below the last line after text shrank. Example: text
				// height 100, area 60, Y -50 gives 40 < 50, so Y becomes -40.
				if ((wrap.Height - size.Height < -m_textScrollPosition.Y) && (m_textScrollPosition.Y < 0))
				{
					m_textScrollPosition.Y -= wrap.Height - size.Height + m_textScrollPosition.Y;
					return;
				}
			}
			else
			{
				int curWidth = DrawTextHelper.MeasureString(gr, text, font).Width + m_textScrollPosition.X;

				// First pulls the text right when it ends before the right edge; capped at 0
				// below, so short text is never scrolled. Example: width 88, text 120, scroll -50
				// gives 70 < 88, so scroll becomes -32.
				if (curWidth < size.Width)
				{
					m_textScrollPosition.X += size.Width - curWidth;
				}
				if (m_textScrollPosition.X > 0)
				{
					m_textScrollPosition.X = 0;
				}

				int newWidth = 0;
				if (isRtl)
				{
					newWidth = DrawTextHelper.MeasureString(gr, text, font).Width;
					// RTL caret x is the full width minus its distance from the right edge,
					// matching DrawCaret.
					newWidth -= RTLMeasureCharPos(gr, text, font, selectionEnd);
					newWidth += m_textScrollPosition.X;
				}
				else
				{
				string substr = text.Substring(0, selectionEnd);
				newWidth = DrawTextHelper.MeasureString(gr, substr, font).Width + m_textScrollPosition.X;
				}

				// Then nudges the scroll so the caret x lies between 0 and the width.
				if (newWidth > size.Width)
				{
					m_textScrollPosition.X -= newWidth - size.Width;
					return;
				}

				if (newWidth < 0)
				{
					m_textScrollPosition.X -= newWidth;
				}
			}
		}

		/// <summary>
		/// Moves the caret by line in multiline mode. Up and Down keep the same character column,
		/// not the same pixel x. Home and End go to the start or end of the caret's wrapped line.
		/// </summary>
		private void HandleMultilineKey(Keys key, bool shift)
		{
			if (m_textDisplayRectangle.IsEmpty)
			{
				return;
			}

			using (Graphics gr = CreateGraphics())
			{
				Rectangle rect = m_textDisplayRectangle;
				string text = DisplayText;

				if (IsDefaultText(text))
				{
					return;
				}

				Font font = Font;
				int selectionEnd = SelectionStart + SelectionLength;
				bool isDefaultText = false;

				DrawTextHelper.WrapTextData wrap = DrawTextHelper.WrapText(gr, text, font, WordWrap ? rect.Width : Int32.MaxValue, isDefaultText, null);
				int lineCount = wrap.Lines.Length;
				int indent = 0;
				int i = 0;
				for (; i < lineCount; ++i)
				{
					DrawTextHelper.DrawLineData line = wrap.Lines[i];
					indent = selectionEnd - line.Index;

					// Finds the caret line with the same end-of-line rule used for drawing; indent
					// is the caret column within it.
					if (indent < line.Length || (!line.Wrap && indent == line.Length))
					{
						break;
					}
				}

				if (key == Keys.Up)
				{
					--i;
				}
				else if (key == Keys.Down)
				{
					++i;
				}

				// Up on the first line or Down on the last leaves selectionEnd unchanged, so the
				// caret stays where it was.
				if (i >= 0 && i < lineCount)
				{
					DrawTextHelper.DrawLineData line = wrap.Lines[i];
					if (key == Keys.Home)
					{
						indent = 0;
					}
					else if (key == Keys.End)
					{
						// End stops one character short on a wrapped line, because the position at
						// its length is drawn at the start of the next line.
						indent = line.Length - (line.Wrap ? 1 : 0);
					}
					else if (key == Keys.Down && i == lineCount - 1 && line.Length == 0)
					{
						// Down onto a trailing empty last line jumps to the end of the text.
						indent = text.Length - line.Index;
					}
					else if (indent > line.Length)
					{
						indent = line.Length;
					}

					selectionEnd = line.Index + indent;
				}

				// Shift extends from the fixed anchor; otherwise the selection collapses to the
				// new caret.
				if (shift && TextSelectionMode == TouchTextBoxSelectionMode.Always)
				{
					Select(SelectionStart, selectionEnd - SelectionStart);
				}
				else
				{
					Select(selectionEnd, 0);
				}
			}
		}

		private bool RTLIsChar(char c)
		{
			// Characters in the two ranges tested, plus whitespace, count as right-to-left.
			// Outside RTL mode nothing does, so the RTL helpers see no right-to-left characters.
			if (RightToLeft)
			{
				if ((c >= 0x0590 && c <= 0x5FF) || (c >= 0xFB00 && c <= 0xFB4F))
				{
					 return true;
				}
				return char.IsWhiteSpace(c);
			}
			return false;
		}

		/// <summary>
		/// Returns the distance, in pixels from the right edge of the text, of the boundary before
		/// index; DrawCaret, ScrollToCaret and the RTL hit-test subtract it from the full text
		/// width.
		/// </summary>
		private int RTLMeasureCharPos(Graphics gr, string text, Font font, int index)
		{
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}

			string substr;
			int substrWidth;
			int textLength = text.Length;
			int curWidth = 0;

			// If the character before index is right-to-left, the distance is simply the width of
			// text[0..index).
			if (RTLIsChar(text[(index > 0) ? index - 1 : index]))
			{
				substr = text.Substring(0, index);
				substrWidth = DrawTextHelper.MeasureString(gr, substr, font).Width;
				curWidth += substrWidth;
			}
			else
			{
				// Otherwise it adds the width of the text up to the last right-to-left character
				// before index (searched back no further than index 1). To that it adds the width
				// of the left-to-right run from index up to the next right-to-left character.
				int substrIndex = index - 1;
				for (; substrIndex > 0 && !RTLIsChar(text[substrIndex]); --substrIndex) ;

				if (substrIndex > 0)
				{
					substr = text.Substring(0, substrIndex + 1);
					substrWidth = DrawTextHelper.MeasureString(gr, substr, font).Width;
					curWidth += substrWidth;
				}

				substrIndex = index;
				for (; substrIndex < textLength && !RTLIsChar(text[substrIndex]); ++substrIndex) ;

				substr = text.Substring(index, substrIndex - index);
				substrWidth = DrawTextHelper.MeasureString(gr, substr, font).Width;
				curWidth += substrWidth;
			}
			return curWidth;
		}

		private HorizontalAlignment RTLAwareTextAlign
		{
			get
			{
				// In RTL mode Left and Right swap so the default alignment hugs the right edge;
				// Center stays unchanged.
				if (RightToLeft)
				{
					HorizontalAlignment textAlign = TextAlign;
					if (textAlign == HorizontalAlignment.Left)
					{
						return HorizontalAlignment.Right;
					}
					if (textAlign == HorizontalAlignment.Right)
					{
						return HorizontalAlignment.Left;
					}
					return textAlign;
				}
				return TextAlign;
			}
		}
		#endregion
	}
}
