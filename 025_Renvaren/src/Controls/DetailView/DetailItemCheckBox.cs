using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Renvaren.Controls.Xamarin;

namespace Renvaren.Controls.DetailView
{
	/// <summary>
	/// DetailItem that allows the user to make multiple selections.
	/// Use the CheckState property to find out whether the CheckBox is checked or not.
	/// </summary>
	public class DetailItemCheckBox : DetailItem
	{
		#region protected variable

		/// <summary>
		/// Hosts the checked state only. The item's Value is the source of truth and is kept as
		/// null, true or false.
		/// </summary>
		private CheckBox EditControl;

		#endregion

		#region ctor

		/// <summary>
		/// Creates DetailItemCheckBox.
		/// </summary>
		public DetailItemCheckBox(Context context)
		{
			// All constructors funnel into Initialize, so the Android CheckBox exists before any
			// property setter touches EditControl.
			Initialize(context);
		}


		/// <summary>
		/// Creates DetailItemCheckBox.
		/// </summary>
		/// <param name="label">Label of the DetailItemCheckBox</param>
		public DetailItemCheckBox(Context context, string label)
		{
			Label = label;
			Initialize(context);
		}
		/// <summary>
		/// Creates DetailItemCheckBox.
		/// </summary>
		/// <param name="label">Label of the DetailItemCheckBox</param>
		/// <param name="style">Style of the DetailItemCheckBox</param>
		public DetailItemCheckBox(Context context, string label, DetailViewItemStyle style)
			: base(style)
		{
			Label = label;
			Initialize(context);
		}

		private void Initialize(Context context)
		{
			// Starts nullable so a new item reads as Indeterminate until the user or code sets a
			// bool.
			this.IsNullable = true; // Allow null
			EditControl = new CheckBox(context);
			EditControl.Enabled = GetIsEnabled();
			// Every user toggle writes a bool into Value, so a null value never survives user
			// interaction.
			EditControl.CheckedChange += HandleEditControlValueChanged;
		}
		#endregion

		public void SetButtonDrawable(Drawable drawable)
		{
			if (drawable != null)
			{
				EditControl.SetButtonDrawable(drawable);
				EditControl.SetBackgroundColor(Android.Graphics.Color.Transparent);
				// Left padding equal to the drawable's width keeps the caption from overlapping
				// the custom button image.
				EditControl.SetPadding(drawable.IntrinsicWidth, 0, 0, 0);
			}
		}


		#region helper methods
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return "DetailItemCheckBox";
			else
				return this.Name;
		}

		protected override void FinishEdit(bool keepKeyboard)
		{
			EditControl.ClearFocus();
			base.FinishEdit(keepKeyboard);
		}


		protected override void DrawItemActiveArea(Canvas canvas, Rectangle rect, Paint paint)
		{
			// The enabled state is refreshed on every draw, so it follows changes in GetIsEnabled
			// that do not go through IsEnabled.
			EditControl.Enabled = GetIsEnabled();
		}

		/// <summary>
		/// Clears the checked state.
		/// </summary>
		public override void ClearContents()
		{
			// Null maps to Indeterminate. Passing true skips the validation step.
			this.SetValue(null, true);
		}

		public enum CheckboxState
		{
			Unchecked,
			Checked,
			Indeterminate // Not set
		}

		/// <summary>
		/// Sets and returns the checked state.
		/// </summary>
		public CheckboxState CheckState
		{
			get
			{
				if (this.Value == null)
					return CheckboxState.Indeterminate;
				else if (Convert.ToBoolean(this.Value))
					return CheckboxState.Checked;
				else
					return CheckboxState.Unchecked;
			}
			set
			{
				switch (value)
				{
					case CheckboxState.Checked:
						this.Value = true;
						break;
					case CheckboxState.Unchecked:
						this.Value = false;
						break;
					case CheckboxState.Indeterminate:
						this.Value = null;
						break;
				}
			}
		}

