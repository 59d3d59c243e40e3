// Stands in for Android.Provider.Settings of Xamarin's Mono.Android (android.provider.Settings): the
// device's secure settings. The stand-in device's ANDROID_ID is made once, at random, and kept in its
// data folder, as Android keeps one per device.
using System;
using System.IO;
using Android.Content;
using Android.Host;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            static readonly object sync = new object();

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                lock (sync)
                {
                    string path = Path.Combine(Device.DataDirectory, "android_id");
                    if (File.Exists(path))
                    {
                        return File.ReadAllText(path).Trim();
                    }
                    byte[] bytes = new byte[8];
                    new Random().NextBytes(bytes);
                    string id = BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
                    Directory.CreateDirectory(Device.DataDirectory);
                    File.WriteAllText(path, id);
                    return id;
                }
            }
        }
    }
}
