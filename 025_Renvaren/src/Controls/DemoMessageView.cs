/*
 * Builds a modal dialog that shows an HTML notice naming the given product in a transparent web
 * view, above a full-width button that dismisses it.
 */
namespace Renvaren.Controls
{
	using Android.App;
	using Android.Content;
	using Android.Graphics;
	using Android.Views;
	using Android.Widget;
	using Android.Webkit;
    using Renvaren.Controls.Tools;


	internal class DemoMessageView : Dialog
	{
		static string _url = "http://www.renvaren.example/developer";
		/// <summary>
		/// Braces in the CSS are doubled so string.Format leaves them literal. The value is built
		/// from _url at static initialization, which runs in textual order, so _url must stay
		/// declared above this field.
		/// </summary>
		static string _html = "<html><head><style>body{{background-color:transparent;color:white;}} a:link{{color:#8888FF;}}</style></head><body><h1>Renvaren {0}</h1><b><p>This is the BETA version.</p><p>Use of this control is limited to evaluation purposes.</p><p>More info at<br><a href=" + _url + ">" + _url + "</a></p><p>{1}</p><p>Copyright (c) 2011 Renvaren</p></b></body></html>";
		
		private WebView _webView;

		public DemoMessageView(Context context, string product) : base(context)
		{
			Window.SetBackgroundDrawableResource(global::Android.Resource.Drawable.AlertDarkFrame);
			// Android requires this before SetContentView.
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			LinearLayout layout = new LinearLayout(context);
			layout.Orientation = Orientation.Vertical;
			_webView = new WebView(context);
			_webView.SetBackgroundColor(Color.Transparent);
			// The second placeholder gets an empty string, so the last paragraph renders empty.
			_webView.LoadData(string.Format(_html, product, string.Empty), "text/html", "utf-8");
			// The height is 225 dp in pixels. For example, density 1.5 gives 337.5, which the cast
			// truncates to 337.
			layout.AddView(_webView, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.FillParent, (int)(225f * base.Context.Resources.DisplayMetrics.Density)));
			Button button = new Button(context);
			button.Text = "Continue";
            button.SetTextSize(global::Android.Util.ComplexUnitType.Px, ThemeHelper.GetThemeTextSizeMedium(context));
			button.Click += (s, e) => { Dismiss(); };
			layout.AddView(button, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.FillParent, LinearLayout.LayoutParams.WrapContent));
			SetContentView(layout);
		}
	}
}
