/*
 * Edits a decimal value inside a detail list item, either by typing into an Android EditText that
 * StartEdit creates over the item's active area or by tapping optional step buttons drawn beside
 * it. Value is the stored state, and NumericValue, Text and the edit box are views of it; changes
 * to Minimum, Maximum and DecimalPlaces are pushed into the open editor. StartEdit builds and adds
 * the editor, MeasureControl and LayoutControl fit it into the space the buttons leave, and
 * FinishEdit reads it back, clamps it, hides the keyboard and disposes it. A nested key listener
 * limits keystrokes to digits, a minus sign and the culture's decimal separator.
 */
using System;
using System.Drawing;

using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;

namespace Renvaren.Controls.DetailView
{
    public class DetailItemNumeric : DetailItem
    {
        #region Fields

        /// <summary>
        /// Non-null only while an edit is open, from StartEdit until FinishEdit. Several members
        /// check it to decide whether a property change must also be pushed into the text box.
        /// </summary>
        private EditText EditControl;
        /// <summary>
        /// Starts at 0, so a new item accepts no negatives until Minimum is lowered. The key
        /// listener then also rejects the minus key.
        /// </summary>
        private decimal _minimum;
        private string _noneText;
        private int _defaultButtonWidth;
        private Bitmap _incrementButtonImage;
        private Bitmap _decrementButtonImage;
        private NumberKeyListener _customKeyListener;
        /// <summary>
        /// "{0}" is the marker for the default format. FormatValue replaces it with a pattern built
        /// from DecimalPlaces.
        /// </summary>
        private string _displayFormat = "{0}";
        /// <summary>
        /// No upper bound by default, since decimal.MaxValue is the largest decimal.
        /// </summary>
        private decimal _maximum = decimal.MaxValue;
        private int _decimals = 2;

        #endregion


        #region Constructor, Initialize

        public DetailItemNumeric()
        {
            this.Initialize();
        }


        public DetailItemNumeric(string label)
        {
            this.Label = label;
            this.Initialize();
        }


        public DetailItemNumeric(string label, DetailViewItemStyle style)
            : base(style)
        {
            this.Label = label;
            this.Initialize();
        }


        /// <summary>
        /// Value is set before IsNullable. With _minimum still 0, both the zero and the reset done
        /// by the IsNullable setter fall inside the default range. The default step-button width is
        /// 40 sp converted to pixels for the system display metrics.
        /// </summary>
        private void Initialize()
        {
            this.Buttons = ButtonsStyle.None;
            this.Increment = 1;
            this.Value = 0;
            this.IsNullable = false;
            this._noneText = "None";
            this._defaultButtonWidth = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Sp, 40, Android.Content.Res.Resources.System.DisplayMetrics);
        }

        #endregion


        #region Control events (override)

        /// <summary>
        /// When buttons are shown, this draws them and then narrows the rectangle passed to the
        /// base drawing so that the value text does not overlap them. MeasureControl and
        /// LayoutControl apply the same offset to the edit box. The buttons are drawn only while
        /// the item is enabled, but their space is reserved either way.
        /// </summary>
        protected override void DrawItemActiveArea(Canvas canvas, Rectangle rect, Paint paint)
        {
            if (this.Buttons != ButtonsStyle.None)
            {
                if (this.GetIsEnabled())
                {
                    DrawButton(canvas, this.GetDecrementButtonRect(), this.DecrementButtonImage, false, paint);
                    DrawButton(canvas, this.GetIncrementButtonRect(), this.IncrementButtonImage, true, paint);
                }

                // Right is the combined width of both buttons. For example, with two default 40 px
                // buttons it is 80: Left shifts the text by 80, Both by 40, Right not at all, and
                // every style loses 80 of width.
                int left = this.DecrementButtonWidth;
                int right = left + this.IncrementButtonWidth;

                switch (this.Buttons)
                {
                    case ButtonsStyle.Left:
                        rect.X += right;
                        break;
                    case ButtonsStyle.Both:
                        rect.X += left;
                        break;
                }

                rect.Width -= right;
            }

            base.DrawItemActiveArea(canvas, rect, paint);
        }

        /// <summary>
        /// Taps on the increment or decrement rectangle step the value. Any other tap in the active
        /// area opens the editor. The base handler runs in both cases.
        /// </summary>
        protected override void OnActiveAreaClicked(int x, int y)
        {
            bool activeArea = true;
            bool increment = true;
            if (this.Buttons != ButtonsStyle.None)
            {
                if (this.GetIncrementButtonRect().Contains(x, y))
                {
                    activeArea = false;	// increment
                }
                else if (this.GetDecrementButtonRect().Contains(x, y))
                {
                    activeArea = false;
                    increment = false;	// decrement
                }
            }

            if (activeArea)
            {
                this.StartEdit();
            }
            else
            {
                // An open editor is closed first, so its pending text is committed before the step
                // is applied to the committed value.
                if (this.EditControl != null && this.Parent != null) 
                    this.Parent._FinishEditing(false);

                decimal value = this.NumericValue;

                // The result is clamped rather than rejected, so the NumericValue assignment
                // cannot throw. For example, value 9 with Increment 5 and Maximum 10 gives 14,
                // which becomes 10.
                value += increment ? this.Increment : -this.Increment;

                if (value < this.Minimum) value = this.Minimum;
                if (value > this.Maximum) value = this.Maximum;

                this.NumericValue = value;
            }

            base.OnActiveAreaClicked(x, y);
        }
        #endregion



