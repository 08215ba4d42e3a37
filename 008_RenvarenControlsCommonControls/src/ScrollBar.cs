/*
 * Wraps a scroll bar control that sits in a parent's control collection. Its range, step sizes,
 * value, visibility and bounds are kept in cached fields, which are pushed to whichever control is
 * attached and read back from it on each get. Each subclass supplies a vertical or horizontal
 * default control. A caller may swap in another control with a ValueChanged event and Minimum,
 * Maximum, SmallChange, LargeChange and Value properties, which are reached by reflection when it
 * is not a ScrollBar. Attach adds the control, hooks its events and replays the cache; Detach
 * unhooks and removes it; control events come out as ValueChanged and Changed.
 */
using Renvaren.Controls.CommonControls.Design;
using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Event data that pairs old and new scroll positions, held as Points, with the orientation and
	/// kind of scroll; every field is set once in the constructor and is read-only afterwards.
	/// </summary>
	public class ScrollEventArgs : EventArgs {
		public ScrollEventArgs(ScrollOrientation scrollOrientation, ScrollEventType type, Point oldValue, Point newValue) {
			m_scrollOrientation = scrollOrientation;
			m_type = type;
			m_oldValue = oldValue;
			m_newValue = newValue;
		}
		public ScrollOrientation ScrollOrientation { get { return m_scrollOrientation; }}
		public ScrollEventType Type { get { return m_type; } }
		public Point OldValue { get { return m_oldValue; }}
		public Point NewValue { get { return m_newValue; }}

		private ScrollOrientation m_scrollOrientation;
		private ScrollEventType m_type;
		private Point m_oldValue;
		private Point m_newValue;
	}
        
	/// <summary>
	/// ExpandableObjectConverter lets a property grid expand an instance into its public
	/// properties.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class ScrollBarProperties : IDisposable {
		#region copy constructors

		/// <summary>
		/// Copies another properties object by reflection. A null source returns at once, leaving
		/// the handler fields null and every value at its field default. The property setters below
		/// run while no control is attached, so they only fill the cache.
		/// </summary>
		internal ScrollBarProperties(object scrollBarProperties) {
			if (scrollBarProperties == null) { return; }
			m_onValueChanged = new EventHandler(OnValueChanged);
			m_onChange = new EventHandler(OnChanged);
			m_onDisposed = new EventHandler(OnDisposed);
			m_parentControls = this.GetField<Control.ControlCollection>(scrollBarProperties, "m_parentControls");
			Minimum = this.GetField<int>(scrollBarProperties, "m_minimum");
			Maximum = this.GetField<int>(scrollBarProperties, "m_maximum");
			SmallChange = this.GetField<int>(scrollBarProperties, "m_smallChange");
			LargeChange = this.GetField<int>(scrollBarProperties, "m_largeChange");
			Value = this.GetField<int>(scrollBarProperties, "m_value");
			Visible = this.GetField<bool>(scrollBarProperties, "m_visible");
			Bounds = this.GetField<Rectangle>(scrollBarProperties, "m_bounds");
			// The source's ScrollBar is null while it holds only its default; then the setter sees
			// no change and this copy attaches nothing. A custom control is attached to the copied
			// parent collection and receives the cached values.
			ScrollBar = this.GetProperty<Control>(scrollBarProperties, "ScrollBar");
		}
		/// <summary>
		/// Reflection on a subclass does not return private fields declared in its base class, so
		/// the lookup uses the base type of the source's runtime type; for a VScrollBarProperties
		/// source that is ScrollBarProperties. A field that is not found yields default(T), such as
		/// 0 or null.
		/// </summary>
		private T GetField<T>(object component, string name) {
			FieldInfo field = component.GetType().BaseType.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field != null) {
				return (T)field.GetValue(component);
			}
			return default(T);
		}
		/// <summary>
		/// A public property is found on the runtime type itself, inherited or not; a missing one
		/// yields default(T).
		/// </summary>
		private T GetProperty<T>(object component, string name) {
			PropertyInfo property = component.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (property != null) {
				return (T)property.GetValue(component, null);
			}
			return default(T);
		}
