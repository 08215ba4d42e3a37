using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CylaLia.Connection;
using CylaLia.NewWebAPI;
using CylaLia.WebAPI.Client.Actions;
using CylaLia.WebAPI.Client.Presenters;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using Microsoft.WindowsCE.Forms;
using NewWebAPIClients;
using NewWebAPIClients.Actions;
using NewWebAPIClients.Factory;
using NewWebAPIClients.Presenters;
using Newtonsoft.Json;
using OpenNETCF.IoC;
using OpenNETCF.IoC.UI;
using SmartPart = OpenNETCF.IoC.UI.SmartPart;
using Renvaren.Controls.OutlookControls;


namespace CylaLia.CF.Client
{
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            // At the screen's corner, where the device shows it, not where a desktop cascades windows.
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

        public MainForm()
        {
            InitializeComponent();
        }

        public void Reload()
        {
            initUI(false);
        }

        private void initUI(bool firstLoad)
        {
            RootWorkItem.Services.Remove<WebAPI.Client.Actions.KeyboardShortcutService>();
            RootWorkItem.Services.AddNew<WebAPI.Client.Actions.KeyboardShortcutService>();
            var ctApp = RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>(Constants.AppDescription);
            var mainForm = ctApp.Forms.First(fr => fr.Startup);
            Text = mainForm.Title;
            if (SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                WindowState = FormWindowState.Maximized;
            }

            ctApp.WidthFactor = (double)Screen.PrimaryScreen.Bounds.Width / (double)mainForm.Width;
            ctApp.HeightFactor = (double)Screen.PrimaryScreen.Bounds.Height / (double)mainForm.Height;

            Size = new Size((int)(mainForm.Width * ctApp.WidthFactor), (int)(mainForm.Height * ctApp.HeightFactor));
            AutoScroll = false;
            DeckWorkspace deckWorkspace = new DeckWorkspace();
            deckWorkspace.Size = Size;
            var wrkspce = RootWorkItem.Workspaces.Get(Constants.MainWorkspace);
            if (wrkspce != null)
            {
                RootWorkItem.Workspaces.Remove(wrkspce);
                // A reload's workspace takes the place of the one before, not a place behind it.
                Controls.Remove(wrkspce);
            }
            RootWorkItem.Workspaces.Add(deckWorkspace, Constants.MainWorkspace);
            Controls.Add(deckWorkspace);
            string assemblyLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string imagesFolder = System.IO.Path.Combine(assemblyLocation, "Images");
            if (!System.IO.Directory.Exists(imagesFolder))
                System.IO.Directory.CreateDirectory(imagesFolder);
            if (firstLoad)
            {
                foreach (var img in ctApp.Initialization.Images)
                {
                    string imageName = System.IO.Path.GetFileName(img.Title);
                    if (imageName != img.Title || imageName == "." || imageName == "..")
                        continue;
                    string imageFile = System.IO.Path.Combine(imagesFolder, imageName);
                    if (!System.IO.File.Exists(imageFile))
                    {
                        ServerConnection _serverConnection = RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
                        string fileBase64=_serverConnection.Get("", string.Format("api/Resources/Images/png/{0}",System.IO.Path.GetFileNameWithoutExtension(img.Title)));
                        if(!string.IsNullOrEmpty(fileBase64))
                        {
                            var bytes = Convert.FromBase64String(fileBase64.Trim('"'));
                            using (var savedFile = System.IO.File.Create(imageFile))
                            {
                                using (System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(savedFile))
                                    binWriter.Write(bytes);
                            }
                        }
                    }
                }

               
            }
            WebAPI.Client.Actions.KeyboardShortcutService keyboardshortcutService = RootWorkItem.Services.Get<WebAPI.Client.Actions.KeyboardShortcutService>();
            var startPart = new SmartPart();
            startPart.Name = "WMSStart";
            startPart.BackColor = Color.White;
            foreach (var item in mainForm.Items)
            {
                var control = ControlFactory.CreateControl(item, null);
                if (!string.IsNullOrEmpty(item.Specyfic.KeyBinding))
                {
                    System.Windows.Forms.Keys key = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), item.Specyfic.KeyBinding, true);
                    keyboardshortcutService.RegisterShortcut((int)key, startPart.Name, item.Uid);
                }

                if (control is ImageButton)
                {
                    control.Click += (sender, e) =>
                                          {
                                              var actionService = RootWorkItem.Services.Get<ActionsService>();
                                              var itmToHandleEvents = mainForm.Items.First(itm=>itm.Uid==((sender as Control).Name));
                                              foreach (var action in itmToHandleEvents.Specyfic.Actions)
                                              {
                                                  var cloned = action.Clone() as ActionDescription;
                                                  PresenterTools.ProcessActionParameters(this, cloned);
                                                  actionService.HandleAction(cloned);
                                              }

                                          };
                }
                startPart.Controls.Add(control);
            }
            deckWorkspace.Show(startPart);

        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            initUI(true);
            KeyUp += new KeyEventHandler(MainForm_KeyUp);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            WebAPI.Client.Actions.KeyboardShortcutService keyShortCutService = RootWorkItem.Services.Get<WebAPI.Client.Actions.KeyboardShortcutService>();
            e.Handled= keyShortCutService.HandleShourtcut((int)e.KeyCode);
        }
    }
}
