using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Drawing.Imaging
{
	///<summary>
	///Struct containing image primitives for normal image drawing.
	///</summary>
	internal struct NormalImagePrimitives : IImagePrimitives
	{
		/// <summary>
		/// Source image and destination Graphics are held by reference; this struct does not
		/// dispose them.
		/// </summary>
		private Graphics m_graphics;
		private Image m_image;

		///<summary>
		///Constructor
		///</summary>
		///<param name="graphics">Object implementing Graphics for destination image</param>
		///<param name="image">Source image</param>
		public NormalImagePrimitives(Graphics graphics, Image image)
		{
			m_graphics= graphics;
			m_image = image;
		}

		/// <summary>
		/// Copies r at 1:1 pixel size to the destination point, with no scaling.
		/// </summary>
		public void Copy(int dstX, int dstY, Rectangle r)
		{
			m_graphics.DrawImage(m_image, new Rectangle(dstX, dstY, r.Width, r.Height), r, GraphicsUnit.Pixel);
		}

		public void Copy(Rectangle destRect, Rectangle srcRect)
		{
			m_graphics.DrawImage(m_image, destRect, srcRect, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Only a Bitmap can give its pixel colour; for any other image nothing is drawn.
		/// </summary>
		public void Fill(Rectangle r, int imgX, int imgY)
		{
			if (m_image is Bitmap)
				Fill(r, ((Bitmap)m_image).GetPixel(imgX, imgY));
		}

		///<summary>
		///Draws color in given rectangle
		///</summary>
		///<param name="r">Rectangle to which color will be drawn</param>
		///<param name="col">The color</param>
		public void Fill(Rectangle r, Color col)
		{
			// The brush is disposed right after the fill.
			using (SolidBrush sb = new SolidBrush(col))
				m_graphics.FillRectangle(sb, r);
		}
	}

	///<summary>
	///Struct containing image primitives with attributes for normal image drawing.
	///</summary>
	internal struct NormaiAttrImagePrimitives : IImagePrimitives
	{
		private Graphics m_graphics;
		private Image m_image;
		/// <summary>
		/// Applied to every Copy, so colour keys or colour matrices affect all copied areas.
		/// </summary>
		private ImageAttributes m_imageAttr;

		///<summary>
		///Constructor
		///</summary>
		///<param name="graphics">Object implementing Graphics for destination image</param>
		///<param name="image">Source image</param>
		///<param name="imageAttr">Attributes of image drawing, i.e. color keys etc.</param>
		public NormaiAttrImagePrimitives(Graphics graphics, Image image, ImageAttributes imageAttr)
		{
			m_graphics= graphics;
			m_image = image;
			m_imageAttr = imageAttr;
		}

		///<summary>
		///Copies area of image in source rectangle to area in destination rectangle
		///</summary>
		///<param name="dstX">X of destination point</param>
		///<param name="dstY">Y of destination point</param>
		///<param name="r">Source rectangle</param>
		public void Copy(int dstX, int dstY, Rectangle r)
		{
			m_graphics.DrawImage(m_image,
				new Rectangle(dstX, dstY, r.Width, r.Height),
				r.X, r.Y, r.Width, r.Height,
				GraphicsUnit.Pixel, m_imageAttr);
		}

		///<summary>
		///Copies area of image in source rectangle to area in destination rectangle
		///</summary>
		///<param name="destRect">Destination rectangle</param>
		///<param name="srcRect">Source rectangle</param>
		public void Copy(Rectangle destRect, Rectangle srcRect)
		{
			m_graphics.DrawImage(m_image, destRect , 
				srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height,
				GraphicsUnit.Pixel, m_imageAttr);
		}

		///<summary>
		///Fills given rectangle with the color of image at specified coordinates
		///</summary>
		///<param name="r">Destination rectangle</param>
		///<param name="imgX">X coordinate</param>
		///<param name="imgY">Y coordinate</param>
		public void Fill(Rectangle r, int imgX, int imgY)
		{
			// Reads the raw pixel, so the image attributes are not applied to this fill colour.
			if (m_image is Bitmap)
				Fill(r, ((Bitmap)m_image).GetPixel(imgX, imgY));
		}

		///<summary>
		///Draws given Color to given rectangle
		///</summary>
		///<param name="r">Destination rectangle</param>
		///<param name="col">Color of destination rectangle</param>
		public void Fill(Rectangle r, Color col)
		{
			using (SolidBrush sb = new SolidBrush(col))
				m_graphics.FillRectangle(sb, r);
		}
	}
}
