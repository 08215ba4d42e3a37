/*
 * Adds a filter search bar to the top of an AdvancedList. The bar starts hidden (Gone) and is
 * shown through IsFilterVisible. Its text changes are raised again as this control's FilterChanged
 * event, except while ClearFilterText runs. The soft keyboard is hidden when an item is clicked or
 * the control stops being visible. Layout places the bar across the full width above the list.
 * ClippingListTop tells the base how much space the bar and any visible static header take up.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Interop;
using Java.Lang;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.AdvancedList
{
	public class AdvancedListWithFilterBox : AdvancedList
	{
		SearchBar _searchBar;
		FilterGroup _filterGroup;

		public AdvancedListWithFilterBox(Context context)
			: base(context)
		{
			Initialize();
		}

		void Initialize()
		{
			// The bar is created Gone, so OnLayout skips it and ClippingListTop counts 0 for it
			// until IsFilterVisible is set to true.
			_searchBar = new SearchBar(Context);
			_searchBar.FilterChanged += OnFilterChanged;
			_searchBar.Visibility = ViewStates.Gone;
			AddView(_searchBar);
			StaticViews.Add(_searchBar);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
    {
  			// Unhooking the handler before disposing means the bar no longer references this
  			// control. _searchBar is null after this, so members that use it without a check would
  			// throw if called later.
  			if (_searchBar != null) {
		  			RemoveView(_searchBar);
				  	_searchBar.FilterChanged -= OnFilterChanged;
				  	_searchBar.Dispose();
				  	_searchBar = null;
			  	}
			}
      base.Dispose(disposing);
		}

		public string FilterPickerDoneText {
			get {
				return _searchBar.FilterPickerDoneText;
			}
			set {
				_searchBar.FilterPickerDoneText = value;
			}
		}

		public void SetFilterButtonDrawables(Drawable normalState, Drawable pressedState)
		{
			_searchBar.SetFilterButtonDrawables(normalState, pressedState);
		}

		void HideKeyboard()
		{
			// The keyboard is dismissed using this view's WindowToken, and focus is then cleared
			// from the bar so it does not keep the caret.
			var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(global::Android.Content.Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
			_searchBar.ClearFocus();
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// The bar is laid out whenever it is not Gone, which includes Invisible. With l=0 and
			// r=480 it spans x 0..480 and y 0..MeasuredHeight. Only a Visible bar is brought to
			// the front, after the base has laid out the list, so list rows cannot cover it.
			if (_searchBar.Visibility != ViewStates.Gone) {
				_searchBar.Layout(0, 0, r - l, _searchBar.MeasuredHeight);
			}
			base.OnLayout(changed, l, t, r, b);
			if (_searchBar.Visibility == ViewStates.Visible) {
				_searchBar.BringToFront();
			}
		}

		public override ViewStates Visibility
		{
			get { return base.Visibility; }
			set {
				// Nothing happens unless the value actually changes. The keyboard is hidden for
				// both Invisible and Gone, and this happens before the base visibility changes.
				if (base.Visibility != value) {
					if (value != ViewStates.Visible) {
						HideKeyboard();
					}
					base.Visibility = value;
				}
			}
		}

		protected internal override void OnItemClick(int position, View item, int x, int y)
		{
			// The keyboard is closed before the base handles the click.
			HideKeyboard();
			base.OnItemClick(position, item, x, y);
		}

		/// <summary>
		/// Export makes this method callable from Java as setSelectedIndex. A negative index
		/// returns false and leaves the selection unchanged. Any other index is assigned, and the
		/// result reports whether it is in range: with RowCount 5, index 3 returns true, while
		/// index 5 is still assigned but returns false.
		/// </summary>
		[Export("setSelectedIndex")]
		public bool SetSelectedIndex(int index)
		{
			if (index < 0)
				return false;
			SelectedIndex = index;
			return index < RowCount;
		}

		/// <summary>
		/// Occurs when the filter is changed
		/// </summary>
		public event EventHandler FilterChanged;

		void OnFilterChanged(object sender, EventArgs e) {
			// The event is raised with this control as sender and EventArgs.Empty, not the bar's
			// own arguments. It is skipped while _ignoreFilterChangedEvent is set.
			if (!_ignoreFilterChangedEvent) {
				if (FilterChanged != null)
					FilterChanged(this, EventArgs.Empty);
			}
		}

		bool _ignoreFilterChangedEvent;

		/// <summary>
		/// Gets the top of the displayed list, for internal purpose.
		/// </summary>
		/// <value>The top of the displayed list.</value>
		protected override int ClippingListTop {
			get {
				// Example: a visible bar 48 high plus a visible static header 30 high gives 78. A
				// Gone bar with the same header gives 30.
				int retval = _searchBar.Visibility == ViewStates.Visible ? _searchBar.Height : 0;

				var staticHeader = StaticHeaderView;
				retval += staticHeader != null && staticHeader.Visibility == ViewStates.Visible ? staticHeader.Height : 0;

				return retval;
			}
		}

		#region Public properties [FilterText, EmptyFilterText]
		/// <summary>
		/// This property determine in which column will the text filter search.
		/// </summary>
		public int FilterCellIndex { get; set; }

		public FilterGroup FilterGroup {
			get { return _filterGroup; }
			set {
				_filterGroup = value;
				// The value is stored even when the bar is gone, for example after Dispose. It is
				// passed on only if the bar still exists.
				if (_searchBar != null) {
					_searchBar.FilterGroup = _filterGroup;
				}
			}
		}

		/// <summary>
		/// Gets or Sets the text which will be filtered
		/// </summary>
		/// <value>FilterText</value>
		public string FilterText { 
			get {
				var text = _searchBar.Text;
				// The text is trimmed, so "  abc " reads as "abc", and a null Text reads as an
				// empty string. The setter passes the raw value to the bar.
				return text != null ? text.Trim() : string.Empty;
			}
			set {
				_searchBar.Text = value;
			}
		}

		/// <summary>
		/// Gets or Sets EmptyFilterText
		/// </summary>
		/// <value>EmptyFilterText</value>
		public string EmptyFilterText {
			get {
				return _searchBar.Placeholder;
			}
			set {
				_searchBar.Placeholder = value;
			}
		}

		/// <summary>
		/// Clears the filter text box
		/// </summary>
		public void ClearFilterText()
		{
			if (_searchBar != null) {
				// The flag only suppresses FilterChanged events raised while this assignment runs,
				// so clearing the text here does not notify listeners.
				_ignoreFilterChangedEvent = true;
				_searchBar.Text = string.Empty;
				_ignoreFilterChangedEvent = false;
			}
		}
		#endregion

		/// <summary>
		/// Determines if the filter section is visible
		/// </summary>
		public bool IsFilterVisible {
			get {
				return _searchBar.Visibility == ViewStates.Visible;
			}
			set {
				// False maps to Gone, not Invisible, so OnLayout skips the bar and it adds no
				// height to ClippingListTop.
				_searchBar.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public void SetFilterColors(int backgroundColor, int textBackgroundColor, int textColor)
		{
			_searchBar.SetColors(backgroundColor, textBackgroundColor, textColor);
		}

	}
}
