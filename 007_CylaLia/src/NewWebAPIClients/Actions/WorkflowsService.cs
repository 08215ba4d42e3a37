/*
 * Runs data-driven workflows on the main workspace: a shared WorkflowStack holds the open
 * workflows, and the top one is the one shown and driven. Start pushes a workflow, creates its
 * work item and presenter, shows its current view and starts the scanner. Next, Back and
 * RootWorkflow move between steps and fall into Quit when they cannot move. Quit tears the
 * workflow's views down, pops the stack, and either returns to the root smart part or reloads the
 * parent workflow's step. Scans from the shared BarcodeScanner service are marshalled onto the
 * workspace thread before HandleScan processes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CylaLia.Scanner;

namespace NewWebAPIClients.Actions
{
    /// <summary>
    /// A class that provides core operations for working with operations
    /// </summary>
    public partial class WorkflowsService
    {
        /// <summary>
        /// GET/SET the Stack.
        /// </summary>
        internal NewWebAPIClients.Model.WorkflowStack Stack
        {
            get;
            set;
        }

        private static NLog.Logger log = NLog.LogManager.GetLogger("WorkflowService");

        /// <summary>
        /// A List of item numbers that should be trimmed
        /// </summary>
        private List<string> izToTrim = new List<string>
        {
            "91",
            "92",
            "93",
            "94",
            "95",
            "10",
            "253",
            "400",
            "21"
        };

        /// <summary>
        /// GET the Workflow that is located on the top (last index) of the workflo stack.
        /// </summary>
        public CylaLia.WebAPI.Model.UI.Workflows.Workflow Workflow
        {
            get
            {
                // Yields whatever the stack reports as current, so it is null once every workflow
                // has been popped; CurrStep, Presenter and the navigation methods all dereference
                // it and need a non-empty stack.
                return Stack.Current;
            }
        }

        /// <summary>
        /// Current workspace attached from the parent constructor
        /// </summary>
        private OpenNETCF.IoC.UI.Workspace _workspace;

        /// <summary>
        /// Current workspace attached from the root workitem services
        /// </summary>
        public OpenNETCF.IoC.UI.Workspace Workspace
        {
            get
            {
                return _workspace;
            }
        }



        /// <summary>
        /// A barcode scanner object for handling the input that is scanned by the device
        /// </summary>
        public BarcodeScanner Scanner { get; protected set; }
        /// <summary>
        /// Holds the workspace's active smart part at the moment this service was built; Quit shows
        /// it again once no workflow is left to return to.
        /// </summary>
        public OpenNETCF.IoC.UI.ISmartPart Root { get; protected set; }


        /// <summary>
        /// GETS and SETS the current step (starting from zero)
        /// </summary>
        public int CurrStep
        {
            get
            {
                // Reads and writes the step index of the current workflow itself, so the value
                // travels with each workflow on the stack rather than with this service.
                return this.Workflow.CurrentStep;
            }
            set
            {
                this.Workflow.CurrentStep = value;
            }
        }


        /// <summary>
        /// Return a presenter attached from the root workitem with name of uid attached from workflow and the complement of preenter:
        /// </summary>
        public NewWebAPIClients.Presenters.WorkflowPresenter Presenter
        {
            get
            {
                // Looks up or creates a presenter keyed by "presenter:" plus the current
                // workflow's Uid on every access, so each stacked workflow gets its own presenter,
                // and Quit removes it under the same key.
                return OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<NewWebAPIClients.Presenters.WorkflowPresenter>("presenter:" + Workflow.Uid);
            }
        }


        /// <summary>
        /// Removes an instance of the workflows service object from the roots items manager and stops the scanner of the workflow.
        /// </summary>
        public static void RemoveFromRootWorkItem()
        {
            // The scanner is a shared root service that outlives this instance, so its handler
            // must be detached before removal or scans would keep reaching the removed service.
            WorkflowsService serviceInstance = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
            if (serviceInstance != null)
            {
                if (serviceInstance.Scanner != null)
                {
                    serviceInstance.Scanner.BarcodeScan -= serviceInstance.Scanner_BarcodeScan;
                }
            }
            // Runs whether or not an instance was found.
            OpenNETCF.IoC.RootWorkItem.Services.Remove<WorkflowsService>();
        }

        /// <summary>
        /// Workflow services contructor
        /// </summary>
        public WorkflowsService()
        {

            // GetOrCreate returns the same stack to every instance, so a replacement service keeps
            // the workflows already open.
            Stack = OpenNETCF.IoC.RootWorkItem.Services.GetOrCreate<NewWebAPIClients.Model.WorkflowStack>();
            _workspace = OpenNETCF.IoC.RootWorkItem.Workspaces.Get<OpenNETCF.IoC.UI.Workspace>(CylaLia.NewWebAPI.Constants.MainWorkspace);
            // Root must be captured after the workspace is fetched, because it reads that
            // workspace's active smart part.
            this.Root = this.Workspace.ActiveSmartPart;
            // Reuses a scanner already registered by an earlier instance; only when none exists is
            // one obtained from the facade and registered, so later instances share it.
            Scanner = OpenNETCF.IoC.RootWorkItem.Services.Get<BarcodeScanner>();
            if (Scanner == null)
            {
                Scanner = BarcodeScannerFacade.GetBarcodeScanner();
                if (Scanner != null)
                {
                    OpenNETCF.IoC.RootWorkItem.Services.Add(typeof(BarcodeScanner), Scanner);
                }
            }
            if (Scanner != null)
            {
                // Initialize and the subscription run on every construction, whether the scanner
                // was reused or new.
                Scanner.Initialize();
                Scanner.BarcodeScan += Scanner_BarcodeScan;
            }
        }

        private delegate void HandleScanDelegate(object sender, BarcodeScannerEventArgs e);


        /// <summary>
        /// Handles the barcode scan even with checking if the invoke is required
        /// </summary>
        public void Scanner_BarcodeScan(object sender, BarcodeScannerEventArgs e)
        {
            //InvokeRequired required compares the thread ID of the
            //calling thread to the thread ID of the creating thread. 
            //If these threads are different, it returns true.
            if (this.Workspace.InvokeRequired)
            {
                // Scan events can arrive off the UI thread; invoking through the workspace runs
                // HandleScan on the thread that owns the controls.
                HandleScanDelegate d = new HandleScanDelegate(HandleScan);
                this.Workspace.Invoke(d, new object[] { sender, e });
            }
            else
            {
                HandleScan(sender, e);
            }
        }

        /// <summary>
        /// Adds a barcode scanner event to the scanner object - (sets the scanner on)
        /// </summary>
        public void AddBarcode_ScannerEvent()
        {
            if (Scanner != null)
            {
                // C# events keep one entry per subscription, so calling this while already
                // subscribed makes each scan run the handler twice; the constructor already
                // subscribes, so pair it with RemoveBarcode_ScannerEvent.
                Scanner.BarcodeScan += Scanner_BarcodeScan;
            }
        }

        /// <summary>
        /// Removes a barcode scanner event from the scanner object - (sets the scanner off)
        /// </summary>
        public void RemoveBarcode_ScannerEvent()
        {
            if (Scanner != null)
            {
                Scanner.BarcodeScan -= Scanner_BarcodeScan;
            }
        }


        /// <summary>
        /// Starts a workflow - should always be called from menu
        /// </summary>
        public void Start(CylaLia.WebAPI.Model.UI.Workflows.Workflow w)
        {
            // The flag requests a one-time wipe of all root work items before the next workflow
            // starts; resetting it keeps later starts from clearing again.
            if (WorkflowManager.StatusClear == true)
            {
                OpenNETCF.IoC.RootWorkItem.WorkItems.Clear();
                WorkflowManager.StatusClear = false;
            }

            // Pushing makes w the current workflow; if the stack still reports none, or there is
            // no workspace, nothing is shown.
            this.Stack.Push(w);
            if (this.Workflow == null)
                return;
            if (this.Workspace == null) return;
            // The work item is keyed by the presenter's Uid; Quit later removes the presenter's
            // WorkItem from RootWorkItem.WorkItems.
            OpenNETCF.IoC.RootWorkItem.WorkItems.GetOrCreate<NewWebAPIClients.WorkItems.WorkflowWorkItem>(this.Presenter.Uid);

            // Every start begins at step 0 and re-enables both navigation directions.
            this.CurrStep = 0;
            this.Workflow.Start();
            this.Presenter.ForwardAllowed = true;
            this.Presenter.BackwardAllowed = true;

            // Removing each handler before adding it keeps exactly one subscription per handler,
            // however many workflows are started on this service.
            this.Workspace.SmartPartActivated -= Workspace_SmartPartActivated;
            this.Workspace.SmartPartDeactivated -= Workspace_SmartPartDeactivated;
            this.Workspace.SmartPartDeactivated += Workspace_SmartPartDeactivated;
            this.Workspace.SmartPartActivated += Workspace_SmartPartActivated;
            // Showing the view raises SmartPartActivated, which runs the step's refresh actions
            // and loads data into the view.
            this.Workspace.Show(this.Presenter.GetCurrentView());
            // Signing in again as another user while the screen loaded has replaced this service
            // and let its scanner go (the reload in Program); the reloaded main menu stays.
            if (OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>() != this)
                return;
            // Reached only when this instance is still the registered service, so a replaced
            // service never restarts the scanner.
            if (Scanner != null)
            {
                Scanner.Start();
            }
        }

        private void Workspace_SmartPartDeactivated(object sender, OpenNETCF.IoC.DataEventArgs<OpenNETCF.IoC.UI.ISmartPart> e)
        {
            // Every CTExtendedMenu registered in the root items is hidden whenever any smart part
            // leaves the screen, not only those of the current workflow.
            var tooltipMenuItemCollection = OpenNETCF.IoC.RootWorkItem.Items.FindByType<CylaLia.Controls.CTExtendedMenu>();
            if (tooltipMenuItemCollection != null && tooltipMenuItemCollection.Count > 0)
            {
                tooltipMenuItemCollection.ToList().ForEach(menu => { menu.Visible = false; });
            }

            // Only direct child controls are checked, so a CTDatePicker nested inside a container
            // keeps its calendar open.
            if (e.Data is OpenNETCF.IoC.UI.SmartPart)
            {
                OpenNETCF.IoC.UI.SmartPart sp = e.Data as OpenNETCF.IoC.UI.SmartPart;
                for (int i = 0; i < sp.Controls.Count; i++)
                {
                    if (sp.Controls[i] is CylaLia.Controls.CTDatePicker)
                    {
                        (sp.Controls[i] as CylaLia.Controls.CTDatePicker).HideCalendar();
                    }
                }
            }
        }

        private void Workspace_SmartPartActivated(object sender, OpenNETCF.IoC.DataEventArgs<OpenNETCF.IoC.UI.ISmartPart> e)
        {
            // A step without a Refresh block skips straight to loading the view.
            if (this.Workflow.Steps[this.CurrStep].Refresh != null)
            {
                bool boolRefresh;
                foreach (var refresh in this.Workflow.Steps[this.CurrStep].Refresh.Actions)
                {
                    if (CylaLia.WebAPI.Client.Actions.ConditionAction.ToDoLoad(Workflow.DataBinding.Object, refresh) == true)
                    {
                        // The flag is reset to true before each action, so a remote action
                        // changing it through ref does not carry over to the next one.
                        boolRefresh = true;
                        if (refresh.Type.Equals("remote", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Presenter.HandleRemoteAction(this, ref boolRefresh, refresh);
                        }
                        else if (refresh.Type.Equals("local", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Presenter.HandleLocalAction(this, boolRefresh, refresh);
                        }
                    }
                }
            }
            // Runs after all refresh actions, so the view shows the data they produced.
            this.Presenter.LoadToView(this.CurrStep);
        }



        /// <summary>
        /// Navigates the workflow to the next step if exists
        /// </summary>
        public void Next()
        {
            // Moving past the last step ends the workflow; with 3 steps, a call at CurrStep 2 goes
            // straight to Quit.
            if (CurrStep == this.Workflow.Steps.Length - 1)
            {
                this.Quit();
                return;
            }
            try
            {
                this.Workflow.Next();
                // Checked again after Workflow.Next because the step index it lands on may lie
                // past the last step; in that case the workflow quits instead of showing a view.
                if (CurrStep > this.Workflow.Steps.Length - 1)
                {
                    Quit();
                    return;
                }
                // The view for the new step is shown first and then filled for CurrStep.
                this.Workspace.Show(Presenter.GetCurrentView());
                this.Presenter.LoadToView(this.CurrStep);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Navigates the workflow to the previous step if exists
        /// </summary>
        public void Back(bool skipValidation)
        {
            // The current view is read back into the model before any move, including the case
            // where step 0 makes this call quit.
            this.Presenter.LoadFromCurrentView(this.CurrStep, skipValidation, "");
            if (this.CurrStep == 0)
            {
                this.Quit();
                return;
            }

            // Workflow.Back returns the resulting position; if it equals the position before the
            // call the workflow did not move and is closed instead.
            var prec = this.CurrStep;
            var pos = this.Workflow.Back();
            if (prec == pos)
            {
                this.Quit();
                return;
            }



            this.Workspace.Show(Presenter.GetCurrentView());
            this.Presenter.ForwardAllowed = true;
            this.Presenter.LoadToView(this.CurrStep);
        }

        /// <summary>
        /// Navigates the workflow to root step (step 0)
        /// </summary>
        public void RootWorkflow()
        {
            // With the workflow already at its root, Root returns the same position (0 before and
            // 0 after), so this call quits the workflow instead of reshowing it.
            var prec = this.CurrStep;
            var pos = Workflow.Root();
            if (prec == pos)
            {
                this.Quit();
                return;
            }

            this.Workspace.Show(Presenter.GetCurrentView());
            this.Presenter.ForwardAllowed = true;
            this.Presenter.LoadToView(this.CurrStep);
        }

        /// <summary>
        /// Returns the last workflow from the workflow stack.
        /// </summary>
        public CylaLia.WebAPI.Model.UI.Workflows.Workflow GetLastStack()
        {
            // Returns null when the stack is empty.
            return this.Stack.LastOrDefault();
        }

        /// <summary>
        /// Properly clears current workspace, fully disposes of all steps
        /// </summary>
        public void Quit()
        {
            // Detached first so that closing and reshowing smart parts during teardown does not
            // run the refresh actions of a workflow being dismantled.
            this.Workspace.SmartPartActivated -= Workspace_SmartPartActivated;

            // Step views are looked up by step name, case-insensitively, in the presenter's work
            // item; when none matches, FirstOrDefault gives a default pair whose Value is null, so
            // the cast yields null and the step is skipped.
            var sp = this.Presenter.WorkItem;
            for (int i = 0; i < this.Workflow.Steps.Length; i++)
            {
                var st = Workflow.Steps[i];
                OpenNETCF.IoC.UI.SmartPart control = sp.SmartParts.Where(s => s.Value.Name.Equals(st.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value as OpenNETCF.IoC.UI.SmartPart;
                if (control != null)
                {
                    // Child controls are disposed before their smart part is closed and disposed.
                    foreach (System.Windows.Forms.Control c in control.Controls)
                    {
                        c.Dispose();
                    }
                    if (control.IsDisposed == false)
                    {
                        this.Workspace.Close(control);
                        control.Dispose(); 
                    }
                }
            }

            // Removing the presenter's work item here pairs with the GetOrCreate call in Start.
            sp.Items.Clear();
            OpenNETCF.IoC.RootWorkItem.WorkItems.Remove(sp);

            // Clear the tooltip menu buttons
            if (Workflow.ToolTips != null)
            {
                // Only menu items whose name matches one of this workflow's tooltip names are
                // removed, so menus belonging to other workflows stay registered.
                var tooltipMenuItemCollection = OpenNETCF.IoC.RootWorkItem.Items.FindByType<CylaLia.Controls.CTExtendedMenu>();
                if (tooltipMenuItemCollection != null && tooltipMenuItemCollection.Count > 0)
                {
                    foreach (var item in tooltipMenuItemCollection)
                    {
                        var toolTips = Workflow.ToolTips;
                        if (toolTips.Where(tp => tp.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase)).Count() > 0)
                        {
                            OpenNETCF.IoC.RootWorkItem.Items.Remove(item);
                        }
                    }
                }
            }

            // The presenter is fetched under the same key as the Presenter property and removed,
            // so a later start of the same Uid gets a fresh presenter.
            NewWebAPIClients.Presenters.WorkflowPresenter presenter = OpenNETCF.IoC.RootWorkItem.Items.GetOrCreate<NewWebAPIClients.Presenters.WorkflowPresenter>("presenter:" + Workflow.Uid); ;
            OpenNETCF.IoC.RootWorkItem.Items.Remove(presenter);

            // After the pop, Workflow refers to the parent workflow, or is null when the stack is
            // empty.
            this.Stack.Pop();
            // No parent left: the screen returns to Root and the scanner is stopped.
            if (Workflow == null)
            {
                Workspace.Show(this.Root);
                if (Scanner != null)
                {
                    Scanner.Stop();
                }
                return;
            }
            else
            {
                // The parent is resumed only if the smart part for its current step is still in
                // the workspace; otherwise the parent is popped too and the screen returns to
                // Root.
                if (Workspace.SmartParts.Where(sps => sps.Name.Equals(Workflow.Steps[Workflow.CurrentStep].Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                {
                    Stack.Pop();
                    Workspace.Show(this.Root);
                    if (Scanner != null)
                    {
                        Scanner.Stop();
                    }
                }
                else
                {
                    // The parent's current step view is shown again, and its first CTList is
                    // reloaded below.
                    Workspace.Show(this.Workspace.SmartParts.Where(sps => sps.Name.Equals(Workflow.Steps[Workflow.CurrentStep].Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault());

                    var smartPart = (OpenNETCF.IoC.UI.SmartPart)Workspace.SmartParts.Where(sps => sps.Name.Equals(Workflow.Steps[Workflow.CurrentStep].Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    foreach (var comp in smartPart.Controls)
                    {
                        if (comp is CylaLia.Controls.CTList)
                        {
                            // Query parameters come from a remote data source, or else a local
                            // one; if neither is found the loop stops and that list is not
                            // reloaded.
                            Dictionary<string, object> qs = null;
                            var ds = ((comp as CylaLia.Controls.CTList).DataConnector as CylaLia.WebAPI.Client.Datasources.RemoteDataSource);
                            if (ds != null)
                            {
                                qs = ds.QueryParams;
                            }
                            else
                            {
                                var ds2 = ((comp as CylaLia.Controls.CTList).DataConnector as CylaLia.WebAPI.Client.Datasources.LocalDataSource);
                                if (ds2 != null)
                                {
                                    qs = ds2.QueryParams;
                                }
                            }
                            if (qs == null) break;
                            qs.Clear();
							
							var st = Workflow.Steps[Workflow.CurrentStep];
							// Takes the current step's first item whose Type is 12; its Databind
							// UrlContent, when set, becomes the list's URL placeholder.
							var item = st.Items.FirstOrDefault(prp => prp.Type == 12);
							
							// The placeholder is built from the parsed content but assigned only
							// to a remote data source.
							if(string.IsNullOrEmpty(item.Specyfic.Databind.UrlContent) == false)
							{
								CylaLia.WebAPI.Model.Placeholders.BusinessItemPlaceholder urlData = new CylaLia.WebAPI.Model.Placeholders.BusinessItemPlaceholder();
								ProcessUrlContentForList(item.Specyfic.Databind.UrlContent, urlData);
								if (ds != null)
								{
									ds.Urlcontent = urlData;
								}
							}

                            (comp as CylaLia.Controls.CTList).LastPositionScrollBar = (comp as CylaLia.Controls.CTList).ScrollPos;
                            (comp as CylaLia.Controls.CTList).ScrollPos = 0;

                            (comp as CylaLia.Controls.CTList).Reload();

                            // Only the first CTList in the step is refreshed; its scroll position
                            // is kept in LastPositionScrollBar and reset to 0 before the reload.
                            break;
                        }
                    }

                    // The parent step's data is loaded into its view before SmartPartActivated is
                    // reattached, so this load does not also run the step's refresh actions.
                    this.Presenter.LoadToView(Workflow.CurrentStep);
                    this.Workspace.SmartPartActivated += Workspace_SmartPartActivated;

                    
                }
            }


        }

        /// <summary>
        /// Fills urlData with bound business objects chosen by the first dot-separated segment of
        /// urlContent; segments after the first are not read here, and content whose first segment
        /// does not start with "workflow" adds nothing.
        /// </summary>
        private void ProcessUrlContentForList(string urlContent, CylaLia.WebAPI.Model.Placeholders.BusinessItemPlaceholder urlData)
        {
            if (string.IsNullOrEmpty(urlContent) == false)
            {
                var items = urlContent.Split(new char[] { '.' });
                if (items[0].ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("workflow") == true)
                {
                    // Without a colon, as in "workflow.Field", only the current workflow's bound
                    // object is added.
                    if (items[0].Contains(":") == true)
                    {
                        var fItem = items[0].Split(new char[] { ':' });

                        CylaLia.WebAPI.Model.UI.Workflows.Workflow fWorkflow = null;
                        // Brackets and braces are trimmed from both ends, so
                        // "workflow:[{Sequence}].X" gives "Sequence".
                        var flwId = fItem[1].Trim(new char[] { '[', '{', '}', ']' });
                        if (flwId.Equals("Sequence", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            // Sequence adds the bound objects of every stacked workflow whose
                            // WorkflowID contains neither "Menu" nor "Container", ignoring case;
                            // fWorkflow stays null, so nothing else is added.
                            urlData.BusinessItems.AddRange(this.Stack.Where(prp => prp.DataBinding.Object.WorkflowID.IndexOf("Menu", StringComparison.InvariantCultureIgnoreCase) == -1 && prp.DataBinding.Object.WorkflowID.IndexOf("Container", StringComparison.InvariantCultureIgnoreCase) == -1).Select(ww => ww.DataBinding.Object));
                        }
                        else
                        {
                            // The comparison uses the untrimmed text, which must equal "[{
                            // Parent}]" (ignoring case) to pick the stack entry one below
                            // CurrentPosition.
                            if (fItem[1].Equals("[{ Parent}]", StringComparison.InvariantCultureIgnoreCase) == false)
                            {
                                // Any other name is looked up untrimmed in the root items after
                                // lowercasing: "workflow:Picking.Field" looks up "picking".
                                // Nothing is added when no workflow is found.
                                fWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(fItem[1].ToLower(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                fWorkflow = this.Stack.ElementAtOrDefault(this.Stack.CurrentPosition-1);
                            }
                        }
                        if (fWorkflow != null)
                        {
                            urlData.BusinessItems.Add(fWorkflow.DataBinding.Object);
                        }
                    }
                    else
                    {
                        urlData.BusinessItems.Add(Workflow.DataBinding.Object);
                    }
                    
                }
            }
        }
    }
}
