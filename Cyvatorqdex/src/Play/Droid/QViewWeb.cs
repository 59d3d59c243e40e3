/*
 * Shows a web page or an embedded YouTube video in a WebView wrapped in a scroll view whose
 * scrolling can be switched off, and exposes that wrapper as the native view. Load builds the
 * views once. SetUrl works on the UI thread and switches between a YouTube mode and an ordinary
 * page mode. YouTube mode loads a generated HTML page, uses a chrome client with a blank poster,
 * allows autoplay, stops scrolling and listens for orientation changes. Page mode reverses each of
 * these. ApplyStyle sets the height from the width and aspect ratio unless native styles are on.
 * Dispose unhooks the listener, blanks and releases the WebView, and drops both clients.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V4.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Views;
using Unity;
using Android.Runtime;
using Cyvator.qdex.Play.Droid.Activities;
using Android.Content.PM;
using Android.Content.Res;

namespace Cyvator.qdex.Play.Droid
{
    public class QViewWeb : QViewWebBase
    {
        #region Private Members

        /// <summary>
        /// All four stay null until Load calls Initialize and go back to null in Dispose; SetUrl,
        /// ApplyBackgroundColor and Dispose check for null first, so they do nothing outside that
        /// span.
        /// </summary>
        WebView webView = null;
        WebNestedScrollView nestedScrollView = null;
        WebChromeClient webChromeClient = null;
        WebViewClient webViewClient = null;

        #endregion //Private Members

        #region Constructors/Destructor

        [InjectionConstructor]
        public QViewWeb(IQWeb model) : base(model)
        { 
        }

        #endregion  //Constructors/Destructor

        #region Public Properties

        public override string EntityName
        {
            get
            {
                return "Web";
            }
        }

        #endregion //Public Properties

        #region Public Methods

        /// <summary>
        /// NativeView is the scroll view, not the WebView, so base-class layout, background and
        /// border work act on the wrapper.
        /// </summary>
        private void Initialize()
        {
		    webView = new WebView(QAndroidContext.CurrentContext); 

			webView.Id = webView.GenerateViewIdCompat();
			webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = true;
            webView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            (webView.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterInParent);

			WebSettings webSettings = webView.Settings;
			webSettings.JavaScriptEnabled = true; //required for qdex
			webSettings.UseWideViewPort = true;
			webSettings.LoadWithOverviewMode = true;
			webSettings.JavaScriptCanOpenWindowsAutomatically = true;
            webSettings.DomStorageEnabled = true; 
            webSettings.SetRenderPriority(WebSettings.RenderPriority.High);

            // Pinch zoom stays on while the on-screen zoom buttons are hidden.
            webSettings.BuiltInZoomControls = true;
            webSettings.DisplayZoomControls = false;
            webSettings.AllowFileAccess = true;
            webSettings.SetPluginState(WebSettings.PluginState.On);
            webSettings.SetSupportZoom(true);
            webSettings.LoadsImagesAutomatically = true; 

            // These are plain default clients, and SetUrl may later swap the chrome client for the
            // no-poster kind.
            webChromeClient = new WebChromeClient();
            webViewClient = new WebViewClient();

			webView.SetWebChromeClient(webChromeClient);
			webView.SetWebViewClient(webViewClient);
            nestedScrollView = new WebNestedScrollView(QAndroidContext.CurrentContext);
            nestedScrollView.AddView(webView);

            NativeView = nestedScrollView;
        }

        public override void Load()
        {
            base.Load();

            // The null check makes repeated Load calls reuse the existing views, and a Load after
            // Dispose builds new ones.
            if (nestedScrollView == null) { Initialize(); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The activity's orientation event is unhooked first so the activity no longer
                // holds a reference to this view once it is disposed.
                RemoveYouTubeSpecificEvents();

                if (webView != null)
                {
                    nestedScrollView?.RemoveView(webView);
                    // Loading a blank page before disposing stops the current content, such as a
                    // video that is still playing.
                    webView.LoadUrl("about:blank");
                    webView.Dispose();
                    webView = null;
                }
                webChromeClient?.Dispose();
                webChromeClient = null;
                webViewClient?.Dispose();
                webViewClient = null;
                nestedScrollView = null;
            }
            base.Dispose(disposing);
        }

        public override void ApplyStyle()
		{
			base.ApplyStyle();

            // The aspect-ratio height is applied only when native styles are off; with them on,
            // the layout keeps its own height.
            if (!Style.GetStyle<bool>(QStyleKey.UseNativeStyles, false))
			{
				ApplyAspectRatio();
			}
		}

        #endregion //Public Methods

        #region Protected Methods

        protected override void SetUrl(string url)
        {
            if (webView != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    if (IsEmbeddedYouTubeUrl(url))
                    {
                        // The chrome client is replaced only when its type is wrong for the new
                        // mode, so loading several YouTube URLs in a row keeps the same client.
                        if (webChromeClient != null && !(webChromeClient is WebChromeClientNoPosterImage))
                        {
                            webChromeClient.Dispose();
                            webChromeClient = null;
                        }
                        if (webChromeClient == null)
                        {
                            webChromeClient = new WebChromeClientNoPosterImage();
                            webView.SetWebChromeClient(webChromeClient);
                        }
                        // Setting this to false lets the embedded video start without a tap.
                        webView.Settings.MediaPlaybackRequiresUserGesture = false;
                        // Scrolling is switched off so touches on the player reach the WebView
                        // rather than moving the wrapper.
                        nestedScrollView.ViewCanScroll = false;
                        nestedScrollView.NestedScrollingEnabled = false;
                        AddYouTubeSpecificEvents();
                        // The page is generated HTML with an empty base URL, and a null url is
                        // passed to it as an empty string.
                        webView.LoadDataWithBaseURL("", CreateYouTubeHtmlPage(url ?? string.Empty), "text/html", "UTF-8", "");
                    }
                    else
                    {
                        if (webChromeClient != null && webChromeClient is WebChromeClientNoPosterImage)
                        {
                            webChromeClient.Dispose();
                            webChromeClient = null;
                        }
                        if (webChromeClient == null)
                        {
                            webChromeClient = new WebChromeClient();
                            webView.SetWebChromeClient(webChromeClient);
                        }
                        // Page mode puts back the gesture requirement, scrolling and nested
                        // scrolling that YouTube mode turned off, and unhooks the orientation
                        // handler.
                        webView.Settings.MediaPlaybackRequiresUserGesture = true;
                        nestedScrollView.ViewCanScroll = true;
                        nestedScrollView.NestedScrollingEnabled = true;
                        RemoveYouTubeSpecificEvents();
                        webView.LoadUrl(url ?? string.Empty);
                    }
                });
            }
        }

        protected override void ApplyBackgroundColor(QColor color)
		{
            nestedScrollView?.SetBackgroundColor(color.ToColor());
		}

		protected override void ApplyBorder(QColor color, float thickness)
		{
			// The border goes on the wrapper, the same view that receives the background colour.
			nestedScrollView.ApplyBorder(color, thickness, 0);
		}

        #endregion //Protected Methods

        #region Private Methods

        /// <summary>
        /// Height comes from width times the ratio, defaulting to 0.75; a width of 800 gives 600. A
        /// negative MatchParent width is replaced by the measured or screen width.
        /// </summary>
        private void ApplyAspectRatio()
        {
            // Nothing happens until the wrapper exists and has layout parameters.
            if (nestedScrollView != null && nestedScrollView.LayoutParameters != null)
            {
                float aspectRatio = Style.GetStyle<float>(QStyleKey.AspectRatio, Cyvator.qdex.Core.Models.QModelWeb.DefaultAspectRatio);
                // The cast truncates, so a width of 1001 with ratio 0.75 gives 750.75 and then a
                // height of 750.
                nestedScrollView.LayoutParameters.Height = (int)(nestedScrollView.GetLayoutWidth() * aspectRatio);
                nestedScrollView.RequestLayout();
            }
        }

        /// <summary>
        /// The handler is hooked only when the current context is a QDocumentReadingActivity, so in
        /// any other host a rotation does not resize the view.
        /// </summary>
        private void AddYouTubeSpecificEvents()
        {
            if (QAndroidContext.CurrentContext is QDocumentReadingActivity)
            {
                (QAndroidContext.CurrentContext as QDocumentReadingActivity).OnScreenOrientationChanged += DocumentReadingActivity_OnDeviceOrientationChanged;
            }
        }

        /// <summary>
        /// Removing a handler that was never added does nothing in C#, which is why Dispose and
        /// page mode can call this without checking the mode.
        /// </summary>
        private void RemoveYouTubeSpecificEvents()
        {
            if (QAndroidContext.CurrentContext is QDocumentReadingActivity)
            {
                (QAndroidContext.CurrentContext as QDocumentReadingActivity).OnScreenOrientationChanged -= DocumentReadingActivity_OnDeviceOrientationChanged;
            }
        }

        private void DocumentReadingActivity_OnDeviceOrientationChanged(object sender, Configuration e)
        {
            // After rotation the width changes, so the height is worked out again from the new
            // width.
            ApplyAspectRatio();
        }

        #endregion //Private Methods

        #region WebChromeClientNoPosterImage

        class WebChromeClientNoPosterImage : WebChromeClient
        {
            /// <summary>
            /// Each read returns a new 5×5 ARGB bitmap whose pixels start transparent, so the
            /// player shows no visible poster before playback.
            /// </summary>
            public override Android.Graphics.Bitmap DefaultVideoPoster => Android.Graphics.Bitmap.CreateBitmap(5, 5, Android.Graphics.Bitmap.Config.Argb8888);
        }

        #endregion //WebChromeClientNoPosterImage

        #region WebNestedScrollView

        /// <summary>
        /// Use this class to overcome the issue of nested scroll behaviour when a touch event is passed to a child which is scrollable.
        /// Scrolling of this view can be turned off through ViewCanScroll.
        /// </summary>
        class WebNestedScrollView : NestedScrollView
        {
            /// <summary>
            /// Only OnTouchEvent reads this, which is why the getter is private.
            /// </summary>
            public bool ViewCanScroll { private get; set; }
            public WebNestedScrollView(Context context) : base(context) 
            {
                ViewCanScroll = true;
            }

            public override bool OnTouchEvent(MotionEvent e)
            {
                // When scrolling is off, && skips the base call and returns false, so the wrapper
                // neither scrolls nor consumes the touch.
                return ViewCanScroll && base.OnTouchEvent(e);
            }
        }

        #endregion //WebNestedScrollView
    }
}
