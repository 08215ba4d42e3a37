using System.Windows.Forms;
using CylaLia.Controls.Colors;
using CylaLia.Controls.UIControls;
using CylaLia.Controls;


namespace CylaLia.Controls.Forms
{
    public enum LoginFormType 
    { 
        Startup,
        Logout,
        Confirmation
    }
}
