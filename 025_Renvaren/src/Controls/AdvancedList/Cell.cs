/*
 * Describes one drawable cell inside a list row. Bounds and Anchor set its position, CellSource
 * says where its value comes from (a constant, a named property or an index), and ListCellStyle
 * sets its appearance. Style values are copied into a style object the cell owns, then turned into
 * cached Android colors and a reused Paint; assigning Style clears these caches. Values are read
 * and written through TypeDescriptor, with a single cached PropertyDescriptor. When the parent
 * size changes, layout calls ComputeAnchorOffsets and then AdjustBounds. Draw paints background,
 * then border, then content, and the base content step is empty.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using Renvaren.Controls.Tools;

using AColor = global::Android.Graphics.Color;

namespace Renvaren.Controls.AdvancedList
{
	
	public class Cell 
	{
		/// <summary>
		/// Created once per cell and reused. InitPaint refreshes its text size and typeface
		/// whenever the style changes.
		/// </summary>
		private Android.Graphics.Paint _paint;
		internal Android.Graphics.Paint Paint { get { return _paint; } }

		/// <summary>Поиск свойства через тайппарсер происходит медленно, кэшируем найденные свойства.</summary>
		private PropertyDescriptor _propertyDescriptor;
		private string _propertyName;
		
		private Rectangle _bounds = new Rectangle();
		private CellSource _cellSource = new CellSource();
		private ListCellStyle _style = new ListCellStyle();

		protected Cell(Android.Content.Context context)
		{
			Context = context;

			// Defaults are a transparent background (so DrawBackground paints nothing), theme text
			// size and color, "{0}" formatting, and top-left alignment and anchoring. An anchor
			// offset of -1 means not yet computed.
			_style.AutoHeight = false;
			_style.BackColor = global::Android.Graphics.Color.Transparent.ToArgb();
			_style.FontSize = ThemeHelper.GetThemeTextSize(Context);
			_style.FontStyle = FontStyle.Regular;
			_style.ForeColor = ThemeHelper.GetThemeTextColorPrimary(Context);
			_style.FormatString = "{0}";
			_style.HorizontalAlignment = ContentAlignment.Near;
			_style.VerticalAlignment = ContentAlignment.Near;
			Name = string.Empty;
			Anchor = ListCellAnchor.Top | ListCellAnchor.Left;
			_anchorLeft = _anchorRight = _anchorTop = _anchorBottom = -1;
			_backColor = _foreColor = null; //null==default
			_propertyDescriptor = null;
			_propertyName = null;

			InitPaint();
		}

		/// <summary>
		/// Bounds is a struct and is copied by value. The style is copied field by field through
		/// the Style setter, and the cell source is copied through Copy. Color and
		/// property-descriptor caches start empty, so the clone rebuilds them itself.
		/// </summary>
		protected Cell(Cell cell)
		{
			this.Context = cell.Context;
			this._bounds = cell.Bounds;
			this._cellSource = cell._cellSource.Copy();
			this.Style = cell.Style;
			this.Name = cell.Name;
			this.Anchor = cell.Anchor;
			this._anchorLeft = cell._anchorLeft;
			this._anchorRight = cell._anchorRight;
			this._anchorTop = cell._anchorTop;
			this._anchorBottom = cell._anchorBottom;
			this._backColor = null;
			this._foreColor = null;
			this._propertyDescriptor = null;
			this._propertyName = null;

			InitPaint();
		}
		protected Android.Content.Context Context { get; private set; }

		public Rectangle Bounds {
			get { return _bounds; }
			set { _bounds = value; }
		}

		public CellSource CellSource {
			get { return _cellSource; }
			set {
				// The cell keeps its own CellSource instance. Only the field that matches
				// value.SourceType is copied into it; the other fields keep their earlier
				// contents.
				if (_cellSource != value) {

					switch (value.SourceType) {
						case CellSourceType.Constant:
							_cellSource.ConstantData = value.ConstantData;
							break;
						case CellSourceType.ColumnName:
							_cellSource.ColumnName = value.ColumnName;
							break;
						case CellSourceType.ColumnIndex:
							_cellSource.ColumnIndex = value.ColumnIndex;
							break;
					}
				}
			}
		}

		public ListCellStyle Style {
			get { return _style; }
			set {
				// A null value is ignored. Otherwise every style field is copied rather than the
				// reference being shared, so later changes to the passed object do not affect this
				// cell.
				if (value != null) {
					if (_style == null) {
						_style = new ListCellStyle();
					}

					_style.Name = value.Name;
					_style.AutoHeight = value.AutoHeight;
					_style.BackColor = value.BackColor;
					_style.FontSize = value.FontSize;
					_style.FontStyle = value.FontStyle;
					_style.ForeColor = value.ForeColor;
					_style.SelectedForeColor = value.SelectedForeColor;
					_style.FormatString = value.FormatString;
					_style.HorizontalAlignment = value.HorizontalAlignment;
					_style.VerticalAlignment = value.VerticalAlignment;
					_style.Border = value.Border;
					_style.BorderColor = value.BorderColor;
					// clear cached conversions
					this._foreColor = null;
					this._backColor = null;
					this._selectedForeColor = null;
					// This cache is static, so clearing it here makes the next read from any cell
					// rebuild it from the theme.
					cachedSelectedForeColor = null;

					// Text size and typeface are reapplied so the Paint matches the new style.
					InitPaint();
				}
			}
		}

		public string Name { get; set; }

		public ListCellAnchor Anchor { get; set; }

		private AColor? _backColor;
		protected AColor BackColor { 
			get {
				// The Android color is built from the style's integer once and reused until Style
				// is assigned again.
				if (!_backColor.HasValue) {
					_backColor = new AColor(Style.BackColor);
				}
				return _backColor.Value;
			}
			set {
				if (!_backColor.HasValue || _backColor.Value != value) {
					_backColor = value;
				}
			} 
		}
		private AColor? _foreColor;
		protected AColor ForeColor { 
			get {
				if (!_foreColor.HasValue) {
					_foreColor = new AColor(Style.ForeColor);
				}
				return _foreColor.Value;
			}
			set {
				if (!_foreColor.HasValue || _foreColor.Value != value) {
					_foreColor = value;
				}
			}
		}


		private AColor? _selectedForeColor;
		static private AColor? cachedSelectedForeColor; //cache between cells
		protected virtual AColor SelectedForeColor { 
			get {
				// Each cell keeps its own value; only the theme default is shared through the
				// static cache.
				if (!_selectedForeColor.HasValue) {
					// A SelectedForeColor of 0 in the style means "use the theme's inverse primary
					// text color". That color is read once per process and then shared.
					if (Style.SelectedForeColor == 0) {
						if (!cachedSelectedForeColor.HasValue)
							cachedSelectedForeColor = new AColor(ThemeHelper.GetThemeTextColorPrimaryInverse(Context));
						_selectedForeColor = cachedSelectedForeColor;
					} else {
						_selectedForeColor = new AColor(Style.SelectedForeColor);
					}							
				}
				return _selectedForeColor.Value;
			}
			set {
				if (!_selectedForeColor.HasValue || _selectedForeColor.Value != value) {
					_selectedForeColor = value;
				}
			}
		}

		private AColor? _borderColor;
		protected AColor BorderColor {
			get {
				if (!_borderColor.HasValue) {
					_borderColor = new AColor(Style.BorderColor);
				}
				return _borderColor.Value;
			}
			set {
				if (!_borderColor.HasValue || _borderColor.Value != value) {
					_borderColor = value;
				}
			}
		}

		protected object GetValue(object data) {
			// A constant source returns ConstantData even when data is null. For the column
			// sources, null data yields null.
			if (CellSource.SourceType == CellSourceType.Constant)
				return CellSource.ConstantData;
			if (data != null) {
				if (CellSource.SourceType == CellSourceType.ColumnName)
					return GetValue(data, CellSource.ColumnName);
				if (CellSource.SourceType == CellSourceType.ColumnIndex)
					return GetValue(data, CellSource.ColumnIndex);
			}
			return null;
		}
		protected object GetValue(object data, string propertyName)
		{
			// With no property name, the item's own ToString() is the value.
			if (propertyName == null)
				return data.ToString();
			// The cached descriptor is reused only when the name matches and its PropertyType
			// equals data's runtime type. Otherwise the descriptor is fetched again from
			// TypeDescriptor. An unknown name leaves it null, and the result is then null.
			if (_propertyDescriptor == null || _propertyName != propertyName || _propertyDescriptor.PropertyType != data.GetType()) {
				_propertyName = propertyName;
				_propertyDescriptor = TypeDescriptor.GetProperties(data)[_propertyName];
			}
			if (_propertyDescriptor != null)
				return _propertyDescriptor.GetValue(data);
			return null;
		}
		protected object GetValue(object data, int propertyIndex)
		{
			var list = data as System.Collections.IList;
			// An IList row is indexed directly; any other object is read by the position of its
			// property in its TypeDescriptor property collection.
			if (list != null) {
				return list[propertyIndex];
			}

			// For index lookups the cache key is the index written as a string, for example "2".
			// The name and index overloads share this cache.
			if (_propertyDescriptor == null || _propertyName != propertyIndex.ToString()) {
				_propertyName = propertyIndex.ToString();
				_propertyDescriptor = TypeDescriptor.GetProperties(data)[propertyIndex];
			}
			if (_propertyDescriptor != null)
				return _propertyDescriptor.GetValue(data);
			return null;
		}

		internal void SetValue(object data, object value) {
			// A null row, or a constant source, writes nothing.
			if (data != null) {
				if (CellSource.SourceType == CellSourceType.ColumnName)
					SetValue(data, CellSource.ColumnName, value);
				else if (CellSource.SourceType == CellSourceType.ColumnIndex)
					SetValue(data, CellSource.ColumnIndex, value);
			}
		}
		private void SetValue(object data, string propertyName, object value) {
			if (propertyName == null) return;
			// The descriptor cache is refreshed under the same condition as when reading by name,
			// and the write then goes through the shared static helper.
			if (_propertyDescriptor == null || _propertyName != propertyName || _propertyDescriptor.PropertyType != data.GetType()) {
				_propertyName = propertyName;
				_propertyDescriptor = TypeDescriptor.GetProperties(data)[_propertyName];
			}
			SetValue(data, value, _propertyDescriptor);
		}

		private void SetValue(object data, int propertyIndex, object value) {
			System.Collections.IList list = data as System.Collections.IList;
			if (list != null) {
				list[propertyIndex] = value;
			} else {
				if (_propertyDescriptor == null || _propertyName != propertyIndex.ToString()) {
					_propertyName = propertyIndex.ToString();
					_propertyDescriptor = TypeDescriptor.GetProperties(data)[propertyIndex];
				}
				SetValue(data, value, _propertyDescriptor);
			}
		}

		private static void SetValue(object data, object value, PropertyDescriptor pd) {
			if (pd != null) {
				// First the value is converted to the property type. If that or the write throws,
				// IConvertible.ToType with the current culture is tried. If that also fails, the
				// error is swallowed and the property keeps its old value.
				try {
					pd.SetValue(data, ConvertType(value, pd.PropertyType));
				} catch (Exception) {
					try {
						IConvertible convertible = value as IConvertible;
						if (convertible != null)
							pd.SetValue(data, convertible.ToType(pd.PropertyType, System.Globalization.CultureInfo.CurrentCulture));
					} catch (Exception) {
					} 
				}
			}
		}

		private static object ConvertType(object value, Type type) {
			if (value == null)
				return null;
			// For an int? property the conversion targets int. A value that already has the target
			// type is returned as it is.
			if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
				type = Nullable.GetUnderlyingType(type);
			if (type == value.GetType())
				return value;
			try {
				// Conversion is tried with the current culture first and falls back to the
				// invariant culture if that throws. For example, the string "12" becomes 12 for an
				// int property.
				return Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentCulture);  
			} catch {
				return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Forces the next read or write to look up its PropertyDescriptor again.
		/// </summary>
		internal void ClearCache() {
			_propertyDescriptor = null;
			_propertyName = null;
		}

		public virtual Cell Clone()
		{
			return new Cell(this);
		}

		private void InitPaint()
		{
			if (_paint == null) {
				_paint = new Android.Graphics.Paint();
				_paint.AntiAlias = true;
				_paint.SubpixelText = true;
			}

			_paint.TextSize = Style.FontSize;
			Android.Graphics.Typeface typeface = GetTypeface();
			_paint.SetTypeface(typeface);
		}

		/// <summary>
		/// These static typefaces are created on first use and then shared by every cell.
		/// </summary>
		static Android.Graphics.Typeface NormalTypeface { get; set; }
		static Android.Graphics.Typeface BoldTypeface { get; set; }
		static Android.Graphics.Typeface ItalicTypeface { get; set; }

		protected virtual Android.Graphics.Typeface GetTypeface()
		{
			// Any FontStyle other than Bold or Italic, including Regular, uses the normal
			// typeface.
			switch (_style.FontStyle) {
				case FontStyle.Bold:
					if (BoldTypeface == null) {
						BoldTypeface = Android.Graphics.Typeface.DefaultFromStyle(Android.Graphics.TypefaceStyle.Bold);
					}
					return BoldTypeface;
				case FontStyle.Italic:
					if (ItalicTypeface == null) {
						ItalicTypeface = Android.Graphics.Typeface.DefaultFromStyle(Android.Graphics.TypefaceStyle.Italic);
					}
					return ItalicTypeface;
				default:
					if (NormalTypeface == null) {
						NormalTypeface = Android.Graphics.Typeface.DefaultFromStyle(Android.Graphics.TypefaceStyle.Normal);
					}
					return NormalTypeface;
			}
		}

		public virtual int RequiredHeight(DataSourceItem data, int parentWidth)
		{
			return Bounds.Height;
		}

		protected Rectangle AlignVertically(Rectangle rect, int contentHeight)
		{
			// Example: with rect height 40 and content 20, Center moves Y down 10 and Far moves it
			// down 20. Near leaves Y alone. In every case the height becomes 20.
			if (_style.VerticalAlignment == ContentAlignment.Center) {
				rect.Y += (rect.Height - contentHeight) / 2;
			} else if (_style.VerticalAlignment == ContentAlignment.Far) {
				rect.Y += rect.Height - contentHeight;
			}
			rect.Height = contentHeight;
			return rect;
		}

		/// <summary>
		/// Near maps to Left, Center to Center and Far to Right.
		/// </summary>
		protected Android.Graphics.Paint.Align GetTextAlignment()
		{
			if (_style.HorizontalAlignment == ContentAlignment.Center) {
				return Android.Graphics.Paint.Align.Center;
			}
			if (_style.HorizontalAlignment == ContentAlignment.Far) {
				return Android.Graphics.Paint.Align.Right;
			}
			return Android.Graphics.Paint.Align.Left;
		}

		private int _anchorLeft, _anchorRight, _anchorTop, _anchorBottom;
		/// <summary>
		/// Records distances from the anchored edges for later use by AdjustBounds: the distance to
		/// the near edge, and dim minus the far edge. Example: with dim 100, top 10 and bottom 90,
		/// Top|Bottom gives _anchorTop 10 and _anchorBottom 10. An edge that is not anchored is set
		/// to -1.
		/// </summary>
		internal void ComputeAnchorOffsets(int dim, bool vertical)
		{
			ListCellAnchor anchor = Anchor;
			if (vertical) {
				_anchorTop = _anchorBottom = -1;
				if ((anchor & ListCellAnchor.Top) == ListCellAnchor.Top) {
					_anchorTop = Bounds.Top;
				}
				if ((anchor & ListCellAnchor.Bottom) == ListCellAnchor.Bottom) {
					_anchorBottom = dim - Bounds.Bottom;
				}
			} else {
				_anchorLeft = _anchorRight = -1;
				if ((anchor & ListCellAnchor.Left) == ListCellAnchor.Left) {
					_anchorLeft = Bounds.Left;
				}
				if ((anchor & ListCellAnchor.Right) == ListCellAnchor.Right) {
					_anchorRight = dim - Bounds.Right;
				}
			}
		}

		internal void AdjustBounds(int newDim, bool vertical)
		{
			ListCellAnchor anchor = Anchor;
			// With Top|Bottom, the cell stretches: for newDim 150 from the example, Y becomes 10
			// and Height becomes 150-10-10=130. With Bottom only, it moves instead: Y becomes
			// 150-10-80=60. Offsets below 0 were never computed and are skipped.
			if (vertical) {
				if ((anchor & ListCellAnchor.Top) == ListCellAnchor.Top) {
					if (_anchorTop >= 0) {
						var rect = Bounds;
						rect.Y = _anchorTop;
						Bounds = rect;
					}
				}
				if ((anchor & ListCellAnchor.Bottom) == ListCellAnchor.Bottom) {
					if (_anchorBottom >= 0) {
						var rect = Bounds;
						if ((anchor & ListCellAnchor.Top) == ListCellAnchor.Top) {
							rect.Height = newDim - _anchorBottom - rect.Top;
							Bounds = rect;
						} else {
							rect.Y = newDim - _anchorBottom - rect.Height;
							Bounds = rect;
						}
					}
				}
			} else {
				if ((anchor & ListCellAnchor.Left) == ListCellAnchor.Left) {
					if (_anchorLeft >= 0) {
						var rect = Bounds;
						rect.X = _anchorLeft;
						Bounds = rect;
					}
				}
				if ((anchor & ListCellAnchor.Right) == ListCellAnchor.Right) {
					if (_anchorRight >= 0) {
						var rect = Bounds;
						if ((anchor & ListCellAnchor.Left) == ListCellAnchor.Left) {
							rect.Width = newDim - _anchorRight - rect.Left;
							Bounds = rect;
						} else {
							rect.X = newDim - _anchorRight - rect.Width;
							Bounds = rect;
						}
					}
				}
			}
		}

		public virtual void Draw(Android.Graphics.Canvas canvas, Rectangle parentBounds, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			Rectangle frame = Bounds;
			// A negative width means the cell stretches to the parent's right edge. With parent
			// width 300 and left 20, the width becomes 280.
			if (frame.Width < 0) {
				frame.Width = parentBounds.Width - frame.Left;
			}

			int h;
			// A height measured for this cell instance and stored on the row, keyed by
			// GetHashCode(), replaces the fixed Bounds height.
			if (data.AutoHeightCellsHeights.TryGetValue(GetHashCode(), out h)) {
				frame.Height = h;
			}

			DrawBackground(canvas, frame, data, selected, paint);
			// The border is drawn before the content and shrinks the frame by reference, so the
			// content is painted inside the border lines.
			DrawBorder(canvas, ref frame, data, selected, paint);
			DrawContent(canvas, frame, data, selected, paint);
		}

		protected virtual void DrawBackground(Android.Graphics.Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			// A fully transparent color, which is the default, skips the fill entirely.
			if (BackColor.A != 0) {
				paint.Color = BackColor;
				canvas.DrawRect(frame.Left, frame.Top, frame.Right, frame.Bottom, paint);
			}
		}

		protected virtual void DrawBorder(Android.Graphics.Canvas canvas, ref Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
			AColor borderColor = BorderColor;
			ListCellBorder border = Style.Border;
			// Lines are drawn at half-pixel offsets so a 1-pixel stroke lands on whole pixels.
			// Each drawn side takes 1 pixel off the frame: a 0,0,100x40 frame with All becomes
			// 1,1,98x38. The paint's previous style is restored afterwards.
			if (borderColor.A != 0 && (border & ListCellBorder.All) != ListCellBorder.None) {
				Rectangle f = frame;

				var oldStyle = paint.GetStyle();
				paint.SetStyle(Android.Graphics.Paint.Style.Stroke);

				paint.Color = borderColor;
				if ((border & ListCellBorder.Top) == ListCellBorder.Top) {
					canvas.DrawLine(f.Left + 0.5f, f.Top + 0.5f, f.Right - 0.5f, f.Top + 0.5f, paint);
					frame.Y += 1;
					frame.Height -= 1;
				}
				if ((border & ListCellBorder.Right) == ListCellBorder.Right) {
					canvas.DrawLine(f.Right - 0.5f, f.Top + 0.5f, f.Right - 0.5f, f.Bottom - 0.5f, paint);
					frame.Width -= 1;
				}
				if ((border & ListCellBorder.Bottom) == ListCellBorder.Bottom) {
					canvas.DrawLine(f.Right - 0.5f, f.Bottom - 0.5f, f.Left + 0.5f, f.Bottom - 0.5f, paint);
					frame.Height -= 1;
				}
				if ((border & ListCellBorder.Left) == ListCellBorder.Left) {
					canvas.DrawLine(f.Left + 0.5f, f.Bottom - 1, f.Left + 0.5f, f.Top + 1, paint);
					frame.X += 1;
					frame.Width -= 1;
				}

				paint.SetStyle(oldStyle);
			}
		}
		protected virtual void DrawContent(Android.Graphics.Canvas canvas, Rectangle frame, DataSourceItem data, bool selected, Android.Graphics.Paint paint)
		{
		}


		/// <summary>
		/// The base cell has no click data and returns null.
		/// </summary>
		public virtual object GetCellClickData(int x, int y, RectangleF parentBounds, DataSourceItem data)
		{
			return null;
		}


	}
}
