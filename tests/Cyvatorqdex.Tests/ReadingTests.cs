using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Utilities;
using Xunit;
using Xunit.Abstractions;
using static Cyvatorqdex.Tests.AccountScreenTests;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// Reading a module on the phone: the reader's pages and menu, and the
    /// controls of the server's "A Tour of the Controls" module.
    /// </summary>
    [Collection("Platform")]
    public class ReadingTests
    {
        private const string SessionFile = "QDEX_READING_SESSION";

        private readonly ITestOutputHelper output;

        public ReadingTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void ReaderShowsPagesAndItsControlsWork()
        {
            using (var host = HostSession.Start())
            try
            {
                host.WaitAndTap("A Tour of the Controls");
                var screen = host.Send("wait SeekBar");
                Assert.Contains("QViewPager view_pager_id page 1 of 3", screen);
                Assert.Contains("menu: \"1/3\" | \"Text Size\"", screen);

                // The slider's value is the simulation's input, which the probes write into the
                // text below it and the plot's series.
                host.Send("slide SeekBar 5000");
                Assert.Contains("SeekBar 5000 of 10000\n      QSpannableTextView \"5\"", host.Send("wait 1").Replace("\r", string.Empty));
                var series = (QModelDataSeriesPoint)Find("controlsTour.sliderPage.outputPlot.outputSeries");
                Assert.Equal(5f, series.Points.ToArray().Last().Y);

                var textSize = QLocalStateManager.Instance.CurrentAppState.ModuleFontSizeScaleFactor;
                Assert.Contains("Button increase_font_size_button \"A+\"", host.Send("menu \"Text Size\""));
                host.Send("tap A+");
                Assert.Equal(textSize + 1, QLocalStateManager.Instance.CurrentAppState.ModuleFontSizeScaleFactor);
                host.Send("tap A-");
                Assert.DoesNotContain("popup", host.Send("back"));

                host.Send("swipe left");
                Assert.Contains("menu: \"2/3\"", host.Send("wait \"Say hello\""));
                // Each control's model runs the page's script, which writes into a text.
                DoUntil(host, "tap \"Say hello\"", "Hello from the script");
                Assert.Contains("Switch [x]", DoUntil(host, "tap Switch", "lamp: true"));
                Assert.Contains("RadioButton [x] \"Green\"", DoUntil(host, "tap Green", "colour: 2"));
                Assert.Contains("CheckBox [x] \"Pears\"", DoUntil(host, "tap Pears", "fruits chosen: 1"));
                DoUntil(host, "type \"Your name\" Ada", "name: Ada");

                host.Send("swipe left");
                host.Send("wait \"the first-order module\"");
                screen = host.Send("tap QImageView");
                Assert.Contains("activity QModalActivity", screen);
                Assert.Contains("WebView page file:", screen);
                host.Send("back");
                Assert.Contains("WebView page https://example.org/", host.Send("tap \"the example page\""));
                host.Send("back");
                Assert.Contains("callout_text \"A callout shows a short note beside the text.\"", host.Send("tap \"a note\""));
                screen = host.Send("tap \"the slider\"");
                Assert.Contains("page 1 of 3", screen);
                Assert.DoesNotContain("callout_text", screen);

                host.Send("swipe left");
                host.Send("swipe left");
                host.WaitAndTap("the first-order module");
                screen = host.Send("wait \"The step response\"");
                Assert.Contains("TextView \"A First-Order System\"", screen);
                Assert.Contains("TextView \"A Tour of the Controls\"", host.Send("back"));
                screen = host.Send("back");
                Assert.Contains("activity QLibraryActivity", screen);
                Assert.Contains("module_name \"A Tour of the Controls\"", screen);

                // When QDEX_READING_SESSION names a file, the transcript of this session is
                // written there, so the session can be read as it printed.
                var sessionFile = Environment.GetEnvironmentVariable(SessionFile);
                if (!string.IsNullOrEmpty(sessionFile))
                {
                    File.WriteAllText(sessionFile, host.Transcript);
                }
            }
            finally
            {
                output.WriteLine(host.Transcript);
            }
        }

        [Fact]
        public void DocumentWithMistakeShowsAlertAndClosesReader()
        {
            var modules = CopyModulesWithBrokenOne();
            using (var host = HostSession.Start("--modules", modules))
            try
            {
                host.Send("wait \"A Broken Module\"");
                // As the account options' switch does: failures are shown in alerts.
                QTestApp.ShowMessagesInAlerts();
                {
                    var screen = host.Send("tap \"A Broken Module\"");
                    Assert.Contains("activity QDocumentReadingActivity", screen);
                    Assert.Contains("'A Broken Module' contains errors and could not be opened.", screen);
                    // No document, so no module menu yet: picking it leaves the alert as it is.
                    Assert.Contains("could not be opened.", host.Send("menu \"Text Size\""));
                    Assert.Contains("could not be opened.", host.Send("tap OK"));
                    screen = host.Send("tap OK");
                    Assert.Contains("activity QLibraryActivity", screen);
                    Assert.DoesNotContain("dialog", screen);

                    // The app goes on: another module opens.
                    host.Send("tap \"A First-Order System\"");
                    Assert.Contains("TextView \"A First-Order System\"", host.Send("wait \"The step response\""));
                }
            }
            finally
            {
                var appState = QContext.StateManager.CurrentAppState;
                appState.DisplayExceptionMessagesInAlerts = false;
                QContext.StateManager.SaveAppState(appState);
                output.WriteLine(host.Transcript);
                Directory.Delete(modules, true);
            }
        }

        [Fact]
        public void SecondWebImageOfATextKeepsItsOwnPlaceAndFormatting()
        {
            // Two inline images from web addresses; only the second may be inspected.
            var url = "http://127.0.0.1:" + QTestApp.FreeLoopbackPort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var modules = CopyModulesWithOne("Two Web Images", "<title>Web images</title><p>A plain <image src=\"" + url + "first.png\"/> and an inspectable <image src=\"" + url + "second.png\" inspect=\"true\"/> image.</p>");
            var image = File.ReadAllBytes(Path.Combine(modules, "first-order-response", "cover.png"));
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentType = "image/png";
                    await context.Response.OutputStream.WriteAsync(image, 0, image.Length);
                    context.Response.Close();
                }
            });
            using (var host = HostSession.Start("--modules", modules))
            try
            {
                host.WaitAndTap("Two Web Images");
                // Once downloaded, the second image is a link of its own, which opens its picture.
                var screen = host.Send("wait _");
                Assert.DoesNotContain("is not shown", screen);
                Assert.Contains("QSpannableTextView \"A plain _ and an inspectable _ image.\" links \"_\"\n", screen.Replace("\r", string.Empty));
                screen = host.Send("tap _");
                Assert.Contains("activity QModalActivity", screen);
                Assert.Matches(@"WebView page \S+/Images/", screen);
            }
            finally
            {
                output.WriteLine(host.Transcript);
                listener.Stop();
                Directory.Delete(modules, true);
            }
        }

        [Fact]
        public void ImageOfTheAppsResourcesOpensInTheModal()
        {
            // A resource: image is the app's drawable of that name, which a page finds in android_res.
            var modules = CopyModulesWithOne("A Resource Image", "<title>Resource image</title><image src=\"resource:///Image_loading.png\" inspect=\"true\"/>");
            using (var host = HostSession.Start("--modules", modules))
            try
            {
                host.WaitAndTap("A Resource Image");
                host.Send("wait QImageView");
                var screen = host.Send("tap QImageView");
                Assert.Contains("activity QModalActivity", screen);
                Assert.Contains("WebView page file:///android_res/drawable/", screen);
            }
            finally
            {
                output.WriteLine(host.Transcript);
                Directory.Delete(modules, true);
            }
        }

        private static IQModel Find(string reference)
        {
            return ((IQModel)QContext.CurrentDocument.Model).GetReferencedModel(new QSourceContext(), reference);
        }

        /// <summary>
        /// The server's modules with one more, whose document has an element that is not closed.
        /// Its id is new to this run, so the phone has not downloaded it before.
        /// </summary>
        private static string CopyModulesWithBrokenOne()
        {
            return CopyModulesWithOne("A Broken Module", "<title>Oops</title><p>An <b>unclosed element.</p>");
        }

        /// <summary>
        /// The server's modules with one more, titled title, whose one section holds section. Its id
        /// is new to this run, so the phone has not downloaded it before.
        /// </summary>
        private static string CopyModulesWithOne(string title, string section)
        {
            var copy = HostSession.CopyServerModules();
            var source = Path.Combine(copy, "first-order-response");
            var module = Directory.CreateDirectory(Path.Combine(copy, Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(module, "module.json"), File.ReadAllText(Path.Combine(source, "module.json"))
                .Replace("295e2c4c-0a21-4d68-9946-1e0433e28cce", Guid.NewGuid().ToString())
                .Replace("A First-Order System", title));
            File.WriteAllText(Path.Combine(module, "document.xml"),
                "<document><metadata><title>" + title + "</title><creator>Ada Author</creator><abstract>A module of one section, written by the test that reads it, with just what the test needs the reader to show on its page.</abstract></metadata><section>" + section + "</section></document>");
            return copy;
        }
    }
}
