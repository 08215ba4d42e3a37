/*
 * A settings contract exposing one read-write boolean, ChoosePrinterEachTimeNewUserLogin.
 */
using CylaLia.WebAPI.Model.Enums;

namespace CylaLia.WebAPI.Model.Interfaces
{
    public interface IWMSSettting
    {
        bool ChoosePrinterEachTimeNewUserLogin { get; set; }
    }
}
