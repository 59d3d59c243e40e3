using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Communications;
using Unity;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The app as the program starts it on the Android stand-in, pointed at a QdexServer.
    /// </summary>
    internal static class QTestApp
    {
        public const string NeedsAndroidPart = "needs the Android part";

        private static readonly string AppDataDirectory = Path.Combine(Path.GetTempPath(), "qdex-app-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs QAndroidContext.Initialize, which registers the platform's and the Android part's
        /// services, and sends the app's requests to the server.
        /// </summary>
        public static void Start(QdexServerProcess server)
        {
            // The stand-in keeps the app's files and preferences in this folder.
            Android.Host.Device.DataDirectory = AppDataDirectory;
            // Called by name while the Android part is outside the build.
            Type.GetType("Cyvator.qdex.Play.Droid.QAndroidContext, qdex.Play.Droid", true).GetMethod("Initialize").Invoke(null, null);
            // A container that other tests built before lacks the Android part's services.
            if (!QContext.Container.IsRegistered<IQTokenStorage>())
            {
                QContext.PostInitialize();
            }
            QHttpEndpoints.RepoUrl = server.Url;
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
