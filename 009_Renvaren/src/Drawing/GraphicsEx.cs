using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using Renvaren.Drawing.Imaging;

namespace Renvaren.Drawing
{
    /// <summary>
    /// The GraphicsEx utility class include extended functions for graphics drawing (it is primarily addition to System.Drawing.Graphics class).
    /// </summary>
	public static class GraphicsEx
    {
        #region fields

        private static Size m_currentDpi = Size.Empty;

        #endregion fields

        #region delegates

        /// <summary>
        /// Delegate used to draw a single line of text.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="line">Text of the line.</param>
        /// <param name="font">Font that defines the text format of the line.</param>
        /// <param name="brush">Brush that determines the color and texture of the drawn text.</param>
        /// <param name="x">The x-coordinate of the line.</param>
        /// <param name="y">The y-coordinate of the line.</param>
        /// <param name="width">The width of the line.</param>
        /// <param name="height">The height of the line.</param>
        /// <param name="textIndex">Index of the line start in the whole text.</param>
        public delegate void DrawTextLine(Graphics gr, string line, Font font, Brush brush, float x, float y, float width, float height, int textIndex);

        #endregion delegates

        #region properties

        /// <summary>
        /// Gets the current system DPI setting.
        /// </summary>
        public static Size CurrentDpi
        {
            get
            {
                // The DPI is read once and cached for the process. Size.Empty is the marker for
                // "not yet read", so a device that reports 0x0 would be queried again on every
                // access.
                if (m_currentDpi.IsEmpty)
                {
                    try
                    {
                        // A memory DC compatible with the screen is created only to ask for
                        // logical pixels per inch, and it is deleted straight after.
                        IntPtr hdc = DrawHelper.CreateCompatibleDC(IntPtr.Zero);
                        if (hdc != IntPtr.Zero)
                        {
                            int width = DrawHelper.GetDeviceCaps(hdc, (int)DrawHelper.DeviceCap.LOGPIXELSX);
                            int height = DrawHelper.GetDeviceCaps(hdc, (int)DrawHelper.DeviceCap.LOGPIXELSY);
                            DrawHelper.DeleteDC(hdc);
                            m_currentDpi = new Size(width, height);
                        }
                        else
                        {
                            // 96 DPI is used as the fallback when no DC can be created or the
                            // query throws.
                            m_currentDpi = new Size(96, 96);
                        }
                    }
                    catch
                    {
                        m_currentDpi = new Size(96, 96);
                    }
                }
                return m_currentDpi;
            }
        }

        /// <summary>
        /// Default radius of rounded corner.
        /// </summary>
        public static int DefaultRoundedCornerRadius = 6;

        /// <summary>
        /// Setting this property to true will improve performance of the DrawImageEx method overloads,
        /// but prevent support for transparency and stretching.
        /// </summary>
        public static bool DrawFastStretchImage { get; set; }

        #endregion properties

        #region Graphics extensions

        #region DrawImage extensions

