/*
 * Dispatches user actions described by ActionDescription objects: remote actions fetch a workflow
 * through WorkflowManager and start it, while local actions with dot-separated urls drive the quit
 * and log-out menu, settings, PDC switching, a timer history list and photo capture.
 * ProcessWorkflow registers a workflow and its presenter in RootWorkItem before WorkflowsService
 * starts it. TakePhoto gets an image from the camera or a file picker, hands it to HttpUploadFile
 * for a multipart POST, and writes the server's reply into the current workflow's bound object.
 * HandleBusinessItem sends an action to the server and reports failures as a Status rather than
 * throwing.
 */
using CylaLia.Connection;
using CylaLia.Controls;
using CylaLia.Controls.Datasources;
using CylaLia.Controls.Forms;
using CylaLia.Tools.CF;
using CylaLia.WebAPI.Client.Model;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.WebAPI.Model.UI.Workflows;
using Microsoft.WindowsCE.Forms;

using Microsoft.WindowsMobile.Status;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NewWebAPIClients.Presenters;
using OpenNETCF.IoC;
using Renvaren.Controls.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Forms;
using NLog;
using CylaLia.Tools.Common.PopUpTimer;
using CylaLia.WebAPI.Client;
using System.Linq;
using MenuItem = Renvaren.Controls.MessageBox.MenuItem;

