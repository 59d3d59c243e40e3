// Stands in for Android.Views.View of Xamarin's Mono.Android (android.view.View). A view keeps its
// properties (id, visibility, enabled state, tags, colours, layout parameters) in fields and raises Click
// when the host performs a click; it draws nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Views
{
    [Register("android/view/View", DoNotGenerateAcw = true)]
    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        /// <summary>
        /// Android hands out generated ids from 1 up, below the range of the app's own resource ids.
        /// </summary>
        static int nextGeneratedId = 0;

        readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();
        IOnClickListener onClickListener;

        public View(Context context)
        {
            Context = context;
            Id = NoId;
            Enabled = true;
            Alpha = 1f;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Enabled = true;
            Alpha = 1f;
            Id = NoId;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public virtual int Id { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; }

        public virtual float Alpha { get; set; }

        public virtual string ContentDescription { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// The colour set with SetBackgroundColor, if any.
        /// </summary>
        internal Color? BackgroundColor { get; private set; }

        /// <summary>
        /// The group that holds this view, or null.
        /// </summary>
        internal ViewGroup ParentGroup { get; set; }

        /// <summary>
        /// The topmost view of the tree that holds this one.
        /// </summary>
        public View RootView
        {
            get
            {
                View root = this;
                while (root.ParentGroup != null)
                {
                    root = root.ParentGroup;
                }
                return root;
            }
        }

        public event EventHandler Click;

        public static int GenerateViewId()
        {
            return Interlocked.Increment(ref nextGeneratedId);
        }

        public Java.Lang.Object GetTag(int key)
        {
            Java.Lang.Object value;
            return keyedTags.TryGetValue(key, out value) ? value : null;
        }

        public void SetTag(int key, Java.Lang.Object tag)
        {
            keyedTags[key] = tag;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            Background = new Android.Graphics.Drawables.ColorDrawable(color);
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
        }

        /// <summary>
        /// Calls the click listener and the Click handlers, as a tap does; true when one was called.
        /// Like Android's, it does not look at Enabled: a tap on a disabled view is the host's to refuse.
        /// </summary>
        public virtual bool PerformClick()
        {
            bool handled = false;
            if (onClickListener != null)
            {
                onClickListener.OnClick(this);
                handled = true;
            }
            EventHandler handler = Click;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
                handled = true;
            }
            return handled;
        }

        public View FindViewById(int id)
        {
            if (id == NoId)
            {
                return null;
            }
            return FindViewTraversal(id);
        }

        /// <summary>
        /// The view with this id in this view's tree, or null; a view of another type than T is an
        /// error, as the cast is on Android.
        /// </summary>
        public T FindViewById<T>(int id) where T : View
        {
            return (T) FindViewById(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public bool Post(Action action)
        {
            return PostDelayed(action, 0);
        }

        public bool Post(IRunnable action)
        {
            return PostDelayed(action, 0);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.Enqueue(action, delayMillis);
            return true;
        }

        public bool PostDelayed(IRunnable action, long delayMillis)
        {
            return PostDelayed(action.Run, delayMillis);
        }

        /// <summary>
        /// Applies the attributes a layout file gives this view; subclasses add their own.
        /// </summary>
        internal virtual void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            string id = attrs.Get("id");
            if (id != null)
            {
                Id = resources.ResolveId(id);
            }
            switch (attrs.Get("visibility"))
            {
                case "invisible":
                    Visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    Visibility = ViewStates.Gone;
                    break;
                case "visible":
                    Visibility = ViewStates.Visible;
                    break;
            }
            string enabled = attrs.Get("enabled");
            if (enabled != null)
            {
                Enabled = enabled == "true";
            }
            string alpha = attrs.Get("alpha");
            if (alpha != null)
            {
                Alpha = float.Parse(alpha, System.Globalization.CultureInfo.InvariantCulture);
            }
            string description = attrs.Get("contentDescription");
            if (description != null)
            {
                ContentDescription = resources.ResolveText(description);
            }
            string tag = attrs.Get("tag");
            if (tag != null)
            {
                Tag = new Java.Lang.String(resources.ResolveText(tag));
            }
            string background = attrs.Get("background");
            if (background != null && background.StartsWith("#", StringComparison.Ordinal))
            {
                SetBackgroundColor(Color.ParseColor(background));
            }
        }

        [Register("android/view/View$OnClickListener")]
        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }
    }
}
