// Stands in for Android.Webkit.WebSettings of Xamarin's Mono.Android (android.webkit.WebSettings): a web
// view's settings, which the stand-in keeps.
using Android.Runtime;

namespace Android.Webkit
{
    [Register("android/webkit/WebSettings", DoNotGenerateAcw = true)]
    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
            AllowFileAccess = true;
            LoadsImagesAutomatically = true;
            DisplayZoomControls = true;
            MediaPlaybackRequiresUserGesture = true;
            Plugins = PluginState.Off;
        }

        public bool AllowFileAccess { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool DisplayZoomControls { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool LoadWithOverviewMode { get; set; }

        public bool LoadsImagesAutomatically { get; set; }

        public bool MediaPlaybackRequiresUserGesture { get; set; }

        public bool UseWideViewPort { get; set; }

        internal PluginState Plugins { get; private set; }

        internal RenderPriority Priority { get; private set; }

        internal bool SupportZoom { get; private set; } = true;

        public void SetPluginState(PluginState state)
        {
            Plugins = state;
        }

        public void SetRenderPriority(RenderPriority priority)
        {
            Priority = priority;
        }

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }

        /// <summary>
        /// Whether plugins run, with Android's values (WebSettings.PluginState).
        /// </summary>
        public enum PluginState
        {
            /// <summary>
            /// Android also has ON_DEMAND between these two, which this stub leaves out.
            /// </summary>
            On = 0,
            Off = 2,
        }

        /// <summary>
        /// The priority of the rendering thread, with Android's values (WebSettings.RenderPriority).
        /// </summary>
        public enum RenderPriority
        {
            /// <summary>
            /// Android also has LOW, which this stub leaves out.
            /// </summary>
            Normal = 0,
            High = 1,
        }
    }
}
