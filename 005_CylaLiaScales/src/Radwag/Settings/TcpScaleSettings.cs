/*
 * Provides a settings panel where a Radwag scale's TCP address and port are edited as strings.
 * InitControl fills the two text boxes from a settings dictionary, and ScaleConfiguration reads
 * them back under the same two keys. ValidateConfiguration checks that dictionary. An image button
 * built in the constructor, at the same spot as the hidden designer button, runs a test: it builds
 * a scale from the current fields, takes a stable weight and raises TestReading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CylaLia.Scales;
using CylaLia.Scales.Events;

namespace CylaLia.Scales.Radwag.Settings
{
    public partial class TcpScaleSettings:UserControl, IScaleSettingsControl
    {
        /// <summary>
        /// These keys both read and write the settings dictionary, so stored settings must use
        /// exactly these strings.
        /// </summary>
        public const string KeyScaleIPPort = "scaleIPPort";
        public const string KeyScaleIPAddress = "scaleIPAddress";

        public event EventHandler<ScaleReadingEventArgs> TestReading;
        private List<string> _keys;
        private Renvaren.Controls.OutlookControls.ImageButton btnTest = new Renvaren.Controls.OutlookControls.ImageButton();

        public TcpScaleSettings()
        {
            InitializeComponent();

            // Image 0 is the normal look and image 1 the pressed look, matching the indexes set
            // below.
            ImageList il = new ImageList();
            il.ImageSize = new System.Drawing.Size(36, 36);
            il.Images.Add(global::VelvoTor.Properties.Resources.scale);
            il.Images.Add(global::VelvoTor.Properties.Resources.scale_grey);

            // 
            // btnTest
            // 
            this.btnTest.ImageList = il;
            this.btnTest.ImageIndexDefault = 0;
            this.btnTest.ImageIndexPressed = 1;
            this.btnTest.Location = new System.Drawing.Point(9, 57);
            this.btnTest.Size = new System.Drawing.Size(36, 36);
            this.btnTest.BackColor = System.Drawing.Color.Transparent;
            this.btnTest.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.ImageButton;
            this.btnTest.BorderColor = System.Drawing.Color.Transparent;
            this.btnTest.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;
            this.btnTest.FocusedBorderColor = System.Drawing.Color.Transparent;
            this.btnTest.PressedBorderColor = System.Drawing.Color.Transparent;
            this.btnTest.AutoTransparent = false;
            this.btnTest.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            this.Controls.Add(this.btnTest);
        }

        /// <summary>
        /// Both keys must be present, because the dictionary indexer throws KeyNotFoundException
        /// for a missing key.
        /// </summary>
        public void InitControl(Dictionary<string, string> settings)
        {
            tbxPort.Text = settings[KeyScaleIPPort];
            tbxTcpAddress.Text = settings[KeyScaleIPAddress];
        }

        /// <summary>
        /// Builds a new dictionary on each call and copies the raw text without checking it, so a
        /// port of "abc" is returned as is.
        /// </summary>
        public Dictionary<string, string> ScaleConfiguration()
        {
            Dictionary<string, string> config = new Dictionary<string, string>();
            config[KeyScaleIPAddress] = this.tbxTcpAddress.Text;
            config[KeyScaleIPPort] = this.tbxPort.Text;
            return config;
        }

        /// <summary>
        /// Any exception from building the scale or reading it is logged to the "scale" logger, and
        /// then no event is raised.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                if(ValidateConfiguration())
                {
                    BaseScale scale = ScaleFactory.GetScale(SupportedScales.Radwag, CylaLia.Scales.ConnectionInterface.Tcp, ScaleConfiguration());
                    double reading = scale.GetStableWeight();
                    // The sender passed on is the scale object, not this control.
                    OnTestReading(scale, new ScaleReadingEventArgs { ScaleReading = reading});
                }
            }
            catch (Exception ex)
            {
                NLog.Logger logger = NLog.LogManager.GetLogger("scale");
                logger.Error<Exception>("test scale failed", ex);
            }
        }

        protected void OnTestReading(object sender, ScaleReadingEventArgs e)
        {
            if (TestReading != null)
                TestReading(sender, e);
        }

        #region IScaleSettingsControl Members

        /// <summary>
        /// The ContainsKey checks always pass, because ScaleConfiguration sets both keys. In effect
        /// it only needs a non-empty address and a port that parses as an int. There is no range
        /// check, so "70000" passes, and so does an address of " ".
        /// </summary>
        public bool ValidateConfiguration()
        {
            Dictionary<string, string> config = ScaleConfiguration();
            int port;
            if (!config.ContainsKey(KeyScaleIPAddress) ||
                !config.ContainsKey(KeyScaleIPPort) ||
                string.IsNullOrEmpty(config[KeyScaleIPAddress]) ||
                !int.TryParse(config[KeyScaleIPPort], out port))
                return false;
            return true;
        }

        public List<string> SettingsKeys
        {
            get 
            {
                // Built once, and the same list instance is returned on every later call.
                if (_keys == null)
                {
                    _keys = new List<string>();
                    _keys.Add(KeyScaleIPAddress);
                    _keys.Add(KeyScaleIPPort);
                }

                return _keys;
            }
        }

        public ConnectionInterface ConnectionInterface
        {
            get { return ConnectionInterface.Tcp; }
        }

        #endregion
    }
}
