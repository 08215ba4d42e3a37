using System;
using System.Reflection;
using CylaLia.Connection;
using CylaLia.Scanner;
using NewWebAPIClients.Actions;
using OpenNETCF.IoC;

namespace CylaLia.Tests
{
    /// <summary>
    /// The program keeps its session in the static RootWorkItem; tests that run the program put it
    /// back to the state of a fresh start so the next test does not see their session.
    /// </summary>
    static class ProgramState
    {
        public static void Reset()
        {
            foreach (var item in RootWorkItem.Items)
                RootWorkItem.Items.Remove(item.Value);
            foreach (var workspace in RootWorkItem.Workspaces)
                RootWorkItem.Workspaces.Remove(workspace.Value);
            RootWorkItem.WorkItems.Clear();
            RootWorkItem.Services.Remove<ConnectionToken>();
            RootWorkItem.Services.Remove<ConnectionUser>();
            RootWorkItem.Services.Remove<ConnectionAdressIP>();
            RootWorkItem.Services.Remove<WMSSettings>();
            RootWorkItem.Services.Remove<ServerConnection>();
            RootWorkItem.Services.Remove<BarcodeScanner>();
            RootWorkItem.Services.Remove<ActionsService>();
            RootWorkItem.Services.Remove<WorkflowsService>();
            RootWorkItem.Services.Remove<CylaLia.WebAPI.Client.Actions.KeyboardShortcutService>();
            RootWorkItem.Services.Remove<NewWebAPIClients.Model.WorkflowStack>();
            WorkflowManager.ClearWorkFlows();
            WorkflowManager.StatusClear = false;
            // The timer history the message queue filled (ListTimerObject is a copy of it).
            var timers = CylaLia.Tools.Common.PopUpTimer.PopUpTimerManager.Manager;
            ((System.Collections.IList)timers.GetType().GetField("_timerObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timers)).Clear();
            // Program.Main subscribes its re-sign-in and reload handlers to these static managers.
            DropHandlers(CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager);
            DropHandlers(CylaLia.Tools.Desktop.ReloadMainForm.Manager);
        }

        static void DropHandlers(object manager)
        {
            foreach (var field in manager.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(manager, null);
            }
        }
    }
}
