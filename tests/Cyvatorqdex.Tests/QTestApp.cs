using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Play.Droid;
using Unity;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The app as the program starts it on the Android stand-in: the launcher activity, pointed at a
    /// QdexServer or at an address where no server answers.
    /// </summary>
    internal static class QTestApp
    {
        public const string NeedsAndroidPart = "needs the Android part";

        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);
        private static readonly string AppDirectory = Path.Combine(Path.GetTempPath(), "qdex-app-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Before any test runs: the app's files go to a folder of the test run's own, laid out as
        /// the phone lays out an app's data folder (files, cache, shared_prefs), never into the home
        /// folder. The app keeps its documents under SpecialFolder.Personal (the files folder on the
        /// phone), which .NET reads from XDG_DOCUMENTS_DIR, and its logs in the cache folder beside
        /// it, which the phone makes when it installs the app.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryFolders()
        {
            Android.Host.Device.DataDirectory = AppDirectory;
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(AppDirectory, "files"));
            Directory.CreateDirectory(Path.Combine(AppDirectory, "cache"));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try
                {
                    Directory.Delete(AppDirectory, true);
                }
                catch (IOException)
                {
                }
            };
        }

        /// <summary>
        /// Starts the app against the server: its requests go to the server's address.
        /// </summary>
        public static QLibraryActivity Start(QdexServerProcess server)
        {
            return Start(server.Url);
        }

        /// <summary>
        /// Starts the app with no server reachable: its requests go to a loopback port that nobody
        /// listens on.
        /// </summary>
        public static QLibraryActivity StartWithoutServer()
        {
            return Start("http://127.0.0.1:" + FreeLoopbackPort() + "/");
        }

        /// <summary>
        /// A loopback port that nobody listens on: one the system just gave out and took back.
        /// </summary>
        internal static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Does what Android does when the app is launched: closes what is left of an earlier start,
        /// creates the launcher activity and runs its lifecycle, and runs the UI loop until the
        /// library's first update has ended. QAndroidContext.Initialize registers the app's services
        /// as the launcher's first use of QAndroidContext does (its static constructor calls it); it
        /// is called here for a process whose container other tests built first.
        /// </summary>
        private static QLibraryActivity Start(string repoUrl)
        {
            Initialize(repoUrl);

            // The user closes the alerts left on screen (each shows the next one queued), then the
            // screens.
            for (var i = 0; i < 10 && TakeAlert() != null; i++)
            {
            }
            CloseActivities();

            var updated = false;
            EventHandler<QLibraryEventArgs> onUpdated = (sender, e) => updated = true;
            // The library manager exists once the launcher's OnCreate has run (it needs the running
            // activity), and that OnCreate's update ends later on the UI loop. Posted before the
            // launch, this posts the subscription to run right behind it.
            var uiLoop = new Handler(Looper.MainLooper);
            uiLoop.Post(() => uiLoop.Post(() => QContext.LibraryManager.OnRepositoryDocumentsUpdateActionCompleted += onUpdated));
            var launcher = (QLibraryActivity)Android.Host.Device.StartLauncher(typeof(QLibraryActivity).Assembly);
            RunUiLoopUntil(() => updated);
            QContext.LibraryManager.OnRepositoryDocumentsUpdateActionCompleted -= onUpdated;
            return launcher;
        }

        /// <summary>
        /// Registers the app's services and points its requests at repoUrl (null: at the server its
        /// own settings name).
        /// </summary>
        internal static void Initialize(string repoUrl)
        {
            QAndroidContext.Initialize();
            // A container that other tests built before lacks the Android part's services.
            if (!QContext.Container.IsRegistered<IQTokenStorage>())
            {
                QContext.PostInitialize();
            }
            QHttpEndpoints.RepoUrl = repoUrl;
        }

        /// <summary>
        /// Finishes the activities left by an earlier start, as a new start of the app does.
        /// </summary>
        internal static void CloseActivities()
        {
            foreach (var activity in Android.Host.Device.Activities.Reverse())
            {
                activity.Finish();
                Android.Host.Device.RunUiLoop();
            }
        }

        /// <summary>
        /// Runs the UI loop until the condition holds, as the phone keeps running it; false when the
        /// time runs out first.
        /// </summary>
        public static bool RunUiLoopUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow + StartTimeout;
            Android.Host.Device.RunUiLoop();
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Android.Host.Device.WaitForUiWork(TimeSpan.FromMilliseconds(50));
                Android.Host.Device.RunUiLoop();
            }
            return true;
        }

        /// <summary>
        /// Turns on alerts for failures, as the account options switch does.
        /// </summary>
        public static void ShowMessagesInAlerts()
        {
            var appState = QContext.StateManager.CurrentAppState;
            appState.DisplayExceptionMessagesInAlerts = true;
            QContext.StateManager.SaveAppState(appState);
        }

        /// <summary>
        /// The message of the alert on screen, which is then dismissed so that the next queued one
        /// shows; null when no alert is shown.
        /// </summary>
        public static string TakeAlert()
        {
            Android.Host.Device.RunUiLoop();
            var dialog = Android.Host.Device.ShownDialogs.OfType<AlertDialog>().LastOrDefault();
            if (dialog == null)
            {
                return null;
            }
            var message = dialog.FindViewById<TextView>(Android.Resource.Id.Message).Text;
            Android.Host.Device.Tap(dialog.GetButton((int)DialogButtonType.Neutral));
            return message;
        }
    }
}
