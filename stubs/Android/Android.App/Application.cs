// Stands in for Android.App.Application of Xamarin's Mono.Android (android.app.Application): the app's
// own context, which lives as long as the process.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public partial class Application : Context
    {
        static readonly object sync = new object();
        static Application current;

        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The application context of the process.
        /// </summary>
        public static Context Context
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        current = new Application();
                    }
                    return current;
                }
            }
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }
    }
}
