/*
 * A UserControl wrapping a single Label that fills it. Setting Text keeps the full string and
 * shows a copy cut down with "..." to fit the width, unless Multiline is set. When the text was
 * shortened, a mouse press puts a tooltip with the full text on this control's parent (the inner
 * label's grandparent), replacing any tooltips already there. Releasing the mouse hides it.
 * ResizeToolTip keeps the tooltip no wider than its parent minus a margin scaled by the
 * application's width factor.
 */
using Renvaren.Controls.OutlookControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CylaLia.WebAPI.Model.UI.AppDescription;
using System.Drawing;
using OpenNETCF.IoC;
using NLog;
using ToolTip = Renvaren.Controls.OutlookControls.ToolTip;

namespace CylaLia.Controls
{
    public class CTLabel : UserControl
    {
        private Label _label;
        /// <summary>
        /// FitText sets this when it shortens the text, and ClickDown opens the tooltip only when
        /// it is set.
        /// </summary>
        private bool _isEllipsis;
        private string _originText;
        private ToolTip _toolTip;
        private CylaLia.WebAPI.Model.UI.AppDescription.CT_Application ctApp;
        public bool Multiline { get; set; }
        private Font _font;
        private System.ComponentModel.IContainer components;

        public CTLabel()
        {
            // The application description is looked up under "App:description"; only its
            // WidthFactor is used, in ResizeToolTip.
            ctApp = RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>("App:description");
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            _label = new System.Windows.Forms.Label();
            _label.Location = new System.Drawing.Point(0, 0);
            // Caches the label's default font, so the Font getter has a value before any font is
            // assigned.
            _font = _label.Font;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClickDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ClickUp);
            this.Controls.Add(_label);
        }

        public ContentAlignment TextAlign
        {
            get
            {
                return _label.TextAlign;
            }

            set
            {
                _label.TextAlign = value;
            }
        }

        public override string Text
        {
            get { return _label.Text; }
            set
            {
                // The fit is computed when the text is assigned, against the label's width at that
                // moment.
                var text = FitText(value, _label);
                _label.Text = text;
                _originText = value;
            }
        }

        public override Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _label.Font = _font = value;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_label != null)
            {
                // Keeps the inner label the same size as the control, so FitText measures against
                // the visible width.
                _label.Size = new Size(this.Width, this.Height);
            }
        }

        /// <summary>
        /// Measures with a Graphics from a temporary control. The usable width is the label width
        /// minus 10, never below 0. The character count is estimated proportionally, then trimmed
        /// until the string plus "..." fits or the count reaches 3.
        /// </summary>
        private string FitText(string text, Control lbl)
        {
            var dmy = new Control();
            Graphics g = dmy.CreateGraphics();
            var textSize = g.MeasureString(text, lbl.Font);
            var textLength = textSize.Width;
            var fullWidth = (lbl.Width - 10) > 0 ? (lbl.Width - 10) : 0;
            if (textLength > fullWidth && !this.Multiline)
            {
                
                _isEllipsis = true;
                // Example: 40 characters measuring 200 px in a 110-wide label gives fullWidth 100
                // and chPerW 40*100/200 = 20, so the first candidate is 17 characters plus "...".
                var chPerW = (int)(text.Length * fullWidth / textLength);
                text = text.Substring(0, Math.Max(chPerW - 3, 0)) + "...";
                while (chPerW > 3 && g.MeasureString(text, lbl.Font).Width
                       > fullWidth)
                    text = text.Substring(0, chPerW-- - 3) + "...";
            }

            g.Dispose();
            dmy.Dispose();
            return text;
        }

        public void ClickDown(Object obj, MouseEventArgs e)
        {
            if (_isEllipsis)
            {
                try
                {
                    var list = new List<Control>();
                    // The tooltips are collected first and removed afterwards, so the collection
                    // is not changed while it is being enumerated.
                    foreach (ToolTip t in _label.Parent.Parent.Controls.OfType<ToolTip>())
                    {
                        list.Add(t);
                    }
                    foreach (ToolTip t in list)
                    {
                        _label.Parent.Parent.Controls.Remove(t);
                    }

                    var textAlignType = _label.TextAlign;
                    int fullWidth = _label.Parent.Parent.Width;
                    _toolTip = new ToolTip();
                    _toolTip.Text = _originText;
                    _toolTip.Font = _label.Font;
                    _toolTip.MouseUp += new MouseEventHandler(ClickUp);
                    _toolTip.Resize += new System.EventHandler(this.ResizeToolTip);


                    // The x position depends on alignment. TopCenter uses half the container width
                    // minus 40 and the parent's X; with a 240-wide container and parent X 0 that
                    // is 80. TopRight uses the container width minus 10, and anything else uses
                    // this control's own X.
                    if (textAlignType == ContentAlignment.TopCenter)
                        fullWidth = (fullWidth/2) - (40 + _label.Parent.Location.X);
                    else if (textAlignType == ContentAlignment.TopRight)
                        fullWidth = fullWidth - 10;
                    else
                        fullWidth = this.Location.X;

                    // The tooltip is added to the container before Show, so it is positioned in
                    // the container's coordinates.
                    _label.Parent.Parent.Controls.Add(_toolTip);
                    _toolTip.Show(new Point(fullWidth,
                    this.Location.Y- 2));
                }
                catch (Exception er)
                {
                    // Any failure is logged under "CTLabel" and swallowed, so the press then shows
                    // nothing.
                    var logger = LogManager.GetLogger("CTLabel");
                    logger.Error(er.Message, er);
                }
            }
        }

        public void ClickUp(Object obj, MouseEventArgs e)
        {
            // Hides the tooltip only if it is still in the container. The tooltip's own MouseUp is
            // also routed here.
            if (_toolTip != null && _label.Parent.Parent.Controls.Contains(_toolTip))
                _toolTip.Hide();
        }

        public void ResizeToolTip(Object obj, EventArgs e)
        {
            // The 10-pixel margin is multiplied by WidthFactor; with a 240-wide parent and a
            // factor of 2, the cap is 220.
            var fullWidth = _toolTip.Parent.Width - 10 * ctApp.WidthFactor;
            var toolTipWidth = _toolTip.Width;
            if (toolTipWidth > fullWidth)
                _toolTip.Width = (int)Math.Round(fullWidth);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "CTLabel";
            this.Size = new System.Drawing.Size(118, 19);
            this.ResumeLayout(false);
        }
    }
}
