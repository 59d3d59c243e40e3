using System;
using System.IO;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The server's module "Sensors, Sound and Video", read on the host as a user reads it: its pages
    /// read the phone's sensors, play a clip from a script, mail the readings and show a video.
    /// </summary>
    [Collection("Platform")]
    public class MediaTests
    {
        private const string MailedReadings = "outside the app: Intent { act=android.intent.action.CHOOSER } intent (Intent { act=android.intent.action.SEND_MULTIPLE typ=application/octet-stream } email [\"teacher@school.example\"] cc [\"lab@school.example\"] bcc [] subject \"Sensor readings\" text \"Acceleration 0.5 -9.5 1.5; Position 51.5007 -0.1246 12 m\" stream [\"content://com.cyvator.qdex/cache/";

        [Fact]
        public void SensorReadingsShowOnTheirPageUntilItIsLeft()
        {
            using (var host = OpenModule())
            {
                host.Send("sensor accelerometer 0.5 -9.5 1.5");
                host.Send("sensor gyroscope 0.1 0.2 0.3");
                host.Send("sensor magnetic 20 -5 40");
                var screen = host.Send("location 51.5007 -0.1246 12");
                Assert.Contains("\"Acceleration 0.5 -9.5 1.5\"", screen);
                Assert.Contains("\"Rotation 0.1 0.2 0.3\"", screen);
                Assert.Contains("\"Field 20.0 -5.0 40.0\"", screen);
                Assert.Contains("\"Position 51.5007 -0.1246 12 m\"", screen);

                // Leaving the page stops the sensors, so what they read meanwhile is lost; back on it
                // they run again.
                host.Send("swipe left");
                host.Send("sensor accelerometer 1 2 3");
                host.Send("location 48.8584 2.2945 35");
                host.Send("swipe right");
                screen = host.Send("wait \"Acceleration 0.5 -9.5 1.5\"");
                Assert.Contains("\"Position 51.5007 -0.1246 12 m\"", screen);
                Assert.Contains("\"Acceleration 2.0 1.0 0.0\"", host.Send("sensor accelerometer 2 1 0"));
            }
        }

        [Fact]
        public void ALocationWithTheDefaultAccuracyGetsThePositionTyped()
        {
            // Without an accuracy the app asks the network provider, not the GPS.
            ReadChangedModule("accuracy=\"Best\" ", string.Empty, host =>
                Assert.Contains("\"Position 48.2082 16.3738 0 m\"", host.Send("location 48.2082 16.3738")));
        }

        [Fact]
        public void ATrackPlayedWithTheScriptsOwnTrackSettingsEnds()
        {
            // The track settings the script creates leave the playback rate at 0.
            ReadChangedModule("trackSettings.Looping = true; ", string.Empty, host =>
            {
                host.Send("swipe left");
                host.Send("tap \"Load the clip\"");
                host.Send("tap Play");
                host.Send("wait 1");
                Assert.Contains("stream playing at 100, track silent at 100\"", host.Send("tap Check"));
            });
        }

        [Fact]
        public void AudioStateFollowsEachCallOfTheScript()
        {
            using (var host = OpenModule())
            {
                host.Send("swipe left");
                // The script runs beside the UI loop, which finishes loading the clip and preparing the
                // track: Check reads them once they are done.
                Assert.Contains("\"Clip loaded", host.Send("tap \"Load the clip\""));
                Assert.Contains("\"Clip loaded true, stream playing at 100, track ", host.Send("tap Play"));
                Assert.Contains("\"Clip loaded true, stream playing at 100, track playing at 100\"", host.Send("tap Check"));
                Assert.Contains("\"Clip loaded true, stream silent at 100, track silent at 100\"", host.Send("tap Pause"));
                Assert.Contains("\"Clip loaded true, stream playing at 100, track playing at 100\"", host.Send("tap Resume"));
                Assert.Contains("\"Clip loaded true, stream playing at 40, track playing at 40\"", host.Send("tap Quieter"));
                Assert.Contains("\"Clip loaded true, stream silent at 40, track silent at 40\"", host.Send("tap Stop"));
                Assert.DoesNotContain("dialog", host.Send("tap Beep"));
            }
        }

        [Fact]
        public void MailedReadingsGoToTheMailAppWithTheirAttachment()
        {
            using (var host = OpenModule())
            {
                host.Send("sensor accelerometer 0.5 -9.5 1.5");
                host.Send("location 51.5007 -0.1246 12");
                host.Send("swipe left");
                host.Send("swipe left");
                host.Send("wait \"Mail the readings\"");
                var screen = host.Send("tap \"Mail the readings\"");
                Assert.Contains(MailedReadings, screen);
                Assert.Contains("/readings.zip\"]) title \"Send email using:\"", screen);
            }
        }

        [Fact]
        public void ReadingsMailedToATableOfRecipientsGoToTheMailApp()
        {
            // With only the table of recipients given, the copy tables keep their default.
            ReadChangedModule("'teacher@school.example', 'lab@school.example'", "{'teacher@school.example'}", host =>
            {
                host.Send("swipe left");
                host.Send("swipe left");
                host.Send("wait \"Mail the readings\"");
                Assert.Contains("email [\"teacher@school.example\"] cc [] bcc [] subject \"Sensor readings\"", host.Send("tap \"Mail the readings\""));
            });
        }

        [Fact]
        public void VideoPlaysAndPausesOnTaps()
        {
            using (var host = OpenModule())
            {
                host.Send("swipe left");
                host.Send("swipe left");
                host.Send("swipe left");
                var screen = host.Send("wait \"00:00 / 00:04\"");
                Assert.Contains("/clip.mp4\" not playing", screen);
                screen = host.Send("tap VideoView");
                Assert.Contains("/clip.mp4\" playing", screen);
                Assert.DoesNotContain("00:04\"", screen);
                screen = host.Send("tap VideoView");
                Assert.Contains("/clip.mp4\" not playing", screen);
                Assert.Contains("SeekBar", screen);
            }
        }

        /// <summary>
        /// Opens the module with a text of its document replaced on a copy of the server's modules,
        /// under an id and a title new to this run so that the phone downloads and opens this copy.
        /// </summary>
        private static void ReadChangedModule(string text, string replacement, Action<HostSession> read)
        {
            var modules = HostSession.CopyServerModules();
            try
            {
                var id = Guid.NewGuid().ToString();
                var module = Path.Combine(modules, "sensors-and-media");
                var record = Path.Combine(module, "module.json");
                File.WriteAllText(record, File.ReadAllText(record).Replace("96509848-3998-4fa3-a0c2-d15e700032fb", id).Replace("\"Sensors, Sound and Video\"", "\"Changed " + id + "\""));
                var document = Path.Combine(module, "document.xml");
                var original = File.ReadAllText(document);
                Assert.Contains(text, original);
                File.WriteAllText(document, original.Replace(text, replacement));
                using (var host = OpenModule("Changed " + id, "--modules", modules))
                {
                    read(host);
                }
            }
            finally
            {
                Directory.Delete(modules, true);
            }
        }

        /// <summary>
        /// Starts the app against the server and opens the module from the library, which downloads it.
        /// </summary>
        private static HostSession OpenModule(string title = "Sensors, Sound and Video", params string[] serverArguments)
        {
            var host = HostSession.Start(serverArguments);
            try
            {
                AccountScreenTests.DoUntil(host, "tap \"" + title + "\"", "Position not read yet");
                return host;
            }
            catch
            {
                host.Dispose();
                throw;
            }
        }
    }
}
