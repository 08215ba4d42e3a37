using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CylaLia.Scanner;
using CylaLia.Tools.CF;
using CylaLia.WebAPI.Client.Actions;
using CylaLia.WebAPI.Client.Model;
using CylaLia.WebAPI.Model.UI.AppDescription;
using NewWebAPIClients.Exceptions;
using Renvaren.Controls.MessageBox;

namespace NewWebAPIClients.Actions
{
    /// <summary>
    /// What a scan does.
    /// </summary>
    public partial class WorkflowsService
    {
        /// <summary>
        /// Runs the scan actions for a scanned barcode. On a step shown on screen, the items whose
        /// actions have OnEvent "scan" get the barcode in their control and their actions run, as
        /// a tap runs a button's actions: local and remote, each when its condition holds, until
        /// one fails or IgnoreNextActions. Where no step item takes the scan, the application
        /// description's ScannerActions run through ActionsService, each with the barcode added as
        /// the uri parameter "ScanCode". Errors are shown, as for a tap.
        /// </summary>
        private void HandleScan(object sender, BarcodeScannerEventArgs e)
        {
            try
            {
                if (Workflow != null && Workspace.ActiveSmartPart != null
                    && Workspace.ActiveSmartPart.Name.Equals(Workflow.Steps[CurrStep].Name, StringComparison.OrdinalIgnoreCase))
                {
                    var scanItems = Workflow.Steps[CurrStep].Items.Where(it => it.Specyfic != null && it.Specyfic.Actions != null
                        && it.Specyfic.Actions.Any(a => "scan".Equals(a.OnEvent, StringComparison.OrdinalIgnoreCase))).ToList();
                    if (scanItems.Count > 0)
                    {
                        var view = Workspace.ActiveSmartPart as System.Windows.Forms.Control;
                        var presenter = Presenter;
                        presenter.CallFromScanner = true;
                        try
                        {
                            foreach (var item in scanItems)
                            {
                                var control = view.Controls.Cast<System.Windows.Forms.Control>().FirstOrDefault(c => c.Name.Equals(item.Uid, StringComparison.OrdinalIgnoreCase));
                                if (control != null)
                                    control.Text = e.Data;
                                if (!RunScanActions(presenter, (object)control ?? this, item.Specyfic.Actions.Where(a => "scan".Equals(a.OnEvent, StringComparison.OrdinalIgnoreCase))))
                                    break;
                            }
                        }
                        finally
                        {
                            presenter.CallFromScanner = false;
                        }
                        return;
                    }
                }

                var ctApp = OpenNETCF.IoC.RootWorkItem.Items.Get<CT_Application>(CylaLia.NewWebAPI.Constants.AppDescription);
                if (ctApp == null || ctApp.Initialization == null || ctApp.Initialization.ScannerActions == null)
                    return;
                var actionsService = OpenNETCF.IoC.RootWorkItem.Services.Get<ActionsService>();
                foreach (var action in ctApp.Initialization.ScannerActions)
                {
                    var scanAction = action.Clone() as ActionDescription;
                    var parameters = new List<ActionParameter>(scanAction.Parameters ?? new ActionParameter[0]);
                    parameters.Add(new ActionParameter() { Name = "ScanCode", Type = "uri", Value = e.Data });
                    scanAction.Parameters = parameters.ToArray();
                    actionsService.HandleAction(scanAction);
                }
            }
            catch (WebException webEx)
            {
                log.Error(webEx);
                string errorMessage = webEx.Message;
                if (webEx.Response != null)
                {
                    using (var streamReader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        errorMessage = streamReader.ReadToEnd();
                    }
                }
                MessageBoxEx.Show(errorMessage, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            catch (PropertyNotSetException)
            {
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("The required fields are empty."), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("An application error occurred. If problem will occur again please report it to the system administrator."));
            }
        }

        /// <summary>
        /// Runs the actions in order on the current workflow; false when one stopped the rest
        /// (its message, if any, is shown).
        /// </summary>
        private bool RunScanActions(NewWebAPIClients.Presenters.WorkflowPresenter presenter, object sender, IEnumerable<ActionDescription> actions)
        {
            bool viewLoaded = false;
            foreach (var action in actions)
            {
                if (!ConditionAction.ToDoLoad(Workflow.DataBinding.Object, action))
                    continue;
                if (action.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                {
                    viewLoaded = presenter.HandleLocalAction(sender, viewLoaded, action);
                }
                else if (action.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                {
                    Status response = presenter.HandleRemoteAction(sender, ref viewLoaded, action);
                    if (response.Code != ErrorCode.None)
                    {
                        if (!string.IsNullOrEmpty(response.Message))
                            MessageBoxEx.Show(response.Message);
                        return false;
                    }
                }
                if (action.Condition != null && action.Condition.IgnoreNextActions)
                    return false;
                // A local action may have ended the workflow or left the step.
                if (Workflow == null)
                    return false;
            }
            return true;
        }
    }
}
