// Part of the Android stand-in (Android's android.app.ActivityThread and the system's activity manager):
// the app's back stack of activities and its shown dialogs. Starting and finishing activities run on
// the UI loop, in Android's order: the old activity pauses, the new one is created, started and resumed,
// then the old one stops; a finished activity pauses, the one below it gets the result and resumes, then
// the finished one stops and is destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.App
{
    internal static class ActivityThread
    {
        static readonly object sync = new object();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();

        public static List<Activity> Activities
        {
            get
            {
                lock (sync)
                {
                    return new List<Activity>(activities);
                }
            }
        }

        public static List<Dialog> Dialogs
        {
            get
            {
                lock (sync)
                {
                    return new List<Dialog>(dialogs);
                }
            }
        }

        public static Activity Top
        {
            get
            {
                lock (sync)
                {
                    return activities.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Queues the start of the activity an explicit intent names. An intent for an action (view a
        /// page, send mail) has no activity of the app's to start; the host gets it to show.
        /// </summary>
        public static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }
            if (intent.Component == null)
            {
                Device.AddExternalIntent(intent);
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(intent.Component))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName + "; it is not an Activity.");
            }
            Looper.MainLooper.Enqueue(() => Launch(intent, caller, requestCode), 0);
        }

        static void Launch(Intent intent, Activity caller, int requestCode)
        {
            Activity previous = Top;
            if (previous != null && previous.State == ActivityState.Resumed)
            {
                previous.PerformPause();
            }
            Activity activity = (Activity) Activator.CreateInstance(intent.Component);
            activity.Attach(intent, caller, requestCode);
            lock (sync)
            {
                activities.Add(activity);
            }
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                // Finish() in OnCreate: the activity is destroyed without being started.
                Remove(activity);
                activity.PerformDestroy();
                DeliverResult(activity);
                if (previous != null && previous.State == ActivityState.Paused)
                {
                    previous.PerformResume();
                }
                return;
            }
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null && previous.State == ActivityState.Paused)
            {
                previous.PerformStop();
            }
        }

        public static void RequestFinish(Activity activity)
        {
            Looper.MainLooper.Enqueue(() => FinishNow(activity), 0);
        }

        static void FinishNow(Activity activity)
        {
            bool wasTop;
            lock (sync)
            {
                if (!activities.Contains(activity))
                {
                    return;
                }
                wasTop = activities.LastOrDefault() == activity;
            }
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }
            Remove(activity);
            DeliverResult(activity);
            Activity next = Top;
            if (wasTop && next != null && next.State != ActivityState.Resumed)
            {
                if (next.State == ActivityState.Stopped)
                {
                    next.PerformRestart();
                    next.PerformStart();
                }
                next.PerformResume();
            }
            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.Created)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        static void Remove(Activity activity)
        {
            lock (sync)
            {
                activities.Remove(activity);
                // A dialog left showing on a destroyed activity leaks its window; Android removes it.
                dialogs.RemoveAll(dialog => dialog.Context == activity);
            }
        }

        static void DeliverResult(Activity finished)
        {
            Activity caller = finished.Caller;
            if (finished.RequestCode >= 0 && caller != null && Activities.Contains(caller))
            {
                caller.PerformActivityResult(finished.RequestCode, finished.ResultCode, finished.ResultData);
            }
        }

        public static void AddDialog(Dialog dialog)
        {
            lock (sync)
            {
                dialogs.Add(dialog);
            }
        }

        public static void RemoveDialog(Dialog dialog)
        {
            lock (sync)
            {
                dialogs.Remove(dialog);
            }
        }
    }
}
