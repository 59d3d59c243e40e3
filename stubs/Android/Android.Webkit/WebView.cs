// Stands in for Android.Webkit.WebView of Xamarin's Mono.Android (android.webkit.WebView): a view that
// shows web pages. The stand-in has no browser engine: it keeps what it was asked to load (the URL and
// its headers, or the HTML with its base URL) and the history of those loads, and runs no script. Of a
// local file (file:///android_asset/ is the app's Assets folder) it reads only the title; it loads
// nothing else, so its clients hear of no page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    [Register("android/webkit/WebView", DoNotGenerateAcw = true)]
    public class WebView : View
    {
        const string AssetUrl = "file:///android_asset/";

        readonly List<string> history = new List<string>();
        readonly List<string> scripts = new List<string>();

        public WebView(Context context)
            : base(context)
        {
            Settings = new WebSettings();
        }

        public WebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Settings = new WebSettings();
        }

        public WebSettings Settings { get; }

        /// <summary>
        /// The title of the local file shown, or null.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Whether the URL last asked for is a local file that can't be read.
        /// </summary>
        internal bool PageMissing { get; private set; }

        /// <summary>
        /// The URL last asked for (for loaded HTML, its base URL), or null.
        /// </summary>
        internal string Url { get; private set; }

        /// <summary>
        /// The headers of the last URL asked for.
        /// </summary>
        internal IDictionary<string, string> Headers { get; private set; }

        /// <summary>
        /// The HTML last given to show, or null when a URL was asked for.
        /// </summary>
        internal string Data { get; private set; }

        internal string MimeType { get; private set; }

        /// <summary>
        /// The scripts the app asked the page to run, which the stand-in does not run.
        /// </summary>
        internal IList<string> Scripts
        {
            get { return scripts; }
        }

        internal WebViewClient WebViewClient { get; private set; }

        internal WebChromeClient WebChromeClient { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        public void LoadUrl(string url)
        {
            LoadUrl(url, null);
        }

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            Url = url;
            Headers = additionalHttpHeaders != null ? new Dictionary<string, string>(additionalHttpHeaders) : new Dictionary<string, string>();
            Data = null;
            MimeType = null;
            history.Add(url);
            ReadLocalTitle();
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            LoadDataWithBaseURL(null, data, mimeType, encoding, null);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Headers = new Dictionary<string, string>();
            Data = data;
            MimeType = mimeType;
            history.Add(string.IsNullOrEmpty(historyUrl) ? "about:blank" : historyUrl);
            Title = null;
            PageMissing = false;
        }

        public bool CanGoBack()
        {
            return history.Count > 1;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                history.RemoveAt(history.Count - 1);
                Url = history[history.Count - 1];
                Data = null;
                ReadLocalTitle();
            }
        }

        /// <summary>
        /// Reads the title of the URL's page when it is a local file, else clears it.
        /// </summary>
        void ReadLocalTitle()
        {
            Title = null;
            PageMissing = false;
            if (Url == null || !Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                Stream stream = Url.StartsWith(AssetUrl, StringComparison.OrdinalIgnoreCase)
                    ? Context.Assets.Open(Uri.UnescapeDataString(Url.Substring(AssetUrl.Length)))
                    : File.OpenRead(new Uri(Url).LocalPath);
                using (StreamReader reader = new StreamReader(stream))
                {
                    Match title = Regex.Match(reader.ReadToEnd(), @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Title = title.Success ? System.Net.WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : string.Empty;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                PageMissing = true;
            }
        }

        /// <summary>
        /// Keeps the script; with no page and no script engine, it runs nothing and its callback is
        /// not called.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            scripts.Add(script);
        }
    }

    [Register("android/webkit/ValueCallback", DoNotGenerateAcw = true)]
    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>
    /// The errors of a page load, with Android's values (WebViewClient.ERROR_*).
    /// </summary>
    public enum ClientError
    {
        Unknown = -1,
    }
}
