// Stands in for Android.OS.SystemClock of Xamarin's Mono.Android (android.os.SystemClock).
namespace Android.OS
{
    public static class SystemClock
    {
        /// <summary>
        /// Milliseconds since the device (here the process) started: the clock of the UI loop's
        /// delayed messages.
        /// </summary>
        public static long UptimeMillis()
        {
            return Looper.UptimeMillis;
        }
    }
}
