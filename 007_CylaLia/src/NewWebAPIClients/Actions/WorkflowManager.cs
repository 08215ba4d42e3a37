/*
 * Fetches workflow definitions from the server and caches those requested with a constant workflow
 * id. GetWorkflow chooses between a direct fetch and the cache. GetFromController sends the
 * request as a GET, or as a PUT when the action has a content parameter; a PUT reply may be a
 * question the user must confirm before the request is repeated. Failures show a message and set
 * StatusErrorMessage. Cached workflows are handed out only as clones with fresh identifiers, and
 * ClearWorkFlows empties the cache.
 */
using CylaLia.Connection;
using CylaLia.Tools.CF;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.WebAPI.Model.UI.Workflows;
using Newtonsoft.Json;
using OpenNETCF.IoC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewWebAPIClients.Actions
{
    public class WorkflowManager
    {
        /// <summary>
        /// Set to true on each failure path of GetFromController; this class never sets it back to
        /// false.
        /// </summary>
        public static bool StatusErrorMessage { get; set; }
        /// <summary>
        /// Maps a constant workflow id to the workflow first fetched for it. Created on first use
        /// and emptied by ClearWorkFlows.
        /// </summary>
        private static Dictionary<string, Workflow> _Workflows;

        private static Workflow GetFromController(ActionDescription action)
        {
            ServerConnection sc = RootWorkItem.Services.GetOrCreate<ServerConnection>();
            string result;
            
            // Actions with no parameter of type content go through GET; all others are sent as a
            // PUT.
            if (action.Parameters == null || action.Parameters.Count(pr => pr.Type.Equals("content", StringComparison.CurrentCultureIgnoreCase)) == 0)
            {
                

                result = sc.Get(action.Url, action);

                // An empty reply counts as a failure and returns null without showing a message.
                if (string.IsNullOrEmpty(result))
                {
                    StatusErrorMessage = true;
                    return null;
                }

                Workflow w = null;

                try
                {
                    w = JsonConvert.DeserializeObject<Workflow>(result);
                }
                catch
                {

                    // A reply that is not valid workflow JSON is handled in one of two ways. The
                    // license error text shows a translated message and goes to the exception
                    // manager; any other text is shown as is. Both return null.
                    if (result.Equals("WMSServerNoValidLicense", StringComparison.CurrentCultureIgnoreCase))
                    {
                        
                        StatusErrorMessage = true;
                        Renvaren.Controls.MessageBox.MessageBoxEx.Show(Translator.CurrentTranslator.Translate("WMS Server does not have a valid license"));

                      
                        CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), new Exception());
                        
                    }
                    else
                    {
                        Renvaren.Controls.MessageBox.MessageBoxEx.Show(result, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        StatusErrorMessage = true;
                    }
                }


                return w;
            }
            else
            {

                var response = sc.Put("", action);

                string resultContent = "";

                // NoContent ends the request quietly with null.
                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    //Drop out
                    StatusErrorMessage = true;
                    return null;
                }
                else 
                    resultContent = response.ResponseContent;

                // The WMSContentType header tells a question apart from a workflow in a successful
                // reply.
                string responseType = response.GetHeaderValue("WMSContentType");



                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    string errorMsg = response.ResponseContent;

                    if (errorMsg.Equals("WMSServerNoValidLicense", StringComparison.CurrentCultureIgnoreCase))
                    {
                        
                        StatusErrorMessage = true;
                        Renvaren.Controls.MessageBox.MessageBoxEx.Show(Translator.CurrentTranslator.Translate("WMS Server does not have a valid license"));

                      
                        CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), new Exception());

                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            Renvaren.Controls.MessageBox.MessageBoxEx.Show(errorMsg);
                        }
                        StatusErrorMessage = true;
                    }
                    return null;
                }

                
                
                // On a question the user confirms or cancels. Confirming may also require the
                // responsible person to enter their password when they are not the user logged in.
                if (responseType.Equals("Question", StringComparison.CurrentCultureIgnoreCase))
                {
                   
                    Confirmation q = JsonConvert.DeserializeObject<Confirmation>(resultContent);
                    
                    
                    if (Renvaren.Controls.MessageBox.MessageBoxEx.ShowYesCancel(q.Message, true, new string[] { q.ApproveText, q.DenialText }))
                    {

                        var connection = RootWorkItem.Services.Get<ConnectionUser>();
                        

                        


                        if (!string.IsNullOrEmpty(q.ResponsiblePerson) && !connection.UserNameWMS.Equals(q.ResponsiblePerson, StringComparison.CurrentCultureIgnoreCase))
                        {
                            
                            using (var f = new CylaLia.Controls.Forms.LoginForm())
                            {
                                f.FormType = CylaLia.Controls.Forms.LoginFormType.QuickPassword;
                                f.UserName = q.ResponsiblePerson;

                                var ws = RootWorkItem.Services.Get<WorkflowsService>();
                                // Scanner events are detached while the login dialog is open and
                                // reattached afterwards, whatever the dialog result.
                                if (ws!=null)
                                ws.RemoveBarcode_ScannerEvent();

                                var loginResult = f.ShowDialog();

                                if (ws != null)
                                    ws.AddBarcode_ScannerEvent();

                                if (loginResult != System.Windows.Forms.DialogResult.OK)
                                {
                                    StatusErrorMessage = true;
                                    return null;
                                }
                            }

                        }

                        // The action is cloned, given an ignoreQuestion=true uri parameter in a
                        // new array, and sent again. The recursion ends when a reply is not a
                        // question or the user cancels.
                        var newAction = action.Clone() as ActionDescription;

                        List<ActionParameter> newParams = newAction.Parameters.ToList();
                        newParams.Add(new ActionParameter { Name ="ignoreQuestion" , Type = "uri", Value = "true" });


                        newAction.Parameters = newParams.ToArray();
                        return GetFromController(newAction);



                    }
                    else
                    {
                        StatusErrorMessage = true;
                        return null;
                    }
                        

                }
                else
                return JsonConvert.DeserializeObject<Workflow>(resultContent);

                

            }
        }




        /// <summary>
        /// Gives the workflow's header a new Guid, plus a new CacheId when the header already has
        /// an entry named exactly CacheId, so each copy handed out carries its own identifiers.
        /// </summary>
        private static void GenerateGuid (Workflow workflow)
        {
           
            workflow.DataBinding.Object.Header["Guid"] = Guid.NewGuid();
                if (workflow.DataBinding.Object.Header.Exists(x => x.Name.Equals("CacheId")))
               
                    
                    workflow.DataBinding.Object.Header["CacheId"] = Guid.NewGuid();
        }

        

        internal static Workflow GetWorkflow(ActionDescription action)
        {
            // Without a constant id, every call fetches anew, and the result is neither cached nor
            // given new identifiers.
            if (string.IsNullOrEmpty(action.ConstWorkflowId))
            {
                return GetFromController(action);
            }
            else
            {

                if (_Workflows == null)
                    _Workflows = new Dictionary<string, Workflow>();

                // The cached instance itself is never returned; callers get a clone with a fresh
                // Guid and CacheId.
                if (_Workflows.ContainsKey(action.ConstWorkflowId))
                {
                    var w = _Workflows[action.ConstWorkflowId].Clone() as Workflow;

                    GenerateGuid(w);
                    
                    return w;
                }
                else
                {
                    Workflow w = GetFromController(action);

                    // A failed fetch is not cached, so the next call for this id tries the server
                    // again.
                    if (w != null)
                    {
                        _Workflows.Add(action.ConstWorkflowId, w);

                        
                        var w2 = w.Clone() as Workflow;
                        GenerateGuid(w2);

                        return w2;
                    }
                }




            }
            return null;

        }


        /// <summary>
        /// Set to true by ClearWorkFlows; nothing in this class resets it.
        /// </summary>
        public static bool StatusClear { get; set; }

        public static void ClearWorkFlows()
        {
           

            StatusClear = true;
            if (_Workflows != null) _Workflows.Clear();
        }
    }
}
