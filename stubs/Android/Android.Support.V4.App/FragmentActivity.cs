// Stands in for Android.Support.V4.App.FragmentActivity of the Xamarin Android support library
// (android.support.v4.app.FragmentActivity): an activity that can hold support fragments. It takes its
// fragments through its own lifecycle, as Android's does.
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V4.App
{
    [Register("android/support/v4/app/FragmentActivity", DoNotGenerateAcw = true)]
    public class FragmentActivity : Activity
    {
        FragmentManager fragments;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager
        {
            get
            {
                if (fragments == null)
                {
                    fragments = new FragmentManager(this);
                }
                return fragments;
            }
        }

        /// <summary>
        /// Here savedInstanceState only goes to the base activity. The support library also
        /// restores the fragments saved in it, while this stub recreates no fragments when the
        /// activity is recreated.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchActivityCreated();
            SupportFragmentManager.DispatchStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchDestroy();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.DispatchConfigurationChanged(newConfig);
        }
    }
}
