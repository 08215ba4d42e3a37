/*
 * Represents one row of a detail view: a label part and an active (value) part that it measures,
 * draws on a canvas and hit-tests against taps. GetLabelBounds and GetActivePartBounds produce the
 * rectangles that Draw, ProcessClick and the label-height logic all share, so a change to one
 * affects painting and tapping alike. Text and Value stay in step through SetText and SetValue,
 * which raise Validating, refresh the editor through UpdateControl, push the value to the parent
 * DetailView and raise Changed. While Validating handlers run, the _validating flag makes the Text
 * and Value setters do nothing. StartEdit(RectangleF) pins the active part to an outside frame
 * until FinishEdit clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;

using Renvaren.Controls.Tools;

using Color = Android.Graphics.Color;

namespace Renvaren.Controls.DetailView
{
	/// <summary>
	/// The constructors are protected, so only subclasses create items; most property setters end
	/// in OnPropertyChanged, which repaints ParentView once one is attached.
	/// </summary>
	public class DetailItem : Disposable
	{
		/// <summary>
		/// Each value is a separate bit, but the code only ever compares LabelPosition with ==, so
		/// combined values match no layout case and are laid out like Left.
		/// </summary>
		public enum ItemLabelPosition
		{
			Left = 1,
			Top = 2,
			Right = 4,
			Hidden = 8
		}

		/// <summary>
		/// When set, GetActivePartBounds returns this rectangle as is instead of computing the
		/// layout; StartEdit(RectangleF) sets it and FinishEdit clears it.
		/// </summary>
		Rectangle? _externalRectangle = null;

		string _dataMember = string.Empty;
		bool _visible = true;
		/// <summary>
		/// A negative width means "use the parent DetailView's LabelWidth", or 0 with no such
		/// parent; see InternalLabelWidth.
		/// </summary>
		int _labelWidth = -1;
		/// <summary>
		/// Fixed label height, used whenever LabelAutoHeight is off or while an auto-height
		/// measurement is in progress.
		/// </summary>
		int _labelHeight = 20;
		string _name = string.Empty;
		/// <summary>
		/// Set while FinishEdit runs from SafeFinishEdit, so a nested call during that time is
		/// skipped.
		/// </summary>
		bool _hiding = false;
		DetailViewItemStyle _itemStyle;
		EventHandler _visibilityChanged;
		/// <summary>
		/// Breaks the cycle LabelHeight -&gt; GetLabelBounds -&gt; Size -&gt; ComputedItemHeight
		/// -&gt; LabelHeight; while set, LabelHeight returns _labelHeight.
		/// </summary>
		bool _ignoreLabelAutoheight;
		/// <summary>
		/// Built on first use from the label font height and typeface in effect at that moment,
		/// then reused as is.
		/// </summary>
		Paint _labelCachedPaint;
		/// <summary>
		/// True while Validating handlers run; the Text and Value setters ignore assignments during
		/// that time.
		/// </summary>
		bool _validating = false;

		protected DetailItem()
		{
			Initialize();
		}

		/// <summary>
		/// The style is applied after the defaults, and the ItemStyle setter copies its heights,
		/// fonts and colours into this item.
		/// </summary>
		protected DetailItem(DetailViewItemStyle style)
		{
			Initialize();
			ItemStyle = style;
		}

		/// <summary>
		/// The defaults go through the property setters, whose OnPropertyChanged does nothing yet
		/// because ParentView is null. EditValue = null reaches SetValue, which returns at once
		/// because _value is already null, so no Validating event fires.
		/// </summary>
		private void Initialize()
		{
			_parent = null;
			_parentView = null;
			_changed = null;
			DisabledEvents = false;
			IsGroupStart = false;
			IsGroupEnd = false;

			Tag = null;

			_lineAlign = ContentAlignment.Center;
			Label = string.Empty;

            IsEnabled = true;

            EditValue = null;

			_labelAlignment = ContentAlignment.Far;
			_labelPosition = DetailItem.ItemLabelPosition.Left;

			_textAlign = ContentAlignment.Near;

			_labelErrorColor = Color.Red;
			_text = string.Empty;
			_drawContent = true;
		}

		/// <summary>
		/// Only exact Bold and Italic get their own typeface; any other value, including Bold
		/// combined with Italic, falls to Normal.
		/// </summary>
		static Typeface GetTypeface(FontStyle style)
		{
			switch (style
				)
			{
				case FontStyle.Bold:
					return Typeface.DefaultFromStyle(TypefaceStyle.Bold);
				case FontStyle.Italic:
					return Typeface.DefaultFromStyle(TypefaceStyle.Italic);
				default:
					return Typeface.DefaultFromStyle(TypefaceStyle.Normal);
			}
		}

		/// <summary>
		/// Center maps to Center and Far to Right; Near and any other value map to Left.
		/// </summary>
		internal static Paint.Align GetTextAlignment(ContentAlignment alignment)
		{
			if (alignment == ContentAlignment.Center)
				return Paint.Align.Center;
			if (alignment == ContentAlignment.Far)
				return Paint.Align.Right;
			return Paint.Align.Left;
		}

		/// <summary>
		/// Returns true only when the tap lands in the active part. A tap on the label raises the
		/// label events but still returns false, and a disabled item or parent ignores all taps.
		/// The label is tested first, so any overlap goes to the label. A hidden label's bounds are
		/// Rectangle.Empty, which contains no point.
		/// </summary>
		internal bool ProcessClick(int x, int y, bool longPress)
		{
			bool processed = false;
			if (GetIsEnabled())
			{
				Rectangle labelBounds = GetLabelBounds();
				if (labelBounds.Contains(x, y))
				{
					if (longPress)
						OnLabelLongPressed();
					else
						OnLabelClicked();
				}
				else
				{
					Rectangle editBounds = GetActivePartBounds();
					if (editBounds.Contains(x, y))
					{
						processed = true;
						if (longPress)
							OnActiveAreaLongPressed(x, y);
						else
							OnActiveAreaClicked(x, y);
					}
				}
			}
			return processed;
		}

		/// <summary>
		/// Same hit test as ProcessClick for the active part, but it raises no events.
		/// </summary>
		internal bool ActivePartClicked(int x, int y)
		{
			if (GetIsEnabled())
				return GetActivePartBounds().Contains(x, y);
			return false;
		}

		/// <summary>
		/// Passes validated = true, so no Validating event fires; SetValue still refreshes the
		/// editor, updates the parent and raises Changed when the old value was not null.
		/// </summary>
		public virtual void ClearContents()
		{
			SetText(string.Empty, true);
			SetValue(null, true);
		}

		/// <summary>
		/// Width comes from ParentView's measured width, or from Parent's when that is 0
		/// (unmeasured or no ParentView); height is ComputedItemHeight.
		/// </summary>
		System.Drawing.Size Size
		{
			get
			{
				System.Drawing.Size ret = new System.Drawing.Size(ParentView == null ? 0: ParentView.MeasuredWidth, ComputedItemHeight);
				if(ret.Width == 0 && Parent != null)
					ret.Width = Parent.MeasuredWidth;
				return ret;
			}
		}

		/// <summary>
		/// Example with width 400, inset 10, label width 120 and separator 2: x = 120+10+2 = 132, w
		/// = 400-(132+10) = 258. For Right, x becomes 10 and w stays 258, leaving the label's space
		/// on the right. For Top, x = 10, w = 380, and the rectangle starts LabelHeight lower and
		/// is that much shorter. A hidden label has width 0, so x = 12.
		/// </summary>
		protected virtual Rectangle GetActivePartBounds()
		{
			if(_externalRectangle.HasValue)
				return _externalRectangle.Value;

		   System.Drawing.Size sz = Size;
		   DetailView view = Parent as DetailView;
		   bool inView = view != null;

			int x = 0;
			int y = inView ? view.GetGroupTopOffset(this) : 0,
				w = sz.Width,
				h = sz.Height;
			
			int Left = inView ? (int)view.ItemLeftRightInset: 0;
			int lWidth = InternalLabelWidth;
			int sep = inView ? view.SeparatorWidth : 0;

			x = lWidth + Left + sep;
			w = sz.Width - (x + Left);

			switch (LabelPosition)
			{
				case ItemLabelPosition.Right:
					x = Left;
					break;
				case ItemLabelPosition.Top:
					w = sz.Width - 2 * Left;
					x = Left;
					y += LabelHeight;
					h -= LabelHeight;
					break;
			}

			return new Rectangle(x, y, w, h);
		}

		/// <summary>
		/// Same example (width 400, inset 10, label 120): Left gives x = 10, width 120. Right gives
		/// x = 400-(120+10) = 270. Top gives x = 10, width 380, height LabelHeight. In every case y
		/// is the parent's group top offset and the height is otherwise the full item height.
		/// </summary>
		protected virtual Rectangle GetLabelBounds()
		{
			if (LabelPosition == ItemLabelPosition.Hidden)
				return Rectangle.Empty;

			DetailView view = Parent as DetailView;

			System.Drawing.Size sz = Size;
			int pad = view == null ? 0 : (int)view.ItemLeftRightInset;

			int lWidth = InternalLabelWidth;
			int l = lWidth, h = sz.Height, x = pad, y = view == null ? 0 : view.GetGroupTopOffset(this);

			switch (LabelPosition)
			{
				case ItemLabelPosition.Right:
					x = sz.Width - (lWidth + pad);
					break;
				case ItemLabelPosition.Top:
					l = sz.Width - 2 * pad;
					h = LabelHeight;
					break;
			}

			return new Rectangle(x,y,l,h);
		}

		/// <summary>
		/// Does nothing in this class.
		/// </summary>
		public virtual void MeasureControl()
		{
			
		}

		/// <summary>
		/// Does nothing in this class.
		/// </summary>
		public virtual void LayoutControl()
		{
			
		}

		/// <summary>
		/// The rect argument is not used; both parts are drawn from the item's own computed bounds,
		/// and nothing is drawn unless Parent is a DetailView.
		/// </summary>
		public virtual void Draw(Canvas canvas, System.Drawing.Rectangle rect, Paint paint)
		{
			DetailView view = Parent as DetailView;
			if(view == null)
				return;

			System.Drawing.Rectangle bounds;
			if (LabelPosition != ItemLabelPosition.Hidden)
			{
				bounds = GetLabelBounds();
				DrawItemLabelArea(canvas, bounds, paint);
			}
			bounds = GetActivePartBounds();
			DrawItemActiveArea(canvas, bounds, paint);
		}

		/// <summary>
		/// The rectangle is shrunk to the text height after vertical placement, so TextDrawer draws
		/// into a band of exactly that height.
		/// </summary>
		protected virtual void DrawItemLabelArea(Canvas canvas, System.Drawing.Rectangle rect, Paint paint)
		{
			Color c = LabelBackColor;
			// A fully transparent back colour skips the fill entirely.
			if (c.A != 0)
			{
				paint.Color = LabelBackColor;
				canvas.DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
			}

			paint.SetTypeface(LabelTypeface);
			paint.TextSize = LabelFontHeight;

            float textHeight;
			// With auto height the label may wrap, so its measured multi-line height is used;
			// otherwise the height is one line of font spacing.
			if(LabelAutoHeight)
			{
				int lineCount;
                // Falls back to density 1 when the item is not attached to a view.
                float density = ParentView == null ? 1 : ParentView.Context.Resources.DisplayMetrics.Density;
                textHeight = TextDrawer.GetTextHeight(Label, paint, rect.Width, density, out lineCount);
			}
			else
				textHeight = paint.FontSpacing;
			
			// Example: rect height 40 and text height 16 give y = 24 for Far and 12 for Center.
			// Text taller than the rectangle gives a negative y and stays at the top.
			if(LineAlignment == ContentAlignment.Center || LineAlignment == ContentAlignment.Far)
			{
				float y = rect.Height - textHeight;
				if (LineAlignment == ContentAlignment.Center)
					y /= 2;
				if(y > 0)
					rect.Y += (int)Math.Floor(y);
			}
				
			rect.Height = (int)textHeight;

			if (_hasError)
				paint.Color = LabelErrorColor;
			else
				paint.Color = LabelForeColor;
            paint.SetStyle(Paint.Style.FillAndStroke);
            TextDrawer.DrawText(canvas, Label, rect, GetTextAlignment(LabelAlignment), paint, LabelAutoHeight, 1);
		}

		/// <summary>
		/// Works like DrawItemLabelArea but always uses a single line. Here a negative offset is
		/// applied too, so text taller than the area moves up.
		/// </summary>
		protected virtual void DrawItemActiveArea(Canvas canvas, Rectangle rect, Paint paint)
		{
			if (TextBackColor.A != 0)
			{
				paint.Color = TextBackColor;
				canvas.DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
			}

			// Subclasses turn this off through DrawContent when they show their content another
			// way; the background is still painted.
			if(_drawContent)
            {
                paint.SetTypeface(TextTypeface);
                paint.TextSize = TextFontHeight;
                float textHeight = paint.FontSpacing;

				if(LineAlignment == ContentAlignment.Center || LineAlignment == ContentAlignment.Far)
				{
					float y = rect.Height - textHeight;
					if (LineAlignment == ContentAlignment.Center)
						y /= 2;
					rect.Y += (int)Math.Floor(y);
				}

				rect.Height = (int)textHeight;

				// Uses DisabledTextForeColor when the item or its parent DetailView is disabled.
				paint.Color = GetTextForeColor();
                paint.SetStyle(Paint.Style.FillAndStroke);
                TextDrawer.DrawText(canvas, Text, rect, GetTextAlignment(TextAlignment), paint, false, 1);
			}
		}
		
		/// <summary>
		/// Does nothing in this class.
		/// </summary>
		public virtual void StartEdit()
		{
			
		}

		/// <summary>
		/// Truncate drops each fraction, e.g. (10.7, 5.2, 100.9, 30.5) becomes (10, 5, 100, 30).
		/// The frame is stored before StartEdit runs, so the editor already sees it in
		/// GetActivePartBounds.
		/// </summary>
		internal void StartEdit(RectangleF frame)
		{
			_externalRectangle = System.Drawing.Rectangle.Truncate(frame);
			StartEdit();
		}

		/// <summary>
		/// The finally block clears _hiding even if FinishEdit throws, so later calls still go
		/// through.
		/// </summary>
		internal void SafeFinishEdit(bool keepKeyboard)
		{
			if (!_hiding)
			{
				try
				{
					_hiding = true;
					FinishEdit(keepKeyboard);
				} finally
				{
					_hiding = false;
				}
			}
		}

		/// <summary>
		/// Clearing the frame brings back the computed layout; an override that does not call this
		/// keeps the edit frame.
		/// </summary>
		protected virtual void FinishEdit(bool keepKeyboard)
		{
			_externalRectangle = null;
		}

		/// <summary>
		/// Called with EditValue after a value is stored or a validation is cancelled, so an editor
		/// can show the current value again. Does nothing here.
		/// </summary>
		protected virtual void UpdateControl(object value)
		{

		}

		protected Color GetTextForeColor()
		{
			bool enabled = GetIsEnabled();
			return enabled ? TextForeColor : DisabledTextForeColor;
		}

		internal virtual void UpdateItemDataSource(bool bDataSourceNameChanged)
		{
		}

		/// <summary>
		/// The setter copies the style's values into this item's fields once, skipping
		/// OnPropertyChanged. Later changes to the style object are not seen, and setting null
		/// keeps the copied values. Label and text backgrounds both come from BackColor.
		/// </summary>
		public DetailViewItemStyle ItemStyle
		{
			internal get
			{
				return _itemStyle;
			}
			set
			{
				if (_itemStyle != value)
				{
					_itemStyle = value;
					if(_itemStyle  != null)
					{
						ItemHeight = _itemStyle.Height;
						_labelFontStyle = _itemStyle.LabelFontStyle;
						_labelFontHeight = _itemStyle.LabelFontHeight;
						_textFontStyle = _itemStyle.TextFontStyle;
						_textFontHeight = _itemStyle.TextFontHeight;

						_labelBackColor = new Android.Graphics.Color(_itemStyle.BackColor);
						_labelForeColor = new Android.Graphics.Color(_itemStyle.LabelForeColor);
						_textBackColor = new Android.Graphics.Color(_itemStyle.BackColor);
						_textForeColor = new Android.Graphics.Color(_itemStyle.TextForeColor);
						_disabledForeColor = new Android.Graphics.Color(_itemStyle.DisabledColor);
					}
				}
			}
		}

		ContentAlignment _lineAlign;
		/// <summary>
		/// Vertical placement of both the label and the text within their rectangles.
		/// </summary>
		public ContentAlignment LineAlignment
		{
			get{
				return _lineAlign;
			}set{
				if (_lineAlign != value)
				{
					_lineAlign = value;
					OnPropertyChanged();
				}
			}
		}

		bool _hasError = false;
		/// <summary>
		/// While true, the label is drawn in LabelErrorColor instead of LabelForeColor.
		/// </summary>
		public bool HasError
		{
			get
			{
				return _hasError;
			}
			set
			{
				if (_hasError != value)
				{
					_hasError = value;
					OnPropertyChanged();
				}
			}
		}

		string _label;
		public virtual string Label{ 
			get
			{
				return _label;
			}
			set
			{
				_label = value;
				OnPropertyChanged();
			}
		}

		ContentAlignment _labelAlignment;

		public virtual ContentAlignment LabelAlignment
		{
			get
			{
				return _labelAlignment;
			}
			set
			{
				_labelAlignment = value;
				OnPropertyChanged();
			}
		}

		ItemLabelPosition _labelPosition;
		public ItemLabelPosition LabelPosition
		{
			get
			{ 
				return _labelPosition; 
			}
			set
			{
				_labelPosition = value;
				OnPropertyChanged();
			}
		}

		FontStyle _labelFontStyle;
		int _labelFontHeight;
		bool _labelAutoHeight = false;

		/// <summary>
		/// Turns LabelHeight into a measured, wrapped height and disables LabelAutoWidth.
		/// </summary>
		public bool LabelAutoHeight
		{
			get
			{
				return _labelAutoHeight;
			}
			set
			{
				_labelAutoHeight = value;
				OnPropertyChanged();
			}
		}

		bool _labelAutoWidth = false;
		/// <summary>
		/// Only narrows a Left or Right label to its measured text width, and only while
		/// LabelAutoHeight is off.
		/// </summary>
		public bool LabelAutoWidth
		{
			get
			{
				return _labelAutoWidth;
			}
			set
			{
				_labelAutoWidth = value;
				OnPropertyChanged();
			}
		}

		FontStyle _textFontStyle;
		int _textFontHeight;

		bool _enabled;
		public virtual bool IsEnabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True only when both this item and its parent DetailView (if any) are enabled.
		/// </summary>
		protected virtual bool GetIsEnabled()
		{
			bool enabled = IsEnabled;
			if(enabled)
			{
				DetailView view = Parent as DetailView;
				if(view != null)
					enabled = view.IsEnabled;
			}
			return enabled;
		}
		protected object _value;
		protected string _text = null;

		public virtual string Text
		{
			get
			{
				return _text;
			}
			set
			{
				// Assignments made from a Validating handler are dropped; handlers change the
				// event args instead.
				if(! _validating)
					SetText(value, false);
			}
		}

		internal bool IsGroupStart{ get; set;}

		internal bool IsGroupEnd { get;  set; }

		/// <summary>
		/// Unvalidated text is parsed and passed to Validating. On cancel, the editor is reset to
		/// the current value and nothing is stored. Otherwise it stores the handlers' NewText and
		/// passes NewValue to SetValue with validated = true, so the event is not raised a second
		/// time. The text is kept even when SetValue returns early because the value is unchanged.
		/// </summary>
		protected virtual void SetText(string text, bool validated)
		{
			if (_text != text)
			{
				if (!validated)
				{
					ValidatingEventArgs e = new ValidatingEventArgs(this, Parse(text), text, true);
					OnValidating(e);
					if (e.Cancel)
					{
						UpdateControl(EditValue);
						return;
					}
					_text = e.NewText;
					SetValue(e.NewValue, true);
				}
				else
				{
					_text = text;
				}
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Convert.ToString formats with the current culture and turns null into an empty string.
		/// </summary>
		protected virtual string FormatValue(object value)
		{
			return Convert.ToString(value);
		}

		/// <summary>
		/// The target type comes from the parent's bound item type for DataMember; with no
		/// DetailView it is object, and the text is returned unchanged. An empty string becomes
		/// null for any type other than string. Parsing tries the current culture and then the
		/// invariant one. If both fail (e.g. "abc" for an int), it returns the current EditValue,
		/// so the value is left as it was.
		/// </summary>
		protected virtual object Parse(string text)
		{
			if (text == null)
				return null;
			DetailView view = Parent as DetailView;
			Type t = view == null ? typeof(object) : view.GetBoundItemType(_dataMember);
			if (t == null)
				return null;
			if (t != typeof(string) && text == string.Empty)
				return null;
			try
			{
				return Convert.ChangeType(text, t, System.Globalization.CultureInfo.CurrentCulture);
			}
			catch(Exception)
			{
				try
				{
					return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
				}catch(Exception)
				{
					return EditValue;
				}
			}
		}

		public string DataMember
		{
			get
			{
				return _dataMember;
			}
			// Null is stored as empty; a real change makes the parent DetailView refresh its
			// controls.
			set
			{
				if (value == null)
					value = string.Empty;
				if (_dataMember != value)
				{
					_dataMember = value;
					DetailView view = Parent as DetailView;
					if (view != null)
						view.UpdateControls();
					OnPropertyChanged();
				}
			}
		}

		public virtual object Value
		{
			get
			{
				return _value;
			}
			set
			{
				if(! _validating)
					SetValue(value, false);
			}
		}

		/// <summary>
		/// In this class it simply forwards to Value.
		/// </summary>
		public virtual object EditValue
		{
			get
			{
				return Value;
			}
			set
			{
				Value = value;
			}
		}

		/// <summary>
		/// Returns at once for the same reference or an Equals match, e.g. two boxed 5s, so the
		/// event order below runs only on a real change. The unvalidated path mirrors SetText: the
		/// formatted text goes to Validating, and NewValue and NewText are stored. Then the editor
		/// is refreshed, the parent DetailView's data is updated, the view is repainted and Changed
		/// is raised, in that order.
		/// </summary>
		protected virtual void SetValue(object value, bool validated)
		{
			if (_value == value || (_value != null && _value.Equals(value)))
				return;
			if (!validated)
			{
				ValidatingEventArgs e = new ValidatingEventArgs(this, value, FormatValue(value), false);
				OnValidating(e);
				if (e.Cancel)
				{
					UpdateControl(EditValue);
					return;
				}
				_value = e.NewValue;
				SetText(e.NewText, true);
			}
			else
			{
				_value = value;
			}
			UpdateControl(EditValue);
			DetailView detailView = Parent as DetailView;
			if (detailView != null)
				detailView.UpdateItemData(this);
			OnPropertyChanged();
			OnChanged();
		}

		public virtual int ItemHeight { get; set;}


		protected bool _drawContent;

		ContentAlignment _textAlign;
		public ContentAlignment TextAlignment
		{
			get
			{ 
				return _textAlign; 
			}
			set
			{
				if (_textAlign != value)
				{
					_textAlign = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Example with ItemHeight 44: LabelHeight 20 gives 64 with a Top label and 44 otherwise,
		/// and a measured LabelHeight of 60 gives 60 for Left or Right. A hidden item is 0 tall.
		/// </summary>
		public int ComputedItemHeight
		{
			get
			{
				int height = 0;
				if (_visible)
				{
					height = ItemHeight;
					int ulabelHeight = LabelHeight;
					if (LabelPosition == ItemLabelPosition.Top)
					{
						height += ulabelHeight;
					} else
					{
						if (height < ulabelHeight)
							height = ulabelHeight;
					}
				}
				return height;
			}
		}

		/// <summary>
		/// Lock-free add and remove: the combined delegate is swapped in only if the field still
		/// holds the value that was read, and the loop retries otherwise. The other events below
		/// use the same pattern.
		/// </summary>
		public event EventHandler VisibilityChanged
		{
			add {
				EventHandler h = _visibilityChanged;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _visibilityChanged, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _visibilityChanged;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _visibilityChanged, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		/// <summary>
		/// On a real change it raises VisibilityChanged. It then clears the parent's selection if
		/// this hidden item was selected, and has the parent rebuild its data, lay out again and
		/// repaint.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _visible;
			}
			set
			{
				if (_visible != value)
				{
					_visible = value;
					if(_visibilityChanged != null)
						_visibilityChanged(this, EventArgs.Empty);
					DetailView detailView = Parent as DetailView;
					if (detailView != null)
					{
						if (!_visible && detailView.SelectedItem == this)
							detailView.SelectedItem = null;
						detailView.DataSetChanged(false, null);
						detailView.RequestLayout();
						detailView.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Example: LabelWidth -1 with parent LabelWidth 120 gives 120. With LabelAutoWidth on, a
		/// label measured at 70 gives 70, but one measured at 150 stays 120, since the measure can
		/// only narrow the width. A hidden label is always 0.
		/// </summary>
		internal int InternalLabelWidth
		{
			get
			{
				if (LabelPosition != ItemLabelPosition.Hidden)
				{
					int w = LabelWidth;
					if (w < 0)
					{
						DetailView detailView = Parent as DetailView;
						if (detailView != null)
							w = detailView.LabelWidth;
						else
							w = 0;
					}
					if (LabelPosition == ItemLabelPosition.Left || LabelPosition == ItemLabelPosition.Right)
					{
						if (LabelAutoWidth && !LabelAutoHeight)
						{
							int autoWidth = Label == null ? 0 : (int)GetLabelPaint().MeasureText(Label);
							if (autoWidth < w)
								w = autoWidth;
						}
					}
					return w;
				}
				return 0;
			}
		}

		public virtual int LabelWidth
		{
			get
			{
				return _labelWidth;
			}
			set
			{
				if (_labelWidth != value)
				{
					_labelWidth = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// With auto height, the label width comes from GetLabelBounds with the flag set, so the
		/// inner size lookup uses the fixed height and does not recurse. The wrapped text height is
		/// then measured at that width and never falls below LabelFontHeight. The setter only
		/// changes the fixed height.
		/// </summary>
		public virtual int LabelHeight
		{
			get
			{
				if (!_ignoreLabelAutoheight && LabelAutoHeight)
				{
					_ignoreLabelAutoheight = true;
					int width;
					Rectangle bounds = GetLabelBounds();
					width = bounds.Width;
					_ignoreLabelAutoheight = false;
					
					int lineCount;
                    float density = ParentView == null ? 1 : ParentView.Context.Resources.DisplayMetrics.Density;
                    int height = TextDrawer.GetTextHeight(Label, GetLabelPaint(), width, density, out lineCount);
					return Math.Max(height, LabelFontHeight);
				}
				return _labelHeight;
			}
			set
			{
				if (_labelHeight != value)
				{
					_labelHeight = value;
					OnPropertyChanged();
				}
			}
		}

		Paint GetLabelPaint()
		{
			if (_labelCachedPaint == null)
			{
				_labelCachedPaint = new Android.Graphics.Paint(){TextSize = LabelFontHeight};
				_labelCachedPaint.SetTypeface(LabelTypeface);
			}
			return _labelCachedPaint;
		}

		/// <summary>
		/// Null is stored as empty; ToString returns this name, or "DetailItem" when it is empty.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (value == null)
					value = string.Empty;
				_name = value;
			}
		}

		Color _labelBackColor;
		public Color LabelBackColor
		{
			get
			{
				return _labelBackColor;
			}
			set
			{
				_labelBackColor = value;
				OnPropertyChanged();
			}
		}

		Color _labelForeColor;
		public Color LabelForeColor
		{
			get
			{
				return _labelForeColor;
			}
			set
			{
				_labelForeColor = value;
				OnPropertyChanged();
			}
		}

		Color _labelErrorColor;
		public Color LabelErrorColor
		{
			get
			{
				return _labelErrorColor;
			}
			set
			{
				_labelErrorColor = value;
				OnPropertyChanged();
			}
		}

		Color _textBackColor;
		public Color TextBackColor
		{
			get
			{
				return _textBackColor;
			}
			set
			{
				_textBackColor = value;
				OnPropertyChanged();
			}
		}

		Color _textForeColor;
		public Color TextForeColor
		{
			get
			{
				return _textForeColor;
			}
			set
			{
				_textForeColor = value;
				OnPropertyChanged();
			}
		}

		Color _disabledForeColor;
		public Color DisabledTextForeColor
		{
			get
			{
				return _disabledForeColor;
			}
			set
			{
				_disabledForeColor = value;
				OnPropertyChanged();
			}
		}

		internal Color BorderColor
		{
			get;
			set;
		}		

		protected Typeface LabelTypeface
		{
			get
			{
				return GetTypeface(LabelFontStyle);
			}
		}

		public FontStyle LabelFontStyle
		{
			get
			{
				return _labelFontStyle;
			}
			set
			{
				_labelFontStyle = value;
				OnPropertyChanged();
			}
		}

		public int LabelFontHeight
		{
			get
			{
				return _labelFontHeight;
			}
			set
			{
				_labelFontHeight = value;
				OnPropertyChanged();
			}
		}

		protected Typeface TextTypeface
		{
			get
			{
				return GetTypeface(TextFontStyle);
			}
		}

		public FontStyle TextFontStyle
		{
			get
			{
				return _textFontStyle;
			}
			set
			{
				_textFontStyle = value;
				OnPropertyChanged();
			}
		}

		public int TextFontHeight
		{
			get
			{
				return _textFontHeight;
			}
			set
			{
				_textFontHeight = value;
				OnPropertyChanged();
			}
		}

		public object Tag { get; set;}

		Renvaren.Controls.Tools.BaseListView _parent;
		/// <summary>
		/// Set only through SetParent; most layout and data paths check that it is a DetailView
		/// before using it.
		/// </summary>
		protected internal Renvaren.Controls.Tools.BaseListView Parent
		{
			get
			{
				return _parent;
			}
		}

		internal void SetParent(Renvaren.Controls.Tools.BaseListView parent)
		{
			_parent = parent;
		}

		Android.Views.ViewGroup _parentView;

		/// <summary>
		/// When a different view is assigned, RemoveItem is called on the previous one through
		/// IDetailItemView before the new view is stored.
		/// </summary>
		protected internal virtual Android.Views.ViewGroup ParentView
		{
			get
			{
				return _parentView; 
			}
			set
			{
				if (_parentView != value)
				{
					if (_parentView != null)
						(_parentView as IDetailItemView).RemoveItem();
				}
				_parentView = value;
			}
		}

		/// <summary>
		/// When true, OnChanged, the click and long-press handlers and OnValidating raise nothing;
		/// SetText and SetValue then keep the values they were given.
		/// </summary>
		public bool DisabledEvents{ get; set;}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return "DetailItem";
			return Name;
		}

		public virtual bool IsNullable
		{
			get;
			set;
		}

		/// <summary>
		/// False here; items that edit through the keyboard return true.
		/// </summary>
		public virtual bool HasKeyboardInput
		{
			get
			{
				return false;
			}
		}

		EventHandler _changed;
		public event EventHandler Changed{
			add {
				EventHandler h = _changed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _changed, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _changed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _changed, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		EventHandler _clicked;
		public event EventHandler Clicked{
			add {
				EventHandler h = _clicked;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _clicked, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _clicked;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _clicked, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		EventHandler _labelClicked;
		public event EventHandler LabelClicked{
			add {
				EventHandler h = _labelClicked;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _labelClicked, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _labelClicked;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _labelClicked, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		EventHandler _longPressed;
		public event EventHandler LongPressed{
			add {
				EventHandler h = _longPressed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _longPressed, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _longPressed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _longPressed, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		EventHandler _labelLongPressed;
		public event EventHandler LabelLongPressed{
			add {
				EventHandler h = _labelLongPressed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _labelLongPressed, (EventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				EventHandler h = _labelLongPressed;
				EventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _labelLongPressed, (EventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

        protected virtual void OnChanged()
		{
			if (!DisabledEvents)
			{
				if(_changed != null)
					_changed(this, EventArgs.Empty);
			}
		}

		protected virtual void OnActiveAreaClicked(int x, int y)
		{
			if (!DisabledEvents)
			{
				if(_clicked != null)
					_clicked(this, EventArgs.Empty);
			}
		}

		protected virtual void OnLabelClicked()
		{
			if (!DisabledEvents)
			{
				if(_labelClicked != null)
					_labelClicked(this, EventArgs.Empty);
			}
		}

		protected virtual void OnActiveAreaLongPressed(int x, int y)
		{
			if (!DisabledEvents)
			{
				if(_longPressed != null)
					_longPressed(this, EventArgs.Empty);
			}
		}

		protected virtual void OnLabelLongPressed()
		{
			if (!DisabledEvents)
			{
				if(_labelLongPressed != null)
					_labelLongPressed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Only repaints the hosting view, so nothing happens before the item is attached.
		/// </summary>
		protected virtual void OnPropertyChanged()
		{
            if(ParentView != null)
                ParentView.Invalidate();
		}

		ItemValidatingEventHandler _validatingHandler;
		public event ItemValidatingEventHandler Validating{
			add {
				ItemValidatingEventHandler h = _validatingHandler;
				ItemValidatingEventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<ItemValidatingEventHandler>(ref _validatingHandler, (ItemValidatingEventHandler)System.Delegate.Combine(nh, value), h);
				} while ((object)h != (object)nh);
			}
			remove {
				ItemValidatingEventHandler h = _validatingHandler;
				ItemValidatingEventHandler nh;
				do {
					nh = h;
					h = System.Threading.Interlocked.CompareExchange<ItemValidatingEventHandler>(ref _validatingHandler, (ItemValidatingEventHandler)System.Delegate.Remove(nh, value), h);
				} while ((object)h != (object)nh);
			}
		}

		/// <summary>
		/// Handlers run with _validating set, so they cannot reenter through Text or Value. With
		/// events disabled the flag is not set and no handler runs.
		/// </summary>
		protected virtual void OnValidating(ValidatingEventArgs e)
		{
			if (!DisabledEvents)
			{
				_validating = true;
				if(_validatingHandler != null)
					_validatingHandler(this, e);
				_validating = false;
			}
		}

		/// <summary>
		/// When false, DrawItemActiveArea paints only the background of the active part.
		/// </summary>
		protected bool DrawContent
		{
			get
			{
				return _drawContent;
			}
			set
			{
				if (_drawContent != value)
				{
					_drawContent = value;
					OnPropertyChanged();
				}
			}
		}
	}
}
