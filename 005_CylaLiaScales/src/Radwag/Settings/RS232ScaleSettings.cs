/*
 * Serial-port settings for a Radwag scale are edited in this WinForms user control and returned as
 * a dictionary of strings. The constructor builds five combo boxes and a test button in code.
 * InitControl selects stored values in those boxes, and ScaleConfiguration reads the selected
 * items back under the same five keys that SettingsKeys lists. The test button asks ScaleFactory
 * for an RS232 Radwag scale built from the current configuration, reads a stable weight, and
 * passes it to TestReading subscribers. Any failure during that test is logged rather than shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CylaLia.Scales.Events;
using Renvaren.Controls.AdvancedComboBox;
using Renvaren.Controls.OutlookControls;
using TextCell = Renvaren.Controls.AdvancedComboBox.TextCell;
using NLog;

namespace CylaLia.Scales.Radwag.Settings
{
    public partial class RS232ScaleSettings : UserControl, IScaleSettingsControl
    {
        /// <summary>
        /// These string values, not the constant names, are the keys in every dictionary passed to
        /// InitControl or returned by ScaleConfiguration, so saved settings must use exactly these
        /// strings.
        /// </summary>
        public const string KeyScaleComPort = "scaleComPort";
        public const string KeyScaleBaudRate = "scaleBaundRate";
        public const string KeyScaleParity = "scaleParity";
        public const string KeyScaleStopBits = "scaleStopBits";
        public const string KeyScaleDataBits = "scaleDataBits";

        /// <summary>
        /// The combo boxes are created by LoadControls in the constructor, so every public member
        /// can rely on them being non-null.
        /// </summary>
        private AdvancedComboBox _cbPorts;
        private AdvancedComboBox _cbRate;
        private AdvancedComboBox _cbStopBits;
        private AdvancedComboBox _cbDataBits;
        private AdvancedComboBox _cbParity;
        /// <summary>
        /// The button is created here, but its images, layout and Click handler are set in
        /// LoadControls.
        /// </summary>
        private ImageButton btnTest = new Renvaren.Controls.OutlookControls.ImageButton();

        /// <summary>
        /// Filled lazily by SettingsKeys and then reused, so every caller gets the same list
        /// instance.
        /// </summary>
        private List<string> _keys;

        public RS232ScaleSettings()
        {
            InitializeComponent();
            LoadControls();
            // Replaces the 190-pixel height set by the designer; it runs after
            // InitializeComponent, so the designer value does not overwrite it.
            Height = 200;
        }


        /// <summary>
        /// Each row is 30 pixels apart: a label at x=6 (y = 4, 34, 64, 94, 124) and its combo box
        /// at x=113, a few pixels higher. The test button goes below the last row.
        /// </summary>
        void LoadControls()
        {
            Label lbl = new Label();
            lbl.Text = "COM Port:";
            lbl.Bounds = new Rectangle(6, 4, 100, 19);
            Controls.Add(lbl);


            _cbPorts = GetCBPorts();
            lbl = new Label();
            lbl.Text = "Baud rate:";
            lbl.Bounds = new Rectangle(6, 34, 100, 19);
            Controls.Add(lbl);

            _cbRate = GetCBRate();
            lbl = new Label();
            lbl.Text = "Stop bits:";
            lbl.Bounds = new Rectangle(6, 64, 100, 19);
            Controls.Add(lbl);

            _cbStopBits = GetCBStopBits();
            lbl = new Label();
            lbl.Text = "Data bits:";
            lbl.Bounds = new Rectangle(6, 94, 100, 19);
            Controls.Add(lbl);

            _cbDataBits = GetCBDataBits();
            lbl = new Label();
            lbl.Text = "Parity:";
            lbl.Bounds = new Rectangle(6, 124, 100, 19);
            Controls.Add(lbl);

            _cbParity = GetCBParity();

            Controls.Add(_cbPorts);
            Controls.Add(_cbRate);
            Controls.Add(_cbStopBits);
            Controls.Add(_cbDataBits);
            Controls.Add(_cbParity);

            // The first image is the button's normal state and the second, grey one is its pressed
            // state, matching the indexes set below.
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(36, 36);
            imageList.Images.Add(VelvoTor.Properties.Resources.scale);
            imageList.Images.Add(VelvoTor.Properties.Resources.scale_grey);

            btnTest.ImageList = imageList;
            btnTest.ImageIndexDefault = 0;
            btnTest.ImageIndexPressed = 1;
            btnTest.Location = new Point(9, 150);
            btnTest.Size = new Size(36, 36);
            btnTest.BackColor = Color.Transparent;
            btnTest.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Default;
            btnTest.BorderColor = Color.Transparent;
            btnTest.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;
            btnTest.FocusedBorderColor = Color.Transparent;
            btnTest.PressedBorderColor = Color.Transparent;
            btnTest.AutoTransparent = false;
            btnTest.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            // Clicking the button runs a live weight reading with the settings currently selected.
            btnTest.Click += new EventHandler(btnTest_Click);
            Controls.Add(btnTest);
        }

        /// <summary>
        /// The list holds the port names the system reports, followed by the literal entry
        /// "testcom". The first item is selected, so with no ports found the default is "testcom".
        /// </summary>
        private AdvancedComboBox GetCBPorts()
        {
            AdvancedComboBox result = new AdvancedComboBox();
            result.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            List<ItemTemplate> templates = GetComboTemplates("cbPorts");
            result.Templates.Add(templates[0]);
            result.Templates.Add(templates[1]);
            // Both the selected item and the focused text box are drawn with the second template,
            // which uses the highlight colours.
            result.SelectedTemplateIndex = 1;
            result.TextBoxFocusedTemplateIndex = 1;
            result.AutoHideDropDownList = true;
            result.TouchScrolling = true;
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();

            foreach (string port in ports)
            {
                result.Items.Add(port);
            }

            result.Items.Add("testcom");
            if (result.Items.Count > 0)
            {
                result.SelectedIndex = 0;
            }
            result.Bounds = new Rectangle(113, 1, 134, 25);

            return result;
        }

        private AdvancedComboBox GetCBRate()
        {
            AdvancedComboBox result = new AdvancedComboBox();
            result.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            List<ItemTemplate> templates = GetComboTemplates("cbRate");
            result.Templates.Add(templates[0]);
            result.Templates.Add(templates[1]);
            result.SelectedTemplateIndex = 1;
            result.TextBoxFocusedTemplateIndex = 1;
            result.AutoHideDropDownList = true;
            result.TouchScrolling = true;
            // Rates are stored as strings, so InitControl must receive them in exactly this form,
            // for example "9600" and not "9600.0".
            string[] rates = new string[]{"300",
                    "600",
                    "1200",
                    "2400",
                    "4800",
                    "9600",
                    "14400",
                    "19200",
                    "38400",
                    "57600",
                    "115200",
                    "128000",
                    "256000",
                    "512000"};
            result.Items.Clear();
            foreach (string rate in rates)
            {
                result.Items.Add(rate);
            }
            // Index 4 in the list above is "4800", so that is the default baud rate until
            // InitControl selects another.
            result.SelectedIndex = 4;
            // The dropdown is tall enough for the fourteen rates.
            result.ListHeight = 350;
            result.Bounds = new Rectangle(113, 31, 134, 25);
            return result;
        }

        private AdvancedComboBox GetCBStopBits()
        {
            AdvancedComboBox result = new AdvancedComboBox();
            result.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            List<ItemTemplate> templates = GetComboTemplates("cbStopBits");
            result.Templates.Add(templates[0]);
            result.Templates.Add(templates[1]);
            result.SelectedTemplateIndex = 1;
            result.TextBoxFocusedTemplateIndex = 1;
            result.AutoHideDropDownList = true;
            result.TouchScrolling = true;
            result.Items.Clear();
            // Items are the enum member names produced by ToString ("None", "One", "OnePointFive",
            // "Two"), and these names are what ScaleConfiguration returns.
            result.Items.Add(System.IO.Ports.StopBits.None.ToString());
            result.Items.Add(System.IO.Ports.StopBits.One.ToString());
            result.Items.Add(System.IO.Ports.StopBits.OnePointFive.ToString());
            result.Items.Add(System.IO.Ports.StopBits.Two.ToString());
            // The default is the second entry, StopBits.One.
            result.SelectedIndex = 1;
            result.Bounds = new Rectangle(113, 61, 134, 25);

            return result;
        }

        private AdvancedComboBox GetCBDataBits()
        {
            AdvancedComboBox result = new AdvancedComboBox();
            result.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            List<ItemTemplate> templates = GetComboTemplates("cbDataBits");
            result.Templates.Add(templates[0]);
            result.Templates.Add(templates[1]);
            result.SelectedTemplateIndex = 1;
            result.TextBoxFocusedTemplateIndex = 1;
            result.AutoHideDropDownList = true;
            result.TouchScrolling = true;
            result.Items.Clear();
            // "8" comes first, so index 0 makes 8 data bits the default.
            result.Items.Add("8");
            result.Items.Add("7");
            result.SelectedIndex = 0;
            result.Bounds = new Rectangle(113, 91, 134, 25);

            return result;
        }

        private AdvancedComboBox GetCBParity()
        {
            AdvancedComboBox result = new AdvancedComboBox();
            result.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            List<ItemTemplate> templates = GetComboTemplates("cbParity");
            result.Templates.Add(templates[0]);
            result.Templates.Add(templates[1]);
            result.SelectedTemplateIndex = 1;
            result.TextBoxFocusedTemplateIndex = 1;
            result.AutoHideDropDownList = true;
            result.TouchScrolling = true;
            result.Items.Clear();
            // Parity is listed by enum name, like stop bits; index 0 makes "None" the default.
            result.Items.Add(System.IO.Ports.Parity.None.ToString());
            result.Items.Add(System.IO.Ports.Parity.Even.ToString());
            result.Items.Add(System.IO.Ports.Parity.Mark.ToString());
            result.Items.Add(System.IO.Ports.Parity.Odd.ToString());
            result.Items.Add(System.IO.Ports.Parity.Space.ToString());
            result.SelectedIndex = 0;
            result.Bounds = new Rectangle(113, 120, 134, 25);

            return result;
        }

        /// <summary>
        /// When no port is selected, nothing happens and no event is raised. The using block
        /// disposes the scale after the single reading. Exceptions from ScaleConfiguration, the
        /// factory or GetStableWeight are caught, written to the "scale" logger and not rethrown,
        /// so TestReading fires only on success.
        /// </summary>
        void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                if (ValidateConfiguration())
                {
                    using (BaseScale scale = ScaleFactory.GetScale(SupportedScales.Radwag, ConnectionInterface.RS232,
                                                                   ScaleConfiguration()))
                    {
                        double reading = scale.GetStableWeight();
                        // The scale object, not this control, is passed as the event sender.
                        OnTestReading(scale, new ScaleReadingEventArgs() { ScaleReading = reading });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger log = LogManager.GetLogger("scale");
                log.Error("test scale failed", ex);
            }
        }

        #region IScaleSettingsControl Members

        /// <summary>
        /// Raised only from btnTest_Click, after a stable weight has been read.
        /// </summary>
        public event EventHandler<ScaleReadingEventArgs> TestReading;
        protected void OnTestReading(object sender, ScaleReadingEventArgs e)
        {
            // With no subscribers, the reading is dropped.
            if (TestReading != null)
            {
                TestReading(sender, e);
            }
        }

        /// <summary>
        /// Looking up each key with the indexer means that a dictionary missing any of the five
        /// keys throws KeyNotFoundException before any box changes. A stored value not present in a
        /// box's items makes IndexOf return -1, and that -1 is what gets assigned. For example, a
        /// saved port that is no longer attached gives _cbPorts a SelectedIndex of -1.
        /// </summary>
        public void InitControl(Dictionary<string, string> settings)
        {
            string scaleDataBits = settings[KeyScaleDataBits];
            string scaleBaudRate = settings[KeyScaleBaudRate];
            string scaleComPort = settings[KeyScaleComPort];
            string scaleParity = settings[KeyScaleParity];
            string scaleStopBits = settings[KeyScaleStopBits];
            _cbDataBits.SelectedIndex = _cbDataBits.Items.IndexOf(scaleDataBits);
            _cbRate.SelectedIndex = _cbRate.Items.IndexOf(scaleBaudRate);
            _cbPorts.SelectedIndex = _cbPorts.Items.IndexOf(scaleComPort);
            _cbParity.SelectedIndex = _cbParity.Items.IndexOf(scaleParity);
            _cbStopBits.SelectedIndex = _cbStopBits.Items.IndexOf(scaleStopBits);

        }

        /// <summary>
        /// Throws InvalidScaleException when no port is selected. The other four boxes are assumed
        /// to have a selection, which their constructors' defaults provide. The result uses the
        /// same five keys as SettingsKeys, so it can be fed straight back into InitControl.
        /// </summary>
        public Dictionary<string, string> ScaleConfiguration()
        {
            if (!ValidateConfiguration()) throw new Exceptions.InvalidScaleException("Invalid configuration");

            Dictionary<string, string> retVal = new Dictionary<string, string>();
            retVal[KeyScaleBaudRate] = _cbRate.SelectedItem.ToString();
            retVal[KeyScaleComPort] = _cbPorts.SelectedItem.ToString();
            retVal[KeyScaleDataBits] = _cbDataBits.SelectedItem.ToString();
            retVal[KeyScaleParity] = _cbParity.SelectedItem.ToString();
            retVal[KeyScaleStopBits] = _cbStopBits.SelectedItem.ToString();
            return retVal;
        }

        /// <summary>
        /// Only the port box is checked; every other setting always passes.
        /// </summary>
        public bool ValidateConfiguration()
        {
            if (_cbPorts.SelectedItem == null) return false;
            return true;
        }

        /// <summary>
        /// Two templates are returned, each holding a single 25-pixel text cell that shows the
        /// item's display member. The first uses the default colours and the second uses the system
        /// highlight colours, which is why callers select index 1 for selected and focused items.
        /// comboName only makes the template and cell names distinct for each box.
        /// </summary>
        public List<ItemTemplate> GetComboTemplates(string comboName)
        {
            List<ItemTemplate> result = new List<ItemTemplate>();

            Renvaren.Controls.AdvancedComboBox.TextCell cell1 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            cell1.Alignment = (Renvaren.Controls.AdvancedComboBox.Alignment)(((Renvaren.Controls.AdvancedComboBox.Alignment.MiddleLeft | Renvaren.Controls.AdvancedComboBox.Alignment.Left) |
                        Renvaren.Controls.AdvancedComboBox.Alignment.Center));
            cell1.AutoHeight = true;
            cell1.CellSource.DisplayMember = true;
            cell1.DesignName = "cell1" + comboName;
            cell1.Location = new System.Drawing.Point(0, 0);
            cell1.Size = new System.Drawing.Size(-1, 25);

            ItemTemplate template1 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            template1.CellTemplates.Add(cell1);
            template1.Height = 25;
            template1.Name = "tmplate1" + comboName;

            Renvaren.Controls.AdvancedComboBox.TextCell cell2 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            cell2.Alignment = (Renvaren.Controls.AdvancedComboBox.Alignment)(((Renvaren.Controls.AdvancedComboBox.Alignment.MiddleLeft | Renvaren.Controls.AdvancedComboBox.Alignment.Left) |
                        Renvaren.Controls.AdvancedComboBox.Alignment.Center));
            cell2.AutoHeight = true;
            cell2.CellSource.DisplayMember = true;
            cell2.DesignName = "cell2" + comboName;
            cell2.Location = new System.Drawing.Point(0, 0);
            cell2.Size = new System.Drawing.Size(-1, 25);

            ItemTemplate template2 = new ItemTemplate();
            template2.BackColor = System.Drawing.SystemColors.Highlight;
            template2.CellTemplates.Add(cell2);
            template2.ForeColor = System.Drawing.SystemColors.HighlightText;
            template2.Height = 25;
            template2.Name = "template2" + comboName;

            result.Add(template1);
            result.Add(template2);

            return result;
        }

        /// <summary>
        /// The keys are listed in the order baud rate, port, data bits, parity, stop bits. Because
        /// the list is cached, a change a caller makes to it is seen by later callers.
        /// </summary>
        public List<string> SettingsKeys
        {
            get
            {
                if (_keys == null)
                {
                    _keys = new List<string>();
                    _keys.Add(KeyScaleBaudRate);
                    _keys.Add(KeyScaleComPort);
                    _keys.Add(KeyScaleDataBits);
                    _keys.Add(KeyScaleParity);
                    _keys.Add(KeyScaleStopBits);
                }
                return _keys;
            }
        }

        /// <summary>
        /// Always RS232, the same interface btnTest_Click passes to ScaleFactory.
        /// </summary>
        public ConnectionInterface ConnectionInterface
        {
            get { return ConnectionInterface.RS232; }
        }

        #endregion
    }
}