        /// <summary>
        /// Draws the image into the rectangle; with autoTransparent, the colour of a bitmap's top left
        /// pixel is drawn transparent.
        /// </summary>
        public static void DrawImageAutoTransparent(this Graphics gr, Image image, Rectangle destRect, bool autoTransparent)
        {
            Bitmap bitmap = image as Bitmap;
            if (autoTransparent && bitmap != null)
            {
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    Color key = bitmap.GetPixel(0, 0);
                    attributes.SetColorKey(key, key);
                    gr.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            else
            {
                gr.DrawImage(image, destRect);
            }
        }

        /// <summary>
        /// The DrawImageEx method draws a specified image using its original size and the location specified.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
        public static void DrawImageEx(this Graphics gr, Image image, int x, int y)
        {
            GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), null);
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        public static void DrawImageEx(this Graphics gr, Image image, Rectangle destRect, Rectangle srcRect)
        {
            GraphicsEx.DrawImageEx(gr, image, destRect, srcRect, null);
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        public static void DrawImageEx(this Graphics gr, Image image, int x, int y, Rectangle srcRect)
        {
            GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, srcRect.Width, srcRect.Height), srcRect, null);
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcX">The x-coordinate of the upper-left corner of the portion of the srcImage object to draw.</param>
        /// <param name="srcY">The y-coordinate of the upper-left corner of the portion of the srcImage object to draw.</param>
        /// <param name="srcWidth">The width of the portion of the srcImage object to draw.</param>
        /// <param name="srcHeight">The height of the portion of the srcImage object to draw.</param>
        /// <param name="imageAttr">The ImageAttributes object that specifies recoloring and gamma information for the destImage. </param>
        public static void DrawImageEx(this Graphics gr, Image image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, ImageAttributes imageAttr)
        {
            GraphicsEx.DrawImageEx(gr, image, destRect, new Rectangle(srcX, srcY, srcWidth, srcHeight), imageAttr);
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        /// <param name="imageAttr">The ImageAttributes object that specifies recoloring and gamma information for the destImage. </param>
        public static void DrawImageEx(this Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
        {
            DrawHelper.DrawImage(gr, image, destRect, srcRect, imageAttr);
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="dstImage">Virtual Image bitmap to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        /// <param name="imageAttr">The ImageAttributes object that specifies recoloring and gamma information for the destImage. </param>
        public static void DrawImageEx(VirtualBitmap dstImage, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
        {
            DrawHelper.DrawImage(dstImage, image, destRect, srcRect, imageAttr);
        }


        /// <summary>
        /// Tiled image from specified position.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="clipRectangle">Source rectangle</param>
        /// <param name="repeatBlockSize">Size of image block to repeat.</param>
        /// <param name="repeatCenter">Block center.</param>
        /// <param name="imageAttr">The ImageAttributes object that specifies recoloring and gamma information for the destImage. </param>
        public static void DrawImage(this Graphics gr, System.Drawing.Image image, Rectangle destRect, Rectangle clipRectangle, Size repeatBlockSize, Point repeatCenter, ImageAttributes imageAttr)
        {
            DrawHelper.DrawImage(gr, image, destRect, clipRectangle, repeatBlockSize, repeatCenter, imageAttr);
        }

        /// <summary>
        /// The DrawImageEx method draws a specified image using its original size and the location specified.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="opacity">Opacity value (0-255) </param>
        public static void DrawImageEx(this Graphics gr, Image image, int x, int y, int opacity)
        {
            GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), opacity);
        }


        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// Unlike Graphics.DrawImage this functions supports transparency using ImageAttributes parameter.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        /// <param name="opacity">Opacity value (0-255) </param>
        public static void DrawImageEx(this Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, int opacity)
        {
            DrawHelper.DrawImage(gr, image, destRect, srcRect, opacity);
        }

        #endregion DrawImage extensions

        #region gradients and filled shapes

        /// <summary>
        /// Draw gradient background to Graphics class instance.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw gradient.</param>
        /// <param name="gradientColor">GradientColor class instance.</param>
        /// <param name="destRect"></param>
        public static void DrawGradient(this Graphics gr, GradientColor gradientColor, Rectangle destRect)
        {
            DrawHelper.DrawGradient(gr, gradientColor, destRect);
        }

        /// <summary>
        /// Draw gradient background to Graphics class instance as a portion from a bigger gradient
        /// specified by GradientColor class instance.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw gradient.</param>
        /// <param name="gradientColor">GradientColor class instance.</param>
        /// <param name="destRect"></param>
        /// <param name="srcRect"></param>
        public static void DrawGradient(this Graphics gr, GradientColor gradientColor, Rectangle destRect, Rectangle srcRect)
        {
            // Only the axis that matches the fill direction matters; if the portion already equals
            // the source on that axis, the gradient is drawn unchanged.
            if (gradientColor.FillDirection == FillDirection.Horizontal)
            {
                if (destRect.X != srcRect.X || destRect.Width != srcRect.Width)
                {
                    gradientColor = GetGradientPortion(gradientColor, destRect.X, srcRect.X, destRect.Width, srcRect.Width);
                }
            }
            else
            {
                if (destRect.Y != srcRect.Y || destRect.Height != srcRect.Height)
                {
                    gradientColor = GetGradientPortion(gradientColor, destRect.Y, srcRect.Y, destRect.Height, srcRect.Height);
                }
            }
            DrawHelper.DrawGradient(gr, gradientColor, destRect);

        }

        /// <summary>
        /// Simple method how to draw vista gradient (simulation).
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="color"></param>
        /// <param name="destRect"></param>
        public static void DrawVistaGradient(this Graphics gr, Color color, Rectangle destRect)
        {
            DrawVistaGradient(gr, color, destRect, FillDirection.Vertical);
        }

        /// <summary>
        /// Draw vista gradient (simulation).
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="color"></param>
        /// <param name="destRect"></param>
        /// <param name="fillDirection"></param>
        public static void DrawVistaGradient(this Graphics gr, Color color, Rectangle destRect, FillDirection fillDirection)
        {
            GradientColor vistaColor = new GradientColor(color, fillDirection);
            GraphicsEx.DrawGradient(gr, vistaColor, destRect);
        }

        /// <summary>
        /// Get GradientColor for specified part of bigger gradient.
        /// </summary>
        /// <param name="gradientColor"></param>
        /// <param name="destX"></param>
        /// <param name="srcX"></param>
        /// <param name="destWidth"></param>
        /// <param name="srcWidth"></param>
        /// <returns></returns>
        private static GradientColor GetGradientPortion(GradientColor gradientColor, int destX, int srcX, int destWidth, int srcWidth)
        {
            GradientColor portionColor = new GradientColor(gradientColor.FillDirection);
            Color middleColor1 = gradientColor.MiddleColor1;
            Color middleColor2 = gradientColor.MiddleColor2;
            int middleColor1Offset = gradientColor.MiddleColor1Offset;
            int middleColor2Offset = gradientColor.MiddleColor2Offset;
            // When only one middle color is set, it is copied into the other slot so both stops
            // refer to the same color and offset, and the segment logic below deals with a single
            // stop.
            if (middleColor1 != Color.Transparent || middleColor2 != Color.Transparent) //middle color only if valid
            {
                if (middleColor1 == Color.Transparent)
                {
                    middleColor1 = middleColor2;
                    middleColor1Offset = middleColor2Offset;
                }
                if (middleColor2 == Color.Transparent)
                {
                    middleColor2 = middleColor1;
                    middleColor2Offset = middleColor1Offset;
                }
            }
            // Middle-color positions are turned into pixels within the source span; with srcWidth
            // 200 and offset 30, midStart is 60. An unused stop is set to int.MinValue so the
            // comparisons below never pick it.
            int midStart = (middleColor1 != Color.Transparent) ? srcWidth * middleColor1Offset / 100 : int.MinValue;
            int midEnd = (middleColor2 != Color.Transparent) ? srcWidth * middleColor2Offset / 100 : int.MinValue;
            //set middle color
            int dox = destX - srcX;
            int dex = dox + destWidth;
            // A middle stop is carried over only when it falls strictly inside the portion, and
            // its offset is rescaled to the portion width; for dox 20, midStart 60 and destWidth
            // 80, the offset is 50.
            if (dox < midStart && dex > midStart)
            {
                portionColor.MiddleColor1 = middleColor1;
                portionColor.MiddleColor1Offset = (int)Math.Round((float)(midStart - dox) * 100 / (float)destWidth);
            }
            if (dox < midEnd && dex > midEnd)
            {
                portionColor.MiddleColor2 = middleColor2;
                portionColor.MiddleColor2Offset = (int)Math.Round((float)(midEnd - dox) * 100 / (float)destWidth);
            }
            //set begin color
            Color startColor = gradientColor.StartColor;
            int sox = srcX;
            // The start color is taken from the segment that contains dox, checking the later stop
            // first so the nearest stop on the left wins.
            if (midEnd >= 0 && dox >= midEnd)
            {
                startColor = middleColor2;
                sox += midEnd;
            }
            else if (midStart >= 0 && dox >= midStart)
            {
                startColor = middleColor1;
                sox += midStart;
            }
            Color endColor = gradientColor.EndColor;
            int sex = sox - srcX;
            if (dox < midStart)
            {
                endColor = middleColor1;
                sex = midStart;
            }
            else if (dox < midEnd)
            {
                endColor = middleColor2;
                sex = midEnd - sex;
            }
            else
            {
                sex = srcWidth - sex;
            }
            // offset is the fraction of the segment length that lies before the portion start, and
            // it is used to interpolate the start color of the portion.
            float offset = (float)(destX - sox) / (float)sex;
            portionColor.StartColor = GetGradientColor(startColor, endColor, offset);
            //set end color
            startColor = gradientColor.StartColor;
            sox = srcX;
            if (midEnd >= 0 && dex > midEnd)
            {
                startColor = middleColor2;
                sox += midEnd;
            }
            else if (midStart >= 0 && dex > midStart)
            {
                startColor = middleColor1;
                sox += midStart;
            }
            endColor = gradientColor.EndColor;
            // The end color is worked out the same way as the start color, but for the right edge
            // of the portion (dex).
            sex = sox - srcX;
            if (dex < midStart)
            {
                endColor = middleColor1;
                sex = midStart;
            }
            else if (dex < midEnd)
            {
                endColor = middleColor2;
                sex = midEnd - sex;
            }
            else
            {
                sex = srcWidth - sex;
            }
            offset = (float)(destX + destWidth - sox) / (float)sex;
            portionColor.EndColor = GetGradientColor(startColor, endColor, offset);
            return portionColor;
        }

        /// <summary>
        /// Simple method how to get color value in relation to another colors and offset.
        /// </summary>
        /// <param name="startColor"></param>
        /// <param name="endColor"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static Color GetGradientColor(Color startColor, Color endColor, float offset)
        {
            // Only RGB are interpolated; the result is always fully opaque, and the source alpha
            // values are dropped.
            int rMore = endColor.R - startColor.R;
            int gMore = endColor.G - startColor.G;
            int bMore = endColor.B - startColor.B;
            // The byte casts truncate; offset is expected to lie within 0..1 so each channel stays
            // inside its two endpoints.
            Color c = Color.FromArgb(
                (byte)(startColor.R + rMore * offset),
                (byte)(startColor.G + gMore * offset),
                (byte)(startColor.B + bMore * offset)
                );
            return c;
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by a 
        /// Rectangle structure with specified Brush.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="rect">Rectangle to filled.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void FillRoundedRectangle(this Graphics gr, Brush brush, Rectangle rect, RoundedCornerStyles corners)
        {
            GraphicsEx.FillRoundedRectangle(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, corners);
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by a Rectangle structure with specified Brush.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="rect">Rectangle to filled.</param>
        /// <param name="radius">Radius of corner.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void FillRoundedRectangle(this Graphics gr, Brush brush, Rectangle rect, int radius, RoundedCornerStyles corners)
        {
            GraphicsEx.FillRoundedRectangle(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, radius, corners);
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by
        /// a pair of coordinates, a width and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Specifies width of rectangle.</param>
        /// <param name="height">Specifies height of rectangle.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void FillRoundedRectangle(this Graphics gr, Brush brush, int x, int y, int width, int height, RoundedCornerStyles corners)
        {
            GraphicsEx.FillRoundedRectangle(gr, brush, x, y, width, height, corners, false);
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by
        /// a pair of coordinates, a width and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Specifies width of rectangle.</param>
        /// <param name="height">Specifies height of rectangle.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        /// <param name="inverted">Specifies whether the rounded rectangle should be inverted.</param>
        public static void FillRoundedRectangle(this Graphics gr, Brush brush, int x, int y, int width, int height, RoundedCornerStyles corners, bool inverted)
        {
            // The default radius is scaled from 96 DPI; at 144 DPI, a radius of 6 becomes 9,
            // truncated toward zero.
            int radius = (int)(gr.DpiX / 96 * GraphicsEx.DefaultRoundedCornerRadius);
            GraphicsEx.FillRoundedRectangle(gr, brush, x, y, width, height, radius, corners, inverted);
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by
        /// a pair of coordinates, a width and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Specifies width of rectangle.</param>
        /// <param name="height">Specifies height of rectangle.</param>
        /// <param name="radius">Radius of corner.</param>
        /// <param name="corners">Specifies corners for drawing.</param>

        public static void FillRoundedRectangle(this Graphics gr, Brush brush, int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
        {
            GraphicsEx.FillRoundedRectangle(gr, brush, x, y, width, height, radius, corners, false);
        }

        /// <summary>
        /// The FillRoundedRectangle method fills the interior of a rounded rectangle specified by
        /// a pair of coordinates, a width and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">Brush used for filling.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Specifies width of rectangle.</param>
        /// <param name="height">Specifies height of rectangle.</param>
        /// <param name="radius">Radius of corner.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        /// <param name="inverted">Specifies whether the rounded rectangle should be inverted.</param>

        public static void FillRoundedRectangle(this Graphics gr, Brush brush, int x, int y, int width, int height, int radius, RoundedCornerStyles corners, bool inverted)
        {
            // With no rounded corners, the fill is made one pixel smaller in each direction, which
            // matches the size of the drawn outline.
            if (corners == RoundedCornerStyles.None)
            {
                gr.FillRectangle(brush, x, y, width - 1, height - 1);
                return;
            }
            // Drawing is clipped to the rectangle intersected with the existing clip, so full
            // ellipses and pie fills cannot spill outside. The old clip is put back afterwards.
            using (Region regionOld = gr.Clip)
            {
                using (Region region = new Region(new Rectangle(x, y, width, height)))
                {
                    region.Intersect(regionOld);
                    gr.Clip = region;
                    int widthArc = radius * 2;
                    int haly = height / 2;
                    // hax limits the top and bottom bands to half the height, so the two bands
                    // meet rather than overlap on short rectangles.
                    int hax = (radius < haly) ? radius : haly;
                    Rectangle filledSubRectangle = new Rectangle(x, y, width, hax);
                    if ((corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft)
                    {
                        Rectangle arc = new Rectangle(x, y, widthArc - 1, widthArc - 1);
                        // In inverted mode only the corner pie is filled and no body rectangles
                        // are drawn, so the result is just the quarter-circle corner shapes.
                        if (inverted)
                        {
                            gr.FillPie(brush, arc.X, arc.Y, arc.Width, arc.Height, 180, 90, true);
                        }
                        else
                        {
                            gr.FillEllipse(brush, arc);
                        }
                        filledSubRectangle.X += radius;
                        filledSubRectangle.Width -= radius;
                    }
                    if ((corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight)
                    {
                        Rectangle arc = new Rectangle((x + width) - widthArc, y, widthArc - 1, widthArc - 1);
                        if (inverted)
                        {
                            gr.FillPie(brush, arc.X, arc.Y, arc.Width, arc.Height, 270, 90, true);
                        }
                        else
                        {
                            gr.FillEllipse(brush, arc);
                        }
                        filledSubRectangle.Width -= radius;
                    }
                    if (!inverted)
                    {
                        gr.FillRectangle(brush, filledSubRectangle);
                        // The middle band between the corner rows is filled only when the height
                        // is larger than the two arcs.
                        if (widthArc < height)
                        {
                            gr.FillRectangle(brush, x, y + radius, width, height - widthArc);
                        }
                    }
                    filledSubRectangle = new Rectangle(x, (y + height) - hax, width, hax);
                    if ((corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft)
                    {
                        Rectangle arc = new Rectangle(x, (y + height) - widthArc, widthArc - 1, widthArc - 1);
                        if (inverted)
                        {
                            gr.FillPie(brush, arc.X, arc.Y, arc.Width, arc.Height, 90, 90, true);
                        }
                        else
                        {
                            gr.FillEllipse(brush, arc);
                        }
                        filledSubRectangle.X += radius;
                        filledSubRectangle.Width -= radius;
                    }
                    if ((corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight)
                    {
                        Rectangle arc = new Rectangle((x + width) - widthArc, (y + height) - widthArc, widthArc - 1, widthArc - 1);
                        if (inverted)
                        {
                            gr.FillPie(brush, arc.X, arc.Y, arc.Width, arc.Height, 0, 90, true);
                        }
                        else
                        {
                            gr.FillEllipse(brush, arc);
                        }
                        filledSubRectangle.Width -= radius;
                    }
                    if (!inverted)
                    {
                        gr.FillRectangle(brush, filledSubRectangle);
                    }
                }
                gr.Clip = regionOld;
            }
        }
        #endregion gradients and filled shapes

        #region line and area draw

        /// <summary>
        /// The DrawRoundedRectangle method  draws a rounded rectangle specified by a Rectangle structure.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">Pen used for drawing.</param>
        /// <param name="rect">Rectangle to draw.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void DrawRoundedRectangle(this Graphics gr, Pen pen, Rectangle rect, RoundedCornerStyles corners)
        {
            GraphicsEx.DrawRoundedRectangle(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, corners);
        }

        /// <summary>
        /// The DrawRoundedRectangle method  draws a rounded rectangle specified by a Rectangle structure and radius of corners.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">Pen used for drawing.</param>
        /// <param name="rect">Rectangle to draw.</param>
        /// <param name="radius">Radius of corner.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void DrawRoundedRectangle(this Graphics gr, Pen pen, Rectangle rect, int radius, RoundedCornerStyles corners)
        {
            GraphicsEx.DrawRoundedRectangle(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, radius, corners);
        }

        /// <summary>
        /// The DrawRoundedRectangle method  draws a rounded rectangle specified by a pair of coordinates, a width and height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">Pen used for drawing.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Width of rectangle.</param>
        /// <param name="height">Height of rectangle.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void DrawRoundedRectangle(this Graphics gr, Pen pen, int x, int y, int width, int height, RoundedCornerStyles corners)
        {
            int radius = (int)(gr.DpiX / 96 * GraphicsEx.DefaultRoundedCornerRadius);
            GraphicsEx.DrawRoundedRectangle(gr, pen, x, y, width, height, radius, corners);
        }

        /// <summary>
        /// The DrawRoundedRectangle method  draws a rounded rectangle specified by a pair of coordinates, a width and height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">Pen used for drawing.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">Width of rectangle.</param>
        /// <param name="height">Height of rectangle.</param>
        /// <param name="radius">Radius of corner.</param>
        /// <param name="corners">Specifies corners for drawing.</param>
        public static void DrawRoundedRectangle(this Graphics gr, Pen pen, int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
        {
            // Width and height are reduced by one so the outline lies inside the given bounds, in
            // the same way as Graphics.DrawRectangle.
            width--;
            height--;
            if (corners == RoundedCornerStyles.None)
            {
                gr.DrawRectangle(pen, x, y, width, height);
                return;
            }
            bool flagTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
            bool flagTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
            bool flagBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
            bool flagBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;

            // Half the pen width widens each corner clip region so thick pens are not cut off. The
            // Corr term is 1 for even widths, which moves the ellipse by one pixel for centring.
            int p_halfOfPenWidth = (int)pen.Width / 2;
            int p_halfOfPenWidthCorr = 1 - ((int)pen.Width % 2);
            // Pens 1 pixel wide or thinner need a one-pixel shift on the right and bottom arcs so
            // they meet the straight edges.
            int correction = pen.Width <= 1 ? 1 : 0;
            int widthArc = radius * 2;
            using (Region regionOld = gr.Clip)
            {
                Rectangle remainingSubRectangle = new Rectangle(x, y, width, radius);
                if (flagTopLeft)
                {
                    Rectangle arc = new Rectangle(x - p_halfOfPenWidthCorr, y - p_halfOfPenWidthCorr, widthArc - 1, widthArc - 1);
                    // Each full ellipse is clipped to its corner quadrant so that only a quarter
                    // arc remains visible. The clip is restored after each corner.
                    using (Region region = new Region(new Rectangle(x - p_halfOfPenWidth, y - p_halfOfPenWidth, radius + p_halfOfPenWidth + 1, radius + p_halfOfPenWidth + 1)))
                    {
                        region.Intersect(regionOld);
                        gr.Clip = region;
                        gr.DrawEllipse(pen, arc);
                    }
                    gr.Clip = regionOld;
                    remainingSubRectangle.X += radius;
                    remainingSubRectangle.Width -= radius;
                }
                if (flagTopRight)
                {
                    Rectangle arc = new Rectangle((x + width - widthArc) + correction, y - p_halfOfPenWidthCorr, widthArc - 1, widthArc - 1);
                    using (Region region = new Region(new Rectangle(((x + width) - radius), y - p_halfOfPenWidth, radius + (2 * p_halfOfPenWidth) + 1, radius + p_halfOfPenWidth + 1)))
                    {
                        region.Intersect(regionOld);
                        gr.Clip = region;
                        gr.DrawEllipse(pen, arc);
                    }
                    gr.Clip = regionOld;
                    remainingSubRectangle.Width -= radius;
                }
                gr.DrawLine(pen, remainingSubRectangle.X, remainingSubRectangle.Y, remainingSubRectangle.Right, remainingSubRectangle.Y);
                // The side edges are shortened by the radius at any rounded end so they join the
                // arcs.
                gr.DrawLine(pen, x, y + (flagTopLeft ? radius : 0), x, y + height + (flagBottomLeft ? radius - widthArc : 0));
                gr.DrawLine(pen, x + width, y + (flagTopRight ? radius : 0), x + width, y + height + (flagBottomRight ? radius - widthArc : 0));
                remainingSubRectangle = new Rectangle(x, (y + height) - radius, width, radius);
                if (flagBottomLeft)
                {
                    Rectangle arc = new Rectangle(x - p_halfOfPenWidthCorr, ((y + height) - widthArc) + correction, widthArc - 1, widthArc - 1);
                    using (Region region = new Region(new Rectangle(x - p_halfOfPenWidth, (y + height) - radius, radius + p_halfOfPenWidth + 1, radius + (2 * p_halfOfPenWidth) + 1)))
                    {
                        region.Intersect(regionOld);
                        gr.Clip = region;
                        gr.DrawEllipse(pen, arc);
                    }
                    gr.Clip = regionOld;
                    remainingSubRectangle.X += radius;
                    remainingSubRectangle.Width -= radius;
                }
                if (flagBottomRight)
                {
                    Rectangle arc = new Rectangle((x + width - widthArc) + correction, ((y + height) - widthArc) + correction, widthArc - 1, widthArc - 1);
                    using (Region region = new Region(new Rectangle(((x + width) - radius), (y + height) - radius, radius + (2 * p_halfOfPenWidth) + 1, radius + (2 * p_halfOfPenWidth) + 1)))
                    {
                        region.Intersect(regionOld);
                        gr.Clip = region;
                        gr.DrawEllipse(pen, arc);
                    }
                    gr.Clip = regionOld;
                    remainingSubRectangle.Width -= radius;
                }
                gr.DrawLine(pen, remainingSubRectangle.X, remainingSubRectangle.Bottom, remainingSubRectangle.Right, remainingSubRectangle.Bottom);
            }
        }

        /// <summary>
        /// Fills the specified rectangle (with transparency color) typically used for simulation of transparency for Transparent controls and backgrounds.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="rect"></param>
        /// <param name="c"></param>
        public static void BlendRectangle(this Graphics gr, Rectangle rect, Color c)
        {
            using (Brush b = new SolidBrush(c))
            {
                gr.FillRectangle(b, rect);
            }
        }
        #endregion line and area draw

        #region Text

        /// <summary>
        /// The MeasureStringEx method measures the specified string when drawn with the specified 
        /// Font.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="text">String to measure</param>
        /// <param name="font">Font that defines the text format of the string.</param>
        /// <returns>This method returns a Size structure that represents the size, in the specified
        /// Font, of the specified String.</returns>
        public static Size MeasureStringEx(this Graphics gr, string text, Font font)
        {
            SizeF size = DrawTextHelper.MeasureString(gr, text, font);
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        /// <summary>
        /// The DrawStringEx method draws the specified text string at the specified location with the specified Brush and Font objects.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="s">String to draw.</param>
        /// <param name="font">Font that defines the text format of the string.</param>
        /// <param name="brush">Brush that determines the color and texture of the drawn text.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn text.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn text.</param>
        public static void DrawStringEx(this Graphics gr, string s, Font font, Brush brush, float x, float y)
        {
            DrawTextHelper.DrawString(gr, s, font, brush, x, y);
        }

        #region Text Measure
        /// <summary>
        /// Measures the specified string when drawn with the specified font and maximum width.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        public static Size MeasureString(this Graphics gr, string text, Font font, int maxWidth)
        {
            return MeasureString(gr, text, font, maxWidth, false, new SizeF(1, 1));
        }

        /// <summary>
        /// Measures the specified string when drawn with the specified font with usage of right to left wrap algorithm.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="rightToLeft"></param>
        /// <returns></returns>
        public static Size MeasureString(this Graphics gr, string text, Font font, bool rightToLeft)
        {
            return MeasureString(gr, text, font, int.MaxValue, rightToLeft);
        }

        /// <summary>
        /// Measures the specified string when drawn with the specified font and maximum width with usage of right to left wrap algorithm.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="maxWidth"></param>
        /// <param name="rightToLeftWrap"></param>
        /// <returns></returns>
        public static Size MeasureString(this Graphics gr, string text, Font font, int maxWidth, bool rightToLeftWrap)
        {
            DrawTextHelper.WrapTextData wrappedText = DrawTextHelper.WrapText(gr, text, font, maxWidth, rightToLeftWrap, null);
            return new Size((int)Math.Ceiling(wrappedText.Width), (int)Math.Ceiling(wrappedText.Height));
        }

        /// <summary>
        /// Measures the specified string when drawn with the specified font.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="rightToLeftWrap"></param>
        /// <param name="scaleFactor"></param>
        /// <returns></returns>
        public static Size MeasureString(this Graphics gr, string text, Font font, bool rightToLeftWrap, SizeF scaleFactor)
        {
            return MeasureString(gr, text, font, int.MaxValue, rightToLeftWrap, scaleFactor);
        }

        /// <summary>
        /// Measures the specified string when drawn with the specified font and maximum width.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="maxWidth"></param>
        /// <param name="rightToLeftWrap"></param>
        /// <param name="scaleFactor"></param>
        /// <returns></returns>
        public static Size MeasureString(this Graphics gr, string text, Font font, int maxWidth, bool rightToLeftWrap, SizeF scaleFactor)
        {
            DrawTextHelper.WrapTextData wrappedText = DrawTextHelper.WrapText(gr, text, font, maxWidth, rightToLeftWrap, scaleFactor);
            return new Size((int)Math.Ceiling(wrappedText.Width), (int)Math.Ceiling(wrappedText.Height));
        }

        #endregion Text Measure

        #region Text Draw

        /// <summary>
        /// Draw text on Graphics object with specified alignment.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="layoutRectangle"></param>
        /// <param name="textAlignment"></param>
        /// <param name="options"></param>
        /// <returns>true if text drawed without resising (pixel layout mode not working), false if not all text drawed because layout rectangle size.</returns>
        public static bool DrawAlignedString(this Graphics gr, string text, Font font, Brush brush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options)
        {
            Rectangle dummyRect;
            return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out dummyRect, null);
        }

        /// <summary>
        /// Draw text on Graphics object with specified alignment.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="shadowBrush"></param>
        /// <param name="layoutRectangle"></param>
        /// <param name="textAlignment"></param>
        /// <param name="options"></param>
        /// <returns>true if text drawed without resising (pixel layout mode not working), false if not all text drawed because layout rectangle size.</returns>
        public static bool DrawAlignedString(this Graphics gr, string text, Font font, Brush brush, Brush shadowBrush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options)
        {
            Rectangle dummyRect;
            return DrawTextHelper.DrawAlignedString(gr, text, font, brush, shadowBrush, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out dummyRect, null);
        }

        /// <summary>
        /// Draw text on Graphics object with specified alignment.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="layoutRectangle"></param>
        /// <param name="textAlignment"></param>
        /// <param name="options"></param>
        /// <param name="ellipsisArea"></param>
        /// <returns>true if text drawed without resising (pixel layout mode not working), false if not all text drawed because layout rectangle size.</returns>
        public static bool DrawAlignedString(this Graphics gr, string text, Font font, Brush brush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options, out Rectangle ellipsisArea)
        {
            return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out ellipsisArea, null);
        }

        /// <summary>
        /// Draw text on Graphics object with specified alignment and selection.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="selectedText"></param>
        /// <param name="compareOptions"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="selectedBrush"></param>
        /// <param name="selectedBackBrush"></param>
        /// <param name="layoutRectangle"></param>
        /// <param name="textAlignment"></param>
        /// <param name="options"></param>
        /// <param name="ellipsisArea"></param>
        /// <param name="drawTextLineDelegate"></param>
        /// <returns>true if text drawed without resising (pixel layout mode not working), false if not all text drawed because layout rectangle size.</returns>
        public static bool DrawAlignedString(this Graphics gr, string text, string selectedText, CompareOptions compareOptions, Font font, Brush brush, Brush selectedBrush, Brush selectedBackBrush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options, out Rectangle ellipsisArea, DrawTextLine drawTextLineDelegate)
        {

            TextSelection selection = new TextSelection(text, selectedText, compareOptions, selectedBrush, selectedBackBrush);
            return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref selection, layoutRectangle, textAlignment, options, null, out ellipsisArea, drawTextLineDelegate);
        }

        /// <summary>
        /// Draw text on Graphics object with specified alignment, selection and scale the text size to fit.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="text"></param>
        /// <param name="selectedText"></param>
        /// <param name="compareOptions"></param>
        /// <param name="font"></param>
        /// <param name="brush"></param>
        /// <param name="selectedBrush"></param>
        /// <param name="selectedBackBrush"></param>
        /// <param name="layoutRectangle"></param>
        /// <param name="textAlignment"></param>
        /// <param name="options"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="ellipsisArea"></param>
        /// <param name="drawTextLineDelegate"></param>
        /// <returns>true if text drawed without resising (pixel layout mode not working), false if not all text drawed because layout rectangle size.</returns>
        public static bool DrawAlignedString(this Graphics gr, string text, string selectedText, CompareOptions compareOptions, Font font, Brush brush, Brush selectedBrush, Brush selectedBackBrush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options, SizeF scaleFactor, out Rectangle ellipsisArea, DrawTextLine drawTextLineDelegate)
        {
            TextSelection selection = new TextSelection(text, selectedText, compareOptions, selectedBrush, selectedBackBrush);
            return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref selection, layoutRectangle, textAlignment, options, scaleFactor, out ellipsisArea, drawTextLineDelegate);
        }

        #endregion Text Draw

        #endregion Text

        #region Pie Shape, Pie
        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a Rectangle structure.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="rect">A RECTANGLE structure that specifies the boundaries of the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        public static void DrawArc(this Graphics gr, Pen pen, Rectangle rect, float startAngle, float sweepAngle)
        {
            GraphicsEx.DrawArc(gr, pen, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, startAngle, sweepAngle);
        }
        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a RectangleF structure.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="rect">A RECTANGLE structure that specifies the boundaries of the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        public static void DrawArc(this Graphics gr, Pen pen, RectangleF rect, float startAngle, float sweepAngle)
        {
            GraphicsEx.DrawArc(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, startAngle, sweepAngle);
        }

        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        public static void DrawArc(this Graphics gr, Pen pen, int x, int y, int width, int height, int startAngle, int sweepAngle)
        {
            DrawArc(gr, pen, x, y, width, height, startAngle, sweepAngle, false);
        }

        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        /// <param name="closeArc">true to connect the end point and the starting point of the arc.</param>
        public static void DrawArc(this Graphics gr, Pen pen, int x, int y, int width, int height, int startAngle, int sweepAngle, bool closeArc)
        {
            if (pen == null)
            {
                throw new ArgumentNullException("pen");
            }
            DrawHelper.DrawArcPie(gr, null, pen, x, y, width, height, startAngle, sweepAngle, true, closeArc);
        }

        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        public static void DrawArc(this Graphics gr, Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            DrawArc(gr, pen, x, y, width, height, startAngle, sweepAngle, false);
        }

        /// <summary>
        /// Draws an arc that represents a portion of an ellipse specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="pen">A pen.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        /// <param name="closeArc">true to connect the end point and the starting point of the arc.</param>
        public static void DrawArc(this Graphics gr, Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle, bool closeArc)
        {
            if (pen == null)
            {
                throw new ArgumentNullException("pen");
            }
            DrawHelper.DrawArcPie(gr, null, pen, x, y, width, height, startAngle, sweepAngle, true, closeArc);
        }

        /// <summary>
        /// Fills the interior of a pie section specified by a Rectangle structure.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">A brush</param>
        /// <param name="rect">A specified rectangle.</param>
        /// <param name="startAngle">The starting angle for the arc, in degrees measured clockwise. This parameter specifies the angle from the start of the arc to the x-axis of the rectangle.</param>
        /// <param name="sweepAngle">The extent of the arc, in degrees measured clockwise, from the starting angle.</param>
        public static void FillPie(this Graphics gr, Brush brush, Rectangle rect, float startAngle, float sweepAngle)
        {
            GraphicsEx.FillPie(gr, brush, (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height, startAngle, sweepAngle);
        }

        /// <summary>
        /// Fills the interior of a pie section specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">A brush</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        public static void FillPie(this Graphics gr, Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle)
        {
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }
            DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, false);
        }

        /// <summary>
        /// Fills the interior of a pie section specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">A brush</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        public static void FillPie(this Graphics gr, Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle, bool inverted)
        {
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }
            DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, inverted);
        }

        /// <summary>
        /// Fills the interior of pie section specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">A brush</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        public static void FillPie(this Graphics gr, Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }
            DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, false);
        }

        /// <summary>
        /// Fills the interior of pie section specified by a pair of coordinates, a width, and a height.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="brush">A brush</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangle that defines the ellipse.</param>
        /// <param name="width">The width of the rectangle that defines the ellipse.</param>
        /// <param name="height">The height of the rectangle that defines the ellipse.</param>
        public static void FillPie(this Graphics gr, Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle, bool inverted)
        {
            if (brush == null)
            {
                throw new ArgumentNullException("brush");
            }
            DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, inverted);
        }

        #endregion pie shape

        #region Helpers

        public static Point[] RoundedRectanglePoints(int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
        {
            if (corners == RoundedCornerStyles.None)
            {
                return new Point[] {
                    new Point(x, y), new Point(x + width, y),
                    new Point(x + width, y + height), new Point(x, y + height)
                };
            }

            // The points run clockwise from the top-left: each corner adds either its arc points
            // or the single corner point, so the list forms a closed outline.
            List<Point> dstPoints = new List<Point>();
            bool flagTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
            bool flagTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
            bool flagBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
            bool flagBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;
            int widthArc = radius * 2;
            if (flagTopLeft)
            {
                dstPoints.AddRange(DrawHelper.ArcPiePoints(x, y, widthArc - 1, widthArc - 1, 180, 90, false));
            }
            else
            {
                dstPoints.Add(new Point(x, y));
            }

            if (flagTopRight)
            {
                dstPoints.AddRange(DrawHelper.ArcPiePoints((x + width) - widthArc + 1, y, widthArc - 1, widthArc - 1, 270, 90, false));
            }
            else
            {
                dstPoints.Add(new Point((x + width), y));
            }

            if (flagBottomRight)
            {
                dstPoints.AddRange(DrawHelper.ArcPiePoints((x + width) - widthArc + 1, (y + height) - widthArc + 1, widthArc - 1, widthArc - 1, 0, 90, false));
            }
            else
            {
                dstPoints.Add(new Point((x + width), (y + height)));
            }

            if (flagBottomLeft)
            {
                dstPoints.AddRange(DrawHelper.ArcPiePoints(x, (y + height) - widthArc + 1, widthArc - 1, widthArc - 1, 90, 90, false));
            }
            else
            {
                dstPoints.Add(new Point(x, (y + height)));
            }
            return dstPoints.ToArray();
        }

        public static Region RoundedRegion(int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
        {
            Rectangle rect = new Rectangle(x, y, width, height);
            // The Region is returned to the caller, who must dispose it.
            Region region = new Region(rect);
            if (corners == RoundedCornerStyles.None)
            {
                return region;
            }

            // The corner positions use width-1 and height-1, while the base region covers the full
            // rectangle.
            width--;
            height--;
            bool flagTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
            bool flagTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
            bool flagBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
            bool flagBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;
            int widthArc = radius * 2;

            if (flagTopLeft)
            {
                DrawHelper.RoundedRegion(region, x, y, widthArc, widthArc, RegionQuadrant.TopLeft);
            }

            if (flagTopRight)
            {
                DrawHelper.RoundedRegion(region, x + width - widthArc, y, widthArc, widthArc, RegionQuadrant.TopRight);
            }

            if (flagBottomRight)
            {
                DrawHelper.RoundedRegion(region, x + width - widthArc, y + height - widthArc, widthArc, widthArc, RegionQuadrant.BottomRight);
            }

            if (flagBottomLeft)
            {
                DrawHelper.RoundedRegion(region, x, y + height - widthArc, widthArc, widthArc, RegionQuadrant.BottomLeft);
            }

            return region;
        }

        public static Bitmap GetBackBufferImage(this Graphics gr)
        {
            // The first registered back buffer that recognises this Graphics supplies the image;
            // null means none matched.
            foreach (BackBuffer backBuffer in BackBufferManager.BackBuffers.Values)
            {
                Bitmap image = backBuffer.GetImage(gr);
                if (image != null)
                {
                    return image;
                }
            }
            return null;
        }

        #endregion Helpers

        #region VirtualBitmap Extensions

        /// <summary>
        /// The DrawImageEx method draws a image at a specified location.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
        public static void DrawImageEx(this Graphics gr, VirtualBitmap image, int x, int y)
        {
            gr.DrawImageEx(image, x, y, new Rectangle(0, 0, image.Width, image.Height));
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="destRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        public static void DrawImageEx(this Graphics gr, VirtualBitmap image, Rectangle destRect, Rectangle srcRect)
        {
            // When the sizes are equal, a plain BitBlt is used; otherwise StretchBlt scales the
            // source into the destination.
            if (srcRect.Width == destRect.Width && srcRect.Height == destRect.Height)
            {
                gr.DrawImageEx(image, destRect.Left, destRect.Top, srcRect);
            }
            else
            {
                // The Graphics HDC stays locked until ReleaseHdc, so no GDI+ drawing on gr may
                // happen inside this block.
                IntPtr hdc = gr.GetHdc();
                try
                {
                    IntPtr color_hdc = image.GetHdc();
                    // SRCCOPY is the raster operation that copies source pixels straight to the
                    // destination, so any alpha is ignored.
                    const int SRCCOPY = 0x00CC0020;
                    VirtualBitmap.StretchBlt(hdc, destRect.Left, destRect.Top, destRect.Width, destRect.Height, color_hdc, srcRect.Left, srcRect.Top, srcRect.Width, srcRect.Height, SRCCOPY);
                }
                finally { if (hdc != IntPtr.Zero) gr.ReleaseHdc(hdc); }
            }
        }

        /// <summary>
        /// The DrawImageEx method draws a portion of an image at a specified location.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <param name="image">The Image to draw.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
        /// <param name="srcRect">A rectangle that specifies the portion of the srcImage object to draw.</param>
        public static void DrawImageEx(this Graphics gr, VirtualBitmap image, int x, int y, Rectangle srcRect)
        {
            IntPtr hdc = gr.GetHdc();
            try
            {
                IntPtr color_hdc = image.GetHdc();
                const int SRCCOPY = 0x00CC0020;
                VirtualBitmap.BitBlt(hdc, x, y, srcRect.Width, srcRect.Height, color_hdc, srcRect.Left, srcRect.Top, SRCCOPY);
            }
            finally { if (hdc != IntPtr.Zero) gr.ReleaseHdc(hdc); }
        }

        /// <summary>
        /// The DrawImageEx method blends portions of two images into a specified location of a destination image.
        /// </summary>
        /// <param name="dstImage">Virtual Image bitmap to draw to.</param>
        /// <param name="srcImage1">First source image.</param>
        /// <param name="srcImage2">Second source image.</param>
        /// <param name="dstRect">The rectangle that specifies the location to draw the image.</param>
        /// <param name="srcPos1">Position of the portion in the first source image.</param>
        /// <param name="srcPos2">Position of the portion in the second source image.</param>
        /// <param name="opacity">Opacity value (0-255) </param>
        unsafe static public void DrawImageEx(VirtualBitmap dstImage, VirtualBitmap srcImage1, VirtualBitmap srcImage2, Rectangle dstRect, Point srcPos1, Point srcPos2, int opacity)
        {
            int height = dstRect.Height;
            int width = dstRect.Width;

            PixelFormat pixelFormat = dstImage.PixelFormat;

            // Every rectangle check runs before any pointer is formed, because the loops below
            // write through raw pointers with no bounds checking and an out-of-range rectangle
            // would corrupt memory.
            if (dstRect.Left < 0 || dstRect.Top < 0 || dstRect.Right > dstImage.Width || dstRect.Bottom > dstImage.Height)
            {
                throw new ArgumentException("Destination rectangle must be within image dimensions");
            }
            // Both source portions use the destination width and height, so each source must hold
            // a full dstRect-sized block starting at its position.
            if (srcPos1.X < 0 || srcPos1.Y < 0 || srcPos1.X + width > srcImage1.Width || srcPos1.Y + height > srcImage1.Height)
            {
                throw new ArgumentException("Source1 rectangle must be within image dimensions");
            }
            if (srcPos2.X < 0 || srcPos2.Y < 0 || srcPos2.X + width > srcImage2.Width || srcPos2.Y + height > srcImage2.Height)
            {
                throw new ArgumentException("Source2 rectangle must be within image dimensions");
            }
            if (pixelFormat != srcImage1.PixelFormat || pixelFormat != srcImage2.PixelFormat)
            {
                throw new ArgumentException("All bitmaps must have the some PixelFormat");
            }
            // The blend treats each pixel as one 16-bit value, so only RGB565 is accepted, even
            // when all three formats already match.
            if (pixelFormat != PixelFormat.Format16bppRgb565)
            {
                throw new ArgumentException("Bitmaps must have 16 bits per pixel");
            }

            // Only the low 8 bits of opacity are kept, so 256 becomes 0 and -1 becomes 255;
            // callers must pass 0-255 to get the intended blend.
            UInt32 o = (UInt32)(opacity & (UInt32)0xFF);

            int dstStride = dstImage.Stride / 2;
            int srcStride1 = srcImage1.Stride / 2;
            int srcStride2 = srcImage2.Stride / 2;
            // Pixels are treated as 16-bit values, so each stride from the bitmap (in bytes) is
            // halved above to count in UInt16 units; a 1280-byte stride becomes 640 pixels per
            // row.
            UInt16* dst = (UInt16*)(void*)dstImage.Scan0;
            UInt16* src1 = (UInt16*)(void*)srcImage1.Scan0;
            UInt16* src2 = (UInt16*)(void*)srcImage2.Scan0;
            // The pointers are moved to the first pixel of each portion: row offset times stride
            // plus column; for Y=2, X=3 and stride 640 that is 1283 pixels.
            dst += dstRect.Y * dstStride + dstRect.X;
            src1 += srcPos1.Y * srcStride1 + srcPos1.X;
            src2 += srcPos2.Y * srcStride2 + srcPos2.X;
            // Rows and columns both start at zero, so an empty dstRect writes nothing.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    UInt32 c1 = src1[x];
                    UInt32 c2 = src2[x];
                    dst[x] = DrawHelper.MakeAlpha16_16(o, c1, c2);
                }
                // Each pointer moves by its own stride rather than by width, so the padding at the
                // end of each row and differing image widths are skipped correctly.
                dst += dstStride;
                src1 += srcStride1;
                src2 += srcStride2;
            }
        }

        /// <summary>
        /// Prepare GDI hdc for drawing to named bitmap.
        /// </summary>
        /// <param name="image">Named bitmap.</param>
        /// <returns>Prepared GDI hdc.</returns>
        public static Graphics FromVirtualImage(VirtualBitmap image)
        {
            // If the bitmap has no HDC, null is returned, so callers must check for it. The
            // Graphics that is returned must be disposed by the caller.
            IntPtr color_hdc = image.GetHdc();
            if (color_hdc == IntPtr.Zero)
                return null;

            return Graphics.FromHdc(color_hdc);
        }

        /// <summary>
        /// Retrieves back buffer image for this graphics.
        /// </summary>
        /// <param name="gr">Graphics class instance to draw to.</param>
        /// <returns></returns>
        public static VirtualBitmap GetVirtualBackBufferImage(this Graphics gr)
        {
            // Registered virtual back buffers are searched in the same way as in
            // GetBackBufferImage.
            foreach (VirtualBackBuffer backBuffer in VirtualBackBufferManager.BackBuffers.Values)
            {
                VirtualBitmap image = backBuffer.GetImage(gr);
                if (image != null)
                    return image;
            }
            return null;
        }

        #endregion VirtualBitmap Extensions
        #endregion Graphics extensions
    }

}
