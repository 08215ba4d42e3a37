/*
 * Combines an editable combo box with a list box below it, so the choices are filtered as the user
 * types. DataSource must be a BindingSource over a List<KeyValuePair<String,String>>. When the
 * typed text is not already an item, the list is rebound to the items whose Value contains that
 * text. The control then grows and comes to the front, so the list lies over its neighbours.
 * Picking an item with a click or Enter copies it into the combo box and shrinks the control back
 * to SizeControl. _statusLock covers the rebinding, so the list's own selection change and the
 * combo's loss of focus can neither collapse the list nor commit an item partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using CylaLia.Tools.CF;



namespace CylaLia.Controls
{
    public class ComboBoxWithFilter : UserControl
    {
        #region members
        /// <summary>
        /// This is the collapsed size, which every collapse path restores. If SizeControl is never
        /// set, it stays 0 by 0.
        /// </summary>
        private Size _sizeControl;
        private String _displayMember;
        private String _valueMember;
        private Object _dataSource;
        /// <summary>
        /// True only while comboBox_TextChanged rebinds and shows the list.
        /// </summary>
        private Boolean _statusLock;
        private System.ComponentModel.IContainer components;
        private ComboBox comboBox;
        private ListBox listBox;
        #endregion
        #region properities
        public Size SizeControl
        {
            get { return this._sizeControl; }
            set
            {
                _sizeControl = value;
                this.comboBox.Size = value;
                this.Size = this.comboBox.Size;
                // The open list is five combo heights tall. For example, a 120 by 25 combo gives a
                // 120 by 125 list.
                this.listBox.Size = new Size(value.Width, this.comboBox.Size.Height * 5);
            }
        }

        public String DisplayMember
        {
            get { return _displayMember; }
            set
            {
                _displayMember = value;
                this.comboBox.DisplayMember = _displayMember;
                this.listBox.DisplayMember = _displayMember;
            }
        }

        public String ValueMember
        {
            get { return _valueMember; }
            set
            {
                _valueMember = value;
                this.comboBox.ValueMember = _valueMember;
                this.listBox.ValueMember = _valueMember;
            }
        }

        public Object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                // Only the combo box is bound here. The list box gets a new BindingSource of the
                // filtered items on each text change.
                this.comboBox.DataSource = _dataSource;
            }
        }

        public Object SelectedValue
        {
            get { return this.comboBox.SelectedValue; }
            set
            {
                this.comboBox.SelectedValue = value;
            }
        }

        public override String Text
        {
            get { return this.comboBox.Text; }
            set
            {
                this.comboBox.Text = value;
                // Setting the text in code also closes the list if it is open.
                comboBox_LostFocus(null, EventArgs.Empty);
            }
        }


        public ComboBox ComboBox
        {
            get { return this.comboBox; }
        }
        #endregion
        #region constructor
        public ComboBoxWithFilter()
        {
            InitializeComponent();
            this.listBox.Hide();
            this.comboBox.TextChanged += new EventHandler(comboBox_TextChanged);
            this.comboBox.Click += new EventHandler(comboBox_Click);
            this.comboBox.LostFocus += new EventHandler(comboBox_LostFocus);
            this.comboBox.KeyDown += new KeyEventHandler(listBox_KeyDown);
            this.listBox.KeyDown += new KeyEventHandler(listBox_KeyDown);
            this.listBox.SelectedValueChanged += new EventHandler(listBox_SelectedValueChanged);
        }
        #endregion
        #region event
        private void comboBox_TextChanged(Object sender, EventArgs e)
        {
            List<KeyValuePair<String, String>> unsortedList = (this._dataSource as BindingSource).DataSource as List<KeyValuePair<String, String>>;
            String text = this.comboBox.Text;
            // An exact match on an item's ToString or Value returns early. This keeps the text
            // written by committing an item from reopening the list.
            if (unsortedList.Exists(prp => prp.ToString().Equals(text)) || unsortedList.Exists(prp => prp.Value.ToString().Equals(text)))
                return;
            this._statusLock = true;
            if (String.IsNullOrEmpty(text))
            {
                this.listBox.DataSource = new BindingSource(unsortedList.ToList(), null);
            }
            else
            {
                // The match ignores case. For example, text "ab" against the Values "Abc" and
                // "Xyz" leaves only "Abc" in the list.
                var filteredsorted = unsortedList.Where(prp => prp.Value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                this.listBox.DataSource = new BindingSource(filteredsorted.ToList(), null);
            }
            // While the list is open, the control takes the list's height plus 7 pixels. The
            // collapse handlers restore _sizeControl.
            this.Size = new Size(this.comboBox.Size.Width, this.listBox.Size.Height + 7);
            this.BringToFront();
            this.listBox.Show();
            this._statusLock = false;
            this.comboBox.Show();
        }

        private void comboBox_Click(Object sender, EventArgs e)
        {
            this.listBox.SendToBack();
            this.listBox.Hide();
            this.Size = this._sizeControl;
        }

        private void comboBox_LostFocus(Object sender, EventArgs e)
        {
            // Collapsing is skipped when focus has moved into the list, so the user can still pick
            // from it. It is also skipped while the list is being rebound.
            if (!this.listBox.Focused && !this._statusLock)
            {
                this.listBox.Hide();
                this.listBox.SendToBack();
                this.Size = this._sizeControl;
            }
        }

        private void listBox_SelectedValueChanged(Object sender, EventArgs e)
        {
            // Ignores the selection changes raised when a new DataSource is assigned during
            // filtering. Only a user pick or Enter commits an item.
            if (this._statusLock)
            {
                return;
            }

            // Assigning the item changes the combo's text and raises comboBox_TextChanged. That
            // handler finds an exact match and leaves the list closed.
            this.comboBox.SelectedItem = this.listBox.SelectedItem;
            this.Size = this._sizeControl;
            this.listBox.SendToBack();
            this.listBox.Hide();
            this.comboBox.Focus();
        }

        private void listBox_KeyDown(Object sender, KeyEventArgs e)
        {
            // Wired to both boxes. Enter commits the list's current item only while the list is
            // open. Its key press is suppressed: the combo box drops its selection on any key
            // press in its text.
            if (e.KeyCode == Keys.Enter && this.listBox.Visible)
            {
                listBox_SelectedValueChanged(null, EventArgs.Empty);
                e.SuppressKeyPress = true;
            }
        }
        #endregion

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
            this.comboBox = new System.Windows.Forms.ComboBox();
            this.listBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // comboBox
            // 
            this.comboBox.Location = new System.Drawing.Point(0, 0);
            this.comboBox.Name = "comboBox";
            this.comboBox.Size = new System.Drawing.Size(120, 25);
            this.comboBox.TabIndex = 0;
            this.comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            // 
            // listBox
            // 
            this.listBox.Location = new System.Drawing.Point(0, 20);
            this.listBox.Name = "listBox";
            this.listBox.Size = new System.Drawing.Size(120, 95);
            this.listBox.TabIndex = 1;
            // 
            // ComboBoxWithFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.listBox);
            this.Controls.Add(this.comboBox);
            this.Name = "ComboBoxWithFilter";
            this.Size = new System.Drawing.Size(120, 115);
            this.ResumeLayout(false);
        }

    }
}
