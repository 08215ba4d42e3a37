using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls.Design;

namespace Renvaren.Controls
{
	#region ImageCollection
	/// <summary>
	/// Represents a collection of images that can be accessed by the <see cref="ResourceLibrary"/>,<see cref="ComposerControl"/> and any other object.
	/// </summary>
	/// <example>
	/// <code>
	/// ImageCollection arrImage = new ImageCollection();
	/// arrImage.Add(image1);
	/// arrImage.Add(image2);
	/// arrImage.Add(image3);
	/// </code>
	/// </example>
	[Editor(typeof(Renvaren.Controls.Design.ImageCollectionEditor), typeof(UITypeEditor))]
	public class ImageCollection: CollectionBase
	{
		#region Members and Constructors
		/// <summary>
		/// Optional mirror. When it is set, every insert, remove and clear is applied to it as
		/// well, so it has to hold the same images in the same order as this collection.
		/// </summary>
		private System.Windows.Forms.ImageList	m_nativeImageList;

		/// <summary>
		/// Constructor
		/// </summary>
		public ImageCollection()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Mirror Image list
		/// </summary>
		public System.Windows.Forms.ImageList NativeImageList
		{
			get
			{
				return m_nativeImageList;
			}
			set
			{
				m_nativeImageList = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// aggregating method to return the list as an array of images, for use in attaching to an imagelist.
		/// </summary>
		/// <returns>array of images</returns>
		public Image[] ToImages()
		{
			// Throws if any stored item is not an Image, for example after an add through the
			// untyped IList interface.
			return (Image[]) InnerList.ToArray(typeof(Image));
		}

		/// <summary>
		/// Adds an image to the collection.
		/// </summary>
		/// <param name="value">Image which will be added.</param>
		public int Add(Image value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Gets the index of the image.
		/// </summary>
		/// <param name="value">Image to find.</param>
		public int IndexOf(Image value)
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// Inserts an image in the collection.
		/// </summary>
		/// <param name="index">Zero-based index of where to insert.</param>
		/// <param name="value">Image to insert.</param>
		public void Insert(int index, Image value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes the image from the collection.
		/// </summary>
		/// <param name="value">Image to remove.</param>
		public void Remove(Image value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Checks whether the image is in Collection.
		/// </summary>
		/// <param name="value">Image to check.</param>
		public bool Contains(Image value)
		{
			return List.Contains(value);
		}
		#endregion

		#region Indexers
		/// <summary>
		/// Gets or sets the image at the specified index.
		/// </summary>
		public Image this[int index]
		{
			get
			{		
				// An out-of-range index returns null instead of throwing. The setter likewise
				// ignores out-of-range writes.
				if (index >= 0 && index < List.Count)
				{
					// The read goes through InnerList, so no collection notification is raised.
					return (Image) InnerList[index];
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (index >= 0 && index < List.Count)
				{
					// A replacement raises OnSet rather than insert or remove, and OnSetComplete
					// replaces the image at this index in the mirror as well.
					List[index] = value;
				}
			}
		}
		#endregion

		#region IList Members
		/// <summary>
		/// Indicates whether the collection is readonly.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return ((IList) this).IsReadOnly;
			}
		}
		#endregion

		#region Collection Notify Methods
		/// <summary>
		/// On clear complete.
		/// </summary>
		protected override void OnClearComplete()
		{
			if (m_nativeImageList != null)
			{
				m_nativeImageList.Images.Clear();
			}
			base.OnClearComplete();
		}

		/// <summary>
		/// On insert complete.
		/// </summary>
		/// <param name="index">Position of insertion.</param>
		/// <param name="value">Object inserted.</param>
		protected override void OnInsertComplete(int index, object value)
		{
			// Adds at the end of the mirror, then rewrites the images from the given index on,
			// so an insert before the last position keeps the mirror in the same order.
			if (this.m_nativeImageList != null&& value is Image)
			{
				// The native list may rescale the image to its own ImageSize, so the mirror copy
				// can differ from the stored image.
				m_nativeImageList.Images.Add((Image)value);
				if (index < InnerList.Count - 1)
				{
					for (int i = index; i < InnerList.Count; i++)
					{
						m_nativeImageList.Images[i] = (Image)InnerList[i];
					}
				}
			}
			base.OnInsertComplete (index, value);
		}

		/// <summary>
		/// On set complete.
		/// </summary>
		/// <param name="index">Position of replacement.</param>
		/// <param name="oldValue">Object replaced.</param>
		/// <param name="newValue">New object.</param>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			if (this.m_nativeImageList != null && newValue is Image)
			{
				m_nativeImageList.Images[index] = (Image)newValue;
			}
			base.OnSetComplete (index, oldValue, newValue);
		}

		/// <summary>
		/// On remove complete.
		/// </summary>
		/// <param name="index">Position of removal.</param>
		/// <param name="value">Object removed.</param>
		protected override void OnRemoveComplete(int index, object value)
		{
			if (this.m_nativeImageList != null)
			{
				// Removal goes by index, which relies on the mirror order matching this
				// collection.
				m_nativeImageList.Images.RemoveAt(index);
			}
			base.OnRemoveComplete (index, value);
		}
		#endregion
	}
	#endregion

	#region ImageCollectionProxy

	/// <summary>
	/// Image Collection Proxy object used for unification of image collection.
	/// </summary>
	public class ImageCollectionProxy: IList, IDisposable
	{
		#region Members
		private Component m_imageList;
		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="imageList">Native image list or extended image list.</param>
		public ImageCollectionProxy(Component imageList)
		{
			m_imageList = imageList;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ImageCollectionProxy()
		{
			Dispose();
		}

		/// <summary>
		/// Disposes the image collection proxy's image list.
		/// </summary>
		public void Dispose()
		{
			// Drops only the reference. The wrapped list itself is never disposed here.
			m_imageList = null;
		}
		#endregion

		#region IList Members
		/// <summary>
		/// Adds new image.
		/// </summary>
		/// <param name="image">Image instance.</param>
		public void Add(Image image)
		{
			if (m_imageList is ImageList) 
			{
				((ImageList)m_imageList).Images.Add(image);
			}
			
			// The branches are separate ifs rather than else-if. This is harmless because one
			// object cannot be both types.
			if (m_imageList is ImageListEx)
			{
				((ImageListEx)m_imageList).Images.Add (image);
			}
		}

		/// <summary>
		/// Clears the proxied image collection.
		/// </summary>
		public void Clear()
		{
			if (m_imageList is ImageList) 
			{
				((ImageList)m_imageList).Images.Clear();
			}
			if (m_imageList is ImageListEx)
			{
				((ImageListEx)m_imageList).Images.Clear();
			}
		}

		/// <summary>
		/// Checks wheter the proxied collection contains specified image.
		/// </summary>
		public bool Contains(Image image)
		{
			if (m_imageList is ImageList) 
			{
				// The native ImageCollection's typed Contains is not used; the check goes through
				// the IList form instead.
				return ((IList)((ImageList)m_imageList).Images).Contains(image);
			}
			if (m_imageList is ImageListEx)
			{
				return ((ImageListEx)m_imageList).Images.Contains(image);
			}
			return false;
		}
		/// <summary>
		/// Gets the index of the specified image.
		/// </summary>
		public int IndexOf(Image image)
		{
			if (m_imageList is ImageList) 
			{
				return ((IList)((ImageList)m_imageList).Images).IndexOf(image);
			}
			if (m_imageList is ImageListEx)
			{
				return ((ImageListEx)m_imageList).Images.IndexOf( image);
			}
			return -1;
		}

		/// <summary>
		/// Inserts an image to specified index.
		/// </summary>
		public void Insert(int index, Image image)
		{
			if (m_imageList is ImageList) 
			{
				((IList)((ImageList)m_imageList).Images).Insert(index, image);
			}
			
			if (m_imageList is ImageListEx)
			{
				((ImageListEx)m_imageList).Images.Insert(index, image);
			}

		}

		/// <summary>
		/// Gets whether the proxied collection is read only.
		/// </summary>
		public bool IsReadOnly
		{
			
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((ImageList)m_imageList).Images.IsReadOnly;
				}
				if (m_imageList is ImageListEx)
				{
					return ((ImageListEx)m_imageList).Images.IsReadOnly;
				}
				return false;

			}

		}

		/// <summary>
		/// Removes specified image.
		/// </summary>
		public void Remove(Image image)
		{
			if (m_imageList is ImageList) 
			{
				((IList)((ImageList)m_imageList).Images).Remove(image);
			}
			
			if (m_imageList is ImageListEx)
			{
				((ImageListEx)m_imageList).Images.Remove (image);
			}
		}

		/// <summary>
		/// Removes image at specified index.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (m_imageList is ImageList) 
			{
				((ImageList)m_imageList).Images.RemoveAt (index);
			}
				
			if (m_imageList is ImageListEx)
			{
				((ImageListEx)m_imageList).Images.RemoveAt (index);
			}
		}

		/// <summary>
		/// Gets/sets image at specfified index.
		/// </summary>
		public Image this[int index]
		{
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((ImageList)m_imageList).Images[index];
				}

				if (m_imageList is ImageListEx)
				{
					return ((ImageListEx)m_imageList).Images[index];

				}
				return null;
			}
			set
			{
				if (m_imageList is ImageList) 
				{
					((ImageList)m_imageList).Images[index] = value;
				}
				
				if (m_imageList is ImageListEx)
				{
					((ImageListEx)m_imageList).Images[index] = value;
				}
			}
		}
		#endregion

