/*
 * Builds a dialog for choosing values in a FilterGroup, using two AdvancedList pages inside a
 * ViewAnimator. Page 0 lists the filters with their label and current selection; tapping one loads
 * its options into page 1 and slides that page in from the right, and tapping an option writes its
 * index into the filter's SelectedIndex and slides back. With a single filter the dialog opens
 * directly on the options page and stays there. The Done button raises Done and then dismisses, so
 * handlers read the choices from the FilterGroup they assigned.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.AdvancedList
{
	class FilterPicker : Dialog
	{
		private ViewAnimator _viewAnimator;
		private Button _doneButton;
		private AdvancedList _list1;
		private AdvancedList _list2;
		private FilterGroup _filterGroup;
		private int _selectedFilter;
		/// <summary>
		/// The first in/out pair moves the pages left when going to the options page, the second
		/// pair moves them right on the way back.
		/// </summary>
		private Animation _inAnim1;
		private Animation _outAnim1;
		private Animation _inAnim2;
		private Animation _outAnim2;

		public event EventHandler Done;

		public FilterPicker(Context context)
			: base(context)
		{
			Window.SetBackgroundDrawableResource(0x01080000);
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			SetCancelable(true);
			SetCanceledOnTouchOutside(true);

			_doneButton = new Button(context);
			_doneButton.Text = "Done";
			_doneButton.Click += _doneButton_Click;

			_viewAnimator = new ViewAnimator(context);
			_viewAnimator.SetAnimateFirstView(false);

			// Deltas are fractions of the parent's width: 1 to 0 starts a page one full width to
			// the right and ends in place, 0 to -1 pushes the current page one width left; each
			// animation runs 300 ms.
			_inAnim1 = new TranslateAnimation(Dimension.RelativeToParent, 1f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f);
			_inAnim1.Duration = 300;
			_outAnim1 = new TranslateAnimation(Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, -1f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f);
			_outAnim1.Duration = 300;
			_inAnim2 = new TranslateAnimation(Dimension.RelativeToParent, -1f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f);
			_inAnim2.Duration = 300;
			_outAnim2 = new TranslateAnimation(Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 1f, Dimension.RelativeToParent, 0f, Dimension.RelativeToParent, 0f);
			_outAnim2.Duration = 300;

			int itemHeight = ThemeHelper.GetThemeListPreferredItemHeight(context);
			// Each page is sized to three rows of the theme's preferred list item height.
			int listHeight = 3 * itemHeight;
			int backColor = ThemeHelper.GetThemeForegroundColor(context);
			int textColor = ThemeHelper.GetThemeTextColorPrimaryInverse(context);
			int labelColor = ThemeHelper.GetThemeTextColorTertiaryInverse(context);
			int textSize = ThemeHelper.GetThemeTextSizeLarge(context);
			int width = context.Resources.DisplayMetrics.WidthPixels;
			// The label column is 95 dp and the image size 20 dp, scaled by display density; e.g.
			// at density 2 they become 190 and 40 pixels.
			int labelWidth = (int)(95f * context.Resources.DisplayMetrics.Density);
			int imageSize = (int)(20f * context.Resources.DisplayMetrics.Density);

			_list1 = new AdvancedList(context);
			_list1.SetSeparatorColors(labelColor, labelColor);
			_list1.RowClick += _list1_RowClick;
			int template = _list1.AddTemplate("normal", -1, itemHeight, backColor);
			_list1.TemplateIndex = template;
			_list1.RowTemplates[template].DefaultWidth = width;
			ListCellStyle style = new ListCellStyle();
			style.ForeColor = labelColor;
			style.FontSize = textSize;
			style.VerticalAlignment = ContentAlignment.Center;
			// Bounds are passed as four numbers; the label starts 5 pixels in, and the next cell
			// starts right after the label column.
			_list1.AddCell(template, ListCellKind.Text, "Label", false, "Label", new int[] { 5, 0, labelWidth, itemHeight }, ListCellAnchor.Left, style);
			// Cloned so the selected-text cell can take a different color without changing the
			// label cell's style.
			style = style.Clone();
			style.ForeColor = textColor;
			_list1.AddCell(template, ListCellKind.Text, "SelectedText", false, "SelectedText", new int[] { labelWidth + 5, 0, -1, itemHeight }, ListCellAnchor.Left | ListCellAnchor.Right, style);
			style = new ListCellStyle();
			style.VerticalAlignment = ContentAlignment.Center;
			// The image cell is two image sizes wide and sits at the right edge.
			_list1.AddCell(template, ListCellKind.Image, "Next", true, 0x01080024, new int[] { width - imageSize * 2, 0, imageSize * 2, itemHeight }, ListCellAnchor.Right, style);
			_list1.SelectedTemplateIndex = _list1.AddTemplate("selected", template, itemHeight, 0);

			_list2 = new AdvancedList(context);
			_list2.SetSeparatorColors(labelColor, labelColor);
			_list2.RowClick += _list2_RowClick;
			template = _list2.AddTemplate("normal", -1, itemHeight, backColor);
			_list2.TemplateIndex = template;
			_list2.RowTemplates[template].DefaultWidth = width;
			style = new ListCellStyle();
			style.ForeColor = textColor;
			style.FontSize = textSize;
			style.VerticalAlignment = ContentAlignment.Center;
			_list2.AddCell(template, ListCellKind.Text, "Key", false, "Key", new int[] { 5, 0, -1, itemHeight }, ListCellAnchor.None, style);
			// On the options page the normal and the selected template each carry their own Check
			// image with a different resource, so the chosen row looks different.
			_list2.AddCell(template, ListCellKind.Image, "Check", true, 0x0108006E, new int[] { width - imageSize * 2, 0, imageSize * 2, itemHeight }, ListCellAnchor.Right, style);
			_list2.SelectedTemplateIndex = _list2.AddTemplate("selected", template, itemHeight, 0);
			style = new ListCellStyle();
			style.VerticalAlignment = ContentAlignment.Center;
			_list2.AddCell(_list2.SelectedTemplateIndex, ListCellKind.Image, "Check", true, 0x0108006F, new int[] { width - imageSize * 2, 0, imageSize * 2, itemHeight }, ListCellAnchor.Right, style);

			// Page 0 is the filter list and page 1 the options list; DisplayedChild, ShowNext and
			// ShowPrevious depend on this order.
			_viewAnimator.AddView(_list1, 0, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, listHeight));
			_viewAnimator.AddView(_list2, 1, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, listHeight));

			LinearLayout layout = new LinearLayout(context);
			layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);
			layout.Orientation = Orientation.Vertical;
			layout.Id = 10;
			// Weight 1 with zero height gives the animator the space left over after the Done
			// button below it.
			layout.AddView(_viewAnimator, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, 0, 1f));
			layout.AddView(_doneButton, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent));
			SetContentView(layout);
		}

		public string DoneText
		{
			get { return _doneButton.Text; }
			set { _doneButton.Text = value ?? String.Empty; }
		}

		/// <summary>
		/// Assigning a group resets the picker: with more than one filter it shows page 0 with no
		/// row selected; otherwise it shows filter 0's options with its stored selection scrolled
		/// into view, so a group with no filters throws at Filters[0]. Assigning null leaves both
		/// lists as they were.
		/// </summary>
		public FilterGroup DataSource
		{
			get { return _filterGroup; }
			set
			{
				_filterGroup = value;
				if (_filterGroup != null)
				{
					if (_filterGroup.Filters.Count > 1)
					{
						_list1.DataSource = _filterGroup.Filters;
						_list1.SelectedIndex = -1;
						_list2.DataSource = null;
						_viewAnimator.DisplayedChild = 0;
					}
					else
					{
						_list1.DataSource = null;
						_list2.DataSource = _filterGroup.Filters[0].Values;
						_list2.SelectedIndex = _filterGroup.Filters[0].SelectedIndex;
						_list2.EnsureVisible(_list2.SelectedIndex);
						_viewAnimator.DisplayedChild = 1;
						_selectedFilter = 0;
					}
				}
			}
		}

		void _doneButton_Click(object sender, EventArgs e)
		{
			if (Done != null)
			{
				Done(this, e);
			}
			Dismiss();
		}

		void _list1_RowClick(object sender, RowClickEventArgs e)
		{
			// Page 0 is only used in multi-filter mode.
			if (_filterGroup.Filters.Count > 1)
			{
				_selectedFilter = _list1.SelectedIndex;
				// _selectedFilter remembers which filter the options page belongs to, so the later
				// option click writes to the right item.
				FilterItem fi = _filterGroup.Filters[_selectedFilter];
				_list2.DataSource = fi.Values;
				_list2.SelectedIndex = fi.SelectedIndex;
				_list2.EnsureVisible(_list2.SelectedIndex);
				_viewAnimator.InAnimation = _inAnim1;
				_viewAnimator.OutAnimation = _outAnim1;
				_viewAnimator.ShowNext();
			}
		}

		void _list2_RowClick(object sender, RowClickEventArgs e)
		{
			FilterItem fi = _filterGroup.Filters[_selectedFilter];
			// The selection goes straight into the FilterItem, so it stays even if the dialog is
			// canceled instead of closed with Done.
			fi.SelectedIndex = _list2.SelectedIndex;
			// Only in multi-filter mode is there a filter page to return to.
			if (_filterGroup.Filters.Count > 1)
			{
				_viewAnimator.InAnimation = _inAnim2;
				_viewAnimator.OutAnimation = _outAnim2;
				_viewAnimator.ShowPrevious();
			}
		}
	}
}
