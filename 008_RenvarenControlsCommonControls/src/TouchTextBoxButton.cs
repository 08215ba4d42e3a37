/*
 * Provides a button component that a host control draws and hit-tests, plus an ordered collection
 * that owns such buttons and relays their events. The host passes in the Graphics, the button
 * bounds and the mouse coordinates, because the button keeps no bounds of its own. Each property
 * setter that changes a value raises the button's Changed event, so the host can relayout or
 * repaint. The collection subscribes to each button it receives and re-raises that button's
 * Changed and Click events together with the button's index. It also scales newly added buttons to
 * its last scale factor and raises Inserted, Removed and Cleared as its contents change.
 */
using System;
using System.ComponentModel;
using System.Collections;

using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Controls.CommonControls
{
	#region TouchTextBoxButton
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	[Designer(typeof(Design.TouchTextBoxButtonDesigner), typeof(System.ComponentModel.Design.IDesigner))]
	[DefaultEvent("Click")]
	public class TouchTextBoxButton: System.ComponentModel.Component
	{
		#region Fields
		/// <summary>
		/// The last factor passed to Scale, kept so that a repeated call with the same factor does
		/// not resize the button again.
		/// </summary>
		private SizeF m_scaleFactor = new SizeF(1, 1);

		/// <summary>
		/// Null stands for "no name"; the getter maps it back to an empty string.
		/// </summary>
		private string m_name = "";
		/// <summary>
		/// Changed only through the internal setter; nothing in this class derives it from
		/// VisibleMode.
		/// </summary>
		private bool m_visible = false;
		private TouchTextBoxButtonVisibleMode m_visibleMode = TouchTextBoxButtonVisibleMode.Always;
		private Size m_size = new Size(16, 16);
		private TouchTextBoxButtonAlignment m_alignment = TouchTextBoxButtonAlignment.Left;

		private Image m_image = null;
		private Image m_imagePushed = null;
		private bool m_pushed = false;
		private TouchTextBoxButtonStyle m_butonStyle = TouchTextBoxButtonStyle.PushButton;

		private bool m_autoResize = false;
		private bool m_autoTransparent = false;
		private Color m_transparentColor = Color.Transparent;
		/// <summary>
		/// One instance is reused for every draw; GetImageAttributes resets its color key each
		/// time, and Dispose releases it.
		/// </summary>
		private ImageAttributes m_imageAttributes = new ImageAttributes();
		#endregion Fields

		#region Constructor, Destructor
		public TouchTextBoxButton()
		{
		}

		/// <summary>
		/// The attributes object is disposed only when disposing is true, but the fields and both
		/// events are cleared in either case, which also drops any collection handlers still
		/// subscribed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_imageAttributes != null)
				{
					IDisposable temp = m_imageAttributes as IDisposable;
					if (temp != null) temp.Dispose();					
				}
			}
			m_imageAttributes = null;
			m_image = null;
			m_imagePushed = null;
			Changed = null;
			Click = null;
			base.Dispose(disposing);
		}
		#endregion Constructor, Destructor

		#region Operations
		/// <summary>
		/// Multiplies the current Size rather than an original size, so different factors compound:
		/// a 16x16 button scaled by 2 becomes 32x32, then scaling by 1.5 gives 48x48, not 24x24.
		/// The int casts truncate fractions, and the Size setter raises Changed.
		/// </summary>
		public virtual void Scale(SizeF factor)
		{
			if (m_scaleFactor != factor)
			{
				this.Size = new Size((int)(this.Size.Width * factor.Width), (int)(this.Size.Height * factor.Height));
			}
			m_scaleFactor = factor;
		}
		#endregion Operations

		#region Properties
		/// <summary>
		/// Gets or sets the name of the button.
		/// </summary>
		[Browsable(false)]
		public string Name
		{
			get
			{
				return m_name != null ? m_name : "";
			}
			set
			{
				// Null and empty are both stored as null.
				m_name = string.IsNullOrEmpty(value) ? null : value;
			}
		}

		/// <summary>
		/// Gets or sets the button size.
		/// </summary>
		[Description("The size of the button in pixels.")]
		[Category("Layout")]
		[DefaultValue(typeof(Size), "16, 16")]
		public Size Size
		{
			get { return m_size; }
			set
			{
				// The equality guard keeps Changed from firing when the value is unchanged; the
				// other setters follow the same pattern.
				if (m_size != value)
				{
					m_size = value;
					this.OnChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the alignment of the button.
		/// </summary>
		[Description("The position of the button.")]
		[Category("Layout")]
		public TouchTextBoxButtonAlignment Alignment
		{
			get
			{
				return m_alignment;
			}
			set
			{
				if (m_alignment != value)
				{
					m_alignment = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// A designer helper function - do not use directly in your code
		/// </summary>
		protected virtual bool ShouldSerializeAlignment()
		{
			// The designer writes Alignment only when it differs from Left, which serves as the
			// default in place of a DefaultValue attribute.
			return this.Alignment != TouchTextBoxButtonAlignment.Left;
		}

		/// <summary>
		/// Gets or sets image used to display unpressed state.
		/// </summary>
		[Category("Appearance")]
		[Description("The image used to display unpressed state.")]
		[DefaultValue(null)]
		public Image Image
		{
			get { return m_image; }
			set
			{
				if (m_image != value)
				{
					m_image = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets image used to display pressed state.
		/// </summary>
		[Category("Appearance")]
		[Description("The image used to display pressed state.")]
		[DefaultValue(null)]
		public Image ImagePushed
		{
			get { return m_imagePushed; }
			set
			{
				if (m_imagePushed != value)
				{
					m_imagePushed = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the state of push button.
		/// Applies only when Style is set to ToggleButton.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Pushed
		{
			get { return m_pushed; }
			set
			{
				if (m_pushed != value)
				{
					// Draw reads Pushed to choose between Image and ImagePushed, so toggling it
					// changes the rendered image.
					m_pushed = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets style of the button.
		/// </summary>
		[Description("Indicates what style of TouchTextBoxButton this will be.")]
		[Category("Behavior")]
		public TouchTextBoxButtonStyle Style
		{
			get { return m_butonStyle; }
			set
			{
				if (m_butonStyle != value)
				{
					m_butonStyle = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// A designer helper function - do not use directly in your code
		/// </summary>
		protected virtual bool ShouldSerializeStyle()
		{
			return this.Style != TouchTextBoxButtonStyle.PushButton;
		}

		/// <summary>
		/// Gets or sets whether the image will stretch to fit the button size.
		/// </summary>
		[Description("Determine whether the images will stretch to fit the button size.")]
		[Category("Appearance")]
		[DefaultValue(false)]
		public bool AutoResize
		{
			get { return m_autoResize; }
			set
			{
				if (m_autoResize != value)
				{
					m_autoResize = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the pixel at {0, 0} in images will be used as transparent color.
		/// </summary>
		[Description("Determine whether the pixel at {0, 0} in images will be used as transparent color.")]
		[Category("Appearance")]
		[DefaultValue(false)]
		public bool AutoTransparent
		{
			get { return m_autoTransparent; }
			set
			{
				if (m_autoTransparent != value)
				{
					m_autoTransparent = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets transparent color used to display images.
		/// </summary>
		[Description("The transparent color used to display images.")]
		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Transparent")]
		public Color TransparentColor
		{
			get { return m_transparentColor; }
			set
			{
				if (m_transparentColor != value)
				{
					// Color.Empty is stored as Color.Transparent, which GetImageAttributes treats
					// as "no color key".
					if (value.IsEmpty) value = Color.Transparent;
					m_transparentColor = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the button is visible or hidden.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Visible
		{
			get
			{
				return m_visible;
			}
			internal set
			{
				m_visible = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the button is visible or hidden.
		/// </summary>
		[Description("Determines whether the button is visible or hidden.")]
		[Category("Behavior")]
		public TouchTextBoxButtonVisibleMode VisibleMode
		{
			get
			{
				return m_visibleMode;
			}
			set
			{
				if (m_visibleMode != value)
				{
					m_visibleMode = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// A designer helper function - do not use directly in your code
		/// </summary>
		protected virtual bool ShouldSerializeVisibleMode()
		{
			return ((this.VisibleMode != TouchTextBoxButtonVisibleMode.Always));
		}
		#endregion

		#region Drawing Functions


		/// <summary>
		/// Draws the button.
		/// </summary>
		public virtual void Draw(Graphics gr, Rectangle drawBounds)
		{
			// Uses ImagePushed only while Pushed and only if that image is set; otherwise it falls
			// back to Image.
			Image activeImage = Image;

			// use pushed image instead of normal image if defined
			// with style pushed button or toggle button that is now selected
			if (Pushed && ImagePushed != null)
			{
				activeImage = ImagePushed;
			}

			if (activeImage != null)
			{
				Rectangle bounds = drawBounds;
				if (!AutoResize)
				{
					// Centers the image at its natural size. For example, 24x24 bounds and a 16x16
					// image give an offset of 4,4. An image larger than the bounds gets a negative
					// offset and extends past them.
					bounds = new Rectangle(
						drawBounds.X + (drawBounds.Width - activeImage.Width) / 2,
						drawBounds.Y + (drawBounds.Height - activeImage.Height) / 2,
						activeImage.Width, activeImage.Height);
				}
				// The source rectangle always covers the whole image; transparency comes only from
				// the color key in the attributes.
				Renvaren.Drawing.GraphicsEx.DrawImageEx(gr, activeImage,
					bounds, 0, 0, activeImage.Width, activeImage.Height,
					GetImageAttributes(activeImage));
			}
			else
			{
				// With no image, an outline is drawn instead. A 1-pixel GDI+ rectangle outline
				// covers width+1 by height+1 pixels, so shrinking by one keeps it inside
				// drawBounds.
				drawBounds.Width--;
				drawBounds.Height--;
				using (Pen p = new Pen(Color.Black))
				{
					gr.DrawRectangle(p, drawBounds);
				}
			}
		}
		#endregion

		/// <summary>
		/// A push button only becomes pressed here and clicks later in MouseUp; any other style
		/// clicks immediately on the press. A press outside the bounds does nothing.
		/// </summary>
		public virtual void MouseDown(Rectangle bounds, int x, int y)
		{
			if (bounds.Contains(x, y))
			{
				if (this.Style == TouchTextBoxButtonStyle.PushButton)
				{
					this.Pushed = true;
				}
				else
				{
					this.PerformClick();
				}
			}
		}

		/// <summary>
		/// Sets Pushed to whether the point lies in the bounds on every call, whatever the mouse
		/// button state. Dragging off a pressed push button releases it, and that cancels the click
		/// in MouseUp.
		/// </summary>
		public virtual void MouseMove(Rectangle bounds, int x, int y)
		{
			// for push buttons update button state
			if (this.Style == TouchTextBoxButtonStyle.PushButton)
			{
				this.Pushed = bounds.Contains(x, y);
			}
		}

		/// <summary>
		/// The coordinates are ignored. A click happens only if the button is still pushed, that
		/// is, if the last MouseDown or MouseMove left the point inside. Pushed is cleared before
		/// PerformClick, so Click handlers see the released state.
		/// </summary>
		public virtual void MouseUp(Rectangle bounds, int x, int y)
		{
			// for push buttons invoke click if button is pushed
			if (this.Style == TouchTextBoxButtonStyle.PushButton)
			{
				bool wasPushed = this.Pushed;
				this.Pushed = false;
				if (wasPushed)
				{
					PerformClick();
				}
			}
		}

		/// <summary>
		/// A toggle button flips Pushed, which raises Changed, before Click fires, so handlers read
		/// the new state. Push buttons leave Pushed untouched here.
		/// </summary>
		public virtual void PerformClick()
		{
			if (this.Style == TouchTextBoxButtonStyle.ToggleButton)
			{
				this.Pushed = !this.Pushed;
			}
			this.OnClick(EventArgs.Empty);
		}


		/// <summary>
		/// Returns the shared attributes instance, so the result is valid only until the next call.
		/// A color key whose low and high values are equal makes exactly that one color
		/// transparent.
		/// </summary>
		private ImageAttributes GetImageAttributes(Image image)
		{
			Color transparentColor = TransparentColor;

			// use color at {0, 0} as transparent color
			if (AutoTransparent)
			{
				bool disposeBitmap = false;
				// An image that is not a Bitmap is rasterized into a temporary Bitmap so that
				// GetPixel can read it; that copy is disposed right after the pixel is read.
				Bitmap bitmap = image as Bitmap;
				if (bitmap == null)
				{
					bitmap = new Bitmap(image);
					disposeBitmap = true;
				}
				if (bitmap != null)
				{
					// AutoTransparent overrides TransparentColor with the image's top-left pixel.
					transparentColor = bitmap.GetPixel(0, 0);
					if (disposeBitmap)
					{
						bitmap.Dispose();
					}
				}
			}

			// set the color key
			if (transparentColor == Color.Transparent)
			{
				m_imageAttributes.ClearColorKey();
			}
			else
			{
				m_imageAttributes.SetColorKey(transparentColor, transparentColor);
			}

			return m_imageAttributes;
		}

		/// <summary>
		/// Occurs when the button property changed.
		/// </summary>
		[Description("Occurs when the button property changed.")]
		[Category("Property Changed")]
		public event EventHandler Changed;

		/// <summary>
		/// Raised by every property setter after a real change, and by Scale through the Size
		/// setter.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, e);
			}
		}

		/// <summary>
		/// Occurs when the button is clicked.
		/// </summary>
		[Description("Occurs when the button is clicked.")]
		[Category("Action")]
		public event EventHandler Click;

		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
			{
				Click(this, e);
			}
		}
	}
	#endregion TouchTextBoxButton

	#region TouchTextBoxButtonCollection
	/// <summary>
	/// Backed by an ArrayList with IList implemented explicitly. The typed public methods route
	/// through the List property, so additions, insertions and removals pass through the explicit
	/// members that scale buttons and attach or detach event handlers.
	/// </summary>
	public class TouchTextBoxButtonCollection:IList
	{
		#region Fields
		/// <summary>
		/// Applied to each button as it is inserted, and updated by Scale.
		/// </summary>
		private SizeF m_scaleFactor = new SizeF(1, 1);
		private ArrayList m_list;
		/// <summary>
		/// Created once in the constructor and reused for every subscribe and unsubscribe.
		/// </summary>
		private EventHandler m_buttonChanged;
		private EventHandler m_buttonClick;
		#endregion Fields
		#region Constructor
		public TouchTextBoxButtonCollection()
		{
			m_list = new ArrayList();
			m_buttonChanged = new EventHandler(this.ButtonChanged);
			m_buttonClick = new EventHandler(this.ButtonClick);
		}
		#endregion Constructor

		#region IList Methods
		public int Add(TouchTextBoxButton button)
		{
			return List.Add(button);
		}

		/// <summary>
		/// Detaches every button and then raises a single Cleared event with a null button and
		/// index -1; no Removed events are raised for the individual buttons.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < this.Count; i++)
			{
				RemoveButtonEvents(this[i]);
			}
			this.InnerList.Clear();
			this.OnCleared(new TouchTextBoxButtonEventArgs(null, -1));
		}

		public bool Contains(TouchTextBoxButton button)
		{
			return List.Contains(button);
		}

		public int IndexOf(TouchTextBoxButton button)
		{
			return List.IndexOf(button);
		}

		public void Insert(int index, TouchTextBoxButton button)
		{
			List.Insert(index, button);
		}

		public void Remove(TouchTextBoxButton button)
		{
			List.Remove(button);
		}

		/// <summary>
		/// The range check comes first. Handlers are detached before removal, and Removed fires
		/// afterwards with the old index, so handlers see the collection without the button.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (index < 0 || index >= this.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			TouchTextBoxButton button = this[index];
			RemoveButtonEvents(button);
			this.InnerList.RemoveAt(index);
			this.OnRemoved(new TouchTextBoxButtonEventArgs(button, index));
		}

		#endregion IList Methods

		#region IList Properties
		public int Count
		{
			get
			{
				return this.InnerList.Count;
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// The getter casts, so a non-button object stored through IList.Add throws
		/// InvalidCastException here. The setter replaces an item by removing and reinserting it,
		/// raising Removed and then Inserted.
		/// </summary>
		public TouchTextBoxButton this[int index]
		{
			get
			{
				return (TouchTextBoxButton)this.List[index];
			}
			set
			{
				this.List[index] = value;
			}
		}

		/// <summary>
		/// Returns this collection viewed as IList, so calls made through it reach the explicit
		/// implementations below.
		/// </summary>
		protected IList List
		{
			get { return this as IList; }
		}

		protected ArrayList InnerList
		{
			get { return this.m_list; }
		}
		#endregion IList Properties

		private void AddButtonEvents(TouchTextBoxButton button)
		{
			if (button != null)
			{
				button.Changed += this.m_buttonChanged;
				button.Click += this.m_buttonClick;
			}
		}

		private void RemoveButtonEvents(TouchTextBoxButton button)
		{
			if (button != null)
			{
				button.Changed -= this.m_buttonChanged;
				button.Click -= this.m_buttonClick;
			}
		}

		/// <summary>
		/// Forwards the factor to each button, and each button applies it to its current size, so
		/// the scaling compounds as described for the button.
		/// </summary>
		public virtual void Scale(SizeF factor)
		{
			if (m_scaleFactor != factor)
			{
				foreach (TouchTextBoxButton buton in this)
				{
					buton.Scale(factor);
				}
			}
			m_scaleFactor = factor;
		}

		#region IList Events
		public event TouchTextBoxButtonEventHandler Inserted;
		public event TouchTextBoxButtonEventHandler Removed;
		public event TouchTextBoxButtonEventHandler Cleared;
		public event TouchTextBoxButtonEventHandler Changed;
		public event TouchTextBoxButtonEventHandler Click;

		protected virtual void OnInserted(TouchTextBoxButtonEventArgs e)
		{
			if (this.Inserted != null)
			{
				this.Inserted(this, e);
			}
		}
		protected virtual void OnRemoved(TouchTextBoxButtonEventArgs e)
		{
			if (this.Removed != null)
			{
				this.Removed(this, e);
			}
		}

		protected virtual void OnCleared(TouchTextBoxButtonEventArgs e)
		{
			if (this.Cleared != null)
			{
				this.Cleared(this, e);
			}
		}

		protected virtual void OnChanged(TouchTextBoxButtonEventArgs e)
		{
			if (this.Changed != null)
			{
				this.Changed(this, e);
			}
		}

		protected virtual void OnClick(TouchTextBoxButtonEventArgs e)
		{
			if (this.Click != null)
			{
				this.Click(this, e);
			}
		}

		/// <summary>
		/// Looks up the button's current position with a linear search. A button added twice is
		/// subscribed twice, so each change is relayed twice, both times with its first index.
		/// </summary>
		private void ButtonChanged(object sender, EventArgs e)
		{
			TouchTextBoxButton button = sender as TouchTextBoxButton;
			if (button != null)
			{
				int index = this.IndexOf(button);
				this.OnChanged(new TouchTextBoxButtonEventArgs(sender as TouchTextBoxButton, index));
			}
		}

		private void ButtonClick(object sender, EventArgs e)
		{
			TouchTextBoxButton button = sender as TouchTextBoxButton;
			if (button != null)
			{
				int index = this.IndexOf(button);
				this.OnClick(new TouchTextBoxButtonEventArgs(sender as TouchTextBoxButton, index));
			}
		}

		#endregion IList Events

		#region IList Interface Implementation
		/// <summary>
		/// Accepts any object, but only buttons are scaled and hooked. Inserted fires before the
		/// handlers are attached, so Changed events from the scaling step, or from Inserted
		/// handlers, are not relayed. A null value is stored and reported with a null button.
		/// </summary>
		int IList.Add(object value)
		{
			int retVal = this.InnerList.Add(value);

			TouchTextBoxButton button = value as TouchTextBoxButton;
			if (button != null)
			{
				button.Scale(m_scaleFactor);
			}
			this.OnInserted(new TouchTextBoxButtonEventArgs(button, retVal));
			AddButtonEvents(button);

			return retVal;
		}

		bool IList.Contains(object value)
		{
			return InnerList.Contains(value);
		}

		int IList.IndexOf(object value)
		{
			return this.InnerList.IndexOf(value);
		}

		/// <summary>
		/// Behaves like Add at a given position; the ArrayList throws if the index is outside 0 to
		/// Count.
		/// </summary>
		void IList.Insert(int index, object value)
		{
			this.InnerList.Insert(index, value);

			TouchTextBoxButton button = value as TouchTextBoxButton;
			if (button != null)
			{
				button.Scale(m_scaleFactor);
			}
			this.OnInserted(new TouchTextBoxButtonEventArgs(button, index));
			AddButtonEvents(button);
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		/// <summary>
		/// Does nothing when the value is not in the collection.
		/// </summary>
		void IList.Remove(object value)
		{
			int index = this.List.IndexOf(value);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		object IList.this[int index]
		{
			get { return this.m_list[index]; }
			set
			{
				// RemoveAt throws for an index equal to Count, so the indexer cannot append; the
				// new value takes the same position.
				this.RemoveAt(index);
				this.List.Insert(index, value);
			}
		}
		#endregion IList Interface Implementation

		#region ICollection Implementation
		/// <summary>
		/// Copies the stored objects as they are, with no type check.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			this.InnerList.CopyTo(array, index);
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return this.InnerList.IsSynchronized; }
		}

		object System.Collections.ICollection.SyncRoot
		{
			get { return this.InnerList.SyncRoot; }
		}
		#endregion ICollection Implementation

		#region IEnumulator
		#region TouchTextBoxButtonEnumerator class
		/// <summary>
		/// Reads the live collection by index on each step with no change tracking. Adding or
		/// removing items during a foreach can therefore skip or repeat elements instead of
		/// throwing.
		/// </summary>
		private class TouchTextBoxButtonEnumerator:System.Collections.IEnumerator
		{
			private TouchTextBoxButtonCollection m_list;
			private int m_index = -1;
			private TouchTextBoxButton m_currentElement = null;

			public TouchTextBoxButtonEnumerator(TouchTextBoxButtonCollection list)
			{
				this.m_list = list;
				m_index = -1;
				m_currentElement = null;
			}

			public TouchTextBoxButton Current
			{
				get
				{
					// Throws before the first MoveNext and after the enumeration has passed the
					// end.
					if (m_index < 0)
					{
						throw new InvalidOperationException();
					}
					if (m_index > (m_list.Count - 1))
					{
						throw new InvalidOperationException();
					}
					return m_currentElement;
				}
			}

			public bool MoveNext()
			{
				// Each step advances the index and loads the element at that index from the live
				// collection.
				if (this.m_index < (m_list.Count - 1))
				{
					this.m_currentElement = m_list[++this.m_index];
					return true;
				}
				else
				{
					// Parks the index at Count, so Current throws after the end is reached.
					m_index = m_list.Count;
					return false;
				}
			}

			public void Reset()
			{
				m_index = -1;
				m_currentElement = null;
			}

			object IEnumerator.Current
			{
				get { return this.Current; }
			}
		}
		#endregion TouchTextBoxButtonEnumerator class

		public IEnumerator GetEnumerator()
		{
			return new TouchTextBoxButtonEnumerator(this);
		}
		#endregion IEnumulator
	}
	#endregion TouchTextBoxButtonCollection

	#region TouchTextBoxButtonEventArgs
	/// <summary>
	/// Provides data for the <see cref="TouchTextBoxButtonCollection">TouchTextBoxButtonCollection</see> events.
	/// </summary>
	public class TouchTextBoxButtonEventArgs
	{
		/// <summary>
		/// Index is -1 for Cleared events and for buttons that IndexOf cannot find.
		/// </summary>
		private TouchTextBoxButton m_button;
		private int m_index;
		/// <summary>
		/// Initializes a new instance of the <see cref="TouchTextBoxButtonEventArgs"></see> class.
		/// </summary>
		/// <param name="button">A <see cref="TouchTextBoxButton">Button</see> specifying the element.</param>
		/// <param name="index">An <see cref="T:System.Int32">Int32</see> specifying the index at which the element is located. </param>
		public TouchTextBoxButtonEventArgs(TouchTextBoxButton button, int index)
		{
			m_button = button;
			m_index = index;
		}

		/// <summary>
		/// Gets the touch text box button.
		/// </summary>
		public TouchTextBoxButton Button
		{
			get
			{
				return m_button;
			}
		}

		/// <summary>
		/// Gets the index.
		/// </summary>
		public int Index
		{
			get
			{
				return m_index;
			}
		}
	}
	#endregion TouchTextBoxButtonEventArgs
}
