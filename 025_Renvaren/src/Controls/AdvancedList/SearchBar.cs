/*
 * Search field with an optional filter button, laid out as one bar. Typing in the text field and
 * closing the filter picker both raise FilterChanged, so a listener re-filters on either action.
 * The filter button shows only while FilterGroup is set, and OnLayout gives it space only then.
 * Sizes come from a 3 dp padding and the text field's text size. So the text field must exist
 * before the background or button drawables are built, and SetColors rebuilds the background
 * later.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Java.Lang;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views.InputMethods;
using Android.OS;
using System;
using System.Collections.Generic;

namespace Renvaren.Controls.AdvancedList
{
	internal class SearchBar : ViewGroup
	{
		EditText _textField;
		Button _filterButton;
		FilterGroup _filterGroup;

		public SearchBar(Context context) : base(context)
		{
            Id = 1;
			Focusable = true;
			FocusableInTouchMode = true;
			this.FilterPickerDoneText = "Done";

			_filterGroup = null;

			// Converts 3 dp to pixels; at density 2.0 this gives 6 px. OnMeasure, OnLayout and
			// CreateBackgroundDrawable repeat the same formula.
			int padding = (int)(3 * context.Resources.DisplayMetrics.Density);
			_textField = new EditText(context);
			_textField.SetBackgroundColor(Android.Graphics.Color.Transparent);
			_textField.SetPadding(padding, padding, padding, padding);
			_textField.SetSingleLine(true);
			Drawable search = context.Resources.GetDrawable(Android.Resource.Drawable.IcMenuSearch);
            // The icon is a square as wide as the text size; its bounds are set first because
            // SetCompoundDrawables draws with the bounds already set.
            search.SetBounds(0, 0, (int)_textField.TextSize, (int)_textField.TextSize);
			_textField.SetCompoundDrawables(search, null, null, null);
            _textField.CompoundDrawablePadding = padding;
            _textField.TextChanged += this._textField_TextChanged;
			// The Done action lets _textField_EditorAction clear focus when the keyboard's action
			// key is pressed.
			_textField.ImeOptions = ImeAction.Done;
			_textField.EditorAction += _textField_EditorAction; 
			AddView(_textField);

            // Runs after the text field exists because CreateBackgroundDrawable reads its TextSize
            // for the corner radius.
            Drawable background = CreateBackgroundDrawable(Color.Black, Color.White);
            SetBackgroundDrawable(background);

			_filterButton = new Button(context);
			_filterButton.Visibility = ViewStates.Invisible;
			_filterButton.Click += this._filterButton_Click;
			// Passing two nulls builds the default button drawables from the text field's size.
			SetFilterButtonDrawables(null, null);
			AddView(_filterButton);
		}

		#region Internal properties and events

		public string Text
		{
			get { return _textField.Text; }
			set { _textField.Text = value; }
		}

		public string Placeholder
		{
			get { return _textField.Hint; }
			set { _textField.Hint = value; }
		}

		public FilterGroup FilterGroup
		{
			get { return _filterGroup; }
			set
			{
				_filterGroup = value;
				// Layout is requested because OnLayout narrows the text field only while the
				// button is visible.
				_filterButton.Visibility = (_filterGroup != null) ? ViewStates.Visible : ViewStates.Invisible;
				this.RequestLayout();
			}
		}

        public string FilterPickerDoneText { get; set; }

		public event EventHandler FilterChanged;

		#endregion

		#region Events and event handling

		protected override void Dispose(bool disposing)
		{
			// Fields are nulled after disposal, so a repeated call skips the removal and handler
			// detachment.
			if (disposing)
			{
				if (_textField != null)
				{
					RemoveView(_textField);
                    _textField.TextChanged -= this._textField_TextChanged;
					_textField.EditorAction -= _textField_EditorAction;
					_textField.Dispose();
					_textField = null;
				}

				if (_filterButton != null)
				{
					RemoveView(_filterButton);
					_filterButton.Click -= this._filterButton_Click;
					_filterButton.Dispose();
					_filterButton = null;
				}
			}
			base.Dispose(disposing);
		}

		private void _filterButton_Click(object sender, System.EventArgs e)
		{
			// Each click opens a new picker on the current FilterGroup.
			FilterPicker picker = new FilterPicker(Context);
            picker.DoneText = FilterPickerDoneText;
			picker.DataSource = this.FilterGroup;
			picker.DismissEvent += this.picker_DismissEvent;
			picker.Show();
		}

		private void picker_DismissEvent(object sender, EventArgs e)
		{
			// Raised on every dismissal, whether or not the selection changed.
			OnFilterChanged();
			FilterPicker picker = sender as FilterPicker;
			if (picker != null)
				picker.DismissEvent -= picker_DismissEvent;
		}

		private void _textField_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			// Every text edit raises FilterChanged.
			OnFilterChanged();
		}

		private void _textField_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == ImeAction.Done || e.Event.KeyCode == Keycode.Enter) // yep, button might not ne pressed, on some conditions
				((EditText)sender).ClearFocus();
		}

		private void OnFilterChanged()
		{
			// Copying to a local means a handler removed between the check and the call cannot
			// cause a null invocation.
			EventHandler handler = this.FilterChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		
		#endregion

		#region Measure and layout
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			int padding = (int)(3 * Context.Resources.DisplayMetrics.Density);
			// The text field gets the full width minus padding on both sides, under the same
			// measure mode as the parent.
			_textField.Measure(MeasureSpec.MakeMeasureSpec(width - 2 * padding, MeasureSpec.GetMode(widthMeasureSpec)), heightMeasureSpec);
			int tfHeight = _textField.MeasuredHeight - 4;
			// The button is 4 px shorter than the text field and 1.5 times as wide; a 50 px field
			// gives a 46 x 69 px button.
			int buttonWidth = tfHeight * 3 / 2;
			_filterButton.Measure(MeasureSpec.MakeMeasureSpec(buttonWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(tfHeight, MeasureSpecMode.Exactly));

			// The bar's height is the text field plus top and bottom padding; the offered height
			// is not used.
			height = _textField.MeasuredHeight + 2 * padding;
			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int padding = (int)(3 * Context.Resources.DisplayMetrics.Density);
			// Subtracting padding once leaves room at the right and bottom edges only.
			int width = r - l - padding;
			int height = b - t - padding;

			if (_filterButton.Visibility == ViewStates.Visible)
			{
				// The button is right-aligned with a 2 px margin, and the text field then ends 4
				// px left of it. With width 474 and a 69 px button, the button spans 403 to 472
				// and the field ends at 401.
				_filterButton.Layout(width - _filterButton.MeasuredWidth - 2, 2 + padding, width - 2, height - 2);
				width -= _filterButton.MeasuredWidth + 4;
			}
			else
				_filterButton.Layout(0, 0, 0, 0);
			_textField.Layout(padding, padding, width, height);
		}

      	#endregion

		#region Backgrounds and colors

		private Drawable CreateBackgroundDrawable(Color outerColor, Color innerColor)
		{
			int padding = (int)(3 * Context.Resources.DisplayMetrics.Density);
			float radius = _textField.TextSize;
			// The inner rounded fill is inset by the padding, so the outer color shows around it
			// as a frame.
			PaintDrawable paint = new PaintDrawable(innerColor);
			paint.SetCornerRadius(radius);

			InsetDrawable inner = new InsetDrawable(paint, padding);

			return new LayerDrawable(new Drawable[] { new ColorDrawable(outerColor), inner });
		}

		private Drawable CreateFilterButtonDrawable(int size, int color)
		{
			// Layers are a white rounded fill, a dark gray outline stroke, and the given color
			// inset 3 px with a radius 3 smaller.
			List<Drawable> layers = new List<Drawable>();

			PaintDrawable paint = new PaintDrawable(Android.Graphics.Color.White);
			paint.SetCornerRadius(size);
			layers.Add(paint);

			paint = new PaintDrawable(Android.Graphics.Color.DarkGray);
			paint.SetCornerRadius(size);
			paint.Paint.SetStyle(Paint.Style.Stroke);
			layers.Add(paint);
		
			paint = new PaintDrawable(new Android.Graphics.Color(color));
			paint.SetCornerRadius(size - 3);
			InsetDrawable inner = new InsetDrawable(paint, 3);
			layers.Add(inner);

			return new LayerDrawable(layers.ToArray());
		}

		public void SetFilterButtonDrawables(Drawable normalState, Drawable pressedState)
		{
			StateListDrawable drawables = new StateListDrawable();
			if (normalState == null && pressedState == null)
			{
				int padding = (int)(4 * Context.Resources.DisplayMetrics.Density);
				float fontSize = _textField.TextSize;
				// The pressed state is added first because a StateListDrawable uses the first
				// matching state, and the empty state set matches any state.
				drawables.AddState(new int[] { Android.Resource.Attribute.StatePressed }, CreateFilterButtonDrawable((int)fontSize - padding, Android.Graphics.Color.DarkGray.ToArgb()));
				drawables.AddState(new int[] { }, CreateFilterButtonDrawable((int)fontSize - padding, Color.Rgb(32, 32, 32).ToArgb()));
			}
			else
			{
				if (normalState == null)
				{
					// When only a pressed drawable is given, it becomes the normal drawable and no
					// pressed state is added.
					normalState = pressedState;
					pressedState = null;
				}

				if (pressedState != null)
					drawables.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressedState);
				drawables.AddState(new int[] { }, normalState);
			}
			_filterButton.SetBackgroundDrawable(drawables);
		}

		public void SetColors(int background, int textBackground, int text)
		{
			_textField.SetTextColor(new Color(text));
			// Replaces the whole background rather than changing the existing drawable's colors.
			Drawable drawable = CreateBackgroundDrawable(new Color(background), new Color(textBackground));
			SetBackgroundDrawable(drawable);
		}

		#endregion
	}
}
