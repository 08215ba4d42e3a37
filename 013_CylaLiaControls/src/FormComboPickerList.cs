using System.Windows.Forms;
using CylaLia.Tools.Desktop;

namespace CylaLia.Controls
{
    /// <summary>
    /// Borderless picker form with no controls of its own. Its 480x640 designer size is in 96-dpi
    /// units and scales with the screen DPI.
    /// </summary>
    public class FormComboPickerList : Form
    {
        public FormComboPickerList()
        {
            InitializeComponent();
            // Made topmost in the same way as LoginForm. Otherwise it would open beneath any
            // topmost window.
            Platform.SetTopMost(this.Handle, true);
        }

        #region WindowsFormItems

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        #region Componenet Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // CTComboPickerList
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = System.Drawing.SystemColors.Window;
            ControlBox = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "CTComboPickerList";
            // Where its caller puts it (the screen's corner), not where a desktop cascades windows.
            StartPosition = FormStartPosition.Manual;
            Text = "ComboPickerList";
            KeyPreview = true;
            AutoScroll = false;
            ClientSize = new System.Drawing.Size(480, 640);
            ResumeLayout(false);
        }

        #endregion Componenet Designer generated code

        #endregion WindowsFormItems
    }
}
