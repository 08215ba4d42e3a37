using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls.DetailView.DetailViewInternal;
using System.Runtime.CompilerServices;

namespace Renvaren.Controls.DetailView
{
    /// <summary>
    /// Represents the Windows spin box (also known as an up-down control) 
    /// with MobileView-specific enhancements.
    /// </summary>
    public class DVNumeric : Control
    {
        private readonly int UpDownWidth = DetailView.UpDownButtonWidth;
        private TextBoxEx m_textBox;
        private HScrollBar m_hScrollBar;
        private int m_decimalPlaces;
        private string m_format = "0.";
        private EventHandler eph;

        internal DVNumeric()
        {            
            // The field is already 0, so the setter returns without calling OnValueChanged. That
            // matters because m_textBox is still null here.
            this.DecimalPlaces = 0;

            //TextBox
            m_textBox = new TextBoxEx();
            m_textBox.Multiline = false;
            m_textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_textBox.Location = new Point(0, 0);
            // The width at construction time is only provisional. OnResize recomputes both child
            // bounds whenever the control is resized.
            m_textBox.Size = new Size(this.Width - UpDownWidth, this.Height);
            m_textBox.Text = "0";
            m_textBox.TextChanged += new EventHandler(m_textBox_Changed);

            //UpDown
            m_hScrollBar = new HScrollBar();
            m_hScrollBar.LargeChange = 1;
            m_hScrollBar.SmallChange = 1;
            // With LargeChange 1, clicking the arrows moves the bar from 0 to 1 or -1. OnScroll
            // reads that step and then resets the bar to 0, so every click gives one direction.
            m_hScrollBar.Minimum = -1;
            m_hScrollBar.Maximum = 2;
            m_hScrollBar.ValueChanged += new EventHandler(OnScroll);
            m_hScrollBar.Bounds = new Rectangle(this.Width - UpDownWidth, 0, UpDownWidth, this.Height);

            //Event propagation
            m_textBox.KeyDown += new KeyEventHandler(m_textBox_KeyDown);
            m_textBox.KeyPress += new KeyPressEventHandler(m_textBox_KeyPress);
            m_textBox.KeyUp += new KeyEventHandler(m_textBox_KeyUp);
            m_textBox.GotFocus += new EventHandler(m_textBox_GotFocus);
            m_textBox.LostFocus += new EventHandler(m_textBox_LostFocus);

            this.Controls.Add(m_hScrollBar);
            this.Controls.Add(m_textBox);

            m_textBox.BringToFront();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_textBox != null)
                {
                    m_textBox.Dispose();
                    m_textBox = null;
                }
                if (m_hScrollBar != null)
                {
                    m_hScrollBar.Dispose();
                    m_hScrollBar = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the textbox embedded in the control.
        /// </summary>
        public TextBoxEx TextBox
        {
            get
            {
                return m_textBox;
            }
        }
        /// <summary>
        /// Gets or sets the font used in the control.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                m_textBox.Font = value;
                base.Font = value;
            }
        }
        /// <summary>
        /// Gets or sets the alignment of the text within the spin box.
        /// </summary>
        public HorizontalAlignment TextAlign
        {
            get
            {
                return m_textBox.TextAlign;
            }
            set
            {
                m_textBox.TextAlign = value;
            }
        }
        /// <summary>
        /// Gets or sets the number of decimal places displayed 
        /// in the spin box (also known as an up-down control).
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return m_decimalPlaces;
            }
            set
            {
                if (m_decimalPlaces != value)
                {
                    m_decimalPlaces = value;
                    // The format is "0." followed by one zero per place. For example, 2 gives
                    // "0.00", and 3.14159 is shown as "3.14".
                    m_format = "0.";
                    for (int i = 0; i < m_decimalPlaces; i++)
                    {
                        m_format += "0";
                    }
                    // Changing the number of places reformats the text and raises ValueChanged
                    // even though Value itself is unchanged.
                    OnValueChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Occurs when the value of the spin box (also known 
        /// as an up-down control) is changed.
        /// </summary>
        public event EventHandler ValueChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eph = (EventHandler)Delegate.Combine(eph, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eph = (EventHandler)Delegate.Remove(eph, value);
            }
        }
        private bool m_bInChange;
        void m_textBox_Changed(object sender, EventArgs e)
        {
            if (!m_bChanging)
            {
                m_bChanging = true;

                try
                {
                    // Empty or unparsable text throws here. The catch leaves Value unchanged, and
                    // the typed text stays in the box.
                    decimal ret = Convert.ToDecimal(m_textBox.Text);
                    if (ret < this.Minimum)
                    {
                        ret = this.Minimum;
                    }
                    else if (ret > this.Maximum)
                    {
                        ret = this.Maximum;
                    }
                    // m_bChanging is still true at this point, so OnValueChanged raises
                    // ValueChanged without rewriting the text the user is typing. The box keeps
                    // the typed text even when the value was clamped.
                    this.Value = ret;
                }
                catch { }

                // The catch swallows every exception, so this line is always reached and the guard
                // is always cleared.
                m_bChanging = false;
            }
        }

        void OnScroll(object sender, EventArgs e)
        {
            if (!m_bInChange)
            {
                m_bInChange = true;
                // The bar position gives the direction. For example, Value 5 and Increment 0.5
                // give 5.5 for a step of 1 and 4.5 for a step of -1.
                decimal ret = this.Value + ((decimal)m_hScrollBar.Value) * this.Increment;
                // Resetting the bar raises ValueChanged again. m_bInChange makes that nested call
                // return without applying a second step.
                m_hScrollBar.Value = 0;
                if (ret < this.Minimum)
                {
                    ret = this.Minimum;
                }
                else if (ret > this.Maximum)
                {
                    ret = this.Maximum;
                }
                this.Value = ret;
                m_bInChange = false;
            }
        }

        /// <summary>
        /// Raises the ValueChanged event.
        /// </summary>
        /// <param name="eventg">An EventArgs that contains the event data.</param>
        protected virtual void OnValueChanged(EventArgs eventg)
        {
            // This guard stops the text write below from re-entering m_textBox_Changed and parsing
            // the formatted text again.
            if (!m_bChanging)
            {
                m_bChanging = true;
                m_textBox.Text = Value.ToString(m_format);
                // Selecting the whole text means the next keystroke replaces the value instead of
                // inserting into it.
                m_textBox.SelectionStart = 0;
                m_textBox.SelectionLength = m_textBox.Text.Length;
                m_bChanging = false;
            }
            if (eph != null)
            {
                // Handlers always receive EventArgs.Empty, whatever argument was passed in.
                eph(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            m_textBox.Size = new Size(this.Width - UpDownWidth, this.Height);
            m_hScrollBar.Bounds = new Rectangle(this.Width - UpDownWidth, 0, UpDownWidth, this.Height);
        }

        private bool m_bChanging;
        private decimal m_Value;
        /// <summary>
        /// Gets or sets the value assigned to the spin box (also known as an up-down control).
        /// </summary>
        public decimal Value
        {
            get { return m_Value; }
            set
            {
                // Only text entry and the scroll arrows clamp to Minimum and Maximum. Assigning
                // Value directly is stored as given.
                m_Value = value;
                OnValueChanged(EventArgs.Empty);
            }
        }
        private decimal m_Minimum;
        /// <summary>
        /// Gets or sets the minimum allowed value of the spin box (also known as an up-down control).
        /// </summary>
        public decimal Minimum
        {
            get { return m_Minimum; }
            set { m_Minimum = value; }
        }
        private decimal m_Maximum = 100;
        /// <summary>
        /// Gets or sets the maximum allowed value of the spin box (also known as an up-down control).
        /// </summary>
        public decimal Maximum
        {
            get { return m_Maximum; }
            set { m_Maximum = value; }
        }
        private decimal m_Increment = 1;
        /// <summary>
        /// Gets or sets the value to increment or decrement the spin box (also known as an up-down control) when the up or down buttons are clicked.
        /// </summary>
        public decimal Increment
        {
            get { return m_Increment; }
            set { m_Increment = value; }
        }
        /// <summary>
        /// Raises the OnGotFocus event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Focus is forwarded to the inner text box, and its whole text is selected for
            // replacement.
            m_textBox.Focus();
            m_textBox.SelectionStart = 0;
            m_textBox.SelectionLength = m_textBox.Text.Length;
            Imports.SetInputMode(m_textBox, Imports.InputMode.Numbers);
        }

        /// <summary>
        /// Gets a value indicating whether the control 
        /// (or one of its child controls) currently has the input focus.
        /// </summary>
        public bool Focused
        {
            get
            {
                return m_textBox.Focused || base.Focused;
            }
        }

        void m_textBox_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        private void m_textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            OnKeyPress(e);
        }

        private void m_textBox_KeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        private void m_textBox_GotFocus(object sender, EventArgs e)
        {
            OnGotFocus(e);
        }

        private void m_textBox_LostFocus(object sender, EventArgs e)
        {
            OnLostFocus(e);
        }

        
    }//type
}
