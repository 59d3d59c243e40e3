// Stands in for Android.Content.PM.ConfigChanges of Xamarin's Mono.Android: the configuration changes an
// activity handles itself, with Android's values (ActivityInfo.CONFIG_*).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
    }
}
