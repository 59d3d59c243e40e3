// Stands in for Android.Content.ActivityFlags of Xamarin's Mono.Android: intent flags, with Android's
// values (Intent.FLAG_*).
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456,
    }
}
