// Stands in for Android.Content.Intent of Xamarin's Mono.Android (android.content.Intent): which activity
// to start (its managed type) or which action to perform, with its extras, flags and type.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/Intent", DoNotGenerateAcw = true)]
    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Bundle extras = new Bundle();

        /// <summary>
        /// An explicit intent for the activity class <paramref name="type"/>.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// An intent for an action on the data at a URI (view a page, dial a number).
        /// </summary>
        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The URI the intent acts on, or null.
        /// </summary>
        internal Android.Net.Uri Data { get; }

        /// <summary>
        /// An intent that lets the user choose the app to perform the target intent with, under the
        /// given title.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser.extras.Put(ExtraIntent, target);
            if (title != null)
            {
                chooser.extras.Put(ExtraTitle, title);
            }
            return chooser;
        }

        /// <summary>
        /// The activity class an explicit intent names.
        /// </summary>
        internal Type Component { get; }

        internal string Action { get; }

        internal ActivityFlags Flags { get; private set; }

        internal string Type { get; private set; }

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        internal Bundle Extras
        {
            get { return extras.KeySet().Count == 0 ? null : new Bundle(extras); }
        }

        public Intent PutExtra(string name, bool value)
        {
            extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.ICharSequence value)
        {
            extras.Put(name, value);
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            extras.Put(name, value == null ? null : new List<IParcelable>(value));
            return this;
        }

        public bool HasExtra(string name)
        {
            return extras.ContainsKey(name);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras.Get(name, defaultValue);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.Get(name, defaultValue);
        }

        public string GetStringExtra(string name)
        {
            return extras.Get<string>(name, null);
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }
            if (Component != null)
            {
                parts.Add("cmp=" + Component.FullName);
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}
