using System;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Library;
using Xunit;
using Xunit.Abstractions;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The library screen on the phone: the server's groups and modules, the
    /// library's menu, a module's download and details, and the feedback cell.
    /// </summary>
    [Collection("Platform")]
    public class LibraryScreenTests
    {
        private readonly ITestOutputHelper output;

        public LibraryScreenTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void LibraryShowsServerModulesMenuDownloadsAndFeedback()
        {
            var modules = CopyModulesWith("A Fresh Module", false);
            using (var host = HostSession.Start("--modules", modules))
            try
            {
                var screen = host.Send("wait \"A Fresh Module\"");
                Assert.Contains("group_name \"Public Learning Modules\"", screen);
                Assert.Contains("group_name \"Control Basics Course\"", screen);
                Assert.Contains("module_name \"Welcome to qdex!\"", screen);
                Assert.Contains("menu: \"Settings\" | \"Categories\" (disabled) | \"Public Learning Modules\" | \"Control Basics Course\" | \"Welcome to qdex\" | \"Settings\" (disabled) | \"About\"", screen);

                // A category shows its group's modules; back shows every group again.
                screen = host.Send("menu \"Control Basics Course\"");
                Assert.DoesNotContain("\"Public Learning Modules\"\n", screen);
                Assert.Contains("module_name \"A First-Order System\"", screen);
                Assert.Contains("group_name \"Public Learning Modules\"", host.Send("back"));
                Assert.Contains("activity QAboutqdexActivity", host.Send("menu About"));
                host.Send("back");

                // The cell downloads its module, the library waiting meanwhile, then opens it.
                string whileDownloading = null;
                EventHandler<QLibraryEventArgs> onDownloading = (sender, e) => whileDownloading = Device.PeekScreen();
                QContext.LibraryManager.OnDocumentDownloading += onDownloading;
                try
                {
                    host.Send("tap \"A Fresh Module\"");
                }
                finally
                {
                    QContext.LibraryManager.OnDocumentDownloading -= onDownloading;
                }
                Assert.Contains("RecyclerView library_recycler_view (disabled)", whileDownloading);
                Assert.Contains("TextView \"A Fresh Module\"", host.Send("wait \"The step response\""));
                host.Send("back");

                // As the account options' reset does; then the fifth module opened brings the
                // feedback cell, whose answers step QFeedbackManager's prompt.
                QFeedbackManager.Instance.ResetFeedbackState(false);
                for (var i = 0; i < 5; i++)
                {
                    host.Send("tap \"Welcome to qdex!\"");
                    host.Send("back");
                }
                screen = host.Send("wait \"Are you enjoying qdex?\"");
                Assert.Contains("Button feedback_module_positive_button \"Yes!\"", screen);
                // The answer's refresh from the server keeps only groups of downloaded modules, so
                // the prompt leaves the library until its next full update (the next start).
                Assert.DoesNotContain("feedback_module_question_text", host.Send("tap \"Not really\""));
                Assert.Equal(QFeedbackManagerState.NotEnjoyingExperience, QFeedbackManager.Instance.CurrentWorkflowState);
            }
            finally
            {
                output.WriteLine(host.Transcript);
            }

            using (var host = HostSession.Start("--modules", modules))
            try
            {
                Assert.Contains("Button feedback_module_positive_button \"Sure\"", host.Send("wait \"Would you tell us how we can do better?\""));
                host.Send("tap Sure");
                Assert.DoesNotContain("feedback_module_question_text", host.Send("wait 1"));
                Assert.True(QFeedbackManager.Instance.HasCompletedFeedbackWorkflow);
            }
            finally
            {
                output.WriteLine(host.Transcript);
                Directory.Delete(modules, true);
            }
        }

        [Fact]
        public void ModuleCellShowsItsDetails()
        {
            var modules = CopyModulesWith("A Demo Module", true);
            using (var host = HostSession.Start("--modules", modules))
            try
            {
                var screen = host.WaitAndTap("A Demo Module");
                Assert.Contains("activity QModuleDetailsActivity", screen);
                Assert.Contains("module_details_title_text \"A Demo Module\"", screen);
                Assert.Contains("module_details_author_text \"Ada Author\"", screen);
                Assert.Contains("module_details_description_text \"How a first-order system answers a step", screen);
                var cover = (BitmapDrawable)Device.FindViews("module_details_image").OfType<ImageView>().Single().Drawable;
                Assert.Equal(96, cover.Bitmap.Width);
                Assert.Contains("activity QLibraryActivity", host.Send("back"));
            }
            finally
            {
                output.WriteLine(host.Transcript);
                Directory.Delete(modules, true);
            }
        }

        /// <summary>
        /// The server's modules with one more, a copy of the first-order module under a new id (new
        /// to the phone) and title, marked as a demo that can't be downloaded or not.
        /// </summary>
        private static string CopyModulesWith(string title, bool demoUndownloadable)
        {
            var copy = HostSession.CopyServerModules();
            var source = Path.Combine(copy, "first-order-response");
            var added = Directory.CreateDirectory(Path.Combine(copy, "added-module")).FullName;
            File.Copy(Path.Combine(source, "cover.png"), Path.Combine(added, "cover.png"));
            File.WriteAllText(Path.Combine(added, "document.xml"), File.ReadAllText(Path.Combine(source, "document.xml")).Replace("A First-Order System", title));
            File.WriteAllText(Path.Combine(added, "module.json"), File.ReadAllText(Path.Combine(source, "module.json"))
                .Replace("295e2c4c-0a21-4d68-9946-1e0433e28cce", Guid.NewGuid().ToString())
                .Replace("A First-Order System", title)
                .Replace("\"access_level\"", "\"is_demo_undownloadable\": " + (demoUndownloadable ? "true" : "false") + ", \"access_level\""));
            return copy;
        }
    }
}
