/*
 * Defines list cells whose bound value can be changed in place, plus concrete cells for text,
 * numbers, dates, time spans, choice lists and check boxes. A tap goes to StartEditing. The base
 * version builds a DetailItem editor matched to the cell's edit type, seeded with the current
 * value and styled from the cell, while numeric button taps and check toggles write the value
 * directly and return null. Edited values come back through UpdateValue, which writes to the bound
 * object with SetValue. Each concrete cell has a copy constructor used by Clone and passes its
 * type-specific settings to the editor in InitializeDVItem.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Res = Android.Content.Res;

using Renvaren.Controls.DetailView;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// A cell of the AdvancedList whose value can be edited.
    /// </summary>
    public abstract class EditableCell : TextCell
    {
		/// <summary>
		/// Set by each subclass constructor; selects which DetailItem type StartEditing builds.
		/// </summary>
		private EditCellType _type;

        /// <summary>
        /// Creates new editable cell.
        /// </summary>
        /// <param name="context">Context</param>
		/// <param name="type">EditCellType</param>
		internal EditableCell(Context context, EditCellType type)
			: base(context)
		{
			_type = type;
		}

		/// <summary>
		/// Copy constructor used by subclass clones; keeps the edit type.
		/// </summary>
		internal EditableCell(EditableCell cell)
			: base(cell)
		{
			_type = cell._type;
		}

		/// <summary>
		/// Called when cell started editing.
		/// </summary>
		protected internal virtual DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			// No editor is made for a row without a bound object or for a constant cell source, so
			// such cells stay read-only.
			if (data == null || data.Data == null || CellSource.SourceType == CellSourceType.Constant)
				return null;

			DetailItem item = null;
			// An edit type not listed here, such as Check, leaves item null and the caller gets no
			// editor.
			if (_type == EditCellType.Text)
				item = new DetailItemTextBox();
			else if (_type == EditCellType.Numeric)
				item = new DetailItemNumeric();
			else if (_type == EditCellType.DateTime)
				item = new DetailItemDateTime();
			else if (_type == EditCellType.TimeSpan)
				item = new DetailItemTimeSpan();
			else if (_type == EditCellType.Choice)
                item = new DetailItemComboBox();

			// 'data' can't be null here, because we check it's not null at the beginning
			if (item != null)
			{
				// Subclass settings go on first, then the current value, then a fixed
				// black-on-white style using the cell's font and alignment.
				InitializeDVItem(item);
				item.Value = GetValue(data.Data);
				item.ItemStyle = new DetailViewItemStyle
				{
					TextForeColor = (int)global::Android.Graphics.Color.Black,
					TextFontHeight = (int)Style.FontSize,
					TextFontStyle = Style.FontStyle,
					BackColor = (int)global::Android.Graphics.Color.White,
				};
				item.BorderColor = global::Android.Graphics.Color.Black;
				item.LineAlignment = Style.VerticalAlignment;
				item.TextAlignment = Style.HorizontalAlignment;
			}

			return item;
		}

		/// <summary>
		/// Same guards as StartEditing: nothing is written for a missing object or a constant
		/// source.
		/// </summary>
		protected internal virtual void UpdateValue(DataSourceItem data, object value)
		{
			if (data == null || data.Data == null || CellSource.SourceType == CellSourceType.Constant)
				return;

			SetValue(data.Data, value);
		}

		protected abstract void InitializeDVItem(DetailItem item);
    }

    /// <summary>
    /// Cell edited through a DetailItemTextBox; MaxLength and Kind are passed to the editor.
    /// </summary>
    public class TextEditableCell : EditableCell
    {
        public TextEditableCell(Context context)
            : base(context, EditCellType.Text)
        {
            Kind = DetailItemTextBox.TextKind.Text;
        }

        public TextEditableCell(TextEditableCell cell)
            : base(cell)
        {
            MaxLength = cell.MaxLength;
            Kind = cell.Kind;
        }

		public override Cell Clone()
		{
			return new TextEditableCell(this);
		}

		protected override void DrawContent(Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Paint paint)
		{
			// Text is drawn only when this cell is not the row's cell in edit.
			if (data.CellInEdit != this)	// cell can be in edit mode 
				base.DrawContent(canvas, frame, data, selected, paint);
		}

		/// <summary>
		/// Max allowed characters.
		/// </summary>
		public int MaxLength { get; set; }

		/// <summary>
		/// Text kind.
		/// </summary>
		public DetailItemTextBox.TextKind Kind { get; set; }

		protected override void InitializeDVItem(DetailItem item)
		{
			DetailItemTextBox textBox = item as DetailItemTextBox;
			if (textBox != null)
			{
        		textBox.MaxLength = MaxLength;
				textBox.Kind = Kind;
			}
		}

		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			return base.StartEditing(position, data, selected);
		}
    }

    /// <summary>
    /// Numeric cell that can show decrement and increment buttons; taps on them change the value in
    /// place, and taps elsewhere open a DetailItemNumeric editor.
    /// </summary>
    public class NumericEditableCell : EditableCell
    {
		public enum ButtonsStyle
		{
			/// <summary>
			/// Do not show 
			/// </summary>
			None,

			/// <summary>
			/// Decrement/increment buttons will be located at the left of the cell.
			/// </summary>
			Left,

			/// <summary>
			/// Decrement/increment buttons will be located at the right of the cell.
			/// </summary>
			Right,

			/// <summary>
			/// Decrement/increment buttons will be located both at the left and right of the cell.
			/// </summary>
			Both
		}

		/// <summary>
		/// 40 sp converted to pixels for the screen density; the width of any button that has no
		/// image.
		/// </summary>
		private int _defaultButtonWidth;

		public NumericEditableCell(Context context)
			: base(context, EditCellType.Numeric)
		{
			// Minimum keeps its default of 0 and Maximum starts unbounded; both go to the editor
			// and bound button steps.
			Maximum = decimal.MaxValue;
			DecimalPlaces = 2;
			Buttons = ButtonsStyle.None;
			Increment = 1M;
			// Falls back to system resources when no context is given.
			Res.Resources resources = context != null ? context.Resources : Res.Resources.System;
			_defaultButtonWidth = (int)global::Android.Util.TypedValue.ApplyDimension(global::Android.Util.ComplexUnitType.Sp, 40, resources.DisplayMetrics);
		}

        public NumericEditableCell(NumericEditableCell cell)
            : base(cell)
        {
			Minimum = cell.Minimum;
			Maximum = cell.Maximum;
			DecimalPlaces = cell.DecimalPlaces;
			Buttons = cell.Buttons;
			Increment = cell.Increment;
			IncrementButtonImage = cell.IncrementButtonImage;
			DecrementButtonImage = cell.DecrementButtonImage;
		}

		public override Cell Clone()
		{
			return new NumericEditableCell(this);
		}

		protected override void DrawContent(Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Paint paint)
		{
			// cell can be in edit mode 
			if (data.CellInEdit != this)
			{
				// Buttons are drawn first, then the text frame shrinks by both button widths. With
				// a 200-wide frame at X 0 and 40-wide buttons, Left gives X 80 and width 120, Both
				// gives X 40 and width 120, and Right keeps X 0 with width 120.
				if (Buttons != ButtonsStyle.None)
				{
					DrawButton(canvas, GetButtonRect(frame, false), DecrementButtonImage, false, selected, paint);
					DrawButton(canvas, GetButtonRect(frame, true), IncrementButtonImage, true, selected, paint);

					int x = DecrementButtonWidth;
					int w = x + IncrementButtonWidth;
					switch (Buttons)
					{
						case ButtonsStyle.Left: frame.X += w; break;
						case ButtonsStyle.Both: frame.X += x; break;
					}
					frame.Width -= w;
				}

				base.DrawContent(canvas, frame, data, selected, paint);
			}
		}

		/// <summary>
		/// Without an image, draws a chevron of two round-capped 3-px strokes centred in the frame,
		/// pointing up for increment and down for decrement. The paint's stroke settings are saved
		/// and restored around it.
		/// </summary>
		protected virtual void DrawButton(Canvas canvas, Rectangle frame, Bitmap image, bool up, bool selected, Paint paint)
		{
			if (image == null)
			{
				const float padding = 3f;

				float cy = frame.Top + frame.Height / 2f;
				float cx = frame.Left + frame.Width / 2f;
				float dy = up ? -padding : padding;

				float strokeWidth = paint.StrokeWidth;
				Paint.Cap strokeCap = paint.StrokeCap;
				Paint.Join strokeJoin = paint.StrokeJoin;

				paint.StrokeWidth = padding;
				paint.StrokeCap = Paint.Cap.Round;
				paint.StrokeJoin = Paint.Join.Round;
				paint.Color = !selected ? ForeColor : SelectedForeColor;

				// Each arm spans 9.5 px across and 6 px vertically, meeting at the centre column.
				canvas.DrawLine(cx - padding - (float)6.5, cy - dy, cx, cy + dy, paint);
				canvas.DrawLine(cx, cy + dy, cx + padding + (float)6.5, cy - dy, paint);

				paint.StrokeWidth = strokeWidth;
				paint.StrokeCap = strokeCap;
				paint.StrokeJoin = strokeJoin;
			}
			else
			{
				// The image is left-aligned in the button and centred vertically.
				int py = (int)System.Math.Floor((double)((frame.Height - image.Height) / 2));
				canvas.DrawBitmap(image, frame.Left, frame.Top + py, paint);
			}
		}

		protected override void InitializeDVItem(DetailItem item)
		{
			DetailItemNumeric numericItem = item as DetailItemNumeric;
			if (numericItem != null)
			{
				numericItem.Minimum = Minimum;
				numericItem.Maximum = Maximum;
				numericItem.DecimalPlaces = DecimalPlaces;
				numericItem.NoneText = string.Empty;

			}
		}

		/// <summary>
		/// Hit-tests the tap against the button zones within Bounds; a button tap changes the value
		/// and returns null, and any other tap falls through to the base editor.
		/// </summary>
		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			if (Buttons != ButtonsStyle.None)
			{
				bool start = true;
				bool increment = true;

				Rectangle b = Bounds;
				int x = position.X;
				int dw = IncrementButtonWidth;
				int uw = DecrementButtonWidth;

				if (x >= b.Left)
				{
					switch (Buttons)
					{
						// Left: decrement occupies the first DecrementButtonWidth pixels, and
						// increment the next IncrementButtonWidth.
						case ButtonsStyle.Left:
							if (x < b.Left + uw + dw)
							{
								start = false;
								increment = x > b.Left + uw;
							}
							break;
						// Right: the same pair sits at the right edge. With Bounds 0..200 and
						// 40-wide buttons, the zone starts past 120; x 170 increments and x 130
						// decrements.
						case ButtonsStyle.Right:
							if (x > b.Right - uw - dw)
							{
								start = false;
								increment = x > b.Right - dw;
							}
							break;
						// Both: decrement is at the left edge and increment at the right edge,
						// where increment stays true.
						case ButtonsStyle.Both:
							if (x < b.Left + uw)
							{
								start = false;
								increment = false;
							}
							else if (x > b.Right - dw)
							{
								start = false;
							}
							break;
					}
				}

				if (!start)
				{
					// Button taps on an empty row or a constant source change nothing.
					if (data == null || data.Data == null || CellSource.SourceType == CellSourceType.Constant)
						return null;

					object value = GetValue(data.Data);
					if (value != null)
					{
						// The value is converted to decimal, stepped by Increment and clamped to
						// Minimum..Maximum; for example 9.5 + 1 with Maximum 10 stores 10. A null
						// value is left unchanged.
						decimal val = System.Convert.ToDecimal(value);
						val += increment ? Increment : -Increment;
						if (val < Minimum)
							val = Minimum;
						if (val > Maximum)
							val = Maximum;

						SetValue(data.Data, val);
					}

					// Returns null so no editor opens after a button tap.
					return null;
				}
			}

			return base.StartEditing(position, data, selected);
		}

		/// <summary>
		/// Places a button to match the layouts used in drawing and hit-testing. Increment follows
		/// decrement for Left and sits at the right edge otherwise. Decrement stays at the left
		/// edge except for Right, where it sits just before increment.
		/// </summary>
		private Rectangle GetButtonRect(Rectangle frame, bool increment)
		{
			int w;
			if (increment)
			{
				w = IncrementButtonWidth;
				if (Buttons == ButtonsStyle.Left)
					frame.X += DecrementButtonWidth;
				else
					frame.X = frame.Right - w;
				frame.Width = w;
			}
			else
			{
				w = DecrementButtonWidth;
				if (Buttons == ButtonsStyle.Right)
					frame.X = frame.Right - w - IncrementButtonWidth;
				frame.Width = w;
			}

			return frame;
		}

		/// <summary>
		/// Minimum value.
		/// </summary>
		public decimal Minimum { get; set; }

		/// <summary>
		/// Maximum value.
		/// </summary>
		public decimal Maximum { get; set; }

		/// <summary>
		/// Specifies how many decimal numbers can be user.
		/// </summary>
		public int DecimalPlaces { get; set; }

		/// <summary>
		/// Value by which to in/decrement incement/decrement buttons.
		/// </summary>
		public decimal Increment { get; set; }

		/// <summary>
		/// Buttons style.
		/// </summary>
		public ButtonsStyle Buttons { get; set; }

		/// <summary>
		/// Width of the increment button.
		/// </summary>
		protected virtual int IncrementButtonWidth { get { return IncrementButtonImage != null ? IncrementButtonImage.Width : _defaultButtonWidth; } }

		/// <summary>
		/// Increment button image.
		/// </summary>
		public Bitmap IncrementButtonImage { get; set; }

		/// <summary>
		/// Width of the decrement button.
		/// </summary>
		protected virtual int DecrementButtonWidth { get { return DecrementButtonImage != null ? DecrementButtonImage.Width : _defaultButtonWidth; } }

		/// <summary>
		/// Decrement button image.
		/// </summary>
		public Bitmap DecrementButtonImage { get; set; }
    }

	/// <summary>
	/// Cell edited through a DetailItemDateTime; Parts and TimeIncrement, default 30, go to the
	/// editor.
	/// </summary>
	public class DateTimeEditableCell : EditableCell
	{
		public DateTimeEditableCell(Context context)
			: base(context, EditCellType.DateTime)
		{
			Parts = DateTimePicker.Parts.DateTime;
			TimeIncrement = 30;
		}

        public DateTimeEditableCell(DateTimeEditableCell cell)
			: base(cell)
        {
            Parts = cell.Parts;
            TimeIncrement = cell.TimeIncrement;
        }

		public override Cell Clone()
		{
			return new DateTimeEditableCell(this);
		}

		/// <summary>
		/// Determines which parts of the date-time will user be abble to edit.
		/// </summary>
		public DateTimePicker.Parts Parts { get; set; }
		/// <summary>
		/// Gets or sets minute interval in which to display the time values for editing.
		/// </summary>
		public int TimeIncrement { get; set; }

		protected override void InitializeDVItem(DetailItem item)
		{
			DetailItemDateTime dateTimeItem = item as DetailItemDateTime;
			if (dateTimeItem != null)
			{
				dateTimeItem.Parts = Parts;
				dateTimeItem.TimeIncrement = TimeIncrement;
			}
		}

		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			return base.StartEditing(position, data, selected);
		}
	}

	/// <summary>
	/// Cell edited through a DetailItemTimeSpan; TimeIncrement becomes the editor's minute
	/// interval.
	/// </summary>
	public class TimeSpanEditableCell : EditableCell
	{
		public TimeSpanEditableCell(Context context) 
			: base(context, EditCellType.TimeSpan)
		{
			TimeIncrement = 30;
		}

		public TimeSpanEditableCell(TimeSpanEditableCell cell)
			: base(cell)
		{
			TimeIncrement = cell.TimeIncrement;
		}

		public override Cell Clone()
		{
			return new TimeSpanEditableCell(this);
		}

        /// <summary>
        /// Gets or sets minute interval in which to display the time values for editing.
        /// </summary>
        public int TimeIncrement { get; set; }

		protected override void InitializeDVItem(DetailItem item)
		{
			DetailItemTimeSpan timeSpanItem = item as DetailItemTimeSpan;
			if (timeSpanItem != null)
			{
				timeSpanItem.TimePickerMinuteInterval = TimeIncrement;
			}
		}

		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			return base.StartEditing(position, data, selected);
		}
	}

    /// <summary>
    /// Choice cell: shows the display text of the DataSource item whose ValueMember equals the
    /// bound value, and edits through a DetailItemComboBox fed with the same list and member names.
    /// </summary>
    public class ComboBoxEditableCell : EditableCell
    {
		/// <summary>
		/// Descriptors cached by GetText; the DataSource and member setters reset them so they are
		/// looked up again.
		/// </summary>
		private System.ComponentModel.PropertyDescriptor _valueDescriptor;
		private System.ComponentModel.PropertyDescriptor _displayDescriptor;
		private System.Collections.IList _dataSource;
		private string _displayMember;
		private string _valueMember;

		public ComboBoxEditableCell(Context context)
			: base(context, EditCellType.Choice)
		{ }

        public ComboBoxEditableCell(ComboBoxEditableCell cell)
			: base(cell)
        {
			// Only the list and member names are copied; the clone finds its own descriptors on
			// its first GetText.
			_dataSource = cell._dataSource;
			_displayMember = cell._displayMember;
			_valueMember = cell._valueMember;
		}

		public override Cell Clone()
		{
			return new ComboBoxEditableCell(this);
		}

        /// <summary>
        /// Gets or sets the data source for this ComboBox.
        /// </summary>
        public System.Collections.IList DataSource
		{
			get { return _dataSource; }
			set
			{
				_valueDescriptor = null;
				_displayDescriptor = null;
				_dataSource = value;
			}
		}

		/// <summary>
		/// Gets or sets the property that is displayed for this ComboBox.
		/// </summary>
		public string DisplayMember
		{
			get { return _displayMember; }
			set
			{
				_displayDescriptor = null;
				_displayMember = value;
			}
		}

		/// <summary>
		/// Gets or sets the property to be used as the actual value for the ComboBox.
		/// </summary>
		public string ValueMember
		{
			get { return _valueMember; }
			set
			{
				_valueDescriptor = null;
				_valueMember = value;
			}
		}

		protected override string GetText(object data)
		{
			if (data == null || CellSource == null)
				return null;

			System.Collections.IList items = DataSource;
			// Without a non-empty list and both member names, the base text is used.
			if (items == null || items.Count == 0 || string.IsNullOrEmpty(DisplayMember) || string.IsNullOrEmpty(ValueMember))
				return base.GetText(data);

			object obj = GetValue(data);
			if (obj == null)
				return null;

			// The value descriptor is looked up on the first list item, and again whenever its
			// property type differs from the bound value's type.
			if (_valueDescriptor == null || _valueDescriptor.PropertyType != obj.GetType())
				_valueDescriptor = System.ComponentModel.TypeDescriptor.GetProperties(items[0])[ValueMember];

			// Linear scan: the first item whose value equals the bound value supplies the display
			// text. With no match, the raw value is formatted instead.
			foreach (object item in items)
			{
				// 'data' can't be null here, because we check it's not null at the beginning
				object val = _valueDescriptor != null ? _valueDescriptor.GetValue(item) : item;
				if (obj.Equals(val))
				{
					// The display descriptor is resolved from the first matching item and then
					// reused.
					if (_displayDescriptor == null)
						_displayDescriptor = System.ComponentModel.TypeDescriptor.GetProperties(item)[DisplayMember];
					if (_displayDescriptor != null)
						obj = _displayDescriptor.GetValue(item);
					break;
				}
			}

			string text;
			// Style.FormatString, when set, formats the value; an empty result gives null.
			if (!string.IsNullOrEmpty(Style.FormatString))
				text = string.Format(Style.FormatString, obj);
			else
				text = obj.ToString();
			return !string.IsNullOrEmpty(text) ? text : null;
		}

		protected override void InitializeDVItem(DetailItem item)
		{
			DetailItemComboBox comboBox = item as DetailItemComboBox;
			if (comboBox != null)
			{
				comboBox.DisplayMember = DisplayMember;
				comboBox.ValueMember = ValueMember;
				comboBox.DataSource = DataSource;
			}
		}

		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			return base.StartEditing(position, data, selected);
		}
	}

	/// <summary>
	/// Check-box cell: drawn as a box with an optional tick, and toggled directly on tap without an
	/// editor.
	/// </summary>
	public class CheckEditableCell : EditableCell
	{
		public CheckEditableCell(Context context)
			: base(context, EditCellType.Check)
        {
		}

		public CheckEditableCell(CheckEditableCell cell)
			: base(cell)
		{
			ImageOn = cell.ImageOn;
			ImageOff = cell.ImageOff;
		}

		public override Cell Clone()
		{
			return new CheckEditableCell(this);
		}

		public Bitmap ImageOn { get; set; }
		public Bitmap ImageOff { get; set; }

		protected override void DrawContent(Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Paint paint)
		{
			if (CellSource == null)
				return;

			object obj = GetValue(data.Data);
			if (obj == null)
				return;

			bool val = System.Convert.ToBoolean(obj);
			paint.Color = !selected ? ForeColor : SelectedForeColor;

			// Sizes are in dp, scaled by canvas.Density over 160. When 15 dp does not fit the
			// frame, density is lowered so that it does: a 20-px frame at density 320 needs 30 px,
			// so density becomes 213, giving sdelta 7 and cdelta 11.
			int size = System.Math.Min(frame.Width, frame.Height);
			int density = canvas.Density;
			if (15 * density / 160 > size)
				density = (size * 160) / 15;
			int sdelta = 6 * density / 160;
			int cdelta = 9 * density / 160;
			int cx = frame.Left + frame.Width / 2;
			int cy = frame.Top + frame.Height / 2;
			// Near and Far alignment pull the centre in from the edge; horizontally near uses
			// sdelta and far uses cdelta, and vertically it is the reverse.
			if (Style.HorizontalAlignment == ContentAlignment.Near)
				cx = frame.Left + sdelta;
			else if (Style.HorizontalAlignment == ContentAlignment.Far)
				cx = frame.Right - cdelta;
			if (Style.VerticalAlignment == ContentAlignment.Near)
				cy = frame.Top + cdelta;
			else if (Style.VerticalAlignment == ContentAlignment.Far)
				cy = frame.Bottom - sdelta;

			if (val)
			{
				if (ImageOn != null)
				{
					canvas.DrawBitmap(ImageOn, frame.Left, frame.Top, paint);
				}
				else
				{
					// Tick of two segments: a short one down to (cx, cy + cd) and a long one up to
					// (cx + sd, cy - sd). The paint's stroke settings are restored afterwards.
					float cd = (2 * density / 160) + 0.5f;
					float sd = (7 * density / 160) + 0.5f;
					float strokeWidth = paint.StrokeWidth;
					Paint.Join strokeJoin = paint.StrokeJoin;
					Paint.Cap strokeCap = paint.StrokeCap;
					Paint.Style style = paint.GetStyle();

					paint.StrokeWidth = 3;
					paint.StrokeJoin = Paint.Join.Round;
					paint.StrokeCap = Paint.Cap.Round;
					paint.SetStyle(Paint.Style.Stroke);
					canvas.DrawLines(
						new float[]
						{
							cx - cd, cy - cd, cx, cy + cd,
							cx, cy + cd, cx + sd, cy - sd,
						}, paint);

					paint.StrokeWidth = strokeWidth;
					paint.StrokeJoin = strokeJoin;
					paint.StrokeCap = strokeCap;
					paint.SetStyle(style);
				}
			}

			// The box outline is drawn in every case except an off value with ImageOff, which is
			// drawn in its place; on values get the outline over the tick or ImageOn.
			if (!val && ImageOff != null)
			{
				canvas.DrawBitmap(ImageOff, frame.Left, frame.Top, paint);
			}
			else
			{
				// The outline is a square 10 dp wide around the centre.
				float padding = (5 * density / 160) + 0.5f;
				Paint.Style style = paint.GetStyle();

				paint.SetStyle(Paint.Style.Stroke);
				canvas.DrawRect(cx - padding, cy - padding, cx + padding, cy + padding, paint);
				paint.SetStyle(style);
			}
		}

		/// <summary>
		/// Empty because StartEditing below never creates an editor.
		/// </summary>
		protected override void InitializeDVItem(DetailItem item)
		{
		}

		/// <summary>
		/// Toggles the bound value via Convert.ToBoolean and writes it back; a null value is left
		/// as is. Returns null in every case, so no editor opens.
		/// </summary>
		protected internal override DetailItem StartEditing(System.Drawing.Point position, DataSourceItem data, bool selected)
		{
			if (data == null || data.Data == null || CellSource.SourceType == CellSourceType.Constant)
				return null;

			object obj = GetValue(data.Data);
			if (obj != null)
			{
				bool val = System.Convert.ToBoolean(obj);
				val = !val;
				SetValue(data.Data, val);
			}

			return null;
		}
	}
}
