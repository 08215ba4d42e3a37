/*
 * Detaches a view from its parent when that parent is a ViewGroup; otherwise the view is left
 * untouched.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renvaren.Controls;

namespace Renvaren.Controls
{
	public static class ViewExtension
	{
		public static void RemoveFromParent(this View view)
		{
			ViewGroup parentView = view.Parent as ViewGroup;
			if (parentView != null)
				parentView.RemoveView(view);
		}
	}
}
