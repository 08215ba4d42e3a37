using System;
using System.ComponentModel;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Colours of a gradient fill: a start and an end colour and up to two middle colours placed at
	/// a percentage of the filled length. A middle colour left Transparent is not used.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GradientColor
	{
		private Color m_startColor = Color.Transparent;
		private Color m_endColor = Color.Transparent;
		private Color m_middleColor1 = Color.Transparent;
		private Color m_middleColor2 = Color.Transparent;
		private int m_middleColor1Offset;
		private int m_middleColor2Offset;
		private FillDirection m_fillDirection;

		/// <summary>
		/// An empty gradient: no fill direction and transparent colours, so it draws nothing.
		/// </summary>
		public GradientColor()
			: this(FillDirection.None)
		{
		}

		/// <summary>
		/// A gradient in the given direction whose colours are set afterwards.
		/// </summary>
		public GradientColor(FillDirection fillDirection)
		{
			m_fillDirection = fillDirection;
		}

		/// <summary>
		/// A Vista-like gradient made from one colour: a light first half that breaks in the middle
		/// into the colour itself.
		/// </summary>
		public GradientColor(Color color, FillDirection fillDirection)
			: this(Blend(color, Color.White, 0.7f), Blend(color, Color.White, 0.4f), color, Blend(color, Color.White, 0.25f), fillDirection)
		{
		}

		/// <summary>
		/// A four-colour gradient: start to first middle colour over the first half, second middle
		/// colour to end over the second half.
		/// </summary>
		public GradientColor(Color startColor, Color middleColor1, Color middleColor2, Color endColor, FillDirection fillDirection)
		{
			m_startColor = startColor;
			m_middleColor1 = middleColor1;
			m_middleColor2 = middleColor2;
			m_endColor = endColor;
			m_middleColor1Offset = 50;
			m_middleColor2Offset = 50;
			m_fillDirection = fillDirection;
		}

		/// <summary>
		/// Colour at the start of the fill.
		/// </summary>
		public Color StartColor
		{
			get { return m_startColor; }
			set { m_startColor = value; }
		}

		/// <summary>
		/// Colour at the end of the fill.
		/// </summary>
		public Color EndColor
		{
			get { return m_endColor; }
			set { m_endColor = value; }
		}

		/// <summary>
		/// First middle colour; Transparent when not used.
		/// </summary>
		public Color MiddleColor1
		{
			get { return m_middleColor1; }
			set { m_middleColor1 = value; }
		}

		/// <summary>
		/// Second middle colour; Transparent when not used.
		/// </summary>
		public Color MiddleColor2
		{
			get { return m_middleColor2; }
			set { m_middleColor2 = value; }
		}

		/// <summary>
		/// Position of the first middle colour in percent of the filled length (0-100).
		/// </summary>
		public int MiddleColor1Offset
		{
			get { return m_middleColor1Offset; }
			set { m_middleColor1Offset = Math.Max(0, Math.Min(100, value)); }
		}

		/// <summary>
		/// Position of the second middle colour in percent of the filled length (0-100).
		/// </summary>
		public int MiddleColor2Offset
		{
			get { return m_middleColor2Offset; }
			set { m_middleColor2Offset = Math.Max(0, Math.Min(100, value)); }
		}

		/// <summary>
		/// Direction of the fill; None draws nothing.
		/// </summary>
		public FillDirection FillDirection
		{
			get { return m_fillDirection; }
			set { m_fillDirection = value; }
		}

		/// <summary>
		/// True when the gradient has a direction and an end colour, so drawing it paints something.
		/// </summary>
		[Browsable(false)]
		public bool IsVisible
		{
			get { return m_fillDirection != FillDirection.None && m_endColor != Color.Transparent; }
		}

		/// <summary>
		/// Fills the rectangle with the gradient.
		/// </summary>
		public void Draw(Graphics gr, Rectangle rect)
		{
			if (m_fillDirection == FillDirection.None || rect.Width <= 0 || rect.Height <= 0)
			{
				return;
			}
			GraphicsEx.DrawGradient(gr, this, rect);
		}

		public override string ToString()
		{
			return m_startColor.Name + "; " + m_endColor.Name + "; " + m_fillDirection;
		}

		private static Color Blend(Color color, Color with, float amount)
		{
			return Color.FromArgb(
				(int)(color.R + (with.R - color.R) * amount),
				(int)(color.G + (with.G - color.G) * amount),
				(int)(color.B + (with.B - color.B) * amount));
		}
	}
}
