/*
 * Provides a drop-down property-grid editor for a flags value that names four rounded corners,
 * shown as four toggle buttons around a cross-shaped preview. EditValue loads the value into one
 * reused RoundedCornerEditorUI through Start and shows it with DropDownControl, which returns once
 * the drop-down closes; it then reads Value and calls End. Each RoundedCornerControl toggles its
 * Solid state on a click or Space. Every change makes the UI rebuild its value by OR-ing the flags
 * named TopLeft, TopRight, BottomLeft and BottomRight on the edited value's type. Escape restores
 * the value saved by Start and closes the drop-down.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Drawing.Design
{
	/// <summary>
	/// The editor UI for RoundedRectangle property
	/// </summary>
	public class RoundedCornerEditor : UITypeEditor
	{
		#region Members
		/// <summary>
		/// Created on the first edit and reused by later edits; Start and End reset its per-edit
		/// state.
		/// </summary>
		private RoundedCornerEditorUI m_roundedCornerEditorUI;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public RoundedCornerEditor()
		{
		}
		#endregion

		#region UITypeEditor overrides
		/// <summary>
		/// Edits the value using the drop down editor.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if(provider != null)
			{
				IWindowsFormsEditorService editorService = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));
				if(editorService == null)
				{
					// Without the Windows Forms editor service no drop-down can be shown, so the
					// value comes back unchanged.
					return value;
				}
				if(m_roundedCornerEditorUI == null)
				{
					m_roundedCornerEditorUI = new RoundedCornerEditorUI(this);
				}
				m_roundedCornerEditorUI.Start(editorService, value);
				editorService.DropDownControl(m_roundedCornerEditorUI);
				// Read before End, because End clears the stored value to null.
				value = m_roundedCornerEditorUI.Value;
				m_roundedCornerEditorUI.End();
			}
			return value;
		}

		/// <summary>
		/// Gets the edit style of the editor.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
		#endregion

		#region RoundedCornerEditorUI
		private class RoundedCornerEditorUI : Control
		{
			#region Constructor
			/// <summary>
			/// BorderSpace is the margin from the control's edge, and CornerButtonSize is the side
			/// length of each square corner button.
			/// </summary>
			private int BorderSpace = 10;
			private int CornerButtonSpace = 25;
			private int CornerButtonSize = 22;
			public RoundedCornerEditorUI(RoundedCornerEditor roundedCornerEditor)
			{
				// Bounds are set first because the corner positions below are computed from Width
				// and Height. At 120 by 90, the top-right button sits at x = 120 - 10 - 22 = 88
				// and the bottom row at y = 90 - 10 - 22 = 58.
				this.SetBounds(0, 0, 120, 90);
				// The second argument is a corner code: bit 1 marks a right corner and bit 2 a
				// bottom corner. RoundedCornerControl uses it to choose which quarter of its
				// ellipse shows.
				this.m_topLeft = new RoundedCornerControl(this, 0);
				this.m_topLeft.Location = new System.Drawing.Point(BorderSpace, BorderSpace);
				this.m_topLeft.Size = new System.Drawing.Size(CornerButtonSize, CornerButtonSize);
				this.m_topLeft.TabIndex = 0;
				this.m_topLeft.Anchor = AnchorStyles.Top | AnchorStyles.Left;

				m_topRight = new RoundedCornerControl(this, 1);
				m_topRight.Location = new System.Drawing.Point(Width - BorderSpace - CornerButtonSize, BorderSpace);
				m_topRight.Size = new System.Drawing.Size(CornerButtonSize, CornerButtonSize);
				m_topRight.TabIndex = 1;
				m_topRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;

				m_bottomLeft = new RoundedCornerControl(this, 2);
				m_bottomLeft.Location = new System.Drawing.Point(BorderSpace, Height - BorderSpace - CornerButtonSize);
				m_bottomLeft.Size = new System.Drawing.Size(CornerButtonSize, CornerButtonSize);
				// Tab indexes run top-left, top-right, bottom-right, bottom-left, so Tab moves
				// clockwise around the corners.
				m_bottomLeft.TabIndex = 3;
				m_bottomLeft.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

				m_bottomRight = new RoundedCornerControl(this, 3);
				m_bottomRight.Location = new System.Drawing.Point(Width - BorderSpace - CornerButtonSize, Height - BorderSpace - CornerButtonSize);
				m_bottomRight.Size = new System.Drawing.Size(CornerButtonSize, CornerButtonSize);
				m_bottomRight.TabIndex = 2;
				m_bottomRight.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

				Controls.Clear();
				Controls.AddRange(new Control[] { m_topLeft, m_topRight, m_bottomLeft, m_bottomRight });
			}
			#endregion

			#region Event Handling
			protected override void OnPaint(PaintEventArgs e)
			{
				Rectangle rect = ClientRectangle;
				ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.Sunken);

				// This horizontal bar is inset 10 pixels from the sides and 35 from the top and
				// bottom; at 120 by 90 it is (10, 35, 100, 20).
				Rectangle innerRect = new Rectangle(BorderSpace, 35, rect.Width - 2 * BorderSpace, rect.Height - 2 * 35);
				ControlPaint.DrawButton(e.Graphics, innerRect, ButtonState.Normal);
				
				// The clip is the whole client area minus the horizontal bar's interior. The
				// vertical bar drawn next therefore leaves that interior showing, and the two bars
				// read as one cross.
				innerRect.Inflate(0, -SystemInformation.Border3DSize.Height);
				Region clipRegion = new Region(rect);
				clipRegion.Xor(innerRect);
				e.Graphics.Clip = clipRegion;

				innerRect = new Rectangle(35, BorderSpace, rect.Width - 2 * 35, rect.Height - 2 * BorderSpace);
				ControlPaint.DrawButton(e.Graphics, innerRect, ButtonState.Normal);
			}

			protected override void OnGotFocus(EventArgs e)
			{
				base.OnGotFocus(e);
				// Focus passes straight to the top-left corner so keyboard input reaches a corner
				// button.
				m_topLeft.Focus();
			}
			#endregion

			#region Data Handling
			public void Start(IWindowsFormsEditorService edSvc, object value)
			{
				m_editorService = edSvc;
				m_value = value;

				// For a null value, the type and corner states from the previous edit stay and
				// m_value stays null, so a later toggle makes UpdateValue store 0.
				if(value != null)
				{
					m_valueType = value.GetType();

					int topLeft = (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "TopLeft");
					int topRight = (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "TopRight");
					int bottomLeft = (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "BottomLeft");
					int bottomRight = (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "BottomRight");

					// A corner is solid only when every bit of its flag is set; with TopLeft = 1
					// and TopRight = 2, a value of 3 marks both top corners solid. Each change to
					// Solid already calls UpdateValue, so m_value is rebuilt along the way.
					m_topLeft.Solid = ((int) value & topLeft) == topLeft;
					m_topRight.Solid = ((int) value & topRight) == topRight;
					m_bottomLeft.Solid = ((int) value & bottomLeft) == bottomLeft;
					m_bottomRight.Solid = ((int) value & bottomRight) == bottomRight;

					// Saved after the corners are set, so that Close(false) can put back the value
					// as passed in.
					m_oldRoundedCorner = value;
				}
			}

			public void End()
			{
				m_editorService = null;
				m_value = null;
			}

			public void Close(bool save)
			{
				if(!save)
				{
					m_value = m_oldRoundedCorner;
				}
				// Closing the drop-down lets DropDownControl in EditValue return, and EditValue
				// then reads Value.
				m_editorService.CloseDropDown();
			}

			public void UpdateValue()
			{
				int value = 0;
				if(m_value != null)
				{
					// Starts from the None flag and ORs in the flag of each solid corner. The
					// result is stored as a plain int, not as the value's own type.
					value = (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "None");
					if(m_topLeft.Solid)
					{
						value |= (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "TopLeft");
					}
					if(m_topRight.Solid)
					{
						value |= (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "TopRight");
					}
					if(m_bottomLeft.Solid)
					{
						value |= (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "BottomLeft");
					}
					if(m_bottomRight.Solid)
					{
						value |= (int) ReflectionHelper.GetStaticFieldValue(m_valueType, "BottomRight");
					}
				}
				m_value = value;
			}

			public object Value
			{
				get
				{
					return m_value;
				}
			}
			#endregion

			#region Members
			private IWindowsFormsEditorService m_editorService;
			private System.Type m_valueType;
			private object m_value;
			private object m_oldRoundedCorner;

			private RoundedCornerControl m_topLeft;
			private RoundedCornerControl m_topRight;
			private RoundedCornerControl m_bottomLeft;
			private RoundedCornerControl m_bottomRight;
			#endregion
		}
		#endregion

		#region RoundedCornerControl
		private class RoundedCornerControl : Control
		{
			#region Constructor
			public RoundedCornerControl(RoundedCornerEditorUI editor, int type)
			{
				this.m_editor = editor;
				m_type = type;
				TabStop = true;
				BackColor = System.Drawing.SystemColors.Window;
			}
			#endregion

			#region Event Handling
			protected override void OnPaint(PaintEventArgs e)
			{
				int width = SystemInformation.Border3DSize.Width;
				int height = SystemInformation.Border3DSize.Height;

				Rectangle rect = ClientRectangle;
				// The ellipse is twice the button's inner size and starts at the 3D border, so
				// only one quarter falls inside the button. With a 22-pixel button and a 2-pixel
				// border it is 34 wide from x = 2, centred at 19, and its visible arc bulges
				// toward the top-left.
				Rectangle rect2 = new Rectangle(width, height, (Width - width * 2 - 1) * 2, (Height - height * 2 - 1) * 2);

				if((m_type & 1) == 1)
				{
					// Right corners move the ellipse left by half its width, to x = 2 - 17 = -15
					// in that example, so the visible arc bulges toward the right instead.
					rect2.X -= rect2.Width / 2;
				}
				if((m_type & 2) == 2)
				{
					rect2.Y -= rect2.Height / 2;
				}
				if(m_solid)
				{
					e.Graphics.FillEllipse(SystemBrushes.WindowFrame, rect2);
				}
				else
				{
					e.Graphics.FillEllipse(SystemBrushes.ButtonFace, rect2);
				}
				e.Graphics.DrawEllipse(SystemPens.ControlDark, rect2);

				// Solid corners get a sunken border and open ones a raised border, so a set corner
				// looks pressed.
				if(m_solid)
				{
					ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.Sunken);
				}
				else
				{
					ControlPaint.DrawBorder3D(e.Graphics, rect, Border3DStyle.Raised);
				}
				if(m_focused)
				{
					rect.Inflate(-2, -2);
					ControlPaint.DrawFocusRectangle(e.Graphics, rect);
				}
			}

			protected override void OnGotFocus(EventArgs e)
			{
				m_focused = true;
				Invalidate();
				base.OnGotFocus(e);
			}

			protected override void OnLostFocus(EventArgs e)
			{
				m_focused = false;
				Invalidate();
				base.OnLostFocus(e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// A click toggles the corner and takes focus, so Space and Escape then act on this
				// button.
				Solid = !Solid;
				Focus();
			}

			protected override bool ProcessDialogKey(Keys keyData)
			{
				// Masking with KeyCode ignores modifiers, so Shift+Space also toggles the corner.
				if((keyData & Keys.KeyCode) == Keys.Space)
				{
					Solid = !Solid;
					return true;
				}
				if((keyData & Keys.KeyCode) == Keys.Escape)
				{
					// Escape discards the edit: Close(false) restores the saved value and closes
					// the drop-down.
					m_editor.Close(false);
					return true;
				}
				return base.ProcessDialogKey (keyData);
			}
			#endregion

			#region Members
			public bool Solid
			{
				get
				{
					return m_solid;
				}
				set
				{
					// Only an actual change rebuilds the editor's value and repaints; assigning
					// the current state does nothing.
					if(m_solid != value)
					{
						m_solid = value;
						m_editor.UpdateValue();
						Invalidate();
					}
				}
			}

			private RoundedCornerEditorUI m_editor;
			private bool m_focused;
			private bool m_solid;
			private int m_type;
			#endregion
		}
		#endregion
	}
}
