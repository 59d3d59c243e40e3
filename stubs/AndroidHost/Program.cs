// Stands in for the phone: a console program that loads the app (the qdex.Play.Droid assembly), starts the
// activity it marks MainLauncher = true and runs the app's UI loop on its main thread, on the Android
// stand-in (Android.Host.Device). After each input, once the screen has settled, and whenever the screen
// changes while no input comes, it prints the screen: the activity, its menu, each shown view with its
// class, id name and text or value, and any dialog, popup, popup menu or toast. It reads typed lines, one
// action of the user's each (see Usage). It ends on quit, at the end of its input, when the app has no
// activity left, or when an exception escapes the app's code (the app stops, as on a phone). The screen
// goes to the standard output; what the app itself writes to the console goes to the standard error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.Hardware;
using Android.Host;
using Android.Locations;
using Android.OS;
using Android.Support.V4.View;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Cyvator.qdex.Stubs.AndroidHost
{
    public static class Program
    {
        const string AppAssemblyName = "qdex.Play.Droid";

        /// <summary>
        /// How long the screen must stay the same to count as settled, and the longest wait for it.
        /// </summary>
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan MostSettling = TimeSpan.FromSeconds(5);
        static readonly TimeSpan MostWaiting = TimeSpan.FromSeconds(30);

        public const string Usage =
            "NAME is a view's id name, the text it shows or its class (a word, or \"words in quotes\"); NAME#2 is the second such view.\n" +
            "  tap NAME                  tap a view, or a link in a text by its words\n" +
            "  type NAME TEXT            type TEXT into a text field (it replaces what the field holds)\n" +
            "  done NAME                 press the keyboard's Done key in a text field\n" +
            "  slide NAME VALUE          drag a slider to VALUE (0 to the maximum it shows)\n" +
            "  swipe left|right [NAME]   turn the pager's page: left to the next, right to the one before\n" +
            "  menu TITLE                pick an item of the popup menu shown, else of the activity's menu\n" +
            "  back                      press the back key\n" +
            "  sensor TYPE X Y Z         a reading of the accelerometer, gyroscope or magnetic sensor\n" +
            "  location LAT LON [ALT]    a position fix from the GPS and the network\n" +
            "  wait [SECONDS|NAME]       let the app run for SECONDS, or until NAME is shown (30 s at most)\n" +
            "  screen                    print the screen again\n" +
            "  help                      print this list\n" +
            "  quit                      end";

        static int Main()
        {
            Assembly app = Assembly.Load(new AssemblyName(AppAssemblyName));
            // The screen goes to the standard output; what the app writes to the console goes to the
            // standard error, as a phone's log.
            TextWriter screen = Console.Out;
            Console.SetOut(Console.Error);
            int code = Run(app, Console.In, screen, Console.IsInputRedirected);
            screen.Flush();
            // The app's timers and workers may still run on threads of their own; the phone stops them.
            System.Environment.Exit(code);
            return code;
        }

        /// <summary>
        /// Runs the app: starts its launcher activity, then prints the screen and acts on the lines
        /// read from input until quit, the end of input, or the app stopping. Echo repeats each line
        /// read (for input that does not come from a terminal). Gives 0, or 1 when the app stopped.
        /// </summary>
        public static int Run(Assembly app, TextReader input, TextWriter output, bool echo)
        {
            string manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                Device.PackageName = (string) XDocument.Load(manifest).Root.Attribute("package");
            }
            // As on the phone, the app's folders are in its data folder: its home, its documents
            // (SpecialFolder.Personal, which .NET reads from XDG_DOCUMENTS_DIR), which are its files
            // folder, and its temporary folder, which is its cache folder.
            string cache = Directory.CreateDirectory(Path.Combine(Device.DataDirectory, "cache")).FullName;
            System.Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Device.DataDirectory).FullName);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Device.DataDirectory, "files"));
            System.Environment.SetEnvironmentVariable("TMPDIR", cache + Path.DirectorySeparatorChar);
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                {
                    lines.Add(read);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            string printed = null;
            string changed = null;
            Stopwatch sinceChange = new Stopwatch();
            try
            {
                Device.StartLauncher(app);
                Settle();
                printed = Print(output);
                while (Device.CurrentActivity != null)
                {
                    string line;
                    if (lines.TryTake(out line, 20))
                    {
                        if (echo)
                        {
                            output.WriteLine("> " + line);
                        }
                        // As a phone's input events, the action runs on the UI loop: what escapes the
                        // app's code goes to the app's unhandled exception handlers, then stops the app.
                        bool goOn = true;
                        new Handler(Looper.MainLooper).Post(() => goOn = Act(line.Trim(), output));
                        Device.RunUiLoop();
                        if (!goOn)
                        {
                            return 0;
                        }
                        Settle();
                        printed = Print(output);
                        continue;
                    }
                    if (lines.IsCompleted)
                    {
                        Settle();
                        if (Device.PeekScreen() != printed)
                        {
                            Print(output);
                        }
                        return 0;
                    }
                    // No input: the app runs on, and a change is printed once it has settled.
                    Device.RunUiLoop();
                    string now = Device.PeekScreen();
                    if (now == printed)
                    {
                        changed = null;
                    }
                    else if (now != changed)
                    {
                        changed = now;
                        sinceChange.Restart();
                    }
                    else if (sinceChange.Elapsed >= Quiet)
                    {
                        printed = Print(output);
                        changed = null;
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                output.WriteLine("the app stopped: " + e);
                return 1;
            }
        }

        static string Print(TextWriter output)
        {
            output.Write(Device.DescribeScreen());
            output.WriteLine();
            output.Flush();
            return Device.PeekScreen();
        }

        /// <summary>
        /// Runs the UI loop until the screen has stayed the same for a while (or the longest wait
        /// has passed): the app's timers keep the loop busy, so an empty queue can't tell it.
        /// </summary>
        static void Settle()
        {
            Stopwatch total = Stopwatch.StartNew();
            Stopwatch same = Stopwatch.StartNew();
            string last = Device.PeekScreen();
            while (total.Elapsed < MostSettling && same.Elapsed < Quiet && Device.CurrentActivity != null)
            {
                Device.WaitForUiWork(TimeSpan.FromMilliseconds(20));
                Device.RunUiLoop();
                string now = Device.PeekScreen();
                if (now != last)
                {
                    last = now;
                    same.Restart();
                }
            }
        }

        /// <summary>
        /// Does what a line says; false when it says to quit.
        /// </summary>
        static bool Act(string line, TextWriter output)
        {
            Words words = new Words(line);
            string command = words.Next();
            switch (command == null ? string.Empty : command.ToLowerInvariant())
            {
                case "":
                case "screen":
                    break;
                case "quit":
                    return false;
                case "help":
                    output.WriteLine(Usage);
                    break;
                case "tap":
                    Tap(words, output);
                    break;
                case "type":
                    {
                        TextView field = Find<TextView>(words, output);
                        if (field != null)
                        {
                            Device.TypeText(field, words.Rest());
                        }
                    }
                    break;
                case "done":
                    {
                        TextView field = Find<TextView>(words, output);
                        if (field != null)
                        {
                            Device.PressEditorAction(field, ImeAction.Done);
                        }
                    }
                    break;
                case "slide":
                    {
                        SeekBar slider = Find<SeekBar>(words, output);
                        int value;
                        if (slider != null && (!int.TryParse(words.Next(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || !Device.Slide(slider, value)))
                        {
                            output.WriteLine("slide needs a whole number for the slider, which must be enabled");
                        }
                    }
                    break;
                case "swipe":
                    Swipe(words, output);
                    break;
                case "menu":
                    {
                        string title = words.Rest();
                        if (!Device.SelectMenuItem(title))
                        {
                            output.WriteLine("no shown, enabled menu item \"" + title + "\" took the pick");
                        }
                    }
                    break;
                case "back":
                    Device.PressBack();
                    break;
                case "sensor":
                    PushSensorReading(words, output);
                    break;
                case "location":
                    PushLocation(words, output);
                    break;
                case "wait":
                    Wait(words, output);
                    break;
                default:
                    output.WriteLine("unknown command \"" + command + "\"; try help");
                    break;
            }
            return true;
        }

        static void Tap(Words words, TextWriter output)
        {
            int index;
            string name = words.NextName(out index);
            IList<KeyValuePair<TextView, ClickableSpan>> links = Device.FindLinks(name);
            IList<View> views = Device.FindViews(name);
            if (index < links.Count)
            {
                Device.TapLink(links[index].Key, links[index].Value);
            }
            else if (index - links.Count < views.Count)
            {
                Device.TapOn(views[index - links.Count]);
            }
            else
            {
                output.WriteLine("nothing shown answers to \"" + name + "\"");
            }
        }

        static void Swipe(Words words, TextWriter output)
        {
            string direction = (words.Next() ?? string.Empty).ToLowerInvariant();
            int index;
            string name = words.NextName(out index);
            IEnumerable<View> views = name.Length > 0 ? Device.FindViews(name) : Device.ShownViews();
            ViewPager pager = views.OfType<ViewPager>().Skip(index).FirstOrDefault();
            if ((direction != "left" && direction != "right") || pager == null)
            {
                output.WriteLine("swipe needs left or right, and a pager on screen");
            }
            else if (!Device.Swipe(pager, direction == "left"))
            {
                output.WriteLine("no page that way");
            }
        }

        static void PushSensorReading(Words words, TextWriter output)
        {
            string name = (words.Next() ?? string.Empty).ToLowerInvariant();
            SensorType type;
            float x, y, z;
            if (name == "magnetic")
            {
                name = SensorType.MagneticField.ToString();
            }
            if (!Enum.TryParse(name, true, out type) || !Enum.IsDefined(typeof(SensorType), type)
                || !TryParse(words.Next(), out x) || !TryParse(words.Next(), out y) || !TryParse(words.Next(), out z))
            {
                output.WriteLine("sensor needs accelerometer, gyroscope or magnetic, then X Y Z");
            }
            else if (!Device.PushSensorReading(type, x, y, z))
            {
                output.WriteLine("the phone has no " + name + " sensor");
            }
        }

        static void PushLocation(Words words, TextWriter output)
        {
            float latitude, longitude, altitude = 0;
            string third;
            if (!TryParse(words.Next(), out latitude) || !TryParse(words.Next(), out longitude) || ((third = words.Next()) != null && !TryParse(third, out altitude)))
            {
                output.WriteLine("location needs LAT LON and maybe ALT, in degrees and metres");
                return;
            }
            // A phone's GPS and network providers both report where it is.
            foreach (string provider in new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider })
            {
                Location location = new Location(provider);
                location.Latitude = latitude;
                location.Longitude = longitude;
                location.Altitude = altitude;
                location.Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Device.PushLocation(location);
            }
        }

        /// <summary>
        /// Runs the app for some seconds, or until a view or link answers to a name.
        /// </summary>
        static void Wait(Words words, TextWriter output)
        {
            int index;
            string name = words.NextName(out index);
            double seconds;
            if (name.Length == 0)
            {
                Settle();
                return;
            }
            bool forTime = double.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            Stopwatch waited = Stopwatch.StartNew();
            TimeSpan most = forTime ? TimeSpan.FromSeconds(seconds) : MostWaiting;
            while (waited.Elapsed < most && Device.CurrentActivity != null)
            {
                if (!forTime && Device.FindLinks(name).Count + Device.FindViews(name).Count > index)
                {
                    return;
                }
                Device.WaitForUiWork(TimeSpan.FromMilliseconds(20));
                Device.RunUiLoop();
            }
            if (!forTime && Device.CurrentActivity != null)
            {
                output.WriteLine("\"" + name + "\" is not shown after " + most.TotalSeconds + " s");
            }
        }

        static T Find<T>(Words words, TextWriter output) where T : View
        {
            int index;
            string name = words.NextName(out index);
            T view = Device.FindViews(name).OfType<T>().Skip(index).FirstOrDefault();
            if (view == null)
            {
                output.WriteLine("no " + typeof(T).Name + " shown answers to \"" + name + "\"");
            }
            return view;
        }

        static bool TryParse(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The words of a typed line, read one by one: a word, or words in double quotes.
        /// </summary>
        sealed class Words
        {
            static readonly Regex Numbered = new Regex(@"^(.*)#(\d+)$");

            readonly string line;
            int position;

            public Words(string line)
            {
                this.line = line ?? string.Empty;
            }

            public string Next()
            {
                while (position < line.Length && char.IsWhiteSpace(line[position]))
                {
                    position++;
                }
                if (position >= line.Length)
                {
                    return null;
                }
                int start = position;
                if (line[position] == '"')
                {
                    // "words in quotes", and what follows the closing quote up to a space (#N)
                    int end = line.IndexOf('"', position + 1);
                    if (end < 0)
                    {
                        position = line.Length;
                        return line.Substring(start + 1);
                    }
                    position = end + 1;
                    while (position < line.Length && !char.IsWhiteSpace(line[position]))
                    {
                        position++;
                    }
                    return line.Substring(start + 1, end - start - 1) + line.Substring(end + 1, position - end - 1);
                }
                while (position < line.Length && !char.IsWhiteSpace(line[position]))
                {
                    position++;
                }
                return line.Substring(start, position - start);
            }

            /// <summary>
            /// The next word as a name, with the index (from 0) that a #N after it gives.
            /// </summary>
            public string NextName(out int index)
            {
                string name = Next() ?? string.Empty;
                index = 0;
                Match match = Numbered.Match(name);
                if (match.Success && match.Groups[1].Value.Length > 0)
                {
                    name = match.Groups[1].Value;
                    index = Math.Max(1, int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)) - 1;
                }
                return name;
            }

            /// <summary>
            /// The rest of the line, without the quotes around it if it has them.
            /// </summary>
            public string Rest()
            {
                string rest = position < line.Length ? line.Substring(position).Trim() : string.Empty;
                position = line.Length;
                if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
                {
                    rest = rest.Substring(1, rest.Length - 2);
                }
                return rest;
            }
        }
    }
}