//copy constructors
		#endregion

		internal ScrollBarProperties(Control.ControlCollection parentControls) {
			// A subclass's field initializer, which creates the default control, runs before this
			// base constructor body, so DefaultScrollBar is already set when Attach adds it to the
			// parent collection.
			m_scrollBar = null;

			m_parentControls = parentControls;
			m_onValueChanged = new EventHandler(OnValueChanged);
			m_onChange = new EventHandler(OnChanged);
			m_onDisposed = new EventHandler(OnDisposed);
			Attach(DefaultScrollBar);
		}

		/// <summary>
		/// Each subclass owns one default control; the setter lets Dispose clear it.
		/// </summary>
		protected abstract Control DefaultScrollBar { get; set; }

		/// <summary>
		/// The finalizer path only clears references and touches no control.
		/// </summary>
		~ScrollBarProperties() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// With disposing true, whichever control is attached is detached; a custom one is removed
		/// but not disposed here, while the default is disposed. Both paths then drop subscribers
		/// and references, so Scale, Refresh and similar calls do nothing afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing && DefaultScrollBar != null) {
				Detach();
				DefaultScrollBar.Dispose();
			}
			DefaultScrollBar = null;

			ValueChanged = null;
			Changed = null;

			m_parentControls = null;
			m_scrollBar = null;
		}

		/// <summary>
		/// Scale, SuspendLayout, ResumeLayout and Refresh forward to the attached control and do
		/// nothing when none is attached.
		/// </summary>
		public void Scale(SizeF factor) {
			if (m_scrollBar != null) {
				m_scrollBar.Scale(factor);
			}
		}

		public void SuspendLayout() {
			if (m_scrollBar != null) {
				m_scrollBar.SuspendLayout();
			}
		}

		public void ResumeLayout() {
			if (m_scrollBar != null) {
				m_scrollBar.ResumeLayout();
			}
		}

		public void Refresh() {
			if (m_scrollBar != null) {
				m_scrollBar.Refresh();
			}
		}

		public override string ToString() {
			return "ScrollBarProperties";
		}

		/// <summary>
		/// Child index 0 puts the control at the front of the parent's z-order. A non-ScrollBar
		/// control is hooked through its ValueChanged event, found by reflection.
		/// </summary>
		private void Attach(Control scrollbar) {
			if (scrollbar == null) { return; }
			
			m_scrollBar = scrollbar;
			m_parentControls.Add(m_scrollBar);
			m_parentControls.SetChildIndex(m_scrollBar, 0);
			if (m_scrollBar is ScrollBar) {
				((ScrollBar)m_scrollBar).ValueChanged += m_onValueChanged;
			} else {
				m_scrollBar.GetType().GetEvent("ValueChanged").AddEventHandler(m_scrollBar, m_onValueChanged);
			}
			// A resize of the control is raised as Changed; TabStop false keeps it out of the tab
			// order.
			m_scrollBar.Resize += m_onChange;
			m_scrollBar.TabStop = false;
			
			// The cache is replayed with Minimum and Maximum first, so Value is checked against
			// the new range; ScrollBar.Value throws when outside Minimum..Maximum.
			Minimum = m_minimum;
			Maximum = m_maximum;
			SmallChange = m_smallChange;
			LargeChange = m_largeChange;
			Value = m_value;
			Visible = m_visible;
			Bounds = m_bounds;
		}

		/// <summary>
		/// Unhooks with the same delegate instances stored in fields, which is why they are created
		/// once in the constructors. m_parentControls is null after Dispose, hence the check.
		/// </summary>
		private void Detach() {
			if (m_scrollBar != null) {
				if (m_scrollBar is ScrollBar) {
					((ScrollBar)m_scrollBar).ValueChanged -= m_onValueChanged;
				} else {
					m_scrollBar.GetType().GetEvent("ValueChanged").RemoveEventHandler(m_scrollBar, m_onValueChanged);
				}
				m_scrollBar.Resize -= m_onChange;
				m_scrollBar.Disposed  -= m_onDisposed;
				if (m_parentControls != null) {
					m_parentControls.Remove(m_scrollBar);
				}
			}
			m_scrollBar = null;
		}

		/// <summary>
		/// Returns the attached control even when it is the default, unlike the ScrollBar property.
		/// </summary>
		public static implicit operator Control(ScrollBarProperties properties) {
			return properties != null ? properties.m_scrollBar : null; 
		}

		[TypeConverter(typeof(ScrollBarTypeConverter))]
		public Control ScrollBar {

			// Reports null while the default is attached, so only a custom control is seen by the
			// designer and serialized, as ShouldSerializeScrollBar checks.
			get { return m_scrollBar == DefaultScrollBar? null : m_scrollBar; }

			// Null reverts to the default. A custom control gets a Disposed hook, so its disposal
			// runs OnDisposed and swaps the default back in. Changed is raised after the swap.
			set {
				if (ScrollBar != value) {
					Detach();
					if (value == null) {
						value = DefaultScrollBar;
					} else {
						value.Disposed += m_onDisposed;
					}
					Attach(value);
					OnChanged(this, EventArgs.Empty);
				}
			}
		}

		protected virtual bool ShouldSerializeScrollBar() { return ScrollBar != null; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Minimum {

			// Each get refreshes the cache from the attached control, directly for a ScrollBar and
			// through reflection plus Convert.ToInt32 otherwise; with no control the cache is
			// returned. Each set stores the cache first, so the value survives a later Attach.
			get {
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						m_minimum = ((ScrollBar)m_scrollBar).Minimum;
					} else {
						m_minimum = Convert.ToInt32(GetPropertyValue("Minimum"));
					}
				}

				return m_minimum;
			}

			set {
				m_minimum = value;
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						((ScrollBar)m_scrollBar).Minimum = value;
					} else {
						SetPropertyValue("Minimum", value);
					}
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Maximum {
			get {
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						m_maximum = ((ScrollBar)m_scrollBar).Maximum;
					} else {
						m_maximum = Convert.ToInt32(GetPropertyValue("Maximum"));
					}
				}
				return m_maximum;
			}

			set {
				m_maximum = value;
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						((ScrollBar)m_scrollBar).Maximum = value;
					} else {
						SetPropertyValue("Maximum", value);
					}
				}
			}
		}

		[DefaultValue(1)]
		public int SmallChange {
			get {
				// Reads from the control only when AllowScroll is true, which needs Enabled and
				// m_allowScroll (false by default); otherwise the cache is returned, though the
				// setter still pushes to the control.
				if (m_scrollBar != null && AllowScroll) {
					if (m_scrollBar is ScrollBar) {
						m_smallChange = ((ScrollBar)m_scrollBar).SmallChange;
					} else {
						m_smallChange = Convert.ToInt32(GetPropertyValue("SmallChange"));
					}
				}
				return m_smallChange;
			}

			set {
				m_smallChange = value;
				if (m_scrollBar != null ) {
					if (m_scrollBar is ScrollBar) {
						((ScrollBar)m_scrollBar).SmallChange = value;
					} else {
						SetPropertyValue("SmallChange", value);
					}
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int LargeChange {
			get {
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						m_largeChange = ((ScrollBar)m_scrollBar).LargeChange;
					} else {
						m_largeChange = Convert.ToInt32(GetPropertyValue("LargeChange"));
					}
				}
				return m_largeChange;
			}

			set {
				m_largeChange = value;
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						((ScrollBar)m_scrollBar).LargeChange = value;
					} else {
						SetPropertyValue("LargeChange", value);
					}
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Value {
			get {
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						m_value = ((ScrollBar)m_scrollBar).Value;
					} else {
						m_value = Convert.ToInt32(GetPropertyValue("Value"));
					}
				}
				return m_value;
			}

			set {
				m_value = value;
				if (m_scrollBar != null) {
					if (m_scrollBar is ScrollBar) {
						((ScrollBar)m_scrollBar).Value = value;
					} else {
						SetPropertyValue("Value", value);
					}
				}
			}
		}

		/// <summary>
		/// Enabled and Show raise Changed only on a real change; they reach the control only
		/// through the Visible setter.
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled {
		    get { return m_enabled; }
		    set {
				if (m_enabled != value) {
					m_enabled = value;
					OnChanged(this, EventArgs.Empty);
				}
			}
		}

		[DefaultValue(true)]
		public bool Show {
		    get { return m_show; }
		    set { 
				if (m_show != value) {
					m_show = value;
					OnChanged(this, EventArgs.Empty);
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Visible {
		    get { return m_visible; }
		    set {
				// With Show false, setting Visible to true stores false and hides the control;
				// changing Enabled or Show later does not recompute Visible.
				m_visible = Enabled && Show? value: false;
				if (m_scrollBar != null) {
					m_scrollBar.Visible = m_visible;
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AllowScroll {
			// Both flags must be true; m_allowScroll alone is not enough.
			get { return Enabled && m_allowScroll; }
			set { m_allowScroll = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Rectangle Bounds {
			get {
				if (m_scrollBar != null) {
					m_bounds = m_scrollBar.Bounds;
				}
				return m_bounds; 
			}
			set {
				m_bounds = value;
				// The assignment is skipped when the control already has these bounds.
				if (m_scrollBar != null && m_scrollBar.Bounds != value) {
					m_scrollBar.Bounds = value;
				}
			}
		}
	
		/// <summary>
		/// Both events are re-raised with this object as sender, not the control.
		/// </summary>
		public event EventHandler ValueChanged;
		protected virtual void OnValueChanged(object sender, EventArgs e) {
			if (ValueChanged != null) ValueChanged(this, e);
		}

		public event EventHandler Changed;
		protected virtual void OnChanged(object sender, EventArgs e) {
			if (Changed != null) Changed(this, e);
		}

		/// <summary>
		/// Runs when a custom control is disposed, reverting to the default through the ScrollBar
		/// setter.
		/// </summary>
		protected virtual void OnDisposed(object sender, EventArgs e) {
			ScrollBar = null;
		}

		#region scrollbar dynamic Invokes
		/// <summary>
		/// Used only when the attached control is not a ScrollBar; looks up a public property by
		/// name on its runtime type.
		/// </summary>
		private object GetPropertyValue(string name) {
			return m_scrollBar.GetType().GetProperty(name).GetValue(m_scrollBar, null);
		}
		private void SetPropertyValue(string name, object value) {
			m_scrollBar.GetType().GetProperty(name).SetValue(m_scrollBar, value, null);
		}
		#endregion

		private Control.ControlCollection m_parentControls;
		/// <summary>
		/// The attached control, default or custom, or null when none.
		/// </summary>
		protected Control m_scrollBar;
		private EventHandler m_onValueChanged;
		private EventHandler m_onChange;
		private EventHandler m_onDisposed;

		/// <summary>
		/// Cache defaults: range 0..100, steps 1 and 10, value 0. m_visible and m_allowScroll start
		/// false.
		/// </summary>
		private int m_minimum = 0;
		private int m_maximum = 100;
		private int m_smallChange = 1;
		private int m_largeChange = 10;
		private int m_value = 0;
		private bool m_enabled = true;
		private bool m_show = true;
		private bool m_visible;
		private bool m_allowScroll;
		/// <summary>
		/// Protected so subclasses can keep one dimension in step with the control.
		/// </summary>
		protected Rectangle m_bounds = new Rectangle(0, 0, 16, 16);
	}

	/// <summary>
	/// Vertical variant: its default is a VScrollBar, and it exposes Width.
	/// </summary>
	public class VScrollBarProperties : ScrollBarProperties {
		#region copy constructors

		internal VScrollBarProperties(object vScrollBarProperties)
			: base(vScrollBarProperties) {
		}

		internal VScrollBarProperties(Control.ControlCollection parentControls)
			: base(parentControls) {
		}

//copy constructors
		#endregion

		[DefaultValue(16)]
		public int Width {
			// Refreshes the cached width from the control on each get; the setter writes the
			// cache, then the control.
			get {
				if (m_scrollBar != null) {
					m_bounds.Width = m_scrollBar.Width;
				}
				return m_bounds.Width;
			}
			set {
				m_bounds.Width = value;
				if (m_scrollBar != null) {
					m_scrollBar.Width = value;
				}
			}
		}


		/// <summary>
		/// Created by the field initializer before the base constructor runs, which attaches it in
		/// the collection constructor.
		/// </summary>
		private Control m_defaultScrollBar = new VScrollBar();
		protected override Control DefaultScrollBar { get { return m_defaultScrollBar; } set { m_defaultScrollBar = value; } }

		public override string ToString() {
			return "VScrollBarProperties";
		}

	}

	/// <summary>
	/// Horizontal variant: its default is an HScrollBar, and it exposes Height, synced with
	/// m_bounds the same way as Width.
	/// </summary>
	public class HScrollBarProperties : ScrollBarProperties {
		#region copy constructors

		internal HScrollBarProperties(object hScrollBarProperties)
			: base(hScrollBarProperties) {
		}

		internal HScrollBarProperties(Control.ControlCollection parentControls)
			: base(parentControls) {
		}

//copy constructors
		#endregion


		[DefaultValue(16)]
		public int Height {
			get {
				if (m_scrollBar != null) {
					m_bounds.Height = m_scrollBar.Height;
				}
				return m_bounds.Height;
			}
			set {
				m_bounds.Height = value;
				if (m_scrollBar != null) {
					m_scrollBar.Height = value;
				}
			}
		}

		private Control m_defaultScrollBar = new HScrollBar();
		protected override Control DefaultScrollBar { get { return m_defaultScrollBar; } set { m_defaultScrollBar = value; } }

		public override string ToString() {
			return "HScrollBarProperties";
		}
	}
}
