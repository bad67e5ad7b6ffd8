// Stand-in for Android: Android.Webkit. The WebView remembers the page it was asked to load.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only records the URL; Android's WebView also loads and renders the page.
        /// </summary>
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient Client { get; private set; }
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            Client = client;
        }

        public void LoadUrl(string url)
        {
            Url = url;
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool SupportZoom { get; private set; }

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
    }
}
