using System;
using System.Windows.Forms;
using CylaLia.Tools.Desktop;
using OSInUse = CylaLia.Tools.Desktop.OperatingSystem;

namespace CylaLia.Controls.Forms
{
    #region Enums
    internal enum OperationEnum : int
    {
        Add, 
        Substract, 
        Multiply, 
        Divide, 
        Result,
        None,
        Clear
    } 
    #endregion
}
