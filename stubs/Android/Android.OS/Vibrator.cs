// Stands in for Android.OS.Vibrator of Xamarin's Mono.Android (android.os.Vibrator), the system's
// vibrator service. The stand-in device has no vibrator: it keeps how long it was asked to vibrate.
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Vibrator", DoNotGenerateAcw = true)]
    public class Vibrator : Java.Lang.Object
    {
        internal Vibrator()
        {
        }

        public bool HasVibrator
        {
            get { return false; }
        }

        /// <summary>
        /// Milliseconds of the last vibration asked for.
        /// </summary>
        internal long LastVibration { get; private set; }

        public void Vibrate(long milliseconds)
        {
            LastVibration = milliseconds;
        }
    }
}