		#region ICollection Members
		/// <summary>
		/// Gets the collection count.
		/// </summary>
		public int Count
		{
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((ImageList)m_imageList).Images.Count;
				}
				if (m_imageList is ImageListEx)
				{
					return ((ImageListEx)m_imageList).Images.Count;
				}
				return 0;
			}
		}
		#endregion

		#region IEnumerable Members
		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (m_imageList is ImageList) 
			{
				return ((ImageList)m_imageList).Images.GetEnumerator();
			}
			if (m_imageList is ImageListEx)
			{
				return ((ImageListEx)m_imageList).Images.GetEnumerator();
			}
			// A null enumerator causes foreach over an unsupported or disposed proxy to throw.
			return null;
		}
		#endregion

		#region Explicit interface implementation
		object IList.this[int index]
		{
			get
			{
				return this[index];	
			}
			set
			{
				this[index] = value as Image;
			}
		}
		bool IList.IsFixedSize
		{
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((IList)((ImageList)m_imageList).Images).IsFixedSize;
				}
				
				if (m_imageList is ImageListEx)
				{
					return ((IList)((ImageListEx)m_imageList).Images).IsFixedSize;
				}
				return false;

			}
		}
		bool IList.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}


		int IList.Add(object value)
		{
			this.Add (value as Image);
			// Assumes the image was appended at the end. This reports an index even when the
			// wrapped list is unsupported and nothing was added.
			return this.Count - 1;
		}
		void IList.Clear()
		{
			this.Clear();
		}
		bool IList.Contains(object value)
		{
			// Items that are not Image become null before they are forwarded.
			return this.Contains(value as Image);
		}
		int IList.IndexOf(object value)
		{
			return this.IndexOf(value as Image);
		}
		void IList.Insert(int index, object value)
		{
			this.Insert (index, value as Image);
		}
		void IList.Remove(object value)
		{
			this.Remove (value as Image);
		}
		void IList.RemoveAt(int index)
		{
			this.RemoveAt (index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			if (m_imageList is ImageList) 
			{
				((ICollection)((ImageList)m_imageList).Images).CopyTo(array ,index);
			}

			if (m_imageList is ImageListEx)
			{
				((ICollection)((ImageListEx)m_imageList).Images ).CopyTo( array ,index);
			}
		}
		int ICollection.Count
		{
			get
			{
				return this.Count;
			}
		}
		bool ICollection.IsSynchronized
		{
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((ICollection)((ImageList)m_imageList).Images).IsSynchronized;
				}
				if (m_imageList is ImageListEx)
				{
					return ((ICollection)((ImageListEx)m_imageList).Images).IsSynchronized;
				}
				return false;
			}
		}
		object ICollection.SyncRoot
		{
			get
			{
				if (m_imageList is ImageList) 
				{
					return ((ICollection)((ImageList)m_imageList).Images).SyncRoot;
				}
				if (m_imageList is ImageListEx)
				{
					return ((ICollection)((ImageListEx)m_imageList).Images).SyncRoot;
				}
				return null;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
	}
	#endregion

	#region ImageListEx
	/// <summary>
	/// Image list.
	/// </summary>
	/// <example>
	/// <code>
	/// ImageListEx images = new ImageListEx();
	/// images.ImageSize = new Size(16, 16);
	/// images.Images.Add(image1);
	/// images.Images.Add(image2);
	/// images.Images.Add(image3);
	/// toolbar.Images = images;
	/// </code></example>
	[Designer(typeof(Renvaren.Controls.Design.ImageListExDesigner))]
	public class ImageListEx: Component, IConvertible, ISupportInitialize
	{
		/// <summary>
		/// Created lazily by NativeImageList or supplied by the wrapping constructor. Once created
		/// it is kept in step through Images.NativeImageList.
		/// </summary>
		private System.Windows.Forms.ImageList	m_imageList; // mirrors all imagelist calls, and all control style image lists use it for a native control requirement

		/// <summary>
		/// Static constructor.
		/// </summary>
		static ImageListEx()
		{
		}

		#region constructor/destructor
		private ImageCollection m_images = new ImageCollection();
		private Size m_imageSize = new Size(16, 16);
		private SizeF m_autoScaleDimensions = new SizeF(0, 0);
		private SizeF m_currentAutoScaleDimensions = new SizeF(0, 0);
		/// <summary>
		/// Constructor
		/// </summary>
		public ImageListEx()
		{
		}

		/// <summary>
		/// Constructor that initializes a new instance of the ImageListEx class using the specified existing image list.
		/// </summary>
		/// <param name="imageList">An existing image list whcih will be used for new instance initialization.</param>
		public ImageListEx(ImageList imageList)
		{
			// The native list is taken over, not copied, and Dispose disposes it.
			m_imageList = imageList;
			m_imageSize = imageList.ImageSize;
			// The managed list must be filled before the mirror is attached. Otherwise each Add
			// would be echoed back into the native list and duplicate every image.
			this.ReloadManagedImageList();
			this.Images.NativeImageList = m_imageList;
		}
		
		/// <summary>
		/// Relases all resources.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Clearing first also clears the native mirror through OnClearComplete, before
				// that list is disposed.
				m_images.Clear();
				if(m_imageList != null)
				{
					m_imageList.Dispose();
				}
			}
			m_imageList = null;
			base.Dispose (disposing);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets images.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ImageCollection	Images
		{
			get
			{
				return m_images;
			}
		}

		/// <summary>
		/// Gets or sets image size.
		/// </summary>
		[DefaultValue(typeof(Size),"16, 16")]
		public Size ImageSize
		{
			get
			{
				return m_imageSize;
			}
			set
			{
				if(m_imageSize != value)
				{
					// The check runs only when the size changes, so setting the current size again
					// never throws.
					if (value.Width < 1 || value.Height <1)
					{
						throw new System.ArgumentException("ImageSize must be equal or greater then 1.");
					}

					m_imageSize = value;
					if(m_imageList != null)
					{
						// The native list is emptied and refilled from the managed images so that
						// every image is rendered again at the new size.
						m_imageList.Images.Clear();
						// The native size is capped at 256 per side by SetNativeImageListSize,
						// while the ImageSize property keeps the full requested size.
						SetNativeImageListSize(m_imageSize);
						ReloadNativeImageList();
					}
				}
			}
		}

		/// <summary>
		/// Holds the underlying Windows.Forms.ImageList
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public System.Windows.Forms.ImageList NativeImageList
		{
			get
			{
				if (m_imageList == null)
				{
					m_imageList = new System.Windows.Forms.ImageList();
					m_imageList.ColorDepth = ColorDepth.Depth32Bit;
					// The order matters: set the size, then fill, then attach the mirror.
					// Attaching first would make later adds insert twice.
					SetNativeImageListSize(ImageSize);
					ReloadNativeImageList();
					Images.NativeImageList = m_imageList;
				}
				return m_imageList;
			}
		}

		/// <summary>
		/// Gets autoscale dimensions.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(Size),"0, 0")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public SizeF AutoScaleDimensions
		{
			get
			{
				return m_autoScaleDimensions;
			}
			set
			{
				m_autoScaleDimensions = value;
			}
		}

		/// <summary>
		/// Gets current autoscale dimensions.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public SizeF CurrentAutoScaleDimensions
		{
			get
			{
				return m_currentAutoScaleDimensions;
			}
			set
			{
				m_currentAutoScaleDimensions = value;
			}
		}
		/// <summary>
		/// Scales image.
		/// </summary>
		/// <param name="factor">Scaling factor.</param>
		public virtual void Scale(SizeF factor)
		{
			if( factor.Width != 1f || factor.Height != 1f )
			{ // if the form has chosen some scaling
				// For example, 16x16 at factor 1.5 becomes 24x24. Any change through ImageSize
				// rebuilds the native list.
				ImageSize = new Size( (int)Math.Round(ImageSize.Width * factor.Width), (int)Math.Round(ImageSize.Height * factor.Height) );
			}
		}
		#endregion

		#region ToString
		/// <summary>
		/// Returns a string describing the image list.
		/// </summary>
		/// <returns>Description of the image list.</returns>
		public override string ToString()
		{
			string str = base.ToString();
			if(Images != null)
			{
				return (str + " Images.Count: " + Images.Count.ToString(CultureInfo.CurrentCulture) + ", ImageSize: " + ImageSize.ToString());
			}
			return str;
		}
		#endregion

		#region Draw
		/// <summary>
		/// Draws the image at the specified index.
		/// </summary>
		/// <param name="g">The graphics to use for drawing.</param>
		/// <param name="pt">The point at which to draw the image.</param>
		/// <param name="index">The zero-based index of the image to draw.</param>
		public void Draw(Graphics g, Point pt, int index)
		{
			Draw(g, pt.X, pt.Y, index);
		}

		/// <summary>
		/// Draws the image at the specified index.
		/// </summary>
		/// <param name="g">The graphics to use for drawing.</param>
		/// <param name="x">The x-coordinate at which to draw the image.</param>
		/// <param name="y">The y-coordinate at which to draw the image.</param>
		/// <param name="index">The zero-based index of the image to draw.</param>
		public void Draw(Graphics g, int x, int y, int index)
		{
			Draw(g, x, y, 0, 0, index);
		}

		/// <summary>
		/// Draws the image at the specified index.
		/// </summary>
		/// <param name="g">The graphics to use for drawing.</param>
		/// <param name="x">The x-coordinate at which to draw the image.</param>
		/// <param name="y">The y-coordinate at which to draw the image.</param>
		/// <param name="width">The width at which to draw the image.</param>
		/// <param name="height">The height at which a raw the image.</param>
		/// <param name="index">The zero-based index of the image to draw.</param>
		public void Draw(Graphics g, int x, int y, int width, int height, int index)
		{
			// An out-of-range index gives a null image from the collection and then throws on
			// img.Width.
			Image img = m_images[index];
			Rectangle srcRect = new Rectangle(0, 0, img.Width, img.Height);
			// A width or height of 0 means use ImageSize for that dimension.
			Rectangle dstRect = new Rectangle(x, y, width == 0 ? ImageSize.Width : width, height == 0 ? ImageSize.Height : height);
			Renvaren.Drawing.GraphicsEx.DrawImageEx(g, img, dstRect, srcRect);
		}
		#endregion

		#region Helper methods
		private void ReloadNativeImageList()
		{
			if (m_imageList != null)
			{
				// Appends to the native list without clearing it, so callers clear it first
				// whenever it may already hold images.
				m_imageList.Images.AddRange(Images.ToImages());	
			}
		}

		private void ReloadManagedImageList()
		{
			if (m_imageList != null)
			{
				// Appends copies of the native images. Nothing is removed from the managed list
				// first.
				foreach (Image img in m_imageList.Images)
				{
					Images.Add(img);
				}
			}
		}

		private void SetNativeImageListSize(Size size)
		{
			// Keeps the aspect ratio while capping the longer side at 256. For example, 512x128
			// becomes 256x64. Integer division rounds down, so 300x299 becomes 256x255.
			if (size.Width > 256 || size.Height > 256)
			{
				if (size.Width > size.Height)
				{
					size.Height = size.Height * 256 / size.Width;
					size.Width = 256;
				}
				else
				{
					size.Width = size.Width * 256 / size.Height;
					size.Height = 256;
				}
			}
			m_imageList.ImageSize = size;
		}

		#endregion
	
		#region IUConvertible overloads
		/// <summary>
		/// Implicit cast,
		/// </summary>
		/// <param name="imageList">Image list to convert.</param>
		/// <returns>The underlying native image list.</returns>
		public static implicit operator System.Windows.Forms.ImageList(ImageListEx imageList)
		{

			// A null ImageListEx gives a null ImageList.
			IConvertible ic = imageList;
			if (ic!= null)
			{
				return ic.ToType( typeof(System.Windows.Forms.ImageList), null) as System.Windows.Forms.ImageList;
			}

			return null;

		}

		/// <summary>
		/// Implicit cast from a native image list.
		/// </summary>
		/// <param name="imageList">Native image list to wrap.</param>
		/// <returns>New image list wrapping the native one.</returns>
		public static implicit operator ImageListEx(System.Windows.Forms.ImageList imageList)
		{
			// Each conversion creates a new wrapper that takes ownership of the same native list.
			return new ImageListEx(imageList);

		}
		
		TypeCode IConvertible.GetTypeCode()
		{
			return TypeCode.Object;
		}
		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new NotSupportedException();

		}
		byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new NotSupportedException();

		}
		char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		short IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		int IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		long IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		float IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		string IConvertible.ToString(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(System.Windows.Forms.ImageList))
			{
				// The property is read through TypeDescriptor, so a designer that shadows
				// NativeImageList supplies its own value.
				PropertyDescriptor p = TypeDescriptor.GetProperties(this)["NativeImageList"];
				if (p != null)
				{
					return p.GetValue(this);
				}
				else
				{
					return NativeImageList;
				}
			}
			// Any other target type returns this object unchanged instead of throwing.
			return this;
		}
		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new NotSupportedException();
		}
		#endregion
		#region ISupportInitialize Members

		void ISupportInitialize.BeginInit()
		{
			
		}

		void ISupportInitialize.EndInit()
		{
			// At design time no DPI scaling is applied, so the serialized image size stays as it
			// was authored.
			if (this.Site != null && this.Site.DesignMode)
				return;
			this.CurrentAutoScaleDimensions = new SizeF(Renvaren.Drawing.GraphicsEx.CurrentDpi.Width,Renvaren.Drawing.GraphicsEx.CurrentDpi.Height);
			// AutoScaleDimensions of 0 means no saved DPI, so no scaling is done. For example,
			// authored at 96 and loaded at 144 gives a factor of 1.5.
			if (this.AutoScaleDimensions.Width != 0 && this.AutoScaleDimensions.Height != 0)
			{
				SizeF factor = new SizeF(CurrentAutoScaleDimensions.Width / AutoScaleDimensions.Width,CurrentAutoScaleDimensions.Height / AutoScaleDimensions.Height);		
				this.Scale (factor);
			}
		}

		#endregion
	}
	#endregion	
}
