/*
 * Paints a template cell as a button: a state-aware background drawable (the platform default
 * button drawable when none is set), then an optional icon, then the cell's value as text. The
 * Pressed flag, which the row view sets during touches, is pushed into the drawable's state so it
 * draws pressed or normal. When the drawable is usable, border drawing paints nothing and only
 * shrinks the frame by the drawable's padding, so icon and text sit inside the button's face.
 */
namespace Renvaren.Controls.AdvancedList
{
	using System;
	using System.Drawing;

	using Android.Content;
	using Android.Views;
	using Android.Graphics;
	using Android.Graphics.Drawables;

	using Renvaren.Controls.Tools;

	/// <summary>
	/// Represents a cell which looks like a button.
	/// </summary>
	public class ButtonCell : Cell
	{
		/// <summary>
		/// True when the drawable is the platform default, which is drawn at any frame size.
		/// </summary>
		bool _defaultBackground;
		Drawable _backgroundDrawable;
		bool _pressed;
		/// <summary>
		/// The drawable's own padding, or null when it reports none or reading it throws; used to
		/// inset the content frame.
		/// </summary>
		Rect _drawablePadding;

		/// <summary>
		/// Initializes a new instance of the <see cref="ButtonCell"/> class.
		/// </summary>
		public ButtonCell(Context context): base (context)
		{
			// Before a drawable exists, setting Pressed only stores the flag.
			this.Pressed = false;
			this.Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the<see cref="ButtonCell"/> class.
		/// </summary>
		/// <param name="cell">Cell.</param>
		public ButtonCell(ButtonCell cell) : base (cell)
		{
			// A copy starts unpressed, with black text and the default drawable, and does not take
			// the source's drawable.
			this.Pressed = false;
			this.Initialize();
		}

		/// <summary>
		/// Cloes the cell.
		/// </summary>
		/// <returns>The clone.</returns>
		public override Cell Clone()
		{
			return new ButtonCell(this);
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		private void Initialize()
		{
			this.Style.ForeColor = Android.Graphics.Color.Black.ToArgb();
			this.BackgroundDrawable = null;
		}

		/// <summary>
		/// Gets or sets a value indicating whether is pressed or not.
		/// </summary>
		/// <value><c>true</c> if pressed; otherwise, <c>false</c>.</value>
		public bool Pressed
		{
			get
			{
				return _pressed;
			}
			set
			{
				_pressed = value;

				if (_backgroundDrawable != null)
				{
					// A negated attribute id marks that state as absent, so the unpressed set is
					// enabled and window-focused but neither pressed nor focused.
					int[] pstate;
					if (_pressed)
					{
						pstate = new int[] { global::Android.Resource.Attribute.StatePressed, global::Android.Resource.Attribute.StateEnabled, 
						global::Android.Resource.Attribute.StateFocused, global::Android.Resource.Attribute.StateWindowFocused };
					}
					else
					{
						pstate = new int[] { -global::Android.Resource.Attribute.StatePressed, global::Android.Resource.Attribute.StateEnabled, 
						-global::Android.Resource.Attribute.StateFocused, global::Android.Resource.Attribute.StateWindowFocused };
					}
					_backgroundDrawable.SetState(pstate);
				}
			}
		}

		/// <summary>
		/// Gets or sets an icon.
		/// </summary>
		/// <value>The icon.</value>
		public Bitmap Icon{ get; set; }

		/// <summary>
		/// Gets or sets the background drawable.
		/// </summary>
		/// <value>The background drawable.</value>
		public Drawable BackgroundDrawable
		{
			get
			{
				return _backgroundDrawable;
			}
			set
			{
				_backgroundDrawable = value;
				_defaultBackground = false;

				if (_backgroundDrawable == null)
				{
					// Null selects the platform default button drawable.
					_backgroundDrawable = this.Context.Resources.GetDrawable(global::Android.Resource.Drawable.ButtonDefault);
					_defaultBackground = true;
				}

				try
				{
					Rect orgPadding = new Rect();
					if (_backgroundDrawable.GetPadding(orgPadding))
					{
						_drawablePadding = orgPadding;
					}
					else
					{
						_drawablePadding = null;
					}
				}
				catch
				{
					_drawablePadding = null;
				}

				// Applies the current pressed state to the new drawable.
				this.Pressed = _pressed;
			}
		}

		protected override void DrawBackground(Android.Graphics.Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			// A custom drawable is drawn only when the frame is at least its minimum size;
			// otherwise the base background is drawn instead.
			if (BackgroundDrawable != null && (_defaultBackground || (BackgroundDrawable.MinimumWidth <= frame.Width && BackgroundDrawable.MinimumHeight <= frame.Height)))
			{
				this.BackgroundDrawable.SetBounds(frame.Left, frame.Top, frame.Right, frame.Bottom);
				this.BackgroundDrawable.Draw(canvas);
			}
			else
			{
				base.DrawBackground(canvas, frame, data, selected, paint);
			}
		}

		protected override void DrawBorder(Android.Graphics.Canvas canvas, ref Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			if (BackgroundDrawable != null && (_defaultBackground || (BackgroundDrawable.MinimumWidth <= frame.Width && BackgroundDrawable.MinimumHeight <= frame.Height)))
			{
				// E.g. padding 6,4,6,4 turns a 100x40 frame at 0,0 into 88x32 at 6,4. With no
				// padding, each side shrinks by 3.
				if (_drawablePadding != null)
				{
					frame.X += _drawablePadding.Left;
					frame.Y += _drawablePadding.Top;
					frame.Width -= _drawablePadding.Left + _drawablePadding.Right;
					frame.Height -= _drawablePadding.Top + _drawablePadding.Bottom;
				}
				else
				{
					frame.Inflate(-3, -3);
				}
			}
			else if (this.Style.Border != ListCellBorder.All)
			{
				// Without a usable drawable and without a full border, the frame is outlined by a
				// zero-width stroke in ForeColor, skipped when ForeColor is fully transparent,
				// with the paint's style and stroke restored afterwards.
				Paint.Style oldStyle = paint.GetStyle();
				if (ForeColor.A != 0)
				{
					var oldStrokeWidth = paint.StrokeWidth;
					paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
					paint.StrokeWidth = 0f;
					paint.Color = ForeColor;

					canvas.DrawRect(frame.Left, frame.Top, frame.Right, frame.Bottom, paint);
					paint.StrokeWidth = oldStrokeWidth;
				}
				paint.SetStyle(oldStyle);
			}
			else
			{
				// A full border uses the base drawing and then insets the content frame by 2 on
				// each side.
				base.DrawBorder(canvas, ref frame, data, selected, paint);
				frame.Inflate(-2, -2);
			}
		}

		protected override void DrawContent(Android.Graphics.Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			if (this.Icon != null)
			{
				// The icon is drawn opaque at the left, and the text frame starts 3 pixels past
				// the icon's width.
				paint.Alpha = 255;
				Rectangle iconBounds = AlignVertically(frame, Icon.Height);
				canvas.DrawBitmap(this.Icon, iconBounds.Left, iconBounds.Top, paint);
				frame.X += Icon.Width + 3;	// some alignment
				frame.Width -= Icon.Width + 3;
			}

			// A constant source is drawn even when data is null. GetValue is then passed
			// null in place of data.Data.
			if (this.CellSource.SourceType == CellSourceType.Constant || (data != null && data.Data != null))
			{
				object Value = this.GetValue(data != null ? data.Data : null);
				if (Value != null)
				{
					string label = null;
					// FormatString receives the value as its only argument; otherwise ToString is
					// used, and an empty label draws nothing.
					if (!string.IsNullOrEmpty(Style.FormatString))
					{
						label = string.Format(Style.FormatString, Value);
					}
					else
					{
						label = Value.ToString();
					}
					if (!string.IsNullOrEmpty(label))
					{
						paint.Color = ForeColor;
						TextDrawer.DrawText(canvas, label, AlignVertically(frame, (int)paint.FontSpacing), GetTextAlignment(), paint);
					}
				}
			}
		}
	}
}
