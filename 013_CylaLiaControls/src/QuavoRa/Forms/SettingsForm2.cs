/*
 * Settings dialog for a handheld warehouse client. It reads stored application settings into the
 * General, Documents, Scanner and Info tabs, and on Save writes them back through
 * ConfigurationManager, keyed with the device ID. The constructor registers or reuses a barcode
 * scanner service. Load then builds the Documents and Scanner tabs in code, fills every control
 * from configuration via InitControls, and starts a worker thread that asks the server for
 * printers and weight scales. That thread sends every control update through Invoke and checks
 * _lockLoadTheard, which Save and Cancel set before disposing the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renvaren.Controls.OutlookControls;
using PelvoTec;
using Renvaren.Controls.CommonControls;

using CylaLia.Tools.CF;
using Renvaren.Controls.MessageBox;
using CylaLia.Scanner;
using System.Threading;
using sdt = System.Data;
using System.Drawing;
using CylaLia.Controls.Tools;
using CylaLia.Tools.Common.WeightScale;
using NLog;


namespace QuavoRa.Forms
{
    /// <summary>
    /// Save and Cancel both close the form by setting DialogResult and then calling Dispose
    /// directly, so the form object is finished once either button has run.
    /// </summary>
    public class SettingsForm2 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Container for designer components; Dispose releases it only when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Renvaren.Controls.CommonControls.TabControl tabControl1;
        private Renvaren.Controls.CommonControls.TabPage tabPage1;
        private Renvaren.Controls.CommonControls.TabPage tabPage3;
        private System.Windows.Forms.TextBox tbHardwareKey;
        private System.Windows.Forms.Label lblHardwareKey;
        private System.Windows.Forms.TextBox tbTerminalName;
        private System.Windows.Forms.Label lblTerminalName;
        private CylaLia.Controls.ComboBoxWithFilter cbPrinterName;
        private System.Windows.Forms.TextBox tbServerAddress;
        private System.Windows.Forms.Label lblServerAddress;
        private System.Windows.Forms.TextBox tbxCompanyName;
        private System.Windows.Forms.Label lblCompanyName;
        private Renvaren.Controls.AdvancedComboBox.AdvancedComboBox acbLanguages;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.CheckBox chbScale;
        private Renvaren.Controls.OutlookControls.ImageButton ibtnSave;
        private Renvaren.Controls.OutlookControls.ImageButton ibtnCancel;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate1;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell1;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate2;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell2;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate3;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell3;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate4;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell4;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate13;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell13;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate14;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell14;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate11;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell11;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate12;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell12;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate9;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell9;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate10;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell10;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate7;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell7;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate8;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell8;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate5;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell5;
        private Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate6;
        private Renvaren.Controls.AdvancedComboBox.TextCell textCell6;
        private System.Windows.Forms.TextBox tbxcontainersWhs;
        private System.Windows.Forms.TextBox tbxDefaultLplWhs;
        private System.Windows.Forms.Label lblDefaultContainersWhs;
        private System.Windows.Forms.Label lblDefaultLplWhs;
        private System.Windows.Forms.TextBox tbxLplWhs;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label lblPrinterName;

        /// <summary>
        /// NLog logger named SettingsForm; the two loader methods write their caught exceptions
        /// here instead of showing them to the user.
        /// </summary>
        Logger log = LogManager.GetLogger("SettingsForm");
        /// <summary>
        /// The constructor sets this before InitializeComponent, which reads it to make the company
        /// box read-only; tbxCompanyName_Click opens the company picker only when it is true.
        /// </summary>
        private bool _enableChooseCompany { get; set; }
        /// <summary>
        /// WMS credentials passed in by the caller. They are forwarded to the company picker, and
        /// when either is empty on a multi-tenant server, ValidationMultiTenantEmptyCredentials
        /// blocks the picker.
        /// </summary>
        private string _userNameWMS { get; set; }
        private string _passwordWMS { get; set; }

        /// <summary>
        /// Info button, created here and styled and placed on the General tab in
        /// SettingsForm2_Load; clicking it shows the server and client details tooltip.
        /// </summary>
        ImageButton btnServerInfo = new ImageButton();

        /// <summary>
        /// Documents-tab controls are created by field initialisers and laid out in
        /// SettingsForm2_Load. Most document types get a show-warehouse checkbox, checked by
        /// default, and a default warehouse text box. Pick and pack and the bin-location search
        /// have only a text box. InitControls and SaveSettings pair each control with one
        /// configuration key.
        /// </summary>
        System.Windows.Forms.CheckBox chbShowWhsForGRPO = new CheckBox();
        System.Windows.Forms.Label lblDefaultWhsForGRPO = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForGRPO = new TextBox();

        System.Windows.Forms.CheckBox chbShowWhsForGoodsReceipt = new CheckBox();
        System.Windows.Forms.TextBox tbxDefaultWhsForGoodsReceipt = new TextBox();
        System.Windows.Forms.Label lblDefaultWhsForGoodsReceipt = new Label();

        System.Windows.Forms.Label lblDefaultWhsForSTSource = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForSTSource = new TextBox();
        System.Windows.Forms.CheckBox chbShowWhsForSTSource = new CheckBox();

        System.Windows.Forms.Label lblDefaultWhsForSTDestination = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForSTDestination = new TextBox();
        System.Windows.Forms.CheckBox chbShowWhsForSTDestination = new CheckBox();

        System.Windows.Forms.Label lblDefaulToBinCodeForSTRequestSearch = new Label();
        System.Windows.Forms.TextBox tbxDefaulToBinCodeForSTRequestSearch = new TextBox();

        System.Windows.Forms.Label lblDefaultWhsForDelivery = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForDelivery = new TextBox();
        System.Windows.Forms.CheckBox chbShowWhsForDelivery = new CheckBox();

        System.Windows.Forms.Label lblDefaultWhsForGoodsIssue = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForGoodsIssue = new TextBox();
        System.Windows.Forms.CheckBox chbShowWhsForGoodsIssue = new CheckBox();

        System.Windows.Forms.CheckBox chbShowWhsForProductionReceipt = new CheckBox();
        System.Windows.Forms.Label lblDefaultWhsForProductionReceipt = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForProductionReceipt = new TextBox();

        System.Windows.Forms.Label lblDefaultWhsForPickAndPack = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForPickAndPack = new TextBox();
        System.Windows.Forms.CheckBox chbShowWhsForSUPickAndPack = new CheckBox();

        System.Windows.Forms.Label lblDefaultWhsForSUPickAndPack = new Label();
        System.Windows.Forms.TextBox tbxDefaultWhsForSUPickAndPack = new TextBox();

        /// <summary>
        /// Weight scale selector. DisplayMember Value and ValueMember Key bind it to KeyValuePair
        /// items whose key is the scale ID. It starts disabled and is enabled only when the scale
        /// checkbox is ticked and at least one real scale follows the placeholder entry.
        /// </summary>
        CylaLia.Controls.ComboBoxWithFilter cmbCTWeightScale = new CylaLia.Controls.ComboBoxWithFilter();

        //Scanner
        System.Windows.Forms.CheckBox chbScannerType = new System.Windows.Forms.CheckBox();
        /// <summary>
        /// Vendor list. A change of selection rebuilds the device list below through
        /// acbScannerList_SelectedIndexChanged, and the selected text is saved as scannerVendor.
        /// </summary>
        Renvaren.Controls.AdvancedComboBox.AdvancedComboBox acbScannerList = new Renvaren.Controls.AdvancedComboBox.AdvancedComboBox();
        /// <summary>
        /// Devices for the chosen vendor, rebuilt on each vendor change with a leading Default
        /// entry; its SelectedValue is saved as scannerPort.
        /// </summary>
        Renvaren.Controls.AdvancedComboBox.AdvancedComboBox acbScannerDevices = new Renvaren.Controls.AdvancedComboBox.AdvancedComboBox();
        /// <summary>
        /// Opens the decoder picker for the chosen vendor; the Enable scanning checkbox enables it
        /// together with the two lists.
        /// </summary>
        ImageButton ibtnScannerSettings = new ImageButton();

        /// <summary>
        /// Enabled decoder names joined with semicolons, e.g. A;B. InitControls loads it from
        /// scannerDecoders, the decoder picker replaces it when it returns OK, and Save writes it
        /// only while scanning is enabled. When it is empty, the picker falls back to each
        /// decoder's own default.
        /// </summary>
        private string _enabledDecoders = "";

        /// <summary>
        /// Toggle stored as ShowButtonsBorder; it stays unchecked unless the stored value says
        /// otherwise.
        /// </summary>
        System.Windows.Forms.CheckBox chbShowButtonBorder = new CheckBox();

        /// <summary>
        /// The fields are assigned before InitializeComponent because it reads _enableChooseCompany
        /// to set the company box read-only. The scanner is prepared before the form loads.
        /// SetTopMost takes this.Handle, which creates the window handle if it does not exist yet.
        /// </summary>
        public SettingsForm2(bool enableChooseCompany, string userNameWMS, string passwordWMS)
        {
            _enableChooseCompany = enableChooseCompany;
            _userNameWMS = userNameWMS;
            _passwordWMS = passwordWMS;
            InitializeComponent();
            PreparingScanner();
            CylaLia.Tools.Desktop.Platform.SetTopMost(this.Handle, true);

        }

        /// <summary>
        /// Builds the General tab and the Info tab and adds both to tabControl1. General holds
        /// server address, company, printer, scale, hidden language and warehouse fields, and Save
        /// and Cancel. Info holds the read-only terminal name and device key, and starts invisible,
        /// so the Ctrl+Tab handler skips it. cmbCTWeightScale and chbShowButtonBorder come from
        /// field initialisers, which run before the constructor body, so they can be configured and
        /// added here. The Documents and Scanner tabs are added later in SettingsForm2_Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm2));
            this.tabControl1 = new Renvaren.Controls.CommonControls.TabControl();
            this.tabPage1 = new Renvaren.Controls.CommonControls.TabPage();
            this.lblPrinterName = new System.Windows.Forms.Label();
            this.tbxcontainersWhs = new System.Windows.Forms.TextBox();
            this.tbxDefaultLplWhs = new System.Windows.Forms.TextBox();
            this.lblDefaultContainersWhs = new System.Windows.Forms.Label();
            this.lblDefaultLplWhs = new System.Windows.Forms.Label();
            this.ibtnCancel = new Renvaren.Controls.OutlookControls.ImageButton();
            this.ibtnSave = new Renvaren.Controls.OutlookControls.ImageButton();
            this.chbScale = new System.Windows.Forms.CheckBox();
            this.acbLanguages = new Renvaren.Controls.AdvancedComboBox.AdvancedComboBox();
            this.itemTemplate1 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell1 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate2 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell2 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.cbPrinterName = new CylaLia.Controls.ComboBoxWithFilter();
            this.tbServerAddress = new System.Windows.Forms.TextBox();
            this.lblServerAddress = new System.Windows.Forms.Label();
            this.lblCompanyName = new System.Windows.Forms.Label();
            this.tbxCompanyName = new System.Windows.Forms.TextBox();
            this.itemTemplate13 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell13 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate14 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell14 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate11 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell11 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate12 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell12 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate9 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell9 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate10 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell10 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate7 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell7 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate8 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell8 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate5 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell5 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate6 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell6 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate3 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell3 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.itemTemplate4 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            this.textCell4 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            this.tabPage3 = new Renvaren.Controls.CommonControls.TabPage();
            this.lblTerminalName = new System.Windows.Forms.Label();
            this.tbTerminalName = new System.Windows.Forms.TextBox();
            this.lblHardwareKey = new System.Windows.Forms.Label();
            this.tbHardwareKey = new System.Windows.Forms.TextBox();
            this.tbxLplWhs = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ibtnCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ibtnSave)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.BackgroundImage = ((System.Drawing.Bitmap)(resources.GetObject("tabControl1.BackgroundImage")));
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.DockType = Renvaren.Controls.CommonControls.TabsDockType.Bottom;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 1;
            this.tabControl1.Size = new System.Drawing.Size(798, 295);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.TabPages.Add(this.tabPage1);
            this.tabControl1.TabPages.Add(this.tabPage3);
            this.tabControl1.Text = "tabControl1";
            this.tabControl1.ToolbarSize = new System.Drawing.Size(798, 29);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabPage1.Controls.Add(this.lblPrinterName);
            this.tabPage1.Controls.Add(this.tbxcontainersWhs);
            this.tabPage1.Controls.Add(this.tbxDefaultLplWhs);
            this.tabPage1.Controls.Add(this.lblDefaultContainersWhs);
            this.tabPage1.Controls.Add(this.lblDefaultLplWhs);
            this.tabPage1.Controls.Add(this.ibtnCancel);
            this.tabPage1.Controls.Add(this.ibtnSave);
            this.tabPage1.Controls.Add(this.chbScale);
            this.tabPage1.Controls.Add(this.acbLanguages);
            this.tabPage1.Controls.Add(this.lblLanguage);
            this.tabPage1.Controls.Add(this.cbPrinterName);
            this.tabPage1.Controls.Add(this.tbServerAddress);
            this.tabPage1.Controls.Add(this.lblServerAddress);
            this.tabPage1.Controls.Add(this.lblCompanyName);
            this.tabPage1.Controls.Add(this.tbxCompanyName);
            this.tabPage1.Controls.Add(this.cmbCTWeightScale);
            this.tabPage1.Controls.Add(this.chbShowButtonBorder);
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(798, 266);
            this.tabPage1.TabItem.CustomSize = new System.Drawing.Size(100, 30);
            this.tabPage1.TabItem.ImageDefault = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImageDefault")));
            this.tabPage1.TabItem.ImagePressed = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImagePressed")));
            this.tabPage1.TabItem.Name = "GeneralSettings";
            this.tabPage1.TabItem.Text = "Ogólne";
            // 
            // lblPrinterName
            // 
            this.lblPrinterName.Location = new System.Drawing.Point(6, 59);
            this.lblPrinterName.Name = "lblPrinterName";
            this.lblPrinterName.Size = new System.Drawing.Size(100, 20);
            this.lblPrinterName.Text = "Printer name";
            // 
            // tbxcontainersWhs
            // 
            this.tbxcontainersWhs.Location = new System.Drawing.Point(6, 203);
            this.tbxcontainersWhs.Name = "tbxcontainersWhs";
            this.tbxcontainersWhs.Size = new System.Drawing.Size(189, 21);
            this.tbxcontainersWhs.TabIndex = 25;
            this.tbxcontainersWhs.Visible = false;
            // 
            // tbxDefaultLplWhs
            // 
            this.tbxDefaultLplWhs.Location = new System.Drawing.Point(6, 158);
            this.tbxDefaultLplWhs.Name = "tbxDefaultLplWhs";
            this.tbxDefaultLplWhs.Size = new System.Drawing.Size(189, 21);
            this.tbxDefaultLplWhs.TabIndex = 24;
            this.tbxDefaultLplWhs.Visible = false;
            // 
            // lblDefaultContainersWhs
            // 
            this.lblDefaultContainersWhs.Location = new System.Drawing.Point(6, 185);
            this.lblDefaultContainersWhs.Name = "lblDefaultContainersWhs";
            this.lblDefaultContainersWhs.Size = new System.Drawing.Size(213, 17);
            this.lblDefaultContainersWhs.Text = "Domyślny magazyn pojemników:";
            this.lblDefaultContainersWhs.Visible = false;
            // 
            // lblDefaultLplWhs
            // 
            this.lblDefaultLplWhs.Location = new System.Drawing.Point(6, 140);
            this.lblDefaultLplWhs.Name = "lblDefaultLplWhs";
            this.lblDefaultLplWhs.Size = new System.Drawing.Size(168, 17);
            this.lblDefaultLplWhs.Text = "Domyślny magazun palet:";
            this.lblDefaultLplWhs.Visible = false;
            // 
            // ibtnCancel
            // 
            this.ibtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ibtnCancel.Enabled = true;
            this.ibtnCancel.Location = new System.Drawing.Point(143, 231);
            this.ibtnCancel.Name = "ibtnCancel";
            this.ibtnCancel.Size = new System.Drawing.Size(89, 30);
            this.ibtnCancel.TabIndex = 18;
            this.ibtnCancel.Text = "Anuluj";
            this.ibtnCancel.Click += new System.EventHandler(this.ibtnCancel_Click);
            // 
            // ibtnSave
            // 
            this.ibtnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ibtnSave.Enabled = true;
            this.ibtnSave.Location = new System.Drawing.Point(6, 231);
            this.ibtnSave.Name = "ibtnSave";
            this.ibtnSave.Size = new System.Drawing.Size(104, 30);
            this.ibtnSave.TabIndex = 17;
            this.ibtnSave.Text = "Zapisz";
            this.ibtnSave.Click += new System.EventHandler(this.ibtnSave_Click);
            // 
            // chbScale
            // 
            this.chbScale.Location = new System.Drawing.Point(9, 84);
            this.chbScale.Name = "chbScale";
            this.chbScale.Size = new System.Drawing.Size(100, 20);
            this.chbScale.TabIndex = 16;
            this.chbScale.Text = "Scale";
            this.chbScale.CheckStateChanged += new System.EventHandler(this.chbScale_CheckStateChanged);
            // 
            // chbShowButtonBorder
            // 
            this.chbShowButtonBorder.Location = new System.Drawing.Point(9, 130);
            this.chbShowButtonBorder.Name = "chbShowButtonBorder";
            this.chbShowButtonBorder.Size = new System.Drawing.Size(150, 20);
            this.chbShowButtonBorder.TabIndex = 16;
            this.chbShowButtonBorder.Checked = false;
            this.chbShowButtonBorder.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show buttons focus");
            // 
            // acbLanguages
            // 
            this.acbLanguages.Location = new System.Drawing.Point(113, 107);
            this.acbLanguages.Name = "acbLanguages";
            this.acbLanguages.SelectedTemplateIndex = 1;
            this.acbLanguages.Size = new System.Drawing.Size(119, 25);
            this.acbLanguages.TabIndex = 15;
            this.acbLanguages.Templates.Add(this.itemTemplate1);
            this.acbLanguages.Templates.Add(this.itemTemplate2);
            this.acbLanguages.TextBoxFocusedTemplateIndex = 1;
            this.acbLanguages.Visible = false;
            // 
            // itemTemplate1
            // 
            this.itemTemplate1.CellTemplates.Add(this.textCell1);
            this.itemTemplate1.Height = 25;
            this.itemTemplate1.Name = "itemTemplate1";
            // 
            // textCell1
            // 
            this.textCell1.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell1.AutoHeight = true;
            this.textCell1.CellSource.DisplayMember = true;
            this.textCell1.DesignName = "textCell1";
            this.textCell1.Location = new System.Drawing.Point(0, 0);
            this.textCell1.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate2
            // 
            this.itemTemplate2.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate2.CellTemplates.Add(this.textCell2);
            this.itemTemplate2.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate2.Height = 25;
            this.itemTemplate2.Name = "itemTemplate2";
            // 
            // textCell2
            // 
            this.textCell2.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell2.AutoHeight = true;
            this.textCell2.CellSource.DisplayMember = true;
            this.textCell2.DesignName = "textCell2";
            this.textCell2.Location = new System.Drawing.Point(0, 0);
            this.textCell2.Size = new System.Drawing.Size(-1, 25);
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new System.Drawing.Point(6, 109);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(104, 20);
            this.lblLanguage.Text = "Język aplikacji";
            this.lblLanguage.Visible = false;
            // 
            // cbPrinterName
            // 
            this.cbPrinterName.Enabled = false;
            this.cbPrinterName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbPrinterName.BackColor = System.Drawing.SystemColors.ControlLight;
            this.cbPrinterName.Location = new System.Drawing.Point(110, 55);
            this.cbPrinterName.Name = "cbPrinterName";
            this.cbPrinterName.Size = new System.Drawing.Size(682, 25);
            this.cbPrinterName.SizeControl = this.cbPrinterName.Size;
            this.cbPrinterName.TabIndex = 28;
            // 
            // cmbCTWeightScale
            // 
            this.cmbCTWeightScale.Enabled = false;
            this.cmbCTWeightScale.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbCTWeightScale.BackColor = System.Drawing.SystemColors.ControlLight;
            this.cmbCTWeightScale.Location = new System.Drawing.Point(110, 81);
            this.cmbCTWeightScale.Name = "cmbCTWeightScale";
            this.cmbCTWeightScale.Size = new System.Drawing.Size(682, 25);
            this.cmbCTWeightScale.TabIndex = 28;
            this.cmbCTWeightScale.SizeControl = this.cmbCTWeightScale.Size;
            this.cmbCTWeightScale.DisplayMember = "Value";
            this.cmbCTWeightScale.ValueMember = "Key";
            // 
            // tbServerAddress
            // 
            this.tbServerAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbServerAddress.Location = new System.Drawing.Point(110, 3);
            this.tbServerAddress.Name = "tbServerAddress";
            this.tbServerAddress.Size = new System.Drawing.Size(682, 21);
            this.tbServerAddress.TabIndex = 7;
            this.tbServerAddress.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbServerAddress.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);
            // 
            // lblServerAddress
            // 
            this.lblServerAddress.Location = new System.Drawing.Point(6, 6);
            this.lblServerAddress.Name = "lblServerAddress";
            this.lblServerAddress.Size = new System.Drawing.Size(111, 20);
            this.lblServerAddress.Text = "CT Adres serwera";
            // 
            // tbxCompanyName
            // 
            this.tbxCompanyName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxCompanyName.Location = new System.Drawing.Point(110, 30);
            this.tbxCompanyName.Name = "tbxCompanyName";
            this.tbxCompanyName.Size = new System.Drawing.Size(682, 21);
            this.tbxCompanyName.TabIndex = 7;
            this.tbxCompanyName.Click += new System.EventHandler(this.tbxCompanyName_Click);
            this.tbxCompanyName.ReadOnly = !_enableChooseCompany;
            // 
            // lblCompanyName
            // 
            this.lblCompanyName.Location = new System.Drawing.Point(6, 33);
            this.lblCompanyName.Name = "lblCompanyName";
            this.lblCompanyName.Size = new System.Drawing.Size(100, 20);
            this.lblCompanyName.Text = "Company Name";
            // 
            // itemTemplate13
            // 
            this.itemTemplate13.CellTemplates.Add(this.textCell13);
            this.itemTemplate13.Height = 25;
            this.itemTemplate13.Name = "itemTemplate13";
            // 
            // textCell13
            // 
            this.textCell13.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell13.AutoHeight = true;
            this.textCell13.CellSource.DisplayMember = true;
            this.textCell13.DesignName = "textCell13";
            this.textCell13.Location = new System.Drawing.Point(0, 0);
            this.textCell13.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate14
            // 
            this.itemTemplate14.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate14.CellTemplates.Add(this.textCell14);
            this.itemTemplate14.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate14.Height = 25;
            this.itemTemplate14.Name = "itemTemplate14";
            // 
            // textCell14
            // 
            this.textCell14.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell14.AutoHeight = true;
            this.textCell14.CellSource.DisplayMember = true;
            this.textCell14.DesignName = "textCell14";
            this.textCell14.Location = new System.Drawing.Point(0, 0);
            this.textCell14.Size = new System.Drawing.Size(-1, 25);
            // 
            // itemTemplate11
            // 
            this.itemTemplate11.CellTemplates.Add(this.textCell11);
            this.itemTemplate11.Height = 25;
            this.itemTemplate11.Name = "itemTemplate11";
            // 
            // textCell11
            // 
            this.textCell11.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell11.AutoHeight = true;
            this.textCell11.CellSource.DisplayMember = true;
            this.textCell11.DesignName = "textCell11";
            this.textCell11.Location = new System.Drawing.Point(0, 0);
            this.textCell11.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate12
            // 
            this.itemTemplate12.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate12.CellTemplates.Add(this.textCell12);
            this.itemTemplate12.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate12.Height = 25;
            this.itemTemplate12.Name = "itemTemplate12";
            // 
            // textCell12
            // 
            this.textCell12.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell12.AutoHeight = true;
            this.textCell12.CellSource.DisplayMember = true;
            this.textCell12.DesignName = "textCell12";
            this.textCell12.Location = new System.Drawing.Point(0, 0);
            this.textCell12.Size = new System.Drawing.Size(-1, 25);
            // 
            // itemTemplate9
            // 
            this.itemTemplate9.CellTemplates.Add(this.textCell9);
            this.itemTemplate9.Height = 25;
            this.itemTemplate9.Name = "itemTemplate9";
            // 
            // textCell9
            // 
            this.textCell9.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell9.AutoHeight = true;
            this.textCell9.CellSource.DisplayMember = true;
            this.textCell9.DesignName = "textCell9";
            this.textCell9.Location = new System.Drawing.Point(0, 0);
            this.textCell9.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate10
            // 
            this.itemTemplate10.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate10.CellTemplates.Add(this.textCell10);
            this.itemTemplate10.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate10.Height = 25;
            this.itemTemplate10.Name = "itemTemplate10";
            // 
            // textCell10
            // 
            this.textCell10.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell10.AutoHeight = true;
            this.textCell10.CellSource.DisplayMember = true;
            this.textCell10.DesignName = "textCell10";
            this.textCell10.Location = new System.Drawing.Point(0, 0);
            this.textCell10.Size = new System.Drawing.Size(-1, 25);
            // 
            // itemTemplate7
            // 
            this.itemTemplate7.CellTemplates.Add(this.textCell7);
            this.itemTemplate7.Height = 25;
            this.itemTemplate7.Name = "itemTemplate7";
            // 
            // textCell7
            // 
            this.textCell7.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell7.AutoHeight = true;
            this.textCell7.CellSource.DisplayMember = true;
            this.textCell7.DesignName = "textCell7";
            this.textCell7.Location = new System.Drawing.Point(0, 0);
            this.textCell7.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate8
            // 
            this.itemTemplate8.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate8.CellTemplates.Add(this.textCell8);
            this.itemTemplate8.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate8.Height = 25;
            this.itemTemplate8.Name = "itemTemplate8";
            // 
            // textCell8
            // 
            this.textCell8.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell8.AutoHeight = true;
            this.textCell8.CellSource.DisplayMember = true;
            this.textCell8.DesignName = "textCell8";
            this.textCell8.Location = new System.Drawing.Point(0, 0);
            this.textCell8.Size = new System.Drawing.Size(-1, 25);
            // 
            // itemTemplate5
            // 
            this.itemTemplate5.CellTemplates.Add(this.textCell5);
            this.itemTemplate5.Height = 25;
            this.itemTemplate5.Name = "itemTemplate5";
            // 
            // textCell5
            // 
            this.textCell5.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell5.AutoHeight = true;
            this.textCell5.CellSource.DisplayMember = true;
            this.textCell5.DesignName = "textCell5";
            this.textCell5.Location = new System.Drawing.Point(0, 0);
            this.textCell5.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate6
            // 
            this.itemTemplate6.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate6.CellTemplates.Add(this.textCell6);
            this.itemTemplate6.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate6.Height = 25;
            this.itemTemplate6.Name = "itemTemplate6";
            // 
            // textCell6
            // 
            this.textCell6.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell6.AutoHeight = true;
            this.textCell6.CellSource.DisplayMember = true;
            this.textCell6.DesignName = "textCell6";
            this.textCell6.Location = new System.Drawing.Point(0, 0);
            this.textCell6.Size = new System.Drawing.Size(-1, 25);
            // 
            // itemTemplate3
            // 
            this.itemTemplate3.CellTemplates.Add(this.textCell3);
            this.itemTemplate3.Height = 25;
            this.itemTemplate3.Name = "itemTemplate3";
            // 
            // textCell3
            // 
            this.textCell3.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell3.AutoHeight = true;
            this.textCell3.CellSource.DisplayMember = true;
            this.textCell3.DesignName = "textCell3";
            this.textCell3.Location = new System.Drawing.Point(0, 0);
            this.textCell3.Size = new System.Drawing.Size(-1, 20);
            // 
            // itemTemplate4
            // 
            this.itemTemplate4.BackColor = System.Drawing.SystemColors.Highlight;
            this.itemTemplate4.CellTemplates.Add(this.textCell4);
            this.itemTemplate4.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.itemTemplate4.Height = 25;
            this.itemTemplate4.Name = "itemTemplate4";
            // 
            // textCell4
            // 
            this.textCell4.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            this.textCell4.AutoHeight = true;
            this.textCell4.CellSource.DisplayMember = true;
            this.textCell4.DesignName = "textCell4";
            this.textCell4.Location = new System.Drawing.Point(0, 0);
            this.textCell4.Size = new System.Drawing.Size(-1, 25);
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabPage3.Controls.Add(this.lblTerminalName);
            this.tabPage3.Controls.Add(this.tbTerminalName);
            this.tabPage3.Controls.Add(this.lblHardwareKey);
            this.tabPage3.Controls.Add(this.tbHardwareKey);
            this.tabPage3.Location = new System.Drawing.Point(0, 0);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(798, 266);
            this.tabPage3.TabItem.CustomSize = new System.Drawing.Size(100, 30);
            this.tabPage3.TabItem.ImageDefault = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImageDefault2")));
            this.tabPage3.TabItem.ImagePressed = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImagePressed2")));
            this.tabPage3.TabItem.Name = "LicenseSettings";
            this.tabPage3.TabItem.Text = "Info";
            this.tabPage3.Visible = false;
            // 
            // lblTerminalName
            // 
            this.lblTerminalName.Location = new System.Drawing.Point(6, 6);
            this.lblTerminalName.Name = "lblTerminalName";
            this.lblTerminalName.Size = new System.Drawing.Size(80, 16);
            this.lblTerminalName.Text = "TerminalName";
            // 
            // tbTerminalName
            // 
            this.tbTerminalName.Location = new System.Drawing.Point(6, 24);
            this.tbTerminalName.Name = "tbTerminalName";
            this.tbTerminalName.ReadOnly = true;
            this.tbTerminalName.Size = new System.Drawing.Size(160, 21);
            this.tbTerminalName.TabIndex = 1;
            // 
            // lblHardwareKey
            // 
            this.lblHardwareKey.Location = new System.Drawing.Point(6, 50);
            this.lblHardwareKey.Name = "lblHardwareKey";
            this.lblHardwareKey.Size = new System.Drawing.Size(120, 16);
            this.lblHardwareKey.Text = "CylaLia Key";
            // 
            // tbHardwareKey
            // 
            this.tbHardwareKey.Location = new System.Drawing.Point(6, 68);
            this.tbHardwareKey.Name = "tbHardwareKey";
            this.tbHardwareKey.ReadOnly = true;
            this.tbHardwareKey.Size = new System.Drawing.Size(160, 21);
            this.tbHardwareKey.TabIndex = 3;
            // 
            // tbxLplWhs
            // 
            this.tbxLplWhs.Location = new System.Drawing.Point(246, 140);
            this.tbxLplWhs.Name = "tbxLplWhs";
            this.tbxLplWhs.Size = new System.Drawing.Size(189, 21);
            this.tbxLplWhs.TabIndex = 24;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(246, 169);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(189, 21);
            this.textBox2.TabIndex = 25;
            // 
            // SettingsForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(798, 295);
            this.Controls.Add(this.tabControl1);
            this.KeyPreview = true;
            this.Name = "SettingsForm2";
            this.Text = "Ustawienia aplikacji";
            this.Load += new System.EventHandler(this.SettingsForm2_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SettingsForm2_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ibtnCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ibtnSave)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Does nothing on an emulator. Otherwise it gets a scanner from the facade; a null result
        /// leaves Scanner null. If no scanner is registered in the root work item's services, the
        /// new one is registered, subscribed, initialised and started. If one is already
        /// registered, the registered instance replaces the new one and is subscribed and
        /// initialised but not started again. Either way, Scanner ends up holding the instance that
        /// Dispose unsubscribes from.
        /// </summary>
        private void PreparingScanner()
        {
            if (!PlatformDetection.IsEmulator())
            {
                Scanner = BarcodeScannerFacade.GetBarcodeScanner();
                if (Scanner != null)
                {
                    // Registering makes this instance the shared service; RemoveScannerBarCode
                    // takes it out again after Save.
                    if (!OpenNETCF.IoC.RootWorkItem.Services.Contains<BarcodeScanner>())
                    {
                        OpenNETCF.IoC.RootWorkItem.Services.Add<BarcodeScanner>(Scanner);
                        Scanner.BarcodeScan += (new BarcodeScanner.BarcodeScanEventHandler(Scanner_BarcodeScan));
                        Scanner.Initialize();
                        Scanner.Start();
                    }
                    else
                    {
                        // The scanner obtained from the facade is replaced here, so this form
                        // listens to the same instance as the rest of the application.
                        Scanner = OpenNETCF.IoC.RootWorkItem.Services.Get<BarcodeScanner>();
                        Scanner.BarcodeScan += (new BarcodeScanner.BarcodeScanEventHandler(Scanner_BarcodeScan));
                        Scanner.Initialize();

                    }
                }
            }
        }

        /// <summary>
        /// Handles reader events.
        /// </summary>
        private void Scanner_BarcodeScan(object sender, BarcodeScannerEventArgs e)
        {
            // The weight scale manager gets each scan. When it returns true and neither Save nor
            // Cancel has set _lockLoadTheard, the combo is pointed at the scale ID the settings
            // manager now holds. Every other case shows the not-found message, including a
            // matching scan after the flag is set.
            if (WeightScaleManager.Manager.ScannerAction(e.Data) && !_lockLoadTheard)
            {
                cmbCTWeightScale.SelectedValue = CylaLia.Tools.Common.WeightScale.WeightScaleSettings.Manager.WeightScaleId;
                return;
            }
            MessageBoxEx.Show("Weight Scale not found");
        }

        /// <summary>
        /// The scanner this form subscribed to: either the one it registered or the service that
        /// was already registered. It is null on an emulator or when the facade returns none.
        /// </summary>
        private BarcodeScanner Scanner;

        /// <summary>
        /// Unsubscribes before disposing components. A new delegate for the same method and target
        /// compares equal, so the -= removes the handler added in PreparingScanner. Save and Cancel
        /// call this directly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Scanner != null)
            {
                Scanner.BarcodeScan -= new BarcodeScanner.BarcodeScanEventHandler(Scanner_BarcodeScan);
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }

        /// <summary>
        /// Copies each filter combo's current Size into its SizeControl, the same pairing
        /// InitializeComponent sets up once.
        /// </summary>
        public void SizeChaged()
        {
            this.cbPrinterName.SizeControl = this.cbPrinterName.Size;
            this.cmbCTWeightScale.SizeControl = this.cmbCTWeightScale.Size;
        }

        /// <summary>
        /// Builds the rest of the dialog in a fixed order: scale the form, style the buttons, add
        /// the info button, translate labels, build the Documents and Scanner tabs, then run
        /// InitControls. InitControls writes into controls on those tabs and selects items in the
        /// vendor list, so it must follow them. The resize of all controls comes after every tab
        /// exists, and the network loading thread starts last.
        /// </summary>
        private void SettingsForm2_Load(object sender, EventArgs e)
        {
            this.ControlBox = false;
            // Overrides the designer's SelectedIndex of 1 so the dialog opens on the General tab.
            tabControl1.SelectedIndex = 0;

            // The form is resized only when either factor differs from 1. The (int) casts
            // truncate: a width of 800 with a factor of 1.5 gives 1200, and 801 with 1.25 gives
            // 1001 rather than 1001.25. The form is then moved to the primary screen's top-left
            // corner.
            var scaleFactor = CylaLia.Controls.Tools.ScaleTools.GetScaleFactor(this.Width, this.Height);

            if (scaleFactor.widthScaleFactor != 1 || scaleFactor.heightScaleFactor != 1)
            {
                this.ClientSize = new Size((int)(this.Width * scaleFactor.widthScaleFactor), (int)(this.Height * scaleFactor.heightScaleFactor));
                this.Size = new Size((int)(this.Width * scaleFactor.widthScaleFactor), (int)(this.Height * scaleFactor.heightScaleFactor));
                this.Location = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Location;
            }

            // Save and Cancel get the same flat light-gray look, a darker pressed state and
            // translated captions, replacing the designer's texts.
            ibtnSave.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Custom;

            ibtnSave.GradientColors.EndColor = Color.LightGray;
            ibtnSave.GradientColors.StartColor = Color.LightGray;
            ibtnSave.GradientColorsPressed.EndColor = Color.DarkGray;
            ibtnSave.GradientColorsPressed.StartColor = Color.DarkGray;
            ibtnSave.VistaButtonInflate = new System.Drawing.Size(-1, -1);
            ibtnSave.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Save");

            ibtnCancel.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Custom;

            ibtnCancel.GradientColors.EndColor = Color.LightGray;
            ibtnCancel.GradientColors.StartColor = Color.LightGray;
            ibtnCancel.GradientColorsPressed.EndColor = Color.DarkGray;
            ibtnCancel.GradientColorsPressed.StartColor = Color.DarkGray;
            ibtnCancel.VistaButtonInflate = new System.Drawing.Size(-1, -1);
            ibtnCancel.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Cancel");

            // Placed 50 pixels in from the right edge of the screen's working area and 50 above
            // the Save button; for example, a working area 480 wide puts it at x 430.
            btnServerInfo.Size = new Size(36, 36);
            btnServerInfo.ImageDefault = CylaLia.Controls.Properties.Resources.info;
            btnServerInfo.ImagePressed = CylaLia.Controls.Properties.Resources.info_grey;
            btnServerInfo.BorderColor = Color.Transparent;
            btnServerInfo.PressedBorderColor = Color.Transparent;
            btnServerInfo.FocusedBorderColor = Color.Transparent;
            btnServerInfo.StretchImage = true;
            btnServerInfo.Click += new EventHandler(this.btnServerInfo_Click);
            btnServerInfo.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - 50, ibtnSave.Top - 50);
            tabPage1.Controls.Add(btnServerInfo);

            lblServerAddress.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("CT Server address");
            lblCompanyName.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Company Name");
            lblPrinterName.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Printer name");

            chbScale.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Scale");

            #region AdvancedCombo

            // These locals hide the designer fields with the same names. The two templates built
            // here, a normal one and a highlighted one, are the ones both scanner combos use.
            Renvaren.Controls.AdvancedComboBox.TextCell textCell1 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            textCell1.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            textCell1.AutoHeight = true;
            textCell1.CellSource.DisplayMember = true;
            textCell1.DesignName = "cell1";
            textCell1.Location = new System.Drawing.Point(0, 0);
            textCell1.Size = new System.Drawing.Size(-1, 20);
            Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate1 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            itemTemplate1.CellTemplates.Add(textCell1);
            itemTemplate1.Height = 25;
            itemTemplate1.Name = "tmplate1";

            Renvaren.Controls.AdvancedComboBox.TextCell textCell2 = new Renvaren.Controls.AdvancedComboBox.TextCell();
            textCell2.Alignment = Renvaren.Controls.AdvancedComboBox.Alignment.Center;
            textCell2.AutoHeight = true;
            textCell2.CellSource.DisplayMember = true;
            textCell2.DesignName = "cell2";
            textCell2.Location = new System.Drawing.Point(0, 0);
            textCell2.Size = new System.Drawing.Size(-1, 25);
            Renvaren.Controls.AdvancedComboBox.ItemTemplate itemTemplate2 = new Renvaren.Controls.AdvancedComboBox.ItemTemplate();
            itemTemplate2.BackColor = System.Drawing.SystemColors.Highlight;
            itemTemplate2.CellTemplates.Add(textCell2);
            itemTemplate2.ForeColor = System.Drawing.SystemColors.HighlightText;
            itemTemplate2.Height = 25;
            itemTemplate2.Name = "template2";

            #endregion

            tabPage1.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("General");

            this.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Application settings");


            // A separate resource manager for the tab images; the Documents and Scanner tabs reuse
            // the General tab's images.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm2));
            #region DocumentPage
            // Documents tab. Controls are stacked at fixed steps from y 10 down to a text box at y
            // 640, well past the 266-pixel height of the designer pages, so AutoScroll lets the
            // page scroll.
            Renvaren.Controls.CommonControls.TabPage tabPageDocument = new Renvaren.Controls.CommonControls.TabPage();
            tabPageDocument.Text = "Documents";
            tabPageDocument.TabItem.CustomSize = new System.Drawing.Size(100, 30);
            tabPageDocument.TabItem.Enabled = true;
            tabPageDocument.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
            tabPageDocument.TabItem.Font = new System.Drawing.Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
            tabPageDocument.TabItem.ImageDefault = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImageDefault")));
            tabPageDocument.TabItem.ImagePressed = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImagePressed")));
            tabPageDocument.TabItem.Name = "Documents";
            tabPageDocument.TabItem.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Documents");
            tabPageDocument.TabItem.Visible = true;
            tabPageDocument.AutoScroll = true;

            //GRPO
            chbShowWhsForGRPO.Location = new System.Drawing.Point(9, 10);
            this.chbShowWhsForGRPO.Name = "chbShowWhsForGRPO";
            this.chbShowWhsForGRPO.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForGRPO.TabIndex = 36;
            this.chbShowWhsForGRPO.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show Warehouse on GRPO");
            this.chbShowWhsForGRPO.Checked = true;

            this.lblDefaultWhsForGRPO.Location = new System.Drawing.Point(6, 30);
            this.lblDefaultWhsForGRPO.Name = "lblDefaultWhsForGRPO";
            this.lblDefaultWhsForGRPO.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForGRPO.TabIndex = 36;
            this.lblDefaultWhsForGRPO.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("GRPO Warehouse or Bin Location");

            this.tbxDefaultWhsForGRPO.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForGRPO.Location = new System.Drawing.Point(9, 50);
            this.tbxDefaultWhsForGRPO.Name = "tbxDefaultWhsForGRPO";
            this.tbxDefaultWhsForGRPO.Size = new System.Drawing.Size(290, 20);
            // Shares the server address focus handlers: gaining focus shows the soft input panel
            // and losing it drops the Visible flag. Every text box on this tab is wired the same
            // way.
            this.tbxDefaultWhsForGRPO.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForGRPO.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(chbShowWhsForGRPO);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForGRPO);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForGRPO);


            chbShowWhsForGoodsReceipt.Location = new System.Drawing.Point(9, 80);
            this.chbShowWhsForGoodsReceipt.Name = "chbShowWhsForGoodsReceipt";
            this.chbShowWhsForGoodsReceipt.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForGoodsReceipt.TabIndex = 36;
            this.chbShowWhsForGoodsReceipt.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show Warehouse on Goods Receipt");
            this.chbShowWhsForGoodsReceipt.Checked = true;

            this.lblDefaultWhsForGoodsReceipt.Location = new System.Drawing.Point(6, 100);
            this.lblDefaultWhsForGoodsReceipt.Name = "lblDefaultWhsForGoodsReceipt";
            this.lblDefaultWhsForGoodsReceipt.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForGoodsReceipt.TabIndex = 36;
            this.lblDefaultWhsForGoodsReceipt.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Goods Receipt Warehouse or BinCode Location");

            this.tbxDefaultWhsForGoodsReceipt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForGoodsReceipt.Location = new System.Drawing.Point(9, 120);
            // The control name differs from the field name; nothing here looks the control up by
            // name, and configuration uses the key DefaultWhsForGoodsReceipt.
            this.tbxDefaultWhsForGoodsReceipt.Name = "tbxDefaultWhsGotGoodsReceipt";
            this.tbxDefaultWhsForGoodsReceipt.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForGoodsReceipt.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForGoodsReceipt.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(chbShowWhsForGoodsReceipt);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForGoodsReceipt);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForGoodsReceipt);


            chbShowWhsForSTSource.Location = new System.Drawing.Point(9, 150);
            this.chbShowWhsForSTSource.Name = "chbShowWhsForSTSource";
            this.chbShowWhsForSTSource.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForSTSource.TabIndex = 36;
            this.chbShowWhsForSTSource.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show Warehouse on ST Source");
            this.chbShowWhsForSTSource.Checked = true;

            this.lblDefaultWhsForSTSource.Location = new System.Drawing.Point(6, 170);
            this.lblDefaultWhsForSTSource.Name = "lblDefaultWhsForSTSource";
            this.lblDefaultWhsForSTSource.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForSTSource.TabIndex = 36;
            this.lblDefaultWhsForSTSource.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("ST Warehouse Source");

            this.tbxDefaultWhsForSTSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForSTSource.Location = new System.Drawing.Point(9, 190);
            this.tbxDefaultWhsForSTSource.Name = "tbxDefaultWhsForSTSource";
            this.tbxDefaultWhsForSTSource.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForSTSource.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForSTSource.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(chbShowWhsForSTSource);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForSTSource);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForSTSource);


            chbShowWhsForSTDestination.Location = new System.Drawing.Point(9, 220);
            this.chbShowWhsForSTDestination.Name = "chbShowWhsForSTDestination";
            this.chbShowWhsForSTDestination.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForSTDestination.TabIndex = 36;
            this.chbShowWhsForSTDestination.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show Warehouse on ST Destination");
            this.chbShowWhsForSTDestination.Checked = true;

            this.lblDefaultWhsForSTDestination.Location = new System.Drawing.Point(6, 240);
            this.lblDefaultWhsForSTDestination.Name = "lblDefaultWhsForSTDestination";
            this.lblDefaultWhsForSTDestination.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForSTDestination.TabIndex = 36;
            this.lblDefaultWhsForSTDestination.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("ST Warehouse Destination");

            this.tbxDefaultWhsForSTDestination.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForSTDestination.Location = new System.Drawing.Point(9, 260);
            this.tbxDefaultWhsForSTDestination.Name = "tbxDefaultWhsForSTDestination";
            this.tbxDefaultWhsForSTDestination.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForSTDestination.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForSTDestination.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(chbShowWhsForSTDestination);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForSTDestination);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForSTDestination);

            // The bin-location search for stock transfer requests has no show checkbox; only its
            // text is stored, under DefaulToBinCodeForSTRequestSearch.
            this.lblDefaulToBinCodeForSTRequestSearch.Location = new System.Drawing.Point(6, 290);
            this.lblDefaulToBinCodeForSTRequestSearch.Name = "lblDefaulToBinCodeForSTRequestSearch";
            this.lblDefaulToBinCodeForSTRequestSearch.Size = new System.Drawing.Size(320, 20);
            this.lblDefaulToBinCodeForSTRequestSearch.TabIndex = 36;
            this.lblDefaulToBinCodeForSTRequestSearch.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("ST Request To Bin Location search");

            this.tbxDefaulToBinCodeForSTRequestSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaulToBinCodeForSTRequestSearch.Location = new System.Drawing.Point(9, 310);
            this.tbxDefaulToBinCodeForSTRequestSearch.Name = "tbxDefaulToBinCodeForSTRequestSearch";
            this.tbxDefaulToBinCodeForSTRequestSearch.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaulToBinCodeForSTRequestSearch.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaulToBinCodeForSTRequestSearch.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.lblDefaulToBinCodeForSTRequestSearch);
            tabPageDocument.Controls.Add(this.tbxDefaulToBinCodeForSTRequestSearch);

            chbShowWhsForDelivery.Location = new System.Drawing.Point(9, 340);
            this.chbShowWhsForDelivery.Name = "chbShowWhsForDelivery";
            this.chbShowWhsForDelivery.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForDelivery.TabIndex = 36;
            this.chbShowWhsForDelivery.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show warehouse on delivery");
            this.chbShowWhsForDelivery.Checked = true;

            this.lblDefaultWhsForDelivery.Location = new System.Drawing.Point(6, 360);
            this.lblDefaultWhsForDelivery.Name = "lblDefaultWhsForDelivery";
            this.lblDefaultWhsForDelivery.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForDelivery.TabIndex = 36;
            this.lblDefaultWhsForDelivery.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Delivery Warehouse");

            this.tbxDefaultWhsForDelivery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForDelivery.Location = new System.Drawing.Point(9, 380);
            this.tbxDefaultWhsForDelivery.Name = "tbxDefaultWhsForDelivery";
            this.tbxDefaultWhsForDelivery.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForDelivery.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForDelivery.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.tbxDefaultWhsForDelivery);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForDelivery);
            tabPageDocument.Controls.Add(chbShowWhsForDelivery);


            chbShowWhsForGoodsIssue.Location = new System.Drawing.Point(9, 410);
            this.chbShowWhsForGoodsIssue.Name = "chbShowWhsForGoodsIssue";
            this.chbShowWhsForGoodsIssue.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForGoodsIssue.TabIndex = 36;
            this.chbShowWhsForGoodsIssue.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show warehouse on Goods Issue");
            this.chbShowWhsForGoodsIssue.Checked = true;

            this.lblDefaultWhsForGoodsIssue.Location = new System.Drawing.Point(6, 430);
            this.lblDefaultWhsForGoodsIssue.Name = "lblDefaultWhsForGoodsIssue";
            this.lblDefaultWhsForGoodsIssue.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForGoodsIssue.TabIndex = 36;
            this.lblDefaultWhsForGoodsIssue.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Goods Issue warehouse");

            this.tbxDefaultWhsForGoodsIssue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForGoodsIssue.Location = new System.Drawing.Point(9, 450);
            this.tbxDefaultWhsForGoodsIssue.Name = "tbxDefaultWhsForGoodsIssue";
            this.tbxDefaultWhsForGoodsIssue.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForGoodsIssue.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForGoodsIssue.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.chbShowWhsForGoodsIssue);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForGoodsIssue);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForGoodsIssue);


            chbShowWhsForProductionReceipt.Location = new System.Drawing.Point(9, 480);
            this.chbShowWhsForProductionReceipt.Name = "chbShowWhsForProductionReceipt";
            this.chbShowWhsForProductionReceipt.Size = new System.Drawing.Size(320, 20);
            this.chbShowWhsForProductionReceipt.TabIndex = 36;
            this.chbShowWhsForProductionReceipt.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show warehouse on production receipt");
            this.chbShowWhsForProductionReceipt.Checked = true;

            this.lblDefaultWhsForProductionReceipt.Location = new System.Drawing.Point(6, 500);
            this.lblDefaultWhsForProductionReceipt.Name = "lblDefaultWhsForProductionReceipt";
            this.lblDefaultWhsForProductionReceipt.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForProductionReceipt.TabIndex = 36;
            this.lblDefaultWhsForProductionReceipt.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Production receipt warehouse");

            this.tbxDefaultWhsForProductionReceipt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForProductionReceipt.Location = new System.Drawing.Point(9, 520);
            this.tbxDefaultWhsForProductionReceipt.Name = "tbxDefaultWhsForProductionReceipt";
            this.tbxDefaultWhsForProductionReceipt.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForProductionReceipt.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForProductionReceipt.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.chbShowWhsForProductionReceipt);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForProductionReceipt);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForProductionReceipt);


            // Pick and pack also has only a text box; the handling-unit checkbox below belongs to
            // a separate setting.
            this.lblDefaultWhsForPickAndPack.Location = new System.Drawing.Point(6, 550);
            this.lblDefaultWhsForPickAndPack.Name = "lblDefaultWhsForPickAndPack";
            this.lblDefaultWhsForPickAndPack.Size = new System.Drawing.Size(320, 20);
            this.lblDefaultWhsForPickAndPack.TabIndex = 36;
            this.lblDefaultWhsForPickAndPack.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Pick and Pack warehouse");

            this.tbxDefaultWhsForPickAndPack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForPickAndPack.Location = new System.Drawing.Point(9, 570);
            this.tbxDefaultWhsForPickAndPack.Name = "tbxDefaultWhsForPickAndPack";
            this.tbxDefaultWhsForPickAndPack.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForPickAndPack.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForPickAndPack.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.lblDefaultWhsForPickAndPack);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForPickAndPack);


            chbShowWhsForSUPickAndPack.Location = new System.Drawing.Point(9, 600);
            this.chbShowWhsForSUPickAndPack.Name = "chbShowWhsForSUPickAndPack";
            this.chbShowWhsForSUPickAndPack.Size = new System.Drawing.Size(300, 20);
            this.chbShowWhsForSUPickAndPack.TabIndex = 36;
            this.chbShowWhsForSUPickAndPack.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Show warehouse on HU Pick and Pack");
            this.chbShowWhsForSUPickAndPack.Checked = true;

            this.lblDefaultWhsForSUPickAndPack.Location = new System.Drawing.Point(6, 620);
            this.lblDefaultWhsForSUPickAndPack.Name = "lblDefaultWhsForSUPickAndPack";
            this.lblDefaultWhsForSUPickAndPack.Size = new System.Drawing.Size(300, 20);
            this.lblDefaultWhsForSUPickAndPack.TabIndex = 36;
            this.lblDefaultWhsForSUPickAndPack.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("HU Pick and Pack warehouse");

            this.tbxDefaultWhsForSUPickAndPack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxDefaultWhsForSUPickAndPack.Location = new System.Drawing.Point(9, 640);
            this.tbxDefaultWhsForSUPickAndPack.Name = "tbxDefaultWhsForSUPickAndPack";
            this.tbxDefaultWhsForSUPickAndPack.Size = new System.Drawing.Size(290, 20);
            this.tbxDefaultWhsForSUPickAndPack.GotFocus += new System.EventHandler(this.tbServerAddress_GotFocus);
            this.tbxDefaultWhsForSUPickAndPack.LostFocus += new System.EventHandler(this.tbServerAddress_LostFocus);

            tabPageDocument.Controls.Add(this.chbShowWhsForSUPickAndPack);
            tabPageDocument.Controls.Add(this.lblDefaultWhsForSUPickAndPack);
            tabPageDocument.Controls.Add(this.tbxDefaultWhsForSUPickAndPack);

            // Scales by AutoScaleDimensions over 96. With the 96 set in InitializeComponent the
            // factor is 1 and positions stay as written; a value of 192 would double them, moving
            // the last text box from y 640 to 1280.
            tabPageDocument.Scale(new System.Drawing.SizeF(this.AutoScaleDimensions.Width / 96f, this.AutoScaleDimensions.Height / 96f));

            this.tabControl1.TabPages.Add(tabPageDocument);
            #endregion

            #region Scanner tab

            // Scanner tab: an Enable scanning checkbox, the vendor list, the device list and a
            // decoder Settings button. Both combos use the templates built above.
            Renvaren.Controls.CommonControls.TabPage tabPageScanner = new Renvaren.Controls.CommonControls.TabPage();
            tabPageScanner.Text = "Scanner";
            tabPageScanner.TabItem.CustomSize = new System.Drawing.Size(100, 30);
            tabPageScanner.TabItem.Enabled = true;
            tabPageScanner.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
            tabPageScanner.TabItem.Font = new System.Drawing.Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
            tabPageScanner.TabItem.ImageDefault = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImageDefault")));
            tabPageScanner.TabItem.ImagePressed = ((System.Drawing.Bitmap)(resources.GetObject("resource.ImagePressed")));
            tabPageScanner.TabItem.Name = "Scanner";
            tabPageScanner.TabItem.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Scanner");
            tabPageScanner.TabItem.Visible = true;
            tabPageScanner.AutoScroll = true;

            chbScannerType.Location = new System.Drawing.Point(6, 6);
            this.chbScannerType.Name = "chbScannerType";
            this.chbScannerType.Size = new System.Drawing.Size(153, 20);
            this.chbScannerType.TabIndex = 9;
            this.chbScannerType.Text = "Enable scanning";
            this.chbScannerType.Visible = true;
            // Its CheckStateChanged handler enables or disables the other three scanner controls.
            this.chbScannerType.CheckStateChanged += new System.EventHandler(this.chbScannerType_CheckStateChanged);

            tabPageScanner.Controls.Add(this.chbScannerType);

            // This setup hides the list and sizes it 652 wide; the block below positions it,
            // narrows it to 150 and shows it again.
            this.acbScannerList.AutoHideDropDownList = true;
            this.acbScannerList.BackColor = System.Drawing.SystemColors.ControlLight;
            this.acbScannerList.BorderShadow = false;
            this.acbScannerList.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Flat;
            this.acbScannerList.CancelButtonFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.acbScannerList.Name = "acbScannerList";
            this.acbScannerList.SelectedTemplateIndex = 1;
            this.acbScannerList.Size = new System.Drawing.Size(652, 25);
            this.acbScannerList.TabIndex = 15;
            this.acbScannerList.Templates.Add(itemTemplate1);
            this.acbScannerList.Templates.Add(itemTemplate2);
            this.acbScannerList.TextBoxFocusedTemplateIndex = 1;
            this.acbScannerList.TooltipType = Renvaren.Controls.ToolTipType.Balloon;
            this.acbScannerList.Visible = false;

            //Reader
            this.acbScannerList.Location = new System.Drawing.Point(6, 26);
            this.acbScannerList.Width = 150;
            this.acbScannerList.Visible = true;
            // These strings are matched by name in acbScannerList_SelectedIndexChanged and
            // ibtnScannerSettings_Click, and by IndexOf in InitControls. The selected one is saved
            // as scannerVendor, so a stored value must match an entry to be found again. Index 0,
            // None, is the default selection.
            this.acbScannerList.Items.Add("None");
            this.acbScannerList.Items.Add("Motorola");
            this.acbScannerList.Items.Add("Intermec");
            this.acbScannerList.Items.Add("Omnii");
            this.acbScannerList.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set to 0, so that initial selection
            // does not go through it.
            this.acbScannerList.SelectedIndexChanged += new System.EventHandler(this.acbScannerList_SelectedIndexChanged);
            tabPageScanner.Controls.Add(this.acbScannerList);

            this.acbScannerDevices.AutoHideDropDownList = true;
            this.acbScannerDevices.BackColor = System.Drawing.SystemColors.ControlLight;
            this.acbScannerDevices.BorderShadow = false;
            this.acbScannerDevices.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Flat;
            this.acbScannerDevices.CancelButtonFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.acbScannerDevices.Name = "acbScannerList";
            this.acbScannerDevices.SelectedTemplateIndex = 1;
            this.acbScannerDevices.Size = new System.Drawing.Size(652, 25);
            this.acbScannerDevices.TabIndex = 15;
            this.acbScannerDevices.Templates.Add(itemTemplate1);
            this.acbScannerDevices.Templates.Add(itemTemplate2);
            this.acbScannerDevices.TextBoxFocusedTemplateIndex = 1;
            this.acbScannerDevices.TooltipType = Renvaren.Controls.ToolTipType.Balloon;
            this.acbScannerDevices.Visible = false;

            //Reader
            this.acbScannerDevices.Location = new System.Drawing.Point(6, 56);
            this.acbScannerDevices.Visible = true;
            this.acbScannerDevices.Width = 150;

            ibtnScannerSettings.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Custom;
            ibtnScannerSettings.GradientColors.EndColor = Color.LightGray;
            ibtnScannerSettings.GradientColors.StartColor = Color.LightGray;
            ibtnScannerSettings.GradientColorsPressed.EndColor = Color.DarkGray;
            ibtnScannerSettings.GradientColorsPressed.StartColor = Color.DarkGray;
            ibtnScannerSettings.VistaButtonInflate = new System.Drawing.Size(-1, -1);
            ibtnScannerSettings.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Settings");
            ibtnScannerSettings.Bounds = new System.Drawing.Rectangle(6, 86, 100, 20);
            ibtnScannerSettings.Click += new EventHandler(this.ibtnScannerSettings_Click);

            tabPageScanner.Controls.Add(ibtnScannerSettings);
            tabPageScanner.Controls.Add(this.acbScannerDevices);
            // Same scaling as the Documents tab, a factor of 1 with the designer's 96.
            tabPageScanner.Scale(new System.Drawing.SizeF(this.AutoScaleDimensions.Width / 96f, this.AutoScaleDimensions.Height / 96f));

            this.tabControl1.TabPages.Add(tabPageScanner);

            #endregion


            // Runs after both code-built tabs exist because it writes their checkboxes, text boxes
            // and vendor selection.
            InitControls();

            // Applies the same factors to all controls once every tab is in place, then maximises
            // the form.
            if (scaleFactor.widthScaleFactor != 1 || scaleFactor.heightScaleFactor != 1)
            {
                ScaleTools.ApplyResize(this.Controls, scaleFactor.widthScaleFactor, scaleFactor.heightScaleFactor);

                this.WindowState = FormWindowState.Maximized;
            }

            // Printer and weight scale data come from the server on a worker thread, so the dialog
            // shows without waiting. Both loaders change controls only through Invoke. The printer
            // load finishes before the weight scale load starts.
            new System.Threading.Thread(() =>
            {
                LoadAllDataPrinterName();
                LoadAllDataWeightScale();
            }).Start();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Returns the first line of a version file in the application directory. File.OpenText
        /// throws when the file is missing. ReadLine returns null for an empty file, and the
        /// caller's concatenation then adds nothing after the label.
        /// </summary>
        private string GetClientVersion()
        {
            string versionfile = "";
            versionfile = System.IO.Path.Combine(CylaLia.Tools.Utils.GetApplicationDirectory(), "version10.0.txt");
            using (System.IO.StreamReader file = System.IO.File.OpenText(versionfile))
                return file.ReadLine();

        }


        /// <summary>
        /// Shows a centred tooltip with the server info, the company, database and server names
        /// from the company manager, the client version and the connected user. It needs the
        /// configuration file to exist. toolTipShow stops a second tooltip from opening until
        /// ToolTip_Click clears it. The taskbar is shown while the tooltip is up. Centring example:
        /// a form 800 wide and a tooltip 300 wide give x = 400 - 150 = 250.
        /// </summary>
        private void btnServerInfo_Click(object sender, EventArgs e)
        {
            if (!ValidationEmptySettings())
            {
                return;
            }
            if (toolTipShow == false)
            {
                // GetOrCreate returns the connection stored under the name Connection, creating it
                // if none is stored.
                CylaLia.Connection.ServerConnection srvConection = OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<CylaLia.Connection.ServerConnection>("Connection");
                Renvaren.Controls.OutlookControls.ToolTip toolTip = new Renvaren.Controls.OutlookControls.ToolTip();

                var serverInfo = srvConection.GetServerInfo();
                serverInfo.CompanyName = CylaLia.Tools.Common.Tools.CompanyManager.Manager.CompanyName;
                serverInfo.CompanyDB = CylaLia.Tools.Common.Tools.CompanyManager.Manager.DatabaseName;
                serverInfo.ServerName = CylaLia.Tools.Common.Tools.CompanyManager.Manager.ServerName;

                toolTip.ShowTitle = true;
                toolTip.Style = Renvaren.Controls.OutlookControls.ToolTipStyle.Vista;

                toolTip.TitleText = "About CT WMS Client";
                toolTip.TitleHeight = 30;

                if (serverInfo != null)
                {
                    toolTip.Text = serverInfo.ToString();
                }
                toolTip.Text += "Client Version: " + GetClientVersion();

                // The user comes from the root services and is appended only when one is
                // registered.
                CylaLia.Connection.ConnectionUser user = OpenNETCF.IoC.RootWorkItem.Services.Get<CylaLia.Connection.ConnectionUser>();
                if (user != null)
                {
                    toolTip.Text += user.ToString();
                }
                tabPage1.Controls.Add(toolTip);
                toolTip.UpdateSize();
                toolTip.Click += new EventHandler(this.ToolTip_Click);
                CylaLia.Tools.CF.StartBarManager.ShowAndDisableTaskbar();

                this.toolTipShow = true;

                toolTip.Show(new System.Drawing.Point((this.Width / 2) - (toolTip.Width / 2), (this.Height / 2) - (toolTip.Height / 2)));
            }
        }

        /// <summary>
        /// True while the info tooltip is open; btnServerInfo_Click sets it and ToolTip_Click
        /// clears it.
        /// </summary>
        private bool toolTipShow;

        /// <summary>
        /// Attached to each tooltip; clearing the flag lets the next info click open a new tooltip,
        /// and the taskbar is hidden again.
        /// </summary>
        public void ToolTip_Click(System.Object obj, System.EventArgs e)
        {
            this.toolTipShow = false;
            CylaLia.Tools.CF.StartBarManager.HideTaskbar();
        }

        /// <summary>
        /// Keeps the vendor list, device list and decoder button enabled only while scanning is
        /// enabled. SaveSettings also writes the scanner vendor, port and decoders only in that
        /// state.
        /// </summary>
        private void chbScannerType_CheckStateChanged(object sender, EventArgs e)
        {
            acbScannerList.Enabled = chbScannerType.Checked;
            acbScannerDevices.Enabled = chbScannerType.Checked;
            ibtnScannerSettings.Enabled = chbScannerType.Checked;
        }

        /// <summary>
        /// Opens the decoder picker for the selected vendor and keeps the result in
        /// _enabledDecoders; nothing is written to configuration until Save. A decoder starts
        /// ticked when its name occurs in the joined string, or, when nothing is stored, according
        /// to the default the scanner reports. The test is string Contains on the joined text: with
        /// A;B stored, decoders A and B start ticked and C does not.
        /// </summary>
        private void ibtnScannerSettings_Click(object sender, EventArgs e)
        {
            var selectedScanner = acbScannerList.SelectedItem.ToString();


            // For the vendor named in this comparison, a fresh scanner is always created and
            // released by the using block, whether or not one is registered.
            if (selectedScanner.Equals("Motorola", StringComparison.InvariantCultureIgnoreCase))
            {
                using (var s = BarcodeScannerFacade.GetBarcodeScanner(selectedScanner, false))
                {

                    Dictionary<string, bool> decoders = s.SupportedDecoders;

                    var decoderForm = new CylaLia.Controls.Forms.SupportedDecoders();
                    decoderForm.Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                    foreach (var decoder in decoders)
                    {
                        if (!string.IsNullOrEmpty(_enabledDecoders))
                        {
                            decoderForm.Decoders.Add(decoder.Key, _enabledDecoders.Contains(decoder.Key));
                        }
                        else
                        {
                            decoderForm.Decoders.Add(decoder.Key, decoder.Value);
                        }
                    }

                    decoderForm.LoadData();

                    // Only OK replaces the stored list and any other result keeps the previous
                    // string. An OK with nothing ticked stores an empty string, which next time
                    // means scanner defaults.
                    if (decoderForm.ShowDialog() == DialogResult.OK)
                    {
                        List<string> decoderList = decoderForm.SelectedDecoders;
                        _enabledDecoders = string.Join(";", decoderList.ToArray());
                    }

                }
            }
            else
            {
                // The registered scanner (of the saved vendor) is reused when it is the chosen
                // vendor's. A temporary one is created otherwise, and only that temporary one is
                // disposed afterwards.
                BarcodeScanner barcodeScanner = OpenNETCF.IoC.RootWorkItem.Services.Get<BarcodeScanner>();

                bool scannerInitialized = false;

                // A temporary scanner is made when nothing is registered or when the chosen vendor
                // differs from the saved scannerVendor setting, compared ignoring case. For
                // example, with X saved and a scanner registered, picking X queries the registered
                // one and picking Y creates one just for this call.
                if (barcodeScanner == null || !selectedScanner.Equals(new ConfigurationManager().GetAppSetting("scannerVendor"), StringComparison.InvariantCultureIgnoreCase))
                {
                    barcodeScanner = BarcodeScannerFacade.GetBarcodeScanner(selectedScanner, false);
                    scannerInitialized = true;
                }

                Dictionary<string, bool> decoders = barcodeScanner.SupportedDecoders;

                var decoderForm = new CylaLia.Controls.Forms.SupportedDecoders();
                decoderForm.Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                foreach (var decoder in decoders)
                {

                    if (!string.IsNullOrEmpty(_enabledDecoders))
                    {
                        decoderForm.Decoders.Add(decoder.Key, _enabledDecoders.Contains(decoder.Key));
                    }
                    else
                    {
                        decoderForm.Decoders.Add(decoder.Key, decoder.Value);
                    }
                }

                decoderForm.LoadData();

                if (decoderForm.ShowDialog() == DialogResult.OK)
                {
                    List<string> decoderList = decoderForm.SelectedDecoders;
                    _enabledDecoders = string.Join(";", decoderList.ToArray());
                }

                // Only the temporary scanner is disposed; the registered one is left as it is.
                if (scannerInitialized)
                    barcodeScanner.Dispose();

            }
        }

        /// <summary>
        /// Rebuilds the device list each time the vendor changes. None and Keyboard each give a
        /// single placeholder entry and create no scanner. Other vendors get Default followed by
        /// the keys of the scanner's AvailableDevices, using the same reuse-or-temporary rule as
        /// the decoder picker.
        /// </summary>
        private void acbScannerList_SelectedIndexChanged(object sender, EventArgs e)
        {

            this.acbScannerDevices.Items.Clear();
            var selectedScanner = acbScannerList.SelectedItem.ToString();

            if (selectedScanner.Equals("None", StringComparison.InvariantCultureIgnoreCase))
            {
                this.acbScannerDevices.Items.Add("None");
                return;
            }
            if (selectedScanner.Equals("Keyboard", StringComparison.InvariantCultureIgnoreCase))
            {
                this.acbScannerDevices.Items.Add("none");
                return;
            }

            // Device enumeration follows the same rule: reuse the registered scanner when it is
            // the chosen vendor's, and create and dispose one otherwise.
            BarcodeScanner barcodeScanner = OpenNETCF.IoC.RootWorkItem.Services.Get<BarcodeScanner>();

            bool scannerInitialized = false;

            if (barcodeScanner == null || !selectedScanner.Equals(new ConfigurationManager().GetAppSetting("scannerVendor"), StringComparison.InvariantCultureIgnoreCase))
            {
                barcodeScanner = BarcodeScannerFacade.GetBarcodeScanner(selectedScanner, false);
                scannerInitialized = true;
            }

            // Only the keys are listed; SaveSettings stores the device combo's SelectedValue as
            // scannerPort.
            Dictionary<string, string> devices = barcodeScanner.AvailableDevices;

            this.acbScannerDevices.Items.Add("Default");
            foreach (var deviceName in devices)
            {
                this.acbScannerDevices.Items.Add(deviceName.Key);
            }

            if (scannerInitialized)
                barcodeScanner.Dispose();

        }

        /// <summary>
        /// Set by Cancel and by SaveSettings before the form is disposed. The worker-thread loaders
        /// check it before each batch of Invoke calls, and the scan handler checks it before
        /// touching the combo, so they leave the controls of a closing form alone.
        /// </summary>
        private bool _lockLoadTheard;

        /// <summary>
        /// Sets the flag first so the loaders stop touching controls, then closes with Cancel and
        /// hides the taskbar. Nothing is written to configuration, and the scanner service stays
        /// registered.
        /// </summary>
        private void ibtnCancel_Click(object sender, EventArgs e)
        {
            _lockLoadTheard = true;
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Dispose();
            CylaLia.Tools.CF.StartBarManager.HideTaskbar();

        }

        private void ibtnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbServerAddress.Text))
            {
                Renvaren.Controls.MessageBox.MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("URL cannot be empty"));
                return;
            }
            Uri uri = null;
            if (!Uri.TryCreate(tbServerAddress.Text, UriKind.Absolute, out uri))
            {
                Renvaren.Controls.MessageBox.MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Incorrect URL format"));
                return;
            }

            SaveSettings();

            RemoveScannerBarCode();

            Dispose();
            CylaLia.Tools.CF.StartBarManager.HideTaskbar();
        }



        /// <summary>
        /// Writes every setting through ConfigurationManager, passing the device ID from
        /// tbHardwareKey as the third argument of each call. The key strings, including the
        /// spellings with Defualt and DefaulTo, must stay identical to those read in InitControls,
        /// or saved values stop loading. Booleans are written with bool.ToString, giving True or
        /// False, which Boolean.Parse reads back.
        /// </summary>
        private void SaveSettings()
        {

            PelvoTec.ConfigurationManager manager = new ConfigurationManager();
            manager.SetAppSettings("serverAddress", tbServerAddress.Text, tbHardwareKey.Text);
            manager.SetAppSettings("builtinScanner", chbScannerType.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("scale", chbScale.Checked.ToString(), tbHardwareKey.Text);

            manager.SetAppSettings("ShowWarehousesForGRPO", chbShowWhsForGRPO.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("DefualtWhsForGRPO", tbxDefaultWhsForGRPO.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForGoodsReceipt", chbShowWhsForGoodsReceipt.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("DefaultWhsForGoodsReceipt", tbxDefaultWhsForGoodsReceipt.Text, tbHardwareKey.Text);

            manager.SetAppSettings("DefualtWhsForST", tbxDefaultWhsForSTSource.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForST", chbShowWhsForSTSource.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("DefualtWhsForSTDestination", tbxDefaultWhsForSTDestination.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForSTDestination", chbShowWhsForSTDestination.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("DefaulToBinCodeForSTRequestSearch", tbxDefaulToBinCodeForSTRequestSearch.Text, tbHardwareKey.Text);

            manager.SetAppSettings("DefualtWhsForDelivery", tbxDefaultWhsForDelivery.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForDelivery", chbShowWhsForDelivery.Checked.ToString(), tbHardwareKey.Text);

            manager.SetAppSettings("DefualtWhsForGoodsIssue", tbxDefaultWhsForGoodsIssue.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForGoodsIssue", chbShowWhsForGoodsIssue.Checked.ToString(), tbHardwareKey.Text);

            manager.SetAppSettings("ShowWarehousesForProductionReceipt", chbShowWhsForProductionReceipt.Checked.ToString(), tbHardwareKey.Text);
            manager.SetAppSettings("DefaultWhsForProductionReceipt", tbxDefaultWhsForProductionReceipt.Text, tbHardwareKey.Text);
            manager.SetAppSettings("ShowWarehousesForSUPickAndPack", chbShowWhsForSUPickAndPack.Checked.ToString(), tbHardwareKey.Text);

            manager.SetAppSettings("DefaultWhsForPickAndPack", tbxDefaultWhsForPickAndPack.Text, tbHardwareKey.Text);

            manager.SetAppSettings("DefaultWhsForSUPickAndPack", tbxDefaultWhsForSUPickAndPack.Text, tbHardwareKey.Text);

            manager.SetAppSettings("ShowButtonsBorder", chbShowButtonBorder.Checked.ToString(), tbHardwareKey.Text);

            #region MobileAPI
            // Timeouts of 60000 are written only when the key is absent, so a value already in the
            // configuration is never overwritten here.
            if (!manager.ExistsAppSetting("TimeoutGet"))
                manager.SetAppSettings("TimeoutGet", "60000", tbHardwareKey.Text);

            if (!manager.ExistsAppSetting("TimeoutPut"))
                manager.SetAppSettings("TimeoutPut", "60000", tbHardwareKey.Text);

            if (!manager.ExistsAppSetting("TimeoutPost"))
                manager.SetAppSettings("TimeoutPost", "60000", tbHardwareKey.Text);
            #endregion

            // A missing printer selection is stored as an empty string, replacing any previous
            // value.
            if (cbPrinterName.SelectedValue != null)
                manager.SetAppSettings("PrinterName", cbPrinterName.SelectedValue.ToString(), tbHardwareKey.Text);
            else
                manager.SetAppSettings("PrinterName", "", tbHardwareKey.Text);
            // Vendor, port and decoders are written only while scanning is enabled; otherwise the
            // stored values stay as they were. The port is also left unchanged when the device
            // combo has no SelectedValue.
            if (chbScannerType.Checked)
            {
                manager.SetAppSettings("scannerVendor", acbScannerList.SelectedItem.ToString(), tbHardwareKey.Text);
                if (acbScannerDevices.SelectedValue != null)
                    manager.SetAppSettings("scannerPort", acbScannerDevices.SelectedValue.ToString(), tbHardwareKey.Text);

                manager.SetAppSettings("scannerDecoders", _enabledDecoders, tbHardwareKey.Text);
            }

            // Any selected value other than null and -1 goes to the weight scale settings, with
            // the combo text as its name; this includes the 0 placeholder. RefreshManager then
            // runs whether or not an ID was set.
            if (cmbCTWeightScale.SelectedValue != null && !cmbCTWeightScale.SelectedValue.ToString().Equals("-1"))
            {
                CylaLia.Tools.Common.WeightScale.WeightScaleSettings.Manager.SetWeightScaleID(cmbCTWeightScale.SelectedValue.ToString(), cmbCTWeightScale.Text);
            }

            CylaLia.Tools.Common.WeightScale.WeightScaleSettings.Manager.RefreshManager();

            // DialogResult and the flag are set here so that ibtnSave_Click can dispose the form
            // right after.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            _lockLoadTheard = true;
        }

        /// <summary>
        /// Fills the controls from configuration, plus the device ID, the host name and the current
        /// company name. A checkbox changes only when its stored value is non-empty; Boolean.Parse
        /// accepts True or False in any case and throws on anything else. Text boxes take the
        /// stored string as it is.
        /// </summary>
        private void InitControls()
        {
            PelvoTec.ConfigurationManager manager = new ConfigurationManager();

            tbServerAddress.Text = manager.GetAppSetting("serverAddress");
            string locBuiltinScanner = manager.GetAppSetting("builtinScanner");
            if (!string.IsNullOrEmpty(locBuiltinScanner))
                chbScannerType.Checked = Boolean.Parse(locBuiltinScanner);


            // The device ID shown on the Info tab is also the value SaveSettings passes with every
            // setting.
            tbHardwareKey.Text = DeviceInfo.GetDeviceID();
            tbTerminalName.Text = System.Net.Dns.GetHostName();

            var locScannerVendor = manager.GetAppSetting("scannerVendor");

            if (!string.IsNullOrEmpty(locScannerVendor))
            {
                // IndexOf gives -1 for a vendor not in the list. The port below is looked up in
                // the device list, which acbScannerList_SelectedIndexChanged fills, so it is read
                // after the vendor.
                acbScannerList.SelectedIndex = acbScannerList.Items.IndexOf(locScannerVendor);
            }


            var locScannerPort = manager.GetAppSetting("scannerPort");

            if (!string.IsNullOrEmpty(locScannerPort))
            {
                acbScannerDevices.SelectedIndex = acbScannerDevices.Items.IndexOf(locScannerPort);
            }

            // When this is empty, ibtnScannerSettings_Click uses the scanner's own default decoder
            // states.
            _enabledDecoders = manager.GetAppSetting("scannerDecoders");

            var locDefaultWhs = manager.GetAppSetting("ShowWarehousesForGRPO");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForGRPO.Checked = Boolean.Parse(locDefaultWhs);
            }

            tbxDefaultWhsForGRPO.Text = manager.GetAppSetting("DefualtWhsForGRPO");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForGoodsReceipt");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForGoodsReceipt.Checked = Boolean.Parse(locDefaultWhs);
            }

            tbxDefaultWhsForGoodsReceipt.Text = manager.GetAppSetting("DefaultWhsForGoodsReceipt");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForST");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForSTSource.Checked = Boolean.Parse(locDefaultWhs);
            }

            tbxDefaultWhsForSTSource.Text = manager.GetAppSetting("DefualtWhsForST");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForSTDestination");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForSTDestination.Checked = Boolean.Parse(locDefaultWhs);
            }
            tbxDefaultWhsForSTDestination.Text = manager.GetAppSetting("DefualtWhsForSTDestination");

            tbxDefaulToBinCodeForSTRequestSearch.Text = manager.GetAppSetting("DefaulToBinCodeForSTRequestSearch");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForDelivery");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForDelivery.Checked = Boolean.Parse(locDefaultWhs);
            }
            tbxDefaultWhsForDelivery.Text = manager.GetAppSetting("DefualtWhsForDelivery");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForGoodsIssue");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForGoodsIssue.Checked = Boolean.Parse(locDefaultWhs);
            }
            tbxDefaultWhsForGoodsIssue.Text = manager.GetAppSetting("DefualtWhsForGoodsIssue");


            tbxDefaultWhsForPickAndPack.Text = manager.GetAppSetting("DefaultWhsForPickAndPack");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForSUPickAndPack");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForSUPickAndPack.Checked = Boolean.Parse(locDefaultWhs);
            }

            tbxDefaultWhsForSUPickAndPack.Text = manager.GetAppSetting("DefaultWhsForSUPickAndPack");

            locDefaultWhs = manager.GetAppSetting("ShowWarehousesForProductionReceipt");

            if (!string.IsNullOrEmpty(locDefaultWhs))
            {
                chbShowWhsForProductionReceipt.Checked = Boolean.Parse(locDefaultWhs);
            }
            tbxDefaultWhsForProductionReceipt.Text = manager.GetAppSetting("DefaultWhsForProductionReceipt");

            // Same empty-means-keep rule as the checkboxes above; the scale checkbox's
            // CheckStateChanged handler then decides whether the scale combo is enabled.
            string strLocScale = manager.GetAppSetting("scale");
            if (!string.IsNullOrEmpty(strLocScale))
            {
                chbScale.Checked = Boolean.Parse(strLocScale);
            }

            string showButtonsBorder = manager.GetAppSetting("ShowButtonsBorder");
            if (!string.IsNullOrEmpty(showButtonsBorder))
            {
                chbShowButtonBorder.Checked = Boolean.Parse(showButtonsBorder);
            }

            // The company comes from the company manager, not from this form's configuration keys.
            tbxCompanyName.Text = CylaLia.Tools.Common.Tools.CompanyManager.Manager.CompanyName;
        }

        /// <summary>
        /// Shared focus handler for the server address and every Documents-tab text box; it shows
        /// the soft input panel.
        /// </summary>
        private void tbServerAddress_GotFocus(object sender, EventArgs e)
        {
            CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.Manual | CylaLia.Tools.CF.Windows.SIPFlags.Visible);
        }

        /// <summary>
        /// Passes only the Manual flag, dropping Visible, when one of those boxes loses focus.
        /// </summary>
        private void tbServerAddress_LostFocus(object sender, EventArgs e)
        {
            CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.Manual);
        }

        /// <summary>
        /// Removes the barcode scanner from the root work item's services after Save, so the next
        /// PreparingScanner registers, subscribes and starts a newly obtained one.
        /// </summary>
        private void RemoveScannerBarCode()
        {
            OpenNETCF.IoC.RootWorkItem.Services.Remove<BarcodeScanner>();
        }

        /// <summary>
        /// Runs on the worker thread. Without a token it binds an empty list and shows a log-in
        /// prompt. Otherwise it requests api/Printer/getallprintername and expects a JSON object
        /// mapping printer key to name. A non-OK status leaves the list empty and puts an empty key
        /// in printers. Any exception is logged and, unless the flag is set, an empty item is added
        /// and the combo disabled.
        /// </summary>
        private void LoadAllDataPrinterName()
        {
            Dictionary<string, string> printers = new Dictionary<string, string>();
            List<KeyValuePair<string, string>> presentListPrinters = new List<KeyValuePair<string, string>>();

            CylaLia.Connection.ServerConnection con = OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<CylaLia.Connection.ServerConnection>("Connection");
            if (string.IsNullOrEmpty(con.GetToken()))
            {
                cbPrinterName.Invoke(new ThreadStart(() =>
                {
                    cbPrinterName.DataSource = new BindingSource(presentListPrinters, null);
                    cbPrinterName.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Please log in to CylaLia WMS Server");
                }));
                return;
            }
            try
            {
                // An exception from the request or from JSON parsing goes to the outer catch.
                var response = con.Get("api/Printer/getallprintername");
                if (response.StatusCode == CylaLia.Connection.ConnectionResultCode.Ok)
                {
                    printers = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(response.ResponseContent);

                    foreach (var prt in printers)
                    {
                        var present = new KeyValuePair<string, string>(prt.Key, prt.Value);
                        presentListPrinters.Add(present);
                    }
                }
                else
                {
                    // This empty key marks a failed request for the selection rules below.
                    printers[""] = "";
                }

                string selectedPritnerName = "";
                ConfigurationManager manager = new ConfigurationManager();
                selectedPritnerName = manager.GetAppSetting("PrinterName");


                // The flag is checked once, before the whole batch of Invoke calls.
                if (!_lockLoadTheard)
                {
                    try
                    {
                        cbPrinterName.Invoke(new ThreadStart(() =>
                        {
                            cbPrinterName.DataSource = new BindingSource(presentListPrinters, null);
                        }));
                        cbPrinterName.Invoke(new ThreadStart(() =>
                        {
                            cbPrinterName.DisplayMember = "Value";
                        }));
                        cbPrinterName.Invoke(new ThreadStart(() =>
                        {
                            cbPrinterName.ValueMember = "Key";
                        }));

                        // The combo is enabled only with two or more printers; the designer
                        // creates it disabled.
                        if (printers.Count > 1)
                        {
                            cbPrinterName.Invoke(new ThreadStart(() =>
                            {
                                cbPrinterName.Enabled = true;
                            }));
                        }

                        // Selection rules, in order: the saved printer if the server still lists
                        // it; the key 0 when it is the only entry; a prompt when at least one
                        // printer exists and there is no empty key; otherwise Not available. A
                        // failed request leaves printers holding just the empty key, so the last
                        // rule applies. A reply with one printer keyed 0 selects it without
                        // enabling the combo.
                        if (!string.IsNullOrEmpty(selectedPritnerName) && printers.ContainsKey(selectedPritnerName))
                            cbPrinterName.Invoke(new ThreadStart(() =>
                            {
                                cbPrinterName.SelectedValue = selectedPritnerName;
                            }));
                        else if (printers.Count == 1 && printers.ContainsKey("0"))
                            cbPrinterName.Invoke(new ThreadStart(() =>
                            {
                                cbPrinterName.SelectedValue = "0";
                            }));
                        else if (printers.Count > 0 && !printers.ContainsKey(""))
                            cbPrinterName.Invoke(new ThreadStart(() =>
                            {
                                cbPrinterName.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Select Printer name");
                            }));
                        else
                            cbPrinterName.Invoke(new ThreadStart(() =>
                            {
                                cbPrinterName.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Not available");
                            }));

                        // Focus moves to Save once the list is in place.
                        ibtnSave.Invoke(new ThreadStart(() =>
                        {
                            ibtnSave.Focus();
                        }));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Load Printer" + ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Load Printer" + ex.Message, ex);
                try
                {
                    if (!_lockLoadTheard)
                    {
                        cbPrinterName.Invoke(new ThreadStart(() =>
                        {
                            cbPrinterName.ComboBox.Items.Add("");
                        }));

                        cbPrinterName.Invoke(new ThreadStart(() =>
                        {
                            cbPrinterName.Enabled = false;
                        }));
                    }
                }
                catch(Exception xx)
                {
                    log.Error("Load Printer" + xx.Message, xx);
                }
            }
        }



        /// <summary>
        /// Enables the weight scale combo only when the checkbox is ticked and its binding holds
        /// more than one entry, that is, at least one scale besides the placeholder; unticking
        /// disables it. The as-cast reads the BindingSource that both loader paths assign.
        /// </summary>
        private void chbScale_CheckStateChanged(object sender, EventArgs e)
        {
            if (chbScale.Checked && cmbCTWeightScale.DataSource != null && (cmbCTWeightScale.DataSource as BindingSource).Count > 1)
            {
                cmbCTWeightScale.Enabled = true;
            }
            else
            {
                cmbCTWeightScale.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread after the printer load. Without a token it binds an empty list
        /// with a log-in prompt. Otherwise it refreshes both weight scale managers, reads the
        /// stored scale ID, and builds a list whose first entry maps key 0 to a placeholder. On an
        /// exception it logs, and unless the flag is set, adds an empty item and disables the
        /// combo. The finally block then focuses Save whether the try succeeded or failed, as long
        /// as the flag is clear.
        /// </summary>
        private void LoadAllDataWeightScale()
        {
            List<KeyValuePair<string, string>> presentListWeight = new List<KeyValuePair<string, string>>();

            CylaLia.Connection.ServerConnection con = OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<CylaLia.Connection.ServerConnection>("Connection");
            if (string.IsNullOrEmpty(con.GetToken()))
            {
                cmbCTWeightScale.Invoke(new ThreadStart(() =>
                {
                    cmbCTWeightScale.DataSource = new BindingSource(presentListWeight, null);
                    cmbCTWeightScale.Text = CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Please log in to CylaLia WMS Server");
                }));
                return;
            }
            try
            {
                WeightScaleSettings.Manager.RefreshManager();
                WeightScaleManager.Manager.RefreshManager();

               

                var selectedWeightID = WeightScaleSettings.Manager.WeightScaleId;

                List<KeyValuePair<string, string>> listWeightScale = PreparingDataForCmbWeightScale();

                // The placeholder reads Not available when there are no devices and Select Weight
                // Scale otherwise; either way key 0 comes first. With two devices the bound list
                // has three entries.
                if (listWeightScale.Count == 0)
                    presentListWeight.Add(new KeyValuePair<string, string>("0", "Not available"));
                else
                    presentListWeight.Add(new KeyValuePair<string, string>("0", "Select Weight Scale"));

                presentListWeight.AddRange(listWeightScale);

                if (!_lockLoadTheard)
                {
                    try
                    {
                        bool scaleEnabled = false;
                        // Control.Invoke runs the delegate on the UI thread and waits for it, so
                        // scaleEnabled holds the checkbox state before it is tested below.
                        chbScale.Invoke(new ThreadStart(() =>
                        {
                            scaleEnabled = chbScale.Checked;
                        }));
                        cmbCTWeightScale.Invoke(new ThreadStart(() =>
                        {
                            cmbCTWeightScale.DataSource = new BindingSource(presentListWeight, null);
                        }));
                        // The placeholder is selected first. The stored ID is then assigned only
                        // when a device key matches it ignoring case, e.g. stored a7 against a
                        // device A7; an unknown ID leaves the placeholder selected.
                        cmbCTWeightScale.Invoke(new ThreadStart(() =>
                        {
                            cmbCTWeightScale.SelectedValue = "0";
                        }));
                        
                      

                        if (!string.IsNullOrEmpty(selectedWeightID))
                        {
                            // po wczytaniu danych okazuje się że nie istnieje taki sam identyfikator sprawdzamy to
                            if (listWeightScale.Exists(prp => prp.Key.Equals(selectedWeightID, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                cmbCTWeightScale.Invoke(new ThreadStart(() =>
                                {
                                    cmbCTWeightScale.SelectedValue = selectedWeightID;
                                }));
                            }
                        }


                        // Enables the combo only when at least one real scale exists and the scale
                        // checkbox was ticked; otherwise its enabled state is left as it was.
                        if (presentListWeight.Count > 1)
                        {
                            if (scaleEnabled)
                            {
                                cmbCTWeightScale.Invoke(new ThreadStart(() =>
                                {
                                    cmbCTWeightScale.Enabled = true;
                                }));
                            }
                        }
                       
                    }
                    catch (Exception ex)
                    {
                        log.Error("Load Weight" + ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Load Weight", ex);
                try
                {
                    if (!_lockLoadTheard)
                    {
                        cmbCTWeightScale.Invoke(new ThreadStart(() =>
                        {
                            cmbCTWeightScale.ComboBox.Items.Add("");
                        }));

                        cmbCTWeightScale.Invoke(new ThreadStart(() =>
                        {
                            cmbCTWeightScale.Enabled = false;
                        }));
                    }
                }
                catch (Exception cx)
                {
                    log.Error("Load Weight", cx);
                    
                }
            }
            finally 
            {

                try
                {
                    if (!_lockLoadTheard)
                    {
                        ibtnSave.Invoke(new ThreadStart(() =>
                        {
                            ibtnSave.Focus();
                        }));
                    }
                }
                catch (Exception fx)
                {
                    log.Error("Load Weight", fx);
                }
            
            }

        }


        /// <summary>
        /// Turns each device from the weight scale service into an ID-to-name pair, in the order
        /// the service returns them. An empty device list gives an empty result, which the caller
        /// reports as Not available.
        /// </summary>
        private List<KeyValuePair<string, string>> PreparingDataForCmbWeightScale()
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            foreach (CylaLia.Gateway.Plugin.Interfaces.Models.Weight.WeightDefinition weightDevice in WeightScaleManager.Manager.WeightScaleService.GetDevices())
            {
                result.Add(new KeyValuePair<string, string>(weightDevice.ID, weightDevice.Name));
            }

            return result;
        }

        /// <summary>
        /// Opens the company picker only when company choice is enabled. The handler detaches
        /// itself first, and the box is made read-only, so clicks processed by DoEvents while the
        /// picker is pending do not re-enter. The picker runs only if the configuration file exists
        /// and the multi-tenant credential check passes; the box then shows the company name the
        /// manager now holds. The handler and the editable state are restored at the end, even when
        /// a check fails.
        /// </summary>
        private void tbxCompanyName_Click(object sender, EventArgs e)
        {
            if (_enableChooseCompany)
            {
                //odpinamy event
                tbxCompanyName.Click -= tbxCompanyName_Click;

                if (ValidationEmptySettings())
                {
                    tbxCompanyName.ReadOnly = true;
                    ibtnSave.Focus();
                    System.Windows.Forms.Application.DoEvents();
                    if (ValidationMultiTenantEmptyCredentials())
                    {
                        CylaLia.Controls.Tools.CompanyTools companyTool = new CylaLia.Controls.Tools.CompanyTools();
                        companyTool.ShowSelectionCompanyForm(_userNameWMS, _passwordWMS);
                        tbxCompanyName.Text = CylaLia.Tools.Common.Tools.CompanyManager.Manager.CompanyName;
                    }

                }
                //spinamy event
                tbxCompanyName.Click += tbxCompanyName_Click;
                tbxCompanyName.ReadOnly = false;
            }
        }

        /// <summary>
        /// KeyPreview lets these shortcuts reach the form from any control. Ctrl+Tab moves to the
        /// next visible tab and wraps round: with General, Info, Documents and Scanner at 0 to 3
        /// and Info hidden, from 0 it tests 1, skips it and selects 2; from 3 it wraps to 0. If the
        /// current page is visible, the loop stops there at the latest, since an offset equal to
        /// the page count maps back to it. Ctrl+Enter focuses the first control of the selected
        /// page, in the order the controls were added.
        /// </summary>
        private void SettingsForm2_KeyUp(object sender, KeyEventArgs e)
        {
            //CTRL + TAB ZMIANA TABA
            if (e.Control && (e.KeyCode == Keys.Tab))
            {
                int activePageNum = 1;
                while (true)
                {

                    if (tabControl1.TabPages[(tabControl1.SelectedIndex + activePageNum) % tabControl1.TabPages.Count].Visible)
                    {
                        tabControl1.SelectedIndex = (tabControl1.SelectedIndex + activePageNum) % tabControl1.TabPages.Count;
                        break;
                    }
                    else
                    {
                        activePageNum = activePageNum + 1;
                    }
                }


            }

            //CTRL + ENTER ZMIANA FOCUSA Z TABCONTROLA NA INNY KONTROLE
            if (e.Control && (e.KeyCode == Keys.Enter))
            {
                tabControl1.TabPages[tabControl1.SelectedIndex].Controls[0].Focus();
            }
        }

        /// <summary>
        /// Renumbers TabIndex to follow the order of the page's Controls collection, then focuses
        /// the first control; a page with no controls makes Controls[0] throw.
        /// </summary>
        private void ChangeTabIndeksOnTabPage(Renvaren.Controls.CommonControls.TabPage tPage)
        {
            for (int i = 0; i < tPage.Controls.Count; i++)
            {
                tPage.Controls[i].TabIndex = i;
            }
            //przenoszenie fokusa na pierwszy kontroler:
            tPage.Controls[0].Focus();
        }

        /// <summary>
        /// Returns false, after showing a message, only when a credential is missing and the server
        /// connection reports multi-tenancy. When both credentials are present the server is not
        /// asked.
        /// </summary>
        private bool ValidationMultiTenantEmptyCredentials()
        {
            //sprawdzenie czy nie jest aktywowane multitenatn jeżeli jest to wymaga podania użytkownik [B1] i password[btnAssignCompany]
            if (string.IsNullOrEmpty(_userNameWMS) || string.IsNullOrEmpty(_passwordWMS))
            {
                if (OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<CylaLia.Connection.ServerConnection>("Connection").GetIsMultiTenant())
                {
                    MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("You are using SAP Multi Tenant, please enter your login and password before selecting the database"));
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Treats the settings as present when the file at ConfigReader's ConfigPath exists.
        /// Otherwise it shows a message and returns false, which stops both the info tooltip and
        /// the company picker.
        /// </summary>
        private bool ValidationEmptySettings()
        {
            CylaLia.Tools.Config.ConfigReader config = new CylaLia.Tools.Config.ConfigReader();

            if (!System.IO.File.Exists(config.ConfigPath))
            {
                MessageBoxEx.Show(CylaLia.Tools.CF.Translator.CurrentTranslator.Translate("Configuration file not found. Please use settings window."));
                return false;
            }
            return true;


        }

        /// <summary>
        /// Runs both loaders one after the other on the calling thread; each loader still sends its
        /// control updates through Invoke.
        /// </summary>
        private void LoadAllData()
        { 
            LoadAllDataPrinterName();
            LoadAllDataWeightScale();
        }
    }
}
