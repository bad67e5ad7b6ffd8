/*
 * Shows the document named by the "url" intent extra. It appends that address as the url parameter
 * of an external embedded viewer page and loads the page in a zoomable WebView with JavaScript
 * enabled.
 */
using Android.App;
using Android.OS;
using Android.Webkit;

namespace Conductor.Activities
{
    [Activity(Label = "PdfViewerActivity")]
    class PdfViewerActivity : TalvoraBaseActivity
    {
        private WebView webView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.pdfviewer);

            webView = FindViewById<WebView>(Resource.Id.webView);
            // A plain WebViewClient keeps page navigation inside this WebView instead of handing
            // it to a browser app.
            webView.SetWebViewClient(new WebViewClient());

            webView.Settings.SetSupportZoom(true);
            webView.Settings.JavaScriptEnabled = true;
            var url = Intent.GetStringExtra("url");
            webView.LoadUrl("https://docs.google.com/gview?embedded=true&url=" + url);
        }
    }
}
