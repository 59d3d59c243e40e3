// Stands in for Android.Views.OrientationEventListener of Xamarin's Mono.Android
// (android.view.OrientationEventListener): hears how far the device is turned. The stand-in has no
// sensor: the listener keeps whether it is enabled, and the device reports no turning.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/OrientationEventListener", DoNotGenerateAcw = true)]
    public abstract class OrientationEventListener : Java.Lang.Object
    {
        protected OrientationEventListener(Context context)
        {
        }

        protected OrientationEventListener(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// True between Enable and Disable.
        /// </summary>
        internal bool Enabled { get; private set; }

        public void Enable()
        {
            Enabled = true;
        }

        public void Disable()
        {
            Enabled = false;
        }

        /// <summary>
        /// The device's turn in degrees (0 to 359), or -1 when it lies flat.
        /// </summary>
        public abstract void OnOrientationChanged(int orientation);
    }
}
