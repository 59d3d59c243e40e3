// Stands in for Android.Webkit.WebViewClient and WebChromeClient of Xamarin's Mono.Android
// (android.webkit): what a web view tells the app of its pages. The stand-in's web view loads no page,
// so it calls none of these; their defaults are Android's.
using System;
using Android.Graphics;
using Android.Runtime;

namespace Android.Webkit
{
    [Register("android/webkit/WebViewClient", DoNotGenerateAcw = true)]
    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// False lets the web view load the URL itself.
        /// </summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }
    }

    [Register("android/webkit/WebChromeClient", DoNotGenerateAcw = true)]
    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient()
        {
        }

        protected WebChromeClient(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The picture shown for a video before it plays; none by default.
        /// </summary>
        public virtual Bitmap DefaultVideoPoster
        {
            get { return null; }
        }

        public virtual void OnReceivedTitle(WebView view, string title)
        {
        }
    }
}
