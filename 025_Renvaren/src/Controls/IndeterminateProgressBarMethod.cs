using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace Renvaren.Controls
{
	/// <summary>
	/// This property enables different methods of getting indeterminate behavior on progress bar control. 
	/// Some devices or emulators may require specific method to work.
	/// </summary>
	/// <remarks>
		/// <list type="bullet">
		/// <item>
		/// <term>Storyboard</term>
		/// <description>
		/// Indeterminate progress animation of the progress bar control is defined using
		/// animation within the central resource that renders the control. This is based on Storyboard.
		/// </description>
		/// </item>
		/// <item>
		/// <term>Timer</term>
		/// <description>
		/// Indeterminate progress animation of the progress bar control is done using .NET thread System.Threading.Timer. 
		/// This allows higher portability, but the UI rendering maybe slower than in other options.
		/// </description>
		/// </item>
		/// <item>
		/// <term>PerFrame</term>
		/// <description>
		/// Indeterminate progress animation of the progress bar control is done using System.Windows.Media.CompositionTarget rendering event.
		/// This event is raised right before a frame is rendered. This is an alternative to Microsoft.Phone.Shell.PhoneApplicationFrame.Tick, as the frame event is only raised when the page is displayed, and it may be in some cases semm more effective too.
		/// </description>
		/// </item>
		/// </list>
	/// </remarks>
	public enum IndeterminateProgressBarMethod
	{
		/// <summary>
		/// Use Storyboard animation for indeterminate progress of the control. 
		/// </summary>
		Storyboard,
		/// <summary>
		/// Use System.Threading.Timer for indeterminate progress of the control.
		/// </summary>
		Timer,
		/// <summary>
		/// Use System.Windows.Media.CompositionTarget.Rendering event for indeterminate progress of the control.
		/// </summary>
		PerFrame
	}
}