        #region Edit control functions (override)

        /// <summary>
        /// A second call while editing only refocuses the existing box. A new box is built only
        /// when both the parent list and the parent view are present.
        /// </summary>
        public override void StartEdit()
        {
            if (this.EditControl != null)
            {
                this.EditControl.RequestFocus();
                return;
            }

            Renvaren.Controls.Tools.BaseListView control = this.Parent;
            if (control == null || this.ParentView == null) return;

            // DisabledEvents is true while the editor is built and is cleared at the end of this
            // method. The early returns above leave it unchanged.
            this.DisabledEvents = true;


            #region CODE GENERATOR

            EditText editText = new EditText(control.Context);

            if (editText != null) 
            {
                editText.SetSingleLine(true);
                editText.SetTextColor(this.GetTextForeColor());

                bool drawBorder;
                // A visible border gives the box a layered background: a fill in TextBackColor
                // under a stroked outline in BorderColor, both with a 2 px corner radius.
                // Otherwise the background is a plain colour.
                if ((drawBorder = this.BorderColor.A != 0))
                {
                    PaintDrawable colored = new PaintDrawable(this.TextBackColor);
                    colored.SetCornerRadius(2);
                    colored.Paint.SetStyle(Paint.Style.Fill);

                    PaintDrawable border = new PaintDrawable(this.BorderColor);
                    border.SetCornerRadius(2);
                    border.Paint.SetStyle(Paint.Style.Stroke);

                    LayerDrawable shape = new LayerDrawable(new Drawable[] { colored, border });
                    editText.SetBackgroundDrawable(shape);
                    editText.SetPadding(1, 1, 1, 1);
                }
                else
                {
                    editText.SetBackgroundColor(this.TextBackColor);
                }



                // LineAlignment sets the vertical gravity and TextAlignment the horizontal
                // gravity, each mapping Near, Center and Far to start, centre and end.
                GravityFlags gravity = 0;
                switch (this.LineAlignment)
                {
                    case ContentAlignment.Near:
                        gravity |= GravityFlags.Top;
                        break;
                    case ContentAlignment.Center:
                        gravity |= GravityFlags.CenterVertical;
                        break;
                    case ContentAlignment.Far:
                        gravity |= GravityFlags.Bottom;
                        break;
                }

                switch (this.TextAlignment)
                {
                    case ContentAlignment.Near:
                        gravity |= GravityFlags.Left;
                        break;
                    case ContentAlignment.Center:
                        gravity |= GravityFlags.CenterHorizontal;
                        break;
                    case ContentAlignment.Far:
                        gravity |= GravityFlags.Right;
                        break;
                }
                editText.Gravity = gravity;

                // When the box is empty the hint shows NoneText, the same text the Text property
                // reports for a null value.
                editText.Hint = this.NoneText;
                editText.SetTypeface(this.TextTypeface, TypefaceStyle.Normal);
                editText.SetTextSize(Android.Util.ComplexUnitType.Px, this.TextFontHeight);
                editText.Text = this.Text;
                editText.SetPadding(2, 0, 2, 0);

                // The listener goes on before the text is adjusted. The text is then clamped into
                // range and overwritten with the formatted value, or with empty text for null.
                // Decimals beyond DecimalPlaces are cut last.
                this.SetKeyListener(editText);
                this.SetEditControlMinimum(editText, this.Minimum);
                this.SetEditControlMaximum(editText, this.Maximum);
                if (this.Value == null)
                {
                    this.SetEditControlNoneValue(editText);
                }
                else
                {
                    this.SetEditControlValue(editText, this.NumericValue);
                }
                this.SetEditControlDecimalPlaces(editText, this.DecimalPlaces);

                // Selecting everything means the first keystroke replaces the whole value instead
                // of appending to it.
                editText.SelectAll();



                // This holds the text from before each change. AfterTextChanged puts it back when
                // a parsed value falls outside Minimum..Maximum on the side that more typing
                // cannot bring back, such as a positive number above Maximum. A prefix such as
                // "1" on the way to "15" with Minimum 10 stays, and FinishEdit clamps it.
                // Unparsable text, such as "-" or "", is left alone until FinishEdit.
                Java.Lang.ICharSequence prevText = null;

                // BeforeTextChanged
                editText.BeforeTextChanged += (s, e) =>
                {
                    Java.Lang.ICharSequence cs = e.Text as Java.Lang.ICharSequence;
                    // Stores a copy of the whole current text, not only the changed span, so
                    // AfterTextChanged can restore the full previous content.
                    prevText = cs.SubSequenceFormatted(0, cs.Length());
                };

                // AfterTextChanged
                editText.AfterTextChanged += (s, e) =>
                {
                    // For example, with Minimum -5 and Maximum 100, typing "1000" parses as 1000
                    // and is rolled back to "100". Typing "-7" parses below -5 and is rolled back.
                    // Typing "-" is unparsable and stays.
                    decimal decValue = 0;
                    IEditable txt = e.Editable;
                    if (decimal.TryParse(txt.ToString(), out decValue))
                    {
                        if ((decValue < Minimum && decValue < 0) || (decValue > Maximum && decValue > 0))
                        {
                            // Calling Replace re-raises the text-change events. This time prevText
                            // is an accepted value, so the rollback does not loop.
                            txt.Replace(0, txt.Length(), prevText);
                        }
                    }
                };

                // The keyboard's action key shows Next or Done depending on
                // MoveEditToNextItemOnReturn. The handler below maps the action it receives to the
                // parent list's finish call.
                editText.ImeOptions = this.MoveEditToNextItemOnReturn ? ImeAction.Next : ImeAction.Done;
                editText.EditorAction += _TextBox_EditorAction;

                this.EditControl = editText;

                if (this.ParentView != null) 
                {
                    this.ParentView.AddView(this.EditControl);
                    this.ParentView.Invalidate();
                }

                this.EditControl.RequestFocus();

                // Opening the soft keyboard right after focusing lets the user type at once
                // without tapping the box.
                Android.Views.InputMethods.InputMethodManager imeManager = (Android.Views.InputMethods.InputMethodManager)EditControl.Context.GetSystemService(Android.Content.Context.InputMethodService);
                imeManager.ShowSoftInput(EditControl, 0);

                // The box is sized and placed right away rather than waiting for the next layout
                // pass. DrawContent stays false while the editor is shown and is set back to true
                // in FinishEdit.
                this.MeasureControl();
                this.LayoutControl();
                this.DrawContent = false;
            }
            #endregion

            this.DisabledEvents = false;
        }


