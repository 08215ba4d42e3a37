

#if WPF
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;

using System.Windows.Threading;
#elif WINDOWS_PHONE
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
#endif

namespace Renvaren.Location
{
	internal class RenvarenLicenseMessage
	{
		internal static void ShowEvaluationMessage(string component, string text)
		{
		}
	}
}
