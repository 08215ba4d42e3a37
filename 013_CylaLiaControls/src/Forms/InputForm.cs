/*
 * A borderless input dialog with OK and Cancel image buttons, sized from the application's width
 * and height factors. The caller fills InputFieldsKeys, then calls AddInputFields to lay out one
 * label and text box per property. When the dialog closes with any result other than Cancel, the
 * Closing handler reads the boxes through GetInputValues and keeps the form open while any box is
 * empty. The same GetInputValues gives the caller the entered values, keyed by property name.
 */
using System;
using System.Collections.Generic;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;
using System.Linq;
using Renvaren.Controls.MessageBox;


namespace CylaLia.Controls.Forms
{
    public class InputForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        List<BusinessProperty> _inputFieldsKeys;
        /// <summary>
        /// Multipliers applied to the 240x320 base layout; they are read from the application
        /// description in InitUI.
        /// </summary>
        double widthScaleFactor = 1.0;
        double heightScaleFactor = 1.0;

        public InputForm() {
            InitializeComponent();
            InitUI();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitUI() {
            // The application description must already be registered under "App:description" in
            // the root work item before the form is built.
            var app = RootWorkItem.Items.Get<CT_Application>("App:description");
            widthScaleFactor = app.WidthFactor;
            heightScaleFactor = app.HeightFactor;

            Closing +=new System.ComponentModel.CancelEventHandler(InputForm_Closing);
            // This size replaces the ClientSize set in InitializeComponent, because InitUI runs
            // after it. With factors 1.0 the form is 240x320.
            Size = new System.Drawing.Size((int)(240 * widthScaleFactor), (int)(320 * heightScaleFactor));
            SuspendLayout();

            Renvaren.Controls.OutlookControls.ImageButton pic_Save = new Renvaren.Controls.OutlookControls.ImageButton();
            Renvaren.Controls.OutlookControls.ImageButton pic_Cancel = new Renvaren.Controls.OutlookControls.ImageButton();

            //
            // ok button
            //
            pic_Save.Size = new System.Drawing.Size((int)(36 * widthScaleFactor), (int)(36 * heightScaleFactor));
            // Base y of 272 plus a height of 36 puts the buttons at the bottom edge of the
            // 320-high base form; OK is on the left at x 12 and Cancel on the right at x 192.
            pic_Save.Location = new System.Drawing.Point((int)(12 * widthScaleFactor), (int)(272 * heightScaleFactor));
            pic_Save.ImageDefault = Properties.Resources.accept;
            pic_Save.ImagePressed = Properties.Resources.accept_grey;
            pic_Save.BorderColor = System.Drawing.Color.Transparent;
            pic_Save.PressedBorderColor = System.Drawing.Color.Transparent;
            pic_Save.FocusedBorderColor = System.Drawing.Color.Transparent;
            pic_Save.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
            pic_Save.StretchImage = true;

            pic_Save.Click += new EventHandler(btnOK_Click);         

            //
            // cancel button
            //
            pic_Cancel.Size = new System.Drawing.Size((int)(36 * widthScaleFactor), (int)(36 * heightScaleFactor));
            pic_Cancel.Location = new System.Drawing.Point((int)(192 * widthScaleFactor), (int)(272 * heightScaleFactor));
            pic_Cancel.ImageDefault = Properties.Resources.cancel;
            pic_Cancel.ImagePressed = Properties.Resources.cancel_down;
            pic_Cancel.BorderColor = System.Drawing.Color.Transparent;
            pic_Cancel.PressedBorderColor = System.Drawing.Color.Transparent;
            pic_Cancel.FocusedBorderColor = System.Drawing.Color.Transparent;
            pic_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
            pic_Cancel.StretchImage = true;
            pic_Cancel.Click += new System.EventHandler(btnCancel_Click);

            Controls.Add(pic_Save);
            Controls.Add(pic_Cancel);      
        }

        private void InputForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only Cancel skips validation; any other result, including OK, goes through the
            // empty-field check.
            if (DialogResult == System.Windows.Forms.DialogResult.Cancel) {
                return;
            }
            var dict = GetInputValues();
            // For example, with three fields of which one is left blank, the count is 1, the close
            // is cancelled and the message is shown.
            int numOfEmptyValues = dict.Values.Count(v => v.Length == 0);
            if (numOfEmptyValues > 0) {
                e.Cancel = true;
                MessageBoxEx.Show("Pola muszą być wypełnione");
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Created on first access, so it is never null; fill it before calling AddInputFields.
        /// </summary>
        public List<BusinessProperty> InputFieldsKeys
        {
            get
            {
                if (_inputFieldsKeys == null)
                {
                    _inputFieldsKeys = new List<BusinessProperty>();
                }
                return _inputFieldsKeys;
            }
        }

        /// <summary>
        /// Each call appends a row for every key without removing earlier rows, so it is meant to
        /// be called once after the keys are set.
        /// </summary>
        public void AddInputFields()
        {
            var currY = (int)(20 * widthScaleFactor);
            foreach (BusinessProperty prop in InputFieldsKeys)
            {
                System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
                lbl.Size = new System.Drawing.Size((int)(100 * widthScaleFactor), (int)(20*heightScaleFactor));
                lbl.Location = new System.Drawing.Point((int)(5 * widthScaleFactor), currY);
                lbl.Text = prop.Name;
                lbl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                
                System.Windows.Forms.TextBox txt = new System.Windows.Forms.TextBox();
                txt.Size = new System.Drawing.Size((int)(100 * widthScaleFactor), (int)(20 * heightScaleFactor));
                txt.Location = new System.Drawing.Point((int)(120 * widthScaleFactor), currY);
                txt.Text = "";
                txt.Name = prop.Name;
                txt.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                    
                // With factors 1.0 the rows sit at y 20, 45, 70 and so on; nothing wraps or
                // scrolls, so many keys can run under the buttons.
                currY += (int)(25 * heightScaleFactor);
                Controls.Add(lbl);
                Controls.Add(txt);
            }
        }

        /// <summary>
        /// Only controls whose Name matches a key, ignoring case, are read. These are the text
        /// boxes, because the labels get no Name. Each text box is stored under its own Name, so
        /// the dictionary keys equal the property names. If two properties share a name, the later
        /// box overwrites the earlier value.
        /// </summary>
        public Dictionary<string, string> GetInputValues()
        {
            Dictionary<string, string> vals = new Dictionary<string, string>();
            for (int i = 0; i < Controls.Count; i++ )
            {
                var ctrl = Controls[i];
                int numOfProps = InputFieldsKeys.Count(prop => prop.Name.Equals(ctrl.Name, StringComparison.InvariantCultureIgnoreCase));
                if (numOfProps > 0)
                {
                    vals[ctrl.Name] = ctrl.Text;
                }
            }
            return vals;
        }

        /// <summary>
        /// AutoScaleMode is Dpi. The ClientSize set here is overridden by InitUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // InputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            // Where the caller puts it (over the workspace), not where a desktop cascades windows.
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Name = "InputForm";
            this.Text = "InputForm";
            this.ResumeLayout(false);
        }
    }
}
