using System;
using System.Windows.Forms;

namespace CylaLia.Tools.Desktop
{
    public class Platform
    {
        /// <summary>
        /// Keeps the program's window with this handle above the other windows (or no longer); a handle
        /// that is not one of the program's forms is left as it is.
        /// </summary>
        public static void SetTopMost(IntPtr hWnd, bool topMost)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null)
                form.TopMost = topMost;
        }
    }
}
