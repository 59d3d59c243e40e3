using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Threading;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The Android app as the phone starts it from its manifest, on the Android stand-in.
    /// </summary>
    [Collection("Platform")]
    public class AppStartTests
    {
        [Fact]
        public void TheLauncherStartsTheAppAndTheLibraryShowsItsGroupsWithNoServerReachable()
        {
            var library = QTestApp.StartWithoutServer();

            Assert.Same(library, Device.CurrentActivity);
            Assert.Same(library, QAndroidContext.CurrentContext);
            // Views are built for the model, and threads for the routine, that their callers pass.
            foreach (var registration in QContext.Container.Registrations.Where(r => r.RegisteredType.Namespace != typeof(IQView).Namespace && r.RegisteredType != typeof(IQThread)))
            {
                Assert.NotNull(QContext.Container.Resolve(registration.RegisteredType, registration.Name));
            }
            var shownGroups = Device.FindViews("group_name").Cast<TextView>().Select(Device.GetShownText);
            Assert.Equal(QContext.LibraryManager.Groups.Select(g => g.Name), shownGroups);
            Assert.Contains("Welcome to qdex", shownGroups);
            Assert.Single(Device.FindViews("Welcome to qdex!"));
        }

        [Fact]
        public void TheReadingScreenShowsTheAlertForADocumentWithAMistakeAndCloses()
        {
            var library = QTestApp.StartWithoutServer();
            QTestApp.ShowMessagesInAlerts();

            // As a screen opens a document file: the reading screen loads it with QTestPage.
            var intent = new Intent(library, typeof(QDocumentReadingActivity));
            intent.PutExtra(QDocumentReadingActivity.FILE_URL_KEY, Path.Combine(AppContext.BaseDirectory, "Data", "Platform", "mistake.xml"));
            library.StartActivity(intent);
            Device.RunUiLoop();

            Assert.IsType<QDocumentReadingActivity>(Device.CurrentActivity);
            var alert = QTestApp.TakeAlert();
            Assert.Contains("mistake.xml' contains errors", alert);
            Assert.Contains("line 10", alert);
            Assert.True(QTestApp.RunUiLoopUntil(() => Device.CurrentActivity == library));
        }
    }
}
