// Stands in for Android.Content.ActivityNotFoundException of Xamarin's Mono.Android: an intent that no
// activity can handle.
using System;

namespace Android.Content
{
    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }
}
