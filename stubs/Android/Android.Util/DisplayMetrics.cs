// Stands in for Android.Util.DisplayMetrics of Xamarin's Mono.Android (android.util.DisplayMetrics): the
// size and density of a display. A new one is empty, as on Android; Display.GetMetrics fills it.
using Android.Runtime;

namespace Android.Util
{
    [Register("android/util/DisplayMetrics", DoNotGenerateAcw = true)]
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The density Android calls medium (mdpi), where a dip is one pixel.
        /// </summary>
        internal const int DensityDefault = 160;

        public DisplayMetrics()
        {
        }

        /// <summary>
        /// Pixels per dip: DensityDpi / 160.
        /// </summary>
        public float Density { get; set; }

        public DisplayMetricsDensity DensityDpi { get; set; }

        public int WidthPixels { get; set; }
    }

    /// <summary>
    /// The screen densities, with Android's values (DisplayMetrics.DENSITY_*).
    /// </summary>
    public enum DisplayMetricsDensity
    {
        Xhigh = 320,
    }
}
