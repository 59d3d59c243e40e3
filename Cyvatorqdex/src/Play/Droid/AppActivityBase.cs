/*
 * Wires process-wide concerns into every activity that derives from this base. OnCreate starts App
 * Center when a subclass supplies a secret, and loads the repository and logs endpoints from an
 * embedded resource file once per process. Android lifecycle and memory signals become analytics
 * events. A subclass calls RegisterApplicationCallbacks to subscribe this instance to
 * application-wide activity and component callbacks, and until then foreground and background
 * events are suppressed. A trim at UI-hidden level or deeper records a backgrounded event and
 * flushes pending analytics to file. The next activity resume then records a foregrounded event
 * and uploads.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Communications.Classes;
using Cyvator.qdex.Play.Core.Features;
using Cyvator.qdex.Play.Core.Services.Interfaces;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Play.Droid.Library;
using Unity;

namespace Cyvator.qdex.Play.Droid
{
    public class AppActivityBase : QActivity, IComponentCallbacks2, Application.IActivityLifecycleCallbacks
    {
        #region Instance Variables

        public const long SplashScreenDuration = 250L;

        protected Intent intent;
        protected QLaunchOptions launchOption;

        private const string PAGE_KEY = "SinglePage";

        /// <summary>
        /// Per-instance flag. A qualifying trim sets it and the next foregrounded event clears it,
        /// so a resume with no recorded background before it does not count as returning to the
        /// foreground.
        /// </summary>
        private bool isAppBackgrounded = false;
        /// <summary>
        /// Static, so registration happens once per process however many activities derive from
        /// this class. It also gates both background and foreground analytics.
        /// </summary>
        private static bool isAppCallbacksRegistered = false;
        /// <summary>
        /// Static, so the resource-driven endpoint setup in OnCreate runs once per process. It
        /// stays false if the resource file fails to initialize, which lets the next OnCreate try
        /// again.
        /// </summary>
        private static bool isConfigured;

        #endregion

        #region Properties

        /// <summary>
        /// Empty at this level, so analytics events sent from here carry an empty view name unless
        /// a subclass overrides it.
        /// </summary>
        public override string ViewName { get { return string.Empty; } }

        /// <summary>
        /// Gets the current account manager.
        /// </summary>
        /// <value>The account manager.</value>
        private IQAccountManager accountManager;
        /// <summary>
        /// Resolved from the container on first use and cached for the lifetime of this activity
        /// instance.
        /// </summary>
        private IQAccountManager AccountManager
        {
            get
            {
                if (accountManager == null)
                {
                    accountManager = QContext.Container.Resolve<IQAccountManager>();
                }
                return accountManager;
            }
        }

        /// <summary>
        /// Null unless overridden; a null or whitespace value skips App Center startup in OnCreate.
        /// </summary>
        public virtual string MSAppCenterSecret { get; }
        #endregion

        public AppActivityBase()
        {
        }
        #region Analytics Helpers

        /// <summary>
        /// Send ClientAnalytics App Started event to UserAnalyticsService
        /// </summary>
        public void SendAppStartedAnalytics()
        {
            // The event value is a JSON object string with a single orientation property, read
            // from the device at the moment of the call.
            AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                                   {
                                        ViewName = ViewName,
                                        Action = QAnalyticsEventAction.App_Started.ToString(),
                                        Value = new JObject(new JProperty("orientation", QContext.Device.CurrentOrientation.ToString())).ToString()
                                   });
        }


        private void SendAppForegroundedAnalytics()
        {
            // Both conditions are needed: the flag shows that a background event was recorded
            // first, and registration shows that the lifecycle callbacks are in effect.
            if (isAppBackgrounded && isAppCallbacksRegistered)
            {
                AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                                      {
                                           ViewName = ViewName,
                                           Action = QAnalyticsEventAction.App_Foregrounded.ToString(),
                                           Value = new JObject(new JProperty("orientation", QContext.Device.CurrentOrientation.ToString())).ToString(),
                                           ModuleId = QContext.CurrentDocument?.LearningModuleId
                                      });

                //Reset AppBackgrounded Flag
                isAppBackgrounded = false;

                // Upload runs on the thread pool and is not awaited, so the resume callback does
                // not wait for it.
                Task.Run(() =>
                         {
                             AnalyticsManager.UploadPendingAnalytics();
                         });
            }
        }

        private void SendAppBackgroundedAnalytics(TrimMemory level)
        {
            // UiHidden and the higher Background, Moderate and Complete levels count as
            // backgrounding. The lower Running levels are ignored, so RunningLow sends nothing.
            // Each qualifying call enqueues another event even when the flag is already set.
            if (level >= TrimMemory.UiHidden && isAppCallbacksRegistered)
            {
                AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                                       {
                                            ViewName = ViewName,
                                            Action = QAnalyticsEventAction.App_Backgrounded.ToString(),
                                            ModuleId = QContext.CurrentDocument?.LearningModuleId
                                       });
                //Set AppBackgrounded Flag
                isAppBackgrounded = true;

                // Pending events are flushed to file on the thread pool without awaiting, keeping
                // the trim callback short.
                Task.Run(() =>
                         {
                             AnalyticsManager.FlushAnalyticsToFile();
                         });
            }
        }

        #endregion

        protected void RegisterApplicationCallbacks()
        {
            // Returning early leaves isAppCallbacksRegistered false, which keeps foreground and
            // background analytics switched off on those platform versions.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.IceCreamSandwich)
                return;

            //Watch errors when backgrounding the app multiple times
            if (!isAppCallbacksRegistered)
            {
                // The lifecycle registration delivers OnActivityResumed for every activity in the
                // app, and the component registration delivers OnTrimMemory, both to this
                // instance.
                Application.RegisterActivityLifecycleCallbacks(this);
                Application.RegisterComponentCallbacks(this);
                isAppCallbacksRegistered = true;
            }
        }

        #region Overrides

        /// <summary>
        /// Every trim level refreshes the current access token, while only UI-hidden and deeper
        /// levels produce a background event.
        /// </summary>
        public override void OnTrimMemory(TrimMemory level)
        {
            base.OnTrimMemory(level);
            SendAppBackgroundedAnalytics(level);
            AccountManager.RefreshCurrentAccessToken();
        }

        #endregion

        #region Lifecycle callbacks

        /// <summary>
        /// Called when anActivity instance is being created.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Called when an Activity instance is being destroyed.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Called when an Activity instance is being paused.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public void OnActivityPaused(Activity activity)
        {
        }

        /// <summary>
        /// Called when an Activity instance is being resumed.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public void OnActivityResumed(Activity activity)
        {
            // Runs on any activity's resume once registered, but only produces an event after a
            // recorded background.
            SendAppForegroundedAnalytics();
        }

        /// <summary>
        /// Called when an activity saves a state it can return to later.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="outState">Out state.</param>
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        /// <summary>
        /// Called when an Activity instance is being started.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public void OnActivityStarted(Activity activity)
        {
        }

        /// <summary>
        /// Called when an Activity instance is being stopped.
        /// </summary>
        /// <param name="activity">Activity.</param>
        public void OnActivityStopped(Activity activity)
        {
        }

        /// <summary>
        /// Called when the device's configuration has changed
        /// </summary>
        /// <param name="newConfig">New config.</param>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // No open document is taken as the library screen, so the event uses the library view
            // name and no module id.
            var isLibrary = QContext.CurrentDocument == null;
            var viewName = isLibrary ? QLibraryActivity.GetViewName() : QDocumentReadingActivity.GetViewName();

            AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                                   {
                                        ViewName = viewName,
                                        Action = QAnalyticsEventAction.Screen_Rotated.ToString(),
                                        ModuleId = isLibrary ? null : QContext.CurrentDocument?.LearningModuleId,
                                        Value = QContext.Device.CurrentOrientation.ToString()
                                   });
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // App Center starts before base.OnCreate, so analytics and crash reporting are running
            // for the rest of activity creation.
            if (!string.IsNullOrWhiteSpace(MSAppCenterSecret))
            {
                AppCenter.Start(MSAppCenterSecret, typeof(Analytics), typeof(Crashes));
            }

            base.OnCreate(savedInstanceState);

            if (!isConfigured)
            {
                var cyvatorResourceAssembly = new QAppResources();
                // The endpoints are assigned only when the embedded resource file initializes;
                // otherwise they are left as they were.
                if (cyvatorResourceAssembly.Initialize(new global::System.Uri("resource:///Cyvator/qdex/Play/Droid/Resources.resources")))
                {
                    QHttpEndpointManager.Instance.DefaultEndpoint = cyvatorResourceAssembly.GetString("REPO_URL", CultureInfo.InvariantCulture);
                    QHttpEndpoints.LogsUrl = cyvatorResourceAssembly.GetString("LOGS_URL", CultureInfo.InvariantCulture);
                    isConfigured = true;
                }
            }
        }

        #endregion

        protected void StartApiServer()
        {
            // The server is resolved from the container on each call and started only when the
            // feature toggle is on.
            if (QPlayFeatureToggle.EnableAPIServer)
            {
                QContext.Container.Resolve<IQApiServer>().Start();
            }
        }
    }
}
