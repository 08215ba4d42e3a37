using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A named off-screen bitmap shared by controls that paint through it. The bitmap is sized to
	/// the control that last asked for its Graphics, and holds that control's drawing until another
	/// control takes it.
	/// </summary>
	public class BackBuffer : IDisposable
	{
		private string m_name;
		private Bitmap m_image;
		private Graphics m_graphics;
		private Control m_owner;

		public BackBuffer(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Name under which the buffer is kept in <see cref="BackBufferManager"/>.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Gets the Graphics of the buffer for drawing the given control, resizing the bitmap to
		/// its client area. The Graphics belongs to the buffer: callers must not dispose it.
		/// </summary>
		public Graphics GetGraphics(Control control)
		{
			Size size = new Size(Math.Max(1, control.ClientSize.Width), Math.Max(1, control.ClientSize.Height));
			if (m_image == null || m_image.Size != size)
			{
				ReleaseImage();
				m_image = new Bitmap(size.Width, size.Height);
				m_graphics = Graphics.FromImage(m_image);
			}
			m_graphics.ResetClip();
			m_graphics.ResetTransform();
			m_owner = control;
			return m_graphics;
		}

		/// <summary>
		/// Gets the bitmap holding the given control's drawing, or null when another control
		/// drew into the buffer last.
		/// </summary>
		public Bitmap GetImage(Control control)
		{
			return (m_owner == control) ? m_image : null;
		}

		/// <summary>
		/// Gets the bitmap behind the given Graphics, or null when the Graphics is not this
		/// buffer's.
		/// </summary>
		public Bitmap GetImage(Graphics gr)
		{
			return (gr != null && gr == m_graphics) ? m_image : null;
		}

		/// <summary>
		/// True when the buffer still holds what the given control drew into it at its current
		/// size.
		/// </summary>
		public bool IsValid(Control control)
		{
			return m_image != null && m_owner == control && m_image.Width == Math.Max(1, control.ClientSize.Width) && m_image.Height == Math.Max(1, control.ClientSize.Height);
		}

		public void Dispose()
		{
			ReleaseImage();
			m_owner = null;
		}

		private void ReleaseImage()
		{
			if (m_graphics != null)
			{
				m_graphics.Dispose();
				m_graphics = null;
			}
			if (m_image != null)
			{
				m_image.Dispose();
				m_image = null;
			}
			m_owner = null;
		}
	}

	/// <summary>
	/// Keeps the named back buffers of the process.
	/// </summary>
	public static class BackBufferManager
	{
		private static Hashtable m_backBuffers = new Hashtable();

		/// <summary>
		/// All buffers by name; a missing name reads as null.
		/// </summary>
		public static Hashtable BackBuffers
		{
			get { return m_backBuffers; }
		}

		/// <summary>
		/// Gets the buffer of the given name, creating it on first use.
		/// </summary>
		public static BackBuffer GetBackBuffer(string name)
		{
			BackBuffer backBuffer = m_backBuffers[name] as BackBuffer;
			if (backBuffer == null)
			{
				backBuffer = new BackBuffer(name);
				m_backBuffers[name] = backBuffer;
			}
			return backBuffer;
		}
	}

	/// <summary>
	/// A named off-screen <see cref="VirtualBitmap"/> shared by controls, like <see cref="BackBuffer"/>.
	/// </summary>
	public class VirtualBackBuffer : IDisposable
	{
		private string m_name;
		private VirtualBitmap m_image;
		private Graphics m_graphics;
		private Control m_owner;

		public VirtualBackBuffer(string name)
		{
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Gets the Graphics of the buffer for drawing the given control, resizing the bitmap to
		/// its client area. The Graphics belongs to the buffer: callers must not dispose it.
		/// </summary>
		public Graphics GetGraphics(Control control)
		{
			int width = Math.Max(1, control.ClientSize.Width);
			int height = Math.Max(1, control.ClientSize.Height);
			if (m_image == null || m_image.Width != width || m_image.Height != height)
			{
				ReleaseImage();
				m_image = new VirtualBitmap(width, height);
				m_graphics = GraphicsEx.FromVirtualImage(m_image);
			}
			m_owner = control;
			return m_graphics;
		}

		/// <summary>
		/// Gets the bitmap behind the given Graphics, or null when the Graphics is not this
		/// buffer's.
		/// </summary>
		public VirtualBitmap GetImage(Graphics gr)
		{
			return (gr != null && gr == m_graphics) ? m_image : null;
		}

		public bool IsValid(Control control)
		{
			return m_image != null && m_owner == control && m_image.Width == Math.Max(1, control.ClientSize.Width) && m_image.Height == Math.Max(1, control.ClientSize.Height);
		}

		public void Dispose()
		{
			ReleaseImage();
		}

		private void ReleaseImage()
		{
			if (m_graphics != null)
			{
				m_graphics.Dispose();
				m_graphics = null;
			}
			if (m_image != null)
			{
				m_image.Dispose();
				m_image = null;
			}
			m_owner = null;
		}
	}

	/// <summary>
	/// Keeps the named virtual back buffers of the process.
	/// </summary>
	public static class VirtualBackBufferManager
	{
		private static Hashtable m_backBuffers = new Hashtable();

		/// <summary>
		/// All buffers by name; a missing name reads as null.
		/// </summary>
		public static Hashtable BackBuffers
		{
			get { return m_backBuffers; }
		}

		/// <summary>
		/// Gets the buffer of the given name, creating it on first use.
		/// </summary>
		public static VirtualBackBuffer GetBackBuffer(string name)
		{
			VirtualBackBuffer backBuffer = m_backBuffers[name] as VirtualBackBuffer;
			if (backBuffer == null)
			{
				backBuffer = new VirtualBackBuffer(name);
				m_backBuffers[name] = backBuffer;
			}
			return backBuffer;
		}
	}
}
