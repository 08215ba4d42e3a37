/*
 * Provides a tap-to-pick selector that shows the chosen item's text and opens a popup list of
 * ItemsSource. Value and SelectedItem are kept in step in both directions. A new Value,
 * ItemsSource or ValueMemberPath makes ResetSelectedItem search the items. SelectedItem flows
 * through bindings into SelectedItemDisplay, then Text, and into SelectedItemValue, then back into
 * Value. A tap with no vertical movement calls OnClick, which binds one static popup list to this
 * instance before opening it and unbinds it when it closes, so every instance reuses the same
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections;
using System.Windows.Input;

namespace Renvaren.Controls
{
  public class PhoneComboBox : PhoneTextControl
  {
    /// <summary>
    /// Set while SelectedItemValuePropertyChanged writes Value back, so that write does not run
    /// ResetSelectedItem again and reselect from the value it was itself derived from.
    /// </summary>
    private bool m_ignoreValueChanged = false;
    /// <summary>
    /// Created on the first OnClick of any instance and reused by all instances afterwards; its
    /// content is the ListBox that SetupList and ClearList rebind.
    /// </summary>
    static PopupHost Popup;
    static Action av;

    public PhoneComboBox()
    {
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      PhoneComboBox editor = this;
      // Text follows SelectedItemDisplay, which follows SelectedItem through DisplayMemberPath, so
      // choosing an item updates the shown text and, through the base class, FormattedText.
      editor.SetBinding(PhoneTextControl.TextProperty, new Binding("SelectedItemDisplay") { Source = this });
      // Registered with handledEventsToo so the handlers run even when a child already handled the
      // event; the mouse-down handler then marks it handled.
      editor.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnEditorMouseDown), true);
      editor.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnEditorManipulationCompleted), true);
      // Both path callbacks are run here because the defaults (null and empty) never fire a change
      // callback, so without these calls SelectedItemDisplay and SelectedItemValue would have no
      // binding at all.
      OnDisplayMemberPathChanged();
      OnValueMemberPathChanged();
    }
    #region touch
    void OnEditorMouseDown(object sender, MouseButtonEventArgs args)
    {
      args.Handled = true;
    }
    void OnEditorManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
    {
      // Only a gesture with no vertical movement counts as a tap; a vertical drag does not open
      // the popup, while horizontal movement alone still does.
      if (args.TotalManipulation.Translation.Y == 0)
      {
        OnClick();
      }
    }
    #endregion

    #region data binding

    /// <summary>
    /// Finds the first item whose value equals Value, using Value's Equals: the item itself when
    /// ValueMemberPath is empty, else the member read through that path. A null Value, a null
    /// ItemsSource or no match leaves SelectedItem null. Example: Value 3 with items whose Id are
    /// 1, 3, 3 selects the first item with Id 3.
    /// </summary>
    protected virtual void ResetSelectedItem()
    {
      object selected = null;
      object value = Value;
      if (value != null)
      {
        IEnumerable items = ItemsSource;
        if (items != null)
        {
          if (string.IsNullOrEmpty(ValueMemberPath))
          {
            foreach (object item in items)
            {
              if (value.Equals(item))
              {
                selected = item;
                break;
              }
            }
          }
          else
          {
            BindingEvaluator ev = new BindingEvaluator();
            foreach (object item in items)
            {
              object itemValue = ev.Evaluate(item, ValueMemberPath);
              if (value.Equals(itemValue))
              {
                selected = item;
                break;
              }
            }
          }
        }
      }
      // When an item was found its value already equals Value, so the SelectedItemValue callback
      // triggered by this change writes nothing back.
      SelectedItem = selected;
    }

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PhoneComboBox), new PropertyMetadata(null, ValuePropertyChanged));

    public object Value
    {
      get { return GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PhoneComboBox cb = (PhoneComboBox)d;
      cb.OnValueChanged(e.OldValue, e.NewValue);
    }

    /// <summary>
    /// Runs for every Value change except the write-back from SelectedItemValuePropertyChanged,
    /// which m_ignoreValueChanged suppresses.
    /// </summary>
    protected virtual void OnValueChanged(object oldValue, object newValue)
    {
      if (!m_ignoreValueChanged)
        ResetSelectedItem();
    }

    public static readonly DependencyProperty DisplayMemberPathProperty =
      DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(PhoneComboBox), new PropertyMetadata(null, DisplayMemberPathChanged));

    public string DisplayMemberPath
    {
      get { return (string)GetValue(DisplayMemberPathProperty); }
      set { SetValue(DisplayMemberPathProperty, value); }
    }

    static void DisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PhoneComboBox)d).OnDisplayMemberPathChanged();
    }

    /// <summary>
    /// The empty default makes the whole item serve as the value.
    /// </summary>
    public static readonly DependencyProperty ValueMemberPathProperty =
      DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(PhoneComboBox), new PropertyMetadata(string.Empty, ValueMemberPathChanged));

    public string ValueMemberPath
    {
      get { return (string)GetValue(ValueMemberPathProperty); }
      set { SetValue(ValueMemberPathProperty, value); }
    }

    static void ValueMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PhoneComboBox)d).OnValueMemberPathChanged();
    }

    /// <summary>
    /// Builds a binding to this control's SelectedItem, extended by the member path when one is
    /// given: null or "" gives "SelectedItem", "Name" gives "SelectedItem.Name".
    /// </summary>
    Binding GetSelectedItemBinding(string propertyName)
    {
      string path = "SelectedItem";
      if (!string.IsNullOrEmpty(propertyName))
        path = "SelectedItem." + propertyName;
      return new Binding(path) { Source = this };
    }

    protected void OnDisplayMemberPathChanged()
    {
      SetBinding(SelectedItemDisplayProperty, GetSelectedItemBinding(DisplayMemberPath));
    }

    protected void OnValueMemberPathChanged()
    {
      // The selection is searched again with the new path before SelectedItemValue is rebound.
      // Rebinding first would read the new member of the old item and could write it into Value.
      ResetSelectedItem();
      SetBinding(SelectedItemValueProperty, GetSelectedItemBinding(ValueMemberPath));
    }

    public static readonly DependencyProperty ItemsSourceProperty =
      DependencyProperty.Register("ItemsSource", typeof(object), typeof(PhoneComboBox), new PropertyMetadata(null, ItemsSourcePropertyChanged));

    public IEnumerable ItemsSource
    {
      get { return (IEnumerable)GetValue(ItemsSourceProperty); }
      set { SetValue(ItemsSourceProperty, value); }
    }

    /// <summary>
    /// A new item list may not contain the old selection, so the current Value is searched for
    /// again in it.
    /// </summary>
    static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PhoneComboBox cb = (PhoneComboBox)d;
      cb.ResetSelectedItem();
    }

    public static readonly DependencyProperty SelectedItemProperty =
      DependencyProperty.Register("SelectedItem", typeof(object), typeof(PhoneComboBox), null);

    public object SelectedItem
    {
      get { return GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    public static readonly DependencyProperty SelectedItemValueProperty = DependencyProperty.Register("SelectedItemValue", typeof(object), typeof(PhoneComboBox),
      new PropertyMetadata(null, SelectedItemValuePropertyChanged));

    /// <summary>
    /// Pushes the selected item's value into Value when they differ, under m_ignoreValueChanged so
    /// OnValueChanged does not search again. The finally clears the flag even if a Value change
    /// handler throws.
    /// </summary>
    static void SelectedItemValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PhoneComboBox cb = (PhoneComboBox)d;
      cb.m_ignoreValueChanged = true;
      try
      {
        object value = cb.Value;
        if (!object.Equals(e.NewValue, value))
          cb.Value = e.NewValue;
      }
      finally
      {
        cb.m_ignoreValueChanged = false;
      }
    }

    public static readonly DependencyProperty SelectedItemDisplayProperty =
      DependencyProperty.Register("SelectedItemDisplay", typeof(object), typeof(PhoneComboBox), null);

    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(PhoneComboBox), null);

    public DataTemplate ItemTemplate
    {
      get { return (DataTemplate)GetValue(ItemTemplateProperty); }
      set { SetValue(ItemTemplateProperty, value); }
    }

    #endregion

    /// <summary>
    /// Points the shared popup list at this instance. Items and template follow this control, and
    /// SelectedItem is bound two-way, so a tap in the list sets SelectedItem here, which then flows
    /// on to Text and Value.
    /// </summary>
    void SetupList(ListBox list)
    {
      list.DisplayMemberPath = DisplayMemberPath;
      Binding binding = new Binding("ItemsSource"); binding.Source = this;
      list.SetBinding(ListBox.ItemsSourceProperty, binding);
      binding = new Binding("SelectedItem");
      binding.Source = this;
      binding.Mode = BindingMode.TwoWay;
      list.SetBinding(ListBox.SelectedItemProperty, binding);
      binding = new Binding("ItemTemplate");
      binding.Source = this;
      list.SetBinding(ListBox.ItemTemplateProperty, binding);
    }
    /// <summary>
    /// Removes the bindings so this control's SelectedItem stops following the shared list once the
    /// popup has closed.
    /// </summary>
    void ClearList(ListBox list)
    {
      list.ClearValue(ListBox.SelectedItemProperty);
      list.ClearValue(ListBox.ItemsSourceProperty);
      list.ClearValue(ListBox.ItemTemplateProperty);
    }


    #region popup
    public string SelectorLabel { get; set; }

    protected virtual void OnClick()
    {
      if (!IsEnabled)
        return;

      // Upper-cased in the current culture; a null SelectorLabel gives a null title.
      string label = (string)(SelectorLabel == null ? null : SelectorLabel.ToUpper(System.Globalization.CultureInfo.CurrentCulture));
      // Built once for all instances; later clicks only rebind and retitle it. The
      // SelectionChanged handler is attached only here, on the instance that created the popup,
      // and it reads only the static Popup.
      if (Popup == null)
      {
        ListBox content = new ListBox();
        Style listBoxItemStyle = new Style { TargetType = typeof(ListBoxItem) };
        // Each list row takes its font size from the application's PhoneFontSizeExtraLarge
        // resource.
        listBoxItemStyle.Setters.Add(new Setter { Property = ListBox.FontSizeProperty, Value = Application.Current.Resources["PhoneFontSizeExtraLarge"] });
        content.ItemContainerStyle = listBoxItemStyle;

        Popup = new PopupHost(content, label);
        content.SelectionChanged += new SelectionChangedEventHandler(list_SelectionChanged);
      }
      // The list is bound before Open, and the title is set on every open because a previous
      // opener may have left its own label.
      SetupList((ListBox)Popup.Content);
      Popup.Title = label;
      Popup.Open(OnPopupClosed);
    }

    void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only a selection change made while the popup is open closes it.
      if (Popup.IsOpen)
      {
        // The close is queued on the dispatcher so it runs after this selection-change handling
        // has returned.
        Dispatcher.BeginInvoke(delegate ()
        {
          Popup.Close(0);
        });
      }
    }

    /// <summary>
    /// Close callback handed to Open; unbinds the shared list from this instance.
    /// </summary>
    void OnPopupClosed(PopupHost host)
    {
      ClearList((ListBox)Popup.Content);
    }

    #endregion
  }
}
