/*
 * Builds and shows a popup made of an optional content view above a row of equal-width buttons,
 * styled by a per-instance DropdownWindowStyle or by a shared default. Callers add buttons with
 * AddButton and a view with SetContentView, then call Show. Show rebuilds the view tree through
 * Init, so visibility and layout settings read there take effect on the next Show. With an anchor
 * view the popup sits just below it, or above it when there is more room above, shifted left to
 * stay on screen, and it gets opening and closing animations. Without an anchor it is centred.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Util;
using Android.Widget;
using Android.Text;


namespace Renvaren.Controls.Tools
{
	public class DropdownWindow : BaseWindow
	{
		#region fields and constructor
		private LinearLayout _backgroundLayout;
		private LinearLayout _mainLayout;
		private View _contentView;
		private List<TextView> _buttons;
		private LinearLayout _buttonsLayout;
		/// <summary>
		/// Shared by all instances; taken from the theme of the first context a window is created
		/// with, unless SetDefaultStyle replaces it.
		/// </summary>
		private static DropdownWindowStyle _defaultStyle;
		private DropdownWindowStyle _style;
		private bool _buttonsVisibility = true;
				
		public DropdownWindow(Context context)
			: base(context)
		{
			Context = context;
			if(_defaultStyle == null)
			{
				_defaultStyle = DropdownWindow.GetDefaultStyle(context);
			}
		}

		/// <summary>
		/// Remove view from its parent if possible.
		/// </summary>
		/// <param name="view">View to be removed.</param>
		protected static void RemoveFromParent(Android.Views.View view)
		{
			// Android refuses to add a view that already has a parent, so content and buttons are
			// detached here before each rebuild adds them again.
			ViewGroup parent = view.Parent as ViewGroup;
			if(parent != null)
			{
				parent.RemoveView(view);
			}
		}
		#endregion
		
		#region dispose methods
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Dispose popup window's views
				if(_buttons != null)
				{
					foreach(View button in _buttons)
					{
						RemoveFromParent(button);
						button.Dispose();
					}
					_buttons.Clear();
					_buttons = null;
				}
				if(_buttonsLayout != null)
				{
					RemoveFromParent(_buttonsLayout);
					_buttonsLayout.Dispose();
					_buttonsLayout = null;
				}
				if(_mainLayout != null)
				{
					_mainLayout.Dispose();
					_mainLayout = null;
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		
		#region properties
		public bool ButtonsVisibility
		{
			get { return _buttonsVisibility; }
			set
			{
				// Stored for later builds and applied at once if the buttons row already exists.
				_buttonsVisibility = value;
				if(_buttonsLayout != null)
				{
					if(value)
					{
						_buttonsLayout.Visibility = ViewStates.Visible;
					}
					else
					{
						_buttonsLayout.Visibility = ViewStates.Gone;
					}
				}
			}
		}

		public static void SetDefaultStyle(DropdownWindowStyle style)
		{
			// A null style is ignored, so once set the shared default is never cleared.
			if(style != null)
			{
				DropdownWindow._defaultStyle = style;
			}
		}

		/// <summary>
		/// Derives a style from the theme. The border width is one density-independent pixel in
		/// screen pixels, at least 1: density 0.75 gives 1, 2.0 gives 2, 1.5 truncates to 1. The
		/// background drawable is a text-coloured fill whose padding insets the content by that
		/// width, leaving a thin border of that colour.
		/// </summary>
		public static DropdownWindowStyle GetDefaultStyle(Context context)
		{
			// Needed due to bug in Android: see http://code.google.com/p/android/issues/detail?id=7095
			int shadowWidth = Math.Max(1, (int)(1.0f * context.Resources.DisplayMetrics.Density));

			int backgroundColor = ThemeHelper.GetThemeBackgroundColor(context);
			int backgroundColorHighlighted = ThemeHelper.GetThemeForegroundColor(context);
			int textColor = ThemeHelper.GetThemeTextColorPrimary(context);
			int textColorHighlighted = ThemeHelper.GetThemeTextColorPrimaryInverse(context);
			int shadowColor = (textColor & 0x00FFFFFF) | unchecked((int)0x80000000);
			DropdownWindowStyle style = new DropdownWindowStyle()
				{
					ButtonsSeparatorSize = 1,
					BackgroundColor = backgroundColor,
					ButtonTextColor = textColor,
					ButtonTextColorSelected = textColorHighlighted,
					ButtonBackgroundColor = backgroundColor,
					ButtonBackgroundColorSelected = backgroundColorHighlighted,
					ButtonsSeparatorColor = textColor,
					BackgroundDrawable = new ColorDrawableWithPadding(textColor)
					{
						Padding = new Android.Graphics.Rect(shadowWidth, shadowWidth, shadowWidth, shadowWidth)
					}
				};
			return style;
		}

		public DropdownWindowStyle Style
		{
			// An explicit style wins; setting null falls back to the shared default.
			get { return _style == null ? _defaultStyle : _style; }
			set { _style = value; }
		}
		#endregion

		#region construction methods
		/// <summary>
		/// Builds a new view tree on every call from the current Style, content view and button
		/// list.
		/// </summary>
		private void Init()
		{
			DropdownWindowStyle style = Style;

			// Set default background color for whole screen behind menu window
			SetOuterBackgroundColor(style.OuterBackgroundColor);

			// main layout 
			_mainLayout = new LinearLayout(Context);
			_mainLayout.Orientation = Orientation.Vertical;
			_mainLayout.SetBackgroundColor(new Color(style.BackgroundColor));

			// add content view to the main layout 
			if(_contentView != null)
			{
				RemoveFromParent(_contentView);
				// Height 0 with weight 1 lets the content take whatever height the buttons row
				// leaves.
				_mainLayout.AddView(_contentView, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1.0f));
			}

			// add buttons layout if any button is available 
			if(_buttons != null && _buttons.Count > 0)
			{
				// create buttons layout
				_buttonsLayout = new LinearLayout(Context);
				_buttonsLayout.Orientation = Orientation.Horizontal;
				// The row's background is the separator colour; the gaps left by its top padding
				// and the buttons' left margins let it show through as lines.
				_buttonsLayout.SetBackgroundColor(new Color(style.ButtonsSeparatorColor));

				// add separator between content view and buttons
				int separatorSize = style.ButtonsSeparatorSize;
				// A non-zero size is converted from the style's units and kept at least one pixel;
				// zero stays zero, so no lines appear.
				if(separatorSize != 0 && style.Units != ComplexUnitType.Px)
				{
					separatorSize = Math.Max(1, Scale(separatorSize, style.Units));
				}
				// The line above the buttons is needed only when content sits above them.
				if(_contentView != null)
				{
					_buttonsLayout.SetPadding(0, separatorSize, 0, 0);
				}

				// add buttons which were added by AddButton method 
				LinearLayout.LayoutParams buttonLayoutParams = new LinearLayout.LayoutParams(0, Scale(style.ButtonHeight, style.Units));
				buttonLayoutParams.Weight = 1.0f;
				for(int i = 0; i < _buttons.Count; i++)
				{
					if(i > 0)
					{
						// Each later button gets its own params object with a left margin, so a
						// vertical line separates it from the button before it; the first has no
						// margin.
						buttonLayoutParams = new LinearLayout.LayoutParams(0, Scale(style.ButtonHeight, style.Units));
						buttonLayoutParams.Weight = 1.0f;
						buttonLayoutParams.LeftMargin = separatorSize;
					}

					RemoveFromParent(_buttons[i]);
					_buttonsLayout.AddView(_buttons[i], buttonLayoutParams);
				}
				if(!ButtonsVisibility)
				{
					_buttonsLayout.Visibility = ViewStates.Gone;
				}

				// Add created buttons layout to main layout
				_mainLayout.AddView(_buttonsLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			}

			_backgroundLayout = new LinearLayout(Context);
			// The width comes from the style, and the height wraps the content.
			LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(Scale(style.Width, style.Units), ViewGroup.LayoutParams.WrapContent);
			layoutParams.Gravity = GravityFlags.Center;

			// If background drawable is available than use it.
			// Otherwise use color drawable
			ViewGroup actualMainLayout = _mainLayout;
			Drawable background = style.BackgroundDrawable;
			// With a background drawable, the main layout is wrapped in a FrameLayout that carries
			// it, so the drawable's padding surrounds the main layout instead of hiding its
			// colour.
			if(background != null)
			{
				actualMainLayout = new FrameLayout(Context);
				actualMainLayout.SetBackgroundDrawable(background);
				actualMainLayout.AddView(_mainLayout);
			}
			
			// An explicit BackgroundPadding replaces the padding taken from the drawable.
			Android.Graphics.Rect bgPadding = style.BackgroundPadding;
			if(bgPadding != null)
			{
				actualMainLayout.SetPadding(bgPadding.Left, bgPadding.Top, bgPadding.Right, bgPadding.Bottom);
			}

			_backgroundLayout.AddView(actualMainLayout, layoutParams);
		}

		public TextView AddButton(string text)
		{
			DropdownWindowStyle style = Style;
			// Colours and size are copied into the button now, so a later Style change does not
			// restyle buttons already added.
			TextView button = CreateButton(text, Scale(style.TextSize, style.Units), style);

			if(_buttons == null)
			{
				_buttons = new List<TextView>();
			}
			_buttons.Add(button);

			return button;
		}

		public void SetContentView(View view)
		{
			_contentView = view;
		}
		#endregion

		public View AnchorView { get; set; }

		public void Show(View anchorView)
		{
			AnchorView = anchorView;
			Show();
		}

		public override void Show()
		{
			Init();
			RelativeLayout.LayoutParams rLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			View anchorView = AnchorView;
			if(anchorView != null)
			{
				int[] anchorPos = new int[2];
				GetViewLocation(anchorView, anchorPos);   // Anchor position on screen
				int menuWidth = Scale(Style.Width, Style.Units);
				// Default placement is left-aligned with the anchor, directly below it.
				int popupX = anchorPos[0];
				int popupY = anchorPos[1] + anchorView.Height;
				int popupBottomMargin = 0;
				LayoutRules popupRuleFlags = LayoutRules.AlignParentTop;

				View screenView = BaseWindow.PopupViewManager as View;
				if(screenView != null)
				{
					int free_space_under_anchor = screenView.Height - popupY;
					// Example: screen 800 high, anchor at y 600 and 50 high. Space below is
					// 800-650=150 and space above is 600, so the popup is measured with at most
					// 600 px of height and pinned to the bottom with a margin of 150+50=200, which
					// puts its bottom edge at the anchor's top.
					if(anchorPos[1] > free_space_under_anchor) // There is not enough place under the anchor
					{
						int widthSpec = View.MeasureSpec.MakeMeasureSpec(menuWidth, MeasureSpecMode.AtMost);
						int heightSpec = View.MeasureSpec.MakeMeasureSpec(anchorPos[1], MeasureSpecMode.AtMost);
						_backgroundLayout.Measure(widthSpec, heightSpec);
						popupY = anchorPos[1] - _backgroundLayout.MeasuredHeight;
						popupBottomMargin = free_space_under_anchor + anchorView.Height;
						popupRuleFlags = LayoutRules.AlignParentBottom;
					}
				}

				// Keeps the right edge on screen: anchor x 400 with a 200 px menu on a 480 px
				// screen is 120 over, so x becomes 280.
				int space_from_right_border = popupX + menuWidth - Context.Resources.DisplayMetrics.WidthPixels;
				if(space_from_right_border > 0)
				{
					popupX -= space_from_right_border;
				}

				rLayout.LeftMargin = popupX;
				rLayout.TopMargin = popupY;
				rLayout.BottomMargin = popupBottomMargin;

				rLayout.AddRule(popupRuleFlags);	// Anchor to screen origin rule

				// In animation
				AnimationSet set = new AnimationSet(false);
				// The opening set grows the popup vertically from zero while fading in; when it
				// sits above the anchor, it also slides up from one own height lower, so it
				// unfolds upward from the anchor.
				set.Duration = 250;
				set.AddAnimation(new ScaleAnimation(1.0f, 1.0f, 0.0f, 1.0f));
				if(popupRuleFlags == LayoutRules.AlignParentBottom)
				{
					set.AddAnimation(new TranslateAnimation(
						Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f,
						Dimension.RelativeToSelf, 1.0f, Dimension.RelativeToSelf, 0.0f));
				}
				set.AddAnimation(new AlphaAnimation(0.0f, 1.0f));
				InAnimation = set;

				// Out animation
				set = new AnimationSet(false);
				// The closing set reverses this: the scale to zero and the slide take 300 ms, and
				// the fade takes 250 ms.
				set.AddAnimation(new ScaleAnimation(1.0f, 1.0f, 1.0f, 0.0f) { Duration = 300 });
				if(popupRuleFlags == LayoutRules.AlignParentBottom)
				{
				set.AddAnimation(new TranslateAnimation(
						Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f,
						Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 1.0f) { Duration = 300 });
				}
				set.AddAnimation(new AlphaAnimation(1.0f, 0.0f) { Duration = 250 });
				OutAnimation = set;
			}
			else
			{
				rLayout.AddRule(LayoutRules.CenterInParent);    // Center rule
			}
			Show(_backgroundLayout, rLayout, WindowManagerFlags.LayoutInScreen);
		}
		#region private methods
		// Create button TextView
		// Text (given as a parameter) and textSize will be assigned.
		// Color of the text and colors of the buttons are in DropdownWindow.Style structure.
		private TextView CreateButton(string text, int textSize, DropdownWindowStyle style = null)
		{
			if(style == null)
			{
				style = DropdownWindow._defaultStyle;
			}
			// button text color
			int[][] textStates = new int[2][];
			// Order matters: the pressed state is matched first, and the empty state array matches
			// any state, so it supplies the normal colours and must stay last.
			textStates[0] = new int[] { Android.Resource.Attribute.StatePressed };
			textStates[1] = new int[1];

			// colors for the text of the button
			int[] textColors = new int[] { style.ButtonTextColorSelected, style.ButtonTextColor };
			ColorStateList textcolorList = new ColorStateList(textStates, textColors);

			// colors for the background of the button
			StateListDrawable backgroundStateList = new StateListDrawable();
			backgroundStateList.AddState(new int[] { Android.Resource.Attribute.StatePressed }, new ColorDrawable(new Color(style.ButtonBackgroundColorSelected)));
			backgroundStateList.AddState(new int[1], new ColorDrawable(new Color(style.ButtonBackgroundColor)));


			TextView button = new TextView(Context);
			button.SetTextColor(textcolorList);
			button.SetBackgroundDrawable(backgroundStateList);
			button.Gravity = GravityFlags.Center;
			button.Text = text;
			// textSize is already in pixels, scaled by the caller.
			button.SetTextSize(ComplexUnitType.Px, textSize);
			button.SetSingleLine();
			button.Ellipsize = TextUtils.TruncateAt.End;
			return button;
		}

		private class ColorDrawableWithPadding : ColorDrawable
		{
			public ColorDrawableWithPadding(int color)
				: base(new Color(color))
			{
			}

			public ColorDrawableWithPadding(Color color)
				: base(color)
			{
			}

			public Android.Graphics.Rect Padding { get; set; }

			/// <summary>
			/// Reports the configured Padding as this drawable's padding, which a view takes on as
			/// its own padding when the drawable becomes its background.
			/// </summary>
			public override bool GetPadding(Android.Graphics.Rect padding)
			{
				padding.Set(this.Padding);
				return true;
			}
		}

		#endregion
	}
}
