// Stands in for the callbacks part of Android.App.Application of Xamarin's Mono.Android
// (android.app.Application): the app's registered activity lifecycle callbacks, which every activity
// tells of its lifecycle (from Activity.OnCreate … OnDestroy, as on Android), and its component
// callbacks.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public partial class Application
    {
        readonly List<IActivityLifecycleCallbacks> activityLifecycleCallbacks = new List<IActivityLifecycleCallbacks>();
        readonly List<IComponentCallbacks> componentCallbacks = new List<IComponentCallbacks>();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (activityLifecycleCallbacks)
            {
                activityLifecycleCallbacks.Add(callback);
            }
        }

        public void RegisterComponentCallbacks(IComponentCallbacks callback)
        {
            lock (componentCallbacks)
            {
                componentCallbacks.Add(callback);
            }
        }

        IActivityLifecycleCallbacks[] ActivityLifecycleCallbacks()
        {
            lock (activityLifecycleCallbacks)
            {
                return activityLifecycleCallbacks.ToArray();
            }
        }

        internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityCreated(activity, savedInstanceState);
            }
        }

        internal void DispatchActivityStarted(Activity activity)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityStarted(activity);
            }
        }

        internal void DispatchActivityResumed(Activity activity)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityResumed(activity);
            }
        }

        internal void DispatchActivityPaused(Activity activity)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityPaused(activity);
            }
        }

        internal void DispatchActivityStopped(Activity activity)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityStopped(activity);
            }
        }

        internal void DispatchActivityDestroyed(Activity activity)
        {
            foreach (IActivityLifecycleCallbacks callback in ActivityLifecycleCallbacks())
            {
                callback.OnActivityDestroyed(activity);
            }
        }

        [Register("android/app/Application$ActivityLifecycleCallbacks", DoNotGenerateAcw = true)]
        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }
    }
}
