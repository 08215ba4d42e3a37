/*
 * Builds a modal popup on BaseWindow with an optional title, one content view and a row of
 * equal-width buttons. Callers configure it through SetTitle, SetContentView and AddButton.
 * Nothing is laid out until Show, which runs Init to build the view tree from the current Style
 * and passes the outer layout to the base Show. A static default style, built from the theme of
 * the first Context used, backs any dialog that has no style of its own.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace Renvaren.Controls.Tools
{
	public class PopupDialog : BaseWindow
	{
		/// <summary>
		/// When false, Init creates neither the title view nor its separator line.
		/// </summary>
		private bool _useTitle = true;

		/// <summary>
		/// Outermost container built by Init and handed to the base Show. It holds _mainLayout, or
		/// _frameLayout wrapping it when the style has a background drawable.
		/// </summary>
		private ViewGroup _backgroundLayout;
		private FrameLayout _frameLayout;
		private LinearLayout _mainLayout;

		private TextView _titleView; 
		private View _contentView;
		/// <summary>
		/// Buttons are created by AddButton but placed into _buttonsLayout only by Init. List order
		/// is the left-to-right order and the index that GetButtonIndex reports.
		/// </summary>
		private List<TextView> _buttons;
		private LinearLayout _buttonsLayout;

		private PopupDialogStyle _style;
		/// <summary>
		/// Title text held until Init creates _titleView.
		/// </summary>
		private string _titleText;

		/// <summary>
		/// Shared by every instance; set on first construction or by SetDefaultStyle.
		/// </summary>
		private static PopupDialogStyle _defaultStyle;

		/// <summary>
		/// Creates a new PopupDialog.
		/// </summary>
		/// <param name="context">The Context used to setup the PopupDialog and its children.</param>
		/// <param name="useTitle">Specify whether to add a title or not.</param>
		public PopupDialog(Context context, bool useTitle = true) : base(context)
		{
			Context = context;
			_useTitle = useTitle;
			// The default comes from the first Context passed in; later contexts with other themes
			// leave it unchanged.
			if (_defaultStyle == null)
				_defaultStyle = GetDefaultStyle(context);

			// Fades in over 350 ms and out over 250 ms.
			InAnimation = new AlphaAnimation(0, 1) { Duration = 350 };
			OutAnimation = new AlphaAnimation(1, 0) { Duration = 250 };
		}

		protected override void Dispose(bool disposing)
		{
			// Each view is detached from its parent before disposal, and children go before the
			// layouts that hold them.
			if (disposing)
			{
				if (_titleView != null)
				{
					_titleView.RemoveFromParent();
					_titleView.Dispose();
					_titleView = null;
				}

				if (_buttons != null)
				{
					foreach (View view in _buttons)
					{
						view.RemoveFromParent();
						view.Dispose();
					}
					_buttons.Clear();
					_buttons = null;
				}

				if (_buttonsLayout != null)
				{
					_buttonsLayout.RemoveFromParent();
					_buttonsLayout.Dispose();
					_buttonsLayout = null;
				}

				if (_mainLayout != null)
				{
					_mainLayout.RemoveFromParent();
					_mainLayout.Dispose();
					_mainLayout = null;
				}

				if (_frameLayout != null)
				{
					_frameLayout.RemoveFromParent();
					_frameLayout.Dispose();
					_frameLayout = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets or sets the style.
		/// </summary>
		/// <value>The style.</value>
		public PopupDialogStyle Style
		{
			get
			{
				// A dialog without its own style reads the shared default, so SetDefaultStyle
				// still affects it until Init runs. Assigning null returns the dialog to the
				// default.
				return _style != null ? _style : _defaultStyle;
			}
			set
			{ 
				_style = value; 
			}
		}

		/// <summary>
		/// Adds a button.
		/// </summary>
		/// <returns>The button.</returns>
		/// <param name="text">Text to set on the button.</param>
		public TextView AddButton(string text)
		{
			// Colours and text size are read from Style now, so later Style changes do not restyle
			// this button. The scaled size is passed on as pixels.
			TextView button = CreateButton(text, Scale(Style.TextSize, Style.Units), Style);
			if (_buttons == null)
				_buttons = new List<TextView>();
			_buttons.Add(button);

			return button;
		}

		/// <summary>
		/// Gets the index of a button.
		/// </summary>
		/// <returns>The button index.</returns>
		/// <param name="button">The button for which to retrieve the index.</param>
		public int GetButtonIndex(TextView button)
		{
			if (_buttons != null)
			{
				for (int i = 0; i < _buttons.Count; i++)
				{
					// Matches on the native handle rather than the managed reference, so another
					// wrapper for the same view still matches. Returns -1 when there are no
					// buttons or none match.
					if (_buttons[i].Handle == button.Handle)
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Sets the content view of the PopupDialog.
		/// </summary>
		/// <param name="view">The view</param>
		public void SetContentView(View view)
		{
			// Only stored here. Init later detaches the view from any parent and adds it, so it
			// can be set before the dialog is shown.
			_contentView = view;
		}

		/// <summary>
		/// Sets the title of the PopupDialog.
		/// </summary>
		/// <param name="text">The text that will be set as the title</param>
		public void SetTitle(string text)
		{
			// Before Show there is no title view, so the text is kept for Init; after that the
			// visible title is updated directly.
			if (_titleView == null)
			{
				_titleText = text;
			}
			else
			{
				_titleView.Text = text;
			}
		}

		/// <summary>
		/// Show this instance.
		/// </summary>
		public override void Show()
		{
			// Init rebuilds every layout from the current Style on each call, and the result is
			// centred in the parent at its wrapped size.
			Init();

			RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			p.AddRule(LayoutRules.CenterInParent);

			Show(_backgroundLayout, p, 0);
		}

		/// <summary>
		/// Sets the default style.
		/// </summary>
		/// <param name="style">Style.</param>
		public static void SetDefaultStyle(PopupDialogStyle style)
		{
			// A null style is ignored, so the default can never be cleared.
			if (style != null)
				_defaultStyle = style;
		}

		/// <summary>
		/// Gets the default style.
		/// </summary>
		/// <returns>The default style.</returns>
		/// <param name="context">Context.</param>
		public static PopupDialogStyle GetDefaultStyle(Context context)
		{
			// At least one pixel, so the border stays visible on low-density screens.
			int strokeSize = Math.Max(1, (int)(1*context.Resources.DisplayMetrics.Density));
			int bkColorInt = ThemeHelper.GetThemeBackgroundColor(context);
			int fgColorInt = ThemeHelper.GetThemeForegroundColor(context);
			int fontColorInt = ThemeHelper.GetThemeTextColorPrimary(context);
			int invFontColorInt = ThemeHelper.GetThemeTextColorPrimaryInverse(context);
			// & binds before |, so the text colour keeps its RGB and gets alpha 0x80: 0xFF202020
			// becomes 0x80202020.
			int selectedBkColorInt = fontColorInt & 0xffffff | int.MinValue;

			// The background drawable's padding insets the content by strokeSize on every side,
			// which leaves a border in the text colour. Sizes, units and OuterBackgroundColor keep
			// the PopupDialogStyle constructor defaults.
			var defaultStyle = new PopupDialogStyle() { 
				ButtonsSeparatorSize		= 1,
				TitleSeparatorSize			= 2,
				BackgroundColor				= bkColorInt,
				TitleBackgroundColor		= bkColorInt, 
				TitleTextColor				= fontColorInt,
				TitleSeparatorColor			= fontColorInt,
				ButtonTextColor				= fontColorInt,
				ButtonTextColorSelected		= invFontColorInt, 
				ButtonBackgroundColor		= bkColorInt, 
				ButtonBackgroundColorSelected = fgColorInt,
				ButtonsSeparatorColor		= fontColorInt,
				ListBackgroundColor			= bkColorInt,
				ListTextColor				= fontColorInt,
				ListTextColorSelected		= invFontColorInt, 
				ListSeparatorColor			= fontColorInt,
				ListScrollIndicatorWidth	= 6,
				ListScrollIndicatorColor	= selectedBkColorInt,
				DateTimePickerArrowsColor	= fontColorInt,
				BackgroundDrawable			= new ColorDrawableWithPadding(fontColorInt) { Padding = new Rect(strokeSize, strokeSize, strokeSize, strokeSize) },
			};

			return defaultStyle;
		}

		#region BaseModalDialog overrides

		/// <summary>
		/// Compares raw screen coordinates with _mainLayout's on-screen box minus its padding; a
		/// point exactly on the edge counts as inside. Init must have run first, because it creates
		/// _mainLayout.
		/// </summary>
		protected override bool IsOutOfBounds(MotionEvent e)
		{
			int x = (int)e.RawX;
			int y = (int)e.RawY;

			int[] loc = new int[2];
			_mainLayout.GetLocationOnScreen(loc);
			int left = loc[0];
			int right = left + _mainLayout.Width;
			int top = loc[1];
			int bottom = top + _mainLayout.Height;

			left += _mainLayout.PaddingLeft;
			right -= _mainLayout.PaddingRight;
			top += _mainLayout.PaddingTop;
			bottom -= _mainLayout.PaddingBottom;

			return (x < left || x > right || y < top || y > bottom);
		}

		#endregion

		#region Private methods

		private void Init()
		{
			PopupDialogStyle style = Style;
			SetOuterBackgroundColor(style.OuterBackgroundColor);

			// The main column is measured no wider than DialogMaxWidth after scaling to pixels.
			_mainLayout = new LinearLayoutMaxWidth(Context, Scale(style.DialogMaxWidth, style.Units))
			{
				Orientation = Android.Widget.Orientation.Vertical,
			};
			_mainLayout.SetBackgroundColor(new Color(style.BackgroundColor));

			if (_useTitle)
			{
				int padding = Scale(style.TitlePadding, style.Units);

				_titleView = new TextView(Context)
				{
					Text = _titleText
				};
				_titleView.SetPadding(padding, padding, padding, padding);
				_titleView.SetTextColor(new Color(style.TitleTextColor));
				_titleView.SetTextSize(style.Units, style.TextSize);
				_titleView.SetBackgroundColor(new Color(style.TitleBackgroundColor));
				_mainLayout.AddView(_titleView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

				var sepView = new View(Context);
				sepView.SetBackgroundColor(new Color(style.TitleSeparatorColor));
				// A size of 0 stays 0, and pixel sizes are used as given. Other units are scaled
				// but kept at least 1, so a thin line does not vanish.
				var w = style.TitleSeparatorSize;
				if (w != 0 && style.Units != ComplexUnitType.Px)
					w = Math.Max(1, Scale(w, style.Units));
				_mainLayout.AddView(sepView, ViewGroup.LayoutParams.MatchParent, w);
			}

			if (_contentView != null)
			{
				_contentView.RemoveFromParent();
				// Height 0 with weight 1 lets the content take whatever height the title and
				// buttons leave.
				_mainLayout.AddView(_contentView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1));
			}

			if (_buttons != null && _buttons.Count > 0)
			{
				_buttonsLayout = new Android.Widget.LinearLayout(Context)
				{
					Orientation = Android.Widget.Orientation.Horizontal,
				};
				// The row's background is the separator colour. It shows through the top padding
				// and through each button's left margin as separator lines.
				_buttonsLayout.SetBackgroundColor(new Color(style.ButtonsSeparatorColor));

				int buttonsSepSize = style.ButtonsSeparatorSize;
				if (buttonsSepSize != 0 && style.Units != ComplexUnitType.Px)
					buttonsSepSize = Math.Max(1, Scale(buttonsSepSize, style.Units));
				// The line above the buttons appears only when there is content above them.
				if (_contentView != null)
				{
					_buttonsLayout.SetPadding(0, buttonsSepSize, 0, 0);
				}

				// Width 0 with weight 1 gives each button an equal share. The first button uses
				// these params; later ones get new params carrying a left margin.
				var buttonLayout = new LinearLayout.LayoutParams(0, Scale(style.ButtonHeight, style.Units));
				buttonLayout.Weight = 1;
				for (int i = 0; i < _buttons.Count; i++)
				{
					if (i > 0)
					{
						buttonLayout = new LinearLayout.LayoutParams(0, Scale(style.ButtonHeight, style.Units));
						buttonLayout.Weight = 1;
						buttonLayout.LeftMargin = buttonsSepSize;
					}

					// A view that already has a parent cannot be added again, so each button is
					// detached first; this also lets Show run more than once.
					_buttons[i].RemoveFromParent();
					_buttonsLayout.AddView(_buttons[i], buttonLayout);
				}

				_mainLayout.AddView(_buttonsLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			}

			// These margins keep the dialog away from the edges of the background layout.
			int dialogMargins = Scale(style.DialogMargins, style.Units);
			
			_backgroundLayout = new LinearLayout(Context);
			var dialogLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			dialogLayout.SetMargins(dialogMargins, dialogMargins, dialogMargins, dialogMargins);
			dialogLayout.Gravity = GravityFlags.Center; 

			var contentView = (ViewGroup)_mainLayout;
			var bkDrawable = style.BackgroundDrawable;
			// With a background drawable, _mainLayout is wrapped in a FrameLayout that carries the
			// drawable, and the frame becomes the outer content.
			if (bkDrawable != null)
			{
				_frameLayout = new FrameLayout(Context);
				_frameLayout.SetBackgroundDrawable(bkDrawable);
				_frameLayout.AddView(_mainLayout);
				contentView = _frameLayout;
			}

			var dialogPadding = style.BackgroundPadding;
			// BackgroundPadding, when set, replaces any padding the background drawable supplied.
			if (dialogPadding != null)
			{
				contentView.SetPadding(dialogPadding.Left, dialogPadding.Top, dialogPadding.Right, dialogPadding.Bottom);
			}

			_backgroundLayout.AddView(contentView, dialogLayout);
		}

		/// <summary>
		/// A null style falls back to the shared default, not to this dialog's Style.
		/// </summary>
		TextView CreateButton(string text, int textSize, PopupDialogStyle style = null)
		{
			if (style == null) style = _defaultStyle;

			// The first matching state wins, so pressed is listed before the general entry.
			// Colours and backgrounds are paired with states by position.
			int[][] states = new int[][] {
				new int[] { Android.Resource.Attribute.StatePressed },
				new int[1]
			};
			int[] colorsForStates = new int[] { style.ButtonTextColorSelected, style.ButtonTextColor };
			ColorStateList textColors = new ColorStateList(states, colorsForStates);
			var bkStates = new StateListDrawable();
			bkStates.AddState(new int[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new Color(style.ButtonBackgroundColorSelected)));
			bkStates.AddState(new int[1], new ColorDrawable(new Color(style.ButtonBackgroundColor)));

			TextView btn = new TextView(Context)
			{
				Gravity = GravityFlags.Center,
				Text = text,
			};
			btn.SetTextColor(textColors);
			btn.SetBackgroundDrawable(bkStates);
			btn.SetTextSize(ComplexUnitType.Px, textSize);
			// Keeps each label to one line, ending in an ellipsis when it does not fit.
			btn.SetSingleLine();
			btn.Ellipsize = TextUtils.TruncateAt.End;

			return btn;
		}

		/// <summary>
		/// Caps the measured width. If the parent offers 1080 and the cap is 720, the spec becomes
		/// 720 with the same mode; smaller offers pass through unchanged.
		/// </summary>
		private class LinearLayoutMaxWidth : LinearLayout
		{
			int _maxWidth;
			public LinearLayoutMaxWidth(Context context, int maxWidth) : base(context)
			{
				_maxWidth = maxWidth;
			}
			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				if (_maxWidth < View.MeasureSpec.GetSize(widthMeasureSpec))
				{
					widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(_maxWidth, View.MeasureSpec.GetMode(widthMeasureSpec));
				}

				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			}
		}

		/// <summary>
		/// Returning true from GetPadding makes a view using this as its background take Padding as
		/// its own padding.
		/// </summary>
		private class ColorDrawableWithPadding : ColorDrawable
		{
			public ColorDrawableWithPadding(int color) : base(new Color(color)) { }
			public ColorDrawableWithPadding(Color color) : base(color) { }

			public Rect Padding { get; set; }

			public override bool GetPadding(Android.Graphics.Rect padding)
			{
				padding.Set(Padding);
				return true;
			}
		}

		#endregion
	}

	/// <summary>
	/// PopupDialog style class.
	/// </summary>
	public class PopupDialogStyle
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Renvaren.Controls.Tools.PopupDialogStyle"/> class.
		/// </summary>
		public PopupDialogStyle()
		{
			// Unchecked casts let ARGB values with the top bit set be stored as int; ~0 has every
			// bit set.
			int transPrimaryInt = unchecked((int)0x80000000);
			int whtPrimaryInt = ~0;
			int bkColorInt = unchecked((int)0xFF000000);
			int blackPrimaryInt = unchecked((int)0xFF000000);
			int primaryWht = unchecked((int)0xFFFFFFFF);

			// Sizes such as TextSize 18 and ButtonHeight 48 are read in these units and scaled to
			// pixels by PopupDialog.
			Units = ComplexUnitType.Sp;

			// Dialog
			TextSize				= 18;
			ButtonsSeparatorSize	= 1;
			TitleSeparatorSize		= 2;
			BackgroundColor			= whtPrimaryInt;			
			OuterBackgroundColor	= transPrimaryInt;			
			DialogMargins			= 15;
			DialogMaxWidth			= 480;

			// Title
			TitleBackgroundColor	= whtPrimaryInt;
			TitleTextColor			= blackPrimaryInt;
			TitleSeparatorColor		= blackPrimaryInt;
			TitlePadding			= 10;

			// Buttons
			ButtonTextColor			= blackPrimaryInt;
			ButtonTextColorSelected	= primaryWht;
			ButtonBackgroundColor	= whtPrimaryInt;
			ButtonBackgroundColorSelected = bkColorInt;
			ButtonsSeparatorColor	= blackPrimaryInt;
			ButtonHeight			= 48;

			// List
			ListBackgroundColor		= whtPrimaryInt;
			ListBackgroundColorSelected = 0;
			ListTextColor			= blackPrimaryInt;
			ListTextColorSelected	= primaryWht;
			ListSeparatorColor		= blackPrimaryInt;
			ListScrollIndicatorWidth= 6;
			ListScrollIndicatorColor= unchecked((int)0x80000000);
			ListItemHeight			= 48;

			// List filter
			ListFilterBackgroundColor			= whtPrimaryInt;
			ListFilterTextColor					= blackPrimaryInt;

			// Date time picker
			DateTimePickerArrowsColor			= blackPrimaryInt;
		}

		/// <summary>
		/// Passed with every size to Scale, and to SetTextSize for the title.
		/// </summary>
		public ComplexUnitType Units { get; set; }

		#region Dialog
		public int BackgroundColor { get; set; }
		/// <summary>
		/// Passed to SetOuterBackgroundColor when the dialog is built.
		/// </summary>
		public int OuterBackgroundColor { get; set; }
		public int DialogMargins { get; set; }
		public int DialogMaxWidth { get; set; }
		public int TextSize { get; set; }
		/// <summary>
		/// Thickness of the separator lines; 0 leaves no line.
		/// </summary>
		public int ButtonsSeparatorSize { get; set; }
		public int TitleSeparatorSize { get; set; }
		#endregion

		#region Title

		public int TitleBackgroundColor { get; set; }
		public int TitleTextColor { get; set; }
		public int TitleSeparatorColor { get; set; }
		public int TitlePadding { get; set; }
		#endregion

		#region Buttons
		public int ButtonTextColor { get; set; }
		public int ButtonTextColorSelected { get; set; }
		public int ButtonBackgroundColor { get; set; }
		public int ButtonBackgroundColorSelected { get; set; }
		public int ButtonsSeparatorColor { get; set; }
		/// <summary>
		/// Height of every button, in Units.
		/// </summary>
		public int ButtonHeight { get; set; }
		#endregion

		#region List
		public int ListBackgroundColor { get; set; }
		public int ListBackgroundColorSelected { get; set; }
		public int ListTextColor { get; set; }
		public int ListTextColorSelected { get; set; }
		public int ListSeparatorColor { get; set; }
		public int ListScrollIndicatorWidth { get; set; }
		public int ListScrollIndicatorColor { get; set; }
		public int ListItemHeight { get; set; }
		#endregion

		#region List filter
		public int ListFilterBackgroundColor { get; set; }
		public int ListFilterTextColor { get; set; }

		#endregion

		#region Date time picker

		public int DateTimePickerArrowsColor { get; set; }

		#endregion

		#region Virtual Members

		/// <summary>
		/// Gets or sets the background drawable.
		/// </summary>
		/// <value>The background drawable.</value>
		public virtual Drawable BackgroundDrawable { get; set; }

		/// <summary>
		/// Gets or sets the background padding.
		/// </summary>
		/// <value>The background padding.</value>
		public virtual Rect BackgroundPadding { get; set; }

		#endregion
	}
}
