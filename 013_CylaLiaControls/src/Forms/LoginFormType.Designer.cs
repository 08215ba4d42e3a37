using System.Windows.Forms;
using CylaLia.Controls;


namespace CylaLia.Controls.Forms
{
    public enum LoginFormType 
    { 
        Startup,
        Logout,
        Confirmation,
        /// <summary>
        /// The first sign-in at program start.
        /// </summary>
        Master,
        /// <summary>
        /// Signing in again when the session was lost.
        /// </summary>
        Single,
        /// <summary>
        /// Signing in after a log out from the menu.
        /// </summary>
        Login,
        /// <summary>
        /// Only the named person's password is asked, as for a confirmation.
        /// </summary>
        OnlyPassword = Confirmation,
        QuickPassword = Confirmation
    }
}
