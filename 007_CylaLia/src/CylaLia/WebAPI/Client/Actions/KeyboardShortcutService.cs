/*
 * Turns key presses into simulated clicks on buttons of the screen that is active in the main
 * workspace. Registered shortcuts are kept in two lookups. HandleShourtcut takes a button name
 * from one of two places: for Esc, Left and Right, the current workflow step's navigation buttons;
 * for any other key, the registered map for the active screen's name. It then searches the
 * screen's direct child controls for that name and clicks the match by sending it a left button
 * down and up message.
 */
using CylaLia.Tools.CF;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CylaLia.WebAPI.Client.Actions
{
    public class KeyboardShortcutService
    {
        /// <summary>
        /// Standard Win32 mouse messages; sending down then up makes the control react as if
        /// tapped.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;

        /// <summary>
        /// Maps a key code to every "step|control" pair registered for it, duplicates included.
        /// HandleShourtcut reads only the per-step map below.
        /// </summary>
        Dictionary<int, List<string>> _registeredKeys = new Dictionary<int, List<string>>();
        /// <summary>
        /// Maps a step name to key codes and their control names. HandleShourtcut uses it for keys
        /// other than Esc and the arrows.
        /// </summary>
        Dictionary<string, Dictionary<int, string>> _registeredShourtcutforSteps = new Dictionary<string, Dictionary<int, string>>();



        public void RegisterShortcut(int keyCode, string stepName, string control)
        {
            if (!_registeredKeys.ContainsKey(keyCode))
                _registeredKeys[keyCode] = new List<string>();

            _registeredKeys[keyCode].Add(string.Format("{0}|{1}", stepName, control));



            if (!_registeredShourtcutforSteps.ContainsKey(stepName))
                _registeredShourtcutforSteps[stepName] = new Dictionary<int, string>();

            // Registering the same key again for the same step replaces the control name here,
            // while the list above gains another entry.
            _registeredShourtcutforSteps[stepName][keyCode] = control;
        }

        public bool ShourtcutRegistered(int keyCode, string Workflow,string stepName)
        {
            bool ret = _registeredKeys.ContainsKey(keyCode);
              
            return false;
            
        }

        /// <summary>
        /// Returns true only when a matching button was found on the active smart part and clicked;
        /// a key with no button there, or a step that is not on screen, returns false.
        /// </summary>
        public bool HandleShourtcut(int keyCode)
        {
            var workSpace = OpenNETCF.IoC.RootWorkItem.Workspaces.Get(NewWebAPI.Constants.MainWorkspace);
            ISmartPart mainSmartPart = workSpace.ActiveSmartPart;
            string button="";

            // Esc (27), Left (37) and Right (39) are served only by the workflow's own navigation
            // buttons, so shortcuts registered under those codes are never used here.
            switch (keyCode)
            {
                case 27: //Esc 
                case 37: //LeftArrow
                case 39: //RightArrow
                    var ws = OpenNETCF.IoC.RootWorkItem.Services.Get<NewWebAPIClients.Actions.WorkflowsService>();
                    if (ws != null && ws.Workflow != null)
                    {
                        var step = ws.Workflow.Steps[ws.CurrStep];
                        // Navigation buttons are looked up only when the active screen is the
                        // workflow's current step, compared by name ignoring case.
                        if (mainSmartPart.Name.Equals(step.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Candidates are enabled items of type 7 that carry actions. The first
                            // one whose actions return the wanted command is chosen, and its Uid
                            // becomes the control name to click. For example, Right picks the
                            // first item with an action returning "workflow.next", compared in
                            // lower case.
                            var items = step.Items.Where(it => it.Type == 7 && it.Enabled == 1 && it.Specyfic != null && it.Specyfic.Actions!=null);
                            if (items.Count() > 0)
                            {
                                if (keyCode == 39)
                                {
                                    var next = items.FirstOrDefault(it => it.Specyfic.Actions.Count(act => act.Return.ToLower(CultureInfo.InvariantCulture) == "workflow.next") > 0);
                                    if (next != null) button = next.Uid;
                                }
                                else if (keyCode == 37)
                                {
                                    var prev = items.FirstOrDefault(it => it.Specyfic.Actions.Count(act => act.Return.ToLower(CultureInfo.InvariantCulture) == "workflow.back") > 0);
                                    if (prev != null) button = prev.Uid;
                                }
                                else if (keyCode == 27)
                                {
                                    var quit = items.FirstOrDefault(it => it.Specyfic.Actions.Count(act => act.Return.ToLower(CultureInfo.InvariantCulture) == "workflow.quit"|| act.Return.ToLower(CultureInfo.InvariantCulture) == "workflow:[{parent}].quit") > 0);
                                    if (quit != null) button = quit.Uid;
                                }
                                
                            }
                        }


                    }
                    break;
                default:
                    // Another key presses the control the description binds to it on the screen shown.
                    if (_registeredShourtcutforSteps.ContainsKey(mainSmartPart.Name) && _registeredShourtcutforSteps[mainSmartPart.Name].ContainsKey(keyCode))
                        button = _registeredShourtcutforSteps[mainSmartPart.Name][keyCode];
                    break;

            }



            bool handled = false;
            

            SmartPart part = mainSmartPart as SmartPart;
            if (part != null)
            {
                // An empty button name means nothing matched, so no control is clicked and false
                // is returned.
                if (!string.IsNullOrEmpty(button))
                {
                    // Only direct children of the smart part are searched, so a button inside a
                    // nested container is not found.
                    foreach (Control control in part.Controls)
                    {
                        if (control.Name.Equals(button,StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The control is focused before the click messages are sent, and the
                            // loop stops at the first name match.
                            control.Focus();
                            Tools.CF.PInvoke.SendMessage(control.Handle, WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
                            Tools.CF.PInvoke.SendMessage(control.Handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
                            handled = true;
                            break;
                        }
                    }
                    
                    
                        
                }

            }


            


            return handled;



           
        }





        
    }
}
