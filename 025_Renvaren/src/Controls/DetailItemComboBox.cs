/*
 * A detail-view field that shows the selected entry of ItemsSource and, on a tap, lets the user
 * pick another entry from a popup list or from a list picker expanded in place of the editor
 * content. Value and SelectedItem are kept in step in both directions: a Value change looks up the
 * matching item through ValueMemberPath, and a SelectedItem change reaches EditorValue through the
 * SelectedItemValue binding. The two ignore flags stop each direction from feeding back into the
 * other. OnApplyTemplate must run first, since it wires the editor's handlers and display binding.
 * Each list is bound to this control by SetupList while open and unbound when it closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Renvaren.Controls.Internal;

namespace Renvaren.Controls
{
	public class DetailItemComboBox : DetailItem
	{
		/// <summary>
		/// Set only while SelectedItemValuePropertyChanged writes EditorValue; OnValueChanged then
		/// skips ResetSelectedItem, so the item just picked is not replaced by a fresh lookup.
		/// </summary>
		private bool m_ignoreValueChange;
		/// <summary>
		/// Becomes true once the CLR setter runs or the dependency property value changes; from
		/// then on the UseInlineList getter returns the stored value instead of choosing by item
		/// count.
		/// </summary>
		private bool bUseInlineListExplicitlySet;
		/// <summary>
		/// Set while ResetSelectedItem clears SelectedItem because no item matches Value;
		/// SelectedItemValuePropertyChanged then returns early, so the resulting null is not
		/// written to EditorValue.
		/// </summary>
		private bool m_ignoreSelectedItemChanged;

		public DetailItemComboBox()
		{
			DefaultStyleKey = typeof(DetailItemComboBox);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The true argument makes these handlers run even when an inner element has already
			// marked the event handled.
			m_editor.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnEditorMouseDown), true);
			m_editor.AddHandler(ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnEditorManipulationCompleted), true);
			m_editor.SetBinding(ContentPresenter.ContentProperty, new Binding("SelectedItemDisplay") { Source = this });
			// Called here as well as from the property callbacks, because the callbacks fire only
			// on a change, so paths left at their defaults would otherwise never get their
			// bindings.
			OnDisplayMemberPathChanged();
			OnValueMemberPathChanged();
			// Expanding the inline list lets the control grow, and this handler then scrolls the
			// grown control into view.
			SizeChanged += new SizeChangedEventHandler(DetailItemComboBox_SizeChanged);
		}

		/// <summary>
		/// Scrolls down only by the amount the element's bottom edge lies below the viewport; an
		/// element already visible or above the viewport is left alone. Example: bounds.Bottom 700,
		/// ViewportHeight 600 and VerticalOffset 100 give a new offset of 100 + (700 - 600) = 200.
		/// </summary>
		private static void ScrollToElement(ScrollViewer container, FrameworkElement element)
		{
			var transform = element.TransformToVisual(container);
			Thickness margin = element.Margin;
			// The rectangle starts at the element's left and top margin and has its rendered size,
			// and is then mapped into the container's coordinates.
			Rect r = new Rect(new Point(margin.Left, element.Margin.Top), element.RenderSize);
			Rect bounds = transform.TransformBounds(r);

			if (bounds.Bottom > container.ViewportHeight)
			{
				double distance = container.VerticalOffset + (bounds.Bottom - container.ViewportHeight);
				container.ScrollToVerticalOffset(distance);
			}
		}

		/// <summary>
		/// Acts only while the inline list is expanded and only when the DetailView's content is a
		/// ScrollViewer.
		/// </summary>
		private void DetailItemComboBox_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (this.DetailView != null)
			{
				ListPicker list = InlineList;
				if (list != null && list.IsExpanded)
				{
					ScrollViewer container = this.DetailView.Content as ScrollViewer;
					if (container != null)
						ScrollToElement(container, this);
				}
			}
		}

		private void OnEditorMouseDown(object sender, MouseButtonEventArgs args)
		{
			// Don't allow DetailView to capture mouse as content is not always rendered.
			args.Handled = true;
		}

		/// <summary>
		/// A tap is told from a scroll by a vertical translation of exactly zero; an already
		/// handled manipulation, or one with any vertical movement, opens nothing.
		/// </summary>
		private void OnEditorManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
		{
			if (!args.Handled)
			{
				if (args.TotalManipulation.Translation.Y == 0)
					OnClick();
			}
		}

		/// <summary>
		/// Picks the first item equal to Value, comparing each item itself when ValueMemberPath is
		/// empty and otherwise the value found at that path. Example: Value 2 with ValueMemberPath
		/// "Id" selects the first item whose Id evaluates to 2. A null Value clears SelectedItem.
		/// </summary>
		protected virtual void ResetSelectedItem()
		{
			object newItem = null;

			object val = Value;
			if (val != null)
			{
				IEnumerable items = ItemsSource;
				if (items != null)
				{
					if (string.IsNullOrEmpty(ValueMemberPath))
					{
						foreach (object item in items)
						{
							if (val.Equals(item))
							{
								newItem = item;
								break;
							}
						}
					}
					else
					{
						BindingEvaluator evaluator = new BindingEvaluator();
						foreach (object item in items)
						{
							object itemVal = evaluator.Evaluate(item, ValueMemberPath);
							if (val.Equals(itemVal))
							{
								newItem = item;
								break;
							}
						}
					}
				}

				// Value is set but matches no item: SelectedItem is cleared under
				// m_ignoreSelectedItemChanged, so the null SelectedItemValue that follows is not
				// written into EditorValue.
				if (newItem == null)
				{
					try
					{
						m_ignoreSelectedItemChanged = true;
						SelectedItem = newItem;
					}
					finally
					{
						m_ignoreSelectedItemChanged = false;
					}

					return;
				}
			}

			// Reached with a match or with a null Value; here the change in SelectedItemValue is
			// allowed to reach EditorValue.
			SelectedItem = newItem;
		}

		protected override void OnValueChanged(object oldValue, object newValue)
		{
			base.OnValueChanged(oldValue, newValue);

			// Skipped while SelectedItemValuePropertyChanged is writing EditorValue, since
			// SelectedItem already holds the chosen item.
			if (!m_ignoreValueChange)
				ResetSelectedItem();
		}

		/// <summary>
		/// A null path binds SelectedItemDisplay to the selected item itself.
		/// </summary>
		public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath",
			typeof(string), typeof(DetailItemComboBox),
			new PropertyMetadata(null, new PropertyChangedCallback(DisplayMemberPathChanged)));

		public string DisplayMemberPath
		{
			get { return (string)GetValue(DisplayMemberPathProperty); }
			set { SetValue(DisplayMemberPathProperty, value); }
		}

		private static void DisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DetailItemComboBox combobox = (DetailItemComboBox)d;
			combobox.OnDisplayMemberPathChanged();
		}

		/// <summary>
		/// An empty path makes ResetSelectedItem compare the items themselves and SelectedItemValue
		/// equal the selected item.
		/// </summary>
		public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register("ValueMemberPath",
			typeof(string), typeof(DetailItemComboBox),
			new PropertyMetadata(string.Empty, new PropertyChangedCallback(ValueMemberPathChanged)));

		public string ValueMemberPath
		{
			get { return (string)GetValue(ValueMemberPathProperty); }
			set { SetValue(ValueMemberPathProperty, value); }
		}

		private static void ValueMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DetailItemComboBox combobox = (DetailItemComboBox)d;
			combobox.OnValueMemberPathChanged();
		}

		/// <summary>
		/// Example: "Name" gives the path "SelectedItem.Name"; a null or empty name gives
		/// "SelectedItem".
		/// </summary>
		private Binding GetSelectedItemBinding(string propertyName)
		{
			string path = "SelectedItem";
			if (!string.IsNullOrEmpty(propertyName))
				path = "SelectedItem." + propertyName;

			return new Binding(path) { Source = this };
		}

		/// <summary>
		/// The popup list takes the path in SetupList on its next opening, so only an open inline
		/// list needs updating here.
		/// </summary>
		protected void OnDisplayMemberPathChanged()
		{
			SetBinding(SelectedItemDisplayProperty, GetSelectedItemBinding(DisplayMemberPath));

			if (m_editor != null)
			{
				ListPicker inlineList = InlineList;
				if (inlineList != null)
					inlineList.DisplayMemberPath = DisplayMemberPath;
			}
		}

		protected void OnValueMemberPathChanged()
		{
			SetBinding(SelectedItemValueProperty, GetSelectedItemBinding(ValueMemberPath));
		}

		public static readonly DependencyProperty UseInlineListProperty = DependencyProperty.Register("UseInlineList",
			typeof(bool), typeof(DetailItemComboBox),
			new PropertyMetadata(false, new PropertyChangedCallback(UseInlineListChanged)));

		public bool UseInlineList
		{
			// Until set explicitly, uses the inline list for a collection of one to five items; an
			// empty collection, a larger one or a source that is not an ICollection uses the
			// popup. Example: 3 items give true, 6 give false.
			get
			{
				if (bUseInlineListExplicitlySet)
					return (bool)GetValue(UseInlineListProperty);

				ICollection items = ItemsSource as ICollection;
				return (items != null && items.Count > 0 && items.Count <= 5);
			}
			set
			{
				bUseInlineListExplicitlySet = true;
				SetValue(UseInlineListProperty, value);
			}
		}

		/// <summary>
		/// Marks the value as explicit for changes made through the dependency property, such as
		/// styles or bindings, not only through the CLR setter.
		/// </summary>
		private static void UseInlineListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DetailItemComboBox combobox = (DetailItemComboBox)d;
			combobox.bUseInlineListExplicitlySet = true;
		}

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
			typeof(object), typeof(DetailItemComboBox),
			new PropertyMetadata(null, new PropertyChangedCallback(ItemsSourcePropertyChanged)));

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// A new source reruns the lookup, so SelectedItem refers to an item of the new source or
		/// is cleared.
		/// </summary>
		private static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DetailItemComboBox combobox = (DetailItemComboBox)d;
			combobox.ResetSelectedItem();
		}

		/// <summary>
		/// Has no change callback; a new selection reaches Value only through the SelectedItemValue
		/// binding.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem",
			typeof(object), typeof(DetailItemComboBox), null);

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		public static readonly DependencyProperty SelectedItemValueProperty = DependencyProperty.Register("SelectedItemValue",
			typeof(object), typeof(DetailItemComboBox),
			new PropertyMetadata(null, new PropertyChangedCallback(SelectedItemValuePropertyChanged)));

		/// <summary>
		/// Writes the selected item's value to EditorValue when the two differ, with
		/// m_ignoreValueChange set so OnValueChanged does not run the lookup again.
		/// </summary>
		private static void SelectedItemValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DetailItemComboBox combobox = (DetailItemComboBox)d;
			if (combobox.m_ignoreSelectedItemChanged)
				return;

			combobox.m_ignoreValueChange = true;
			try
			{
				object val = combobox.EditorValue;
				if (!object.Equals(e.NewValue, val))
					combobox.EditorValue = e.NewValue;
			}
			finally
			{
				combobox.m_ignoreValueChange = false;
			}
		}

		/// <summary>
		/// Bound to SelectedItem or its DisplayMemberPath, and shown as the editor's content while
		/// no list is open.
		/// </summary>
		public static readonly DependencyProperty SelectedItemDisplayProperty = DependencyProperty.Register("SelectedItemDisplay",
			typeof(object), typeof(DetailItemComboBox), null);

		public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate",
			typeof(DataTemplate), typeof(DetailItemComboBox), null);

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping",
			typeof(TextWrapping), typeof(DetailItemComboBox), new PropertyMetadata(TextWrapping.NoWrap));

		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		/// <summary>
		/// ItemsSource and ItemTemplate follow this control one way, while SelectedItem is two way
		/// so a pick in the list sets SelectedItem here.
		/// </summary>
		private void SetupList(ListBox list)
		{
			list.DisplayMemberPath = this.DisplayMemberPath;

			Binding b = new Binding("ItemsSource");
			b.Source = this;
			list.SetBinding(ItemsControl.ItemsSourceProperty, b);

			b = new Binding("SelectedItem");
			b.Source = this;
			b.Mode = BindingMode.TwoWay;
			// ListPicker declares its own SelectedItem property, so the property to bind is chosen
			// by type.
			DependencyProperty prop = list is ListPicker ? ListPicker.SelectedItemProperty : Selector.SelectedItemProperty;
			list.SetBinding(prop, b);

			b = new Binding("ItemTemplate");
			b.Source = this;
			list.SetBinding(ItemsControl.ItemTemplateProperty, b);
		}

		/// <summary>
		/// Removes the bindings that SetupList made; the popup's list is shared by all instances,
		/// so leaving them would keep it tied to the last control.
		/// </summary>
		private void ClearList(ListBox list)
		{
			list.ClearValue(ListBox.SelectedItemProperty);
			list.ClearValue(ListBox.ItemsSourceProperty);
			list.ClearValue(ListBox.ItemTemplateProperty);
		}

		protected virtual void OnClick()
		{
			// Ignores taps while disabled, already expanded, before the template is applied or
			// without items; OnPrepareEdit runs before either list opens.
			if (!IsEnabled || IsExpanded || m_editor == null || ItemsSource == null)
				return;

			OnPrepareEdit();

			if (UseInlineList)
				OpenInlineList();
			else
				OpenPopup();
		}

		private void OpenPopup()
		{
			// The popup title is the label in upper case for the current culture, or null without
			// a label.
			string title = Label == null ? null : Label.ToUpper(CultureInfo.CurrentCulture);

			// The popup and its list are built on the first opening only and reused afterwards.
			if (Popup == null)
			{
				ListBox content = new ListBox()
				{
					ItemContainerStyle = new Style(typeof(ListBoxItem))
					{
						Setters = 
						{
							new Setter(ListBox.FontSizeProperty, Application.Current.Resources["PhoneFontSizeExtraLarge"])
						},
					},
				};

				Popup = new PopupHost(content, title, new string[0]);
				// Subscribed once with the list, so any selection change in the shared list closes
				// whichever popup is open.
				content.SelectionChanged += delegate { Popup.Close(0); };
			}

			// Rebound on every opening, since another instance may have used the shared list last.
			SetupList((ListBox)Popup.Content);

			Popup.Title = title;
			Popup.Open(OnPopupClosed);
		}

		/// <summary>
		/// Static, so one popup serves every instance of this control.
		/// </summary>
		static PopupHost Popup;

		/// <summary>
		/// Unbinds the shared list and restores the editor's binding to SelectedItemDisplay.
		/// </summary>
		private void OnPopupClosed(PopupHost host)
		{
			ClearList((ListBox)Popup.Content);

			ContentPresenter cp = (ContentPresenter)m_editor;
			cp.SetBinding(ContentPresenter.ContentProperty, new Binding("SelectedItemDisplay") { Source = this });
		}

		/// <summary>
		/// True only between OpenInlineList and list_DropDownClosed; OnClick ignores taps while it
		/// is set.
		/// </summary>
		public bool IsExpanded { get; private set; }

		/// <summary>
		/// Copies the editor's font, padding, margin and alignment so the expanded items look like
		/// the collapsed editor text.
		/// </summary>
		private Style SetupInlineListItemStyle()
		{
			Style style = new Style(typeof(ListBoxItem));
			style.Setters.Add(new Setter(ListBoxItem.FontSizeProperty, this.EditorFontSize));
			style.Setters.Add(new Setter(ListBoxItem.FontFamilyProperty, this.EditorFontFamily));
			style.Setters.Add(new Setter(ListBoxItem.FontWeightProperty, this.EditorFontWeight));
			style.Setters.Add(new Setter(ListBoxItem.PaddingProperty, this.EditorPadding));
			style.Setters.Add(new Setter(FrameworkElement.MarginProperty, this.EditorMargin));
			style.Setters.Add(new Setter(ListBoxItem.HorizontalContentAlignmentProperty, this.EditorHorizontalAlignment));
			return style;
		}

		/// <summary>
		/// Height and MaxHeight from before the inline list opened; list_DropDownClosed restores
		/// them and resets these fields to zero.
		/// </summary>
		private double m_savedHeight;
		private double m_savedMaxHeight;
		private DataTemplate m_savedTemplate;

		private void OpenInlineList()
		{
			// An automatic Height and an unbounded MaxHeight let the control grow to fit the
			// expanded list.
			m_savedHeight = Height;
			m_savedMaxHeight = MaxHeight;
			Height = double.NaN;
			MaxHeight = double.PositiveInfinity;
			IsExpanded = true;

			ListPicker list = new Renvaren.Controls.Internal.ListPicker
			{
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Background = EditorFocusedBackground,
				BorderBrush = EditorFocusedBorderBrush,
				BorderThickness = EditorBorderThickness,
				Foreground = EditorForeground,
				ItemContainerStyle = SetupInlineListItemStyle()
			};
			SetupList(list);

			ContentPresenter cp = (ContentPresenter)m_editor;

			// Kept so the display template can be put back when the list closes.
			m_savedTemplate = cp.ContentTemplate;

			// Removes the display binding and template so the list itself becomes the content
			// rather than being shown through the display template.
			cp.ClearValue(ContentPresenter.ContentProperty);
			cp.ContentTemplate = null;
			cp.Content = list;

			// A new list is created on every opening, so this handler is attached to each new
			// list.
			list.DropDownClosed += new EventHandler(list_DropDownClosed);
		}

		/// <summary>
		/// Undoes OpenInlineList: unbinds and hides the list, restores the editor content, then
		/// returns the heights and IsExpanded to their collapsed state.
		/// </summary>
		private void list_DropDownClosed(object sender, EventArgs e)
		{
			ContentPresenter cp = (ContentPresenter)m_editor;
			ListPicker list = (ListPicker)cp.Content;

			ClearList(list);
			// The saved template, which may be null, and the display binding are restored so the
			// collapsed list does not stay as the content.
			list.Visibility = Visibility.Collapsed;

			cp.ClearValue(ContentPresenter.ContentProperty);
			cp.ContentTemplate = this.m_savedTemplate;
			cp.SetBinding(ContentPresenter.ContentProperty, new Binding("SelectedItemDisplay") { Source = this });
			m_savedTemplate = null;

			IsExpanded = false;
			Height = m_savedHeight;
			MaxHeight = m_savedMaxHeight;
			m_savedHeight = 0.0d;
			m_savedMaxHeight = 0.0d;
		}

		/// <summary>
		/// Returns the editor's content when it is a ListPicker, as after OpenInlineList; null
		/// before the template is applied.
		/// </summary>
		private ListPicker InlineList
		{
			get
			{
				if (m_editor != null)
					return ((ContentPresenter)m_editor).Content as ListPicker;

				return null;
			}
		}
	}
}