        /// <summary>
        /// Done passes false and Next passes true to the parent list's _FinishEditing. Other editor
        /// actions are ignored, and nothing happens when the item has no parent.
        /// </summary>
        private void _TextBox_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (this.Parent != null)
            {
                if (e.ActionId == ImeAction.Done)
                {
                    this.Parent._FinishEditing(false);
                }
                else if (e.ActionId == ImeAction.Next)
                {
                    this.Parent._FinishEditing(true);
                }
            }
        }


        /// <summary>
        /// Empty text becomes null only when IsNullable is set. Otherwise empty text leaves Value
        /// as it was. After the value is written back, the box is removed from the parent view,
        /// unhooked and disposed, and the keyboard is hidden unless keepKeyboard is true.
        /// </summary>
        protected override void FinishEdit(bool keepKeyboard)
        {
            if (this.EditControl != null)
            {
                if (this.GetEditControlNoneValue(this.EditControl))
                {
                    if (this.IsNullable)
                    {
                        this.Value = null;
                    }
                }
                else
                {
                    // Unparsable text, such as a lone "-", comes back from GetEditControlValue as
                    // Minimum. A partly typed value still outside the range is clamped to it.
                    decimal editValue = this.GetEditControlValue(this.EditControl);
                    if (editValue < this.Minimum) editValue = this.Minimum;
                    if (editValue > this.Maximum) editValue = this.Maximum;
                    this.NumericValue = editValue;
                }

                if (!keepKeyboard)
                {
                    Android.Views.InputMethods.InputMethodManager manager = (Android.Views.InputMethods.InputMethodManager)EditControl.Context.GetSystemService(Android.Content.Context.InputMethodService);
                    manager.HideSoftInputFromWindow(EditControl.WindowToken, 0);
                }
                if (this.ParentView != null)
                {
                    this.ParentView.RemoveView(this.EditControl);
                }
                // The handler is removed before Dispose so the disposed box no longer refers to
                // this item. EditControl is cleared even when no editor was open, so the base call
                // always sees a closed state.
                this.EditControl.EditorAction -= _TextBox_EditorAction;
                this.EditControl.Dispose();
            }
            this.EditControl = null;
            this.DrawContent = true;
            base.FinishEdit(keepKeyboard);
        }
        
        public override bool HasKeyboardInput
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Overrides

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return "DetailItemNumeric";

            return Name;
        }
        
        /// <summary>
        /// Gives the edit box an exact size: the active area minus the buttons, plus 4 px of width.
        /// Height without a border is the smaller of one text line and the area. With a border it
        /// is the area height plus 2. LayoutControl inflates the rectangle by the same amounts so
        /// the measured and laid-out sizes agree.
        /// </summary>
        public override void MeasureControl()
        {
            if (this.EditControl != null)
            {
                Rectangle activeRect = this.GetActivePartBounds();

                if (this.Buttons != ButtonsStyle.None)
                {
                    int left = this.DecrementButtonWidth;
                    int right = left + this.IncrementButtonWidth;

                    switch (this.Buttons)
                    {
                        case ButtonsStyle.Left:
                            activeRect.X += right;
                            break;
                        case ButtonsStyle.Both:
                            activeRect.X += left;
                            break;
                    }

                    activeRect.Width -= right;
                }

                // For example, with a 60 px area and a 40 px line height, the borderless box is 40
                // px tall and the bordered one 62 px.
                int height = this.BorderColor.A == 0 ? Math.Min(this.EditControl.LineHeight, activeRect.Height) : activeRect.Height + 2;

                this.EditControl.Measure(View.MeasureSpec.MakeMeasureSpec(activeRect.Width + 4, Android.Views.MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, Android.Views.MeasureSpecMode.Exactly));
            }
        }

        public override void LayoutControl()
        {
            if (this.EditControl != null)
            {
                Rectangle activeRect = this.GetActivePartBounds();

                if (this.Buttons != ButtonsStyle.None)
                {
                    int left = this.DecrementButtonWidth;
                    int right = left + this.IncrementButtonWidth;

                    switch (this.Buttons)
                    {
                        case ButtonsStyle.Left:
                            activeRect.X += right;
                            break;
                        case ButtonsStyle.Both:
                            activeRect.X += left;
                            break;
                    }

                    activeRect.Width -= right;
                }

                // A bordered box covers the whole area grown by 1 px on every side. A borderless
                // box keeps its measured height and is placed by LineAlignment. For example, with
                // an area 60 tall and a box 40 tall, Center moves it down (60 - 40) / 2 = 10 and
                // Far moves it down 20.
                if (this.BorderColor.A != 0)
                {
                    activeRect.Inflate(1, 1);
                }
                else
                {
                    int height = Math.Min(this.EditControl.MeasuredHeight, activeRect.Height);
                    if (this.LineAlignment == ContentAlignment.Center || this.LineAlignment == ContentAlignment.Far)
                    {
                        int restHeight = activeRect.Height - height;
                        if (this.LineAlignment == ContentAlignment.Center)
                        {
                            restHeight /= 2;
                        }
                        activeRect.Y += restHeight;
                    }
                    activeRect.Height = height;

                    activeRect.Inflate(2, 0);
                }

                this.EditControl.Layout(activeRect.Left, activeRect.Top, activeRect.Right, activeRect.Bottom);
                this.EditControl.RequestFocus();
            }
        }
        
        /// <summary>
        /// Keeps an open editor in step with a Value set from code. The text is rewritten from
        /// Value, so any unsaved typing is lost.
        /// </summary>
        protected override void UpdateControl(object value)
        {
            if (this.EditControl != null)
            {
                if (this.Value == null)
                {
                    this.SetEditControlNoneValue(this.EditControl);
                }
                else
                {
                    this.SetEditControlValue(this.EditControl, this.NumericValue);
                }
            }
        }

        /// <summary>
        /// An Android view can have only one parent, so when the item moves to another view group
        /// the open editor is detached from its old parent before being added to the new one.
        /// </summary>
        protected internal override ViewGroup ParentView
        {
            get
            {
                return base.ParentView;
            }
            set
            {
                base.ParentView = value;
                EditText editControl = this.EditControl;
                if (editControl != null)
                {
                    if (editControl.Parent != null) 
                    {
                        (editControl.Parent as ViewGroup).RemoveView(editControl);
                    }
                    if (this.ParentView != null)
                    {
                        this.ParentView.AddView(editControl);
                        editControl.RequestFocus();
                    }
                }
            }
        }
        #endregion


        #region Properties

        /// <summary>
        /// Always derived from Value: NoneText for null, otherwise the formatted number. The setter
        /// is empty, so assignments are ignored.
        /// </summary>
        public override string Text
        {
            get
            {
                if (this.Value == null)
                {
                    return this._noneText;
                }

                return this.FormatValue(this.NumericValue);
            }
            set
            {
            }
        }


        /// <summary>
        /// Null or empty input is stored as "{0}", which brings back the DecimalPlaces-based
        /// default in FormatValue.
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                return this._displayFormat;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    value = "{0}";

                if (this._displayFormat != value)
                {
                    this._displayFormat = value;
                    this.OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Reads as 0 both for a null Value and for a Value that Convert.ToDecimal cannot convert.
        /// Writing goes through the range-checking Value setter, so callers must clamp first, as
        /// the step and FinishEdit paths do.
        /// </summary>
        public decimal NumericValue
        {
            get
            {
                object value = this.Value;
                if (value == null)
                    return 0;

                try
                {
                    return Convert.ToDecimal(value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            set
            {
                this.Value = value;
            }
        }


        /// <summary>
        /// Changing Minimum while editing also swaps the key listener, because the minus key is
        /// allowed only when Minimum is below zero. The edit text is then pulled up to the new
        /// Minimum.
        /// </summary>
        public decimal Minimum
        {
            get
            {
                return this._minimum;
            }
            set
            {
                if (this._minimum != value)
                {
                    this._minimum = value;
                    if (this.EditControl != null)
                    {
                        this.SetKeyListener(this.EditControl);
                        this.SetEditControlMinimum(this.EditControl, this._minimum);
                    }
                    // Raising Minimum above Maximum drags Maximum up with it, never the other way
                    // round. Maximum is raised before the value is pulled into range, so the range
                    // stays consistent. Setting Maximum can in turn set Minimum, but the values
                    // are equal by then, so the recursion stops.
                    if (this.Maximum < this._minimum)
                    {
                        this.Maximum = this._minimum;
                    }
                    if (this.NumericValue < this._minimum)
                    {
                        this.NumericValue = this._minimum;
                    }
                }
            }
        }


        /// <summary>
        /// Mirrors Minimum. Lowering Maximum below Minimum drags Minimum down, and a value above
        /// the new Maximum is lowered to it. The key listener is not replaced, since it depends
        /// only on Minimum and DecimalPlaces.
        /// </summary>
        public decimal Maximum
        {
            get
            {
                return this._maximum;
            }
            set
            {
                if (this._maximum != value)
                {
                    this._maximum = value;
                    if (this.EditControl != null)
                    {
                        this.SetEditControlMaximum(this.EditControl, this._maximum);
                    }
                    if (this.Minimum > this._maximum)
                    {
                        this.Minimum = this._maximum;
                    }
                    if (this.NumericValue > this._maximum)
                    {
                        this.NumericValue = this._maximum;
                    }
                }
            }
        }


        /// <summary>
        /// Negative counts are treated as 0. While editing, the listener is swapped because the
        /// decimal key is allowed only when this is above zero, and the text is cut to the new
        /// count.
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return this._decimals;
            }
            set
            {
                if (value < 0)
                    value = 0;

                if (this._decimals != value)
                {
                    this._decimals = value;
                    if (this.EditControl != null)
                    {
                        this.SetKeyListener(this.EditControl);
                        this.SetEditControlDecimalPlaces(this.EditControl, this._decimals);
                    }
                    this.OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// decVal is used only for the range check. A null input is checked as Minimum when zero
        /// lies outside the range, or as zero when it does not. When nullable, it is checked as
        /// Minimum. Out-of-range input throws ArgumentOutOfRangeException, and Convert.ToDecimal
        /// throws for values it cannot convert. The input itself, not decVal, is what reaches
        /// base.Value.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                decimal decVal;
                if (value == null)
                {
                    if (!this.IsNullable)
                    {
                        if (this.Minimum > 0 || this.Maximum < 0)
                        {
                            decVal = this.Minimum;
                        }
                        else
                        {
                            decVal = 0;
                        }
                    }
                    else
                    {
                        decVal = this.Minimum;
                    }
                }
                else
                {
                    decVal = Convert.ToDecimal(value);
                }

                if (decVal < this.Minimum || decVal > this.Maximum)
                    throw new ArgumentOutOfRangeException("Must be between Minimum and Maximum!");

                if (this.IsNullable && value == null) 
                {
                    base.Value = null;
                }
                else
                {
                    base.Value = value;
                }
            }
        }


        public override bool IsNullable
        {
            get
            {
                return base.IsNullable;
            }
            // Turning nullability off always resets Value to Minimum, even when the current value
            // was a valid number.
            set
            {
                if (this.IsNullable != value)
                {
                    base.IsNullable = value;
                    if (!value)
                        this.Value = this._minimum;

                    this.OnPropertyChanged();
                }
            }
        }

        public string NoneText
        {
            get
            {
                return this._noneText;
            }
            set
            {
                if (this._noneText != value)
                {
                    this._noneText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Chooses which action key StartEdit puts on the keyboard for this item.
        /// </summary>
        public bool MoveEditToNextItemOnReturn { get; set; }

        #endregion

        #region Protected functions


        /// <summary>
        /// The default "{0}" becomes a fixed pattern with DecimalPlaces zeros after the point. For
        /// example, with 2 places the pattern is "{0:0.00}" and 3.5 displays as "3.50". Any custom
        /// DisplayFormat is passed to string.Format unchanged and ignores DecimalPlaces.
        /// </summary>
        protected override string FormatValue(object value)
        {
            string displayFormat = this._displayFormat;
            // default format string
            if (this._displayFormat == "{0}")
            {
                displayFormat = "{0:0.";
                for (int i = 0; i < this._decimals; i++)
                {
                    displayFormat += "0";
                }
                displayFormat += "}";
            }
            return string.Format(displayFormat, value);
        }
        #endregion


        #region Private functions
        /// <summary>
        /// Copies the editor text into the value. Empty text becomes null only for a nullable item;
        /// other text goes through GetEditControlValue, so unparsable input becomes Minimum.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            if (this.EditControl != null)
            {
                if (this.IsNullable && this.GetEditControlNoneValue(this.EditControl)) 
                {
                    Value = null;
                }
                else
                {
                    this.NumericValue = this.GetEditControlValue(this.EditControl);
                }
            }
        }

        #endregion


        #region Buttons

        /// <summary>
        /// The amount one tap on a step button adds or subtracts. Initialize sets it to 1.
        /// </summary>
        public decimal Increment { get; set; }


        /// <summary>
        /// Where the step buttons sit. Left puts decrement then increment at the left edge, Right
        /// puts decrement then increment at the right edge, Both puts decrement on the left and
        /// increment on the right, and None hides them.
        /// </summary>
        public enum ButtonsStyle
        {
            None,
            Left,
            Right,
            Both,
        }

        public ButtonsStyle Buttons { get; set; }


        /// <summary>
        /// A bitmap's own pixel width is used when an image is set. Otherwise the 40 sp default
        /// applies. Drawing, hit testing and editor layout all use this width.
        /// </summary>
        protected virtual int IncrementButtonWidth
        {
            get
            {
                if (this.IncrementButtonImage != null)
                    return this.IncrementButtonImage.Width;

                return this._defaultButtonWidth;
            }
        }

        public Bitmap IncrementButtonImage
        {
            get
            {
                return this._incrementButtonImage;
            }
            set
            {
                if (this._incrementButtonImage != value)
                {
                    this._incrementButtonImage = value;
                    this.OnPropertyChanged();
                }
            }
        }

        protected virtual int DecrementButtonWidth
        {
            get
            {
                if (this.DecrementButtonImage != null)
                    return this.DecrementButtonImage.Width;

                return this._defaultButtonWidth;
            }
        }

        public Bitmap DecrementButtonImage
        {
            get
            {
                return this._decrementButtonImage;
            }
            set
            {
                if (this._decrementButtonImage != value)
                {
                    this._decrementButtonImage = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only moves the text when its parsed value is below the limit. Empty or unparsable text
        /// parses as Minimum, so it is rewritten only when a lower bound is passed in.
        /// </summary>
        private void SetEditControlMinimum(EditText control, decimal minimum)
        {
            if (this.GetEditControlValue(control) < minimum)
                this.SetEditControlValue(control, minimum);
        }

        private void SetEditControlMaximum(EditText control, decimal maximum)
        {
            if (this.GetEditControlValue(control) > maximum)
                this.SetEditControlValue(control, maximum);
        }

        /// <summary>
        /// Cuts the text after its last '.' to at most decimalPlaces digits without rounding. For
        /// example, "3.14159" with 2 places gives restLengthAfterDot 5 and Remove(7 - 5 + 2) =
        /// Remove(4), leaving "3.14". With 0 places, "3.14" becomes "3".
        /// </summary>
        private void SetEditControlDecimalPlaces(EditText control, int decimalPlaces)
        {
            string txt = control.Text.ToString();
            if (txt != null && txt.Length > 0)
            {
                int indexOfDot = txt.LastIndexOf('.');
                if (indexOfDot >= 0)
                {
                    if (decimalPlaces == 0)
                    {
                        control.Text = control.Text.ToString().Remove(indexOfDot);
                    }
                    else
                    {
                        int restLengthAfterDot = txt.Length - indexOfDot - 1;
                        if (restLengthAfterDot > decimalPlaces)
                        {
                            control.Text = control.Text.ToString().Remove(txt.Length - restLengthAfterDot + decimalPlaces);
                        }
                    }
                }
            }
        }

        private void SetEditControlNoneValue(EditText control)
        {
            control.Text = string.Empty;
        }

        /// <summary>
        /// Empty text in the box is what stands for a null value, in the same way that
        /// SetEditControlNoneValue writes it.
        /// </summary>
        private bool GetEditControlNoneValue(EditText control)
        {
            return string.IsNullOrEmpty(control.Text.ToString());
        }

        /// <summary>
        /// Writes the value with exactly DecimalPlaces digits after the point, using the same
        /// pattern as the default display format.
        /// </summary>
        private void SetEditControlValue(EditText control, decimal value)
        {
            string displayFormat = "{0:0.";
            for (int i = 0; i < this._decimals; i++)
            {
                displayFormat += "0";
            }
            displayFormat += "}";
            control.Text = string.Format(displayFormat, value);
        }

        /// <summary>
        /// Convert.ToDecimal parses with the current culture and throws FormatException for empty
        /// or malformed text. That case is mapped to Minimum, which is always inside the range.
        /// </summary>
        private decimal GetEditControlValue(EditText control)
        {
            string txt = control.Text.ToString();

            try
            {
                return Convert.ToDecimal(txt);
            }
            catch (Exception)
            {
                return this.Minimum;
            }
        }

        /// <summary>
        /// Starts from the active area. For Left, the increment button sits just right of the
        /// decrement button. For every other style it sits at the right edge. In both cases its
        /// width is IncrementButtonWidth.
        /// </summary>
        protected Rectangle GetIncrementButtonRect()
        {
            Rectangle frame = this.GetActivePartBounds();
            int decrementWidth = this.IncrementButtonWidth;
            if (Buttons == ButtonsStyle.Left)
            {
                frame.X += DecrementButtonWidth;
            }
            else
            {
                frame.X = frame.Right - decrementWidth;
            }
            frame.Width = decrementWidth;
            return frame;
        }

        /// <summary>
        /// The decrement button stays at the left edge except for Right, where it sits just left of
        /// the increment button at the right edge.
        /// </summary>
        protected Rectangle GetDecrementButtonRect()
        {
            Rectangle frame = this.GetActivePartBounds();
            int incrementWidth = this.DecrementButtonWidth;
            if (Buttons == ButtonsStyle.Right)
            {
                frame.X = frame.Right - incrementWidth - IncrementButtonWidth;
            }
            frame.Width = incrementWidth;
            return frame;
        }

        /// <summary>
        /// Without an image, this draws a chevron in the text colour centred in the frame. The legs
        /// span 9.5 px on each side and sit 3 px above and below the centre, so up=true points
        /// upward and false points downward. Stroke width, cap and join are restored afterwards
        /// because the paint is shared with the rest of the item's drawing.
        /// </summary>
        private void DrawButton(Canvas canvas, RectangleF frame, Bitmap image, bool up, Paint paint)
        {
            if (image == null)
            {
                float distance = 3;
                float middleY = frame.Top + frame.Height / 2;
                float middleX = frame.Left + frame.Width / 2;

                float yPos = up ? -distance : distance;
                float strokeWidth = paint.StrokeWidth;
                Paint.Cap cap = paint.StrokeCap;
                Paint.Join join = paint.StrokeJoin;

                paint.StrokeWidth = distance;
                paint.StrokeCap = Paint.Cap.Round;
                paint.StrokeJoin = Paint.Join.Round;

                paint.Color = GetTextForeColor();
                canvas.DrawLine(middleX - 9.5f, middleY - yPos, middleX, middleY + yPos, paint);
                canvas.DrawLine(middleX, middleY + yPos, middleX + 9.5f, middleY - yPos, paint);

                paint.StrokeWidth = strokeWidth;
                paint.StrokeCap = cap;
                paint.StrokeJoin = join;
            }
            else
            {
                // A bitmap is drawn at the frame's left edge and centred vertically. For example,
                // a 30 px image in a 50 px frame is drawn 10 px down.
                float yOffset = (float)Math.Floor((frame.Height - image.Height) / 2);
                canvas.DrawBitmap(image, frame.Left, frame.Top + yOffset, paint);
            }
        }

        #endregion

        #region Key listener

        /// <summary>
        /// A custom listener replaces the built-in digits listener. Setting null goes back to the
        /// built-in one. Outside an edit, SetKeyListener receives a null box and does nothing.
        /// </summary>
        protected NumberKeyListener KeyListener
        {
            get
            {
                return this._customKeyListener;
            }
            set
            {
                this._customKeyListener = value;
                this.SetKeyListener(this.EditControl);
            }
        }

        private void SetKeyListener(EditText editText)
        {
            if (editText != null)
            {
                if (this._customKeyListener == null)
                {
                    // The built-in listener allows a minus sign only when negatives are in range,
                    // and a decimal separator only when decimals are allowed.
                    editText.KeyListener = DigitsKeyListenerEx.GetInstance(this.Minimum < 0, this.DecimalPlaces > 0);
                }
                else
                {
                    editText.KeyListener = this._customKeyListener;
                }
            }
        }

        #endregion

        #region DigitsKeyListenerEx

        /// <summary>
        /// An input filter and key listener that accept digits, at most one leading minus and at
        /// most one decimal separator. Each of the four sign/decimal combinations gets one shared
        /// instance.
        /// </summary>
        private class DigitsKeyListenerEx : NumberKeyListener
        {
            private const int SIGN = 1;
            private const int DECIMAL = 2;
            /// <summary>
            /// The two flags are bits, so (SIGN | DECIMAL) + 1 = 4 slots cover the indices 0 to 3.
            /// </summary>
            private static DigitsKeyListenerEx[] _instance = new DigitsKeyListenerEx[(SIGN | DECIMAL) + 1];

            /// <summary>
            /// Returned from the filter to reject an insertion entirely.
            /// </summary>
            private static Java.Lang.String EMPTY = new Java.Lang.String(string.Empty);

            private char[] _accepted;

            private bool _sign;
            private bool _decimal;

            /// <summary>
            /// '\0' means the separator has not been read yet. The first instance fills it from the
            /// current culture, and every later instance reuses that value.
            /// </summary>
            private static char _decimalSeperator = '\0';

            public DigitsKeyListenerEx(bool useSign, bool useDecimal)
            {
                this._sign = useSign;
                this._decimal = useDecimal;

                if (_decimalSeperator == 0)
                {
                    string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // Only a one-character separator can be typed as a key. Any other form falls
                    // back to '.'.
                    if (decimalSeparator != null && decimalSeparator.Length == 1)
                    {
                        _decimalSeperator = decimalSeparator[0];
                    }
                    else
                    {
                        _decimalSeperator = '.';
                    }
                }


                string accepted = "0123456789";
                if (this._sign)
                {
                    accepted += "-";
                }
                if (this._decimal)
                {
                    accepted += _decimalSeperator;
                }
                this._accepted = accepted.ToCharArray();
            }


            public static DigitsKeyListenerEx GetInstance(bool useSign, bool useDecimal)
            {
                int id = (useSign ? SIGN : 0) | (useDecimal ? DECIMAL : 0);
                if (_instance[id] == null)
                {
                    _instance[id] = new DigitsKeyListenerEx(useSign, useDecimal);
                }
                return _instance[id];
            }


            protected override char[] GetAcceptedChars()
            {
                return _accepted;
            }


            /// <summary>
            /// Tells the soft keyboard to show a number layout, with sign and decimal keys when
            /// they are allowed.
            /// </summary>
            public override InputTypes InputType
            {
                get
                {
                    InputTypes type = InputTypes.ClassNumber;
                    if (_sign)
                    {
                        type |= InputTypes.NumberFlagSigned;
                    }
                    if (_decimal)
                    {
                        type |= InputTypes.NumberFlagDecimal;
                    }
                    return type;
                }
            }



            /// <summary>
            /// Returning null accepts the insertion unchanged, EMPTY rejects it, and any other
            /// sequence replaces it. A typed '.' is first turned into the culture separator so that
            /// a point key still works where the separator is a comma. The base filter then drops
            /// characters that are not accepted.
            /// </summary>
            public override Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                bool decimalSubsituted = false;
                if (_decimal)
                {
                    char decimalPoint = '.';
                    if (decimalPoint.CompareTo(_decimalSeperator) != 0)
                    {
                        string sourceStr = source.ToString();
                        string substituted = sourceStr.Replace(decimalPoint, _decimalSeperator);
                        if (sourceStr.CompareTo(substituted) != 0)
                        {
                            source = new Java.Lang.String(substituted);
                            decimalSubsituted = true;
                        }
                    }
                }

                Java.Lang.ICharSequence superResult = base.FilterFormatted(source, start, end, dest, dstart, dend);

                if (!(_sign || _decimal))
                {
                    return superResult;
                }

                // A filtered result becomes the new source that is checked below. When the base
                // filter accepted everything but '.' was substituted, the substituted text must be
                // returned instead of null, or the original '.' would be inserted.
                if (superResult != null)
                {
                    source = superResult;
                    start = 0;
                    end = superResult.Length();
                }
                else if (decimalSubsituted)
                {
                    superResult = source;
                }

                int sign = -1;
                int dec = -1;
                int dlen = dest.Length();

                // Records any sign or separator that lies in the existing text before the
                // insertion point. Characters inside the replaced range dstart..dend are skipped
                // because they are about to be overwritten.
                for (int i = 0; i < dstart; i++)
                {
                    char c = dest.CharAt(i);
                    if (c == '-')
                    {
                        sign = i;
                    }
                    else if (c == _decimalSeperator)
                    {
                        dec = i;
                    }
                }

                for (int i = dend; i < dlen; i++)
                {
                    char c = dest.CharAt(i);
                    if (c == '-')
                    {	
                        return EMPTY; // Nothing can be inserted in front of a sign.
                    }
                    else if (c == _decimalSeperator)
                    {
                        dec = i;
                    }
                }

                SpannableStringBuilder stripped = null;

                // The source is scanned backward so that deleting a character never shifts the
                // positions of characters still to be checked. As a result, the last separator in
                // the inserted text is the one kept. For example, pasting "3.4.5" at the end of
                // "12" keeps the second '.', deletes the first, and gives "1234.5".
                for (int i = end - 1; i >= start; i--)
                {
                    char c = source.CharAt(i);
                    bool strip = false;

                    if (c == '-')
                    {
                        // A minus survives only as the first inserted character, inserted at
                        // position 0, and only when the text has no sign yet.
                        if (i != start || dstart != 0)
                        {
                            strip = true;
                        }
                        else if (sign >= 0)
                        {
                            strip = true;
                        }
                        else
                        {
                            sign = i;
                        }
                    }
                    else if (c == _decimalSeperator)
                    {
                        if (dec >= 0)
                        {
                            strip = true;
                        }
                        else
                        {
                            dec = i;
                        }
                    }

                    if (strip)
                    {
                        if (end == start + 1)
                        {
                            return EMPTY;	// Only one character, and it was stripped
                        }

                        if (stripped == null)
                        {
                            stripped = new SpannableStringBuilder(source, start, end);
                        }

                        stripped.Delete(i - start, i + 1 - start);
                    }
                }

                if (stripped != null)
                {
                    return stripped;
                }
                else if (superResult != null)
                {
                    return superResult;
                }

                return null;
            }
        }


        #endregion
    }
}
