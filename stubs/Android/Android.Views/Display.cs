// Stands in for Android.Views.Display of Xamarin's Mono.Android (android.view.Display): the phone's
// screen. The stand-in has one, a portrait phone of 720 by 1280 pixels at 320 dpi (two pixels a dip),
// unrotated.
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Register("android/view/Display", DoNotGenerateAcw = true)]
    public class Display : Java.Lang.Object
    {
        internal static readonly Display Default = new Display(720, 1280, DisplayMetricsDensity.Xhigh);

        readonly int width;
        readonly int height;
        readonly DisplayMetricsDensity densityDpi;

        Display(int width, int height, DisplayMetricsDensity densityDpi)
        {
            this.width = width;
            this.height = height;
            this.densityDpi = densityDpi;
        }

        public SurfaceOrientation Rotation
        {
            get { return SurfaceOrientation.Rotation0; }
        }

        /// <summary>
        /// The screen's size in pixels.
        /// </summary>
        public void GetSize(Point outSize)
        {
            outSize.X = width;
            outSize.Y = height;
        }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.DensityDpi = densityDpi;
            outMetrics.Density = (float) densityDpi / DisplayMetrics.DensityDefault;
            outMetrics.WidthPixels = width;
        }
    }

    /// <summary>
    /// The rotations of a display, with Android's values (Surface.ROTATION_*).
    /// </summary>
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }
}
