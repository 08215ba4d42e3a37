/*
 * A borderless 480 by 640 form with no control box, the window background colour and key preview
 * on. The constructor builds it through InitializeComponent and then keeps it above other windows
 * with Platform.SetTopMost. Dispose releases the components container, when present, before the
 * base form.
 */
using System.Drawing;
using System.Windows.Forms;
using CylaLia.Controls.Colors;
using CylaLia.Tools.Desktop;
using NLog;
using NLog.Config;

namespace CylaLia.Controls
{
    public class FormComboPickerList : Form
    {
        #region Windows Form Designer generated code


        private System.ComponentModel.IContainer components;

        public FormComboPickerList()
        {
            InitializeComponent();
            //Set this window always-on-top
            Platform.SetTopMost(this.Handle, true);
        }

        /// Clean up any resources being used.
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// 
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// 
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormComboPickerList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.ClientSize = new System.Drawing.Size(480, 640);
            this.BackColor = SystemColors.Window;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "CTComboPickerList";
            this.Text = "ComboPickerList";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
