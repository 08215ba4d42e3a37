/*
 * Shows a full-screen notice with a red title bar, a caption, a read-only box holding the text
 * passed in, and an OK button that sets DialogResult to OK. Every position and size comes from a
 * 240-wide base layout multiplied by the application's width and height factors, while fonts keep
 * fixed point sizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenNETCF.IoC;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.Controls.Controls;

namespace CylaLia.Controls.Forms
{
    public class TimeUpForm : Form
    {
        /// <summary>
        /// Text for the message box, kept so that InitUI can read it.
        /// </summary>
        string _text { get; set; }

        /// <summary>
        /// Tworzy okno z pojkedynczym przyciskiem, który po naciśnięciu zamyka okno
        /// </summary>
        /// <param name="text"></param>
        public TimeUpForm(String text)
        {
            // _text must be set before InitUI, which copies it into the message box. The screen
            // size set afterwards replaces the 798 by 295 client size from InitializeComponent.
            _text = text;
            InitializeComponent();
            InitUI();
            this.Size = Screen.PrimaryScreen.Bounds.Size;
            this.Location = new System.Drawing.Point(0, 0);
        }

        /// <summary>
        /// Example: with WidthFactor 2 and HeightFactor 1.5 the title is 480 by 84 at the top, and
        /// the OK button is 456 by 69 at (12, 405), which keeps a 6-unit margin on each side of the
        /// 240-unit base width.
        /// </summary>
        private void InitUI()
        {
            TitleLabel lblTitle = new TitleLabel();
            lblTitle.Text = "Time is UP";
            lblTitle.ForeColor = System.Drawing.Color.White;
            lblTitle.BackColor = System.Drawing.Color.Red;
            lblTitle.Font = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Bold);
            lblTitle.Size = new System.Drawing.Size((int)(ctApp.WidthFactor * 240), (int)(ctApp.HeightFactor * 56));
            lblTitle.Location = new System.Drawing.Point(0, 0);

            TitleLabel lblMessage = new TitleLabel();
            lblMessage.Text = "Message";
            lblMessage.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Regular);
            lblMessage.Size = new System.Drawing.Size((int)(ctApp.WidthFactor * 160), (int)(ctApp.HeightFactor * 30));
            lblMessage.Location = new System.Drawing.Point((int)(ctApp.WidthFactor * 40), (int)(ctApp.HeightFactor * 70));
            lblMessage.BackColor = System.Drawing.Color.FromArgb(168, 178, 186);


            Control lblReason = null;
            lblReason = new CTTextBox2(true);
            // Disabling the box keeps the user from editing the text; only its font size changes,
            // to 10 points, and the box keeps its own font family.
            lblReason.Enabled = false;
            lblReason.Size = new System.Drawing.Size((int)(ctApp.WidthFactor * 210), (int)(ctApp.HeightFactor * 160));
            lblReason.Location = new System.Drawing.Point((int)(ctApp.WidthFactor * 15), (int)(ctApp.HeightFactor * 100));
            lblReason.Text = _text;
            lblReason.Font = new System.Drawing.Font(lblReason.Font.Name, 10, System.Drawing.FontStyle.Regular);


            Renvaren.Controls.OutlookControls.ImageButton btnOK = new Renvaren.Controls.OutlookControls.ImageButton();
            btnOK.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Flat;
            btnOK.VistaButtonInflate = new System.Drawing.Size(-1, -1);
            btnOK.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Raised;
            btnOK.GradientColors.StartColor = System.Drawing.Color.LightGray;
            btnOK.GradientColors.EndColor = System.Drawing.Color.LightGray;
            btnOK.GradientColorsPressed.StartColor = System.Drawing.Color.DarkGray;
            btnOK.GradientColorsPressed.EndColor = System.Drawing.Color.DarkGray;
            btnOK.BackColor = System.Drawing.Color.WhiteSmoke;
            btnOK.AutoEllipsis = true;
            // Setting DialogResult closes a form shown with ShowDialog and returns OK to the
            // caller.
            btnOK.Click += (s, e) => this.DialogResult = DialogResult.OK;
            btnOK.Text = "OK";
            btnOK.Font = new System.Drawing.Font("Arial", 18, System.Drawing.FontStyle.Regular);
            btnOK.Size = new System.Drawing.Size((int)(ctApp.WidthFactor * 228), (int)(ctApp.HeightFactor * 46));
            btnOK.Location = new System.Drawing.Point((int)(ctApp.WidthFactor * 6), (int)(ctApp.HeightFactor * 270));

            this.Controls.Add(lblTitle);
            this.Controls.Add(btnOK);
            this.Controls.Add(lblMessage);
            this.Controls.Add(lblReason);
        }

        /// <summary>
        /// Static, so the description is looked up under App:description before the field is first
        /// read and is shared by every TimeUpForm.
        /// </summary>
        private static CT_Application ctApp = RootWorkItem.Items.Get<CT_Application>("App:description");

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TimeUpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.ClientSize = new System.Drawing.Size(798, 295);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "TimeUpForm";
            this.Text = "Timer Up";
            this.ResumeLayout(false);
        }

    }
}
