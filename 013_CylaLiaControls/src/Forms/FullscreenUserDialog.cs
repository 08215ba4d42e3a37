/*
 * Shows a borderless dialog with a title and one button per option, and reports which option was
 * chosen. On Load it sizes itself from the startup form's settings in the application description,
 * stacks the buttons, and centres itself on the primary screen. Each button's Name holds an option
 * key and its Text the label; a click stores that key in ResultKey and, through the button's
 * DialogResult, ends ShowDialog with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using OpenNETCF.IoC;
using System.Collections.Generic;
using CylaLia.Controls.Controls;
using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.Controls.Forms
{
    public class FullscreenUserDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelMain;
        /// <summary>
        /// Application description, looked up once per dialog under App:description; its scale
        /// factors drive every size here.
        /// </summary>
        private CT_Application ctApp = RootWorkItem.Items.Get<CT_Application>("App:description");
        private List<KeyValuePair<String, String>> _options;
        private String _title;
        private string _resultKey;
        public string ResultKey
        {
            get { return _resultKey; }
            set { _resultKey = value; }
        }

        public FullscreenUserDialog(String title, List<KeyValuePair<String, String>> options)
        {
            InitializeComponent();
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            _options = options;
            _title = title;
        }

        /// <summary>
        /// Sizing must run before LoadButtons, which reads Width. Example: a 240 by 320 dialog on a
        /// 480 by 640 screen lands at (120, 160).
        /// </summary>
        private void FullscreenUserDialog_Load(object sender, EventArgs e)
        {
            SetSizetoFullScreen();
            LoadButtons();

            Size frame = this.Size;
            Size screenSize = Screen.PrimaryScreen.Bounds.Size;
            int x = screenSize.Width / 2 - frame.Width / 2;
            int y = screenSize.Height / 2 - frame.Height / 2;
            this.Location = new System.Drawing.Point(x, y);
        }

        private void SetSizetoFullScreen()
        {
            // First throws when no form is marked Startup, so one is required; the size is that
            // form's design size times the factors, truncated.
            var mainSettings = ctApp.Forms.First(fr => fr.Startup);

            double width = (mainSettings.Width) * ctApp.WidthFactor;
            double height = (mainSettings.Height) * ctApp.HeightFactor;

            this.Width = (int)width;
            this.Height = (int)height;
        }

        /// <summary>
        /// Scales every font in the tree, children first, and resets the style to Regular; a
        /// 9-point font with factor 1.5 becomes 13.5 points.
        /// </summary>
        public void SetAllControlsFont(Control.ControlCollection ctrls, double heightFactor)
        {
            foreach (Control ctl in ctrls)
            {
                if ((ctl.Controls != null))
                {
                    SetAllControlsFont(ctl.Controls, heightFactor);
                }

                FontStyle fs = FontStyle.Regular;

                ctl.Font = new Font(ctl.Font.Name, ctl.Font.Size * (float)heightFactor, fs);
            }
        }
        /// <summary>
        /// With HeightFactor 2 the title spans 0 to 60, the first button starts at 60 and the
        /// second at 122, because of the 2-pixel gap; buttons sit 5 pixels in from each side.
        /// </summary>
        public void LoadButtons()
        {
            int top = 0;
            Label title = new Label();
            title.Text = this._title;
            title.Width = Width;
            title.Height = (int)(30 * ctApp.HeightFactor);
            title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            title.Top = top;
            top += (int)(30 * ctApp.HeightFactor);
            panelMain.Controls.Add(title);

            foreach (var keyValuePair in _options)
            {
                var b = new Button();
                b.Text = keyValuePair.Value;
                b.Name = keyValuePair.Key;
                b.Click += B_Click;
                b.DialogResult = DialogResult.OK;
                b.Height = (int)(30 * ctApp.HeightFactor);
                b.Width = this.Width - 10;
                b.Top = top;
                b.Left = 5;
                top += (int)(30 * ctApp.HeightFactor) + 2;
                panelMain.Controls.Add(b);
            }
        }

        private void B_Click(object sender, EventArgs e)
        {
            ResultKey = (sender as Button).Name;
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
            this.panelMain = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelMain
            // 
            this.panelMain.AutoScroll = true;
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(240, 294);
            // 
            // FullscreenUserDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.panelMain);
            this.Name = "FullscreenUserDialog";
            this.Text = "FullscreenUserDialog";
            this.Load += new System.EventHandler(this.FullscreenUserDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