namespace NewWebAPIClients.Actions
{
    /// <summary>
    /// Holds no fields; every method reads and writes shared state through RootWorkItem services
    /// and items, so the order in which those are registered matters to each caller.
    /// </summary>
    public class ActionsService
    {
        /// <summary>
        /// Chooses a branch by action.Type, compared without regard to case; a type other than
        /// "remote" or "local" falls through both checks and does nothing.
        /// </summary>
        public void HandleAction(ActionDescription action)
        {
            ServerConnection connection = RootWorkItem.Services.GetOrCreate<ServerConnection>();
            if (action.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    
                    // The workflow fetch is timed, tagged with "WorkflowLoad" and the action url,
                    // and the time is logged right after GetWorkflow returns.
                    CylaLia.Tools.Common.Tools.TimeWatcher timeW = new CylaLia.Tools.Common.Tools.TimeWatcher();
                    timeW.AddParameters("WorkflowLoad");
                    timeW.AddParameters(action.Url);
                    Workflow workflow = WorkflowManager.GetWorkflow(action);
                    timeW.LogTime();
                    // A null workflow with StatusErrorMessage set ends the action without a second
                    // message box here, and the flag is cleared so the next call starts fresh.
                    if(workflow == null && WorkflowManager.StatusErrorMessage )
                    {
                        WorkflowManager.StatusErrorMessage = false;
                        return;
                    }
                    // A workflow with no Uid is treated like a missing one, because
                    // ProcessWorkflow keys everything on Uid and would fail on null.
                    if (workflow == null || string.IsNullOrEmpty(workflow.Uid))
                    {
                        MessageBoxEx.Show("Error when getting item workflow", "Error");
                        return;
                    }
                    ProcessWorkflow(workflow);

                }
                catch (WebException webException)
                {
                    try
                    {
                        // response was not OK
                        string msg = webException.Message;
                        // Response is read for the server's error text. If there is no response,
                        // or reading it fails, the inner catch logs it and shows the exception
                        // message instead.
                        using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
                        {
                            // display response
                            msg = reader.ReadToEnd();
                        }
                        // The response is closed only after its text has been read; if reading
                        // throws, control goes to the inner catch before this line.
                        webException.Response.Close();
                        MessageBoxEx.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger("actionservice").Error("Error when loading workflow", ex);
                        MessageBoxEx.Show(webException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                }
                // Remote handling ends here whether the workflow started, was missing, or failed
                // with a WebException; other exceptions are not caught and leave the method.
                return;
            }

            if (action.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
            {
                // The url is lowercased and split on dots, so "Application.Quit" becomes
                // ["application", "quit"]; the "application" branch reads index 1 and so needs at
                // least two parts.
                string[] SplitedAction = action.Url.ToLower(CultureInfo.InvariantCulture).Split('.');
                


                if(SplitedAction[0].Equals("application", StringComparison.OrdinalIgnoreCase))
                { 
                    // The menu item numbers 0, 1 and 2 given below are the values
                    // MessageBoxEx.Show returns for Quit, Log out and Cancel.
                    if (SplitedAction[1].Equals("quit", StringComparison.OrdinalIgnoreCase))
                    {
                        MenuItem itemQuit = new MenuItem(Translator.CurrentTranslator.Translate("Quit"), 0);
                        itemQuit.Height = 50;
                        MenuItem itemLogOut = new MenuItem(Translator.CurrentTranslator.Translate("Log out"), 1);
                        itemLogOut.Height = 50;
                        MenuItem itemCancel = new MenuItem(Translator.CurrentTranslator.Translate("Cancel"), 2);
                        itemCancel.Height = 50;

                        // Any choice other than 0 or 1, including Cancel, ends the action.
                        int Choose = MessageBoxEx.Show<int>(MessageBoxIcon.None, false, "", -1, itemQuit, itemLogOut, itemCancel);
                        if (Choose == 0)
                        {
                            // Logging out before exiting sends the logout request while the
                            // connection and token are still registered.
                            LogOut();
                            Application.Exit();
                            return;
                        }
                        else if (Choose == 1)
                        {
                            // After logout the token is gone, so the login dialog must succeed
                            // before the main form is reloaded; cancelling it exits the
                            // application instead.
                            LogOut();
                            DialogResult Result = DialogResult.OK;
                            using (LoginForm lg = new LoginForm())
                            {
                                lg.FormType = LoginFormType.Login;
                                Result = lg.ShowDialog();
                                if (Result == DialogResult.Cancel)
                                {
                                    Application.Exit();
                                    return;
                                }                                   
                            }
                            // Runs only after a login that was not cancelled, and reloads the main
                            // form for the new session.
                            CylaLia.Tools.Desktop.ReloadMainForm.Manager.DoEventLoginFormLoad();
                        }
                        else
                        {
                            return;
                        }

                    }
                    // For "quit" this test is reached only after a successful re-login, and it
                    // fails because index 1 is still "quit".
                    if (SplitedAction[1].Equals("settings", StringComparison.OrdinalIgnoreCase))
                    {
                        // The settings form is sized to the full primary screen, and SizeChaged is
                        // called after Size and Location are set so its layout follows the new
                        // size.
                        QuavoRa.Forms.SettingsForm2 frmSettings = new QuavoRa.Forms.SettingsForm2(false, "","");

                        frmSettings.Size = Screen.PrimaryScreen.Bounds.Size;
                        frmSettings.Location = new System.Drawing.Point(0, 0);
                        frmSettings.SizeChaged();

                        frmSettings.ShowDialog();
                        // Only an OK result drops the cached workflows and the registered
                        // WorkflowsService, so later actions start from the new settings.
                        if (frmSettings.DialogResult == DialogResult.OK)
                        {
                            WorkflowManager.ClearWorkFlows();
                            WorkflowsService.RemoveFromRootWorkItem();
                        }
                        
                        return;
                    }
                    if (SplitedAction[1].Equals("pdc", StringComparison.OrdinalIgnoreCase))
                    {
                        //start pdc
                        try
                        {
                            // Any exception from the switch is logged under "actionservice" and
                            // shown as a translated message instead of reaching the caller.
                            PInvoke.SwitchToPDC();
                        }
                        catch (Exception ex)
                        {
                            var logger = LogManager.GetLogger("actionservice");
                            logger.Error("Error when starting PDC", ex);
                            MessageBoxEx.Show(Translator.CurrentTranslator.Translate("Error occured during switching to PDC. Make sure it is properly installed."));
                        }
                        return;
                    }
                }
                else if(SplitedAction[0].Equals("TimerHistory", StringComparison.OrdinalIgnoreCase))
                {
                    // Matching works although the url was lowercased, because the comparison
                    // ignores case.
                    ShowPopUpTimerHistoryForm();
                    return;
                }
                else if (SplitedAction[0].Equals("TakePhoto", StringComparison.OrdinalIgnoreCase))
                {
                    // No return is needed here, since this branch is the last step of the method.
                    TakePhoto();
                }

            }
        }

        /// <summary>
        /// Sends the logout request first, then removes ConnectionToken, so later uploads through
        /// HttpUploadFile send no token header.
        /// </summary>
        private void LogOut()
        {
            ServerConnection connection = RootWorkItem.Services.GetOrCreate<ServerConnection>();
            connection.Get("api/Identity/Logout");
            RootWorkItem.Services.Remove<ConnectionToken>();
        }

        /// <summary>
        /// Replaces any workflow already stored under the same lowercased Uid, so each Uid keeps a
        /// single entry in RootWorkItem.Items.
        /// </summary>
        public void ProcessWorkflow(Workflow workflow)
       {
                // The key is lowercased with the invariant culture, so Uids that differ only in
                // case share one entry.
                Workflow oldWorkflow = RootWorkItem.Items.Get<Workflow>(workflow.Uid.ToLower(CultureInfo.InvariantCulture));

                if (oldWorkflow == null )
                {
                    RootWorkItem.Items.Add(workflow,workflow.Uid.ToLower(CultureInfo.InvariantCulture));
                }
                else
                {
                    RootWorkItem.Items.Remove(oldWorkflow);
                    RootWorkItem.Items.Add(workflow, workflow.Uid.ToLower(CultureInfo.InvariantCulture));
                }

                    // The presenter key uses the Uid as given, not lowercased; the presenter is
                    // created on first use and reused for later calls with the same Uid.
                    WorkflowPresenter presenter = RootWorkItem.Items.GetOrCreate<WorkflowPresenter>("presenter:" + workflow.Uid);
                // The presenter's Uid carries a "service:" prefix, unlike the "presenter:" key it
                // is stored under.
                presenter.Uid = "service:" + workflow.Uid;

                // The WorkflowsService is added if absent and reused otherwise, so starting a new
                // workflow goes through the same service instance.
                WorkflowsService service = RootWorkItem.Services.GetOrAdd<WorkflowsService>();
                   service.Start(workflow);
        }

        /// <summary>
        /// Sends the action as the body of a PUT to the server's base path and deserializes the
        /// reply into bi; on a WebException bi stays null and the returned Status has Code set to
        /// ServerError.
        /// </summary>
        public Status HandleBusinessItem(out BusinessItem bi, ActionDescription action)
        {
            // A fresh Status is returned unchanged on success, so callers tell success from
            // failure by its Code.
            Status status = new Status();
            bi = null;

            ServerConnection Connection = RootWorkItem.Services.GetOrCreate<ServerConnection>();
            string content = "";
            try
            {
                // Only WebException is caught here; other exceptions from Put leave the method
                // with bi still null.
                ConnectionResult connectionResult = Connection.Put("", action);
                content = connectionResult.ResponseContent;
            }
            catch (WebException webException)
            {

                try

                {
                    // response was not OK
                    string msg = webException.Message;
                    using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
                    {
                        // display response
                        msg = reader.ReadToEnd();
                    }

                    // The server's own error text, when it can be read, becomes the Status
                    // message.
                    status.Code = ErrorCode.ServerError;
                    status.Message = msg;


                }
                catch (Exception ex)
                {
                    // If the error response is missing or unreadable, the exception message is
                    // used instead.
                    status.Code = ErrorCode.ServerError;
                    status.Message = webException.Message;
                }
                return status;

            }
            // Deserialization errors are not caught and reach the caller.
            bi = JsonConvert.DeserializeObject<BusinessItem>(content);
            return status;
        }
        /// <summary>
        /// Builds a modal list with one row per PopUpTimerObject and shows it; list clicks and
        /// deactivation are turned off on the picker.
        /// </summary>
        public void ShowPopUpTimerHistoryForm()
        {
            
            CTComboPicker comboPicker = new CTComboPicker("Timer History");
            comboPicker.DisableCTListClick = true;
            comboPicker.DisableDeactive = true;


            comboPicker.CTList = new CTList();
            comboPicker.CTList.RowHeight = 48;
            // Each column's Alias matches the Name of a BusinessProperty built in the loop below,
            // which is how values reach their columns.
            comboPicker.CTList.Columns = new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn[] {new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn()
                {
                 Alias="DocType",
                 ColumnType=ColumnType.Text,
                 Visible=true,
                 FontSize=9,
                 Bounds="0,0,115,15"

                },
                new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn()
                {
                 Alias="Status",
                 ColumnType=ColumnType.Text,
                 Visible=true,
                 FontSize=9,
                 Bounds="0,13,240,15"

                }
                ,new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn()
                {
                 Alias="StartDate",
                 ColumnType=ColumnType.Text,
                 Visible=true,
                 Bounds="125,0,-1,15",
                 ContentAlignment=1
                }
                ,new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn()
                {
                 Alias="FinishDate",
                 ColumnType=ColumnType.Text,
                 Visible=true,
                 Bounds="125,13,-1,15",
                 ContentAlignment=1

                },
                 new CylaLia.WebAPI.Model.UI.AppDescription.DisplayColumn()
                {
                 Alias="Message",
                 ColumnType=ColumnType.Text,
                 Visible=true,
                 Bounds="0,30,240,15"
                }

               
            
            };
            // InitUI is called after the columns are set, so the list is built from them.
            comboPicker.CTList.InitUI();

            SubBusinessItem sbi = new SubBusinessItem();
            sbi.Properties = new SubBusinessItemContainers();
            // Labels are translated once before the loop instead of once per timer.
            String sDoc=Translator.CurrentTranslator.Translate("Document");
            String sStatus = Translator.CurrentTranslator.Translate("Status");
            String sStart = Translator.CurrentTranslator.Translate("Start");
            String sFinish = Translator.CurrentTranslator.Translate("Finish");
            String sFinished = Translator.CurrentTranslator.Translate("Finish");
            String sRunning = Translator.CurrentTranslator.Translate("Running");
            // An empty ListTimerObject gives a list with no rows, but the dialog is still shown.
            foreach (PopUpTimerObject timerO in PopUpTimerManager.Manager.ListTimerObject)
            {
                BusinessProperties bp = new BusinessProperties();
                bp.Add(new BusinessProperty()
                {
                    Name="DocType",
                    Value=sDoc+": "+timerO.TransactionName
                });
                bp.Add(new BusinessProperty()
                {
                    Name="Status",
                    Value=sStatus+": "+(timerO.Status?sFinished:sRunning)
                });
                bp.Add(new BusinessProperty()
                {
                    Name = "StartDate",
                    Value = sStart+": "+timerO.StartDateTime.ToLongTimeString() 
                });
                bp.Add(new BusinessProperty()
                {
                    Name = "FinishDate",
                    Value = sFinish+": "+timerO.StopDateTime.ToLongTimeString()
                });
                bp.Add(new BusinessProperty()
                {
                    Name = "Message",
                    Value = timerO.Message
                });
                sbi.Properties.Add(new SubBusinessItemContainer()
                {
                    Properties = bp
                });
                
            }
            sbi.Properties.Reverse();
            // The field names given to LocalDataSource are the same five aliases the columns use.
            comboPicker.CTList.DataConnector = new LocalDataSource(sbi, new string[] { "DocType", "StartDate", "Status", "FinishDate", "Message" }, new string[] {  });
            comboPicker.CTList.LoadData();
            // ShowDialog blocks until the picker list is closed.
            comboPicker.FormComboPickerList.ShowDialog();

        }
        /// <summary>
        /// Picks an image, uploads it, and stores the server's reply in the current workflow;
        /// nothing is uploaded if no file was chosen.
        /// </summary>
        public void TakePhoto()
        {
            string file = "";
            // These two form fields go in the multipart body ahead of the file part.
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("id","TTR");
            nvc.Add("btn-submit-photo","Upload");
            String fileName="";
            bool useFilePicker=true;
            // The camera is only tried on PocketPC and Smartphone devices that report a camera.
            // Everywhere else useFilePicker stays true, and a file picker is shown instead.
            if (SystemSettings.Platform == WinCEPlatform.PocketPC || SystemSettings.Platform == WinCEPlatform.Smartphone)
            {
                if (SystemState.CameraPresent)
                {
                    // Once the camera path is taken, cancelling the camera leaves fileName empty
                    // and no file picker is offered.
                    useFilePicker= false;
                    CameraCaptureDialog cameraCapture = new CameraCaptureDialog();
                    cameraCapture.Mode = CameraCaptureMode.Still;
                    cameraCapture.Owner = null;
                    // Photos are taken as stills at 640 by 480 with normal quality.
                    cameraCapture.Resolution = new System.Drawing.Size(640, 480);
                    cameraCapture.StillQuality = CameraCaptureStillQuality.Normal;
                    cameraCapture.DefaultFileName = "wms_photo.jpg";
                    cameraCapture.InitialDirectory = "\\My Documents";
                    if (cameraCapture.ShowDialog() == DialogResult.OK)
                    {
                        fileName = cameraCapture.FileName;
                    }
                    // The dialog is disposed whether or not a photo was taken.
                    cameraCapture.Dispose();
                    
                }
            }
            if (useFilePicker)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = dialog.FileName;
                }
            }
            ServerConnection connection = RootWorkItem.Services.GetOrCreate<ServerConnection>();
            if (!string.IsNullOrEmpty(fileName))
            {
                // An empty result means the upload failed or the server returned no text, and in
                // that case the workflow is left unchanged.
                file = HttpUploadFile($"{connection.ServerAddress}/api/attachments/loafile", fileName,"file", "multipart/form-data", nvc);
                if (!string.IsNullOrEmpty(file))
                {
                    // A registered WorkflowsService with a current workflow is required here,
                    // since its bound object receives the attachment value.
                    var workflSrv = RootWorkItem.Services.Get<WorkflowsService>();
                    var bo = workflSrv.Workflow.DataBinding.Object;
                    // The server's reply text is stored as given under the "Attachment" key.
                    bo["Attachment"] = file;
                }
            }  
        }
        /// <summary>
        /// Posts nvc and one file as multipart/form-data and returns the response text, or an empty
        /// string if the request fails.
        /// </summary>
        public static string HttpUploadFile(string url, string file , string paramName, string contentType, NameValueCollection nvc)
        {
            string responseResult = "";
            // The boundary is "---------------------------" followed by the current tick count in
            // hex, so it changes with each call.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");

            // Each part opens with CRLF, "--", the boundary and CRLF; the end marker adds "--"
            // after the boundary.
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endbytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;
            wr.Credentials = System.Net.CredentialCache.DefaultCredentials;
            
            // The token header is added only while a ConnectionToken is registered; after LogOut
            // the request goes out without it.
            ConnectionToken token = RootWorkItem.Services.Get<ConnectionToken>();
            if (token != null)
            {
                wr.Headers.Add("token", token.Token);
            }
            
            long length = 0;

            // This first pass writes the whole body into memory only to measure its length,
            // because ContentLength must be set before GetRequestStream is called.
            using (MemoryStream requestStream = new MemoryStream())
            {
                string formitemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                // With TakePhoto's fields the body starts with a part for "id" holding TTR and one
                // for "btn-submit-photo" holding Upload, each opened by a boundary.
                foreach (string key in nvc.Keys)
                {
                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                    string formitem = string.Format(formitemTemplate, key, nvc[key]);
                    byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                    requestStream.Write(formitembytes, 0, formitembytes.Length);
                }
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                // The filename field carries the file argument as passed, which TakePhoto supplies
                // as a full path.
                string header = string.Format(headerTemplate, paramName, file, contentType);
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                requestStream.Write(headerbytes, 0, headerbytes.Length);

                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                    fileStream.Close();
                    requestStream.Write(endbytes, 0, endbytes.Length);
                    // The length is taken after the end marker, so it covers every byte the second
                    // pass writes.
                    length = requestStream.Length;
                }
            }
            // The measured length is set on the request before the body is written.
            wr.ContentLength = length;

