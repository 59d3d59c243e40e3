// Stands in for Android.App.ActivityManager of Xamarin's Mono.Android (android.app.ActivityManager), the
// system's activity service: the device's memory (the host machine's, as .NET's garbage collector sees
// it) and configuration.
using System;
using Android.Content.PM;
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/ActivityManager", DoNotGenerateAcw = true)]
    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager()
        {
        }

        public ConfigurationInfo DeviceConfigurationInfo
        {
            get { return new ConfigurationInfo(); }
        }

        /// <summary>
        /// Fills outInfo with the memory the device has and the memory still free, in bytes.
        /// </summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        [Register("android/app/ActivityManager$MemoryInfo", DoNotGenerateAcw = true)]
        public class MemoryInfo : Java.Lang.Object
        {
            public MemoryInfo()
            {
            }

            public long AvailMem { get; set; }

            public long TotalMem { get; set; }
        }
    }
}
