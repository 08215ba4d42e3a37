/*
 * Looks up a control by name among a collection's direct members only, using case-sensitive
 * matching; a null collection gives false or null instead of throwing.
 */
using System;
using System.Windows.Forms;
using CylaLia.Tools.CF;
using CylaLia.Tools.CF.ButtonCreator;

namespace CylaLia.Controls
{
    public static class ExtensionMethods
    {
        public static bool ControlExists(this Control.ControlCollection collection, string controlName)
        {
            if (collection == null) return false;
            foreach (Control control in collection)
            {
                if (control.Name.Equals(controlName))

                    return true;


            }
            return false;
        }

        /// <summary>
        /// Returns the first control whose Name matches, or null when none does.
        /// </summary>
        public static Control GetControl(this Control.ControlCollection collection, string controlName)
        {
            if (collection == null) return null;
            foreach (Control control in collection)
            {
                if (control.Name.Equals(controlName))
                    return control;

            }
            return null;
        }


    }
}
