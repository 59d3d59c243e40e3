// Stands in for Android.Content.FileCreationMode of Xamarin's Mono.Android, with Android's values
// (Context.MODE_*).
using System;

namespace Android.Content
{
    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }
}
