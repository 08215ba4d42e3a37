using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Renvaren.Controls.Tools;
using Android.Views;
using System.ComponentModel;
using Renvaren.Controls.AdvancedList;
using EventArgs = System.EventArgs;

namespace Renvaren.Controls
{
	/// <summary>
	/// Pop-up list with an optional filter box; the Done button raises Done and then dismisses the
	/// dialog.
	/// </summary>
	public class ListSelector : PopupDialog
	{
		AdvancedListWithFilterBox _list;
		TextView _doneButton;
		IEnumerable _dataSource;
		string _displayMember;
		View _contentView;

		public ListSelector(Context context) : this(context, null)
		{
		}

		public ListSelector(Context context, PopupDialogStyle style): base(context, true)
		{
			// With no style passed, the value read back from Style is used, so the rest of the
			// constructor must read from the local style.
			Style = style;
			if (style == null)
				style = Style;

			int rowHeight = Scale(style.ListItemHeight, style.Units);
			int fontSize = Scale(style.TextSize, style.Units);

			#region create list
			_list = new AdvancedListWithFilterBox(context);
			_list.SetSeparatorColors(style.ListSeparatorColor, style.ListSeparatorColor);
			_list.SetScrollIndicatorColor(style.ListScrollIndicatorColor);
			_list.ScrollIndicatorWidth = Scale(style.ListScrollIndicatorWidth, style.Units);
			_list.SetFilterColors((int)Color.Black, style.ListFilterBackgroundColor, style.ListFilterTextColor);

			_list.TemplateIndex = _list.AddTemplate("normal", -1, rowHeight, style.ListBackgroundColor);
			var textStyle = new ListCellStyle();
			textStyle.ForeColor = style.ListTextColor;
			textStyle.SelectedForeColor = style.ListTextColorSelected;
			textStyle.FontSize = fontSize;
			textStyle.VerticalAlignment = ContentAlignment.Center;
			// _displayMember is still null here; the DisplayMember setter later updates the column
			// name in both templates.
			_list.AddCell(_list.TemplateIndex, ListCellKind.Text, "Item", false, _displayMember, new int[] { 5, 0, -1, rowHeight }, ListCellAnchor.None, textStyle);
			_list.SelectedTemplateIndex = _list.AddTemplate("selected", _list.TemplateIndex, rowHeight, style.ListBackgroundColorSelected);

			_list.FilterChanged += OnFilterChanged;
			#endregion

			#region create done button
			_doneButton = AddButton("Done");
			_doneButton.Click += OnDone;
			#endregion

			#region create content view
			var layout = new LinearLayout(context);
			layout.LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
			layout.Orientation = Orientation.Vertical;
			layout.Id = 10;

			// Height 0 with weight 1 lets the list fill the space left in the vertical layout.
			layout.AddView(_list, new LinearLayout.LayoutParams(-1, 0, 1.0f));

			_contentView = layout;
			SetContentView(layout);
			#endregion
		}

		/// <summary>
		/// Gets or sets the text of the done button.
		/// </summary>
		/// <value>Text of the done button; null is treated as an empty string.</value>
		public string DoneText
		{
			get { return (string)_doneButton.Text; }
			set
			{
				if (value == null)
					value = String.Empty;
				_doneButton.Text = value;
			}
		}

		public void SetDoneButtonImage(Bitmap img)
		{
			using (var sstr = new Android.Text.SpannableString("img"))
			using (var ispan = new Android.Text.Style.ImageSpan(this.Context, img))
			{
				sstr.SetSpan(ispan, 0, sstr.Length(), 0);
				_doneButton.TextFormatted = sstr;
			}
		}

