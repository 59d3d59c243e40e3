// Stands in for Android.App.AlertDialog of Xamarin's Mono.Android (android.app.AlertDialog): a dialog
// with a title, a message or a view of the app's, and up to three buttons. Its content is a view tree
// (title android:id/title, message android:id/message, buttons android:id/button1..3) that the host
// prints; pressing a button calls its handler and dismisses the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [Register("android/app/AlertDialog", DoNotGenerateAcw = true)]
    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        string message;
        View view;

        protected AlertDialog(Context context)
            : base(context)
        {
        }

        protected AlertDialog(Context context, int themeResId)
            : base(context, themeResId)
        {
        }

        /// <summary>
        /// The message is only stored and read in OnCreate, so setting it after the dialog is
        /// created changes nothing here; Android's AlertDialog updates the message view of a dialog
        /// already shown.
        /// </summary>
        public void SetMessage(string message)
        {
            this.message = message;
        }

        public void SetView(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// Sets the button of this DialogButtonType value; pressing it calls the handler, then dismisses
        /// the dialog.
        /// </summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Button button = new Button(Context);
            button.Id = whichButton == (int) DialogButtonType.Positive ? Android.Resource.Id.Button1
                : whichButton == (int) DialogButtonType.Negative ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3;
            button.Text = text;
            button.Click += (sender, e) =>
            {
                if (handler != null)
                {
                    handler(this, new DialogClickEventArgs(whichButton));
                }
                Dismiss();
            };
            buttons[whichButton] = button;
        }

        public Button GetButton(int whichButton)
        {
            Button button;
            return buttons.TryGetValue(whichButton, out button) ? button : null;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            LinearLayout content = new LinearLayout(Context);
            content.Orientation = Orientation.Vertical;
            if (!string.IsNullOrEmpty(Title))
            {
                TextView title = new TextView(Context);
                title.Id = Android.Resource.Id.Title;
                title.Text = Title;
                content.AddView(title);
            }
            if (!string.IsNullOrEmpty(message))
            {
                TextView messageView = new TextView(Context);
                messageView.Id = Android.Resource.Id.Message;
                messageView.Text = message;
                content.AddView(messageView);
            }
            if (view != null)
            {
                content.AddView(view);
            }
            if (buttons.Count > 0)
            {
                LinearLayout buttonBar = new LinearLayout(Context);
                foreach (int which in new[] { (int) DialogButtonType.Neutral, (int) DialogButtonType.Negative, (int) DialogButtonType.Positive })
                {
                    Button button;
                    if (buttons.TryGetValue(which, out button))
                    {
                        buttonBar.AddView(button);
                    }
                }
                content.AddView(buttonBar);
            }
            SetContentView(content);
        }

        [Register("android/app/AlertDialog$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly int themeResId;
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();
            bool cancelable = true;

            public Builder(Context context)
                : this(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
            {
                this.context = context;
                this.themeResId = themeResId;
            }

            public Builder SetTitle(string title)
            {
                steps.Add(dialog => dialog.SetTitle(title));
                return this;
            }

            public Builder SetMessage(string message)
            {
                steps.Add(dialog => dialog.SetMessage(message));
                return this;
            }

            public Builder SetView(View view)
            {
                steps.Add(dialog => dialog.SetView(view));
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                steps.Add(dialog => dialog.SetButton((int) DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                steps.Add(dialog => dialog.SetButton((int) DialogButtonType.Negative, text, handler));
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                steps.Add(dialog => dialog.SetButton((int) DialogButtonType.Neutral, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                AlertDialog dialog = new AlertDialog(context, themeResId);
                foreach (Action<AlertDialog> step in steps)
                {
                    step(dialog);
                }
                // Android's Builder also calls setCanceledOnTouchOutside(true) on a cancelable
                // dialog; Create here sets only the cancelable flag.
                dialog.SetCancelable(cancelable);
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
