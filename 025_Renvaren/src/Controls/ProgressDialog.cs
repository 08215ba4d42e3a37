/*
 * A non-cancelable dialog with two text lines and a horizontal progress bar that runs from 0 to
 * 100. DialogOpen is the only way to create one: it builds the dialog, sets its title and shows
 * it. Callers then update it through Progress and close it by disposing or dismissing it.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Renvaren.Controls
{
	public class ProgressDialog : Dialog
	{
		private TextView _tv1;
		private TextView _tv2;
		private ProgressBar _progress;
		private string _caption;

		private ProgressDialog(Context context)
			: base(context)
		{
			Window.SetBackgroundDrawableResource(17301504);
			// With cancel disabled, the back key cannot close the dialog, so it stays open until
			// code dismisses it.
			SetCancelable(false);
			LinearLayout ll = new LinearLayout(context);
			ll.Orientation = Orientation.Vertical;
			_tv1 = new TextView(context);
			_tv1.SetPadding(10, 0, 0, 10);
			ll.AddView(_tv1);
			_tv2 = new TextView(context);
			_tv2.SetPadding(10, 0, 0, 10);
			ll.AddView(_tv2);
			_progress = new ProgressBar(context, null, global::Android.Resource.Attribute.ProgressBarStyleHorizontal);
			_progress.Indeterminate = false;
			_progress.Max = 100;
			_progress.SetPadding(10, 10, 10, 10);
			LinearLayout.LayoutParams mp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 45);
			ll.AddView(_progress, mp);
			SetContentView(ll);
			// Called after SetContentView, so the window spans the full width while its height
			// wraps the content.
			Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}

		public string Caption
		{
			get { return _caption; }
			set
			{
				_caption = value;
				base.SetTitle(_caption);
			}
		}

		/// <summary>
		/// Disposing the dialog, for example at the end of a using block, dismisses it first.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Dismiss();
			base.Dispose(disposing);
		}

		public static ProgressDialog DialogOpen(Context context, string title)
		{
			ProgressDialog progress = new ProgressDialog(context);
			progress.Caption = title;
			progress.Show();
			return progress;
		}

		/// <summary>
		/// percent is read on the 0 to 100 scale set by Max. Null texts are shown as empty lines.
		/// </summary>
		public void Progress(string text, string subText, int percent)
		{
			_tv1.Text = text == null ? string.Empty : text;
			_tv2.Text = subText == null ? string.Empty : subText;
			if (_progress != null)
				_progress.Progress = percent;
		}
	}
}
