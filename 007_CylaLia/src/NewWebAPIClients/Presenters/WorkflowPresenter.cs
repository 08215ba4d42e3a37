/*
 * Builds the WinForms view for each step of the current workflow, runs the actions that the view's
 * controls are bound to, and copies the bound business item back into the controls. GetCurrentView
 * creates the step's controls through ControlFactory and wires their events by the OnEvent code of
 * each item's first action. It stores each control's action list in the work item under the
 * control's name and attaches local or remote data sources. The click and text handlers read those
 * lists back and pass each action to HandleLocalAction or HandleRemoteAction. HandleRemoteAction
 * sends a copy of the action to the server and acts on the reply: it may show dialogs, resend the
 * action or reload the view through LoadToView. State is shared through WorkflowService (current
 * workflow, step index and stack), through the work item found by Uid and through the
 * ReloadNextView, _refresh and CallFromScanner flags.
 */
using System;
using System.ComponentModel;

namespace NewWebAPIClients.Presenters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using CylaLia.Connection;
    using CylaLia.Controls;
    using CylaLia.Controls.UIElements;
    using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
    using CylaLia.NewWebAPI;
    using CylaLia.Tools.Common.WeightScale;
    using CylaLia.Tools.Common.Tools;
    using CylaLia.Tools.Desktop.ExceptionManager;
    using CylaLia.WebAPI.Client;
    using CylaLia.WebAPI.Client.Actions;
    using CylaLia.WebAPI.Client.Datasources;
    using CylaLia.WebAPI.Client.Model;
    using CylaLia.WebAPI.Client.Presenters;
    using CylaLia.WebAPI.Model.BusinessItem;
    using CylaLia.WebAPI.Model.Placeholders;
    using CylaLia.WebAPI.Model.UI.AppDescription;
    using CylaLia.WebAPI.Model.UI.Workflows;
    using CylaLia.WebAPI.Model.UI.Workflows.Response;
    using CylaLia.WebAPI.Model.Enums;
    using NewWebAPIClients.Actions;
    using NewWebAPIClients.Exceptions;
    using NewWebAPIClients.Factory;
    using CylaLia.Tools.CF;
    using OpenNETCF.IoC;
    using OpenNETCF.IoC.UI;
    using Renvaren.Controls.MessageBox;
    using NewWebAPIClients.WorkItems;
    using static CylaLia.Tools.CF.Windows;
    using CylaLia.Controls.Controls;
    using Renvaren.Controls.OutlookControls;
    using Renvaren.Controls.NumericUpDown;
    using CylaLia.Scanner;
    using System.IO;
    using System.Net;
    using CylaLia.Controls.Forms;
    using System.Threading;
    using Renvaren.Controls.AdvancedList;
    using Renvaren.Controls.CommonControls;
    using CylaLia.WebAPI.Model.Actions;
    using NLog;

    public partial class WorkflowPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// Object for locking
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Logger
        /// </summary>
        private Logger _log = NLog.LogManager.GetLogger("CF");

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowPresenter"/> class.
        /// </summary>
        public WorkflowPresenter()
        {
            // While CallFromScanner is true, LoadToView does not move focus to the step's
            // configured field. It starts false.
            CallFromScanner = false;
        }

        /// <summary>
        /// Handler for PropertyChanged event
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// Gets the workflow service.
        /// </summary>
        /// <value>The workflow service.</value>
        private WorkflowsService WorkflowService
        {
            // Fetched from RootWorkItem's services on every access, so each call uses whatever
            // instance is registered at that moment.
            get { return RootWorkItem.Services.Get<WorkflowsService>(); }
        }

        /// <summary>
        /// Value indicating whether forward navigation is allowed.
        /// </summary>
        private bool m_forwardAllowed;

        /// <summary>
        /// Value indicating whether backward navigation is allowed.
        /// </summary>
        private bool m_backwardAllowed;

        /// <summary>
        /// Gets the work item.
        /// </summary>
        /// <value>The work item.</value>
        internal WorkflowWorkItem WorkItem
        {
            get
            {
                // The getter also changes state. If no work item is registered under the current
                // Uid, Uid is set to the key of the last registered work item and the lookup is
                // repeated with that key.
                var wi = RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
                if (wi == null)
                {
                    Uid = RootWorkItem.WorkItems.LastOrDefault().Key;
                }
                else
                {
                    return wi;
                }

                return RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
            }
        }


        /// <summary>
        /// The ForwardAllowed and BackwardAllowed setters raise this event through
        /// propertyChangedHandler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The add and remove accessors are synchronized on this instance, so subscribing and
            // unsubscribing from other threads cannot corrupt the delegate chain in propertyChangedHandler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add { propertyChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove { propertyChangedHandler -= value; }
        }
        /// <summary>
        /// LoadToView checks this flag before it focuses the control bound to the step's focused
        /// field.
        /// </summary>
        public bool CallFromScanner { get; set; }

        /// <summary>
        /// When false, LoadToView skips the step's Refresh actions. LoadToView(int, bool) sets it
        /// for a single call and then puts it back to true.
        /// </summary>
        private bool _refresh = true;

        /// <summary>
        /// Finds the view registered under the current step's name and returns the first CTList
        /// among its direct child controls, or null if it holds none.
        /// </summary>
        public CTList GetCurrentCList()
        {
            // GetCurrentView takes the same lockObject, so this lookup cannot run while a view is
            // being built or replaced.
            lock (lockObject)
            {
                var currStep = WorkflowService.CurrStep;
                var st = WorkflowService.Workflow.Steps[currStep];
                // Views are matched to steps by name, ignoring case. When nothing matches,
                // FirstOrDefault yields a default pair whose Value is null.
                var view = WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart;
                foreach (var control in view.Controls)
                {
                    if (control is CTList)
                    {
                        return control as CTList;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the cached view for the current step, or builds a new CTSmartPart from the
        /// step's item descriptions and registers it in the work item under the step name.
        /// </summary>
        public ISmartPart GetCurrentView()
        {
            lock (lockObject)
            {
                var currStep = WorkflowService.CurrStep;
                var st = WorkflowService.Workflow.Steps[currStep];
                var exisitingView = WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase));
                if (exisitingView.Value != null)
                {
                    // A step whose BeforeStep is "Refresh" never reuses its cached view. The old
                    // view is closed in the workspace, removed from SmartParts and disposed, and a
                    // new view is built below. For any other step the cached view is returned as
                    // it is.
                    if (st.BeforeStep != null && st.BeforeStep.Equals("Refresh", StringComparison.OrdinalIgnoreCase))
                    {
                        // The reference is taken before removal so that Dispose is called on that
                        // same object after it has left both the workspace and the collection.
                        IDisposable object2remove = exisitingView.Value;
                        WorkflowService.Workspace.Close(exisitingView.Value);
                        WorkItem.SmartParts.Remove(exisitingView.Value);
                        if (object2remove != null)
                            object2remove.Dispose();
                    }
                    else
                    {
                        return exisitingView.Value;
                    }
                }

                // The new view is registered under the step name because GetCurrentCList,
                // tbx_TextChanged, LoadToView and ResetFilter all find it by that name.
                var view = new CTSmartPart();
                view.BorderStyle = BorderStyle.FixedSingle;
                view.BackColor = System.Drawing.Color.White;
                view.Name = st.Name;
                view.HiddenName = st.HiddenName;
                WorkItem.SmartParts.Add(view, view.Name);
                var keyboardActionService = RootWorkItem.Services.Get<KeyboardShortcutService>();

                // Items are walked from last to first, so controls are added to the view in the
                // reverse of their order in the step description.
                foreach (Item item in st.Items.Reverse())
                {
                    // The bound business item is passed in so the control can take its first value
                    // from it. A null result is not added to the view.
                    Control c = ControlFactory.CreateControl(item, WorkflowService.Workflow.DataBinding.Object);
                    if (c != null)
                        view.Controls.Add(c);
                    // Only items with at least one action get a keyboard shortcut, event wiring
                    // and an entry in WorkItem.Items.
                    if (item.Specyfic != null && item.Specyfic.Actions != null && item.Specyfic.Actions.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(item.Specyfic.KeyBinding))
                        {
                            // KeyBinding is parsed into Keys ignoring case. A name that matches no
                            // Keys member makes Enum.Parse throw. The shortcut is registered
                            // against the view name and the item's Uid.
                            var key = (Keys)Enum.Parse(typeof(Keys), item.Specyfic.KeyBinding, true);
                            keyboardActionService.RegisterShortcut((int)key, view.Name, item.Uid);
                        }

                        // Only the first action's OnEvent decides which event is wired, and the
                        // codes are compared as strings. "3" wires a click, "99" a list's
                        // SelectedValue, "98" a list's ButtonClick plus SelectedValue, "97" a
                        // combo's SelectedValueChanged, and "0" text changes to the filter
                        // handler.
                        var action = item.Specyfic.Actions.First();
                        if (action.OnEvent != null && action.OnEvent.Equals("3", StringComparison.OrdinalIgnoreCase))
                        {
                            // CTExpanderCF raises its own OnClick, so it is wired there instead of
                            // to the base Click event.
                            var expander = c as CTExpanderCF;
                            if (expander == null)
                                c.Click += c_Click;
                            else
                                expander.OnClick += c_Click;

                        }
                        else if (action.OnEvent != null && action.OnEvent.Equals("99", StringComparison.OrdinalIgnoreCase))
                        {
                            ((CTList)c).SelectedValue += c_Click;
                        }
                        else if (action.OnEvent != null && action.OnEvent.Equals("98", StringComparison.OrdinalIgnoreCase))
                        {
                            var ctlist = c as CTList;
                            ctlist.ButtonClick += c_Click;
                            ((CTList)c).SelectedValue += c_Click;
                        }
                        else if (action.OnEvent != null && action.OnEvent.Equals("97", StringComparison.OrdinalIgnoreCase))
                        {
                            // Code "97" is wired only when the control really is a CTCombo. For
                            // any other control type nothing is attached.
                            var ctcombo = c as CTCombo;
                            if (ctcombo != null)
                                ctcombo.SelectedValueChanged += c_Click;
                        }
                        else if (action.OnEvent != null && action.OnEvent.Equals("0", StringComparison.OrdinalIgnoreCase))
                        {
                            // Text changes go to tbx_TextChanged, which reads the sender as a
                            // CTTextBox2 and filters the lists in the current view.
                            c.TextChanged += this.tbx_TextChanged;
                        }

                        // Unlike the checks above, code "100" is searched for in every action of
                        // the item. A templated-row handler can therefore be added on top of the
                        // event chosen by the first action.
                        if (item.Specyfic.Actions.Any(x => x.OnEvent != null && x.OnEvent.Equals("100", StringComparison.OrdinalIgnoreCase)))
                        {
                            var ctList = c as CTList;
                            ctList.CellClickForTemplatedRow += c_ClickTemplatedRow;
                        }

                        _log.Trace("Addding to comntainer: {0}", c.Name);
                        // The action list is stored under the control name. When a name is already
                        // present, the list stored first stays, including when a Refresh step
                        // rebuilds its view with controls of the same names.
                        if (!WorkItem.Items.Contains(c.Name))
                            WorkItem.Items.Add(item.Specyfic.Actions, c.Name);
                    }


                    if (item.Specyfic.Databind != null)
                    {
                        // A local binding only affects a CTList. An empty Url selects the first
                        // child of the bound business item. Any other Url selects the child whose
                        // Id equals the Url, ignoring case.
                        if (item.Specyfic.Databind.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                        {
                            var l = c as CTList;
                            if (l != null)
                            {
                                SubBusinessItem subBusinessItem = null;
                                if (string.IsNullOrEmpty(item.Specyfic.Databind.Url))
                                {
                                    subBusinessItem = WorkflowService.Workflow.DataBinding.Object.Childs.FirstOrDefault();
                                }
                                else
                                {
                                    var x = new SubBusinessItemContainers();
                                    x.GetItemProperties(null);
                                    subBusinessItem =
                                        WorkflowService.Workflow.DataBinding.Object.Childs.FirstOrDefault(
                                            sbi => sbi.Id.Equals(item.Specyfic.Databind.Url, StringComparison.OrdinalIgnoreCase));
                                }

                                if (subBusinessItem != null)
                                {
                                    // A list that already has a LocalDataSource keeps that object
                                    // and only its Datasource is swapped. A new LocalDataSource is
                                    // created only when the list has none.
                                    var ls = l.DataConnector as LocalDataSource;
                                    if (ls == null)
                                    {

                                        // The first array holds every display column alias and the
                                        // second only the visible ones. For example, columns A
                                        // (visible) and B (hidden) give {A, B} and {A}.
                                        ls = new LocalDataSource(
                                            subBusinessItem,
                                            item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                            item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray());
                                        l.DataConnector = ls;
                                    }
                                    else
                                    {
                                        ls.Datasource = subBusinessItem;
                                    }

                                    l.Reload();
                                }
                            }
                        }

                        if (item.Specyfic.Databind.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                        {
                            var conn = RootWorkItem.Items.GetOrCreate<ServerConnection>(Constants.Connection);
                            // ResolveUrl fills the [{...}] placeholders in the bind Url.
                            // ProcessUrlContentForList collects the business items named by
                            // UrlContent into urlData, which the data source carries as
                            // Urlcontent.
                            var webServerUrl = ResolveUrl(item);
                            var urlData = new BusinessItemPlaceholder();
                            ProcessUrlContentForList(item.Specyfic.Databind.UrlContent, urlData);
                            var list = c as CTList;

                            // A CTList gets a RemoteDataSource that knows the BindField. A CTCombo
                            // gets an AcbRemoteDataSource without it. A CTComboPicker gets a
                            // RemoteDataSource on its inner CTList.
                            if (list != null)
                            {
                                var remoteDataSource = new RemoteDataSource(
                                    webServerUrl,
                                    item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                    item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray(), item.Specyfic.Databind.BindField)
                                {
                                    Urlcontent = urlData,
                                };
                                list.DataConnector = remoteDataSource;
                                list.LoadData();
                            }
                            else
                            {
                                var combo = c as CTCombo;
                                if (combo != null)
                                {
                                    var acbremoteDataSource = new AcbRemoteDataSource(
                                        webServerUrl,
                                        item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                        item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray())
                                    {
                                        Urlcontent = urlData,
                                    };
                                    combo.DataConnector = acbremoteDataSource;
                                    combo.LoadData();
                                    // The combo is enabled only when LoadData filled it with at
                                    // least one item.
                                    if (combo.Items.Count == 0)
                                    {
                                        combo.Enabled = false;
                                    }
                                    else
                                    {
                                        combo.Enabled = true;
                                    }
                                }

                                // This check does not depend on the CTCombo check above, so it
                                // runs for any control that is not a CTList.
                                var combopicker = c as CTComboPicker;
                                if (combopicker != null)
                                {
                                    var remoteDataSource = new RemoteDataSource(
                                        webServerUrl,
                                        item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                        item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray(), item.Specyfic.Databind.BindField)
                                    {
                                        Urlcontent = urlData,
                                    };
                                    combopicker.CTList.DataConnector = remoteDataSource;
                                    combopicker.CTList.LoadData();
                                }
                            }
                        }
                    }

                }

                // The weight scale control is added only when all three hold: the step enables
                // weight, the settings enable the scale, and the scale service reports it is
                // connected.
                if (st.WeightEnabled && CylaLia.Tools.Common.WeightScale.WeightScaleSettings.Manager.WeightScaleEnabled
                        && CylaLia.Tools.Common.WeightScale.WeightScaleManager.Manager.WeightScaleService.Connected)
                {
                    var ctApp = RootWorkItem.Items.Get<CT_Application>("App:description");
                    var ctWeightScale = new CTWeightScale(ctApp.WidthFactor, ctApp.HeightFactor);
                    // The scale control receives WorkflowService's methods that attach and detach
                    // the barcode scanner event handler.
                    ctWeightScale.RegisterAddGlobalScannerAction(new System.Action(WorkflowService.AddBarcode_ScannerEvent));
                    ctWeightScale.RegisterRemoveGlobalScannerAction(new System.Action(WorkflowService.RemoveBarcode_ScannerEvent));
                    view.Controls.Add(ctWeightScale);
                    // BringToFront raises the scale control above the step controls added earlier.
                    ctWeightScale.BringToFront();
                }

                return view;
            }
        }

        /// <summary>
        /// Fills urlData from a UrlContent string. Only the first dot-separated part is used, and
        /// it must start with "workflow" (case-insensitive). Plain "workflow" adds the current
        /// workflow's object. "workflow:[{Sequence}]" adds the objects of stacked workflows.
        /// "workflow:[{Parent}]" adds the previous stacked workflow's object. "workflow:Order" adds
        /// the object of the workflow registered as "order". An empty string, or a first part that
        /// does not start with "workflow", adds nothing.
        /// </summary>
        private void ProcessUrlContentForList(string urlContent, BusinessItemPlaceholder urlData)
        {
            if (!string.IsNullOrEmpty(urlContent))
            {
                var urlComponents = urlContent.Split('.');
                if (urlComponents[0].ToLowerInvariant().StartsWith("workflow"))
                {
                    if (urlComponents[0].Contains(":"))
                    {
                        var workflowParams = urlComponents[0].Split(':');

                        Workflow w = null;
                        // Brackets and braces are trimmed only for the Sequence test. For example,
                        // "[{Sequence}]" becomes "Sequence", while the Parent test below compares
                        // the untrimmed text.
                        var key = workflowParams[1].Trim('[', '{', '}', ']');
                        if (key.Equals("Sequence", StringComparison.OrdinalIgnoreCase))
                        {
                            // Stacked workflows whose WorkflowID contains "Menu" or "Container"
                            // (case-insensitive) are left out. The business objects of the rest
                            // are added in stack order.
                            urlData.BusinessItems.AddRange(
                                WorkflowService.Stack.Where(prp => prp.DataBinding.Object.WorkflowID.IndexOf("Menu", StringComparison.OrdinalIgnoreCase) == -1 && prp.DataBinding.Object.WorkflowID.IndexOf("Container", StringComparison.OrdinalIgnoreCase) == -1).Select(ww => ww.DataBinding.Object));
                            // When exactly one object qualifies, it is added a second time, so the
                            // placeholder then holds two entries that refer to the same object.
                            if (urlData.BusinessItems.Count == 1)
                            {
                                urlData.BusinessItems.Add(urlData.BusinessItems[0]);
                            }
                        }
                        else if (!workflowParams[1].Equals("[{Parent}]", StringComparison.OrdinalIgnoreCase))
                        {
                            // Any other name is looked up in RootWorkItem.Items in lower case. For
                            // example, "Order" is looked up as "order". If nothing is registered
                            // under that key, w stays null and nothing is added.
                            w = RootWorkItem.Items.Get<Workflow>(workflowParams[1].ToLowerInvariant());

                        }
                        else
                        {
                            // The element before the stack's current position is taken. When
                            // CurrentPosition is 0, the index is -1, ElementAtOrDefault returns
                            // null and nothing is added.
                            w = WorkflowService.Stack.ElementAtOrDefault(WorkflowService.Stack.CurrentPosition - 1);
                        }

                        if (w != null)
                        {
                            urlData.BusinessItems.Add(w.DataBinding.Object);
                        }
                    }
                    else
                    {
                        urlData.BusinessItems.Add(WorkflowService.Workflow.DataBinding.Object);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a filter text box to the lists of the current view. The text is escaped, and a
        /// value equal to the one cached in Tag is ignored. Fewer than two escaped characters clear
        /// the filters. Longer text is written into the query parameters of the first list for each
        /// "filter" action.
        /// </summary>
        private void tbx_TextChanged(object sender, EventArgs e)
        {
            var textbox = sender as CTTextBox2;

            // The text is escaped for use in a URL, and any %2A is turned back into '*' so
            // wildcards reach the data source as written. For example, "ab c" becomes "ab%20c".
            var s = Uri.EscapeDataString(textbox.Text);
            s = s.Replace("%2A", "*");
            // Tag holds the last escaped text that was handled. The same text arriving again
            // returns before any reload, so LoadToView can call this handler after every load and
            // the lists are filtered only when the text has changed.
            var alreadyFiltred = textbox.Tag != null && textbox.Tag.Equals(s);
            textbox.Tag = s;
            if (alreadyFiltred)
                return;

            var st = WorkflowService.Workflow.Steps[WorkflowService.CurrStep];

            var view = WorkItem.SmartParts.FirstOrDefault(ss => ss.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart;

            var workflowPlaceholder = WorkflowService.Workflow.DataBinding;
            // The length is measured on the escaped string. A single "a" has length 1 and clears
            // the filters, while a single "é" escapes to "%C3%A9", has length 6 and is applied.
            if (s.Length < 2)
            {
                // When clearing, the first list with a RemoteDataSource is cleared and reloaded
                // only if it has query parameters, and the loop stops at that list either way.
                // Lists with a LocalDataSource that come before it are always cleared and
                // reloaded.
                foreach (var control in view.Controls)
                {
                    if (control is CTList)
                    {
                        var remote = (control as CTList).DataConnector as RemoteDataSource;
                        if (remote != null)
                        {
                            if (remote.QueryParams.Count > 0)
                            {
                                remote.QueryParams.Clear();
                                (control as CTList).ScrollPos = 0;
                                (control as CTList).Reload();
                            }
                            break;
                        }

                        var local = (control as CTList).DataConnector as LocalDataSource;
                        if (local != null)
                        {
                            local.QueryParams.Clear();
                            (control as CTList).ScrollPos = 0;
                            (control as CTList).Reload();
                        }
                    }
                }
                return;
            }

            // The work item is looked up by Uid directly. The action list was stored under the
            // text box name by GetCurrentView or AttachEvents.
            var current = RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
            var actions = current.Items.Get<ActionDescription[]>(textbox.Name);
            foreach (var action in actions)
            {
                // For each "filter" action, only the first CTList in the view is handled, because
                // the loop breaks after it.
                if (action.Type.Equals("filter", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var control in view.Controls)
                    {
                        if (control is CTList)
                        {
                            Dictionary<string, object> qParams = null;
                            var remote = (control as CTList).DataConnector as RemoteDataSource;
                            if (remote != null)
                            {
                                qParams = remote.QueryParams;
                            }
                            else
                            {
                                var local = (control as CTList).DataConnector as LocalDataSource;
                                if (local != null)
                                {
                                    qParams = local.QueryParams;
                                }
                            }

                            // The scan stops for this action when the list has neither a remote
                            // nor a local source, or when the action has no parameters.
                            if (qParams == null || action.Parameters == null || action.Parameters.Length <= 0)
                                break;

                            foreach (var prp in action.Parameters)
                            {
                                // Every parameter name gets the same text. Parameters "code" and
                                // "name" with text "ab" give qParams["code"] = "ab" and
                                // qParams["name"] = "ab".
                                qParams[prp.Name] = s;
                            }
                            // The URL content is taken from the step's first item with Type 12,
                            // not necessarily from the list being filtered. It is rebuilt on each
                            // filter so that it reflects the current workflow state, and only a
                            // remote source receives it.
                            var item = st.Items.FirstOrDefault(prp => prp.Type == 12);
                            if (!string.IsNullOrEmpty(item.Specyfic.Databind.UrlContent))
                            {
                                var urlData = new BusinessItemPlaceholder();
                                ProcessUrlContentForList(item.Specyfic.Databind.UrlContent, urlData);
                                if (remote != null)
                                    remote.Urlcontent = urlData;
                            }
                            (control as CTList).ScrollPos = 0;
                            (control as CTList).Reload();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each [{path}] in the item's bind Url with the value that
        /// PresenterTools.GetParameterValue finds for the dot-separated path, URL-encoded. A null
        /// value removes the placeholder. A Url without "[{" is returned unchanged.
        /// </summary>
        private string ResolveUrl(Item item)
        {
            var webServerUrl = item.Specyfic.Databind.Url;
            if (webServerUrl.Contains("[{"))
            {
                // The lazy pattern makes "[{a}]x[{b}]" yield two matches, "a" and "b", instead of
                // one match spanning both.
                var matches = System.Text.RegularExpressions.Regex.Matches(item.Specyfic.Databind.Url, @"\[{(.*?)}\]");
                if (matches.Count > 0)
                {
                    foreach (System.Text.RegularExpressions.Match m in matches)
                    {
                        var valueParameter = new ActionParameter();
                        PresenterTools.GetParameterValue(this, valueParameter, m.Groups[1].Value.Split('.'));
                        if (valueParameter.Value != null)
                        {
                            // String.Replace swaps every occurrence of the placeholder text. A
                            // placeholder that appears twice is filled by its first match, and its
                            // later match finds nothing left to replace.
                            webServerUrl = webServerUrl.Replace(m.Value, CylaLia.Tools.CF.WebUtility.UrlEncode(valueParameter.Value.ToString()));
                        }
                        else
                        {
                            webServerUrl = webServerUrl.Replace(m.Value, "");
                        }
                    }
                }
            }

            return webServerUrl;
        }

        /// <summary>
        /// Handles clicks and selections on controls wired by GetCurrentView or AttachEvents. It
        /// reads the control's stored action list, adjusts it for templated lists, and runs each
        /// action in order until a remote action returns a status other than None or an action with
        /// IgnoreNextActions has run. Errors are reported in message boxes and do not escape the
        /// handler.
        /// </summary>
        private void c_Click(object sender, EventArgs e)
        {
            TimeWatcher watcher = new TimeWatcher();
            Control c = sender as Control;
            c.Focus();
            watcher.AddParameters("Click");
            watcher.AddParameters(c.Name);
            var wi = RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
            try
            {
                var actions = wi.Items.Get<ActionDescription[]>(c.Name);
                // For a CTList with templates, a cell event runs the actions whose Id equals the
                // cell name, each with a "row" parameter added. A row event runs the
                // "selectAction" action with selectionType, row and selected parameters added. Any
                // other event on such a list runs no action.
                if (sender is CTList && (sender as CTList).CTTeplates != null)
                {
                    if (e is Renvaren.Controls.AdvancedList.CellEventArgs)
                    {
                        var eArgs = e as Renvaren.Controls.AdvancedList.CellEventArgs;
                        var clickAction = actions.Where(a => a.Id.Equals(eArgs.Cell.Name, StringComparison.OrdinalIgnoreCase));

                        // The matching actions are copied through a JSON round trip, so the
                        // parameters added below do not change the lists stored in the work item.
                        // Actions whose Parameters are null get no "row" parameter.
                        var actionCopy = Newtonsoft.Json.JsonConvert.SerializeObject(clickAction);
                        var cloneActions = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionDescription[]>(actionCopy);
                        foreach (var action in cloneActions)
                        {
                            if (action.Parameters != null)
                            {
                                var prms = action.Parameters.ToList();
                                prms.Add(new ActionParameter() { Type = "uri", Name = "row", Value = eArgs.RowIndex.ToString() });
                                action.Parameters = prms.ToArray();
                            }
                        }
                        actions = cloneActions;
                    }
                    else
                    {
                        var rArgs = e as Renvaren.Controls.AdvancedList.RowEventArgs;
                        if (rArgs != null)
                        {
                            // First throws when no stored action has the Id "selectAction". The
                            // exception is caught by the general handler below, which logs it and
                            // shows the application error message.
                            var clickAction = actions.First(a => a.Id.Equals("selectAction", StringComparison.OrdinalIgnoreCase));
                            var actionCopy = Newtonsoft.Json.JsonConvert.SerializeObject(clickAction);
                            var cloneAction = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionDescription>(actionCopy);
                            var prms = cloneAction.Parameters.ToList();
                            prms.Add(new ActionParameter() { Type = "uri", Name = "selectionType", Value = "select" });
                            prms.Add(new ActionParameter() { Type = "uri", Name = "row", Value = rArgs.RowIndex.ToString() });
                            // The row's current Selected state is sent as text, for example "True"
                            // or "False".
                            prms.Add(new ActionParameter() { Type = "uri", Name = "selected", Value = rArgs.DataRow.Selected.ToString() });
                            cloneAction.Parameters = prms.ToArray();
                            actions = new ActionDescription[] { cloneAction };
                        }
                        else
                        {
                            // An empty list makes the loop below run nothing.
                            actions = new ActionDescription[] { };
                        }
                    }
                }
                // HandleRemoteAction reads the current view back into the model only while this
                // flag is false, and then sets it. Within one click the view is read back at most
                // once for remote actions. HandleLocalAction's return value replaces the flag
                // after each local action.
                bool viewLoaded = false;
                foreach (var action in actions)
                {
                    // Action types are compared without regard to case. A type other than "local"
                    // or "remote" is passed over, but its IgnoreNextActions still applies.
                    if (action.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ConditionAction.ToDoLoad(WorkflowService.Workflow.DataBinding.Object, action))
                            continue;
                        // A local action whose ToName parameter names the workflow already on top
                        // of the stack is skipped.
                        if (IsNotValidQuitAction(action))
                            continue;
                        var localWatcher = new TimeWatcher();
                        localWatcher.AddParameters("LocalAction");
                        localWatcher.AddParameters(action.Return);
                        viewLoaded = HandleLocalAction(sender, viewLoaded, action);
                        localWatcher.LogTime();
                    }
                    else if (action.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ConditionAction.ToDoLoad(WorkflowService.Workflow.DataBinding.Object, action))
                            continue;
                        var remoteWatcher = new TimeWatcher();
                        remoteWatcher.AddParameters("RemoteAction");
                        remoteWatcher.AddParameters(action.Url);
                        Status response = HandleRemoteAction(sender, ref viewLoaded, action);
                        remoteWatcher.LogTime();
                        // A remote action with any status but None, including Break and the
                        // client cancel codes, stops the remaining actions. A message is shown
                        // only if one is set.
                        if (response.Code != ErrorCode.None)
                        {
                            if (!string.IsNullOrEmpty(response.Message))
                                MessageBoxEx.Show(response.Message);
                            break;
                        }
                    }

                    // IgnoreNextActions ends the list after this action once it has run; an action
                    // whose condition did not hold was passed over above, and the list goes on.
                    if (action.Condition != null && action.Condition.IgnoreNextActions)
                        break;
                }
            }
            catch (WebException webEx)
            {
                // The response body replaces the exception message when it can be read. If the
                // exception has no response or reading fails, the inner catch only logs, and no
                // message box appears.
                try
                {
                    _log.Error("Error on request:");
                    _log.Error(webEx);

                    string errorMessage;
                    errorMessage = webEx.Message;
                    using (var streamReader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        errorMessage = streamReader.ReadToEnd();
                    }
                    webEx.Response.Close();
                    _log.Error(errorMessage);
                    MessageBoxEx.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                catch (Exception ex2)
                {
                    _log.ErrorException(webEx.Message, ex2);
                }
            }
            catch (PropertyNotSetException)
            {
                // A PropertyNotSetException is reported with a translated message about empty
                // required fields, and the exception itself is not logged.
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("The required fields are empty."), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                _log.ErrorException(ex.Message, ex);
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("An application error occurred. If problem will occur again please report it to the system administrator."));
            }
            finally
            {
                // Whether the actions succeeded or threw, queued mouse clicks are cleared and the
                // overall click time is logged.
                CylaLia.Tools.CF.Windows.Manager.ClearMouseClickQueue();
                watcher.LogTime();
            }
            return;
        }

        /// <summary>
        /// Works like c_Click for events wired with OnEvent code "100". For a templated CTList it
        /// runs copies of the actions whose Id is "rowClickAction" and adds no row parameters. It
        /// has no IgnoreNextActions check, so only a remote status other than None stops the list.
        /// </summary>
        private void c_ClickTemplatedRow(object sender, EventArgs e)
        {
            TimeWatcher watcher = new TimeWatcher();
            Control c = sender as Control;
            c.Focus();
            watcher.AddParameters("Click");
            watcher.AddParameters(c.Name);
            var wi = RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
            try
            {
                var actions = wi.Items.Get<ActionDescription[]>(c.Name);
                if (sender is CTList && (sender as CTList).CTTeplates != null)
                {
                    var clickAction = actions.Where(a => a.Id.Equals("rowClickAction", StringComparison.OrdinalIgnoreCase));
                    var actionCopy = Newtonsoft.Json.JsonConvert.SerializeObject(clickAction);
                    var cloneActions = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionDescription[]>(actionCopy);
                    actions = cloneActions;
                }
                bool viewLoaded = false;
                foreach (var action in actions)
                {
                    if (action.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ConditionAction.ToDoLoad(WorkflowService.Workflow.DataBinding.Object, action))
                            continue;
                        if (IsNotValidQuitAction(action))
                            continue;
                        var localWatcher = new TimeWatcher();
                        localWatcher.AddParameters("LocalAction");
                        localWatcher.AddParameters(action.Return);
                        viewLoaded = HandleLocalAction(sender, viewLoaded, action);
                        localWatcher.LogTime();
                    }
                    else if (action.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ConditionAction.ToDoLoad(WorkflowService.Workflow.DataBinding.Object, action))
                            continue;
                        var remoteWatcher = new TimeWatcher();
                        remoteWatcher.AddParameters("RemoteAction");
                        remoteWatcher.AddParameters(action.Url);
                        Status response = HandleRemoteAction(sender, ref viewLoaded, action);
                        remoteWatcher.LogTime();
                        if (response.Code != ErrorCode.None)
                        {
                            if (!string.IsNullOrEmpty(response.Message))
                                MessageBoxEx.Show(response.Message);
                            break;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                try
                {
                    _log.Error("Error on request:");
                    _log.Error(webEx);
                    string errorMessage;
                    errorMessage = webEx.Message;
                    using (var streamReader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        errorMessage = streamReader.ReadToEnd();
                    }
                    webEx.Response.Close();
                    _log.Error(errorMessage);
                    MessageBoxEx.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                catch (Exception ex2)
                {
                    _log.ErrorException(webEx.Message, ex2);
                }
            }
            catch (PropertyNotSetException)
            {
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("The required fields are empty."), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                _log.ErrorException(ex.Message, ex);
                MessageBoxEx.Show(Translator.CurrentTranslator.Translate("An application error occurred. If problem will occur again please report it to the system administrator."));
            }
            finally
            {
                CylaLia.Tools.CF.Windows.Manager.ClearMouseClickQueue();
                watcher.LogTime();
            }
            return;
        }

        /// <summary>
        /// Returns true when the first ToName parameter equals the name of the workflow on top of
        /// the stack, ignoring case. For example, ToName "Menu" with "menu" on top gives true. A
        /// null action, null parameters or no ToName parameter gives false.
        /// </summary>
        private bool IsNotValidQuitAction(CylaLia.WebAPI.Model.UI.AppDescription.ActionDescription act)
        {
            if (act == null || act.Parameters == null)
                return false;

            foreach (var p in act.Parameters)
            {
                if (p.Name.Equals("ToName", StringComparison.OrdinalIgnoreCase))
                {
                    return p.Value.Equals(GetLastStack().Name, StringComparison.CurrentCultureIgnoreCase);
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a cloned copy of a remote action and turns the reply into a Status. Code None lets
        /// the caller go on to its next action. ServerError, clientError and Break make c_Click
        /// stop, and LoadToView returns early on Break. Question, Options, BusinessItem input and
        /// ShowMessageAndContinue replies call this method again with the same clone, with added
        /// parameters for the first three. The nested call's status is returned.
        /// </summary>
        internal Status HandleRemoteAction(object sender, ref bool viewLoaded, ActionDescription act)
        {
            Status status = new Status();
            // The flag is passed by reference so that the first remote action of a batch reads the
            // current view into the model and later ones skip it. LoadToView passes true, so its
            // refresh actions never read the view back.
            if (!viewLoaded)
            {
                LoadFromCurrentView(WorkflowService.CurrStep, true, "");
                viewLoaded = true;
            }
            var conn = RootWorkItem.Items.GetOrCreate<ServerConnection>(Constants.Connection);
            // The JSON round trip gives a private copy. URL substitution, parameter processing and
            // the parameters added by dialogs never change the action stored for the control.
            var actionCopy = Newtonsoft.Json.JsonConvert.SerializeObject(act);
            var cloneAction = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionDescription>(actionCopy);
            var webServerUrl = cloneAction.Url;
            if (webServerUrl.Contains("[{"))
            {
                var matches = Regex.Matches(cloneAction.Url, @"\[{(.*?)}\]");
                if (matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {
                        // Only the second dot-separated part of a placeholder names the header
                        // property of the current business item. For example, "[{Header.DocNo}]"
                        // is replaced with the URL-encoded value of header "DocNo".
                        webServerUrl = webServerUrl.Replace(m.Value, CylaLia.Tools.CF.WebUtility.UrlEncode((WorkflowService.Workflow.DataBinding.Object.Header.FirstOrDefault(p => p.Name.Equals(m.Groups[1].Value.Split('.')[1], StringComparison.OrdinalIgnoreCase))).Value.ToString()));
                    }
                    cloneAction.Url = webServerUrl;
                }
            }

            PresenterTools.ProcessActionParameters(sender, cloneAction);
            cloneAction.Return = PresenterTools.ProcessParameterSpecialString(cloneAction.Return);
            // A Return of "workflow" (case-insensitive) resets the view's filter cache and passes
            // the action to ActionsService.HandleAction. Nothing is sent from this method in that
            // case, and the status stays None.
            if (cloneAction.Return.Equals("workflow", StringComparison.OrdinalIgnoreCase))
            {
                var actionsService = RootWorkItem.Services.Get<ActionsService>();
                var awatcher = new TimeWatcher();
                awatcher.AddParameters("HandleActionWorkflow");
                awatcher.AddParameters(cloneAction.Url);
                this.ResetFilter(WorkflowService.CurrStep);
                actionsService.HandleAction(cloneAction);
                awatcher.LogTime();
            }
            else
            {
                // The Return is lower-cased before splitting, so a workflow name taken from its
                // first part is already lower case when it is used as a key below.
                var returnParams = cloneAction.Return.ToLowerInvariant().Split('.');
                ConnectionResult res = null;
                try
                {
                    // A Return of "save" sends the action as a POST. Any other Return sends it as
                    // a PUT. Both use an empty relative path.
                    if (cloneAction.Return.Equals("save", StringComparison.OrdinalIgnoreCase))
                    {
                        res = conn.Post("", cloneAction);
                    }
                    else
                    {
                        res = conn.Put("", cloneAction);
                    }
                }
                catch (WebException wEx)
                {
                    status.Code = ErrorCode.ServerError;
                    status.Message = wEx.Message;
                    try
                    {
                        string errorMessage;
                        errorMessage = wEx.Message;
                        using (var streamReader = new StreamReader(wEx.Response.GetResponseStream()))
                        {
                            errorMessage = streamReader.ReadToEnd();
                        }
                        status.Code = ErrorCode.ServerError;
                        status.Message = errorMessage;
                    }
                    catch
                    {
                    }
                    // When the request fails, the body read from the WebException becomes the
                    // status message. If reading it fails, the status carries the exception message.
                    return status;
                }

                // 201 Created shows the response text, if any, and returns None. 204 NoContent
                // returns None without any message.
                if (res.StatusCode == HttpStatusCode.Created)
                {
                    var errMsg = res.ResponseContent;
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        MessageBoxEx.Show(errMsg);
                    }
                    return status;
                }
                else if (res.StatusCode == HttpStatusCode.NoContent)
                {
                    return status;
                }
                else if (res.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var errMsg = res.ResponseContent;
                    status.Code = ErrorCode.ServerError;
                    status.Message = errMsg;
                    if (errMsg.Equals("WMSServerNoValidLicense", StringComparison.OrdinalIgnoreCase))
                    {
                        status.Message = "";
                        MessageBoxEx.Show(Translator.CurrentTranslator.Translate("WMS Server does not have a valid license"));
                        CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), null);
                    }
                    return status;
                }


                var content = res.ResponseContent;

                // Any other status code is read according to this response header. When the header
                // is missing, the body is a business item. Otherwise its value names the reply
                // type.
                var returnedType = ConnectionTools.GetHeaderValue(res, "WMSContentType");

                if (string.IsNullOrEmpty(returnedType))
                {
                    BusinessItem newBusnisItem = null;
                    try
                    {
                        newBusnisItem = Newtonsoft.Json.JsonConvert.DeserializeObject<BusinessItem>(content);
                    }
                    catch (Exception)
                    {
                        // A body that is not a business item returns clientError with an empty
                        // message, so c_Click stops without showing anything.
                        return new Status() { Code = ErrorCode.clientError , Message=""};
                    }
                    // A Return such as "workflow:order.x" replaces the business object of the
                    // workflow registered as "order". The workflow is removed and registered again
                    // under the same lower-case key with its new object. Any other Return replaces
                    // the current workflow's object.
                    if (returnParams[0].Contains(":"))
                    {
                        var componetns = returnParams[0].Split(':');
                        Workflow w = RootWorkItem.Items.Get<Workflow>(componetns[1].ToLowerInvariant());
                        RootWorkItem.Items.Remove(w);
                        w.DataBinding.Object = newBusnisItem;
                        RootWorkItem.Items.Add(w, componetns[1]);
                        // When LoadToView is the caller (sender "LoadToView"), the view is not
                        // reloaded here because LoadToView fills it next. Otherwise LoadToView
                        // runs with refresh off, so the step's Refresh actions are not run again.
                        if (!(sender is string && sender.ToString().Equals("LoadToView", StringComparison.OrdinalIgnoreCase)))
                        {

                            LoadToView(WorkflowService.CurrStep, false);
                        }
                    }
                    else
                    {
                        WorkflowService.Workflow.DataBinding.Object = newBusnisItem;
                        if (!(sender is string && sender.ToString().Equals("LoadToView", StringComparison.OrdinalIgnoreCase)))
                        {

                            LoadToView(WorkflowService.CurrStep, false);
                        }
                    }
                }
                else
                {
                    // A Workflow reply is passed to ActionsService.ProcessWorkflow, and Break
                    // tells the callers that the step has been left.
                    if (returnedType.Equals("Workflow", StringComparison.OrdinalIgnoreCase))
                    {
                        var actionsService = RootWorkItem.Services.Get<ActionsService>();
                        var pWorkflow = Newtonsoft.Json.JsonConvert.DeserializeObject<Workflow>(content);
                        actionsService.ProcessWorkflow(pWorkflow);
                        status.Code = ErrorCode.Break;
                        return status;
                    }
                    else if (returnedType.Equals("Question", StringComparison.OrdinalIgnoreCase))
                    {
                        var question = Newtonsoft.Json.JsonConvert.DeserializeObject<Confirmation>(content);
                        if (MessageBoxEx.ShowYesCancel(question.Message, true, question.ApproveText, question.DenialText))
                        {
                            DialogResult result = DialogResult.OK;
                            var cUser = RootWorkItem.Services.Get<ConnectionUser>();
                            if (!string.IsNullOrEmpty(question.ResponsiblePerson))
                            {
                                if (!cUser.UserNameWMS.Equals(question.ResponsiblePerson, StringComparison.OrdinalIgnoreCase))
                                {
                                    using (LoginForm lForm = new LoginForm())
                                    {
                                        lForm.FormType = LoginFormType.OnlyPassword;
                                        lForm.UserName = question.ResponsiblePerson;

                                        var workflowsService = RootWorkItem.Services.Get<WorkflowsService>();
                                        if (workflowsService != null)
                                        {
                                            // The barcode scanner handler is detached while the
                                            // login dialog is open and attached again after it
                                            // closes.
                                            workflowsService.RemoveBarcode_ScannerEvent();
                                        }
                                        result = lForm.ShowDialog();
                                        if (workflowsService != null)
                                        {
                                            workflowsService.AddBarcode_ScannerEvent();
                                        }
                                    }
                                }
                            }

                            // result keeps its initial OK value when no login was needed, so
                            // approval alone is enough then.
                            if (result == DialogResult.Cancel)
                            {
                                return new Status() { Code = ErrorCode.clientError };
                            }

                            // Null parameters are treated as an empty list here before
                            // ignoreQuestion is appended.
                            var actionsToSend = new List<ActionParameter>(cloneAction.Parameters ?? new ActionParameter[0]);
                            actionsToSend.Add(new ActionParameter() { Name = "ignoreQuestion", Type = "uri", Value = "true" });

                            cloneAction.Parameters = actionsToSend.ToArray();
                            return HandleRemoteAction(sender, ref viewLoaded, cloneAction);
                        }
                        else
                        {
                            return new Status() { Code = ErrorCode.clientError, Message = "" };

                        }
                    }
                    else if (returnedType.Equals("Options", StringComparison.OrdinalIgnoreCase))
                    {
                        // An Options reply lists key/value choices. Up to 8 choices appear as a
                        // menu message box, and more appear in a full-screen dialog. The chosen
                        // key is sent under the reply's KeyName. Each menu item is 30 units high
                        // scaled by HeightFactor, for example 45 pixels at factor 1.5.
                        var valueAnswer = Newtonsoft.Json.JsonConvert.DeserializeObject<OptionSelecton>(content);
                        var commonAppDescription = RootWorkItem.Items.Get<CT_Application>("App:description");

                        var menuItems = new List<Renvaren.Controls.MessageBox.MenuItem>();
                        var resultKeyValuePair = new List<KeyValuePair<string, string>>();
                        foreach (var item in valueAnswer.Options)
                        {
                            var menuitem = new Renvaren.Controls.MessageBox.MenuItem(item.Value, item.Key);
                            menuitem.Height = (int)(30 * commonAppDescription.HeightFactor);
                            menuItems.Add(menuitem);
                            resultKeyValuePair.Add(item);
                        }
                        // "-1" means no choice. It is passed to the message box as its default
                        // result and is left in place when the full-screen dialog does not return
                        // OK, and in both cases the method returns clientError.
                        string resultInputPair = "-1";
                        if (menuItems.Count <= 8)
                            resultInputPair = MessageBoxEx.Show<string>(MessageBoxIcon.Question, false, valueAnswer.Title, "-1", menuItems.ToArray());
                        else
                        {
                            using (var formUserDialog = new FullscreenUserDialog(valueAnswer.Title, resultKeyValuePair))
                            {
                                if (formUserDialog.ShowDialog() == DialogResult.OK)
                                {
                                    resultInputPair = formUserDialog.ResultKey;
                                }
                            }
                        }


                        if (resultInputPair == "-1")
                        {
                            return new Status() { Code = ErrorCode.clientError };
                        }
                        else
                        {
                            var actionsToSend = new List<ActionParameter>(cloneAction.Parameters);
                            actionsToSend.Add(new ActionParameter() { Name = valueAnswer.KeyName, Type = "uri", Value = resultInputPair });

                            cloneAction.Parameters = actionsToSend.ToArray();
                            return HandleRemoteAction(sender, ref viewLoaded, cloneAction);
                        }
                    }
                    else if (returnedType.Equals("ActionResponse", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only a successful ActionResponse is handled. Any other status falls
                        // through and returns the status built so far, Code None. ShowMessage
                        // returns clientError carrying the message, so the caller shows it and
                        // stops.
                        ActionResponse ar = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionResponse>(content);

                        if (ar.Status == ActionStatus.Success)
                        {
                            if (ar.ShowMessage)
                            {
                                status.Code = ErrorCode.clientError;
                                status.Message = ar.Message;
                            }
                            if (ar.RefreshUI)
                            {
                                // reload model

                                ReloadNextView = true;
                                // ReloadNextView makes this LoadToView rebuild the step's remote
                                // data sources as well as copy values into the controls.
                                LoadToView(WorkflowService.CurrStep);
                            }
                            // Business item content opens an input form with the item's header
                            // fields. On OK each entered key/value is appended as a "uri"
                            // parameter and the action is resent. On cancel the method returns
                            // clientError.
                            if (ar.ContentType == ContentType.BusinessItem)
                            {
                                //dialog
                                var businessItem = Newtonsoft.Json.JsonConvert.DeserializeObject<BusinessItem>(ar.Content.ToString());

                                using (var input = new InputForm())
                                {
                                    // The input form is placed exactly over the workspace.
                                    input.Size = WorkflowService.Workspace.Size;
                                    input.Location = WorkflowService.Workspace.Location;
                                    input.InputFieldsKeys.AddRange(businessItem.Header);
                                    input.AddInputFields();
                                    if (input.ShowDialog() == DialogResult.OK)
                                    {
                                        var inputValues = input.GetInputValues();
                                        var actionsToSend = new List<ActionParameter>(cloneAction.Parameters);
                                        foreach (var i in inputValues)
                                        {
                                            actionsToSend.Add(new ActionParameter() { Name = i.Key, Type = "uri", Value = i.Value });
                                        }

                                        cloneAction.Parameters = actionsToSend.ToArray();
                                        return HandleRemoteAction(sender, ref viewLoaded, cloneAction);
                                    }
                                    else
                                    {
                                        return new Status() { Code = ErrorCode.clientError };
                                    }
                                }
                            }
                        }
                    }
                    else if (returnedType.Equals("ShowMessageAndContinue", StringComparison.OrdinalIgnoreCase))
                    {
                        // The response text is shown, then the same clone is sent again without
                        // any new parameter.
                        var errMsg = res.ResponseContent;
                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            MessageBoxEx.Show(errMsg);
                        }
                        return HandleRemoteAction(sender, ref viewLoaded, cloneAction);
                    }
                }
            }
            // Reached after a "workflow" Return and after a successful ActionResponse that neither
            // returned early nor asked for input. The code is None unless ShowMessage set
            // clientError.
            return status;
        }

        /// <summary>
        /// Passes the call to WorkflowService, which owns the workflow stack.
        /// </summary>
        internal Workflow GetLastStack()
        {
            return WorkflowService.GetLastStack();
        }

        /// <summary>
        /// Holds the last stable net weight reported by the scale.
        /// </summary>
        private decimal WeightScaleStableWeight;

        private bool WeightScaleCalculate = false;

        private void WeightStableEvent(string scaleId, WeightMeasurement e)
        {
            // The weight passes through float before it becomes decimal, so it carries no more
            // than float precision.
            WeightScaleStableWeight = (decimal)(float)e.NetWeight;
            WeightScaleCalculate = false;
        }

        /// <summary>
        /// Set to true once a tooltip menu has been built and shown.
        /// </summary>
        private bool _toolTipVisible;

        /// <summary>
        /// Shows or hides the named tooltip menu of the current workflow. The first call builds a
        /// CTExtendedMenu, registers it in RootWorkItem.Items under the tooltip name and shows it.
        /// Later calls toggle its visibility and add it back to the view if it is no longer there.
        /// A name with no matching tooltip does nothing, and any exception is only logged.
        /// </summary>
        private void ShowToolTip(string p)
        {
            try
            {
                var tooltip = WorkflowService.Workflow.ToolTips.FirstOrDefault(t => t.Name.Equals(p, StringComparison.OrdinalIgnoreCase));
                if (tooltip != null)
                {
                    var st = WorkflowService.Workflow.Steps[WorkflowService.CurrStep];
                    // If the step's view is not registered yet, GetCurrentView builds or fetches
                    // it.
                    var view = (WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart) ?? (GetCurrentView() as SmartPart);
                    var ctApp = RootWorkItem.Items.Get<CT_Application>("App:description");
                    if (RootWorkItem.Items.Contains(tooltip.Name))
                    {
                        var ttMenu = RootWorkItem.Items.Get<CTExtendedMenu>(tooltip.Name);
                        // Each call flips visibility: a shown menu is hidden, and a hidden one is
                        // shown.
                        ttMenu.Visible = !ttMenu.Visible;
                        if (!view.Controls.Contains(ttMenu))
                        {
                            // When the menu is put back into a view, its custom property bindings
                            // are applied again so they show the current business item.
                            foreach (var item in tooltip.Items)
                            {
                                if (!string.IsNullOrEmpty(item.CustomPropertyBinding))
                                {
                                    var control = ttMenu.Controls.GetControl(item.Uid);
                                    ControlFactory.SetCustomBindingForControl(item, WorkflowService.Workflow.DataBinding.Object, control);
                                }
                            }
                            view.Controls.Add(ttMenu);
                            ttMenu.BringToFront();
                        }

                    }
                    else
                    {
                        var ttMenu = new CTExtendedMenu();
                        ttMenu.Name = tooltip.Name;
                        RootWorkItem.Items.Add(ttMenu, tooltip.Name);
                        view.Controls.Add(ttMenu);
                        foreach (var item in tooltip.Items)
                        {
                            Control c = ControlFactory.CreateControl(item, WorkflowService.Workflow.DataBinding.Object);
                            if (c != null)
                            {
                                System.Threading.Thread.Sleep(5);
                                // Each control is first added to the view and then to the menu. In
                                // WinForms, adding a control to a second parent's Controls removes
                                // it from the first, so it ends up inside the menu.
                                view.Controls.Add(c);
                                System.Threading.Thread.Sleep(5);
                            }

                            if (item.Specyfic != null && item.Specyfic.Actions != null &&
                                item.Specyfic.Actions.Length > 0)
                            {
                                System.Threading.Thread.Sleep(10);
                                // Events are wired with AttachEvents, which supports fewer OnEvent
                                // codes than GetCurrentView.
                                this.AttachEvents(item, c);

                            }
                            ttMenu.Controls.Add(c);
                        }
                        System.Threading.Thread.Sleep(10);
                        // The tooltip's bounds from its description are scaled by the
                        // application's width and height factors.
                        ttMenu.Bounds = CylaLia.WebAPI.Model.RectangleTools.GetRectangle(tooltip.Bounds, ctApp.WidthFactor,
                            ctApp.HeightFactor);
                        ttMenu.Visible = true;
                        ttMenu.BringToFront();
                        _toolTipVisible = true;
                    }


                }
            }
            catch (Exception ex)
            {
                _log.ErrorException(ex.Message, ex);
            }

        }

        /// <summary>
        /// Wires a tooltip control the way GetCurrentView wires step controls, for codes "3", "99"
        /// and "0" only. Every check reads the first action's OnEvent, so at most one handler is
        /// attached. The action list is stored under the control name unless that name is already
        /// present.
        /// </summary>
        private void AttachEvents(Item item, Control c)
        {
            var wi = RootWorkItem.WorkItems.Get<WorkflowWorkItem>(this.Uid);
            var action = item.Specyfic.Actions.First();
            if (action.OnEvent != null && action.OnEvent.Equals("3", StringComparison.OrdinalIgnoreCase))
            {
                c.Click += c_Click;
            }
            if (action.OnEvent != null && action.OnEvent.Equals("99", StringComparison.OrdinalIgnoreCase))
            {
                var list = c as CTList;
                list.SelectedValue += c_Click;
            }
            if (action.OnEvent != null && action.OnEvent.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                var textBtx = c as TextBox;
                textBtx.TextChanged += this.tbx_TextChanged;

            }
            if (!wi.Items.Any(k => k.Key.Equals(c.Name)))
                wi.Items.Add(item.Specyfic.Actions, c.Name);
        }

        #region PublicProperties

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ForwardAllowed
        {
            get { return m_forwardAllowed; }
            set
            {
                m_forwardAllowed = value;

                if (propertyChangedHandler != null)
                    propertyChangedHandler(this, new PropertyChangedEventArgs("ForwardAllowed"));
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool BackwardAllowed
        {
            get { return m_backwardAllowed; }
            set
            {
                m_backwardAllowed = value;

                if (propertyChangedHandler != null)
                    propertyChangedHandler(this, new PropertyChangedEventArgs("BackwardAllowed"));
            }
        }
        /// <summary>
        /// When true, LoadToView rebuilds remote data sources. It is cleared after the first remote
        /// list or combo is rebuilt in visit order, and also when a local list reloads in a step
        /// that has no remote-bound items.
        /// </summary>
        public bool ReloadNextView { get; set; }
        #endregion
        /// <summary>
        /// Key of this presenter's work item in RootWorkItem.WorkItems. The WorkItem getter may
        /// replace it.
        /// </summary>
        public string Uid { get; set; }
        #region PublicMethods

        /// <summary>
        /// Forwards to the three-argument overload with false and an empty string.
        /// </summary>
        public void LoadFromCurrentView(int step)
        {
            LoadFromCurrentView(step, false, "");
        }

        /// <summary>
        /// Runs LoadToView(step) with _refresh set to the given value, then sets it back to true.
        /// </summary>
        public void LoadToView(int step, bool refresh)
        {
            _refresh = refresh;
            LoadToView(step);
            _refresh = true;
        }

        /// <summary>
        /// Runs the step's Refresh actions when allowed, then copies the bound business item into
        /// the step's view. Controls are visited top to bottom, left to right. Header fields are
        /// written into controls by type, local lists are reloaded, and remote sources are rebuilt
        /// when ReloadNextView is set. It ends by re-running the view's filter box.
        /// </summary>
        public void LoadToView(int step)
        {
            var st = WorkflowService.Workflow.Steps[step];

            if (st.Refresh != null && _refresh)
            {
                // viewNotChange starts true, so HandleRemoteAction does not read the view back.
                // The "LoadToView" sender stops it from calling LoadToView again.
                bool viewNotChange = true;
                foreach (ActionDescription act in st.Refresh.Actions)
                {
                    if (ConditionAction.ToDoLoad(WorkflowService.Workflow.DataBinding.Object, act))
                    {
                        if (act.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                        {
                            var refreshStatus = HandleRemoteAction("LoadToView", ref viewNotChange, act);
                            // A refresh action that returns any status other than None stops the
                            // remaining refresh actions. The view is still filled, except after
                            // Break.
                            if (refreshStatus.Code != ErrorCode.None)
                            {
                                if (!string.IsNullOrEmpty(refreshStatus.Message))
                                    MessageBoxEx.Show(refreshStatus.Message);
                                // A workflow reply has left the step, so the view is not filled.
                                if (refreshStatus.Code == ErrorCode.Break)
                                    return;
                                break;
                            }
                        }
                        else if (act.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                        {
                            // The result of a local refresh action is not used. A Return of
                            // "workflow.quit" (case-insensitive) ends LoadToView before the view
                            // is filled.
                            HandleLocalAction("LoadToView", true, act);
                            if (act.Return.ToLowerInvariant() == "workflow.quit")
                                return;
                        }
                    }
                }
            }

            if (WorkItem == null)
            {
                Uid = RootWorkItem.WorkItems.LastOrDefault().Key;
            }

            var view = WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart;

            Control filter = null;
            var focus_bf = new FocusManager(st.FocusedElement).GetByBindField();
            // The visit order matters. Focus ends on the last matching control that was not
            // already focused. The first remote control in this order is the one rebuilt for
            // ReloadNextView. The last filter box in this order is the one re-run at the end.
            foreach (var c in view.Controls.Cast<Control>().OrderBy(ctrl => ctrl.Top).ThenBy(ctrl => ctrl.Left))
            {
                var item = st.Items.FirstOrDefault(it => it.Uid.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    if (item.Specyfic.Databind != null)
                    {
                        // The control bound to the step's FocusedElement bind field gets focus
                        // unless CallFromScanner is set. Any exception from Focus is ignored.
                        if (!string.IsNullOrEmpty(focus_bf) && string.Equals(item.Specyfic.Databind.BindField, focus_bf, StringComparison.CurrentCultureIgnoreCase) && !c.Focused && !CallFromScanner)
                        {
                            try
                            {
                                c.Focus();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // A header property that is missing from the business item skips the rest
                        // of the work for that control, including list reloads and custom
                        // bindings, through continue.
                        if (item.Specyfic.Databind.DatasourceId.Equals("Header", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(item.Specyfic.Databind.BindField))
                        {
                            var property = WorkflowService.Workflow.DataBinding.Object.Header.FirstOrDefault(p => p.Name.Equals(item.Specyfic.Databind.BindField, StringComparison.OrdinalIgnoreCase));
                            if (property == null)
                                continue;

                            if (c is Renvaren.Controls.NumericUpDown.NumericUpDown)
                            {
                                (c as Renvaren.Controls.NumericUpDown.NumericUpDown).Value = Convert.ToDecimal(property.Value);
                            }
                            else if (c is CTCombo)
                            {
                                var combo = c as CTCombo;
                                if (property.Value != null)
                                {
                                    // A combo selects by the value's text when it has that entry.
                                    // Otherwise it selects by the raw value when its
                                    // AcbRemoteDataSource knows the value, and otherwise it clears
                                    // the selection. A null value leaves the combo as it is.
                                    if (combo.HasValue(property.Value.ToString()))
                                    {
                                        combo.SelectValue(property.Value.ToString());
                                    }
                                    else if (combo.DataConnector is AcbRemoteDataSource && ((AcbRemoteDataSource)combo.DataConnector).HasValue(property.Value))
                                    {
                                        combo.SelectedValue = property.Value;
                                    }
                                    else
                                    {
                                        combo.SelectedIndex = -1;
                                    }
                                }
                            }
                            else if (c is TouchCheckBox)
                            {
                                (c as TouchCheckBox).Checked = property.Value != null && (bool)property.Value;
                            }
                            else if (c is CTDatePicker)
                            {
                                var datePicker = c as CTDatePicker;
                                if (property.Value != null && !string.IsNullOrEmpty(property.Value.ToString()))
                                {
                                    // A null or empty value clears the date picker. Otherwise the
                                    // date is read through Header.GetValue<DateTime>.
                                    datePicker.Value = WorkflowService.Workflow.DataBinding.Object.Header.GetValue<DateTime>(item.Specyfic.Databind.BindField);
                                }
                                else
                                {
                                    datePicker.ClearValue();
                                }
                            }
                            else if (c is CTComboPicker)
                            {
                                if (property.Value != null)
                                {
                                    var comboPicker = c as CTComboPicker;
                                    var pickerList = comboPicker.CTList;
                                    var value = property.Value.ToString();
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // A combo picker is matched on the first column of its
                                        // remote buffer when the buffer has rows, and on the first
                                        // string column of its loaded rows otherwise. It displays
                                        // the second column. For example, the row ("A1", "Widget")
                                        // with value "a1" sets Text "Widget" and Value "A1".
                                        var remote = pickerList.DataConnector as RemoteDataSource;
                                        if (remote.Buffer.Count() != 0)
                                        {
                                            var selected = remote.Buffer.FirstOrDefault(pr => pr.Header[0].Value.ToString().Equals(value, StringComparison.OrdinalIgnoreCase));
                                            if (selected != null)
                                            {
                                                comboPicker.TextBox.Text = selected.Header[1].Value.ToString();
                                                comboPicker.Value = selected.Header[0].Value.ToString();
                                            }
                                        }
                                        else
                                        {
                                            foreach (object row in pickerList.DataRows)
                                            {
                                                var dataRow = row as Row;
                                                var data = dataRow.StringData;
                                                if (data[0].Equals(value, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    comboPicker.TextBox.Text = data[1];
                                                    comboPicker.Value = data[0];
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (c is CTExpanderCF)
                            {
                                if (property.Value != null)
                                {
                                    var valueType = property.Value.GetType();
                                    // Decimal, float and double values use the application's
                                    // QuantityPrecisionFormat. Under a format such as {0:0.00},
                                    // 2.5 shows as 2.50. Any other type is shown with ToString.
                                    if (valueType == typeof(decimal) || valueType == typeof(float) || valueType == typeof(double))
                                    {
                                        (c as CTExpanderCF).Value = string.Format(ControlFactory.CTApp.QuantityPrecisionFormat, property.Value);
                                    }
                                    else
                                    {
                                        (c as CTExpanderCF).Value = property.Value.ToString();
                                    }
                                }
                            }
                            else if (property.Value != null)
                            {
                                var valueType = property.Value.GetType();
                                if (valueType == typeof(decimal) || valueType == typeof(float) || valueType == typeof(double))
                                {
                                    c.Text = string.Format(ControlFactory.CTApp.QuantityPrecisionFormat, property.Value);
                                }
                                else
                                {
                                    c.Text = property.Value.ToString();
                                }
                            }
                        }

                        if (item.Specyfic.Databind.Type.Equals("local", StringComparison.OrdinalIgnoreCase))
                        {
                            var list = c as CTList;
                            if (list != null)
                            {
                                // A local Url such as "workflow:Receipt.x.ItemCode.BatchNumbers"
                                // binds the list to a number collection of another workflow. The
                                // source is the workflow registered as "receipt". The row is the
                                // first property row of its first child whose ItemCode equals the
                                // current workflow's header ItemCode. The fourth part, compared in
                                // lower case, chooses BatchNumbers or SerialNumbers.
                                var currentWorkflow = RootWorkItem.Items.Get<Workflow>(WorkflowService.Workflow.Uid.ToLowerInvariant());
                                var url = (item.Specyfic.Databind.Url ?? string.Empty).ToLowerInvariant();
                                if (url.StartsWith("workflow"))
                                {
                                    var components = item.Specyfic.Databind.Url.Split('.');
                                    var sourceWorkflow = RootWorkItem.Items.Get<Workflow>(components[0].Split(':')[1].ToLowerInvariant());
                                    if (components[3].ToLowerInvariant() == "batchnumbers")
                                    {
                                        var batchSubItem = sourceWorkflow.DataBinding.Object.Childs.FirstOrDefault();
                                        if (batchSubItem != null)
                                        {
                                            list.DataSource = batchSubItem.Properties.FirstOrDefault(si => ((string)si[components[2]]).Equals((string)currentWorkflow.DataBinding.Object.Header[components[2]])).BatchNumbers;
                                        }
                                    }

                                    if (components[3].ToLowerInvariant() == "serialnumbers")
                                    {
                                        var serialSubItem = sourceWorkflow.DataBinding.Object.Childs.FirstOrDefault();
                                        if (serialSubItem != null)
                                        {
                                            list.DataSource = serialSubItem.Properties.FirstOrDefault(si => ((string)si[components[2]]).Equals((string)currentWorkflow.DataBinding.Object.Header[components[2]])).SerialNumbers;
                                        }
                                    }
                                }
                                else
                                {
                                    // Other local bindings choose the child as GetCurrentView
                                    // does. Here the expected row count is also set, and the
                                    // active row and scroll position are restored after the reload
                                    // while redraw is suspended.
                                    SubBusinessItem subBusinessItem = null;
                                    if (string.IsNullOrEmpty(item.Specyfic.Databind.Url))
                                    {
                                        subBusinessItem = WorkflowService.Workflow.DataBinding.Object.Childs.FirstOrDefault();
                                    }
                                    else
                                    {
                                        var containers = new SubBusinessItemContainers();
                                        containers.GetItemProperties(null);
                                        subBusinessItem =
                                            WorkflowService.Workflow.DataBinding.Object.Childs.FirstOrDefault(
                                                sbi => sbi.Id.Equals(item.Specyfic.Databind.Url, StringComparison.OrdinalIgnoreCase));
                                    }

                                    if (subBusinessItem != null)
                                    {
                                        var ls = list.DataConnector as LocalDataSource;
                                        if (ls == null)
                                        {
                                            ls = new LocalDataSource(
                                                subBusinessItem,
                                                item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                                item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray());
                                            list.DataConnector = ls;
                                        }
                                        else
                                        {
                                            ls.Datasource = subBusinessItem;
                                        }

                                        list.ExpectedRows = ls.TotalCount;
                                        // When no item in the step is remote-bound, a local reload
                                        // consumes ReloadNextView.
                                        if (!st.Items.Any(it => it.Specyfic != null && it.Specyfic.Databind != null && it.Specyfic.Databind.Type.Equals("remote", StringComparison.OrdinalIgnoreCase)))
                                            ReloadNextView = false;
                                        var activeRowIndex = list.ActiveRowIndex;
                                        var scrollPos = list.ScrollPos;
                                        list.SuspendRedraw();
                                        list.Reload();
                                        list.ActiveRowIndex = activeRowIndex;
                                        list.ScrollPos = scrollPos;
                                        list.ResumeRedraw();
                                    }
                                }
                            }
                        }

                        // ReloadNextView replaces the remote data source of a list or combo with a
                        // new one built from the current URL and UrlContent.
                        if (ReloadNextView && item.Specyfic.Databind.Type.Equals("remote", StringComparison.OrdinalIgnoreCase))
                        {
                            var urlData = new BusinessItemPlaceholder();
                            ProcessUrlContentForList(item.Specyfic.Databind.UrlContent, urlData);
                            var list = c as CTList;
                            if (list != null)
                            {
                                var webServerUrl = ResolveUrl(item);
                                var remoteDataSource = new RemoteDataSource(
                                    webServerUrl,
                                    item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                    item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray(), item.Specyfic.Databind.BindField)
                                {
                                    Urlcontent = urlData,
                                };
                                list.DataConnector = remoteDataSource;
                                // The old rows are cleared before Reload so that rows from the
                                // previous source are not shown alongside the new ones.
                                list.CTRowData.Clear();
                                list.DataRows.Clear();
                                list.Reload();
                                ReloadNextView = false;
                            }
                            else
                            {
                                var combo = c as CTCombo;
                                if (combo != null)
                                {
                                    // The combo's old entries are removed before the new source
                                    // loads. The combo is enabled only if the load brings at least
                                    // one item.
                                    combo.Items.Clear();
                                    var webServerUrl = ResolveUrl(item);
                                    var acbremoteDataSource = new AcbRemoteDataSource(
                                        webServerUrl,
                                        item.Specyfic.Databind.DisplayColumns.Select(dc => dc.Alias).ToArray(),
                                        item.Specyfic.Databind.DisplayColumns.Where(col => col.Visible).Select(dc => dc.Alias).ToArray())
                                    {
                                        Urlcontent = urlData,
                                    };
                                    combo.DataConnector = acbremoteDataSource;
                                    combo.LoadData();
                                    ReloadNextView = false;
                                    if (combo.Items.Count == 0)
                                    {
                                        combo.Enabled = false;
                                    }
                                    else
                                    {
                                        combo.Enabled = true;
                                    }
                                }
                            }
                        }
                    }

                    // Custom property bindings are applied after the bound value, so they can
                    // change what the bound value set.
                    if (!string.IsNullOrEmpty(item.CustomPropertyBinding))
                    {
                        ControlFactory.SetCustomBindingForControl(item, WorkflowService.Workflow.DataBinding.Object, c);
                    }
                }

                // A filter box is a TextBox whose name contains "filter" after its first
                // character. "itemFilter" matches, while "filterBox" does not because the match is
                // at index 0.
                if (c is TextBox && c.Name.IndexOf("filter", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    filter = c;
                }
            }
            if (filter != null)
            {
                // Calling tbx_TextChanged re-applies the filter to the reloaded lists. It does
                // nothing when the text equals the cached Tag, unless ResetFilter has cleared the
                // cache.
                tbx_TextChanged(filter, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the cached filter text of the step's filter box, chosen by the same name rule as
        /// in LoadToView, so the next tbx_TextChanged applies the current text again. The text
        /// itself stays. HandleRemoteAction calls this before it passes a "workflow" action on.
        /// </summary>
        public void ResetFilter(int step)
        {
            var st = WorkflowService.Workflow.Steps[step];

            var view = WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart;

            Control filter = null;
            foreach (var c in view.Controls.Cast<Control>().Where(c => c.Name.IndexOf("filter", StringComparison.OrdinalIgnoreCase) > 0))
            {
                if (c is TextBox && c.Name.IndexOf("filter", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    filter = c;
                }
            }
            if (filter != null)
            {
                filter.Tag = null;
            }
        }

        #endregion


    }
}
