/*
 * Starts the handheld client. Main hides the taskbar, makes sure a server address is configured,
 * starts a background queue service and asks for a master login. It then downloads the application
 * description and stores it in RootWorkItem before starting the shell. Two handlers hooked up in
 * Main later re-login a user or reload the description and main form, and they share Main's
 * connection and result locals. The finally block, the login-cancel path and the
 * unhandled-exception handler all share the same scanner cleanup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using CylaLia.Connection;
using CylaLia.Controls.Forms;
using CylaLia.NewWebAPI;
using CylaLia.Scanner;
using CylaLia.Tools.Desktop;
using Newtonsoft.Json;
using NLog;
using NewWebAPIClients.Actions;
using Newtonsoft.Json.Converters;
using OpenNETCF.IoC;
using OpenNETCF.IoC.UI;
using PelvoTec;
using Renvaren.Controls.MessageBox;

namespace CylaLia.CF.Client
{
    /// <summary>
    /// Keys for values in app.config; of these, this file reads only ServerAddressKey.
    /// </summary>
    public class Consts
    {
        public const string ServerAddressKey = "serverAddress";
        public const string BuiltInScannerKey = "builtinScanner";
        public const string ScaleComPort = "scaleComPort";
        public const string ScaleBaundRate = "scaleBaundRate";
        public const string ScaleParity = "scaleParity";
        public const string ScaleStopBits = "scaleStopBits";
        public const string ScaleDataBits = "scaleDataBits";
        public const string PrinterAddress = "printerAddress";
        public const string ScaleType = "scaleType";
        public const string UILanguage = "uiLanguage";
        public const string DefaultLplWhs = "defaultLplWhs";
        public const string DefaultContainersWhs = "defaultContainersWhs";
        public const string ScaleConnected = "scale";
        public const string ScannerPort = "scannerPort";
        public const string PdcPath = "pdcPath";
    }

    /// <summary>
    /// MainForm is the shell; the ActionsService registered in AddServices is the one MainForm's
    /// image buttons fetch from RootWorkItem.Services.
    /// </summary>
    public class Program : SmartClientApplication<MainForm>
    {
        [MTAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // As on the device, an exception in an event handler leaves Application.Run and is
            // reported by the catch blocks below; Mono's message loop would end the program silently.
            Application.ThreadException += (sender, e) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.Exception).Throw();


            var logger = LogManager.GetLogger("CF");

            try
            {
                

                // ReleaseBeforeClose shows the taskbar again from the finally block, which runs on
                // every return or exception in this try, including the early returns below.
                Tools.CF.StartBarManager.HideTaskbar();
                
                System.Net.ServicePointManager.CertificatePolicy = new ValidCertificatePolicy();
                var config = new PelvoTec.ConfigurationManager("app.config");
                // A missing key and an empty value are treated alike: both send the user to the
                // configuration tool.
                if (!config.ExistsAppSetting(Consts.ServerAddressKey) || string.IsNullOrEmpty(config.GetAppSetting(Consts.ServerAddressKey)))
                {
                    string configToolPath = System.IO.Path.Combine(BrileRia.Utils.GetApplicationDirectory(),
                                                                   "CylaLia.Configuration.Tool.exe");
                    if (System.IO.File.Exists(configToolPath))
                    {
                        var process = new System.Diagnostics.Process();
                        // The tool gets the argument "NOSTART", and Main waits for it to exit,
                        // then builds a new ConfigurationManager so the settings are read from the
                        // file again.
                        var startInfo = new System.Diagnostics.ProcessStartInfo(configToolPath, "NOSTART");
                        process.StartInfo = startInfo;
                        process.Start();
                        process.WaitForExit();
                        config = new PelvoTec.ConfigurationManager("app.config");

                        // If the address is still empty, Main shows an error and returns, and the
                        // finally block still restores the taskbar.
                        if (string.IsNullOrEmpty(config.GetAppSetting(Consts.ServerAddressKey)))
                        {
                            MessageBoxEx.Show("Plik konfiguracyjny jest nieprawidłowy. Aplikacja zostanie zamknięta.", "Błąd", MessageBoxButtons.OK,
                                          MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return;
                        }
                    }
                    else
                    {
                        // Without the tool there is no way to fill in the address, so Main shows
                        // an error and ends.
                        MessageBoxEx.Show("Nie znaleziono narzędzia do konfiguracji. Proszę ręcznie dodać plik konfiguracyjny i ponownie uruchomić aplikację.", "Błąd", MessageBoxButtons.OK,
                                          MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }

               
                // The queue service starts on its own thread so login does not wait for it.
                // IsBackground lets the process end without joining it, and its exceptions are
                // only logged.
                var thr = new Thread(()=>
                    {
                        try
                        {
                            var msmqService = new Tools.CF.MSMQ.MSMQService();
                            msmqService.Start();
                        }catch(Exception ex)
                        {
                            logger.Error(ex);
                        }
                        
                    }){IsBackground=true};
                thr.Start();

                using (LoginForm masterLF = new LoginForm())
                {
                    masterLF.FormType = LoginFormType.Master;
                    // Any result other than OK ends Main through the finally block.
                    if(masterLF.ShowDialog() != DialogResult.OK)
                        return;
                }
                Cursor.Current = Cursors.WaitCursor;
                // Lets the wait cursor paint before the blocking server request below.
                Application.DoEvents();

                string addr = config.GetAppSetting(Consts.ServerAddressKey);
                // A malformed address throws here and is reported by the general catch.
                Uri baseUri = new Uri(addr);
                Uri appDescriptionUri = new Uri(baseUri, "api/Initializations?height=323&width=240");
                ServerConnection _serverConnection =
                    RootWorkItem.Items.GetOrCreate<ServerConnection>("Connection");
                
                // Goes through the ServerConnection registered under "Connection", the same
                // instance MainForm uses to download images; the query asks for a 240 by 323
                // layout.
                ConnectionResult resp = _serverConnection.Get("api/Initializations?height=323&width=240");
                string json = resp.ResponseContent;

                var apps = JsonConvert.DeserializeObject<WebAPI.Model.UI.AppDescription.CT_Application[]>(json);
                // Only the first description is used; an empty array throws here and lands in the
                // general catch.
                var ctApp = apps[0];
                // The timeout comes from the downloaded description, so later requests on this
                // shared connection use the server's value.
                _serverConnection.SetTimeOut(ctApp.ClientTimeOutSecond);
                // Removes any description already stored under Constants.AppDescription, so that
                // key holds only the one just fetched, which MainForm.initUI reads when the form
                // loads.
                CleanAppDescription();
                RootWorkItem.Items.Add(ctApp, Constants.AppDescription);
                Tools.CF.Translator.ResetTranslator();
                // Re-login handler: it records server, database and user before showing a single
                // login. After the login it calls DoEventLoginFormLoad only if the user name,
                // server or database changed.
                Tools.Desktop.ExceptionManager.ExceptionManager.Manager.LoginFormLoadAgainEvent += () =>
                                                                                                       {
                                                                                                           using (LoginForm loginForm = new LoginForm())
                                                                                                           {
                                                                                                               string surrentServerName = Tools.Common.Tools.CompanyManager.Manager.ServerName;
                                                                                                               string surrentDataBaseName = Tools.Common.Tools.CompanyManager.Manager.DatabaseName;
                                                                                                               var currentConnectionUser = RootWorkItem.Services.Get<ConnectionUser>();

                                                                                                               loginForm.FormType = LoginFormType.Single;
                                                                                                               DialogResult loginResult = DialogResult.OK;
                    
                                                                                                               loginResult = loginForm.ShowDialog();

                                                                                                               // Process.Kill skips Main's finally block, so
                                                                                                               // ReleaseBeforeClose runs here first to free the
                                                                                                               // scanner and show the taskbar.
                                                                                                               if(loginResult == DialogResult.Cancel)
                                                                                                               {
                                                                                                                   ReleaseBeforeClose();
                                                                                                                  var process= System.Diagnostics.Process.GetCurrentProcess();
                                                                                                                  process.Kill();
                                                                                                               }
                                                                                                               string newServerName = Tools.Common.Tools.CompanyManager.Manager.ServerName;
                                                                                                               string newDataBaseName = Tools.Common.Tools.CompanyManager.Manager.DatabaseName;
                                                                                                               var newConnectionUser = RootWorkItem.Services.Get<ConnectionUser>();

                                                                                                               // If either user is null, no comparison is made and
                                                                                                               // nothing reloads.
                                                                                                               if(currentConnectionUser != null && newConnectionUser!=null)
                                                                                                               {
                                                                                                                   if(currentConnectionUser.UserNameWMS != newConnectionUser.UserNameWMS || surrentServerName!=newServerName || surrentDataBaseName!=newDataBaseName)
                                                                                                                   {
                                                                                                                       Tools.Desktop.ReloadMainForm.Manager.DoEventLoginFormLoad();
                                                                                                                   }
                                                                                                               }
                                                                                                           }
                                                                                                       };

                // Reload handler: the lambda captures Main's resp, json, apps and ctApp locals and
                // overwrites them. It reloads client settings, fetches a new description, rebuilds
                // the main form and resets the scanner and workflows.
                Tools.Desktop.ReloadMainForm.Manager.ReloadMainFormEvent += () =>
                    {
                        var settings = RootWorkItem.Services.Get<WMSSettings>();
                        settings.LoadSettingOnClient();
                        // This request asks for a 400 by 500 layout, not the 240 by 323 one used
                        // at startup.
                        resp = _serverConnection.Get("api/Initializations?width=400&height=500");
                        json = resp.ResponseContent;

                        apps = JsonConvert.DeserializeObject<WebAPI.Model.UI.AppDescription.CT_Application[]>(json);
                        ctApp = apps[0];
                        // The old description is replaced before Reload runs, because
                        // MainForm.initUI reads it back from Constants.AppDescription.
                        var app = RootWorkItem.Items.Get(Constants.AppDescription);
                        RootWorkItem.Items.Remove(app);
                        RootWorkItem.Items.Add(ctApp, Constants.AppDescription);
                        Workspace workspace = RootWorkItem.Workspaces.Get<Workspace>(NewWebAPI.Constants.MainWorkspace);
                        // The active smart part sits in the DeckWorkspace that MainForm adds to
                        // its own controls, so Parent.Parent is the form. Reload rebuilds the UI
                        // from the new description without downloading images again.
                        ISmartPart myActiveSmartpart = workspace.ActiveSmartPart;
                        (myActiveSmartpart.Parent.Parent as MainForm).Reload();
                        // After the rebuild, the scanner is stopped and unregistered, and
                        // WorkflowsService is replaced by a new instance before the stored
                        // workflows are cleared.
                        var scaner = RootWorkItem.Services.Get<BarcodeScanner>();
                        if (scaner != null)
                        {
                            scaner.Stop();
                            scaner.Terminate();
                            RootWorkItem.Services.Remove<BarcodeScanner>();
                        }
                        RootWorkItem.Services.Remove<WorkflowsService>();
                        RootWorkItem.Services.GetOrAdd<WorkflowsService>();

                        WorkflowManager.ClearWorkFlows();
                    };

                // Runs the shell; exceptions that escape it are handled by the catch blocks below.
                new Program().Start();
            }
            catch (System.Net.WebException ex)
            {
                // A WebException shows its own message; a TimeoutException shows a fixed timeout
                // text; anything else is logged and its message shown.
                MessageBoxEx.Show(ex.Message, "Error",MessageBoxButtons.OK,
                                     MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
                logger.Error(ex);
                
            }
            catch(System.TimeoutException ex)
            {
                logger.Error(ex);
                MessageBoxEx.Show("Upłynął czas połączenia", "Error", MessageBoxButtons.OK,
                                   MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBoxEx.Show(ex.Message, "Error", MessageBoxButtons.OK,
                                     MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Runs after a normal end, an early return or a caught exception: the scale is
                // disconnected first, then the scanner and taskbar are released.
                Tools.Common.WeightScale.WeightScaleManager.Manager.Disconnect();
                ReleaseBeforeClose();
                
            }
        }

        /// <summary>
        /// Stops, terminates and unregisters the barcode scanner when one is registered, then shows
        /// the taskbar hidden at startup; with no scanner, only the taskbar step runs.
        /// </summary>
        private static void ReleaseBeforeClose()
        {
            var scaner = RootWorkItem.Services.Get<BarcodeScanner>();
            if(scaner!=null)
            {
                scaner.Stop();
                scaner.Terminate();
                RootWorkItem.Services.Remove<BarcodeScanner>();
            }
            Tools.CF.StartBarManager.ShowTaskbar();
        }

        /// <summary>
        /// Logs the exception and frees the scanner the same way ReleaseBeforeClose does, but
        /// leaves the taskbar and scale as they are.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
             var logger = LogManager.GetLogger("CF");
             if (e.ExceptionObject != null)
             {
                 logger.Error(e.ExceptionObject);
             }
             var scaner = RootWorkItem.Services.Get<BarcodeScanner>();
             if (scaner != null)
             {
                 scaner.Stop();
                 scaner.Terminate();
                 RootWorkItem.Services.Remove<BarcodeScanner>();
             }
        }

        private static void CleanAppDescription()
        {
            var app = RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.AppDescription.CT_Application>(Constants.AppDescription);
            // With no description stored yet, nothing is removed.
            if (app != null)
                RootWorkItem.Items.Remove(app);
        }

        public override void AddServices()
        {
            // The base services are added first, then ActionsService.
            base.AddServices();
            RootWorkItem.Services.AddNew<ActionsService>();
        }

        private class ValidCertificatePolicy : System.Net.ICertificatePolicy
        {
            public bool CheckValidationResult(System.Net.ServicePoint srvPoint,
                                              System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                              System.Net.WebRequest request, int certificateProblem)
            {
                // A certificate passes only when the platform reports problem code 0; any nonzero
                // code rejects it.
                return certificateProblem == 0;
            }
        }

        protected override void AfterShellCreated()
        {
            base.AfterShellCreated();
           
        }
    }
}