            // This pass writes the same bytes, in the same order, straight to the network stream,
            // so they must stay identical to the first pass or the length will not match.
            using (Stream requestStream = wr.GetRequestStream())
            {
                string formitemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                foreach (string key in nvc.Keys)
                {
                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                    string formitem = string.Format(formitemTemplate, key, nvc[key]);
                    byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                    requestStream.Write(formitembytes, 0, formitembytes.Length);
                }
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                string header = string.Format(headerTemplate, paramName, file, contentType);
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                requestStream.Write(headerbytes, 0, headerbytes.Length);

                using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                    fileStream.Close();
                    requestStream.Write(endbytes, 0, endbytes.Length);
                    requestStream.Close();
                }
            }
            // Any failure in getting or reading the response is logged and shown to the user, and
            // an empty string is returned. Callers treat an empty result as "no attachment".
            WebResponse response = null;
            try
            {
                // GetResponse throws a WebException for an error status, so HTTP errors as well as
                // network failures end up in the catch below.
                response = wr.GetResponse();
                using (Stream stream2 = response.GetResponseStream())
                using (StreamReader reader2 = new StreamReader(stream2))
                {
                    responseResult = reader2.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("actionservice").Error("Error when uploading file", ex);
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("Error when uploading file"));
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }
            finally
            {
                // Releases the request reference whatever the outcome.
                wr = null;
            }
            return responseResult;
        }

        /// <summary>
        /// Returns true only when the text parses as a JSON object; arrays, plain values and
        /// malformed text all return false.
        /// </summary>
        private bool isValidJson(string json)
        {
            try 
            {

                JObject.Parse(json);
            }
            catch
            {
                return false;
            }
            return true;
            
        }
    }
    
}
