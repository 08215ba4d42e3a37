/*
 * Extension helpers for WinForms controls: two linear lookups by Name over a collection's direct
 * children, and a helper that runs an action on a control's UI thread.
 */
using System;
using System.Windows.Forms;

namespace CylaLia.Controls
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns false for a null collection. It compares names with case-sensitive string Equals
        /// and checks direct children only, not nested controls.
        /// </summary>
        public static bool ControlExists(this Control.ControlCollection collection, string controlName)
        {
            if (collection == null)
                return false;
            foreach (Control c in collection)
            {
                if (c.Name.Equals(controlName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same search as ControlExists, but returns the first match, or null when nothing matches
        /// or the collection is null.
        /// </summary>
        public static Control GetControl(this Control.ControlCollection collection, string controlName)
        {
            if (collection == null)
                return null;
            foreach (Control c in collection)
            {
                if (c.Name.Equals(controlName))
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Runs the action on the control's UI thread: through Invoke when called from another
        /// thread, directly otherwise.
        /// </summary>
        public static void InvokeIfRequired<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired)
                control.Invoke(new MethodInvoker(() => action(control)));
            else
                action(control);
        }
    }
}
