/*
 * Shows a text Value in a label that fills the whole control, and raises OnClick when either the
 * label or the control is clicked. OnClick always passes the control itself as the sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.Controls.OutlookControls;

namespace CylaLia.Controls
{
    public class CTExpanderCF : UserControl
    {
        public delegate void ClickedHandler(object sender, EventArgs e);

       System.ComponentModel.IContainer components;
        Label labelValue;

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
            this.labelValue = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelValue
            // 
            this.labelValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelValue.Location = new System.Drawing.Point(0, 0);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(192, 110);
            this.labelValue.Text = "label1";
            this.labelValue.Click += new System.EventHandler(this.CTExpanderCF_Click);
            // 
            // CTExpanderCF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelValue);
            this.Name = "CTExpanderCF";
            this.Size = new System.Drawing.Size(192, 110);
            this.Click += new System.EventHandler(this.CTExpanderCF_Click);
            this.ResumeLayout(false);

        }

        public CTExpanderCF()
        {
            InitializeComponent();
            // Clears the designer's placeholder "label1", so a new control starts blank.
            Value = String.Empty;
        }

        /// <summary>
        /// This property is write-only. It sets only the label's background, which covers the whole
        /// control because the label fills it.
        /// </summary>
        public Color BtnBackColor
        {
            set { this.labelValue.BackColor = value; }
        }


        public String Value
        {
            get { return labelValue.Text; }
            set { labelValue.Text =  value; }
        }

       
        /// <summary>
        /// Handlers get this control as the sender, never the inner label, so they see the same
        /// sender whichever part was clicked.
        /// </summary>
        public event ClickedHandler OnClick;

        private void button1_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
            {
                OnClick(this, e);
            }
        }

        private void CTExpanderCF_Click(object sender, EventArgs e)
        {
            if (OnClick != null)
            {
                OnClick(this, e);
            }
        }
    }
}
