// Part of the Android stand-in (no counterpart in Mono.Android): the phone's side, for the host program
// that runs the app (and for tests). It names the app's package, data and resources folders, starts
// activities, runs the UI loop on the calling thread, and does what a user does: tap a view, type into
// it, pick a menu item, press back. What is on screen is the current activity's window and the shown
// dialogs, each a view tree from Window.DecorView down.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static partial class Device
    {
        static readonly object sync = new object();
        static readonly List<Intent> externalIntents = new List<Intent>();
        static string packageName;
        static string dataDirectory;
        static string resourcesDirectory;
        static string simCountryIso;

        /// <summary>
        /// The app's package name; by default the entry assembly's name in lower case.
        /// </summary>
        public static string PackageName
        {
            get
            {
                if (packageName == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    packageName = entry != null ? entry.GetName().Name.ToLowerInvariant() : "app";
                }
                return packageName;
            }
            set { packageName = value; }
        }

        /// <summary>
        /// The app's data folder (shared preferences live in its shared_prefs folder); by default
        /// LOCAL-APP-DATA/android/PACKAGE.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                {
                    dataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "android", PackageName);
                }
                return dataDirectory;
            }
            set { dataDirectory = value; }
        }

        /// <summary>
        /// The app's Resources folder (layout, menu, values …); by default Resources beside the program.
        /// </summary>
        public static string ResourcesDirectory
        {
            get
            {
                if (resourcesDirectory == null)
                {
                    resourcesDirectory = Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return resourcesDirectory;
            }
            set { resourcesDirectory = value; }
        }

        /// <summary>
        /// The ISO 3166 country code of the SIM card; by default the machine's region, or none (empty)
        /// when it has no country.
        /// </summary>
        public static string SimCountryIso
        {
            get
            {
                if (simCountryIso == null)
                {
                    string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    simCountryIso = region.Length == 2 && region.All(char.IsLetter) && region != "IV" ? region.ToLowerInvariant() : string.Empty;
                }
                return simCountryIso;
            }
            set { simCountryIso = value; }
        }

        /// <summary>
        /// The activities, bottom of the back stack first.
        /// </summary>
        public static IList<Activity> Activities
        {
            get { return ActivityThread.Activities; }
        }

        /// <summary>
        /// The activity on top, or null once the app has no activity left.
        /// </summary>
        public static Activity CurrentActivity
        {
            get { return ActivityThread.Top; }
        }

        /// <summary>
        /// The dialogs on screen, in the order they were shown (the last is on top).
        /// </summary>
        public static IList<Dialog> ShownDialogs
        {
            get { return ActivityThread.Dialogs; }
        }

        /// <summary>
        /// Intents the app started for an action rather than one of its activities (open a page, write
        /// a mail), for the host to show.
        /// </summary>
        public static IList<Intent> ExternalIntents
        {
            get
            {
                lock (sync)
                {
                    return new List<Intent>(externalIntents);
                }
            }
        }

        internal static void AddExternalIntent(Intent intent)
        {
            lock (sync)
            {
                externalIntents.Add(intent);
            }
        }

        /// <summary>
        /// Starts an activity of the app, runs the UI loop until it is idle, and gives the activity on
        /// top.
        /// </summary>
        public static Activity Start(Type activityType)
        {
            ActivityThread.StartActivity(new Intent(Application.Context, activityType), null, -1);
            RunUiLoop();
            return CurrentActivity;
        }

        /// <summary>
        /// Starts the activity the app marks [Activity(MainLauncher = true)].
        /// </summary>
        public static Activity StartLauncher(Assembly app)
        {
            Type launcher = app.GetTypes().FirstOrDefault(type =>
            {
                ActivityAttribute attribute = type.GetCustomAttribute<ActivityAttribute>(false);
                return attribute != null && attribute.MainLauncher;
            });
            if (launcher == null)
            {
                throw new ActivityNotFoundException("No activity of " + app.GetName().Name + " is marked MainLauncher = true.");
            }
            return Start(launcher);
        }

        /// <summary>
        /// Makes the calling thread the UI thread and runs the UI loop until nothing is due; gives the
        /// number of messages run.
        /// </summary>
        public static int RunUiLoop()
        {
            return Looper.MainLooper.RunPending();
        }

        /// <summary>
        /// Waits until work for the UI loop is due (posted from another thread, or a delay run out);
        /// false when the timeout passes first.
        /// </summary>
        public static bool WaitForUiWork(TimeSpan timeout)
        {
            return Looper.MainLooper.WaitForMessage(timeout);
        }

        /// <summary>
        /// Taps a view: only a shown, enabled view takes the tap. Runs the UI loop after; true when a
        /// click handler ran.
        /// </summary>
        public static bool Tap(View view)
        {
            if (!IsShown(view) || !view.Enabled)
            {
                return false;
            }
            bool handled = view.PerformClick();
            RunUiLoop();
            return handled;
        }

        /// <summary>
        /// Types text into a view (replacing its text), then runs the UI loop.
        /// </summary>
        public static void TypeText(TextView view, string text)
        {
            view.TakeFocus();
            view.Text = text;
            RunUiLoop();
        }

        /// <summary>
        /// Presses the keyboard's action key (Done, Next …) in a text view, then runs the UI loop.
        /// </summary>
        public static void PressEditorAction(TextView view, Android.Views.InputMethods.ImeAction action)
        {
            view.OnEditorAction(action);
            RunUiLoop();
        }

        /// <summary>
        /// The back key: closes a popup menu or focusable popup on screen, else cancels the top dialog
        /// if it can be cancelled, else goes to the current activity. Runs the UI loop after.
        /// </summary>
        public static void PressBack()
        {
            // A popup menu or a focusable popup takes the keys, and back closes it.
            PopupMenu popupMenu = PopupMenusOnScreen().LastOrDefault();
            PopupWindow popup = PopupsOnScreen().LastOrDefault();
            Dialog dialog = DialogsOnScreen().LastOrDefault();
            if (popupMenu != null)
            {
                popupMenu.Dismiss();
            }
            else if (popup != null && popup.Focusable)
            {
                popup.Dismiss();
            }
            else if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else if (CurrentActivity != null)
            {
                CurrentActivity.OnBackPressed();
            }
            RunUiLoop();
        }

        /// <summary>
        /// The options menu of an activity, or null when it has none.
        /// </summary>
        public static IMenu GetOptionsMenu(Activity activity)
        {
            return activity.OptionsMenu;
        }

        /// <summary>
        /// The item's title, or the text of the text view that shows in its place (its action view).
        /// </summary>
        public static string GetTitle(IMenuItem item)
        {
            MenuItemImpl impl = item as MenuItemImpl;
            TextView actionText = impl != null ? impl.ActionView as TextView : null;
            return actionText != null ? actionText.Text : impl != null ? impl.Title : null;
        }

        /// <summary>
        /// Picks a shown, enabled item of an activity's options menu: its click listener first, then
        /// the activity's OnOptionsItemSelected, as on Android; an item shown as an action view is
        /// a tap on that view. Runs the UI loop after.
        /// </summary>
        public static bool SelectMenuItem(Activity activity, IMenuItem item)
        {
            if (!item.IsVisible || !item.IsEnabled)
            {
                return false;
            }
            MenuItemImpl impl = item as MenuItemImpl;
            if (impl != null && impl.ActionView != null)
            {
                return TapOn(impl.ActionView);
            }
            bool handled = impl != null && impl.ClickListener != null && impl.ClickListener.OnMenuItemClick(item);
            if (!handled)
            {
                handled = activity.OnOptionsItemSelected(item);
            }
            RunUiLoop();
            return handled;
        }

        /// <summary>
        /// The view's id as the app's Resource class names it ("login_button", "android:Content"), or
        /// null.
        /// </summary>
        public static string GetIdName(View view)
        {
            if (view.Id == View.NoId)
            {
                return null;
            }
            return ResourceTable.For(view.Context).Name(view.Id);
        }

        /// <summary>
        /// The title a dialog shows, or null.
        /// </summary>
        public static string GetTitle(Dialog dialog)
        {
            return dialog.Title;
        }

        /// <summary>
        /// A view is shown when it and all its parents are visible.
        /// </summary>
        public static bool IsShown(View view)
        {
            for (View current = view; current != null; current = current.ParentGroup)
            {
                if (current.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
