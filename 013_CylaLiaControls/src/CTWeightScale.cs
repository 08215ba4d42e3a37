/*
 * Shows live net weight, gross weight and unit from the shared weight scale service in a strip of
 * labels with Zero, Tare and Set buttons, scaled by the factors given to the constructor. The
 * constructor subscribes to the service's reading and stable-reading events and starts reading,
 * and disposing unsubscribes and stops it. A click on the strip asks the service for a stable
 * weight. WeightStableEvent then writes that weight into the focused numeric box of the
 * surrounding smart part, or adds it to the box's value when the press lasted 300 ms or more. The
 * Set button builds a device picker once and shows it as a dialog, with barcode scans routed to
 * scale selection while it is open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Renvaren.Controls.CommonControls;
using System.Diagnostics;
using CylaLia.Tools.CF;
using CylaLia.Tools.Common.WeightScale;
using Renvaren.Controls.NumericUpDown;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using CylaLia.Controls.Datasources;
using CylaLia.Scanner;
using Renvaren.Controls.MessageBox;

namespace CylaLia.Controls
{
    /// <summary>
    /// Designer layout is a 240 by 24 strip: net weight at x 0, gross at 63, unit at 126, then the
    /// Zero, Tare and Set buttons, each 30 wide, at 150, 180 and 210.
    /// </summary>
    public class CTWeightScale : Control
    {
        /// <summary>
        /// Device picker dialog; it stays null until the settings button is first clicked, and that
        /// null is what tells the click handler to build it.
        /// </summary>
        private CTComboPicker _cmbPickerDeviceList { get; set; }
        /// <summary>
        /// Scale factors applied once by CTResize to the designer sizes, positions and font sizes.
        /// </summary>
        private double _widthFactor { get; set; }
        private double _heightFactor { get; set; }
        #region Components
        private System.ComponentModel.IContainer components = null;
        private Button btnZero;
        private Button btnTare;
        private Button btnSettings;
        private TransparentLabel lblUoM;
        private TransparentLabel lblNetWeight;
        private TransparentLabel lblGrossWeight;
        #endregion Components
        #region Static Properties
        private Renvaren.Controls.AdvancedList.IDataConnector _dataConnectorDeviceList { get; set; }
        /// <summary>
        /// Static, so shared by every instance: true from the moment a stable weight is requested
        /// until WeightStableEvent answers, so a second request cannot start meanwhile.
        /// </summary>
        private static bool _loadingValueToControl { get; set; }
        /// <summary>
        /// Set by a press of 300 ms or more; tells WeightStableEvent to add the weight to the box's
        /// value instead of replacing it, and is cleared after each stable reading.
        /// </summary>
        private static bool _sumValueStatus { get; set; }
        /// <summary>
        /// Devices read from the service when the picker is built; also passed to the manager on
        /// each scan.
        /// </summary>
        private System.Collections.Generic.List<WeightDefinition> _listDevices { get; set; }
        /// <summary>
        /// Host callbacks that detach and re-attach its own scanner handling around the picker
        /// dialog; both are invoked without a null check when a scanner service exists, so they
        /// must be registered before the settings button is used.
        /// </summary>
        private System.Action RemoveGlobalScannerAction { get; set; }

        private System.Action AddGlobalScannerAction { get; set; }

        /// <summary>
        /// Numeric box that receives the next stable weight; set by CopyValueToControl and cleared
        /// by WeightStableEvent.
        /// </summary>
        private static Renvaren.Controls.NumericUpDown.NumericUpDown _controlToCopyValue { get; set; }
        /// <summary>
        /// Measures how long the mouse is held; static, and replaced by each new instance's
        /// constructor.
        /// </summary>
        private static Stopwatch _timer { get; set; }
        #endregion Static Properties

        public CTWeightScale(double widthFactor, double heightFactor)
            : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
         
            // Add the dispose method.
            this.Disposed += new EventHandler(OnDispose);

            _timer = new Stopwatch();

            _widthFactor = widthFactor;
            _heightFactor = heightFactor;
            // CTResize must follow InitializeComponent, which creates the child controls it
            // scales.
            CTResize();
            this.MouseDown+=new MouseEventHandler(Click_MouseDown);
            this.MouseUp += new MouseEventHandler(Click_MouseUp);
            // The service is reached through a static manager, so OnDispose removes these
            // handlers; otherwise the service would keep a reference to this control after it is
            // disposed.
            WeightScaleManager.Manager.WeightScaleService.WeightReaded+= new WeightMeasurmentReaded(WeightEvent);
            WeightScaleManager.Manager.WeightScaleService.WeightStableReaded += new WeightMeasurmentReaded(WeightStableEvent);
            WeightScaleManager.Manager.WeightScaleService.StartRead();
           
        }

        private void CTResize()
        {
            #region Yourcode 
            // Each size and position is multiplied and truncated to whole pixels; with factor 1.5
            // the Zero button at (150, 0), 30 by 24, becomes (225, 0), 45 by 36.
            this.Size = new System.Drawing.Size((int)(this.Size.Width * _widthFactor), (int)(this.Size.Height * _heightFactor));
            this.Location = new System.Drawing.Point((int)(this.Location.X * _widthFactor), (int)(this.Location.Y * _heightFactor));
            #region Buttons
            btnZero.Size = new System.Drawing.Size((int)(btnZero.Size.Width * _widthFactor), (int)(btnZero.Size.Height * _heightFactor));
            btnZero.Location = new System.Drawing.Point((int)(btnZero.Location.X * _widthFactor), (int)(btnZero.Location.Y * _heightFactor));
            btnTare.Size = new System.Drawing.Size((int)(btnTare.Size.Width * _widthFactor), (int)(btnTare.Size.Height * _heightFactor));
            btnTare.Location = new System.Drawing.Point((int)(btnTare.Location.X * _widthFactor), (int)(btnTare.Location.Y * _heightFactor));
            btnSettings.Size = new System.Drawing.Size((int)(btnSettings.Size.Width * _widthFactor), (int)(btnSettings.Size.Height * _heightFactor));
            btnSettings.Location = new System.Drawing.Point((int)(btnSettings.Location.X * _widthFactor), (int)(btnSettings.Location.Y * _heightFactor));
            #endregion Buttons
            #region Labels

            lblNetWeight.Size = new System.Drawing.Size((int)(lblNetWeight.Size.Width * _widthFactor), (int)(lblNetWeight.Size.Height * _heightFactor));
            lblNetWeight.Location = new System.Drawing.Point((int)(lblNetWeight.Location.X * _widthFactor), (int)(lblNetWeight.Location.Y * _heightFactor));
            Font(lblNetWeight);

            lblGrossWeight.Size = new System.Drawing.Size((int)(lblGrossWeight.Size.Width * _widthFactor), (int)(lblGrossWeight.Size.Height * _heightFactor));
            lblGrossWeight.Location = new System.Drawing.Point((int)(lblGrossWeight.Location.X * _widthFactor), (int)(lblGrossWeight.Location.Y * _heightFactor));
            Font(lblGrossWeight);
            Font(lblUoM);
            lblUoM.Size = new System.Drawing.Size((int)(lblUoM.Size.Width * _widthFactor), (int)(lblUoM.Size.Height * _heightFactor));
            lblUoM.Location = new System.Drawing.Point((int)(lblUoM.Location.X * _widthFactor), (int)(lblUoM.Location.Y * _heightFactor));
            #endregion Labels
            #endregion
        }

        private void Font(Control c)
        {
            FontStyle styles = FontStyle.Regular;
            // Size is 8 points times the height factor, truncated to a whole number before the
            // float cast: factor 1.3 gives 10.4, so 10 points; the font name is kept and the style
            // reset to regular.
            c.Font = new Font(c.Font.Name, (float)(int)(8 * _heightFactor), styles);
        }

        private void OnDispose(object sender, EventArgs e)
        {
            WeightScaleManager.Manager.WeightScaleService.WeightReaded -= WeightEvent;
            WeightScaleManager.Manager.WeightScaleService.WeightStableReaded -= WeightStableEvent;
            WeightScaleManager.Manager.WeightScaleService.StopRead();
        }
       
        private void btnZero_Click(object sender, EventArgs e)
        {
            WeightScaleManager.Manager.WeightScaleService.Zero();
        }

        private void btnTare_Click(object sender, EventArgs e)
        {
            WeightScaleManager.Manager.WeightScaleService.Tare();
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            // First click only. The data connector must exist before PreparingSettingsControl
            // hands it to the list, so these two calls must run in this order; the device list is
            // read once and reused on later clicks.
            if (_cmbPickerDeviceList == null)
            {
                PreparingDataForCmbPickerDeviceList();
                PreparingSettingsControl();
            }

            ShowFormSelectionDevice();
        }

        private void Click_MouseDown(object sender, MouseEventArgs e)
        {
             _timer.Start();
        }

        private void Click_MouseUp(object sender, MouseEventArgs e)
        {
            _timer.Stop();
            // A hold of 300 ms or more switches to add mode; the timer is then reset so the next
            // press is measured from zero.
            if (_timer.Elapsed.TotalMilliseconds >= 300 )
            {
                _sumValueStatus = true;
            }
            _timer.Reset();
            CopyValueToControl();
        }

        private void WeightEvent(string scaleId, Gateway.Plugin.Interfaces.Models.Weight.WeightMeasurement e)
        {
            // Skips the update once any label is disposed; an exception while setting the texts is
            // logged and not rethrown to the service that raised the reading.
            if (!lblNetWeight.IsDisposed && !lblGrossWeight.IsDisposed && !lblUoM.IsDisposed)
                try
                {
                    lblGrossWeight.InvokeIfRequired(lbl =>
                    {
                        lbl.Text = e.GrossWeight.ToString();
                    });
                    lblNetWeight.InvokeIfRequired(lbl =>
                    {
                        lbl.Text = e.NetWeight.ToString();
                    });
                    lblUoM.InvokeIfRequired(lbl =>
                    {
                        lbl.Text = e.UoM;
                    });
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetLogger("CTWeightScale").Error(ex.Message,ex);
                }
        }

        private void WeightStableEvent(string scaleId,Gateway.Plugin.Interfaces.Models.Weight.WeightMeasurement e)
        {
            
                // Nothing is written when no box was captured, but the flags below are still reset
                // so the next click can request again.
                if (_controlToCopyValue != null)
                {
                    // Control.Invoke runs the update on the box's UI thread and waits for it, so
                    // the flags below are cleared only after the value has been written.
                    _controlToCopyValue.Invoke(new ThreadStart(() =>
                    {
                        if (_sumValueStatus == true)
                        {
                            // The net weight passes through float before decimal; a box at 2.5
                            // with a net weight of 1.25 becomes 3.75 in add mode and 1.25
                            // otherwise.
                            _controlToCopyValue.Value += (decimal)(float)e.NetWeight;
                        }
                        else
                        {
                            _controlToCopyValue.Value = (decimal)(float)e.NetWeight;
                        }
                    }));
                }
                _sumValueStatus = false;
                _loadingValueToControl = false;
                _controlToCopyValue = null;
        }

        private void CopyValueToControl()
        {
            // While a request is pending, a click neither changes the target box nor asks the
            // service again.
            if (_loadingValueToControl == false)
            {
                if (this.ActiveControl is Renvaren.Controls.NumericUpDown.NumericUpDown)
                {
                    _loadingValueToControl = true;

                    _controlToCopyValue = this.ActiveControl as Renvaren.Controls.NumericUpDown.NumericUpDown;
                    // The answer comes back through the WeightStableReaded event to
                    // WeightStableEvent, not as a return value.
                    WeightScaleManager.Manager.WeightScaleService.GetStableWeight();
                }
                else
                {
                    // With no numeric box focused, the add flag from a long press is dropped so it
                    // cannot carry over to a later click.
                    _sumValueStatus = false;
                }
            }
        }

        private void FormSelectionDevice_SelectValue(object sender, EventArgs e)
        {
            // Stores the picked scale's ID and display text, then starts reading again.
            WeightScaleSettings.Manager.SetWeightScaleID(_cmbPickerDeviceList.Value, _cmbPickerDeviceList.TextBox.Text);
            WeightScaleManager.Manager.WeightScaleService.StartRead();
        }

        private void ShowFormSelectionDevice()
        {
            // Clears any earlier selection so the dialog opens without a row chosen.
            _cmbPickerDeviceList.CTList.SelectedRow = null;
            _cmbPickerDeviceList.TitleText = "Scale: " + WeightScaleSettings.Manager.WeightScaleName;
            // While the dialog is open, scans go to Scanner_BarcodeScan and the host's own scanner
            // handling is detached; both are restored after the dialog closes.
            var _barcodeScanner = OpenNETCF.IoC.RootWorkItem.Services.Get<BarcodeScanner>();
            if (_barcodeScanner != null)
            {
                _barcodeScanner.BarcodeScan += this.Scanner_BarcodeScan;
                RemoveGlobalScannerAction();
            }
            var result = _cmbPickerDeviceList.FormComboPickerList.ShowDialog();

            if (result == DialogResult.OK)
            {
                // An empty value means nothing was picked, or a scan closed the dialog after
                // clearing it, so no switch or message happens here.
                if (!String.IsNullOrEmpty(_cmbPickerDeviceList.Value))
                {
                    // Reading is stopped around the ID change and restarted afterwards.
                    WeightScaleManager.Manager.WeightScaleService.StopRead();
                    WeightScaleSettings.Manager.SetWeightScaleID(_cmbPickerDeviceList.Value, _cmbPickerDeviceList.TextBox.Text);
                    WeightScaleManager.Manager.WeightScaleService.StartRead();
                    MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Weight Scale was change to " + _cmbPickerDeviceList.TextBox.Text));
                }
            }
            if (_barcodeScanner != null)
            {
                _barcodeScanner.BarcodeScan -= this.Scanner_BarcodeScan;
                AddGlobalScannerAction();
            }
        }

        private void PreparingSettingsControl()
        {
            // A hidden FldValue column holds the device ID and serves as the list's value field;
            // the visible Desc column shows the device name.
            _cmbPickerDeviceList = new CTComboPicker("Scale: " + WeightScaleSettings.Manager.WeightScaleName);
            _cmbPickerDeviceList.DisableDeactive = true;
            _cmbPickerDeviceList.CTList = new CTList();
            _cmbPickerDeviceList.CTList.RowHeight = 30;
            _cmbPickerDeviceList.CTList.Columns = new DisplayColumn[1 + 1]
            {
            new DisplayColumn()
                {
                    Alias = "FldValue",
                    ColumnType = DisplayColumnType.Text,
                    Visible = false,
                    Bounds = "0,0,-1,30"
                },
            new DisplayColumn()
                {
                    Alias ="Desc",
                    ColumnType = DisplayColumnType.Text,
                    Visible = true,
                    Bounds = "0,0,-1,30"
                }
            };
            _cmbPickerDeviceList.CTList.InitUI();
            _cmbPickerDeviceList.CTList.ValueField = "FldValue";
            _cmbPickerDeviceList.CTList.DataConnector = _dataConnectorDeviceList;
            // LoadData reads the rows from the connector that PreparingDataForCmbPickerDeviceList
            // built.
            _cmbPickerDeviceList.CTList.LoadData();
        }

        private void PreparingDataForCmbPickerDeviceList()
        {
            _listDevices = WeightScaleManager.Manager.WeightScaleService.GetDevices();
            var businessObject = new SubBusinessItem();
            BusinessProperties row;
            businessObject.Properties = new SubBusinessItemContainers();
            // One row per device, with the ID under FldValue and the name under Desc, matching the
            // picker's columns; an empty device list gives an empty picker.
            foreach (WeightDefinition device in _listDevices)
            {
                row = new BusinessProperties();
                row.Add(new BusinessProperty() { Name = "FldValue", Value = device.ID });
                row.Add(new BusinessProperty() { Name = "Desc", Value = device.Name });
                businessObject.Properties.Add(new SubBusinessItemContainer() { Properties = row });
            }
            _dataConnectorDeviceList = new LocalDataSource(businessObject, new string[] { "FldValue", "Desc" }, new string[0]);
        }

        private void Scanner_BarcodeScan(object sender, BarcodeScannerEventArgs e)
        {
            // When the manager accepts the scanned data, the picker value is cleared, and setting
            // DialogResult to OK closes the modal dialog; the empty value keeps
            // ShowFormSelectionDevice from making its own switch or showing its message.
            if (WeightScaleManager.Manager.ScannerAction(e.Data, _listDevices))
            {
                _cmbPickerDeviceList.Value = "";
                _cmbPickerDeviceList.TextBox.Text = "";
                _cmbPickerDeviceList.FormComboPickerList.DialogResult = DialogResult.OK;
            }
            else
                MessageBoxEx.Show("Weight Scale not found");
        }

        /// <summary>
        /// Depth-first search returning the first focused control in the tree below parent, or null
        /// when none has focus; a numeric box counts as focused while its own edit box has the focus.
        /// </summary>
        private Control GetFocusedControl(Control parent)
        {
            if (parent.Focused || (parent is Renvaren.Controls.NumericUpDown.NumericUpDown && parent.ContainsFocus))
            {
                return parent;
            }
            else
                foreach (Control ctrl in parent.Controls)
                {
                    Control c = GetFocusedControl(ctrl);
                    if (c != null)
                        return c;
                }
            return null;
        }

        public virtual Control ActiveControl
        {
            get
            {
                // Searches from the parent smart part, not from this control, so the target
                // numeric box can be anywhere on the same screen; null when nothing there has
                // focus.
                return GetFocusedControl(this.Parent as CylaLia.Controls.UIElements.CTSmartPart);
            }
            set
            {
                // The setter only moves focus; it stores nothing.
                if (!value.Focused)
                {
                    value.Focus();
                }
            }
        }

        /// <summary>
        /// Stores the callback that ShowFormSelectionDevice runs before opening the dialog; a later
        /// call replaces it.
        /// </summary>
        public void RegisterRemoveGlobalScannerAction(System.Action action)
        {
            this.RemoveGlobalScannerAction = action;
        }

        /// <summary>
        /// Stores the callback that ShowFormSelectionDevice runs after the dialog closes; a later
        /// call replaces it.
        /// </summary>
        public void RegisterAddGlobalScannerAction(System.Action action)
        {
            this.AddGlobalScannerAction = action;
        }

        #region Component Designer generated code

        /// <summary> 
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnZero = new System.Windows.Forms.Button();
            this.btnTare = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.lblUoM = new Renvaren.Controls.CommonControls.TransparentLabel();
            this.lblNetWeight = new Renvaren.Controls.CommonControls.TransparentLabel();
            this.lblGrossWeight = new Renvaren.Controls.CommonControls.TransparentLabel();
            this.SuspendLayout();
            // 
            // btnZero
            // 
            this.btnZero.Location = new System.Drawing.Point(150, 0);
            this.btnZero.Name = "btnZero";
            this.btnZero.Size = new System.Drawing.Size(30, 24);
            this.btnZero.TabIndex = 2;
            this.btnZero.Text = "Zero";
            this.btnZero.Click += new System.EventHandler(this.btnZero_Click);
            // 
            // btnTare
            // 
            this.btnTare.Location = new System.Drawing.Point(180, 0);
            this.btnTare.Name = "btnTare";
            this.btnTare.Size = new System.Drawing.Size(30, 24);
            this.btnTare.TabIndex = 3;
            this.btnTare.Text = "Tare";
            this.btnTare.Click += new System.EventHandler(this.btnTare_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(210, 0);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(30, 24);
            this.btnSettings.TabIndex = 3;
            this.btnSettings.Text = "Set";
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // lblUoM
            // 
            this.lblUoM.AutoSize = false;
            this.lblUoM.Location = new System.Drawing.Point(126, 0);
            this.lblUoM.Name = "lblUoM";
            this.lblUoM.Size = new System.Drawing.Size(24, 24);
            this.lblUoM.TabIndex = 4;
            this.lblUoM.Text = "-";
            this.lblUoM.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            this.lblUoM.BackColor = Color.FromArgb(168, 178, 186);
            this.lblUoM.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.SingleLine;
            // 
            // lblNetWeight
            // 
            this.lblNetWeight.AutoSize = false;
            this.lblNetWeight.Location = new System.Drawing.Point(0, 0);
            this.lblNetWeight.Name = "lblNetWeight";
            this.lblNetWeight.Size = new System.Drawing.Size(63, 24);
            this.lblNetWeight.TabIndex = 4;
            this.lblNetWeight.Text = "-";
            this.lblNetWeight.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            this.lblNetWeight.BackColor = Color.LimeGreen;
            this.lblNetWeight.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.SingleLine;
            // 
            // lblGrossWeight
            // 
            this.lblGrossWeight.AutoSize = false;
            this.lblGrossWeight.Location = new System.Drawing.Point(63, 0);
            this.lblGrossWeight.Name = "lblGrossWeight";
            this.lblGrossWeight.Size = new System.Drawing.Size(63, 24);
            this.lblGrossWeight.TabIndex = 5;
            this.lblGrossWeight.Text = "-";
            this.lblGrossWeight.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            this.lblGrossWeight.BackColor = Color.SteelBlue;
            this.lblGrossWeight.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.SingleLine;
            // 
            // CTWeightScale
            // 
            this.Controls.Add(this.lblUoM);
            this.Controls.Add(this.lblNetWeight);
            this.Controls.Add(this.lblGrossWeight);
            this.Controls.Add(this.btnZero);
            this.Controls.Add(this.btnTare);
            this.Controls.Add(this.btnSettings);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "CTWeightScale";
            this.Size = new System.Drawing.Size(240, 24);
            this.ResumeLayout(false);
        }
        #endregion // Component Designer generated code

    }
}
