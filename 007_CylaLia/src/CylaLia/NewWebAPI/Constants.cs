/*
 * Holds shared string keys. The main workspace key is how the keyboard shortcut handler finds the
 * screen currently shown.
 */
namespace CylaLia.NewWebAPI

{
    public class Constants
    {
        public static string MainWorkspace = "WS:MainWorkspace";
        public static string Connection = "Connection";
        public static string WorkflowWorkItem = "Workflow:WorkItem";

        public const string AppDescription = "App:description";
    }
}
