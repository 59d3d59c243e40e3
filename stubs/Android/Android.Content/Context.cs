// Stands in for Android.Content.Context of Xamarin's Mono.Android (android.content.Context): what an
// activity or the application gives access to: system services (the layout inflater), shared
// preferences kept in the app's data folder, the package name, and starting activities.
using System;
using Android.App;
using Android.Host;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string SensorService = "sensor";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";

        LayoutInflater layoutInflater;

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext
        {
            get { return Application.Context; }
        }

        public virtual string PackageName
        {
            get { return Device.PackageName; }
        }

        /// <summary>
        /// The service of this name, or null when the stand-in has no such service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    if (layoutInflater == null)
                    {
                        layoutInflater = new LayoutInflater(this);
                    }
                    return layoutInflater;
                case ActivityService:
                    return SystemServices.ActivityManager;
                case ConnectivityService:
                    return SystemServices.ConnectivityManager;
                case VibratorService:
                    return SystemServices.Vibrator;
                case WindowService:
                    return WindowManagerImpl.Instance;
                case SensorService:
                    return Android.Hardware.SensorManager.Instance;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
            }
            return null;
        }

        /// <summary>
        /// The preferences of this name, kept in the app's data folder (shared_prefs/NAME.xml); the same
        /// object each time for a name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(name);
        }

        /// <summary>
        /// Starts the activity the intent names; it is created and run through its lifecycle on the UI
        /// loop.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(intent, null, -1);
        }
    }
}
