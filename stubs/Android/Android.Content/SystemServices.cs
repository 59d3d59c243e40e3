// Part of the Android stand-in (the system's side of Context.GetSystemService): the device's system
// services, one of each for the process.
using Android.App;
using Android.Net;
using Android.OS;

namespace Android.Content
{
    internal static class SystemServices
    {
        internal static readonly ActivityManager ActivityManager = new ActivityManager();

        internal static readonly ConnectivityManager ConnectivityManager = new ConnectivityManager();

        internal static readonly Vibrator Vibrator = new Vibrator();
    }
}
