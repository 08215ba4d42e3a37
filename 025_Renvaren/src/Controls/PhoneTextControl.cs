/*
 * Serves as a base templated control that holds an arbitrary Text value and exposes a formatted
 * string of it for the template. FormattedText is bound to Text through one shared
 * TextFormattingConverter, with the control itself, an IFormattingProvider carrying FormatString
 * and NullText, as the converter parameter. Changing either setting rebuilds that binding. The
 * visual state switches between Normal and Disabled when the control loads and whenever IsEnabled
 * changes, and the Disabled brushes are available to the template for that state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Renvaren.Controls
{
  [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
  [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
  public class PhoneTextControl : Control, IFormattingProvider
  {
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(object), typeof(PhoneTextControl), new PropertyMetadata(null, TextChanged));

    public static readonly DependencyProperty TextDecorationProperty =
      DependencyProperty.Register("TextDecoration", typeof(TextDecorationCollection), typeof(PhoneTextControl), null);

    public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping),
        typeof(PhoneTextControl), new PropertyMetadata(TextWrapping.NoWrap));
    #region public formatting properties

    public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(PhoneTextControl), new PropertyMetadata(null, FormattingChanged));
    public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register("NullText", typeof(string), typeof(PhoneTextControl), new PropertyMetadata(null, FormattingChanged));

    /// <summary>
    /// One converter instance is shared by every control; per-control settings reach it only
    /// through the converter parameter.
    /// </summary>
    static TextFormattingConverter SFormattingConverter = new TextFormattingConverter();

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public PhoneTextControl()
    {
      // Subclasses such as PhoneComboBox inherit this key, so they use the PhoneTextControl
      // default style unless they set their own.
      DefaultStyleKey = typeof(PhoneTextControl);
      IsEnabledChanged += new DependencyPropertyChangedEventHandler(PhoneTextControl_IsEnabledChanged);
      Loaded += new RoutedEventHandler(PhoneTextControl_Loaded);
      // Creates the FormattedText binding up front, since the format callbacks fire only when
      // FormatString or NullText actually change.
      OnFormattingChanged();
    }
    void PhoneTextControl_Loaded(object sender, RoutedEventArgs e)
    {
      SetState(false);
    }
    void PhoneTextControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      SetState(false);
    }

    /// <summary>
    /// Applied without transitions, so loading and enable changes switch the appearance at once.
    /// </summary>
    void SetState(bool useTransitions)
    {
      string stateName = (IsEnabled) ? "Normal" : "Disabled";
      VisualStateManager.GoToState(this, stateName, useTransitions);
    }


    public object Text
    {
      get { return GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PhoneTextControl)d).OnTextChanged();
    }

    /// <summary>
    /// Hook for subclasses; runs after every Text change, including changes that arrive through a
    /// binding such as the one PhoneComboBox sets.
    /// </summary>
    protected virtual void OnTextChanged()
    {
    }
    public TextDecorationCollection TextDecoration
    {
      get { return (TextDecorationCollection)GetValue(TextDecorationProperty); }
      set { SetValue(TextDecorationProperty, value); }
    }

    public TextWrapping TextWrapping
    {
      get { return (TextWrapping)GetValue(TextWrappingProperty); }
      set { SetValue(TextWrappingProperty, value); }
    }

    #region IFormattingProvider Members

    public string FormatString
    {
      get { return (string)GetValue(FormatStringProperty); }
      set { SetValue(FormatStringProperty, value); }
    }

    public string NullText
    {
      get { return (string)GetValue(NullTextProperty); }
      set { SetValue(NullTextProperty, value); }
    }

    static void FormattingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PhoneTextControl)d).OnFormattingChanged();
    }

    /// <summary>
    /// A binding reconverts only when its source Text changes. Replacing the binding after
    /// FormatString or NullText changes makes the converter run again with the new settings. The
    /// culture is captured when the binding is made and stays fixed until the next rebuild.
    /// </summary>
    protected virtual void OnFormattingChanged()
    {
      SetBinding(FormattedTextProperty, new Binding("Text") { Source = this, Converter = SFormattingConverter, ConverterParameter = this, ConverterCulture = CultureInfo.CurrentCulture });
    }
    #endregion

    #region generic properties
    /// <summary>
    /// Filled by the binding built in OnFormattingChanged; setting the property directly replaces
    /// that one-way binding.
    /// </summary>
    public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register("FormattedText", typeof(string), typeof(PhoneTextControl), null);
    public static readonly DependencyProperty DisabledBackgroundProperty = DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(PhoneTextControl), null);
    public static readonly DependencyProperty DisabledForegroundProperty = DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(PhoneTextControl), null);
    public static readonly DependencyProperty DisabledBorderBrushProperty = DependencyProperty.Register("DisabledBorderBrush", typeof(Brush), typeof(PhoneTextControl), null);

    public string FormattedText
    {
      get { return (string)GetValue(FormattedTextProperty); }
      set { SetValue(FormattedTextProperty, value); }
    }

    public Brush DisabledBackground
    {
      get { return (Brush)GetValue(DisabledBackgroundProperty); }
      set { SetValue(DisabledBackgroundProperty, value); }
    }
    public Brush DisabledForeground
    {
      get { return (Brush)GetValue(DisabledForegroundProperty); }
      set { SetValue(DisabledForegroundProperty, value); }
    }
    public Brush DisabledBorderBrush
    {
      get { return (Brush)GetValue(DisabledBorderBrushProperty); }
      set { SetValue(DisabledBorderBrushProperty, value); }
    }
    #endregion

  }
}
