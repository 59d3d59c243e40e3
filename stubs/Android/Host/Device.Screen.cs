// Part of the Android stand-in (no counterpart in Mono.Android): the phone's screen as the host program
// reads it. DescribeScreen gives, as lines of text, what is on screen from the bottom up: the current
// activity (its title, options menu and shown views), the popups and dialogs over it, the popup menus,
// and the toasts shown and pages opened or mails handed outside the app (with what the intent carries)
// since it was last asked; each shown view is a line with its class, id name and text or value. The
// finders give what the user points at: a shown view by id name or text, a link in a text by its words,
// a menu item by title; TapOn, TapLink, Swipe and SelectMenuItem act on them as a finger does, and run
// the UI loop after.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.V4.View;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.Host
{
    public static partial class Device
    {
        static int describedToasts;
        static int describedIntents;

        #region The screen as text

        /// <summary>
        /// What the screen shows now, one line each: the activity, its menu and views, then the
        /// popups, dialogs and popup menus over it, and the toasts and outside pages that came since
        /// the last call. Views are indented under the views that hold them.
        /// </summary>
        public static string DescribeScreen()
        {
            string screen = PeekScreen();
            describedToasts = ShownToasts.Count;
            describedIntents = ExternalIntents.Count;
            return screen;
        }

        /// <summary>
        /// The screen as DescribeScreen gives it, leaving the toasts and outside pages for its next
        /// call.
        /// </summary>
        public static string PeekScreen()
        {
            StringBuilder screen = new StringBuilder();
            Activity activity = CurrentActivity;
            if (activity == null)
            {
                screen.AppendLine("no activity");
            }
            else
            {
                screen.Append("activity ").Append(activity.GetType().Name);
                string title = activity.Title;
                if (string.IsNullOrEmpty(title))
                {
                    ActivityAttribute attribute = activity.GetType().GetCustomAttribute<ActivityAttribute>(false);
                    title = attribute != null ? attribute.Label : null;
                }
                if (!string.IsNullOrEmpty(title))
                {
                    screen.Append(' ').Append(Quote(title));
                }
                screen.AppendLine();
                IMenu menu = GetOptionsMenu(activity);
                if (menu != null && menu.Size() > 0)
                {
                    screen.Append("  menu: ").AppendLine(DescribeMenu(menu));
                }
                DescribeView(screen, activity.Window.DecorView, 1);
            }
            foreach (PopupWindow popup in PopupsOnScreen())
            {
                screen.AppendLine("popup");
                DescribeView(screen, popup.ContentView, 1);
            }
            foreach (Dialog dialog in DialogsOnScreen())
            {
                screen.AppendLine("dialog");
                DescribeView(screen, dialog.Window.DecorView, 1);
            }
            foreach (PopupMenu popupMenu in PopupMenusOnScreen())
            {
                screen.Append("popup menu: ").AppendLine(DescribeMenu(popupMenu.Menu));
            }
            IList<string> toasts = ShownToasts;
            for (int i = describedToasts; i < toasts.Count; i++)
            {
                screen.Append("toast ").AppendLine(Quote(toasts[i]));
            }
            IList<Intent> intents = ExternalIntents;
            for (int i = describedIntents; i < intents.Count; i++)
            {
                screen.Append("outside the app: ").AppendLine(DescribeIntent(intents[i]));
            }
            return screen.ToString();
        }

        /// <summary>
        /// An intent as another app gets it: its action, data and type, then its extras by their short
        /// names (a chooser's target intent described the same way, lists in brackets).
        /// </summary>
        static string DescribeIntent(Intent intent)
        {
            StringBuilder text = new StringBuilder(intent.ToString());
            Android.OS.Bundle extras = intent.Extras;
            if (extras != null)
            {
                foreach (string key in extras.KeySet())
                {
                    object value = extras.Get<object>(key, null);
                    string name = key.StartsWith("android.intent.extra.", StringComparison.Ordinal) ? key.Substring(21).ToLowerInvariant() : key;
                    text.Append(' ').Append(name).Append(' ');
                    if (value is Intent)
                    {
                        text.Append('(').Append(DescribeIntent((Intent) value)).Append(')');
                    }
                    else if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        text.Append('[').Append(string.Join(", ", ((System.Collections.IEnumerable) value).Cast<object>().Select(item => Quote(Convert.ToString(item))))).Append(']');
                    }
                    else
                    {
                        text.Append(Quote(Convert.ToString(value)));
                    }
                }
            }
            return text.ToString();
        }

        static string DescribeMenu(IMenu menu)
        {
            List<string> items = new List<string>();
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem item = menu.GetItem(i);
                if (item.IsVisible)
                {
                    items.Add(Quote(GetTitle(item) ?? ResourceName(item.ItemId)) + (item.IsEnabled ? string.Empty : " (disabled)"));
                }
            }
            return string.Join(" | ", items);
        }

        /// <summary>
        /// A shown view's line, then its shown children a step further in. A plain layout of the
        /// stand-in's widgets (a frame, linear or relative layout, scroll view or table) with no id of
        /// the app's gets no line of its own.
        /// </summary>
        static void DescribeView(StringBuilder screen, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            string idName = GetIdName(view);
            string value = DescribeValue(view);
            bool plain = (view is FrameLayout || view is LinearLayout || view is RelativeLayout)
                && (view.GetType().Namespace == "Android.Widget" || view.GetType().Namespace == "Android.Support.V7.Widget")
                && (idName == null || idName.StartsWith("android:", StringComparison.Ordinal));
            if (!plain)
            {
                screen.Append(new string(' ', depth * 2)).Append(view.GetType().Name);
                if (idName != null)
                {
                    screen.Append(' ').Append(idName);
                }
                if (value != null)
                {
                    screen.Append(' ').Append(value);
                }
                if (!view.Enabled)
                {
                    screen.Append(" (disabled)");
                }
                screen.AppendLine();
                depth++;
            }
            foreach (View child in ShownChildren(view))
            {
                DescribeView(screen, child, depth);
            }
        }

        /// <summary>
        /// The text or value a view shows, or null.
        /// </summary>
        static string DescribeValue(View view)
        {
            ViewPager pager = view as ViewPager;
            if (pager != null)
            {
                return pager.Adapter != null ? "page " + (pager.CurrentItem + 1) + " of " + pager.Adapter.Count : null;
            }
            WebView webView = view as WebView;
            if (webView != null)
            {
                if (webView.PageMissing)
                {
                    return "page " + webView.Url + " (missing)";
                }
                return webView.Url != null ? "page " + webView.Url + (webView.Title != null ? " " + Quote(webView.Title) : string.Empty) : webView.Data != null ? "data " + (webView.MimeType ?? "text/html") : null;
            }
            VideoView videoView = view as VideoView;
            if (videoView != null)
            {
                return videoView.VideoUri != null ? "video " + Quote(videoView.VideoUri.ToString()) + (videoView.IsPlaying ? " playing" : " not playing") : null;
            }
            SeekBar seekBar = view as SeekBar;
            if (seekBar != null)
            {
                return seekBar.Progress + " of " + seekBar.Max;
            }
            ProgressBar progressBar = view as ProgressBar;
            if (progressBar != null)
            {
                return progressBar.Indeterminate ? "busy" : progressBar.Progress + " of " + progressBar.Max;
            }
            TextView textView = view as TextView;
            if (textView == null)
            {
                return null;
            }
            string text = GetShownText(textView);
            string value = Quote(text);
            if (text.Length == 0 && !string.IsNullOrEmpty(textView.Hint))
            {
                value = "hint " + Quote(textView.Hint);
            }
            CompoundButton button = view as CompoundButton;
            if (button != null)
            {
                value = (button.Checked ? "[x] " : "[ ] ") + value;
            }
            List<string> links = GetLinks(textView).Select(link => Quote(link.Key)).ToList();
            if (links.Count > 0)
            {
                value += " links " + string.Join(" ", links);
            }
            return value;
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
        }

        static string ResourceName(int id)
        {
            return ResourceTable.For(CurrentActivity).Name(id);
        }

        /// <summary>
        /// The children a view shows: of a pager only its current page.
        /// </summary>
        static IEnumerable<View> ShownChildren(View view)
        {
            ViewPager pager = view as ViewPager;
            if (pager != null)
            {
                View page = pager.CurrentPageView;
                if (page != null)
                {
                    yield return page;
                }
                yield break;
            }
            ViewGroup group = view as ViewGroup;
            if (group == null)
            {
                yield break;
            }
            for (int i = 0; i < group.ChildCount; i++)
            {
                yield return group.GetChildAt(i);
            }
        }

        #endregion

        #region Finding what the user points at

        /// <summary>
        /// The windows of an activity show only while it is on top: the phone hides them under an
        /// activity started over it, and takes them away with it when it is destroyed.
        /// </summary>
        static bool IsOnScreen(Context context)
        {
            Activity owner = context as Activity;
            return owner == null || owner == CurrentActivity;
        }

        internal static IList<PopupWindow> PopupsOnScreen()
        {
            return ShownPopups.Where(popup => popup.ContentView != null && IsOnScreen(popup.ContentView.Context)).ToList();
        }

        internal static IList<Dialog> DialogsOnScreen()
        {
            return ShownDialogs.Where(dialog => IsOnScreen(dialog.Context)).ToList();
        }

        internal static IList<PopupMenu> PopupMenusOnScreen()
        {
            return ShownPopupMenus.Where(popupMenu => popupMenu.Anchor == null || IsOnScreen(popupMenu.Anchor.Context)).ToList();
        }

        /// <summary>
        /// The windows a finger can reach, topmost first: the popups, the top dialog (which keeps
        /// touches from what is below it), else the activity.
        /// </summary>
        static IEnumerable<View> TouchableWindows()
        {
            foreach (PopupWindow popup in PopupsOnScreen().Reverse())
            {
                yield return popup.ContentView;
            }
            Dialog dialog = DialogsOnScreen().LastOrDefault();
            if (dialog != null)
            {
                yield return dialog.Window.DecorView;
                yield break;
            }
            if (CurrentActivity != null)
            {
                yield return CurrentActivity.Window.DecorView;
            }
        }

        /// <summary>
        /// The shown views that a finger can reach, topmost window first, each window's views in
        /// tree order (a pager's current page only).
        /// </summary>
        public static IList<View> ShownViews()
        {
            return TouchableWindows().SelectMany(window => ShownViews(window)).ToList();
        }

        static IEnumerable<View> ShownViews(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            foreach (View child in ShownChildren(view))
            {
                foreach (View shown in ShownViews(child))
                {
                    yield return shown;
                }
            }
        }

        /// <summary>
        /// The shown views that answer to a name, topmost window first: those whose id name is the
        /// name, then those that show it as their text (or hint, when empty) or describe themselves by
        /// it (case and runs of spaces aside), then those of that class (a slider with no id: SeekBar).
        /// </summary>
        public static IList<View> FindViews(string name)
        {
            string wanted = Simplify(name);
            List<View> found = new List<View>();
            foreach (View window in TouchableWindows())
            {
                List<View> views = ShownViews(window).ToList();
                found.AddRange(views.Where(view => string.Equals(GetIdName(view), name, StringComparison.OrdinalIgnoreCase)));
                found.AddRange(views.Where(view =>
                {
                    TextView textView = view as TextView;
                    bool showsHint = textView != null && textView.Text.Length == 0;
                    return (textView != null && Simplify(showsHint ? textView.Hint : GetShownText(textView)) == wanted) || Simplify(view.ContentDescription) == wanted;
                }));
                found.AddRange(views.Where(view => string.Equals(view.GetType().Name, name, StringComparison.OrdinalIgnoreCase)));
            }
            return found;
        }

        /// <summary>
        /// The shown text views whose links (clickable spans) cover words, topmost window first, each
        /// with the link.
        /// </summary>
        public static IList<KeyValuePair<TextView, ClickableSpan>> FindLinks(string words)
        {
            string wanted = Simplify(words);
            List<KeyValuePair<TextView, ClickableSpan>> found = new List<KeyValuePair<TextView, ClickableSpan>>();
            foreach (View window in TouchableWindows())
            {
                foreach (TextView textView in ShownViews(window).OfType<TextView>())
                {
                    foreach (KeyValuePair<string, ClickableSpan> link in GetLinks(textView))
                    {
                        if (Simplify(link.Key) == wanted)
                        {
                            found.Add(new KeyValuePair<TextView, ClickableSpan>(textView, link.Value));
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// The links a text view answers a tap on (it has LinkMovementMethod), each with the words it
        /// covers.
        /// </summary>
        static IEnumerable<KeyValuePair<string, ClickableSpan>> GetLinks(TextView textView)
        {
            SpannableStringBuilder spanned = textView.TextFormatted as SpannableStringBuilder;
            if (!(textView.MovementMethod is LinkMovementMethod) || spanned == null)
            {
                yield break;
            }
            string text = spanned.ToString();
            foreach (ClickableSpan span in spanned.GetSpans<ClickableSpan>(0, text.Length))
            {
                int start = spanned.GetSpanStart(span);
                int end = spanned.GetSpanEnd(span);
                yield return new KeyValuePair<string, ClickableSpan>(text.Substring(start, end - start), span);
            }
        }

        static string Simplify(string text)
        {
            return text == null ? null : string.Join(" ", text.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
        }

        #endregion

        #region What a finger does

        /// <summary>
        /// A tap on a shown view: Android gives a touch that a view does not take to the group around
        /// it, so the tap goes to the nearest of the view and its parents that listens for touches
        /// (it gets the finger going down and up), has a click handler or is clickable by nature (a
        /// button, or marked clickable); a disabled one on the way takes it and does nothing. Runs the
        /// UI loop after; true when a touch or click handler ran.
        /// </summary>
        public static bool TapOn(View view)
        {
            if (!IsShown(view))
            {
                return false;
            }
            TellUserInteraction(view);
            bool handled = false;
            for (View target = view; target != null; target = target.ParentGroup)
            {
                if (!target.Enabled)
                {
                    break;
                }
                if (target.ListensForTouches)
                {
                    float[] x = new float[] { target.Width / 2f };
                    float[] y = new float[] { target.Height / 2f };
                    bool down = target.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y));
                    handled = target.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y)) || down;
                }
                else
                {
                    handled = target.PerformClick();
                }
                if (handled || target.Clickable || target is Button)
                {
                    break;
                }
            }
            RunUiLoop();
            return handled;
        }

        /// <summary>
        /// A tap on a link of a shown text view: the link's OnClick, as LinkMovementMethod gives it
        /// the tap. Runs the UI loop after.
        /// </summary>
        public static bool TapLink(TextView textView, ClickableSpan link)
        {
            if (!IsShown(textView) || !textView.Enabled)
            {
                return false;
            }
            TellUserInteraction(textView);
            link.OnClick(textView);
            RunUiLoop();
            return true;
        }

        /// <summary>
        /// As Activity.dispatchTouchEvent does, a finger going down in the current activity's window
        /// tells the activity first (OnUserInteraction).
        /// </summary>
        static void TellUserInteraction(View view)
        {
            Activity activity = CurrentActivity;
            if (activity != null && view.RootView == activity.Window.DecorView)
            {
                activity.OnUserInteraction();
            }
        }

        /// <summary>
        /// A swipe across a shown pager: to the next page (forward) or the one before; false when
        /// there is none that way.
        /// </summary>
        public static bool Swipe(ViewPager pager, bool forward)
        {
            int page = pager.CurrentItem + (forward ? 1 : -1);
            if (!IsShown(pager) || !pager.Enabled || pager.Adapter == null || page < 0 || page >= pager.Adapter.Count)
            {
                return false;
            }
            pager.CurrentItem = page;
            RunUiLoop();
            return true;
        }

        /// <summary>
        /// Picks the item with a title (or id name) from the popup menu on top, else from the current
        /// activity's options menu; false when no shown, enabled item has it or no listener took it.
        /// </summary>
        public static bool SelectMenuItem(string title)
        {
            PopupMenu popupMenu = PopupMenusOnScreen().LastOrDefault();
            IMenu menu = popupMenu != null ? popupMenu.Menu : CurrentActivity != null ? GetOptionsMenu(CurrentActivity) : null;
            if (menu == null)
            {
                return false;
            }
            string wanted = Simplify(title);
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem item = menu.GetItem(i);
                if (Simplify(GetTitle(item)) == wanted || string.Equals(ResourceName(item.ItemId), title, StringComparison.OrdinalIgnoreCase))
                {
                    return popupMenu != null ? SelectMenuItem(popupMenu, item) : SelectMenuItem(CurrentActivity, item);
                }
            }
            return false;
        }

        #endregion
    }
}
