// Stands in for Android.OS.LocaleList of Xamarin's Mono.Android (android.os.LocaleList): the user's
// languages, most preferred first.
using System.Collections.Generic;
using Android.Runtime;
using Java.Util;

namespace Android.OS
{
    [Register("android/os/LocaleList", DoNotGenerateAcw = true)]
    public sealed class LocaleList : Java.Lang.Object
    {
        readonly List<Locale> locales;

        internal LocaleList(IEnumerable<Locale> locales)
        {
            this.locales = new List<Locale>(locales);
        }

        public Locale Get(int index)
        {
            return index >= 0 && index < locales.Count ? locales[index] : null;
        }

        public int Size()
        {
            return locales.Count;
        }
    }
}
