using System.Drawing;

namespace Renvaren.Controls.Calendar
{
	/// <summary>
	/// Attributes defining how the Appointments will look.
	/// </summary>
	public class AppointmentDrawingAttributes
	{
		/// <summary>
		/// Creates appointment drawing attributes. Sets default values.
		/// </summary>
		public AppointmentDrawingAttributes()
		{
			// -1 means no explicit size has been chosen.
			this.TextSize = -1;
			this.TextColor = Android.Graphics.Color.Black.ToArgb();
			// Alpha 192 makes the bar partly transparent, so what lies underneath shows through.
			this.BackgroundColor = (int)Android.Graphics.Color.Argb(192, 188, 215, 254);
			this.BorderColor = Android.Graphics.Color.DarkGray.ToArgb();
			this.TextShadowColor = Android.Graphics.Color.White.ToArgb();
			this.SelectedTextColor = Android.Graphics.Color.White.ToArgb();
			this.SelectedBackgroundColor = (int)Android.Graphics.Color.Argb(192, 61, 88, 127);
			this.SelectedBorderColor = Android.Graphics.Color.DarkGray.ToArgb();
			this.SelectedTextShadowColor = Android.Graphics.Color.Black.ToArgb();
			Flat = false;
			DrawInnerBorder = true;
			RoundedCorners = true;
			BoldText = false;
		}

		/// <summary>
		/// Creates a copy of appointment drawing attributes.
		/// </summary>
		/// <returns>Copy of this instance.</returns>
		public AppointmentDrawingAttributes Clone()
		{
			// The new instance starts with the defaults, and each property is then overwritten; a
			// property added later must also be copied here, or the clone silently keeps the
			// default.
			AppointmentDrawingAttributes c = new AppointmentDrawingAttributes();
			c.TextSize = this.TextSize;
			c.TextColor = this.TextColor;
			c.BackgroundColor = this.BackgroundColor;
			c.BorderColor = this.BorderColor;
			c.TextShadowColor = this.TextShadowColor;
			c.SelectedTextColor = this.SelectedTextColor;
			c.SelectedBackgroundColor = this.SelectedBackgroundColor;
			c.SelectedBorderColor = this.SelectedBorderColor;
			c.SelectedTextShadowColor = this.SelectedTextShadowColor;
			c.Flat = this.Flat;
			c.DrawInnerBorder = this.DrawInnerBorder;
			c.RoundedCorners = this.RoundedCorners;
			c.BoldText = this.BoldText;
			return c;
		}

		/// <summary>
		/// Gets or sets the size of the appointment text.
		/// </summary>
		public float TextSize { get; set; }

		/// <summary>
		/// Gets or sets the color of the appointment text.
		/// </summary>
		public int TextColor { get; set; }

		/// <summary>
		/// Gets or sets the background color of the appointment.
		/// </summary>
		public int  BackgroundColor  { get; set; }

		/// <summary>
		/// Gets or sets the color of the appointment border.
		/// </summary>
		public int  BorderColor  { get; set; }

		/// <summary>
		/// Gets or sets the color of the appointment text shadow.
		/// </summary>
		public int TextShadowColor { get; set; }
		
		/// <summary>
		/// Gets or sets the color of the appointment text if appointment is selected.
		/// </summary>
		public int  SelectedTextColor { get; set; }

		/// <summary>
		/// Gets or sets the background color of the selected appointment.
		/// </summary>
		public int SelectedBackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the appointment border if appointment is selected.
		/// </summary>
		public int SelectedBorderColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the appointment text shadow if appointment is selected.
		/// </summary>
		public int SelectedTextShadowColor { get; set; }

		/// <summary>
		/// Gets or sets the value indicating if appointment bar should be drawn in 3D.
		/// </summary>
		public bool Flat { get; set; }

		/// <summary>
		/// Gets or sets the value indicating whether bar inner border should be drawn in 3D.
		/// </summary>
		public bool DrawInnerBorder { get; set; }

		/// <summary>
		/// Gets or sets the value indicating if corners should be rounded.
		/// </summary>
		public bool RoundedCorners { get; set; }	
				
		/// <summary>
		/// Gets or sets the value indicating if bold text should be drawn.
		/// </summary>
		public bool  BoldText  { get; set; }
	}
}
