// Stands in for Android.App.Dialog of Xamarin's Mono.Android (android.app.Dialog): a window over an
// activity. Showing it adds it to the host's shown dialogs (Device.ShownDialogs), where the host prints
// its views and presses them; Dismiss and Cancel take it away.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [Register("android/app/Dialog", DoNotGenerateAcw = true)]
    public class Dialog : Java.Lang.Object
    {
        Window window;
        bool created;
        bool cancelable = true;

        public Dialog(Context context)
            : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(Context);
                }
                return window;
            }
        }

        public bool IsShowing { get; private set; }

        /// <summary>
        /// The title, or null; it shows above the content.
        /// </summary>
        internal string Title { get; private set; }

        internal bool Cancelable
        {
            get { return cancelable; }
        }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        /// <summary>
        /// Runs once, before the dialog is first shown.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public virtual void SetContentView(int layoutResID)
        {
            Window.SetContentView(layoutResID);
        }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            cancelable = flag;
        }

        public View FindViewById(int id)
        {
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T) FindViewById(id);
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            IsShowing = true;
            ActivityThread.AddDialog(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            ActivityThread.RemoveDialog(this);
            EventHandler handler = DismissEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cancels the dialog (as the back key does): raises CancelEvent, then dismisses it.
        /// </summary>
        public virtual void Cancel()
        {
            EventHandler handler = CancelEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            Dismiss();
        }
    }
}
