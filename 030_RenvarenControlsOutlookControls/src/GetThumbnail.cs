using System;
using System.Drawing;

namespace Renvaren.Controls.OutlookControls
{
    internal class GetThumbnail
    {
        internal GetThumbnail()
        {
        }

        #region Public Properties

        /// <summary>
        /// Gets and sets zoom percent
        /// </summary>
        internal static ZoomPercent Zoom
        {
            get
            {
                return m_Zoom;
            }
            private set
            {
                if (m_Zoom!= value)
                {
                    m_Zoom = value;
                }
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets ZommValue correspond existing ZoomPercent 
        /// </summary>
        private static float ZoomValue
        {
            get
            {
                // The enum ordinal plus one gives quarter steps. For example, ordinal 0 gives 0.25
                // and ordinal 3 gives 1.0.
                return ((int)(m_Zoom) + 1) * 0.25f;
            }
        }

        #endregion

        #region Public Methodes

        /// <summary>
        /// Gets thumbnail image from original image as ZoomPercent.
        /// </summary>
        /// <param name="fullSizeImage"></param>
        /// <param name="aZoomValue"></param>
        /// <returns></returns>
        internal static Bitmap GetThumbnailBmp(Bitmap fullSizeImage, ZoomPercent aZoomValue)
        {
            // This sets the shared static zoom, so the Zoom property reports the last level used
            // by any caller.
            m_Zoom = aZoomValue;

            int imageHeight = fullSizeImage.Height;
            int imageWidth = fullSizeImage.Width;
            // The cast to int truncates, so very small images at low zoom can produce a zero size.
            int previewHeight = (int)(ZoomValue * imageHeight);
            int previewWidth = (int)(ZoomValue * imageWidth);
            return GetThumbnailBmp(fullSizeImage,previewWidth,previewHeight);
        }

        /// <summary>
        /// Gets thumbnail image from original image. 
        /// If it is necessary proportionate the original proportion of the image.
        /// </summary>
        /// <param name="fullSizeImage"></param>
        /// <param name="aPreviewWidth"></param>
        /// <param name="aPreviewHeight"></param>
        /// <returns></returns>
        internal static Bitmap GetThumbnailBmp(Bitmap fullSizeImage, int aPreviewWidth, int aPreviewHeight)
        {
            //matching size
            int previewWidth = aPreviewWidth;
            int previewHeight = aPreviewHeight;

            decimal imageWidth = (decimal)fullSizeImage.Width;
            decimal imageHeight = (decimal)fullSizeImage.Height;

            //image resize ratio
            decimal imageRatio = Math.Min((decimal)previewWidth / imageWidth, (decimal)previewHeight / imageHeight);

            decimal finalWidth = imageRatio * imageWidth;
            decimal finalHeight = imageRatio * imageHeight;

            // GetThumbnailImage takes the height before the width, so the result is finalWidth
            // wide and finalHeight high.
            return GetThumbnailImage(fullSizeImage, (int)finalHeight, (int)finalWidth);
        }

        #endregion

        #region Private  Methods

        /// <summary>
        /// Gets thumbnail image from original image by Graphics.DrawImage method.
        /// The new bitmap is aWidth wide and aHeight high.
        /// </summary>
        /// <param name="aBitmap"></param>
        /// <param name="aHeight"></param>
        /// <param name="aWidth"></param>
        /// <returns></returns>
        private static Bitmap GetThumbnailImage(Bitmap aBitmap, int aHeight, int aWidth)
        {
            Bitmap pwResizedBitmap = new Bitmap(aWidth, aHeight);
            Graphics pwGraphic = Graphics.FromImage(pwResizedBitmap);

            pwGraphic.DrawImage(aBitmap, new Rectangle(0, 0, aWidth, aHeight),
                new Rectangle(0, 0, aBitmap.Width, aBitmap.Height), GraphicsUnit.Pixel);

            // The Graphics is disposed before returning, because only the bitmap is handed to the
            // caller.
            pwGraphic.Dispose();
            pwGraphic = null;

            return pwResizedBitmap;
        }

        #endregion

        static ZoomPercent m_Zoom = ZoomPercent.Zoom100;
    }
}
