// Stands in for Android.OS.Build and Android.OS.BuildVersionCodes of Xamarin's Mono.Android
// (android.os.Build): what the device says about itself. The stand-in device runs Android 8.0 (API 26);
// its maker and model are the machine the host runs on.
using System;
using System.Runtime.InteropServices;

namespace Android.OS
{
    public static class Build
    {
        /// <summary>
        /// The maker of the device: the host machine's operating system.
        /// </summary>
        public static readonly string Manufacturer = RuntimeInformation.OSDescription;

        /// <summary>
        /// The model of the device: the host machine's name.
        /// </summary>
        public static readonly string Model = System.Environment.MachineName;

        public static class VERSION
        {
            public static string Release
            {
                get { return "8.0.0"; }
            }

            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.O; }
            }
        }
    }

    /// <summary>
    /// The API levels, with Android's values.
    /// </summary>
    public enum BuildVersionCodes
    {
        IceCreamSandwich = 14,
        JellyBeanMr2 = 18,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
    }
}
