/*
 * Lets the user pick a value from a bound list in a ListSelector popup, or type it into an inline
 * EditText. A click on the active area goes to StartEdit, which either builds and focuses a
 * single-line text box or opens the popup. FinishEdit then commits the result: text from the box
 * goes through Text, and a popup selection goes through OnControlChanged, before the editor is
 * disposed. Three fields hold the state: _selectedIndex, _value and _text. While an index is
 * selected, Value and Text are read from that list item through ValueMember and DisplayMember;
 * otherwise they return the stored fields. UpdatePosition re-derives the index whenever a value or
 * text is assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Renvaren.Controls.Xamarin;
using Renvaren.Controls.Tools;


namespace Renvaren.Controls.DetailView
{
	/// <summary>
	/// DetailItem that allows the user to choose a value by clicking a ListSelector (drop down picker). 
	/// Drop down picker appears when the user clicks the DetailItemComboBox.
	/// </summary>
	public class DetailItemComboBox : DetailItemDropDown
	{
		#region private variables

		/// <summary>
		/// Popup selector, set only while the popup is open; while it is set, StartEdit returns at
		/// once.
		/// </summary>
		private ListSelector _comboBox;
		/// <summary>
		/// Inline editor, present only during a text-editing session; MeasureControl, LayoutControl
		/// and UpdateControl do nothing without it.
		/// </summary>
		private EditText _textBox;

		private IList _dataSource;
		private string _dataSourceName;
		private string _displayMember;
		private string _valueMember;
		private string _doneText;
		private bool _requiresKeyboardInput;
		private int _maxLength;
		/// <summary>
		/// -1 means no list entry is selected, so Text and Value fall back to _text and _value.
		/// </summary>
		private int _selectedIndex = -1;
		/// <summary>
		/// Set once Done has been handled, so OnComboDismiss skips its cleanup and its second
		/// finish.
		/// </summary>
		private bool _ignoreComboDismiss;

		#endregion

		#region ctor

		/// <summary>
		/// Creates DetailItemComboBox.
		/// </summary>
		public DetailItemComboBox()
		{
			Initialize();
		}
		/// <summary>
		/// Creates DetailItemComboBox.
		/// </summary>
		/// <param name="label">Label of the DetailItemComboBox</param>
		public DetailItemComboBox(string label)
		{
			Label = label;
			Initialize();
		}
		/// <summary>
		/// Creates DetailItemComboBox.
		/// </summary>
		/// <param name="label">Label of the DetailItemComboBox</param>
		/// <param name="style">Style of the DetailItemComboBox</param>
		public DetailItemComboBox(string label, DetailViewItemStyle style)
			: base(style)
		{
			Label = label;
			Initialize();
		}

		private void Initialize()
		{
			_doneText = "Done";

			_requiresKeyboardInput = false;

			// 0 means no limit; a length filter is only attached when this is above zero.
			_maxLength = 0;
		}

		#endregion

		#region event handlers

		protected override void OnActiveAreaClicked(int x, int y)
		{
			// Splits the active area into a text part and a drop-down strip. Example: 300 px wide
			// with DropDownWidth 40 gives a 260 px text part and a strip covering the last 40 px.
			// A click in the text part opens the text box if AllowTextInput is set; a click on the
			// strip with ShowFilter set opens the popup; any other click opens the popup.
			Rectangle partBounds = this.GetActivePartBounds();
			Rectangle rect = partBounds;
			partBounds.Width -= DropDownWidth;
			rect.X = rect.Right - DropDownWidth;
			rect.Width = DropDownWidth;

			StartEdit(AllowTextInput && partBounds.Contains(x, y), ShowFilter && rect.Contains(x, y));

			base.OnActiveAreaClicked(x, y);
		}
		#endregion

		#region editing
		/// <summary>
		/// passThrough lets an existing text box be replaced by the popup, with the typed text used
		/// as the filter; without it, an existing box is just refocused. Nothing is built unless
		/// both Parent and ParentView are set.
		/// </summary>
		private void StartEdit(bool textEditor, bool passThrough)
		{
			_requiresKeyboardInput = false;
			if (_comboBox != null)
				return;

			if (_textBox != null && !passThrough)
			{
				_textBox.RequestFocus();
				return;
			}

			BaseListView list = this.Parent;
			if (list != null && this.ParentView != null)
			{
				DisabledEvents = true;
				if (textEditor)
				{ // allow textbox input
					EditText textBox = new EditText(list.Context);
					textBox.SetSingleLine();
					textBox.SetTextColor(GetTextForeColor());
					textBox.SetBackgroundColor(Android.Graphics.Color.Transparent);
					GravityFlags flags = GravityFlags.NoGravity;

					// Vertical gravity comes from LineAlignment and horizontal gravity from
					// TextAlignment, so Center/Far gives CenterVertical|Right and the typed text
					// sits where the drawn text was.
					switch (LineAlignment)
					{
						case ContentAlignment.Near:
							flags |= GravityFlags.Top;
							break;
						case ContentAlignment.Center:
							flags |= GravityFlags.CenterVertical;
							break;
						case ContentAlignment.Far:
							flags |= GravityFlags.Bottom;
							break;
					}

					switch (TextAlignment)
					{
						case ContentAlignment.Near:
							flags |= GravityFlags.Left;
							break;
						case ContentAlignment.Center:
							flags |= GravityFlags.CenterHorizontal;
							break;
						case ContentAlignment.Far:
							flags |= GravityFlags.Right;
							break;
					}

					textBox.Gravity = flags;
					textBox.Hint = string.Empty;

					textBox.SetTypeface(TextTypeface, TypefaceStyle.Normal);
					textBox.SetTextSize(ComplexUnitType.Px, this.TextFontHeight);

					textBox.Text = this.Text;
					// Selecting everything makes the first keystroke replace the current text.
					textBox.SelectAll();
					textBox.SetPadding(0, 0, 0, 0);
					if (_maxLength > 0)
					{
						textBox.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(_maxLength) });
					}
					textBox.ImeOptions = ImeAction.Done;
					textBox.EditorAction += _TextBox_EditorAction;
					textBox.InputType = this.InputType;

					_textBox = textBox;

					// The box is measured and laid out here, right after being added, then focused
					// so the soft keyboard can be shown for it.
					ParentView.AddView(_textBox);
					ParentView.Invalidate();
					MeasureControl();
					this.LayoutControl();
					_textBox.RequestFocus();
					InputMethodManager imm = _textBox.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
					imm.ShowSoftInput(_textBox, 0);

					// The item's own drawn text is hidden while the box covers it; FinishEdit and
					// the popup branch restore it.
					DrawContent = false;
					IgnoreDrawContent = ShowFilter;
					_requiresKeyboardInput = true;
				}
				else
				{
					ListSelector comboBox = new ListSelector(list.Context, PopupStyle);
					comboBox.DisplayMember = this.DisplayMember;
					comboBox.DataSource = this.DataSource;
					comboBox.SelectedIndex = SelectedIndex;
					comboBox.Text = Text;
					comboBox.DoneText = DoneText;
					comboBox.ShowFilter = this.ShowFilter;
					comboBox.FilterCompareMethod = this.FilterCompareMethod;
					if (DoneButtonImage != null)
					{
						comboBox.SetDoneButtonImage(DoneButtonImage);
					}
					// When switching from the text box, the typed text becomes the popup's filter;
					// the box is removed, the keyboard hidden and content drawing restored.
					if (_textBox != null)
					{
						comboBox.FilterText = _textBox.Text;
						DestroyTextBox(false);
						DrawContent = true;
						IgnoreDrawContent = false;
					}
					// An outside touch dismisses the popup, and that dismissal is handled in
					// OnComboDismiss.
					comboBox.SetCanceledOnTouchOutside(true);
					comboBox.Done += OnComboDone;
					comboBox.DismissEvent += OnComboDismiss;
					comboBox.SetTitle(this.Label);
					_comboBox = comboBox;
					_ignoreComboDismiss = false;
					comboBox.Show();

				}

				DisabledEvents = false;
			}
		}

		/// <summary>
		/// Unsubscribes both handlers first, so the later Dismiss in CleanUpEditControl does not
		/// re-enter OnComboDismiss, then hands completion to the parent list.
		/// </summary>
		void OnComboDone(object sender, EventArgs args)
		{
			var comboBox = (ListSelector)sender;
			comboBox.Done -= OnComboDone;
			comboBox.DismissEvent -= OnComboDismiss;

			_ignoreComboDismiss = true;
			BaseListView list = this.Parent;

			if (list != null)
				list._FinishEditing(false);

		}

		/// <summary>
		/// A dismissal without Done discards the choice. CleanUpEditControl(false) runs first and
		/// nulls _comboBox, so if finishing reaches FinishEdit, its save branch is skipped.
		/// </summary>
		void OnComboDismiss(object sender, EventArgs args)
		{
			var comboBox = (ListSelector)sender;
			comboBox.Done -= OnComboDone;
			comboBox.DismissEvent -= OnComboDismiss;

			if (!_ignoreComboDismiss)
			{
				CleanUpEditControl(false);

				BaseListView list = this.Parent;
				if (list != null)
					list._FinishEditing(false);
			}
		}


		/// <summary>
		/// Starts the editing session.
		/// </summary>
		public override void StartEdit()
		{
			// Opens the popup, or refocuses the text box if one already exists.
			StartEdit(false, false);
		}


		/// <summary>
		/// Only the Done IME action finishes editing; other editor actions are ignored.
		/// </summary>
		void _TextBox_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			//When the user taps Done, editing is finished
			if (e.ActionId == ImeAction.Done)
			{
				BaseListView list = this.Parent;
				if (list != null)
					list._FinishEditing(false);
			}

		}

		/// <summary>
		/// Dismisses the popup, then copies its selection back through OnControlChanged while
		/// _comboBox is still set, because that method reads it. Only after that is the data source
		/// detached, the popup disposed and the field cleared.
		/// </summary>
		private void CleanUpEditControl(bool saveChanges)
		{
			var comboBox = _comboBox;
			if (comboBox != null)
			{
				comboBox.Dismiss();

				if (saveChanges)
				{
					this.OnControlChanged();
				}
				comboBox.DataSource = null;
				comboBox.Dispose();
				_comboBox = null;
			}
		}

		/// <summary>
		/// Expects _textBox to be non-null; both callers check this first. The soft keyboard is
		/// hidden unless keepKeyboard is true.
		/// </summary>
		private void DestroyTextBox(bool keepKeyboard)
		{
			if (!keepKeyboard)
			{
				InputMethodManager imm = (InputMethodManager)_textBox.Context.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(_textBox.WindowToken, HideSoftInputFlags.None);
			}
			if (_textBox.Parent != null)
			{
				((ViewGroup)_textBox.Parent).RemoveView(_textBox);
			}
			_textBox.EditorAction -= _TextBox_EditorAction;
			_textBox.Dispose();
			_textBox = null;
		}
		#endregion

		/// <summary>
		/// Ends the editing. Does nothing if an edit session has not been started.
		/// </summary>
		/// <param name="keepKeyboard">Specifies whether the keyboard should stay visible</param>
		protected override void FinishEdit(bool keepKeyboard)
		{
			// An open popup takes precedence; otherwise the text box contents are committed
			// through the Text setter before the box is destroyed.
			if (_comboBox != null)
			{
				CleanUpEditControl(true);
			}
			else if (_textBox != null)
			{
				this.Text = _textBox.Text;
				DestroyTextBox(keepKeyboard);
				DrawContent = true;
				IgnoreDrawContent = false;
			}

			base.FinishEdit(keepKeyboard);
		}

		public override bool HasKeyboardInput
		{
			get
			{
				// True only after a text box was created; every StartEdit call resets it first.
				return _requiresKeyboardInput;
			}
		}

		#region helper methods



		public override void MeasureControl()
		{
			if (_textBox != null)
			{
				Rectangle bounds = this.GetActivePartBounds();
				int width = bounds.Width;
				if (ShowFilter)
					width -= DropDownWidth;
				// Width is exact, minus the drop-down strip when ShowFilter is set; height is
				// capped at one line. Example: bounds 50 high with LineHeight 40 gives 40; with
				// LineHeight 60 it gives 48.
				int height = Math.Min(_textBox.LineHeight, bounds.Height - 2);
				_textBox.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
					View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
			}
		}

		public override void LayoutControl()
		{
			if (_textBox != null)
			{
				Rectangle r = this.GetActivePartBounds();
				if (ShowFilter)
					r.Width = r.Width - DropDownWidth;

				// shrink to single line
				int newHeight = Math.Min(_textBox.MeasuredHeight, r.Height);

				// place
				if (this.LineAlignment == ContentAlignment.Center || this.LineAlignment == ContentAlignment.Far)
				{
					// Example: area 50 high, box 40 high gives a shift of 5 for Center, 10 for Far
					// and 0 for Near.
					int shift = r.Height - newHeight;
					if (this.LineAlignment == ContentAlignment.Center)
						shift = shift / 2;
					r.Y += shift;
				}

				r.Height = newHeight;
				_textBox.Layout(r.Left, r.Top, r.Right, r.Bottom);
				// Focus is requested again on every layout pass.
				_textBox.RequestFocus();
			}
		}

		protected override void UpdateControl(object value)
		{
			if (_textBox != null)
			{
				// Only the inline box is refreshed; an open popup is left as it is.
				_textBox.Text = this.Text;
			}
		}
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return "DetailItemComboBox";
			else
				return this.Name;
		}


		/// <summary>
		/// Finds the item whose bindingMember property equals value. The property is looked up on
		/// the first item, and if it is not found the items themselves are compared. While the
		/// popup is open, the first string item that starts with a string value, ignoring case, is
		/// also remembered; the -2 start turns this search off when no popup exists. Example: items
		/// "Apple" and "Banana" with value "ba" give _selectedIndex -1 while the popup highlights
		/// 1. If no prefix matches, the popup is set to -1.
		/// </summary>
		protected virtual void UpdatePosition(object value, string bindingMember)
		{
			int posValue = -1;
			int posFirstChar = (_comboBox == null) ? -2 : -1;
			if (_dataSource != null && value != null)
			{
				if (bindingMember == null)
				{
					bindingMember = string.Empty;
				}
				if (_dataSource.Count > 0)
				{
					PropertyDescriptor prop = TypeDescriptor.GetProperties(_dataSource[0]).Find(bindingMember, true);
					for (int i = 0; i < _dataSource.Count; i++)
					{
						object item;
						if (prop != null)
						{
							item = prop.GetValue(_dataSource[i]);
						}
						else
						{
							item = _dataSource[i];
						}
						if (value.Equals(item))
						{
							posValue = i;
							break;
						}
						if (posFirstChar == -1 && value is string && item is string)
						{
							if (((string)item).ToUpper().StartsWith(((string)value).ToUpper()))
							{
								posFirstChar = i;
							}
						}
					}
				}
			}
			if (_dataSource != null)
			{
				_selectedIndex = posValue;
				if (_comboBox != null)
				{
					if (posValue >= 0)
					{
						_comboBox.SelectedIndex = posValue;
					}
					else if (posFirstChar >= -1)
					{
						_comboBox.SelectedIndex = posFirstChar;
					}
				}
			}
			else
			{
				_selectedIndex = -1;
			}
		}

		/// <summary>
		/// Same exact-match search without side effects; returns -1 for a null value, a null or
		/// empty list, or no match.
		/// </summary>
		protected virtual int GetPosition(object value, string bindingMember)
		{
			int posValue = -1;
			if (_dataSource != null && value != null)
			{
				if (bindingMember == null)
				{
					bindingMember = string.Empty;
				}
				if (_dataSource.Count > 0)
				{
					IList items = _dataSource;
					PropertyDescriptor prop = TypeDescriptor.GetProperties(items[0]).Find(bindingMember, true);
					for (int i = 0; i < items.Count; i++)
					{
						object item;

						if (prop != null)
							item = prop.GetValue(items[i]);
						else
							item = items[i];

						if (value.Equals(item))
						{
							posValue = i;
							break;
						}
					}
				}
			}
			return posValue;
		}

		/// <summary>
		/// Unless validated, the text is parsed to a value and passed to Validating, whose handler
		/// may cancel or change NewText and NewValue. The handler's value is kept only when no list
		/// item has that display text. An unchanged text returns at once.
		/// </summary>
		protected override void SetText(string text, bool validated)
		{
			if (_text == text)
				return;

			if (!validated)
			{
				ValidatingEventArgs eventArg = new ValidatingEventArgs(this, this.Parse(text), text, true);
				this.OnValidating(eventArg);

				//allow user to specify new value
				if (!eventArg.Cancel)
				{
					_text = eventArg.NewText;
					this.UpdatePosition(_text, this.DisplayMember);
					if (SelectedIndex == -1)
						_value = eventArg.NewValue;

					DetailView detailView = Parent as DetailView;
					if (detailView != null)
						detailView.UpdateItemData(this);

					this.OnPropertyChanged();
					OnChanged();
				}

			}
			// The popup text is synced only when an item is selected.
			if (_comboBox != null && SelectedIndex != -1)
			{
				if (_comboBox.Text != _text)
					_comboBox.Text = _text;
			}

		}

		protected override void SetValue(object value, bool validated)
		{
			// Equality is checked by reference or Equals, so a boxed value equal to the current
			// one is ignored.
			if (_value == value || (_value != null && _value.Equals(value)))
				return;

			if (!validated)
			{
				ValidatingEventArgs eventArg = new ValidatingEventArgs(this, value, this.FormatValue(value), false);
				this.OnValidating(eventArg);

				//allow user to specify new value
				if (!eventArg.Cancel)
				{
					_value = eventArg.NewValue;
					// The value is matched against ValueMember; the handler's text is kept only
					// when no item matched.
					this.UpdatePosition(_value, this.ValueMember);
					if (SelectedIndex == -1)
						_text = eventArg.NewText;

					DetailView detailView = Parent as DetailView;
					if (detailView != null)
						detailView.UpdateItemData(this);

					this.OnPropertyChanged();
					OnChanged();
				}
			}
			if (_comboBox != null && SelectedIndex != -1)
			{
				if (_comboBox.Text != _text)
					_comboBox.Text = _text;
			}
		}

		/// <summary>
		/// Clears DetailItemComboBox.
		/// </summary>
		public override void ClearContents()
		{
			// The index is cleared first so the next assignments store into _value and _text
			// instead of reading from a list item.
			SelectedIndex = -1;
			this.EditValue = null;
			this.Text = string.Empty;
		}

		/// <summary>
		/// Converts value to string.
		/// </summary>
		/// <param name="value">Value to be converted</param>
		protected override string FormatValue(object value)
		{
			// Example: for an item {Id=2, Name="Two"} with ValueMember "Id" and DisplayMember
			// "Name", FormatValue(2) returns "Two"; values not found use the base formatting.
			int posValue = GetPosition(value, ValueMember);
			if (posValue == -1)
			{
				return base.FormatValue(value);
			}
			if (_dataSource != null)
			{
				return Convert.ToString(TypeHelper.GetPropertyValue(_dataSource[posValue], DisplayMember));
			}
			return null;
		}

		/// <summary>
		/// Converts string to value.
		/// </summary>
		/// <param name="text">String to be converted.</param>
		protected override object Parse(string text)
		{
			// Reverse of FormatValue: finds the item by display text and returns its ValueMember
			// value.
			int posValue = GetPosition(text, DisplayMember);
			if (posValue == -1)
			{
				return base.Parse(text);
			}
			if (_dataSource != null)
			{
				return TypeHelper.GetPropertyValue(_dataSource[posValue], ValueMember);
			}
			return null;
		}

		/// <summary>
		/// Sets and returns data source of the DetailItemComboBox.
		/// </summary>
		public IList DataSource
		{
			get { return _dataSource; }
			set
			{
				// Snapshots the current Value before the list changes, because with an index
				// selected the getter reads from the old list; SetItemDataSource then re-matches
				// it.
				_value = this.Value;
				this.SetItemDataSource(value);
			}
		}


		/// <summary>
		/// Sets and returns data source name of the DetailItemComboBox.
		/// </summary>
		public string DataSourceName
		{
			get { return _dataSourceName; }
			set
			{
				if (_dataSourceName != value)
				{
					_value = this.Value;
					_dataSourceName = value;
					this.UpdateItemDataSource(true);
				}
			}
		}

		/// <summary>
		/// A null list clears the value and text. Otherwise, if Value read through the old index
		/// differs from the snapshot, it is reassigned to re-run matching; if not, only the
		/// position is recomputed.
		/// </summary>
		private void SetItemDataSource(IList value)
		{
			_dataSource = value;

			if (_comboBox != null)
				_comboBox.DataSource = _dataSource;

			if (_dataSource == null)
			{
				this.Value = null;
				this._text = string.Empty;
			}
			else if (this.Value != _value)
			{
				this.Value = _value;
			}
			else
			{
				UpdatePosition(_value, _valueMember);
			}
		}

		internal override void UpdateItemDataSource(bool bDataSourceNameChanged)
		{
			DetailView detailView = Parent as DetailView;
			if (detailView != null)
			{
				// Reads the list from the parent DetailView's data source by property name; a
				// result that is not an IList becomes null and clears the item.
				if (bDataSourceNameChanged || !string.IsNullOrEmpty(_dataSourceName))
				{
					IList ds = TypeHelper.GetPropertyValue(detailView.DataSource, _dataSourceName) as IList;
					SetItemDataSource(ds);
				}
			}
			base.UpdateItemDataSource(bDataSourceNameChanged);
		}

		/// <summary>
		/// Sets and returns the property of a DataSource object to be shown as a display text.
		/// </summary>
		public string DisplayMember
		{
			get { return _displayMember; }
			set
			{
				if (value != _displayMember)
				{
					// Keeps the shown text under the old member and reassigns it, so the item with
					// that same text under the new member gets selected.
					_text = this.Text;
					_displayMember = value;
					if (_comboBox != null)
						_comboBox.DisplayMember = _displayMember;
					if (this.Text != _text)
						this.Text = _text;
					else
						UpdatePosition(_text, _displayMember);
				}
			}
		}

		/// <summary>
		/// Sets and returns the property of a DataSource object that represents the actual value of the current item.
		/// </summary>
		public string ValueMember
		{
			get { return _valueMember; }
			set
			{
				if (value != _valueMember)
				{
					// The snapshot is needed only while an item is selected; otherwise _value
					// already holds the value.
					if (_selectedIndex != -1)
						_value = this.Value;
					_valueMember = value;
					if (this.Value != _value)
						this.Value = _value;
					else
						UpdatePosition(_value, _valueMember);
				}
			}
		}


		/// <summary>
		/// Gets and sets the selected index.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// No range check is made here; the getters guard against an index at or past
				// Count. Setting -1 while the popup is open shows the stored _text in it.
				if (value != _selectedIndex)
				{
					_selectedIndex = value;
					DetailView detailView = Parent as DetailView;
					if (detailView != null)
						detailView.UpdateItemData(this);
					if (_comboBox != null)
					{
						_comboBox.SelectedIndex = _selectedIndex;
						if (_selectedIndex == -1)
						{
							_comboBox.Text = _text;
						}
					}
					OnChanged();
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets and sets the selected item.
		/// </summary>
		public object SelectedItem
		{
			get
			{
				if (_selectedIndex < 0)
					return null;
				IList ds = DataSource;
				if (ds != null && SelectedIndex < ds.Count)
				{
					return ds[SelectedIndex];
				}
				return null;
			}
			set
			{
				// When ValueMember and a list are set, the item's ValueMember value becomes the
				// edit value; otherwise the item itself does.
				if (!string.IsNullOrEmpty(this.ValueMember) && this.DataSource != null)
				{
					this.EditValue = TypeHelper.GetPropertyValue(value, ValueMember);
				}
				else
				{
					this.EditValue = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the display text of a DetailItemComboBox.
		/// </summary>
		public override string Text
		{
			get
			{
				// Example: with SelectedIndex 1 and DisplayMember "Name", this returns the Name of
				// list item 1 formatted as a string.
				if (this.SelectedIndex == -1)
					return _text;
				IList ds = DataSource;
				if (ds != null && SelectedIndex < ds.Count)
				{
					return string.Format("{0}", TypeHelper.GetPropertyValue(ds[SelectedIndex], DisplayMember));
				}

				return string.Empty;
			}
			set
			{
				// Stores the currently shown text into _text before the base setter runs.
				_text = this.Text;
				base.Text = value;
			}
		}

		/// <summary>
		/// Gets and sets the bound value used for editing.
		/// </summary>
		public override object Value
		{
			get
			{
				if (SelectedIndex == -1)
					return _value;
				IList ds = DataSource;
				if (ds != null && SelectedIndex < ds.Count)
				{
					return TypeHelper.GetPropertyValue(ds[SelectedIndex], ValueMember);
				}
				return null;
			}
			set
			{
				// Stores the current, possibly list-derived, value into _value before the base
				// setter runs.
				_value = this.Value;
				base.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the caption text displayed on the _ok_done_ button.
		/// Used caption of a string if there is no image (<see cref="DoneButtonImage"/>) specified.
		/// </summary>
		public string DoneText
		{
			get { return _doneText; }
			set
			{
				_doneText = value;
				if (_comboBox != null)
					_comboBox.DoneText = value;
			}
		}

		/// <summary>
		/// Sets and returns image for ok button.
		/// If this property is not defined the caption of the ok button is taken from <see cref="DoneText"/>.
		/// </summary>
		[DefaultValue(null)]
		public Bitmap DoneButtonImage
		{
			get;
			set;
		}

		/// <summary>
		/// Reserves the DropDownWidth strip in the text box layout and is passed on to the popup.
		/// </summary>
		[DefaultValue(false)]
		public bool ShowFilter
		{
			get;
			set;
		}

		public Func<string, string, bool> FilterCompareMethod
		{
			get;
			set;
		}

		[DefaultValue(false)]
		public bool AllowTextInput
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the number of maximal allowed chars in the text box.
		/// </summary>
		public int MaxLength
		{
			get
			{
				return _maxLength;
			}
			set
			{
				// On a live text box, the filters are rebuilt with any old length filter dropped
				// and the new one added only when the limit is above zero.
				if (_maxLength != value)
				{
					_maxLength = value;
					if (_textBox != null)
					{
						IInputFilter[] filters = _textBox.GetFilters();
						var newFilters = new List<IInputFilter>();
						if (filters != null)
						{
							foreach (IInputFilter filter in filters)
							{
								if (!(filter is InputFilterLengthFilter))
								{
									newFilters.Add(filter);
								}
							}
						}
						if (_maxLength > 0)
						{
							var maxLength = new InputFilterLengthFilter(_maxLength);
							newFilters.Add(maxLength);
						}
						_textBox.SetFilters(newFilters.ToArray());
					}
					this.OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets and sets the type of data input.
		/// </summary>
		public InputTypes InputType
		{
			// Copied to the text box only when it is created.
			get;
			set;
		}

		protected internal override ViewGroup ParentView
		{
			get
			{
				return base.ParentView;
			}
			set
			{
				// Moves an existing text box to the new parent view, or only detaches it when the
				// new one is null.
				base.ParentView = value;
				if (this._textBox != null)
				{
					if (_textBox.Parent != null)
					{
						((ViewGroup)_textBox.Parent).RemoveView(_textBox);
					}
					if (ParentView != null)
					{
						ParentView.AddView(_textBox);
					}
				}
			}
		}

		public PopupDialogStyle PopupStyle
		{
			get; set;
		}

		#endregion

		#region private


		private void OnControlChanged()
		{
			// A popup index of -1 means free text, which goes to Text; otherwise the index is
			// adopted. Afterwards the popup is set back from whatever the setters actually stored,
			// since validation may cancel or change the result.
			int newIndex = _comboBox.SelectedIndex;
			string txt = _comboBox.Text;
			if (newIndex == -1)
			{
				Text = txt;
			}
			else
				SelectedIndex = newIndex;

			if (_comboBox != null)
			{
				if (SelectedIndex != newIndex)
				{
					_comboBox.SelectedIndex = SelectedIndex;
				}
				if (Text != _comboBox.Text)
				{
					_comboBox.Text = Text;
				}
			}
		}


		#endregion
	}


}
