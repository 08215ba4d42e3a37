/*
 * Supplies design-time behaviour for a scrollable touch panel. Initialize clears the control's own
 * children and replaces them with vertical and horizontal scroll bar helpers, a hidden filler
 * control and an inner TouchContainer. That container is exposed as the single internal designer,
 * so controls dropped on the panel end up inside it. Resize, component-change and scroll bar
 * events all lead to UpdateLayout, which measures the content with TouchPanelHelper and places the
 * container and scroll bars. PreFilterProperties swaps many component properties for designer
 * properties, most of which forward to the container, and a counter plus a pending flag replay
 * layout requests made during a pass.
 */
namespace Renvaren.Controls.CommonControls.Design
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Drawing.Drawing2D;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using System.Windows.Forms.Design.Behavior;
	using Renvaren.CommonControls.Design;
	using Renvaren.Drawing;

	/// <summary>
	/// Initialize calls LicenseManager.Validate for this designer type, which consults the provider
	/// named here; a missing or failing provider ends in a LicenseException there.
	/// </summary>
	[LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
	internal class TouchPanelDesigner : ParentControlDesigner
	{
		/// <summary>
		/// Kept invisible, added to the panel's Controls in Initialize, colour-matched to the
		/// control, and handed to TouchPanelHelper.LayoutControls on every layout pass.
		/// </summary>
		private Control m_dummyPanel = new Control();
		/// <summary>
		/// Written by ComputeContentSize through its ref parameter and then read by LayoutControls;
		/// it persists between passes.
		/// </summary>
		private Size m_contentSize = Size.Empty;
		/// <summary>
		/// This value and m_autoScrollMinSize live only on the designer and are never pushed to the
		/// control; changing either one re-runs UpdateLayout.
		/// </summary>
		private Size m_autoScrollMargin = Size.Empty;
		private Size m_autoScrollMinSize = Size.Empty;

		private IDesignerHost m_host;
		private IComponentChangeService m_changeService;
		private ISelectionService m_selectionService;
		private BehaviorService m_behaviorService;
		/// <summary>
		/// Looked up by the framework's selection manager type name and possibly null; when set,
		/// its Refresh is invoked by reflection after scrolling.
		/// </summary>
		private object m_selManager;

		/// <summary>
		/// Holds the component's original Controls descriptor, captured just before
		/// PreFilterProperties replaces it.
		/// </summary>
		private PropertyDescriptor m_descriptorControls;
		/// <summary>
		/// Filled lazily by the Controls property from the internal designer's control and reused
		/// afterwards.
		/// </summary>
		private Control.ControlCollection controls;

		private VScrollBarProperties m_vScrollBar;
		private HScrollBarProperties m_hScrollBar;
		private TouchContainer m_panel;
		/// <summary>
		/// Marks a layout request that could not run because layout was suspended. Starting as true
		/// means the first full pass is followed by one more.
		/// </summary>
		private bool m_refreshLayout = true;

		private Pen m_borderPen;
		/// <summary>
		/// Nesting depth of PanelSuspendLayout calls; UpdateLayout only lays out while this is
		/// zero.
		/// </summary>
		private int m_suspendLayout = 0;

		public TouchPanelDesigner()
		{
		}

		/// <summary>
		/// The scroll bar and panel fields are first read from the component by reflection, so
		/// inherited components also have them. base.Initialize must run before the license check
		/// and the GetService calls, because those use Component and its site.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			if (component != null)
			{
				object value = ReflectionHelper.GetPropertyValue(component, "HScrollBarProperties");
				m_hScrollBar = new HScrollBarProperties(value);

				value = ReflectionHelper.GetPropertyValue(component, "VScrollBarProperties");
				m_vScrollBar = new VScrollBarProperties(value);

				// The Panel property may be non-public, hence the NonPublic flag; the as-cast
				// leaves m_panel null if the value is not a TouchContainer.
				value = ReflectionHelper.GetPropertyValue(component, "Panel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				m_panel = value as TouchContainer;
			}

			base.Initialize(component);

			License lic = null;
			// An ArgumentException from Validate is treated the same as a null license, so both
			// cases reach the LicenseException below.
			try
			{
				lic = LicenseManager.Validate(this.GetType(), Component);
			}
			catch (ArgumentException)
			{
				lic = null;
			}

			if (lic == null)
				throw new LicenseException(Component.GetType(), Component, Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");

			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this.Component);

			if (component != null)
			{
				this.m_host = (IDesignerHost)GetService(typeof(IDesignerHost));

				// The handler removes itself on first load completion and resumes the container
				// layout that was suspended below.
				this.m_host.LoadComplete += new EventHandler(DesignerHost_LoadComplete);

				this.m_changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
				if (this.m_changeService != null)
				{
					this.m_changeService.ComponentChanged += new ComponentChangedEventHandler(ChangeService_ComponentChanged);
				}
				this.m_selectionService = (ISelectionService)GetService(typeof(ISelectionService));
				if (this.m_selectionService != null)
				{
					this.m_selectionService.SelectionChanged += new EventHandler(SelectionService_SelectionChanged);
				}

				this.m_behaviorService = (BehaviorService)GetService(typeof(BehaviorService));

				// Type.GetType returns null when this name cannot be resolved, and m_selManager
				// then stays null.
				Type type = Type.GetType("System.Windows.Forms.Design.Behavior.SelectionManager, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				if (type != null)
					m_selManager = GetService(type);

				// Only a non-inherited control in design mode has its contents rebuilt, and the
				// reflected scroll bar helpers read above are replaced here. Inherited controls
				// keep the container read from the component.
				if (this.InheritanceAttribute.InheritanceLevel == InheritanceLevel.NotInherited && Control != null && Control.Site.DesignMode)
				{
					// Empties the control's child list before the designer's own controls are
					// added, so none of the previous children remain.
					ResetControlsCollection(Control);

					this.Control.Resize += new EventHandler(Control_Resize);

					// Both helpers are created over the control's Controls collection and start
					// hidden; LayoutControls later decides whether they are shown.
					m_vScrollBar = new VScrollBarProperties(Control.Controls);
					m_vScrollBar.ValueChanged += new EventHandler(ScrollBar_ValueChanged);
					m_vScrollBar.Changed += new EventHandler(ScrollBar_Changed);
					m_vScrollBar.Visible = false;

					m_hScrollBar = new HScrollBarProperties(Control.Controls);
					m_hScrollBar.ValueChanged += new EventHandler(ScrollBar_ValueChanged);
					m_hScrollBar.Changed += new EventHandler(ScrollBar_Changed);
					m_hScrollBar.Visible = false;

					this.Control.BackColor = SystemColors.Window;
					m_dummyPanel.BackColor = this.Control.BackColor;
					m_dummyPanel.Visible = false;
					Control.Controls.Add(m_dummyPanel);

					// The container starts at the control's size with layout suspended.
					// DesignerHost_LoadComplete resumes it once loading finishes.
					m_panel = new TouchContainer();
					m_panel.Size = Control.Size;
					m_panel.SuspendLayout();
					m_panel.BackColor = this.Control.BackColor;
					Control.Controls.Add(m_panel);

					// Registers the container as a designable child named "TouchContainer", which
					// lets InternalControlDesigner fetch its designer from the host.
					this.EnableDesignMode(m_panel, "TouchContainer");
				}
				else if (Control != null && Control.Site.DesignMode)
				{
					this.EnableDesignMode(m_panel, "TouchContainer");
				}
			}
		}

		/// <summary>
		/// On top of the base glyphs, adds one ScrollBarGlyph for each scroll bar that is enabled,
		/// shown and backed by a control. The glyph receives that scroll bar's designer from the
		/// host, which may be null.
		/// </summary>
		public override GlyphCollection GetGlyphs(GlyphSelectionType selectionType)
		{
			GlyphCollection glyphCollection = base.GetGlyphs(selectionType);

			if (m_vScrollBar != null && m_vScrollBar.Enabled && m_vScrollBar.Show && m_vScrollBar.ScrollBar != null)
			{
				ControlDesigner designer = m_host.GetDesigner(m_vScrollBar.ScrollBar) as ControlDesigner;
				Glyph glyph = new ScrollBarGlyph(m_behaviorService, m_selectionService, m_vScrollBar.ScrollBar, designer);
				glyphCollection.Add(glyph);
			}
			if (m_hScrollBar != null && m_hScrollBar.Enabled && m_hScrollBar.Show && m_hScrollBar.ScrollBar != null)
			{
				ControlDesigner designer = m_host.GetDesigner(m_hScrollBar.ScrollBar) as ControlDesigner;
				Glyph glyph = new ScrollBarGlyph(m_behaviorService, m_selectionService, m_hScrollBar.ScrollBar, designer);
				glyphCollection.Add(glyph);
			}

			return glyphCollection;
		}

		void Control_Resize(object sender, EventArgs e)
		{
			UpdateLayout();
		}

		/// <summary>
		/// Event handlers are detached and owned helpers and controls disposed only when disposing
		/// is true. The fields are nulled in both cases, so a later UpdateLayout finds no host and
		/// no container and returns at once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.m_changeService != null)
				{
					this.m_changeService.ComponentChanged -= new ComponentChangedEventHandler(ChangeService_ComponentChanged);
				}

				if (this.m_selectionService != null)
				{
					this.m_selectionService.SelectionChanged -= new EventHandler(SelectionService_SelectionChanged);
				}
				if (m_hScrollBar != null)
					m_hScrollBar.Dispose();
				if (m_vScrollBar != null)
					m_vScrollBar.Dispose();
				if (m_panel != null)
					m_panel.Dispose();
				if (m_dummyPanel != null)
					m_dummyPanel.Dispose();
			}
			this.m_changeService = null;
			this.m_selectionService = null;
			this.m_behaviorService = null;
			this.m_host = null;
			m_hScrollBar = null;
			m_vScrollBar = null;
			m_panel = null;
			m_dummyPanel = null;
			base.Dispose(disposing);
		}
		/// <summary>
		/// Exactly one internal designer is reported: the container's.
		/// </summary>
		public override int NumberOfInternalControlDesigners()
		{
			return 1;
		}
		/// <summary>
		/// Index 0 resolves to the container's designer through the host; any other index, or a
		/// missing host, falls back to the base.
		/// </summary>
		public override ControlDesigner InternalControlDesigner(int internalControlIndex)
		{
			if (internalControlIndex == 0 && m_host != null)
			{
				return m_host.GetDesigner(m_panel) as ControlDesigner;
			}
			return base.InternalControlDesigner(internalControlIndex);
		}

		public bool IsInherited { get { return (this.InheritanceAttribute.InheritanceLevel != InheritanceLevel.NotInherited); } }

		/// <summary>
		/// Runs once, because it unsubscribes itself first; it then resumes the container, syncs
		/// colours and performs the first layout.
		/// </summary>
		void DesignerHost_LoadComplete(object sender, EventArgs e)
		{
			if (m_host != null)
			{
				m_host.LoadComplete -= new EventHandler(DesignerHost_LoadComplete);
			}
			if (m_panel != null)
			{
				m_panel.ResumeLayout();
				m_panel.BackColor = this.Control.BackColor;
			}
			if (m_dummyPanel != null)
			{
				m_dummyPanel.BackColor = this.Control.BackColor;
			}

			UpdateLayout();
		}

		/// <summary>
		/// Routes change notifications. A Controls change on the outer control moves foreign
		/// children into the container, a Controls change on the container is re-raised for the
		/// outer control, BackColor is copied down, and geometry changes trigger layout.
		/// </summary>
		private void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			Control control = e.Component as Control;
			if (e.Member != null)
			{
				if (e.Member.Name == "Controls")
				{

					if (control == Control)
					{
						Control.ControlCollection controls = e.NewValue as Control.ControlCollection;
						if (controls != null)
						{
							List<Control> toAdd = new List<Control>();
							foreach (Control c in controls)
							{
								// Skips the designer's own four controls. For example, if the new
								// list holds both scroll bars, the filler, the container and a
								// dropped button, only the button is moved.
								if (c != (Control)m_vScrollBar && c != (Control)m_hScrollBar && c != m_dummyPanel && c != m_panel)
								{
									toAdd.Add(c);
								}
							}
							// AddRange reparents the collected controls into the container. When
							// nothing needs moving, execution falls through without a layout pass.
							if (toAdd.Count > 0)
							{
								m_panel.Controls.AddRange(toAdd.ToArray());
								UpdateLayout();
								return;
							}
						}
					}
					else if (control == m_panel)
					{
						// invoke control's controls ComponentChanged() callback
						MemberDescriptor md = TypeDescriptor.GetProperties(Control)["Controls"];
						// Reports the container change as a change of the outer control's
						// Controls, passing the outer collection or null to match the original
						// event. The re-raised event comes back into this handler, but by then the
						// children already sit in the container, so nothing more is moved.
						if (md != null)
						{
							m_changeService.OnComponentChanged(Control, md, (e.OldValue == null) ? null : Control.Controls, (e.NewValue == null) ? null : Control.Controls);
						}

						UpdateLayout();
						return;
					}
				}
				else if (control != null)
				{
					// Keeps the container and the filler in the outer control's colour whenever
					// its BackColor changes.
					if (control == Control && e.NewValue is Color && e.Member.Name == "BackColor")
					{
						m_panel.BackColor = (Color)e.NewValue;
						m_dummyPanel.BackColor = (Color)e.NewValue;
						return;
					}
					else if (control == Control && e.NewValue is bool && e.Member.Name == "AutoScroll")
					{
						UpdateLayout();
						return;
					}
					else if (control == Control || control.Parent == m_panel)
					{
						// Only position and size members of the outer control, or of a direct
						// child of the container, cause a new layout; other members are ignored.
						if (e.Member.Name == "Location" || e.Member.Name == "Size" || e.Member.Name == "Width" || e.Member.Name == "Height")
						{
							UpdateLayout();
						}
					}
				}
			}
		}

		/// <summary>
		/// For inherited panels, a click that selects the container is redirected to the outer
		/// control. This is skipped while the container's designer reports a drag in progress.
		/// </summary>
		private void SelectionService_SelectionChanged(object sender, EventArgs e)
		{
			if (this.IsInherited && m_selectionService != null && m_selectionService.PrimarySelection == m_panel)
			{
				TouchContainerDesigner tcDesigner = InternalControlDesigner(0) as TouchContainerDesigner;
				if (tcDesigner != null && tcDesigner.Dragging)
					return;

				m_selectionService.SetSelectedComponents(new object[] { Control }, SelectionTypes.Click);
			}
		}
		/// <summary>
		/// A property change on either helper refreshes that helper's scroll bar when it has one,
		/// then lays everything out again.
		/// </summary>
		void ScrollBar_Changed(object sender, EventArgs e)
		{
			if (sender is ScrollBarProperties && ((ScrollBarProperties)sender).ScrollBar != null)
			{
				((ScrollBarProperties)sender).Refresh();
			}
			UpdateLayout();
		}

		/// <summary>
		/// Scrolling moves the container by the negative offsets. For example, a horizontal value
		/// of 0 and a vertical value of 120 give Location (0,-120) and TouchScrollPosition (0,120).
		/// </summary>
		void ScrollBar_ValueChanged(object sender, EventArgs e)
		{
			// With the DisplaySize style, the container's background is invalidated through
			// reflection on every scroll.
			if (BackgroundStyle == Renvaren.Controls.CommonControls.BackgroundStyle.DisplaySize)
			{
				ReflectionHelper.InvokeMethod(m_panel, "InvalidateBackground", new object[] { true });
			}
			m_panel.Location = new Point(-m_hScrollBar.Value, -m_vScrollBar.Value);
			m_panel.TouchScrollPosition = new Point(m_hScrollBar.Value, m_vScrollBar.Value);

			// Refreshes the selection manager, when one was found, so its adorners are redrawn for
			// the moved children.
			if (m_selManager != null)
				ReflectionHelper.InvokeMethod(m_selManager, "Refresh", new object[] { });
			Control.Refresh();
			m_panel.Refresh();
		}

		/// <summary>
		/// The point arrives in screen coordinates and is converted to client coordinates.
		/// Returning true for a visible scroll bar child lets that scroll bar receive mouse input
		/// at design time.
		/// </summary>
		protected override bool GetHitTest(Point point)
		{
			if (Control != null)
			{
				Point p = Control.PointToClient(point);
				Control c = Control.GetChildAtPoint(p);
				if (c != null && c.Visible)
				{
					if (c is VScrollBar || c is HScrollBar)
						return true;
				}
			}
			return base.GetHitTest(point);
		}

		/// <summary>
		/// Draws a dashed border the size of DisplayRectangle, always starting at (0,0). One pixel
		/// is subtracted so the right and bottom edges fall inside the area.
		/// </summary>
		protected override void OnPaintAdornments(PaintEventArgs pe)
		{
			if (Control != null && !Control.IsDisposed && Control.Site != null && Control.Visible)
			{
				// Clears any clip so the border is drawn over the full surface rather than only
				// the invalidated part.
				pe.Graphics.ResetClip();
				Rectangle rectangle = new Rectangle(0, 0, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1);
				pe.Graphics.DrawRectangle(BorderPen, rectangle);
				base.OnPaintAdornments(pe);
			}
		}

		/// <summary>
		/// For non-inherited panels, each listed property is replaced by a designer property of the
		/// same name, keeping the original attributes where an original exists; a property without
		/// an original is skipped. The exceptions are GradientBackColor, BackgroundStyle,
		/// TouchScrollMode and TouchScrollBounceMode, which are always added, with BackgroundStyle
		/// getting an empty attribute list if it had no original.
		/// </summary>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			Attribute[] attrs;
			PropertyDescriptor original;
			if (InheritanceAttribute.InheritanceLevel == InheritanceLevel.NotInherited)
			{
				properties["GradientBackColor"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "GradientBackColor", typeof(object));
				original = (PropertyDescriptor)properties["BackgroundImage"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["BackgroundImage"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "BackgroundImage", typeof(System.Drawing.Image), attrs);
				}
				original = (PropertyDescriptor)properties["BackgroundImageLayout"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["BackgroundImageLayout"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "BackgroundImageLayout", typeof(ImageLayout), attrs);
				}
				original = (PropertyDescriptor)properties["BackgroundStyle"];
				attrs = new Attribute[0];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
				}
				properties["BackgroundStyle"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "BackgroundStyle", typeof(BackgroundStyle), attrs);

				original = (PropertyDescriptor)properties["AutoScrollMargin"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["AutoScrollMargin"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "AutoScrollMargin", typeof(Size), attrs);
				}
				original = (PropertyDescriptor)properties["AutoScrollMinSize"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["AutoScrollMinSize"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "AutoScrollMinSize", typeof(Size), attrs);
				}
				original = (PropertyDescriptor)properties["DisplayRectangle"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["DisplayRectangle"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "DisplayRectangle", typeof(Rectangle), attrs);
				}
				properties["TouchScrollMode"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "TouchScrollMode", typeof(TouchScrollMode));
				properties["TouchScrollBounceMode"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "TouchScrollBounceMode", typeof(TouchScrollBounceMode));

				original = (PropertyDescriptor)properties["TouchScrollSpeed"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["TouchScrollSpeed"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "TouchScrollSpeed", typeof(int), attrs);
				}
				original = (PropertyDescriptor)properties["TouchScrollSensitivity"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["TouchScrollSensitivity"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "TouchScrollSensitivity", typeof(int), attrs);
				}
				original = (PropertyDescriptor)properties["VScrollBarProperties"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["VScrollBarProperties"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "VScrollBarProperties", typeof(VScrollBarProperties), attrs);
				}
				original = (PropertyDescriptor)properties["HScrollBarProperties"];
				if (original != null)
				{
					attrs = new Attribute[original.Attributes.Count];
					original.Attributes.CopyTo(attrs, 0);
					properties["HScrollBarProperties"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "HScrollBarProperties", typeof(HScrollBarProperties), attrs);
				}
				// The original descriptor is stored before being replaced; both branches replace
				// Controls the same way.
				m_descriptorControls = (PropertyDescriptor)properties["Controls"];
				if (m_descriptorControls != null)
				{
					attrs = new Attribute[m_descriptorControls.Attributes.Count];
					m_descriptorControls.Attributes.CopyTo(attrs, 0);
					properties["Controls"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "Controls", typeof(Control.ControlCollection), attrs);
				}
			}
			else
			{
				// For inherited panels, the gradient and scroll bar properties stay only if they
				// already exist, and are then made non-browsable and non-serialized.
				original = (PropertyDescriptor)properties["GradientBackColor"];
				if (original != null)
				{
					attrs = new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden) };
					properties["GradientBackColor"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "GradientBackColor", typeof(object), attrs);
				}
				original = (PropertyDescriptor)properties["VScrollBarProperties"];
				if (original != null)
				{
					attrs = new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden) };
					properties["VScrollBarProperties"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "VScrollBarProperties", typeof(VScrollBarProperties), attrs);
				}
				original = (PropertyDescriptor)properties["HScrollBarProperties"];
				if (original != null)
				{
					attrs = new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden) };
					properties["HScrollBarProperties"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "HScrollBarProperties", typeof(HScrollBarProperties), attrs);
				}
				m_descriptorControls = (PropertyDescriptor)properties["Controls"];
				if (m_descriptorControls != null)
				{
					attrs = new Attribute[m_descriptorControls.Attributes.Count];
					m_descriptorControls.Attributes.CopyTo(attrs, 0);
					properties["Controls"] = TypeDescriptor.CreateProperty(typeof(TouchPanelDesigner), "Controls", typeof(Control.ControlCollection), attrs);
				}
			}
		}

		/// <summary>
		/// Forwards to the container. The setter casts its value, so anything other than a
		/// GradientColor or null throws.
		/// </summary>
		[
		TypeConverter(typeof(GradientColorTypeConverter)),
		Editor(typeof(GradientColorTypeEditor), typeof(UITypeEditor)),
		Category("Appearance")
		]
		protected object GradientBackColor
		{
			get
			{
				return m_panel.GradientBackColor;
			}
			set
			{
				m_panel.GradientBackColor = (GradientColor)value;
			}
		}
		/// <summary>
		/// Serialization is skipped when there is no container or no gradient, or when the gradient
		/// has FillDirection.None and transparent start and end colours.
		/// </summary>
		protected virtual bool ShouldSerializeGradientBackColor()
		{
			if (m_panel == null || m_panel.GradientBackColor == null)
			{
				return false;
			}
			if (m_panel.GradientBackColor.FillDirection == FillDirection.None && m_panel.GradientBackColor.StartColor == Color.Transparent && m_panel.GradientBackColor.EndColor == Color.Transparent)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Resetting assigns a freshly constructed GradientColor to the container.
		/// </summary>
		protected virtual void ResetGradientBackColor()
		{
			if (m_panel != null)
			{
				m_panel.GradientBackColor = new GradientColor();
			}
		}

		/// <summary>
		/// This property, BackgroundImageLayout and BackgroundStyle forward directly to the
		/// container, whose own rules apply.
		/// </summary>
		[DefaultValue(typeof(Image), null)]
		protected Image BackgroundImage
		{
			get
			{
				return m_panel.BackgroundImage;
			}
			set
			{
				m_panel.BackgroundImage = value;
			}
		}
		[DefaultValue(ImageLayout.Tile)]
		protected ImageLayout BackgroundImageLayout
		{
			get
			{
				return m_panel.BackgroundImageLayout;
			}
			set
			{
				m_panel.BackgroundImageLayout = value;
			}
		}
		[Category("Appearance"), DefaultValue(BackgroundStyle.ContentSize)]
		protected BackgroundStyle BackgroundStyle
		{
			get
			{
				return m_panel.BackgroundStyle;
			}
			set
			{
				m_panel.BackgroundStyle = value;
			}
		}

		/// <summary>
		/// Assigning the current value again is ignored, so no redundant layout runs.
		/// </summary>
		[DefaultValue(typeof(Size), "0, 0")]
		public Size AutoScrollMargin
		{
			get
			{
				return m_autoScrollMargin;
			}
			set
			{
				if (m_autoScrollMargin != value)
				{
					m_autoScrollMargin = value;
					UpdateLayout();
				}
			}
		}
		[DefaultValue(typeof(Size), "0, 0")]
		public Size AutoScrollMinSize
		{
			get
			{
				return m_autoScrollMinSize;
			}
			set
			{
				if (m_autoScrollMinSize != value)
				{
					m_autoScrollMinSize = value;
					UpdateLayout();
				}
			}
		}

		/// <summary>
		/// The touch-scroll properties here and below are plain pass-throughs to the container.
		/// </summary>
		[Category("TouchScroll"), DefaultValue(TouchScrollMode.Both)]
		protected TouchScrollMode TouchScrollMode
		{
			get
			{
				return m_panel.TouchScrollMode;
			}
			set
			{
				m_panel.TouchScrollMode = value;
			}
		}

		[Category("TouchScroll"), DefaultValue(TouchScrollBounceMode.Both)]
		public TouchScrollBounceMode TouchScrollBounceMode
		{
			get { return m_panel.TouchScrollBounceMode; }
			set { m_panel.TouchScrollBounceMode = value; }
		}

		public int TouchScrollSpeed
		{
			get
			{
				return m_panel.TouchScrollSpeed;
			}
			set
			{
				m_panel.TouchScrollSpeed = value;
			}
		}

		public int TouchScrollSensitivity
		{
			get
			{
				return m_panel.TouchScrollSensitivity;
			}
			set
			{
				m_panel.TouchScrollSensitivity = value;
			}
		}

		protected VScrollBarProperties VScrollBarProperties { get { return m_vScrollBar; } }
		protected HScrollBarProperties HScrollBarProperties { get { return m_hScrollBar; } }
		/// <summary>
		/// On first use, reads the Controls value of the internal designer's control through
		/// TypeDescriptor and caches it. Without that designer or its control, the container's
		/// collection is returned uncached so the next call tries again. If the descriptor is
		/// missing, the result stays null.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		]
		protected Control.ControlCollection Controls
		{
			get
			{
				if (controls == null)
				{
					ControlDesigner designer = InternalControlDesigner(0);
					if (designer != null && designer.Control != null)
					{
						PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(designer.Control);
						if (properties["Controls"] != null)
						{
							controls = (Control.ControlCollection)properties["Controls"].GetValue(designer.Control);
						}
					}
					else
					{
						return m_panel.Controls;
					}
				}
				return controls;
			}
		}

		/// <summary>
		/// The origin is the negative scroll offset and the size is the client area minus any
		/// visible bar. For example, a 240x320 client with a visible 13-pixel vertical bar, a
		/// hidden horizontal bar and offsets (0,50) gives (0,-50,227,320).
		/// </summary>
		protected virtual Rectangle DisplayRectangle
		{
			get
			{
				if (Control == null)
					return Rectangle.Empty;
				return new Rectangle(-m_hScrollBar.Value, -m_vScrollBar.Value, Control.ClientSize.Width - (m_vScrollBar.Visible ? m_vScrollBar.Width : 0), Control.ClientSize.Height - (m_hScrollBar.Visible ? m_hScrollBar.Height : 0));
			}
		}

		/// <summary>
		/// Created once from the back colour at first use, lighter on dark backgrounds and darker
		/// on light ones; later BackColor changes do not rebuild it.
		/// </summary>
		protected virtual Pen BorderPen
		{
			get
			{
				if (m_borderPen == null)
				{
					Color borderColor = Control.BackColor.GetBrightness() < 0.5 ? ControlPaint.Light(Control.BackColor) : ControlPaint.Dark(Control.BackColor);
					m_borderPen = new Pen(borderColor);
					m_borderPen.DashStyle = DashStyle.Dash;
				}
				return m_borderPen;
			}
		}

		/// <summary>
		/// Without a host, only resizes the container to the control. Otherwise, when not suspended
		/// and all parts exist, it computes the content size, lays out the controls and stores the
		/// resulting size as TouchScrollSize; any other case only sets the pending flag.
		/// </summary>
		protected void UpdateLayout()
		{
			if (m_host == null)
			{
				if (m_panel != null)
					m_panel.Size = Control.Size;
				return;
			}

			if (m_suspendLayout == 0 && m_panel != null && m_hScrollBar != null && m_vScrollBar != null && m_dummyPanel != null)
			{
				TouchPanelHelper.ComputeContentSize(Control, m_panel, DisplayRectangle, AutoScrollMinSize, AutoScrollMargin, ref m_contentSize, m_host);

				// LayoutControls can cause resize or change events that call back into this
				// method; the raised counter turns those calls into a pending flag, which
				// PanelResumeLayout then replays.
				PanelSuspendLayout();
				Size lastBoundsSize = TouchPanelHelper.LayoutControls(Control, m_contentSize, m_hScrollBar, m_vScrollBar, m_panel, m_dummyPanel);
				PanelResumeLayout();
				m_panel.TouchScrollSize = lastBoundsSize;
			}
			else
			{
				m_refreshLayout = true;
			}
		}

		/// <summary>
		/// Each call must be matched by PanelResumeLayout. The counter counts nesting depth and is
		/// tracked even when there is no container.
		/// </summary>
		void PanelSuspendLayout()
		{
			if (m_panel != null)
				m_panel.SuspendLayout();
			m_suspendLayout++;
		}
		/// <summary>
		/// The counter never drops below zero. When it reaches zero with a request pending, the
		/// flag is cleared first and then exactly one more pass runs; starting from the initial
		/// true value, the first pass is followed by one repeat.
		/// </summary>
		void PanelResumeLayout()
		{
			if (m_panel != null)
				m_panel.ResumeLayout();
			if (m_suspendLayout > 0)
				m_suspendLayout--;
			if (m_suspendLayout == 0 && m_refreshLayout)
			{
				m_refreshLayout = false;
				UpdateLayout();
			}
		}

		/// <summary>
		/// Reads the PropControlsCollection field through reflection and, in the control's
		/// non-public property store, stores null under that value. The control's Controls
		/// collection is then cleared, and if the control's type or a base type is named TouchPanel
		/// (case-insensitive), that type's DisposeControls(true) is invoked.
		/// </summary>
		void ResetControlsCollection(Control control)
		{
			FieldInfo field = typeof(Control).GetField("PropControlsCollection", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if (field != null)
			{
				object collection = field.GetValue(control);

				object properties = Renvaren.Controls.CommonControls.Design.ReflectionHelper.GetPropertyValue(control, "Properties", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (collection != null && properties != null)
				{
					properties.GetType().InvokeMember("SetObject",
						BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod,
						null, properties, new object[] { collection, null });
				}
			}

			control.Controls.Clear();
			for (Type t = control.GetType(); t != null; t = t.BaseType)
			{
				if (string.Compare(t.FullName, "Renvaren.Controls.CommonControls.TouchPanel", true) == 0)
				{
					t.InvokeMember("DisposeControls", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, control, new object[] { true });
					break;
				}
			}
		}

		/// <summary>
		/// Copies each property value from src onto the property of the same name on dst;
		/// properties that dst lacks are skipped.
		/// </summary>
		void CopyGradientColor(object src, object dst)
		{
			PropertyDescriptorCollection pdc1 = TypeDescriptor.GetProperties(src);
			PropertyDescriptorCollection pdc2 = TypeDescriptor.GetProperties(dst);
			foreach (PropertyDescriptor pd in pdc1)
			{
				if (pdc2[pd.Name] != null)
					pdc2[pd.Name].SetValue(dst, pd.GetValue(src));
			}
		}
	}
}
