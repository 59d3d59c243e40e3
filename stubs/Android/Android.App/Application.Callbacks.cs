// Stands in for the callbacks part of Android.App.Application of Xamarin's Mono.Android
// (android.app.Application): the app's registered activity lifecycle callbacks, which every activity
// tells of its lifecycle (from Activity.OnCreate … OnDestroy, as on Android), and its component
// callbacks.
using System;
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

        /// <summary>
        /// Tells each activity lifecycle callback registered when the call is made.
        /// </summary>
        void DispatchActivityLifecycle(Action<IActivityLifecycleCallbacks> tell)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (activityLifecycleCallbacks)
            {
                callbacks = activityLifecycleCallbacks.ToArray();
            }
            foreach (IActivityLifecycleCallbacks callback in callbacks)
            {
                tell(callback);
            }
        }

        internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityCreated(activity, savedInstanceState));
        }

        internal void DispatchActivityStarted(Activity activity)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityStarted(activity));
        }

        internal void DispatchActivityResumed(Activity activity)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityResumed(activity));
        }

        internal void DispatchActivityPaused(Activity activity)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityPaused(activity));
        }

        internal void DispatchActivityStopped(Activity activity)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityStopped(activity));
        }

        internal void DispatchActivityDestroyed(Activity activity)
        {
            DispatchActivityLifecycle(callback => callback.OnActivityDestroyed(activity));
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
