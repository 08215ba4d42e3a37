using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Renvaren.Controls
{
    /// <summary>
    /// Control that allows the user to edit a number by typing it or by clicking the up or down buttons.
    /// </summary>
    /// <remarks>
    /// <para>
    /// PhoneSpinControl override's the OnApplyTemplate method. The control template should include a TextBox named TextBox. If the template also contains any Buttons they are handled as follows: 
    /// Button named btnUp is used to increment the Value by the Increment amount, button named btnDown is used to decrement. The template can include Grid called LayoutRoot which is 
    /// then populated by rows and columns as needed. 
    /// </para>
    /// <para>
    /// You can set the button's width and height by using ButtonWidth and ButtonHeight. If you use static size of the buttons, please set the height so that it will not be smaller 
    /// than the scroll buttons in the edit box (arrows) when the layout is horizontal, and width, when the layout is vertical.
    /// See Calendar control style for example how to show calendar icon instead of the buttons 
    /// </para>
    /// <para>
    /// We recommend one pixel of the style to be reserved for the arrows on the edit box to avoid issues with tap area. Instead of one choose the padding that is required to make the edited text components in the end of the edit box (arrows) visible.
    /// </para>
    /// </remarks>
    [TemplatePart(Name = "TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "btnUp", Type = typeof(Button))]
    [TemplatePart(Name = "btnDown", Type = typeof(Button))]
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
    public class PhoneSpinControl : Control
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(PhoneSpinControl),
                    new PropertyMetadata(null, ValuePropertyChanged));

        /// <summary>
        /// Identifies the IsNullable dependency property.
        /// </summary>
        public static readonly DependencyProperty IsNullableProperty = DependencyProperty.Register("IsNullable", typeof(bool), typeof(PhoneSpinControl),
                    new PropertyMetadata(false, IsNullablePropertyChanged));

        /// <summary>
        /// Identifies the NullText dependency property.
        /// </summary>
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register("NullText", typeof(string), typeof(PhoneSpinControl),
                    new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the InputScope dependency property.
        /// </summary>
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(PhoneSpinControl),
                    new PropertyMetadata(null, IsInputScopePropertyChanged));

        /// <summary>
        /// Identifies the FocusedBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusedBackgroundProperty = DependencyProperty.Register("FocusedBackground", typeof(Brush), typeof(PhoneSpinControl), null);

        /// <summary>
        /// Identifies the FocusedBorderBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty FocusedBorderBrushProperty = DependencyProperty.Register("FocusedBorderBrush", typeof(Brush), typeof(PhoneSpinControl), null);

        /// <summary>
        /// Identifies the DisabledBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledBackgroundProperty = DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(PhoneSpinControl), null);

        /// <summary>
        /// Identifies the DisabledForeground dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledForegroundProperty = DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(PhoneSpinControl), null);

        /// <summary>
        /// Identifies the DisabledBorderBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledBorderBrushProperty = DependencyProperty.Register("DisabledBorderBrush", typeof(Brush), typeof(PhoneSpinControl), null);

        /// <summary>
        /// Identifies the ButtonWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty = StylePropertyRegister("ButtonWidth", typeof(double), typeof(PhoneSpinControl), 50d);

        /// <summary>
        /// Identifies the ButtonHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty = StylePropertyRegister("ButtonHeight", typeof(double), typeof(PhoneSpinControl), double.NaN);

        /// <summary>
        /// Identifies the IsUpDown dependency property.
        /// </summary>
        public static readonly DependencyProperty IsUpDownProperty = StylePropertyRegister("IsUpDown", typeof(bool), typeof(PhoneSpinControl), true);

        /// <summary>
        /// Identifies the UpDownAlign dependency property.
        /// </summary>
        public static readonly DependencyProperty UpDownAlignProperty = StylePropertyRegister("UpDownAlign", typeof(PhoneSpinControlUpDownAlign), typeof(PhoneSpinControl), PhoneSpinControlUpDownAlign.Right);

        /// <summary>
        /// Identifies the Minimum dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(PhoneSpinControl),
                    new PropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the Maximum dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(PhoneSpinControl),
                    new PropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the DecimalPlaces dependency property.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(PhoneSpinControl),
                    new PropertyMetadata(2));

        /// <summary>
        /// Identifies the FormatString dependency property.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(PhoneSpinControl),
                    null);

        /// <summary>
        /// Identifies the Increment dependency property.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(PhoneSpinControl),
                    new PropertyMetadata(1d));
        #endregion

        #region Private members
        TextBox m_textBox;
        Grid m_grid;
        Button m_btnUp;
        Button m_btnDown;
        bool m_ignoreValueChange = false;
        string m_lastValidText = string.Empty;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the PhoneSpinControl class.
        /// </summary>
        public PhoneSpinControl()
        {
            // The default style is looked up by this type, so a derived control keeps this style
            // unless it sets its own key.
            this.DefaultStyleKey = typeof(PhoneSpinControl);
        }

        private string Text
        {
            get
            {
                // Before the template is applied there is no text box; reads yield an empty string
                // and writes are dropped.
                if (m_textBox == null) return string.Empty;
                return m_textBox.Text;
            }

            set
            {
                if (m_textBox != null)
                    m_textBox.Text = value;
            }
        }

        /// <summary>
        /// Overriden controll template apply.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Every template part is cast directly, so a template lacking LayoutRoot, TextBox,
            // btnUp or btnDown fails here or on the next line with an exception.
            m_grid = (Grid)GetTemplateChild("LayoutRoot");

            m_textBox = (TextBox)GetTemplateChild("TextBox");
            m_textBox.TextChanged += TextCharactersChanged;

            m_btnUp = (Button)GetTemplateChild("btnUp");
            m_btnUp.Click += (s, e) => OnIncrementButtonClicked(s);

            m_btnDown = (Button)GetTemplateChild("btnDown");
            m_btnDown.Click += (s, e) => OnIncrementButtonClicked(s);

            // Three rows and three columns give one slot each for the text box and the two
            // buttons; RearrangeButtons indexes 0 to 2 and relies on them.
            for (int i = 0; i < 3; i++)
            {
                m_grid.RowDefinitions.Add(new RowDefinition());
                m_grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // A number input scope is forced only when the template set none, or set one whose
            // first name is Default; any other scope chosen in the template is kept.
            bool set = true;

            if (m_textBox.InputScope != null)
            {
                var names = m_textBox.InputScope.Names;
                if (names.Count > 0)
                {
                    // The first name is assumed to be an InputScopeName; any other type makes this
                    // null and the next line throws.
                    var inputScopeName = names[0] as InputScopeName;
                    if (inputScopeName.NameValue != InputScopeNameValue.Default) set = false;
                }
            }
            if (set)
            {
                InputScope scope = new InputScope();
                InputScopeName name = new InputScopeName() { NameValue = InputScopeNameValue.Number };
                scope.Names.Add(name);
                m_textBox.InputScope = scope;
            }

            // Layout must be placed before SetButtonsOrder, which reads the grid positions
            // RearrangeButtons has just written.
            RearrangeButtons();
            SetButtonsOrder();
            // Shows the Value that may have been set before the template existed, since the
            // earlier change callback found no text box.
            UpdateText();
            GotFocus += PhoneSpinControl_GotFocus;
        }

        void PhoneSpinControl_GotFocus(object sender, RoutedEventArgs e)
        {
            OnPrepareEdit();
        }

        /// <summary>
        /// Occurs when the control gets focus and is about to be edited.
        /// </summary>
        public event EventHandler PrepareEdit;

        private void OnPrepareEdit()
        {
            EventHandler handler = PrepareEdit;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        #region Value, Min, Max and related handling

        private double ApplyRanges(double value)
        {
            // Only one bound is applied; if Minimum exceeds Maximum, a value below Minimum becomes
            // Minimum even though that is above Maximum.
            if (!double.IsNaN(Minimum) && value < Minimum)
                value = Minimum;
            else if (!double.IsNaN(Maximum) && value > Maximum)
                value = Maximum;
            return value;
        }

        /// <summary>
        /// Update the textbox text.
        /// </summary>
        protected virtual void UpdateText()
        {
            double? value = Value;
            // A null Value shows NullText, or an empty string when NullText is null.
            string txt = NullText ?? string.Empty;
            if (value.HasValue)
            {
                string format = FormatString;
                if (string.IsNullOrEmpty(format))
                {
                    // With DecimalPlaces 2 the format is "{0:0.00}", so 3.14159 shows as "3.14"
                    // and 3 as "3.00".
                    if (DecimalPlaces > 0)
                        format = "{0:0." + new string('0', DecimalPlaces) + "}";
                    else
                        format = "{0}";
                }
                else
                {
                    format = PrepareFormat(format);
                }
                txt = string.Format(format, value);
            }
            Text = txt;
            // The displayed text becomes the fallback that invalid typing reverts to.
            m_lastValidText = txt;
        }

        /// <summary>
        /// Gets or sets the value of the control.
        /// </summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PhoneSpinControl ctl = (PhoneSpinControl)d;
            // Set while SetValueAndUpdateEditor writes Value, so the text is formatted once, by
            // its own call, instead of twice.
            if (ctl.m_ignoreValueChange) return;
            ctl.UpdateText();
        }

        /// <summary>
        /// Sets both, the Value and the text box text.
        /// </summary>
        /// <param name="value">New value</param>
        protected void SetValueAndUpdateEditor(double? value)
        {
            try
            {
                // The flag is reset in finally so a throwing setter or format cannot leave later
                // Value changes unshown.
                m_ignoreValueChange = true;
                Value = value;
                UpdateText();
            }
            finally
            {
                m_ignoreValueChange = false;
            }
        }
        #endregion

        #region Text parsing

        /// <summary>
        /// Validates if the text conatin valid value
        /// </summary>
        /// <param name="text">Value in control's textbox.</param>
        /// <returns>True if the text represents a valid value.</returns>
        protected virtual bool ValidateText(string text)
        {
            // Empty text and NullText are accepted so the user can clear the box; OnTextChanged
            // decides later whether that means null.
            if (string.IsNullOrEmpty(text) || text == NullText) return true;
            // A missing Minimum counts as negative, so a minus sign is allowed.
            bool minIsNegative = double.IsNaN(Minimum) || Minimum < 0;

            // A lone minus passes only as the start of a negative number; with a non-negative
            // Minimum it falls through and TryParse rejects it.
            if (text == ("-"))
            {
                if (minIsNegative)
                    return true;
            }

            // When negatives are allowed a minus is accepted only at index 0; otherwise any minus
            // fails, since LastIndexOf returns at least 0.
            if (text.LastIndexOf('-') > (minIsNegative ? 0 : -1))
                return false;
            string decSep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            int p = text.IndexOf(decSep);
            if (p >= 0)
            {
                // At most one decimal separator, and none at all when DecimalPlaces is 0.
                if (DecimalPlaces == 0 || p != text.LastIndexOf(decSep))
                    return false;
            }
            double value;
            // Only Maximum is checked while typing; a value below Minimum must stay enterable as a
            // prefix (e.g. "1" on the way to "15" with Minimum 10) and is clamped on commit.
            return double.TryParse(text, out value) && (double.IsNaN(Maximum) || value <= Maximum);
        }
        private void TextCharactersChanged(object sender, TextChangedEventArgs e)
        {
            if (ValidateText(Text))
            {
                // update text
                m_lastValidText = Text;
            }
            else
            {
                // invalid text, revert back to previous valid one
                // assumption: we can edit the text only at the end
                int pos = m_textBox.SelectionStart - 1;
                // Writing Text raises TextChanged again, but the restored text is valid, so this
                // does not recurse further.
                Text = m_lastValidText;
                // The caret goes back one place from where the rejected character was typed,
                // clamped to the text.
                if (pos < 0) pos = 0;
                if (m_lastValidText != null && pos < m_lastValidText.Length)
                    m_textBox.SelectionStart = pos;
            }
        }

        /// <summary>
        /// Handles text changed event.
        /// </summary>
        protected virtual void OnTextChanged()
        {
            double? newValue;
            // Empty text or NullText becomes null only when IsNullable; otherwise it parses as
            // below.
            if (IsNullable && (Text == NullText || string.IsNullOrEmpty(Text)))
            {
                newValue = null;
            }
            else
            {
                double val;
                // Unparsable text, such as a lone "-" or empty text on a non-nullable control,
                // commits as 0 before clamping.
                if (!double.TryParse(Text, out val))
                    val = 0;
                newValue = ApplyRanges(val);
            }
            SetValueAndUpdateEditor(newValue);
        }

        /// <summary>
        /// Processes the LostFocus event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // The typed text is committed to Value only when focus leaves; typing alone never
            // changes Value.
            OnTextChanged();
            base.OnLostFocus(e);
        }
        #endregion

        #region Buttons handling

        // up or down button clicked, update value
        private void OnIncrementButtonClicked(object sender)
        {
            bool bUpButton = sender == m_btnUp;

            // A null Value steps from 0, so Up with Increment 1 gives 1.
            double value = this.Value.GetValueOrDefault();
            double inc = this.Increment;
            // A NaN Increment turns the buttons into no-ops.
            if (double.IsNaN(inc)) return;
            if (!bUpButton) inc = -inc;
            value += inc;
            // Setting Value through the property lets the change callback refresh the text.
            Value = ApplyRanges(value);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the control can have null value.
        /// </summary>
        public bool IsNullable
        {
            get { return (bool)GetValue(IsNullableProperty); }
            set { SetValue(IsNullableProperty, value); }
        }

        private static void IsNullablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Turning IsNullable off with a null Value commits the current text, giving 0 clamped
            // to the range when the text is empty.
            if (false.Equals(e.NewValue))
            {
                // value was set to false, set default value if the value is null
                PhoneSpinControl ctl = (PhoneSpinControl)d;
                if (!ctl.Value.HasValue)
                    ctl.OnTextChanged();
            }
        }

        /// <summary>
        /// Gets or sets null representation.
        /// </summary>
        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets user input scope.
        /// </summary>
        public InputScope InputScope
        {
            get { return (InputScope)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        private static void IsInputScopePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets brush for focused background.
        /// </summary>
        public Brush FocusedBackground
        {
            get { return (Brush)GetValue(FocusedBackgroundProperty); }
            set { SetValue(FocusedBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets brush for focused borderbrush.
        /// </summary>
        public Brush FocusedBorderBrush
        {
            get { return (Brush)GetValue(FocusedBorderBrushProperty); }
            set { SetValue(FocusedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets brush for disabled background.
        /// </summary>
        public Brush DisabledBackground
        {
            get { return (Brush)GetValue(DisabledBackgroundProperty); }
            set { SetValue(DisabledBackgroundProperty, value); }
        }

        /// <summary>
        /// gets or sets brush for disabled foreground.
        /// </summary>
        public Brush DisabledForeground
        {
            get { return (Brush)GetValue(DisabledForegroundProperty); }
            set { SetValue(DisabledForegroundProperty, value); }
        }

        /// <summary>
        /// gets or sets brush for disabled borderBrush.
        /// </summary>
		public Brush DisabledBorderBrush
        {
            get { return (Brush)GetValue(DisabledBorderBrushProperty); }
            set { SetValue(DisabledBorderBrushProperty, value); }
        }

        private static DependencyProperty StylePropertyRegister(string name, Type propertyType, Type ownerType, object defaultValue)
        {
            return DependencyProperty.Register(name, propertyType, ownerType, new PropertyMetadata(defaultValue, PropertyChanged));
        }
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PhoneSpinControl ctl = (PhoneSpinControl)d;
            ctl.OnStylePropertyChanged(e.Property);
        }
        /// <summary>
        /// Processes the change of the style property.
        /// </summary>
        /// <param name="dp">The property to process.</param>
        protected void OnStylePropertyChanged(DependencyProperty dp)
        {
            // Style changes before the template is applied are picked up later by OnApplyTemplate.
            if (m_textBox == null) return;

            if (dp == PhoneSpinControl.UpDownAlignProperty)
            {
                RearrangeButtons();
                return;
            }

            if (dp == PhoneSpinControl.IsUpDownProperty)
            {
                SetButtonsOrder();
                return;
            }
        }

        /// <summary>
        /// Gets or sets width of the buttons.
        /// </summary>
        public double ButtonWidth
        {
            get { return (double)GetValue(ButtonWidthProperty); }
            set { SetValue(ButtonWidthProperty, value); }
        }
        /// <summary>
        /// Gets or sets height of the buttons.
        /// </summary>
        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the up button is placed before the down button.
        /// </summary>
        public bool IsUpDown
        {
            get { return (bool)GetValue(IsUpDownProperty); }
            set { SetValue(IsUpDownProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the up down button alignment.
        /// </summary>
        public PhoneSpinControlUpDownAlign UpDownAlign
        {
            get { return (PhoneSpinControlUpDownAlign)GetValue(UpDownAlignProperty); }
            set { SetValue(UpDownAlignProperty, value); }
        }

        /// <summary>
        /// Gets or sets minimum possible value of widget
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets maximum possible value fo widget.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets number of fraction decimal places, if FormatString is not set.
        /// </summary>
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        private string PrepareFormat(string fmt)
        {
            // A bare format such as "F3" is wrapped as "{0:F3}"; a string that already holds a
            // brace is used as given.
            if (fmt != null && fmt.IndexOf('{') < 0)
                fmt = "{0:" + fmt + "}";
            return fmt;
        }

        /// <summary>
        /// Gets or sets format string for displayed numbers.
        /// </summary>
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set
            {
                // The format is tried on 1 and its output must parse back as a number, because
                // committed text is parsed with double.TryParse; the catch rethrows every failure
                // with the message below.
                if (value != null)
                {
                    try
                    {
                        double d = 1;
                        string s = PrepareFormat(value);
                        string v = string.Format(s, d);
                        if (!double.TryParse(v, out d))
                            throw new ArgumentException("PhoneSpinControl: Invalid FormatString: " + value + " Use standard numeric formats such as E10, G, F3...");
                    }
                    catch
                    {
                        throw new ArgumentException("PhoneSpinControl: Invalid FormatString: " + value);
                    }
                }
                // Changing FormatString does not reformat the current text; the new format applies
                // on the next update.
                SetValue(FormatStringProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets increment value.
        /// </summary>
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }
        #endregion

        #region Internals
        void SetGridPos(FrameworkElement element, int row, int rspan, int col, int cspan)
        {
            Grid.SetRow(element, row);
            Grid.SetRowSpan(element, rspan);
            Grid.SetColumn(element, col);
            Grid.SetColumnSpan(element, cspan);
        }
        void SetGridRowPosition(FrameworkElement element, int index, GridLength length)
        {
            // A row layout spans all three columns, and a column layout all three rows, so only
            // one axis carries the parts.
            m_grid.RowDefinitions[index].Height = length;
            SetGridPos(element, index, 1, 0, 3);
        }
        void SetGridColumnPosition(FrameworkElement element, int index, GridLength length)
        {
            m_grid.ColumnDefinitions[index].Width = length;
            SetGridPos(element, 0, 3, index, 1);
        }

        void ResizeButtons(bool bSetHorizontalSize)
        {
            // Horizontal layouts fix button width and leave height automatic; vertical ones do the
            // reverse.
            double w = bSetHorizontalSize ? ButtonWidth : double.NaN;
            double h = bSetHorizontalSize ? double.NaN : ButtonHeight;
            m_btnDown.Width = w;
            m_btnUp.Width = w;
            m_btnDown.Height = h;
            m_btnUp.Height = h;
        }

        internal void RearrangeButtons()
        {
            int textRow = 0;
            int buttonDown = 1;
            int buttonUp = 2;

            Visibility upDownVisibility = Visibility.Visible;

            // Split aligns put the text in the middle slot: down 0, text 1, up 2.
            if ((UpDownAlign & (PhoneSpinControlUpDownAlign.HorizontalSplit | PhoneSpinControlUpDownAlign.VerticalSplit)) != 0)
            {
                // down-text-up
                textRow = 1;
                buttonDown = 0;
            }
            else if ((UpDownAlign & (PhoneSpinControlUpDownAlign.Left | PhoneSpinControlUpDownAlign.Top)) != 0)
            {
                // down-up-text
                textRow = 2;
                buttonDown = 0;
                buttonUp = 1;
            }

            // IsUpDown swaps the two buttons, so the default Right layout puts up in slot 1 and
            // down in slot 2.
            if (IsUpDown)
            {
                // swap btns
                int t = buttonDown;
                buttonDown = buttonUp;
                buttonUp = t;
            }

            bool horizontalLayout = false;
            Action<FrameworkElement, int, GridLength> layoutAction = SetGridRowPosition;

            // Right, Left and HorizontalSplit lay the slots out in columns; every other align,
            // including None, uses rows.
            if ((UpDownAlign & (PhoneSpinControlUpDownAlign.Right | PhoneSpinControlUpDownAlign.Left | PhoneSpinControlUpDownAlign.HorizontalSplit)) != 0)
            {
                // horizontal layout
                horizontalLayout = true;
                layoutAction = SetGridColumnPosition;
            }
            else if (UpDownAlign == PhoneSpinControlUpDownAlign.None)
            {
                upDownVisibility = Visibility.Collapsed;
            }

            layoutAction(m_textBox, textRow, new GridLength(1d, GridUnitType.Star));
            layoutAction(m_btnDown, buttonDown, GridLength.Auto);
            layoutAction(m_btnUp, buttonUp, GridLength.Auto);

            m_btnDown.Visibility = upDownVisibility;
            m_btnUp.Visibility = upDownVisibility;

            ResizeButtons(horizontalLayout);
        }

        internal void SetButtonsOrder()
        {
            // get actual placement;
            int row = Grid.GetRow(m_btnUp), col = Grid.GetColumn(m_btnUp);
            int row1 = Grid.GetRow(m_btnDown), col1 = Grid.GetColumn(m_btnDown);

            // Each button is swapped on an axis only where its current order disagrees with
            // IsUpDown; equal positions count as up first.
            if ((IsUpDown) != row <= row1)
            {
                Grid.SetRow(m_btnUp, row1);
                Grid.SetRow(m_btnDown, row);
            }

            if ((IsUpDown) != col <= col1)
            {
                Grid.SetColumn(m_btnUp, col1);
                Grid.SetColumn(m_btnDown, col);
            }
        }
        #endregion
    }
}