		/// <summary>
		/// Gets or sets the list's data source.
		/// </summary>
		public IEnumerable DataSource
		{
			get { return _dataSource; }
			set
			{
				// The current filter text is applied to the new source; assignments made while
				// _list is null are ignored.
				if (_dataSource != value && _list != null)
				{
					_dataSource = value;
					IEnumerable dataSource = GetListDataSource(value, _list.FilterText);
					_list.DataSource = dataSource;
					_contentView.RequestLayout();
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the property displayed for each item.
		/// </summary>
		/// <value>Name of the displayed property.</value>
		public string DisplayMember
		{
			get { return _displayMember; }
			set
			{
				if (_displayMember != value)
				{
					_displayMember = value;
					// Both templates must be updated, or selected rows would show a different
					// member than normal rows.
					_list.RowTemplates[_list.TemplateIndex].Cells[0].CellSource.ColumnName = _displayMember;
					_list.RowTemplates[_list.SelectedTemplateIndex].Cells[0].CellSource.ColumnName = _displayMember;
					_list.ReloadData();
				}
			}
		}

		/// <summary>
		/// Gets or sets the zero-based index of the selected item.
		/// </summary>
		/// <value>The zero-based index of the selected item.</value>
		public int SelectedIndex
		{
			get
			{
				int retIndex = _list.SelectedIndex;
				// While a filter is active the list shows a filtered copy, so its index must be
				// mapped back to the position in the original source.
				if (_list.DataSource != _dataSource && retIndex >= 0)
				{
					// find the actual item (may be copied)
					object item = ((System.Collections.IList)_list.DataSource)[retIndex];

					// find correct index
					if (_dataSource is System.Collections.IList) // can count quickly
					{
						retIndex = ((System.Collections.IList)_dataSource).IndexOf(item);
					}
					else
					{
						int i = 0;
						foreach (var obj in _dataSource)
						{
							// Matches by reference; with duplicates the first occurrence wins.
							if (item == obj)
							{
								retIndex = i;
								break;
							}
							++i;
						}
					}
				}
				return retIndex;
			}
			set
			{
				// Unfiltered, the list and the source share indices.
				if (_list.DataSource == _dataSource)
				{
					_list.SelectedIndex = value;
					_list.EnsureVisible(value);
				}
				else // find actual item through its position in the datasource
				{
					object selectedObj = null;
					if (_dataSource is System.Collections.IList)
					{
						if (value >= 0 && value < ((System.Collections.IList)_dataSource).Count)
							selectedObj = ((System.Collections.IList)_dataSource)[value];
					}
					else
					{
						int i = 0;
						foreach (var obj in _dataSource)
						{
							if (i == value)
							{
								selectedObj = obj;
								break;
							}
							++i;
						}
					}
					// Out-of-range indices and null items clear the selection; an item hidden by
					// the filter gives IndexOf -1.
					if (selectedObj != null)
					{
						int index = ((System.Collections.IList)_list.DataSource).IndexOf(selectedObj);
						_list.SelectedIndex = index;
						_list.EnsureVisible(index);
					}
					else
					{
						_list.SelectedIndex = -1;
					}
				}
			}
		}

		internal string FilterText
		{
			get
			{
				return _list.FilterText;
			}
			set
			{
				_list.FilterText = value;
			}
		}

		/// <summary>
		/// Gets or sets the Control's text.
		/// </summary>
		new public string Text{ get; set; }


		/// <summary>
		/// Gets or sets a value indicating whether filter control is visble.
		/// </summary>
		/// <value>True if the  filter control is visble; otherwise, false.</value>
		public bool ShowFilter
		{
			get { return _list.IsFilterVisible; }
			set { _list.IsFilterVisible = value; }
		}


		/// <summary>
		/// Gets or sets filter method.
		/// </summary>
		/// <value>Filter method taking string of item to be compared as first parameter and filter as second.</value>
		public Func<string, string, bool> FilterCompareMethod{ get; set; }

		void OnDone(object sender, EventArgs e)
		{
			// Unsubscribing first keeps a second tap before dismissal from raising Done again.
			_doneButton.Click -= OnDone;
			var handler = Done;
			if (handler != null)
				handler(this, e);
			// Handlers run before dismissal, so they can still read SelectedIndex.
			this.Dismiss();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_contentView != null)
				{
					_contentView.RemoveFromParent();
					_contentView.Dispose();
					_contentView = null;
				}

				if (_list != null)
				{
					_list.FilterChanged -= OnFilterChanged;
					_list.Dispose();
					_list = null;
				}

				if (_doneButton != null)
				{
					_doneButton.Click -= OnDone;
					_doneButton = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows new ListSelector asynchronously and notifies the user on Done via callback method.
		/// </summary>
		/// <param name="context">Android context.</param>
		/// <param name="dataSource">Dialog's data source.</param>
		/// <param name="doneCallback">Callback on done button clicked.</param>
		public static void Show(Context context, IEnumerable dataSource, EventHandler doneCallback)
		{
			ListSelector dialog = new ListSelector(context);
			dialog.DataSource = dataSource;
			dialog.Done += doneCallback;
			dialog.Show();
		}

		/// <summary>
		/// Shows new ListSelector asynchronously and notifies the user on Done via callback method.
		/// </summary>
		/// <param name="context">Android context.</param>
		/// <param name="dataSource">Dialog's data source.</param>
		/// <param name="showFilter">True if the filter control is visble; otherwise, false.</param>
		/// <param name="doneCallback">Callback on done button clicked.</param>
		public static void Show(Context context, IEnumerable dataSource, bool showFilter, EventHandler doneCallback)
		{
			ListSelector dialog = new ListSelector(context);
			dialog.ShowFilter = showFilter;
			dialog.DataSource = dataSource;
			dialog.Done += doneCallback;
			dialog.Show();
		}

		public event EventHandler Done;

		void OnFilterChanged(object sender, EventArgs e)
		{
			// Rebuilt on every filter edit, so list indices are relative to the new filtered list.
			_list.DataSource = GetListDataSource(_dataSource, _list.FilterText);
		}

		/// <summary>
		/// Get filtered datasource
		/// </summary>
		/// <remarks>Filtering is performed on the string representation of elements</remarks>
		IEnumerable GetListDataSource(IEnumerable source, string filterBy)
		{
			if (source == null)
				return null;

			// Returning the source itself lets SelectedIndex detect the unfiltered case by
			// reference equality.
			if (String.IsNullOrEmpty(filterBy))
				return source;

			List<object> filterSource = new List<object>();
			PropertyDescriptor descriptorValue = null;
			foreach (var srcItem in source)
			{
				string itemText = Convert.ToString(srcItem);
				if (srcItem != null && !String.IsNullOrEmpty(_displayMember))
				{
					// The property is looked up on the first item only and reused for all; if it
					// is not found, ToString is used.
					if (descriptorValue == null)
					{
						PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(srcItem);
						descriptorValue = properties[_displayMember];
					}
					if (descriptorValue != null)
					{
						itemText = Convert.ToString(descriptorValue.GetValue(srcItem));
					}
				}

				Func<string, string, bool> compareFunc = FilterCompareMethod;
				// Default is a case-insensitive prefix match in the current culture; a custom
				// method gets the item text first and the filter second.
				if (compareFunc == null && itemText.StartsWith(filterBy, StringComparison.CurrentCultureIgnoreCase) ||
					compareFunc != null && compareFunc(itemText, filterBy))
				{
					filterSource.Add(srcItem);
				}
			}

			return filterSource;
		}
	}
}
