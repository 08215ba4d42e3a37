/*
 * Composes a bordered text field from an inner edit box and a keyboard button at its right edge,
 * and exposes the inner box's text, focus, font and read-only state as its own. The constructor
 * builds the button first and the box second; a multiline request gets a standard TextBox,
 * otherwise a TouchTextBox, and the same flag later picks the cast in ReadOnly. Text and click
 * events of the inner box are re-raised as this control's own, and resizing lays the box and
 * button out side by side. The button toggles the input panel on and off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CylaLia.Tools.CF;

using Renvaren.Controls;
using Renvaren.Controls.CommonControls;
using Renvaren.Controls.OutlookControls;

namespace CylaLia.Controls.Controls
{
    public class CTTextBox2 : UserControl
    {
        private IContainer components;

        /// <summary>
        /// Controls.Clear runs before Init, so the button and the box are the only children; Init
        /// reads Width, which InitializeComponent has already set to 118.
        /// </summary>
        public CTTextBox2(bool multiline)
        {
            InitializeComponent();
            Controls.Clear();
            BorderStyle = BorderStyle.FixedSingle;
            Init(multiline);
        }

        /// <summary>
        /// Holds either a TextBox or a TouchTextBox; _multiline records which, and every cast in
        /// ReadOnly depends on the two agreeing.
        /// </summary>
        private Control _tbx = null;
        private ImageButton _imgButton = null;
        /// <summary>
        /// Says what the next button click does: true shows the input panel, false hides it.
        /// </summary>
        private bool _showKeyboard = true;
        private bool _multiline = false;

        public override string Text
        {
            get { return _tbx.Text; }
            set
            {
                // The value is written and TextChanged raised only when it differs from the
                // current text, so assigning the same string changes nothing.
                if (!_tbx.Text.Equals(value))
                {
                    _tbx.Text = value;
                    OnTextChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Focus sits in the inner box rather than in this container, so the box's state is what
        /// gets reported.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return _tbx.Focused;
            }
        }

        public override Font Font
        {
            // Until the inner box exists (Mono reads the font while the button is added), the
            // control's own font is the answer.
            get { return _tbx == null ? base.Font : _tbx.Font; }
            set { _tbx.Font = value; }
        }

        public bool ReadOnly
        {
            get
            {
                if (_multiline)
                { return ((_tbx as TextBox)).ReadOnly; }
                else
                { return (_tbx as TouchTextBox).ReadOnly; }
            }
            set
            {
                if (_multiline)
                { (_tbx as TextBox).ReadOnly = value; }
                else
                { (_tbx as TouchTextBox).ReadOnly = value; }
                // Setting true adds the keyboard button if it is absent. Setting false removes
                // the button if it is present.
                if (value && !Controls.Contains(_imgButton))
                { Controls.Add(_imgButton); }
                else if (!value && Controls.Contains(_imgButton))
                { Controls.Remove(_imgButton); }
            }
        }

        private void Init(bool multiline)
        {
            InitImage();
            InitTbx(multiline);
        }

        private void InitImage()
        {
            _imgButton = new ImageButton();
            
            _imgButton.ButtonStyle = ImageButton.ButtonType.Standard;
            _imgButton.AutoTransparent = true;
            
            _imgButton.ImageDefault = CylaLia.Controls.Properties.Resources._16_keyboard;
            _imgButton.ImagePressed = CylaLia.Controls.Properties.Resources._16_keyboard_grey;
            _imgButton.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            // With the designer width of 118 this puts the button at x 98; OnResize moves it once
            // the real size is known.
            _imgButton.Location = new Point(Width - 20, 0);
            _imgButton.Click += new EventHandler(btn_Click);
            _imgButton.BorderStyle = RenvarenBorderStyle.None;
            Controls.Add(_imgButton);
        }

        private void InitTbx(bool multiline)
        {
            if (multiline)
            {
                InitTextBox();
            }
            else
            {
                InitTouchTextBox();
            }
            _multiline = multiline;

            _tbx.Location = new Point(0, 0);
            // An own font keeps the inner box from asking this control, whose Font asks the box.
            _tbx.Font = base.Font;
            _tbx.TextChanged += new EventHandler(textBox1_TextChanged);
            _tbx.Click += new EventHandler(tbx_Click);
            Controls.Add(_tbx);
        }

        private void InitTextBox()
        {
            _tbx = new TextBox();
            (_tbx as TextBox).BorderStyle = BorderStyle.None;
            (_tbx as TextBox).Multiline = true;
            (_tbx as TextBox).BackColor = Color.White;
        }

        private void InitTouchTextBox()
        {
            _tbx = new TouchTextBox();
            (_tbx as TouchTextBox).BorderStyle = RenvarenBorderStyle.None;
        }

        /// <summary>
        /// Both children are null-checked because a resize can arrive before Init has created them.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_tbx != null)
            {
                // The box takes all but 25 pixels of width and the full height. A box that keeps a
                // smaller height of its own is centred one pixel high: with Height 19 and a box
                // height of 15, h is 4 and Top becomes 1.
                _tbx.Size = new Size(Width - 25, Height);
                int h = Height - _tbx.Height;
                if (h > 0)
                    _tbx.Top = h / 2 - 1;
            }
            if (_imgButton != null)
            {
                // Width includes the one-pixel border on each side, so x = Width - 22 with a width
                // of 20 ends the button at the inside of the right border; Height - 2 likewise
                // fills the inner height.
                _imgButton.Location = new Point(Width - 22, 0);
                _imgButton.Size = new Size(20, Height - 2);
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            OnTextChanged(EventArgs.Empty);
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // The flag flips after every click, so clicks alternate between showing and hiding,
            // starting with show; the panel's actual state is never read.
            if (_showKeyboard)
            {
                CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.SIPF_ON);
            }
            else
            {
                CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.SIPF_OFF);
            }
            _showKeyboard = !_showKeyboard;
        }

        private void tbx_Click(object sender, EventArgs e)
        {
            // Re-raising the inner box's click lets handlers attached to this control see taps on
            // the text area.
            OnClick(e);
        }

        #region WindowsFormItems

        #region Componenet Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // CTTextBox2
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = System.Drawing.SystemColors.Window;
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Name = "CTTextBox2";
            Size = new System.Drawing.Size(118, 19);
            ResumeLayout(false);
        }

        #endregion Componenet Designer generated code

        #endregion WindowsFormItems
    }
}
