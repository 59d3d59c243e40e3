// Stands in for Android.App.ActivityAttribute of Xamarin's Mono.Android, which the build turns into the
// manifest's <activity> entry. The host starts the activity marked MainLauncher = true.
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }
}
