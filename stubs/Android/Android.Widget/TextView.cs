// Stands in for Android.Widget.TextView of Xamarin's Mono.Android (android.widget.TextView): keeps its
// text, hint, colour and size (in pixels, set in sp as on Android); setting the text raises TextChanged
// and AfterTextChanged, and the host's editor action (OnEditorAction) raises EditorAction.
using System;
using System.Globalization;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    [Register("android/widget/TextView", DoNotGenerateAcw = true)]
    public partial class TextView : View
    {
        /// <summary>
        /// Android's default text size, 14sp.
        /// </summary>
        const float DefaultTextSize = 14f;

        string text = string.Empty;

        public TextView(Context context)
            : base(context)
        {
            TextSize = DefaultTextSize;
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            TextSize = DefaultTextSize;
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            TextSize = DefaultTextSize;
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                formatted = null;
                // Unlike Android, no BeforeTextChanged is raised before these two events.
                EventHandler<TextChangedEventArgs> changed = TextChanged;
                if (changed != null)
                {
                    changed(this, new TextChangedEventArgs(text));
                }
                EventHandler<AfterTextChangedEventArgs> after = AfterTextChanged;
                if (after != null)
                {
                    after(this, new AfterTextChangedEventArgs());
                }
            }
        }

        public string Hint { get; set; }

        /// <summary>
        /// The colour set with SetTextColor, if any.
        /// </summary>
        internal Color? TextColor { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual void SetTextColor(Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// Performs an editor action, as the keyboard's action key does.
        /// </summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            // Only the event is raised. When no listener handles the action, Android also moves
            // the focus for Next and Previous and hides the keyboard for Done.
            EventHandler<EditorActionEventArgs> handler = EditorAction;
            if (handler != null)
            {
                handler(this, new EditorActionEventArgs(false, actionCode));
            }
        }

        internal override void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            base.ApplyAttributes(attrs, resources);
            string value = attrs.Get("text");
            if (value != null)
            {
                text = resources.ResolveText(value);
            }
            string hint = attrs.Get("hint");
            if (hint != null)
            {
                Hint = resources.ResolveText(hint);
            }
            string size = attrs.Get("textSize");
            if (size != null)
            {
                float parsed;
                // Sizes in pt, in or mm fail to parse and are skipped, as are dimension
                // references, whereas Android converts them.
                if (float.TryParse(size.TrimEnd('s', 'p', 'd', 'i', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                {
                    SetTextSize(size.EndsWith("px", StringComparison.Ordinal) ? ComplexUnitType.Px : size.EndsWith("sp", StringComparison.Ordinal) ? ComplexUnitType.Sp : ComplexUnitType.Dip, parsed);
                }
            }
            string color = attrs.Get("textColor");
            // Colour references such as @color/ names are skipped here, whereas Android resolves
            // them.
            if (color != null && color.StartsWith("#", StringComparison.Ordinal))
            {
                SetTextColor(Color.ParseColor(color));
            }
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }
    }
}
