/*
 * Shows a dialog that lists decoder names in a touch-scrolling list where several rows can be
 * selected, with Save and Cancel buttons. A caller fills Decoders with each name mapped to its
 * starting selected state, then calls LoadData, which binds that dictionary to the list. As each
 * row is validated, its selection is set from the map. Selected rows are drawn with a check image
 * before the name. Once the dialog closes with OK or Cancel, SelectedDecoders returns the names of
 * the rows selected at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Renvaren.Controls.OutlookControls;
using Renvaren.Controls.AdvancedList;

namespace CylaLia.Controls.Forms
{
    public class SupportedDecoders : Form
    {
        System.ComponentModel.IContainer components;

        AdvancedList _al;
        /// <summary>
        /// Created on first use by Decoders. LoadData binds this same instance, so all entries must
        /// be added before LoadData is called.
        /// </summary>
        Dictionary<string,bool> _decoders;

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
            this.SuspendLayout();
            //
            // SupportedDecoders
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Name = "SupportedDecoders";
            // At the Bounds the caller sets, where the device shows it, not where a desktop cascades windows.
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SupportedDecoders";
            this.ResumeLayout(false);
        }

        public SupportedDecoders()
        {
            InitializeComponent();
            InitUI();
        }


        private void InitUI()
        {
            _al = new AdvancedList();
            _al.TouchScrolling = true;

            ImageList checkImages = new ImageList();
            checkImages.ImageSize = new Size(16, 16);
            checkImages.Images.Add(Properties.Resources.Check);
            _al.ImageLists.Add(checkImages);

            // The unselected template holds only the name text, from the Key field. The text sits
            // 40 pixels in, so it lines up with the selected template's text beside the 32-pixel
            // image.
            RowTemplate rtEmpty = new RowTemplate();
            rtEmpty.Height = 32;
            ImageCell cellImgEmpty = new ImageCell();
            cellImgEmpty.ImageListIndex = 0;
            cellImgEmpty.CellSource.ConstantData = "0";
            // With a constant source, every row using this cell shows the same image, and the
            // check is the only image added.
            cellImgEmpty.CellSource.SourceType = CellSourceType.Constant;
            cellImgEmpty.Bounds = new Rectangle(0, 0, 32, 32);
            cellImgEmpty.ImageListIndex = 0;
            cellImgEmpty.AutoResize = false;
            cellImgEmpty.AutoHeight = false;
            cellImgEmpty.AutoTransparent = false;
            cellImgEmpty.Alignment = Renvaren.Controls.AdvancedList.Alignment.Default;
            TextCell cellTextEmpty = new TextCell();
            cellTextEmpty.CellSource.SourceType = CellSourceType.DataField;
            cellTextEmpty.CellSource.ColumnName = "Key";
            cellTextEmpty.Bounds = new Rectangle(40, 0, -1, -1);
            cellTextEmpty.Alignment = Renvaren.Controls.AdvancedList.Alignment.MiddleCenter;

            // The list stops 70 pixels above the bottom, leaving room for the buttons at Height -
            // 60. Anchoring on all four sides keeps that gap when the form is resized.
            _al.Bounds = new Rectangle(0, 0, this.Width, this.Height - 70);
            _al.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _al.MultiSelect = true;
            _al.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.MultiSimple;
            rtEmpty.CellTemplates.Add(cellTextEmpty);

            RowTemplate rtChecked = new RowTemplate();
            rtChecked.Height = 32;


            // The second template gets a copy of the text cell, so the two templates do not share
            // one cell instance.
            cellTextEmpty = new TextCell(cellTextEmpty);
            rtChecked.CellTemplates.Add(cellImgEmpty);
            rtChecked.CellTemplates.Add(cellTextEmpty);

            // Add returns each template's index. The plain template is the default, and the
            // checked one is used for selected rows.
            _al.TemplateIndex = _al.Templates.Add(rtEmpty);
            _al.SelectedTemplateIndex = _al.Templates.Add(rtChecked);

            _al.ValidateData += new ValidateDataEventHandler(_al_ValidateData);
            this.Controls.Add(_al);

            ImageButton btnSave = new ImageButton();
            btnSave.ButtonStyle = ImageButton.ButtonType.Normal;
            btnSave.GradientColors.EndColor = Color.LightGray;
            btnSave.GradientColors.StartColor = Color.LightGray;
            btnSave.GradientColorsPressed.EndColor = Color.DarkGray;
            btnSave.GradientColorsPressed.StartColor = Color.DarkGray;
            btnSave.VistaButtonInflate = new Size(-1, -1);

            btnSave.Text = "Save";
            btnSave.Bounds = new Rectangle(6, this.Height - 60, 100, 30);
            btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnSave.Click += new EventHandler(btnSave_Click);

            ImageButton btnCancel = new ImageButton();
            btnCancel.ButtonStyle = ImageButton.ButtonType.Normal;
            btnCancel.GradientColors.EndColor = Color.LightGray;
            btnCancel.GradientColors.StartColor = Color.LightGray;
            btnCancel.GradientColorsPressed.EndColor = Color.DarkGray;
            btnCancel.GradientColorsPressed.StartColor = Color.DarkGray;
            btnCancel.VistaButtonInflate = new Size(-1, -1);

            btnCancel.Text = "Cancel";
            btnCancel.Bounds = new Rectangle(this.Width - 70, this.Height - 60, 60, 30);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.Controls.Add(btnSave);
            this.Controls.Add(btnCancel);
        }

        void _al_ValidateData(object sender, ValidateDataArgs e)
        {
            // The row's first field is the key. Indexing Decoders throws if that key is not in the
            // map, so the rows must come from this same dictionary.
            string key = e.DataRow[0].ToString();
            e.DataRow.Selected = Decoders[key];
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it. The caller reads SelectedDecoders
            // afterwards, whichever button was pressed.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }



        public Dictionary<string,bool> Decoders
        {
            get
            {
                if (_decoders == null)
                {
                    _decoders = new Dictionary<string, bool>();
                }
                return _decoders; 
            }
        }


        public List<string> SelectedDecoders
        {
            get {
                // Reads the first field of each selected row, the same key that ValidateData uses.
                // The Decoders map itself is not updated.
                List<string> result = _al.SelectedRows.Select(row =>
                    {
                        return row[0].ToString();
                    }
                    ).ToList();
                return result;
            }
        }

        public void LoadData()
        {
            _al.DataSource = Decoders;

        }

    }
}
