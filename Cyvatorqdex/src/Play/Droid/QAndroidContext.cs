/*
 * Provides the Android start-up and crash-reporting context. The static constructor calls
 * Initialize on first access. Initialize stores a PostInitialize callback on QContext that sets up
 * the shared context and registers Android implementations in QContext.Container, then initializes
 * QContext, hooks three global exception events and starts the UI update timer. All three
 * exception handlers follow the same pattern: log the error, report it to App Center with a
 * bounded wait, notify the diagnostics manager, clear any pending JNI exception and upload the
 * current log. A separate string-keyed dictionary of extras lets one activity hand objects to
 * another.
 */
namespace Cyvator.qdex.Play.Droid
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Cyvator.qdex.Core;
    using Cyvator.qdex.Core.Models;
    using Cyvator.qdex.Core.Parser;
    using Cyvator.qdex.Core.Services;
    using Cyvator.qdex.Core.Sensors;
    using Cyvator.qdex.Core.Threading;
    using Cyvator.qdex.Core.Views;
    using Cyvator.qdex.Play.Core.Services.Classes;
    using Cyvator.qdex.Play.Core.Services.Interfaces;
    using Cyvator.qdex.Play.Droid.Common;
    using Cyvator.qdex.Play.Droid.Services;
    using Cyvator.qdex.Play.Droid.Views;
    using Unity;
    using Unity.Injection;
    using Unity.Lifetime;

    /// <summary>
    /// Android context.
    /// </summary>
    public static class QAndroidContext
    {
        private const string TEMPORARY_FOLDER = "cache";
        /// <summary>
        /// Milliseconds passed to Task.Wait(int), so each handler blocks for at most 3000 ms (3
        /// seconds) while the App Center report is sent. After that the handler carries on whether
        /// or not the report finished.
        /// </summary>
        private const int APP_CENTER_TIMEOUT = 3000;
        private static readonly string CLASS_NAME = "QAndroidContext";
        public static Activity CurrentContext;
        public static Common.QModuleCallout CurrentModuleCallout;
        public static QDocumentRoot CalloutDocumentRoot;

        /// <summary>
        /// Dictionary of extras that can be put between activities.
        /// </summary>
        private static readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        /// <summary>
        /// Initializes the <see cref="Cyvator.qdex.Play.Droid.QAndroidContext"/> class.
        /// </summary>
        static QAndroidContext()
        {
            // The runtime runs this once, before the first access to any static member, so any use
            // of this class initializes QContext. Initialize is public and may also be called
            // directly, which the handler re-subscription below allows for.
            Initialize();
        }

        /// <summary>
        /// Initializes the android context.
        /// </summary>
        public static void Initialize()
        {
            // Set the post-initialize task to register services that
            // need global context first.
            QContext.PostInitialize = () =>
            {
                // The shared context is initialized before RegisterTypes runs, so it is in place
                // before any Android service is registered.
                QSharedContext.Initialize();

                RegisterTypes();
            };

            // PostInitialize must already be assigned at this point, which is why the callback is
            // set before this call rather than after it.
            QContext.Initialize();

            // Handle unhandled exceptions.
            AppDomain.CurrentDomain.UnhandledException -= AppDomain_UnhandledException;
            // Each event is unsubscribed before it is subscribed again, so calling Initialize
            // twice (static constructor plus an explicit call) still leaves exactly one
            // subscription. Removing a handler that was never added does nothing.
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_OnUnhandledException;
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_OnUnhandledException;

            // Start the UIUpdateTimer after everything has been registered.
            QContext.UIUpdateTimer?.Start();
        }

        /// <summary>
        /// Handler for unhandled exceptions in .NET
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception.</param>
        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            QLog.Write(CLASS_NAME, "Unhandled managed exception: " + ex.Message + "\n" + ex.StackTrace + "\n" + QContext.Device?.DeviceInfoString, QLogLevel.Error);
            // The async App Center check is wrapped in Task.Run so this synchronous handler can
            // block on it with a timeout. The Wait result is ignored when it times out. Because
            // the empty catch swallows every reporting failure, Wait never throws an
            // AggregateException back into the crash path.
            Task.Run(async () =>
            {
                try
                {
                    if (await AppCenter.IsEnabledAsync())
                    {
                        Crashes.TrackError(ex, GetAppCenterPropertiesDictionary());
                    }
                }
                catch
                { }
            }).Wait(APP_CENTER_TIMEOUT);
            // Diagnostics are notified only after reporting has completed or timed out, and the
            // pending JNI exception is cleared before the log upload.
            QContext.DiagnosticsManager?.HandleUnhandledException();
            Android.Runtime.JNIEnv.ExceptionClear();
            // The upload is wrapped in its own try so that a failure here cannot raise a new
            // unhandled exception from inside the handler itself.
            try
            {
                QContext.DiagnosticsManager?.UploadCurrentLogFile();
            }
            catch
            {
                // Do nothing here, primarily to avoid a crash loop
            }
        }

        /// <summary>
        /// Catches unobserved task exceptions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception.</param>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var ex = e.Exception;
            // Marking the exception as observed stops the runtime from escalating it under its
            // unobserved-task policy. This happens before the filter below, so filtered exceptions
            // are also marked as observed.
            e.SetObserved();

            // The UI toolkit we are using has clear design patterns of eating exceptions on image
            // handling, so as not to crash the entire app. Anecdotally, this does not appear to happen
            // much, though, and we will report and swallow those crashes here. They should be handled
            // locally with messages to the user, and in-app messages about state.
            if (ex.InnerException is FFImageLoading.Exceptions.DownloadAggregateException)
            {
                // Exceptions whose inner exception is an FFImageLoading download aggregate are
                // dropped at this point, with no log entry, no report and no log upload.
                return;
            }

            // Apart from that filter, reporting follows the same order as the managed handler:
            // log, App Center with the same timeout, diagnostics, JNI clear, then upload.
            QLog.Write(CLASS_NAME, "Unobserved task exception: " + ex.Message + "\n" + ex.StackTrace + "\n" + QContext.Device?.DeviceInfoString, QLogLevel.Error);
            Task.Run(async () =>
            {
                try
                {
                    if (await AppCenter.IsEnabledAsync())
                    {
                        Crashes.TrackError(ex, GetAppCenterPropertiesDictionary());
                    }
                }
                catch
                { }
            }).Wait(APP_CENTER_TIMEOUT);
            QContext.DiagnosticsManager?.HandleUnhandledException();
            Android.Runtime.JNIEnv.ExceptionClear();
            try
            {
                QContext.DiagnosticsManager?.UploadCurrentLogFile();
            }
            catch
            {
                // Do nothing here, primarily to avoid a crash loop
            }
        }

        /// <summary>
        /// Handler for unhandled exceptions in the Android environment.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Exception.</param>
        private static void AndroidEnvironment_OnUnhandledException(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            var ex = e.Exception;
            // In this handler the App Center report is sent before the log line is written, while
            // the other two handlers write the log line first.
            Task.Run(async () =>
            {
                try
                {
                    if (await AppCenter.IsEnabledAsync())
                    {
                        Crashes.TrackError(ex, GetAppCenterPropertiesDictionary());
                    }
                }
                catch
                { }
            }).Wait(APP_CENTER_TIMEOUT);
            QLog.Write(CLASS_NAME, "Unhandled Android environment exception: " + ex.Message + "\n" + ex.StackTrace + "\n" + QContext.Device?.DeviceInfoString, QLogLevel.Error);
            QContext.DiagnosticsManager?.HandleUnhandledException();
            Android.Runtime.JNIEnv.ExceptionClear();
            try
            {
                QContext.DiagnosticsManager?.UploadCurrentLogFile();
            }
            catch
            {
                // Do nothing here, primarily to avoid a crash loop
            }
        }

        /// <summary>
        /// Gets the properties dictionary to send to AppCenter.
        /// </summary>
        /// <returns>The app center properties dictionary.</returns>
        private static IDictionary<string, string> GetAppCenterPropertiesDictionary()
        {
            // Without a device there is nothing to describe, so null is returned and TrackError is
            // called with no properties.
            if (QContext.Device == null)
            {
                return null;
            }

            // Any exception thrown while reading a device property also produces null. This keeps
            // property gathering from throwing inside a crash handler.
            try
            {
                return new Dictionary<string, string>()
                {
                    { "AvailableMemory", QContext.Device.AvailableMemory.ToString() },
                    { "CurrentConnectionType", QContext.Device.CurrentConnectionType.ToString() },
                    { "CurrentOrientation", QContext.Device.CurrentOrientation.ToString() },
                    { "CurrentRotation", QContext.Device.CurrentRotation.ToString() },
                    { "FreeStorage", QContext.Device.FreeStorage.ToString() },
                    { "IsNetworkAvailable", QContext.Device.IsNetworkAvailable.ToString() },
                    { "TotalMemory", QContext.Device.TotalMemory.ToString() },
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Terminates the android context.
        /// </summary>
        public static void Terminate()
        {
            QContext.Terminate();
        }

        /// <summary>
        /// Registers types for the service container.
        /// </summary>
        private static void RegisterTypes()
        {
            // Each of these six services is registered with a container-controlled lifetime and a
            // factory that returns the class's existing Instance. As a result, every resolve of
            // IQDevice, IQTaskService and the others yields that one shared object.
            QContext.Container.RegisterType<IQDevice>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QAndroidDevice.Instance));

            QContext.Container.RegisterType<IQTaskService>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QTaskService.Instance));

            QContext.Container.RegisterType<IQAudioService>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QAudioService.Instance));

            QContext.Container.RegisterType<IQImageService>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QImageService.Instance));

            QContext.Container.RegisterType<IQSensors>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QAndroidSensors.Instance));

            QContext.Container.RegisterType<IQShareService>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => QShareService.Instance));

            // Here the container constructs QApiServer itself, on the first resolve, and then
            // hands the same instance out on every later resolve.
            QContext.Container.RegisterType<IQApiServer, QApiServer>(new ContainerControlledLifetimeManager());

            // The registrations from here on have no lifetime manager, so under Unity's default
            // transient lifetime each resolve creates a new object.
            QContext.Container.RegisterType<IQAlert, QAlert>();
            QContext.Container.RegisterType<IQUIThreadExecutor, Threading.QUIThreadExecutor>();
            QContext.Container.RegisterType<IQBaseUrl, QBaseUrl>();
            QContext.Container.RegisterType<IQNotificationBar, QNotificationBar>();
            QContext.Container.RegisterType<Cyvator.qdex.Core.Files.IQFileManager, QFileManager>();
            QContext.Container.RegisterType<IQViewButton, QViewButton>();
            QContext.Container.RegisterType<IQViewSlider, QViewSlider>();
            QContext.Container.RegisterType<IQViewImage, QViewImage>();
            QContext.Container.RegisterType<IQViewPage, QViewPage>();
            QContext.Container.RegisterType<IQViewChoice, QViewChoice>();
            QContext.Container.RegisterType<IQViewChoiceList, QViewChoiceList>();
            QContext.Container.RegisterType<IQViewOption, QViewOption>();
            QContext.Container.RegisterType<IQViewMultiSelectList, QViewMultiSelectList>();
            QContext.Container.RegisterType<IQViewSectionSubset, QViewSectionSubset>();
            QContext.Container.RegisterType<IQViewStackLayout, QViewStackLayout>();
            QContext.Container.RegisterType<IQViewTable, QViewTable>();
            QContext.Container.RegisterType<IQViewTableRow, QViewTableRow>();
            QContext.Container.RegisterType<IQViewTableData, QViewTableData>();
            QContext.Container.RegisterType<IQViewText, QViewText>();
            QContext.Container.RegisterType<IQViewTextInput, QViewTextInput>();
            QContext.Container.RegisterType<IQViewPlot, QViewPlot>();
            // QGLViewDataSeries is registered under both IQViewDataSeries<QPoint> and
            // IQGLViewDataSeries<QPoint>. Both registrations are transient, so each interface
            // resolves to its own new instance.
            QContext.Container.RegisterType<IQViewDataSeries<QPoint>, QGLViewDataSeries>();
            QContext.Container.RegisterType<IQViewPageHeader, QViewPageHeader>();
            QContext.Container.RegisterType<IQViewPageFooter, QViewPageFooter>();
            QContext.Container.RegisterType<IQViewHelper, QViewHelper>();
            QContext.Container.RegisterType<IQViewVideo, QViewVideo>();
            QContext.Container.RegisterType<IQViewSwitch, QViewSwitch>();
            QContext.Container.RegisterType<IQViewAxis, QViewAxis>();
            QContext.Container.RegisterType<IQViewWeb, QViewWeb>();
            QContext.Container.RegisterType<IQTokenStorage, QTokenStorage>();
            QContext.Container.RegisterType<IQPlainTextCallout, QPlainTextCallout>();
            QContext.Container.RegisterType<IQModuleCallout, QModuleCallout>();

            QContext.Container.RegisterType<IQGLViewGrid, QGLViewGrid>();
            QContext.Container.RegisterType<IQGLViewDataSeries<QPoint>, QGLViewDataSeries>();
        }

        /// <summary>
        /// Puts the extra with the given name and value.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public static void PutExtra(string name, object value)
        {
            // Removing an existing key first makes this an overwrite: putting "a" twice leaves
            // only the second value. A null name throws ArgumentNullException from Dictionary.
            if (extras.ContainsKey(name))
            {
                extras.Remove(name);
            }

            extras.Add(name, value);
        }

        /// <summary>
        /// Gets the extra with the given name.
        /// </summary>
        /// <returns>The extra.</returns>
        /// <param name="name">Name.</param>
        public static object GetExtra(string name)
        {
            // A name that was never put throws KeyNotFoundException. Reading an extra does not
            // remove it, so it stays until it is replaced.
            return extras[name];
        }

        /// <summary>
        /// Gets the extra with the given type and name.
        /// </summary>
        /// <returns>The extra.</returns>
        /// <param name="name">Name.</param>
        public static T GetExtra<T>(string name)
        {
            // A stored value of the wrong type throws InvalidCastException. A stored null read as
            // a value type T throws NullReferenceException.
            return (T)GetExtra(name);
        }
    }
}
