/*
 * SmartPart subclass that adds only a settable HiddenName string.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.IoC.UI;

namespace CylaLia.Controls.UIElements
{
    public class CTSmartPart : SmartPart
    {
        public string HiddenName { get; set; }
    }
}
