/*
 * Shows a labeled text value inside a detail list and edits it in place with a native EditText.
 * While idle, the item paints its formatted DisplayText onto the canvas. A click calls StartEdit,
 * which builds an EditText styled to match, adds it to ParentView and sizes it through
 * MeasureControl and LayoutControl, then stops the painted text by clearing DrawContent. The IME
 * Done or Next action hands control back to the parent list, and FinishEdit copies the edited text
 * into Text, removes and disposes the editor and restores painting. Property setters push their
 * changes into a live editor, and multiline items can grow their row height to fit the text.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Runtime;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Util;
using Android.Views.InputMethods;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.DetailView
{
    public class DetailItemTextBox : DetailItem
    {
        /// <summary>
        /// Text, Email and Url map to fixed InputTypes combinations; Custom means InputType holds
        /// some other value and is left as given.
        /// </summary>
        public enum TextKind
        {
            Text = 0,
            Email,
            Url,
            Custom
        }

        public DetailItemTextBox()
        {
            Initialize();
        }

        public DetailItemTextBox(string label)
        {
            Label = label;
            Initialize();
        }

        public DetailItemTextBox(string label, DetailViewItemStyle style) : base(style)
        {
            Label = label;
            Initialize();
        }

        /// <summary>
        /// Shared by all constructors: single-line, no length limit, an auto-height range of 3 to
        /// 10 lines, and setting Kind to Text also sets InputType to ClassText.
        /// </summary>
        void Initialize()
        {
            _maxLength = 0;
            _multiline = false;
            _wordWrap = false;
            _password = false;
            _minLines = 3;
            _maxLines = 10;
            this.Kind = TextKind.Text;
        }

        private string _displayText = String.Empty;
        protected virtual string DisplayText { get { return _displayText; } }

        private string _displayFormat = String.Empty;
        /// <summary>
        /// Recomputes the cached display string before notifying the base class, so every setter
        /// that calls this also refreshes what DrawItemActiveArea paints. With no DisplayFormat the
        /// raw Text is shown; otherwise Value is passed as argument 0, so a format of "Total: {0}"
        /// with Value 7 gives "Total: 7".
        /// </summary>
        protected override void OnPropertyChanged()
        {
            if (string.IsNullOrEmpty(_displayFormat))
                _displayText = Text;
            else
                _displayText = string.Format(_displayFormat, Value);

            if (string.IsNullOrEmpty(_displayText))
                _displayText = String.Empty;
            else if (_password && !_multiline)
                _displayText = new string('•', _displayText.Length);
            base.OnPropertyChanged();
        }

        public string DisplayFormat
        {
            get { return _displayFormat; }
            set
            {
                // Null is stored as empty so the comparison below and the IsNullOrEmpty test in
                // OnPropertyChanged treat both the same.
                if (value == null) value = String.Empty;
                if (_displayFormat != value)
                {
                    _displayFormat = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Paints the idle value: a background fill when TextBackColor is not fully transparent,
        /// then the text unless DrawContent is false, which StartEdit sets while the editor covers
        /// the area.
        /// </summary>
        protected override void DrawItemActiveArea(Canvas canvas, System.Drawing.Rectangle rect, Paint paint)
        {
            if (TextBackColor.A != 0)
            {
                paint.Color = this.TextBackColor;
                canvas.DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
            }

            if (this.DrawContent)
            {
                paint.SetTypeface(this.TextTypeface);
                paint.TextSize = this.TextFontHeight;
                // A single line is one FontSpacing high; multiline text is measured at the area
                // width, so wrapping decides the height.
                float lineHeight = paint.FontSpacing;
                int lh = (int)lineHeight;
                float density = 1;
                if (_multiline)
                {
                    density = this.ParentView == null ? 1 : this.ParentView.Context.Resources.DisplayMetrics.Density;
                    int lc;
                    lh = Tools.TextDrawer.GetTextHeight(this.DisplayText, paint, rect.Width, density, out lc);
                }

                // Near keeps the text at the top. For Center or Far the free space goes above the
                // text: a 50-pixel area with 20-pixel text gets offset 30, halved to 15 for
                // Center; text taller than the area is never shifted upward.
                if (LineAlignment == ContentAlignment.Center || LineAlignment == ContentAlignment.Far)
                {
                    float offset = rect.Height - lh;
                    if (offset < 0)
                        offset = 0;
                    if (LineAlignment == ContentAlignment.Center)
                        offset /= 2;
                    rect.Y += (int)System.Math.Floor(offset);
                }
                // The rect handed to DrawText is cut to the text height after the vertical shift.
                rect.Height = lh;
                paint.Color = GetTextForeColor();
                paint.SetStyle(Paint.Style.FillAndStroke);
                Tools.TextDrawer.DrawText(canvas, this.DisplayText, rect, GetTextAlignment(this.TextAlignment), paint, _multiline, density);
            }
        }

        protected override void OnActiveAreaClicked(int x, int y)
        {
            StartEdit();
            base.OnActiveAreaClicked(x, y);
        }

        internal EditText EditControl = null;

        /// <summary>
        /// Reuses an existing editor by refocusing it. Otherwise nothing happens until the item has
        /// both a Parent list and a ParentView, and DisabledEvents is held true while the editor is
        /// built and shown.
        /// </summary>
        public override void StartEdit()
        {
            if (this.EditControl != null)
                this.EditControl.RequestFocus();
            else
            {
                Tools.BaseListView pv = this.Parent;
                if (pv == null || this.ParentView == null) return;
                this.DisabledEvents = true;
                bool border = BorderColor.A != 0;

                EditText et = new EditText(pv.Context);
                et.SetSingleLine(!this.Multiline);
                et.SetTextColor(GetTextForeColor());

                // With a visible border the background is two layers, a filled rounded rectangle
                // under a stroked one in BorderColor; without it a plain TextBackColor fill is
                // used.
                if (border)
                {
                    PaintDrawable pd = new PaintDrawable(this.TextBackColor);
                    pd.SetCornerRadius(2);
                    pd.Paint.SetStyle(Paint.Style.Fill);

                    PaintDrawable pd2 = new PaintDrawable(BorderColor);
                    pd2.SetCornerRadius(2);
                    pd2.Paint.SetStyle(Paint.Style.Stroke);
                    LayerDrawable ld = new LayerDrawable(new Drawable[] { pd, pd2 });
                    et.SetBackgroundDrawable(ld);
                    et.SetPadding(1, 1, 1, 1);
                }
                else
                    et.SetBackgroundColor(TextBackColor);

                // Gravity combines the vertical choice from LineAlignment with the horizontal one
                // from TextAlignment, the same alignments DrawItemActiveArea uses when painting.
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
                et.Gravity = gravity;

                et.Hint = string.Empty;
                et.SetTypeface(this.TextTypeface, TypefaceStyle.Normal);
                et.SetTextSize(ComplexUnitType.Px, TextFontHeight);
                // The editor starts with the raw Text, not DisplayText, so formatting and bullet
                // masking apply only to painting; all text is selected so typing replaces it.
                et.Text = Text;
                et.SelectAll();
                et.SetPadding(0, 0, 0, 0);
                if (IsPassword)
                    et.TransformationMethod = new PasswordTransformationMethod();
                // A MaxLength of zero or less adds no length filter.
                if (this.MaxLength > 0)
                    et.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(MaxLength) });
                // Only single-line editors get an IME action; Next or Done follows
                // MoveEditToNextItemOnReturn and is handled in _TextBox_EditorAction.
                if (!this.Multiline)
                {
                    et.ImeOptions = this.MoveEditToNextItemOnReturn ? ImeAction.Next : ImeAction.Done;
                    et.EditorAction += _TextBox_EditorAction;
                }

                // Multiline and password flags are added only when Kind is Text; for Email, Url
                // and Custom the InputType is used as it stands.
                InputTypes it = this.InputType;
                if (this.Kind == TextKind.Text)
                {
                    if (this.Multiline)
                        it |= InputTypes.TextFlagMultiLine | InputTypes.TextFlagImeMultiLine;
                    else if (this.IsPassword)
                        it |= InputTypes.TextVariationPassword;
                }
                et.InputType = it;
                // Auto-height tracking is hooked only for multiline items with MultilineAutoheight
                // set.
                if (this.Multiline && MultilineAutoheight)
                    et.AfterTextChanged += textBox_AfterTextChanged;

                // The editor is stored and attached before measuring, because MeasureControl and
                // LayoutControl do nothing while EditControl is null.
                this.EditControl = et;
                this.ParentView.AddView(this.EditControl);
                this.ParentView.Invalidate();

                this.MeasureControl();
                this.LayoutControl();
                this.EditControl.RequestFocus();
                InputMethodManager imm = (InputMethodManager)this.EditControl.Context.GetSystemService(Context.InputMethodService);
                imm.ShowSoftInput(this.EditControl, 0);

                // Clearing DrawContent stops the painted text from showing under the editor until
                // FinishEdit sets it again.
                this.DrawContent = false;
                this.DisabledEvents = false;
            }
        }

        private int _tempAutoHeight = -1;
        /// <summary>
        /// Recomputes the row height from the editor's line count, clamped to MinLines..MaxLines,
        /// and stores it in _tempAutoHeight, which ItemHeight returns while editing. With 20-pixel
        /// lines, one typed line and MinLines 3 the target is 60; if the editor is not already 60
        /// high, 2 pixels are added, the row becomes 62 and the parent list is told to refresh.
        /// </summary>
        void textBox_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            EditText et = sender as EditText;
            if (et != null)
            {
                int lc = et.LineCount;
                int lh = et.LineHeight;
                if (lc < MinLines)
                    lc = MinLines;
                if (lc > MaxLines)
                    lc = MaxLines;
                int newHeight = lc * lh;
                if (et.Height != newHeight)
                {
                    newHeight += 2;
                    this.ItemHeight = newHeight;
                    _tempAutoHeight = newHeight;
                    Parent.DataSetChanged(false, this.ParentView);
                }
            }
        }

        /// <summary>
        /// Done finishes editing through the parent list with false and Next with true; any other
        /// action ID is ignored.
        /// </summary>
        void _TextBox_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            Tools.BaseListView pv = this.Parent;
            if (pv != null)
            {
                if (e.ActionId == ImeAction.Done)
                {
                    pv._FinishEditing(false);
                }
                else if (e.ActionId == ImeAction.Next)
                {
                    pv._FinishEditing(true);
                }
            }
        }

        /// <summary>
        /// Runs whether or not an editor exists. Handlers are detached first so later changes to
        /// the editor no longer reach this item, and the keyboard is hidden only when keepKeyboard
        /// is false.
        /// </summary>
        protected override void FinishEdit(bool keepKeyboard)
        {
            // Dropping _tempAutoHeight makes ItemHeight measure the stored Text again.
            _tempAutoHeight = -1;
            if (this.EditControl != null)
            {
                this.EditControl.EditorAction -= _TextBox_EditorAction;
                this.EditControl.AfterTextChanged -= textBox_AfterTextChanged;
                this.Text = this.EditControl.Text;
                if (!keepKeyboard)
                {
                    InputMethodManager imm = (InputMethodManager)this.EditControl.Context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(this.EditControl.WindowToken, HideSoftInputFlags.None);
                }
                if (this.EditControl.Parent != null)
                    ((ViewGroup)this.EditControl.Parent).RemoveView(this.EditControl);
                this.EditControl.Dispose();
            }
            // With the field cleared, the next StartEdit builds a fresh editor.
            this.EditControl = null;
            this.DrawContent = true;
            base.FinishEdit(keepKeyboard);
        }

        public override bool HasKeyboardInput { get { return true; } }

        public override string ToString()
        {
            if (String.IsNullOrEmpty(this.Name))
                return "DetailItemTextBox";
            return this.Name;
        }

        /// <summary>
        /// Sizes the editor to exactly the active area width. With a border the height is the area
        /// height plus 2, matching the one-pixel Inflate in LayoutControl; without one, a
        /// single-line editor gets one line height, capped at the area height minus 2, and a
        /// multiline editor gets the area height minus 2.
        /// </summary>
        public override void MeasureControl()
        {
            if (this.EditControl != null)
            {
                System.Drawing.Rectangle rect = GetActivePartBounds();
                int height = BorderColor.A == 0 ? Math.Min(EditControl.LineHeight, rect.Height - 2) : rect.Height + 2;
                if (_multiline && BorderColor.A == 0)
                    height = rect.Height - 2;
                this.EditControl.Measure(View.MeasureSpec.MakeMeasureSpec(rect.Width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            }
        }

        /// <summary>
        /// Places the editor over the active area: a bordered editor grows one pixel on each side;
        /// otherwise its measured height, capped at the area height, is placed top, centered or
        /// bottom by LineAlignment.
        /// </summary>
        public override void LayoutControl()
        {
            if (this.EditControl != null)
            {
                System.Drawing.Rectangle rect = GetActivePartBounds();
                if (BorderColor.A != 0)
                    rect.Inflate(1, 1);
                else
                {
                    int height = Math.Min(this.EditControl.MeasuredHeight, rect.Height);
                    if (LineAlignment == ContentAlignment.Center || LineAlignment == ContentAlignment.Far)
                    {
                        int offset = rect.Height - height;
                        if (LineAlignment == ContentAlignment.Center)
                            offset /= 2;
                        rect.Y += offset;
                    }
                    rect.Height = height;
                }
                this.EditControl.Layout(rect.Left, rect.Top, rect.Right, rect.Bottom);
                this.EditControl.RequestFocus();
            }
        }
        /// <summary>
        /// Pushes a changed Text into an open editor; the value argument is not read.
        /// </summary>
        protected override void UpdateControl(object value)
        {
            if (this.EditControl != null)
                this.EditControl.Text = this.Text;
        }


        private int _maxLength;
        /// <summary>
        /// Changing the limit while editing swaps only the length filter and keeps the editor's
        /// other input filters; zero or less removes the limit.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                if (_maxLength != value)
                {
                    _maxLength = value;

                    if (this.EditControl != null)
                    {
                        IInputFilter[] fl = this.EditControl.GetFilters();
                        List<IInputFilter> lfl = new List<IInputFilter>();
                        if (fl != null)
                            foreach (IInputFilter f in fl)
                                if (!(f is InputFilterLengthFilter))
                                    lfl.Add(f);
                        if (_maxLength > 0)
                        {
                            InputFilterLengthFilter flf = new InputFilterLengthFilter(_maxLength);
                            lfl.Add(flf);
                        }
                        this.EditControl.SetFilters(lfl.ToArray());
                    }
                    OnPropertyChanged();
                }
            }
        }

        bool _multiline;
        /// <summary>
        /// Switches a live editor between single-line and multi-line mode; the IME action and input
        /// flags chosen in StartEdit are not redone.
        /// </summary>
        public bool Multiline
        {
            get { return _multiline; }
            set
            {
                if (_multiline != value)
                {
                    _multiline = value;
                    if (this.EditControl != null)
                        this.EditControl.SetSingleLine(!_multiline);
                    OnPropertyChanged();
                }
            }
        }

        bool _wordWrap;
        public bool WordWrap
        {
            get { return _wordWrap; }
            set
            {
                if (_wordWrap != value)
                {
                    _wordWrap = value;
                    OnPropertyChanged();
                }
            }
        }

        bool _password;
        /// <summary>
        /// Toggling masks or unmasks a live editor and, through OnPropertyChanged, the painted
        /// bullets.
        /// </summary>
        public bool IsPassword
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    if (this.EditControl != null)
                        this.EditControl.TransformationMethod = _password ? new PasswordTransformationMethod() : null;
                    OnPropertyChanged();
                }
            }
        }

        private TextKind _textKind;
        /// <summary>
        /// Setting Kind rewrites InputType to ClassText plus the matching variation, except for
        /// Custom, which keeps the current InputType; the InputType setter in turn derives Kind, so
        /// the two stay consistent.
        /// </summary>
        public TextKind Kind
        {
            get { return _textKind; }
            set
            {
                _textKind = value;
                if (_textKind != TextKind.Custom)
                {
                    InputTypes it = InputTypes.ClassText;
                    switch (_textKind)
                    {
                        case TextKind.Email:
                            it |= InputTypes.TextVariationEmailAddress;
                            break;
                        case TextKind.Url:
                            it |= InputTypes.TextVariationUri;
                            break;
                    }
                    _inputType = it;
                }
            }
        }

        private InputTypes _inputType;
        /// <summary>
        /// Any value other than the three exact combinations Kind produces makes Kind Custom; for
        /// example ClassText with an added capitalization flag reads back as Custom.
        /// </summary>
        public InputTypes InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                if (_inputType == InputTypes.ClassText)
                    _textKind = TextKind.Text;
                else if (_inputType == (InputTypes.ClassText | InputTypes.TextVariationEmailAddress))
                    _textKind = TextKind.Email;
                else if (_inputType == (InputTypes.ClassText | InputTypes.TextVariationUri))
                    _textKind = TextKind.Url;
                else
                    _textKind = TextKind.Custom;
            }
        }

        public bool MoveEditToNextItemOnReturn { get; set; }

        public bool MultilineAutoheight { get; set; }

        Paint _cachedPaint;
        int _minLines, _maxLines;
        bool _ignoreAutoheight = false;
        /// <summary>
        /// Both bounds are at least 1, and MinLines never exceeds MaxLines: setting MinLines to 12
        /// while MaxLines is 10 raises MaxLines to 12, and setting MaxLines to 2 while MinLines is
        /// 3 lowers MinLines to 2.
        /// </summary>
        public int MinLines
        {
            get { return _minLines; }
            set
            {
                if (value < 1)
                    value = 1;
                _minLines = value;
                if (_maxLines < _minLines)
                    _maxLines = _minLines;
            }
        }
        public int MaxLines
        {
            get { return _maxLines; }
            set
            {
                if (value < 1)
                    value = 1;
                _maxLines = value;
                if (_minLines > _maxLines)
                    _minLines = _maxLines;
            }
        }
        /// <summary>
        /// For multiline auto-height items, returns the edit-time height while editing; otherwise
        /// it measures Text at the active area width.
        /// </summary>
        public override int ItemHeight
        {
            get
            {
                if (_ignoreAutoheight == false && Multiline && this.MultilineAutoheight)
                {
                    if (_tempAutoHeight > 0)
                        return _tempAutoHeight;
                    // If GetActivePartBounds reads ItemHeight, this flag makes that nested read
                    // return base.ItemHeight instead of recursing.
                    _ignoreAutoheight = true;
                    int width;
                    {
                        System.Drawing.Rectangle rect = GetActivePartBounds();
                        width = rect.Width;
                    }
                    _ignoreAutoheight = false;
                    if (_cachedPaint == null)
                        _cachedPaint = new Paint();
                    _cachedPaint.SetTypeface(this.TextTypeface);
                    _cachedPaint.TextSize = TextFontHeight;
                    float density = this.ParentView == null ? 1 : this.ParentView.Context.Resources.DisplayMetrics.Density;
                    int lc;
                    int height = Tools.TextDrawer.GetTextHeight(Text, _cachedPaint, width, density, out lc);

                    // The measured height is scaled per line into the allowed range using integer
                    // division: 2 lines measuring 40 with MinLines 3 give 20 times 3, so 60.
                    if (lc < MinLines)
                        height = (height / lc) * MinLines;
                    else if (lc > MaxLines)
                        height = (height / lc) * MaxLines;
                    return height;
                }
                return base.ItemHeight;
            }
            set
            {
                base.ItemHeight = value;
            }
        }

        /// <summary>
        /// Moving the item to another parent view carries an open editor along: it is removed from
        /// its old container, added to the new one and refocused.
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

                EditText et = EditControl;
                if (et != null)
                {
                    if (et.Parent != null)
                        ((ViewGroup)et.Parent).RemoveView(et);
                    if (this.ParentView != null)
                    {
                        this.ParentView.AddView(et);
                        et.RequestFocus();
                    }                    
                }
            }
        }
    }
}
