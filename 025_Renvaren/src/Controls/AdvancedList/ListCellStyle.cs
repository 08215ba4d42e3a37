using Android.Content;
using Android.Graphics;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Style that defines how list cells are drawn.
	/// </summary>
	public class ListCellStyle
	{
		/// <summary>
		/// Creates new instance of ListCellStyle
		/// </summary>
		public ListCellStyle()
		{
		}

		/// <summary>
		/// Gets or sets the name of this style.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the size of the font drawn by cells with this style.
		/// </summary>
		public float FontSize { get; set; }

		/// <summary>
		/// Gets or sets the font style of the text.
		/// </summary>
		public FontStyle FontStyle { get; set; }

		/// <summary>
		/// Gets or sets the text color.
		/// </summary>
		public int ForeColor { get; set; }

		/// <summary>
		/// Gets or sets the text color for selected state.
		/// </summary>
		public int SelectedForeColor { get; set; }

		/// <summary>
		/// Gets or sets the background color of the cell.
		/// </summary>
		public int BackColor { get; set; }

		/// <summary>
		/// Gets or sets the horizontal aligment of the content.
		/// </summary>
		public ContentAlignment HorizontalAlignment { get; set; }

		/// <summary>
		/// Gets or sets the vertical aligment of the content.
		/// </summary>
		public ContentAlignment VerticalAlignment { get; set; }

		/// <summary>
		/// Gets or sets the string used to as format specifier for the value in the cell.
		/// </summary>
		public string FormatString { get; set; }

		/// <summary>
		/// Gets or sets the value indicating whether cells with this style require full content accessibility.
		/// </summary>
		public bool AutoHeight { get; set; }

		/// <summary>
		/// Gets or sets the style of cell's border.
		/// </summary>
		public ListCellBorder Border { get; set; }

		/// <summary>
		/// Gets or sets the color of cell's border.
		/// </summary>
		public int BorderColor { get; set; }

		/// <summary>
		/// Creates a shallow copy of this style.
		/// </summary>
		/// <returns>Copy of this style</returns>
		public ListCellStyle Clone()
		{
			// MemberwiseClone copies every property value; all of them are strings, numbers or
			// enums, so the copy can be changed on its own.
			return (ListCellStyle)this.MemberwiseClone();
		}		
    }
}
