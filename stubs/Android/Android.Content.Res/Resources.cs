// Stands in for Android.Content.Res.Resources of Xamarin's Mono.Android (android.content.res.Resources).
// So far only its NotFoundException, which the stand-in throws for a resource id or file that the app
// lacks.
using System;

namespace Android.Content.Res
{
    [Android.Runtime.Register("android/content/res/Resources", DoNotGenerateAcw = true)]
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}
