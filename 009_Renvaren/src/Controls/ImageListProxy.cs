/*
 * Wraps either a native ImageList or an ImageListEx behind one component, with a shared
 * image-collection proxy over the same list. The proxy subscribes to the wrapped list's Disposed
 * event, so disposing the list disposes the proxy too. Size, site and drawing calls are forwarded
 * to whichever list type is held.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;

namespace Renvaren.Controls
{
	#region ImageListProxy
	public class ImageListProxy : System.ComponentModel.Component
	{
		private System.ComponentModel.Component m_imageList;
		private ImageCollectionProxy m_images;
		private EventHandler m_imageListDisposed;

		public ImageListProxy(Component imageList)
		{
			// Any other component type is rejected at construction, so the type tests below only
			// need these two cases.
			if (imageList is ImageList || imageList is ImageListEx)
			{
				m_imageList = imageList;
			}
			else
			{
				throw new NotSupportedException(string.Format("Type '{0}' not an image list.", imageList.GetType().FullName));
			}

			m_images = new ImageCollectionProxy(m_imageList);
			m_imageListDisposed = new EventHandler(this.OnImageListDisposed);
			m_imageList.Disposed += m_imageListDisposed;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_imageList != null)
					m_imageList.Disposed -= m_imageListDisposed;
			}
			base.Dispose(disposing);
			m_imageList = null;

			if (m_images != null)
				m_images.Dispose();
			m_images = null;
		}

		private void OnImageListDisposed(object sender, EventArgs e)
		{
			// Component.Dispose() calls the Dispose(bool) override above, which unhooks the event
			// and disposes the collection proxy.
			base.Dispose();
			m_imageList = null;
		}

		public Component ImageList
		{
			get
			{
				return m_imageList;
			}
		}

		public bool IsNative
		{
			get
			{
				return m_imageList is ImageList;
			}
		}

		public System.Drawing.Size ImageSize
		{
			get
			{
				if (m_imageList is ImageList)
					return ((ImageList)m_imageList).ImageSize;
				else
					if (m_imageList is ImageListEx)
						return ((ImageListEx)m_imageList).ImageSize;
				// Reached when the wrapped list has been cleared by disposal.
				return new Size(0, 0);
			}
			set
			{
				if (m_imageList is ImageList)
				{
					((ImageList)m_imageList).ImageSize = value;
				}

				if (m_imageList is ImageListEx)
				{					
					((ImageListEx)m_imageList).ImageSize = value;
				}
			}
		}

		public ImageCollectionProxy Images
		{
			get
			{
				return m_images;
			}
		}

		public override ISite Site
		{
			get
			{
				// The proxy has no site of its own, so siting the proxy sites the wrapped list.
				return m_imageList.Site;
			}
			set
			{
				m_imageList.Site = value;
			}
		}

		public void Draw(Graphics g, Point pt, int index)
		{
			Draw(g, pt.X, pt.Y, index);
		}

		public void Draw(Graphics g, int x, int y, int index)
		{
			Draw(g, x, y, 0, 0, index);
		}

		public void Draw(Graphics g, int x, int y, int width, int height, int index)
		{
			Image i = Images[index];
			Rectangle r = new Rectangle(0, 0, i.Width, i.Height);
			// Zero width or height means use the list's ImageSize. For example, with a 16x16 list,
			// Draw(g, 5, 7, i) fills (5, 7, 16, 16) from the whole source image.
			Rectangle r2 = new Rectangle(x, y, width == 0 ? ImageSize.Width : width, height == 0 ? ImageSize.Height : height);

			Renvaren.Drawing.GraphicsEx.DrawImageEx(g, i, r2, r);
		}
	}

	#endregion

}
