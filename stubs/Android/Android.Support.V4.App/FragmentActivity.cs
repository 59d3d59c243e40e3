// Stands in for Android.Support.V4.App.FragmentActivity of the Xamarin Android support library
// (android.support.v4.app.FragmentActivity): an activity that can hold support fragments.
using System;
using Android.App;
using Android.Runtime;

namespace Android.Support.V4.App
{
    [Register("android/support/v4/app/FragmentActivity", DoNotGenerateAcw = true)]
    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
