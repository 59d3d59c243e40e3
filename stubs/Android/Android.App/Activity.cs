// Stands in for Android.App.Activity of Xamarin's Mono.Android (android.app.Activity): one screen of the
// app. It keeps its intent, content view (built from a layout file or given), title, options menu,
// finishing state and result; its lifecycle (OnCreate … OnDestroy) runs when StartActivity, Finish or the
// host drive it, on the UI loop (see ActivityThread and Host/Device.cs).
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.App
{
    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public partial class Activity : Context
    {
        Window window;
        MenuInflater menuInflater;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public bool IsFinishing { get; private set; }

        public Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(this);
                }
                return window;
            }
        }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public virtual MenuInflater MenuInflater
        {
            get
            {
                if (menuInflater == null)
                {
                    menuInflater = new MenuInflater(this);
                }
                return menuInflater;
            }
        }

        #region Lifecycle state (for ActivityThread and the host)

        internal ActivityState State { get; private set; }

        internal Activity Caller { get; private set; }

        internal int RequestCode { get; private set; }

        internal Result ResultCode { get; private set; }

        internal Intent ResultData { get; private set; }

        /// <summary>
        /// The options menu, once OnCreateOptionsMenu has filled it; null when it declined to.
        /// </summary>
        internal MenuBuilder OptionsMenu { get; private set; }

        internal void Attach(Intent intent, Activity caller, int requestCode)
        {
            Intent = intent;
            Caller = caller;
            RequestCode = requestCode;
            ResultCode = Result.Canceled;
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = ActivityState.Created;
        }

        internal void PerformStart()
        {
            OnStart();
            State = ActivityState.Started;
        }

        internal void PerformRestart()
        {
            OnRestart();
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            if (OptionsMenu == null && !IsFinishing)
            {
                CreateOptionsMenu();
            }
        }

        internal void PerformPause()
        {
            OnPause();
            State = ActivityState.Paused;
        }

        internal void PerformStop()
        {
            OnStop();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            State = ActivityState.Destroyed;
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        internal void CreateOptionsMenu()
        {
            MenuBuilder menu = new MenuBuilder();
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        #endregion

        #region Lifecycle callbacks

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            ((Application) Application.Context).DispatchActivityCreated(this, savedInstanceState);
        }

        protected virtual void OnStart()
        {
            ((Application) Application.Context).DispatchActivityStarted(this);
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            ((Application) Application.Context).DispatchActivityResumed(this);
        }

        protected virtual void OnPause()
        {
            ((Application) Application.Context).DispatchActivityPaused(this);
        }

        protected virtual void OnStop()
        {
            ((Application) Application.Context).DispatchActivityStopped(this);
        }

        protected virtual void OnDestroy()
        {
            ((Application) Application.Context).DispatchActivityDestroyed(this);
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// The back key: finishes the activity unless a subclass does otherwise.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Fills the options menu; returning false leaves the activity without one.
        /// </summary>
        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        #endregion

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T) FindViewById(id);
        }

        /// <summary>
        /// Runs the action now when called on the UI thread, else queues it onto the UI loop.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Enqueue(action, 0);
            }
        }

        public void RunOnUiThread(IRunnable action)
        {
            RunOnUiThread(action.Run);
        }

        public override void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(intent, this, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.StartActivity(intent, this, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// Marks the activity finishing; the UI loop then pauses, stops and destroys it and returns to
        /// the one below, which gets the result if it asked for one.
        /// </summary>
        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            ActivityThread.RequestFinish(this);
        }
    }

    /// <summary>
    /// Where an activity is in its lifecycle.
    /// </summary>
    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }
}
