// Stands in for Android.OS.Environment of Xamarin's Mono.Android (android.os.Environment): the device's
// storage folders. The shared ("external") storage of the stand-in device is the folder "sdcard" in the
// app's data folder.
using System.IO;
using Android.Host;

namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = Path.Combine(Device.DataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}