		/// <summary>
		/// Gets and sets whether the checked box state is nullable.
		/// Setting IsNullable to false sets the value to false if it is null.
		/// </summary>
		public override bool IsNullable
		{
			get { return base.IsNullable; }
			set
			{
				base.IsNullable = value;
				// Turning nullability off converts an unset value to false, so Checked and
				// CheckState agree afterwards.
				if (!value && Value == null)
					Value = false;
			}
		}

		/// <summary>
		/// Gets and sets whether the checkbox is checked. 
		/// </summary>
		public bool Checked
		{
			get { return Convert.ToBoolean(base.Value); }
			set { base.Value = value; }
		}

		/// <summary>
		/// Gets and sets the caption of the checkbox.
		/// </summary>
		public override string Text
		{
			get
			{
				return _text;
			}
			set
			{
				if (_text != value)
				{
					_text = value;
					this.OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Converts value to string.
		/// </summary>
		/// <param name="value">value to be converted to string</param>
		protected override string FormatValue(object value)
		{
			// The caption is returned whatever the value is, so the displayed text never reflects
			// the checked state.
			return this.Text;
		}

		/// <summary>
		/// Returns the value from string. This method does not have any implementation in DetailItemCheckBox.
		/// </summary>
		/// <param name="text">String that is parsed to value</param>
		protected override object Parse(string text)
		{
			// Text cannot change the value; parsing hands back the current value unchanged.
			return this.Value;
		}

		/// <summary>
		/// Updates the check button state based on the value.
		/// </summary>
		/// <param name="value">value</param>
		protected override void UpdateControl(object value)
		{
			if (value == null)
			{
				// The Android CheckBox has no third state, so Indeterminate is shown as unchecked.
				EditControl.Checked = false;
			}
			else
			{
				bool check = Convert.ToBoolean(value);
				EditControl.Checked = check;
			}
		}

		/// <summary>
		/// Enables or disables user interaction with the control.
		/// </summary>
		public override bool IsEnabled
		{
			get
			{
				return base.IsEnabled;
			}
			set
			{
				base.IsEnabled = value;
				if (EditControl != null)
				{
					EditControl.Enabled = this.GetIsEnabled();
				}
			}
		}

		protected internal override ViewGroup ParentView
		{
			get
			{
				return base.ParentView;
			}
			set
			{
				base.ParentView = value;
				// The view is detached from its old parent first, because Android refuses to add a
				// view that already has a parent.
				if (EditControl.Parent != null)
				{
					((ViewGroup)EditControl.Parent).RemoveView(EditControl);
				}
				if (value != null)
				{
					value.AddView(EditControl);
				}
			}
		}

		/// <summary>
		/// Measures checkbox for layout process.
		/// </summary>
		public override void MeasureControl()
		{
			Rectangle rect = this.GetActivePartBounds();
			EditControl.Measure(
				View.MeasureSpec.MakeMeasureSpec(rect.Width, MeasureSpecMode.AtMost),
				View.MeasureSpec.MakeMeasureSpec(rect.Height, MeasureSpecMode.AtMost));
		}

		/// <summary>
		/// Layouts checkbox.
		/// </summary>
		public override void LayoutControl()
		{
			Rectangle r = this.GetActivePartBounds();
			// The box is clamped to the active area and centred vertically. For a 200×50 area and
			// a 60×30 measured box, dy is 10 and dx is 0, 70 or 140 for Near, Center or Far.
			var cSize = new System.Drawing.Size(Math.Min(EditControl.MeasuredWidth, r.Width), Math.Min(EditControl.MeasuredHeight, r.Height));
			int dy = (r.Height - cSize.Height) / 2;

			int dx = 0;
			if (TextAlignment == ContentAlignment.Center)
			{
				dx = (r.Width - cSize.Width) / 2;
			}
			else if (TextAlignment == ContentAlignment.Far)
			{
				dx = r.Width - cSize.Width;
			}
			r.Offset(dx, dy);
			r.Width = cSize.Width;
			r.Height = cSize.Height;
			EditControl.Layout(r.Left, r.Top, r.Right, r.Bottom);
		}

		private void HandleEditControlValueChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			this.Value = e.IsChecked;
		}
		#endregion

	}
}
