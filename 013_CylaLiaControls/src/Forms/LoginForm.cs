/*
 * Shows a modal login dialog that signs a user in by typed name and password or by a scanned
 * barcode, or confirms an identity when FormType is Confirmation. The constructor builds a fixed
 * 240 by 320 layout and scales it to the screen, prefills the name from a registered
 * ConnectionUser, and subscribes to the shared barcode scanner. The OK button, Enter in either
 * text box and a scan all lead to DoAuthentication, which calls DoIdentify; on a normal login
 * DoIdentify replaces the token, user, address and settings services in RootWorkItem. Success sets
 * DialogResult to OK after any licence warnings; Cancel sets it to Cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

using CylaLia.Connection;
using CylaLia.Connection.DTO;
using CylaLia.Controls.Properties;
using CylaLia.Scanner;
using CylaLia.Tools;
using CylaLia.Tools.CF;
using CylaLia.Tools.Common.Tools;
using CylaLia.Tools.Config;
using CylaLia.Tools.Desktop;
using CylaLia.WebAPI.Model;

using Microsoft.WindowsCE.Forms;

using NLog;

using OpenNETCF.IoC;

using Renvaren.Controls;
using Renvaren.Controls.CommonControls;
using Renvaren.Controls.MessageBox;
using Renvaren.Controls.OutlookControls;

using QuavoRa.Forms;

namespace CylaLia.Controls.Forms
{
    public class LoginForm : Form
    {
        /// <summary>
        /// Set by PreparingScanner to the instance registered in RootWorkItem, which outlives this
        /// form; the form unsubscribes in Dispose and while the settings dialog is open.
        /// </summary>
        private BarcodeScanner Scanner;
        private LoginFormType _formType;
        /// <summary>
        /// Signature that SetText passes to Invoke when it has to call itself on the control's own
        /// thread.
        /// </summary>
        public delegate void ControlStringConsumer(Control control, string text);
        private NLog.Logger _log = NLog.LogManager.GetLogger("LoginForm");
        private CTTextBox cTextBoxLogin = new CTTextBox();
        private CTTextBox cTextBoxPassword = new CTTextBox();
        private TransparentLabel info = new TransparentLabel();
        private TransparentLabel companyName = new TransparentLabel();
        private TransparentLabel serverName = new TransparentLabel();

        private ImageButton btnOK = new ImageButton();
        private ImageButton btnCancel = new ImageButton();
        private ImageButton btnSettings = new ImageButton();
        private ImageButton btnCompanySelect = new ImageButton();

        /// <summary>
        /// InitUI runs first so the controls are laid out and scaled before the name is filled in.
        /// When a user from an earlier login is registered, the name is prefilled and focus moves
        /// to the password box.
        /// </summary>
        public LoginForm()
        {
            InitializeComponent();
            InitUI();
            ConnectionUser user = RootWorkItem.Services.Get<ConnectionUser>();
            if (user != null)
            {
                this.UserName = user.UserNameWMS;
                cTextBoxPassword.Focus();
            }
            PreparingScanner();
            CylaLia.Tools.Desktop.Platform.SetTopMost(this.Handle, true);
        }

        public string UserName
        {
            get { return cTextBoxLogin.Text; }
            set { cTextBoxLogin.Text = value; }
        }

        public string Info
        {
            get { return this.info.Text; }
            set { this.info.Text = value; }
        }

        /// <summary>
        /// Only Confirmation changes the controls: the name becomes read-only in effect and the
        /// settings and company buttons are hidden. Nothing is restored when another type is set
        /// afterwards.
        /// </summary>
        public LoginFormType FormType
        {
            get { return _formType; }
            set
            {
                _formType = value;
                if (_formType == LoginFormType.Confirmation)
                {
                    this.cTextBoxLogin.Enabled = false;
                    this.btnCompanySelect.Visible = false;
                    this.btnSettings.Visible = false;
                }
            }
        }

        private string Password
        {
            get { return cTextBoxPassword.Text; }
        }

        /// <summary>
        /// Controls are placed in design coordinates of a 240 by 320 screen and the whole form is
        /// scaled at the end. For a 480 by 640 screen both factors are 2, so a box at (125, 140)
        /// ends up at (250, 280). A zero screen dimension would give a factor of 0, which is
        /// replaced by 1.
        /// </summary>
        private void InitUI()
        {
            // On Pocket PC the form fills the screen; elsewhere the size set below applies before
            // scaling.
            if (Microsoft.WindowsCE.Forms.SystemSettings.Platform == WinCEPlatform.PocketPC)
                WindowState = FormWindowState.Maximized;
            float scaleX;
            float scaleY;
            Rectangle screenInfo = Screen.PrimaryScreen.Bounds;
            scaleX = screenInfo.Width / 240.0f;
            if (scaleX <= 0)
                scaleX = 1;
            scaleY = Screen.PrimaryScreen.Bounds.Height / 320.0f;
            if (scaleY <= 0)
                scaleY = 1;
            this.Size = new Size(240, 320);
            SuspendLayout();

            #region Login
            cTextBoxLogin.BackColor = Color.LightYellow;
            cTextBoxLogin.BorderStyle = RenvarenBorderStyle.FixedSingle;
            cTextBoxLogin.BackColor = System.Drawing.Color.WhiteSmoke;
            cTextBoxLogin.Location = new System.Drawing.Point(125, 140);
            // Both text boxes share one key handler, so Enter in the name box submits as well as
            // Enter in the password box.
            cTextBoxLogin.KeyDown += new KeyEventHandler(this.TextBoxPassword_KeyDown);
            #endregion Login
            #region Password
            cTextBoxPassword.BackColor = Color.LightYellow;
            cTextBoxPassword.BorderStyle = RenvarenBorderStyle.FixedSingle;
            cTextBoxPassword.BackColor = System.Drawing.Color.WhiteSmoke;
            cTextBoxPassword.Location = new System.Drawing.Point(125, 170);
            cTextBoxPassword.KeyDown += new KeyEventHandler(this.TextBoxPassword_KeyDown);
            #endregion Password
            Panel tmpPanel = new Panel();
            tmpPanel.Controls.Clear();

            // Local aliases of the field buttons; the handlers below act on the same objects.
            ImageButton btnAccept = this.btnOK;
            btnAccept.Size = new Size(36, 36);
            btnAccept.Location = new Point(12, 272);
            btnAccept.ImageDefault = Resources.accept;
            btnAccept.ImagePressed = Resources.accept_grey;
            btnAccept.BorderColor = Color.Transparent;
            btnAccept.PressedBorderColor = Color.Transparent;
            btnAccept.FocusedBorderColor = Color.Transparent;
            btnAccept.Click += new EventHandler(this.buttonOK_Click);

            ImageButton btnCancel = this.btnCancel;
            btnCancel.Size = new Size(36, 36);
            btnCancel.Location = new Point(192, 272);
            btnCancel.ImageDefault = Resources.cancel;
            btnCancel.ImagePressed = Resources.cancel_down;
            btnCancel.BorderColor = Color.Transparent;
            btnCancel.PressedBorderColor = Color.Transparent;
            btnCancel.FocusedBorderColor = Color.Transparent;
            btnCancel.Click += new EventHandler(this.buttonCancel_Click);

            this.btnSettings.Size = new Size(36, 36);
            this.btnSettings.Location = new Point(192, 230);
            this.btnSettings.ImageDefault = Resources.options_2;
            this.btnSettings.ImagePressed = Resources.options_2_grey;
            this.btnSettings.BorderColor = Color.Transparent;
            this.btnSettings.PressedBorderColor = Color.Transparent;
            this.btnSettings.FocusedBorderColor = Color.Transparent;
            this.btnSettings.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            this.btnSettings.Click += new EventHandler(this.btnSettings_Click);

            this.btnCompanySelect.Size = new Size(36, 36);
            this.btnCompanySelect.Location = new Point(12, 230);
            this.btnCompanySelect.ImageDefault = Resources.choiseDb;
            this.btnCompanySelect.ImagePressed = Resources.choiseDb_grey;
            this.btnCompanySelect.BorderColor = Color.Transparent;
            this.btnCompanySelect.PressedBorderColor = Color.Transparent;
            this.btnCompanySelect.FocusedBorderColor = Color.Transparent;
            this.btnCompanySelect.Click += new EventHandler(btnCompanySelect_click);

            #region username label and password label
            TransparentLabel username = new TransparentLabel();
            username.Text = Translator.CurrentTranslator.Translate("Username:");
            username.BackColor = Color.Transparent;
            username.Height = 20;
            username.TextAlignment = Renvaren.Controls.CommonControls.Alignment.BottomRight;
            username.AutoSize = false;
            username.Location = new Point(0, 140);
            username.Size = new Size(115, 20);
            TransparentLabel password = new TransparentLabel();
            password.Text = Translator.CurrentTranslator.Translate("Password:");
            password.BackColor = Color.Transparent;
            password.Height = 20;
            password.AutoSize = false;
            password.TextAlignment = Renvaren.Controls.CommonControls.Alignment.BottomRight;

            password.Location = new Point(0, 170);
            password.Size = new Size(115, 20);
            #endregion username label and password label

            this.companyName.AutoSize = false;
            this.companyName.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            this.companyName.Size = new Size(140, 40);
            this.companyName.Location = new Point(50, 260);

            this.serverName.AutoSize = false;
            this.serverName.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            this.serverName.Size = new Size(140, 40);
            this.serverName.Location = new Point(50, 220);

            info.Text = "";
            info.AutoSize = false;
            info.TextAlignment = Renvaren.Controls.CommonControls.Alignment.MiddleCenter;
            info.Size = new Size(240, 20);
            info.Location = new Point(0, 215);

            this.cTextBoxPassword.PasswordChar = '*';

            #region Tmp Panel
            tmpPanel.BackColor = Color.Transparent;
            tmpPanel.Dock = DockStyle.Bottom;

            // Every visible control is placed on this panel over the stretched splash image, so
            // the panel and its children are scaled together.
            TouchPanel tempPanel = new TouchPanel();
            tempPanel.Size = new System.Drawing.Size(240, 320);
            tempPanel.Location = new System.Drawing.Point(0, 0);
            tempPanel.BackgroundImage = Resources.WMSsplash;
            tempPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            tempPanel.Controls.Add(btnCancel);
            tempPanel.Controls.Add(btnAccept);
            tempPanel.Controls.Add(this.btnSettings);
            tempPanel.Controls.Add(this.btnCompanySelect);
           

            tempPanel.Controls.Add(username);
            tempPanel.Controls.Add(password);
            tempPanel.Controls.Add(info);
            tempPanel.Controls.Add(cTextBoxLogin);
            tempPanel.Controls.Add(cTextBoxPassword);

            tempPanel.Controls.Add(companyName);
            tempPanel.Controls.Add(serverName);


            this.Controls.Add(tempPanel);

            #endregion Tmp Panel

            // Scale runs after all children are added, so positions and sizes given above in 240
            // by 320 units grow with the screen.
            this.Scale(new SizeF(scaleX, scaleY));

            this.cTextBoxLogin.Focus();

            this.LoadServerInfo();
        }

        /// <summary>
        /// DrawRectangle covers one pixel more than its width and height, so the rectangle is
        /// shrunk by one to keep the black frame inside the client area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = base.ClientRectangle;
            rect.Height--;
            rect.Width--;
            e.Graphics.DrawRectangle(new Pen(Color.Black), rect);
        }

        /// <summary>
        /// The scanner handler is removed whatever disposing is, since the scanner is a shared
        /// service that would otherwise keep calling into this disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Scanner != null)
                Scanner.BarcodeScan -= Scanner_BarcodeScan;
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        private void PreparingScanner()
        {
            // On the emulator, or when no scanner is available, the form works without scanning;
            // exceptions while starting the scanner are logged and not rethrown.
            if (PlatformDetection.IsEmulator())
                return;
            Scanner = BarcodeScannerFacade.GetBarcodeScanner();
            if (Scanner == null)
                return;
            try
            {
                // The first form to get here registers and starts the scanner. Later calls reuse
                // the registered instance, subscribe, call Initialize again and start it again, as
                // a workflow that ended may have stopped it.
                if (!RootWorkItem.Services.Contains<BarcodeScanner>())
                {
                    RootWorkItem.Services.Add<BarcodeScanner>(Scanner);
                    Scanner.BarcodeScan += Scanner_BarcodeScan;
                    Scanner.Initialize();
                    Scanner.Start();
                }
                else
                {
                    Scanner = RootWorkItem.Services.Get<BarcodeScanner>();
                    Scanner.BarcodeScan += Scanner_BarcodeScan;
                    Scanner.Initialize();
                    Scanner.Start();
                }
            }
            catch (Exception ex)
            {
                _log.ErrorException(ex.Message, ex);
            }
        }

        private void Scanner_BarcodeScan(object sender, BarcodeScannerEventArgs e)
        {
            // A scan passes its data as scannerValue and skips the check for an empty name and
            // password.
            DoAuthentication(true, e.Data);
        }

        /// <summary>
        /// When the configuration file is missing, the user is told and the settings dialog opens;
        /// the caller carries on once the dialog closes.
        /// </summary>
        private void ValidationEmptySettings()
        {
            ConfigReader configReader = new ConfigReader();
            if (!File.Exists(configReader.ConfigPath))
            {
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("Configuration file not found. Please use settings window."));
                btnSettings_Click(null, new EventArgs());
            }
        }

        /// <summary>
        /// Shows a message and returns false when either the name or the password is empty.
        /// DoAuthentication calls it for every typed login; btnCompanySelect_click only when the
        /// server reports multi-tenant.
        /// </summary>
        private bool ValidationMultiTenantEmptyCredentials()
        {
            if (String.IsNullOrEmpty(UserName) || String.IsNullOrEmpty(Password))
            {
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("You are using SAP Multi Tenant, please enter your login and password before selecting the database"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called from another thread, it re-invokes itself on the control's thread; a disposed
        /// control is skipped.
        /// </summary>
        public void SetText(Control control, string text)
        {
            if (control.IsDisposed)
                return;
            if (control.InvokeRequired)
            {
                control.Invoke(new ControlStringConsumer(this.SetText), control, (object)text);
            }
            else
            {
                control.Text = text;
            }
        }

        private bool IsConfirmation()
        {
            return FormType == LoginFormType.Confirmation;
        }

        /// <summary>
        /// Errors are logged rather than thrown, so a missing company or server name never stops
        /// the form from opening.
        /// </summary>
        private void LoadServerInfo()
        {
            try
            {
                this.SetText(companyName, CompanyManager.Manager.CompanyName);
                this.SetText(serverName, CompanyManager.Manager.ServerName);
            }
            catch (Exception ex)
            {
                _log.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The buttons are disabled and DoEvents lets the screen repaint before the blocking
        /// network call. The finally block turns them back on for every exit, including the early
        /// returns. Any exception is logged and shown as "Login failed" in the info label.
        /// </summary>
        private void DoAuthentication(bool scannerAction, string scannerValue)
        {
            try
            {
                Info = "";
                btnCancel.Enabled = false;
                btnOK.Enabled = false;
                Application.DoEvents();
                ValidationEmptySettings();
                // The same keyed ServerConnection is fetched by btnCompanySelect_click, so both
                // paths talk to the same connection object.
                ServerConnection conn = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
                WMSSettings wmsSettings = RootWorkItem.Services.GetOrCreate<WMSSettings>();

                IdentityModel identityModel = new IdentityModel();

                if (!scannerAction)
                    if (!ValidationMultiTenantEmptyCredentials())
                        return;

                // A server error message is shown in a box; a missing token sets Info inside
                // DoIdentify instead, so that path returns with no box.
                if (!DoIdentify(conn, wmsSettings, scannerValue, out identityModel))
                {
                    if (!String.IsNullOrEmpty(identityModel.ErrorMessage))
                    {
                        MessageBoxEx.Show(Translator.CurrentTranslator.Translate(identityModel.ErrorMessage));
                    }

                    return;

                }

                // Read again because DoIdentify registers a new WMSSettings; its parameter is
                // passed by value, so the local here would still be the old instance.
                wmsSettings = RootWorkItem.Services.GetOrCreate<WMSSettings>();
                // A trial licence always warns; otherwise a warning appears only at 30 days or
                // fewer, so 12 days left warns and 31 does not.
                if (wmsSettings.TrialTerminalLicense)
                    MessageBoxEx.Show(String.Format(Translator.CurrentTranslator.Translate("Your trial terminal license will exired by {0} days"), wmsSettings.DayLeftTerminalLicense));
                else if (wmsSettings.DayLeftTerminalLicense <= 30)
                    MessageBoxEx.Show(String.Format(Translator.CurrentTranslator.Translate("Your terminal license will exired by {0} days"), wmsSettings.DayLeftTerminalLicense));

                if (wmsSettings.TrialTerminalLicense)
                    MessageBoxEx.Show(String.Format(Translator.CurrentTranslator.Translate("Your trial server license will exired by {0} days"), wmsSettings.DayLeftPluginLicencse));
                else if (wmsSettings.DayLeftPluginLicencse <= 30)
                    MessageBoxEx.Show(String.Format(Translator.CurrentTranslator.Translate("Your server license will exired by {0} days"), wmsSettings.DayLeftPluginLicencse));



                // Setting DialogResult on the modal dialog closes it and hands OK to the caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                Info = "Login failed";
            }
            finally
            {
                btnCancel.Enabled = true;
                btnOK.Enabled = true;
            }
        }

        /// <summary>
        /// The device PC name is the lower-cased host name plus "\wms", so host "Term01" gives
        /// "term01\wms". An error message from Identify fails at once. A normal login also needs a
        /// token; a confirmation succeeds without one and leaves the registered services as they
        /// are.
        /// </summary>
        private bool DoIdentify(ServerConnection conn, WMSSettings wmsSettings, string scannerValue, out IdentityModel identityModel)
        {
            string deviceID = "";
            string devicePC = "";
            deviceID = DeviceInfo.GetDeviceID();
            devicePC = System.Net.Dns.GetHostName().ToLower() + "\\wms";

            identityModel = conn.Identify(IsConfirmation(), deviceID, devicePC, UserName, Password, scannerValue);

            if (!String.IsNullOrEmpty(identityModel.ErrorMessage))
            {
                return false;
            }

            if (String.IsNullOrEmpty(identityModel.Token) && FormType != LoginFormType.Confirmation)
            {
                _log.Info("Token null ");
                Info = "Login failed";
                return false;
            }
            else if (FormType != LoginFormType.Confirmation)
            {
                // Services from an earlier login are removed first so the newly added instances
                // are the ones later lookups find.
                RootWorkItem.Services.Remove<ConnectionToken>();
                RootWorkItem.Services.Remove<ConnectionUser>();
                RootWorkItem.Services.Remove<ConnectionAdressIP>();
                RootWorkItem.Services.Add<ConnectionToken>(new ConnectionToken(identityModel.Token));
                RootWorkItem.Services.Add<ConnectionUser>(new ConnectionUser(identityModel.UserNameWMS, identityModel.UserNameSAP));
                RootWorkItem.Services.Add<ConnectionAdressIP>(new ConnectionAdressIP());
                // The settings are fetched after the new token and user are registered, applied on
                // the client, and then replace the registered WMSSettings.
                wmsSettings = conn.GetWMSSettings();
                wmsSettings.LoadSettingOnClient();
                RootWorkItem.Services.Remove<WMSSettings>();
                RootWorkItem.Services.Add<WMSSettings>(wmsSettings);

            }
            return true;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DoAuthentication(false, "");
        }

        private void TextBoxPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key submits; other keys pass through to the box.
            if (e.KeyCode == Keys.Return)
                this.buttonOK_Click(sender, EventArgs.Empty);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Closes the modal dialog with Cancel; no services are changed.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Scans are unhooked while settings are open so a scan there cannot start a login. After
        /// the dialog closes, server info is reloaded and PreparingScanner hooks the handler again
        /// and restarts the scanner.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            using (SettingsForm2 settings = new SettingsForm2(true, this.UserName, this.Password))
            {
                settings.Size = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
                settings.Location = new Point(0, 0);
                if (Scanner != null)
                {
                    Scanner.BarcodeScan -= Scanner_BarcodeScan;
                }
                settings.SizeChaged();
                settings.ShowDialog();
            }
            LoadServerInfo();
            PreparingScanner();
        }

        /// <summary>
        /// The configuration is checked first; for a multi-tenant server the name and password must
        /// be filled, and focus returns to the name box when they are not. With no server address
        /// the method returns silently; otherwise company selection runs and the shown server info
        /// is refreshed.
        /// </summary>
        private void btnCompanySelect_click(object sender, EventArgs e)
        {
            ValidationEmptySettings();
            ServerConnection serverConnection = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
            bool isMultiTenant = serverConnection.GetIsMultiTenant();

            if (isMultiTenant && !ValidationMultiTenantEmptyCredentials())
            {
                this.cTextBoxLogin.Focus();
                return;
            }

            if (serverConnection == null || string.IsNullOrEmpty(serverConnection.ServerAddress))
            { return; }

            CylaLia.Controls.Tools.CompanyTools ct = new Tools.CompanyTools();
            ct.ShowSelectionCompanyForm(UserName, Password);

            LoadServerInfo();
        }
      
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Componenet Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // CTLoginForm
            //
            BackColor = System.Drawing.SystemColors.Window;
            ClientSize = new System.Drawing.Size(457, 357);
            ControlBox = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "LoginForm";
            // At the screen's corner, where the device shows it, not where a desktop cascades windows.
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Form1";
            KeyPreview = true;
            ResumeLayout(false);
        }

        #endregion Componenet Designer generated code

        #endregion Windows Form Designer generated code
    }
}
