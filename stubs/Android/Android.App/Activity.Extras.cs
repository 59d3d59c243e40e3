// Stands in for more of Android.App.Activity of Xamarin's Mono.Android (android.app.Activity): its
// application, window manager and window settings, and the callbacks the system makes on it (memory,
// configuration, touch, user interaction, permission results), which do nothing unless a subclass does.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    public partial class Activity : IComponentCallbacks2
    {
        public Application Application
        {
            get { return (Application) Application.Context; }
        }

        public virtual IWindowManager WindowManager
        {
            get { return WindowManagerImpl.Instance; }
        }

        /// <summary>
        /// The stand-in shows one activity at a time, full screen.
        /// </summary>
        public bool IsInMultiWindowMode
        {
            get { return false; }
        }

        /// <summary>
        /// Whether a touch outside a floating (dialog-themed) activity finishes it.
        /// </summary>
        internal bool FinishOnTouchOutside { get; private set; } = true;

        /// <summary>
        /// Whether the window's progress bar is shown.
        /// </summary>
        internal bool ProgressBarVisible { get; private set; }

        public void SetFinishOnTouchOutside(bool finish)
        {
            FinishOnTouchOutside = finish;
        }

        public void SetProgressBarVisibility(bool visible)
        {
            ProgressBarVisible = visible;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public virtual void OnUserInteraction()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
