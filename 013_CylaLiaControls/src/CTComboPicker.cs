/*
 * Builds a picker from a read-only touch text box and a magnifier button. Clicking either one
 * reloads the attached CTList and shows it modally in a full-screen FormComboPickerList, above a
 * cancel button and below a coloured strip holding the title. The form is assembled and laid out
 * once, on the first CTList assignment. Layout uses the shared CT_Application scale factors, or
 * factors computed and registered here when none exist. A list MouseUp that finds a selected value
 * copies it into the text box, Value and ResultColumn and closes the form with OK; the cancel
 * button, or losing activation unless DisableDeactive is set, closes it with Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Renvaren.Controls.CommonControls;
using Renvaren.Controls.OutlookControls;

using OpenNETCF.IoC;

using CylaLia.WebAPI.Model.UI;
using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.Controls
{
    public class CTComboPicker:UserControl
    {
        private IContainer components = null;

        /// <summary>
        /// Created in Init, which runs after InitializeComponent, so it is null before then;
        /// OnResize checks for that.
        /// </summary>
        public TouchTextBox TextBox;
        protected Renvaren.Controls.OutlookControls.ImageButton imageButton;
        /// <summary>
        /// Created on the first CTList assignment and reused for every later showing.
        /// </summary>
        protected FormComboPickerList formComboPickerList;

        /// <summary>
        /// Filled by _clickSelect with one alias-to-value pair per list column, and cleared and
        /// refilled on each selection.
        /// </summary>
        protected Dictionary<string, string> _resultColumn;

        /// <summary>
        /// Read when the form loses activation; when true, the form stays open instead of closing
        /// with Cancel.
        /// </summary>
        public bool DisableDeactive { get; set; }
        /// <summary>
        /// Read only while the form is being built, so it must be set before CTList is assigned to
        /// stop the list's MouseUp from triggering selection.
        /// </summary>
        public bool DisableCTListClick { get; set; }

        

        private CTList _CTList { get; set; }
        /// <summary>
        /// The first assignment builds the selection form around this list; later assignments
        /// change the property, but the form keeps the list it was built with.
        /// </summary>
        public CTList CTList
        {
            get
            {
                return _CTList;
            }
            set
            {
                _CTList = value;
                PreparingSelectionForm();
            }
        }

        protected Renvaren.Controls.OutlookControls.ImageButton buttonCancel = new Renvaren.Controls.OutlookControls.ImageButton();
        protected PictureBox icon = new PictureBox();
        protected Renvaren.Controls.CommonControls.TransparentLabel title = new Renvaren.Controls.CommonControls.TransparentLabel();

        private string _value {get; set;}
        /// <summary>
        /// Never returns null: an unset or null value reads as an empty string.
        /// </summary>
        public string  Value
        {
            get
            {
                if (_value != null) return _value;
                else
                    return "";
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Stored directly on the title label. Set it before CTList is assigned, because the layout
        /// checks for title text only once, when the form is built.
        /// </summary>
        public string TitleText
        {
            get
            {
                return this.title.Text;
            }
            set
            {
                this.title.Text = value;
            }
        }

        public FormComboPickerList FormComboPickerList
        {
            get
            {
                return formComboPickerList;
            }
        }

        public Dictionary<string, string> ResultColumn
        {
            get
            {
                return _resultColumn;
            }
        }

        /// <summary>
        /// Looked up once when the type is first used and shared by all pickers; if nothing is
        /// registered yet, the first layout creates and registers one.
        /// </summary>
        private static CylaLia.WebAPI.Model.UI.AppDescription.CT_Application ctApp = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>("App:description");

        public CTComboPicker()
        {
            InitializeComponent();
            InitValue();
            Init();
        }

        /// <summary>
        /// Create CTComboPicker with Title
        /// </summary>
        /// <param name="titleText">Title</param>
        public CTComboPicker(string titleText)
        {
            // The title label already exists from its field initializer, so its text can be set
            // before InitializeComponent runs.
            this.TitleText = titleText;

            InitializeComponent();
            InitValue();
            Init();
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
            this.SuspendLayout();
            this.Name = "CTComboPicker";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Creates the inner text box and button and styles the cancel button, icon and title.
        /// Those three are placed on the selection form later, where the layout replaces their size
        /// and position.
        /// </summary>
        private void Init()
        {
            this.BorderStyle = BorderStyle.FixedSingle;

            TextBox = new TouchTextBox();
            TextBox.Location = new Point(0, 0);
            // The text box and the image button share one handler, so tapping the read-only text
            // opens the list just as the button does.
            TextBox.Click += new EventHandler(_imageButton_Click);

            TextBox.ReadOnly = true;
            TextBox.Text = "";
            TextBox.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;

            imageButton = new Renvaren.Controls.OutlookControls.ImageButton();
            imageButton.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Standard;
            imageButton.AutoTransparent = false;
            imageButton.ImageDefault = CylaLia.Controls.Properties.Resources.magnifier_icon;
            imageButton.ImagePressed = CylaLia.Controls.Properties.Resources.magnifier_icon_down;
            imageButton.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            // Provisional position; OnResize moves and sizes the button from the control's actual
            // size.
            imageButton.Location = new Point(this.Width - 20, 0);
            imageButton.Click += new EventHandler(_imageButton_Click);


            icon = new PictureBox();
            icon.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(168)), ((System.Byte)(178)), ((System.Byte)(186)));
            //
            // title
            //
            title.AutoSize = true;
            title.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(168)), ((System.Byte)(178)), ((System.Byte)(186)));
            title.ForeColor = System.Drawing.Color.White;
            //
            // buttonCancel
            //
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.BackColor = System.Drawing.Color.Transparent;
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 9.0F, System.Drawing.FontStyle.Regular);
            this.buttonCancel.Location = new System.Drawing.Point(0, 231);
            // Despite the "ibtnSave" name, this button closes the picker with Cancel.
            this.buttonCancel.Name = "ibtnSave";
            this.buttonCancel.PressedBackColor = System.Drawing.Color.PowderBlue;
            this.buttonCancel.PressedBorderColor = System.Drawing.Color.SteelBlue;
            this.buttonCancel.Size = new System.Drawing.Size(104, 50);
            this.buttonCancel.TabIndex = 17;
            this.buttonCancel.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Cancel");
            this.buttonCancel.VistaButtonInflate = new System.Drawing.Size(-4, -4);
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

            this.buttonCancel.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonCancel.GradientColors.EndColor = System.Drawing.Color.LightGray;
            this.buttonCancel.GradientColors.StartColor = System.Drawing.Color.LightGray;

            this.buttonCancel.GradientColorsPressed.EndColor = System.Drawing.Color.DarkGray;
            this.buttonCancel.GradientColorsPressed.StartColor = System.Drawing.Color.DarkGray;

            // 
            // ComboPicker
            //
            this.Controls.Add(this.TextBox);
            this.Controls.Add(imageButton);
        }

        private void InitValue()
        {
            _resultColumn = new Dictionary<string, string>();
        }

        /// <summary>
        /// Does nothing once the form exists, so the form, its child controls and its event
        /// handlers are set up only once per picker.
        /// </summary>
        private void PreparingSelectionForm()
        {
            if (formComboPickerList == null)
            {
                formComboPickerList = new FormComboPickerList();
                formComboPickerList.Deactivate += new EventHandler(_clickDeactive);

                formComboPickerList.Controls.Add(this.CTList);
                formComboPickerList.Controls.Add(buttonCancel);
                formComboPickerList.Controls.Add(icon);
                formComboPickerList.Controls.Add(title);
                #region Layout
                // The form covers the whole primary screen, and this size is also what the
                // fallback scale factors are computed against.
                formComboPickerList.Size = Screen.PrimaryScreen.Bounds.Size;
                formComboPickerList.Location = new Point(0, 0);

                icon.Location = new Point(0, 0);
                if (!DisableCTListClick) this.CTList.MouseUp += new MouseEventHandler(_clickSelect);
                #endregion

                this.PreparingSizeAndLocationControl();
            }
        }

        /// <summary>
        /// Lays the form out top to bottom: the icon strip holding the title, then the list, then a
        /// cancel button 36 scaled pixels high filling the rest. Being virtual, a subclass can
        /// replace this layout.
        /// </summary>
        protected virtual void PreparingSizeAndLocationControl()
        {
            // With no registered application description, the factors are screen size over form
            // size. The form was just sized to the screen, so both come out as 1.0, and the new
            // object is registered for later lookups.
            if (ctApp == null)
            {
                ctApp = new WebAPI.Model.UI.AppDescription.CT_Application();
                ctApp.WidthFactor = (double)Screen.PrimaryScreen.Bounds.Width / (double)formComboPickerList.Width;
                ctApp.HeightFactor = (double)Screen.PrimaryScreen.Bounds.Height / (double)formComboPickerList.Height;

                OpenNETCF.IoC.RootWorkItem.Items.Add(ctApp, "App:description");
                
            }

            int titleHeight = (int)(20 * ctApp.HeightFactor);

            if (!string.IsNullOrEmpty(title.Text))
            {
                title.Size = new System.Drawing.Size(this.formComboPickerList.Size.Width, (int)(20 * ctApp.HeightFactor));
                title.Font = new System.Drawing.Font("Arial", (int)(12 * ctApp.HeightFactor), System.Drawing.FontStyle.Bold);
                title.Location = new System.Drawing.Point((int)(5 * ctApp.HeightFactor), (int)(5 * ctApp.WidthFactor));
                title.BringToFront();
                // With a title, the extra strip height becomes the 5-pixel top margin scaled by
                // WidthFactor instead of the 20-pixel default.
                titleHeight = (int)(5 * ctApp.WidthFactor);
            }

            // Example with both factors at 1.5 and a title: the title is 30 high and the margin 7,
            // giving an icon strip of 37. On a 480-high form the list is then 480 - 37 - 54 = 389
            // high, and the 54-high cancel button starts at 426, ending at the bottom edge.
            icon.Size = new System.Drawing.Size(this.formComboPickerList.Size.Width, titleHeight + title.Size.Height);

            this.CTList.Location = new System.Drawing.Point(0, icon.Size.Height);
            this.CTList.Size = new Size(this.formComboPickerList.Size.Width, this.formComboPickerList.Size.Height - icon.Size.Height - (int)(36 * ctApp.HeightFactor));

            buttonCancel.Size = new Size(this.formComboPickerList.Size.Width, (int)(36 * ctApp.HeightFactor));
            buttonCancel.Location = new System.Drawing.Point(0,  icon.Size.Height + this.CTList.Size.Height);
        }

        /// <summary>
        /// Close Dialog with Cancel Result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.formComboPickerList.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Reload Dialog and ShowDialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _imageButton_Click(object sender, EventArgs e)
        {
            // Reload runs before every showing so the list reflects current data; this requires
            // CTList to have been assigned, which is also what creates the form.
            this.CTList.Reload();
            // Blocks until a handler sets the form's DialogResult, which closes it.
            formComboPickerList.ShowDialog();
        }

        /// <summary>
        /// Close Dialog with Cancel Result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _clickDeactive(object sender, EventArgs e)
        {
            // With DisableDeactive set, losing activation leaves the form open.
            if (!DisableDeactive) this.formComboPickerList.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Keeps the text box over all but the right 25 pixels and a 20-pixel button 2 pixels
        /// inside the right, top and bottom edges. For a 200 x 24 control the text box is 175 x 24
        /// and the button sits at (178, 2) with size 20 x 20.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (this.TextBox != null)
            {
                TextBox.Size = new Size(this.Width - 25, this.Height);
            }
            if (imageButton != null)
            {
                imageButton.Location = new Point(this.Width - 22, 2);
                imageButton.Size = new System.Drawing.Size(20, this.Height - 4);
                
            }
        }
        
        /// <summary>
        /// Select Items and close selected result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _clickSelect(object sender, EventArgs e)
        {
            CTList ms = sender as CTList;
            // Acts only when the list reports a fresh selection; any other mouse-up on the list
            // leaves the form open.
            if (sender != null && ms.StatusSelectedValue)
            {
                // The text box shows the value of the first visible column, so the list needs at
                // least one visible column.
                DisplayColumn colValue = ms.Columns.FirstOrDefault(pr => pr.Visible == true);

                TextBox.Text = ms.GetValue(colValue.Alias);
                Value = ms.Value;

                // Rebuilt from scratch for every selection with each column alias as a key, so
                // aliases must be unique or Dictionary.Add throws.
                _resultColumn.Clear();

                foreach (var selectCol in ms.Columns)
                {
                    _resultColumn.Add(selectCol.Alias, ms.GetValue(selectCol.Alias));
                }

                // Resetting the flag keeps a later MouseUp from reusing this selection; setting
                // DialogResult then closes the modal form with OK.
                ms.StatusSelectedValue = false;
                this.formComboPickerList.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
