/*
 * Tests that load documents through the core's parser and test page, then check the parsed models,
 * pagination, running simulations, document scripts, socket streams, a single-thread
 * synchronization context and REST downloads. The constructor makes sure the static QContext
 * container holds the platform types before any test resolves from it. Each test reads its
 * documents from Data(), and several first write an edited copy into the temp folder. Descendants
 * walks a model tree so that tests can pick models by type. Tests that open a document call
 * root.Close when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Common.Classes;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Utilities;
using Unity;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The platform code joined to the core as the program joins it: documents open, simulate,
    /// run scripts and read streams.
    /// </summary>
    [Collection("Platform")]
    public class PlatformTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; it sets the
        /// hook only when nothing else has set it, and then initializes the static context.
        /// </summary>
        public PlatformTests()
        {
            // As QAndroidContext.Initialize starts the program, less the Android part's own types.
            if (QContext.PostInitialize == null)
            {
                // The hook that QContext.Initialize calls registers the shared platform types,
                // among them the IQParser that the tests resolve.
                QContext.PostInitialize = () => QSharedContext.Initialize();
            }
            QContext.Initialize();
            // A container that other code built before the hook was set lacks the platform types.
            if (!QContext.Container.IsRegistered<IQParser>())
            {
                // Calling the hook directly puts the platform types into a container that already
                // existed without IQParser, so the Resolve calls below find them.
                QContext.PostInitialize();
            }
        }

        /// <summary>
        /// Builds an absolute path under the test binary's folder, so the Uri is a file URI; tests
        /// hand it to the parser or read its LocalPath to make an edited copy.
        /// </summary>
        private static Uri Data(string name)
        {
            return new Uri(Path.Combine(AppContext.BaseDirectory, "Data", "Platform", name));
        }

        [Fact]
        public void ReadingScreenOpensADocumentAndTheParserRefusesAMistake()
        {
            // LoadDocumentFromXml gives both the model tree and its pages; the asserts below count
            // two sections in the model and two pages.
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("document.xml"));

            Assert.Equal("Levers", root.Model.Metadata.Title.Text);
            Assert.Equal(2, root.Model.Children.OfType<IQModelSection>().Count());
            Assert.Equal(2, root.Pages.Count);
            var models = Descendants(root.Model).ToList();
            var paragraph = models.OfType<QModelText>().First(t => t.Text.StartsWith("A lever"));
            Assert.Contains("<b>lever</b>", paragraph.FormattedText);
            Assert.Single(models.OfType<QModelTable>());
            Assert.Equal(1f, models.OfType<QModelSlider>().Single().Value);
            Assert.Equal("Push", models.OfType<QModelButton>().Single().Text);

            var parser = QContext.Container.Resolve<IQParser>();
            var error = Assert.ThrowsAny<QSourceException>(() => parser.Parse(Data("mistake.xml")));
            Assert.Contains("mistake.xml", error.Context.FileName);
            Assert.Equal(10, error.Context.LineNumber);
        }

        [Fact]
        public void TextsOfADocumentWithoutAThemeGetTheDefaultThemesAbsoluteFontSize()
        {
            var text = Descendants(QTestPage.LoadDocumentFromXml(Data("document.xml")).Model).OfType<QModelText>().First();

            // The views read the size from the model's styles; the last value found is the absolute one.
            Assert.True(text.Style.TryGetAllStyles(QStyleKey.FontSize, out List<float> sizes));
            // The test checks only the last value of the list, which has to be -18.
            Assert.Equal(-18f, sizes.Last());
        }

        [Fact]
        public void ImageWithAnEndTagInAParagraphIsRead()
        {
            // The copy gets a fixed name in the temp folder and is deleted when the test ends; it
            // is the test document with an image element, written with an end tag, after the bold
            // word.
            var file = Path.Combine(Path.GetTempPath(), "image-end-tag.xml");
            File.WriteAllText(file, File.ReadAllText(Data("document.xml").LocalPath).Replace("<b>lever</b>", "<b>lever</b><image src=\"lever.png\"></image>"));

            QDocumentRoot root = QContext.Container.Resolve<IQParser>().Parse(new Uri(file));
            var paragraph = Descendants(root.Model).OfType<QModelText>().First(t => t.Text.StartsWith("A lever"));
            // The image stays in the paragraph's plain text as an underscore in its place, and the
            // words around it are kept.
            Assert.Equal("A lever_ turns a small force into a large one.", paragraph.Text);
            File.Delete(file);
        }

        [Fact]
        public void EachPageGetsTheHeadersListsWithTheirSelections()
        {
            var file = Path.Combine(Path.GetTempPath(), "header-lists.xml");
            // The header goes right after the metadata: a choice list whose value is 2 and a
            // multi-select list whose value is "1 2".
            File.WriteAllText(file, File.ReadAllText(Data("document.xml").LocalPath).Replace("</metadata>",
                "</metadata><header><choiceList value=\"2\"><choice content=\"Steel\"/><choice content=\"Wood\"/></choiceList>" +
                "<multiSelectList value=\"1 2\"><option content=\"Arm\"/><option content=\"Load\"/></multiSelectList></header>"));

            QDocumentRoot root = QTestPage.LoadDocumentFromXml(new Uri(file));
            Assert.Equal(2, root.Pages.Count);
            // Each page has to carry its own copy of the header, so each page's tree holds exactly
            // one of each list, with the header's selections.
            foreach (var page in root.Pages)
            {
                var models = Descendants(page).ToList();
                Assert.Equal(2, models.OfType<QModelChoiceList>().Single().Value);
                Assert.Equal(new[] { 1.0, 2.0 }, models.OfType<QModelMultiSelectList>().Single().Value.ToArray());
            }
            File.Delete(file);
        }

        [Fact]
        public void PaginatorPutsADivisionOnItsSectionsPage()
        {
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("document.xml"));
            var section = root.Model.Children.OfType<QModelSection>().Last();
            // A division is added by hand to the last section, after loading, so the paginator
            // sees it only through the calls below.
            var division = new QModelDivision(section);
            section.AddChild(division);

            // As QDocumentRoot.Repaginate hands a section's division to the paginator.
            var paginator = new QPaginatorDefault();
            // The calls nest as the document nests them: document, then section, then element,
            // each start matched by its end in reverse order.
            paginator.StartDocument(root.Model);
            paginator.StartSection(section);
            paginator.StartSectionElement(division);
            paginator.EndSectionElement(division);
            paginator.EndSection(section);
            paginator.EndDocument(root.Model);
            // PageMap holds weak references, so TryGetTarget has to succeed while the paginator
            // still keeps the page; the division lands on the only page built.
            Assert.True(paginator.PageMap[division].TryGetTarget(out var page));
            Assert.Same(paginator.Pages.Single(), page);
        }

        [Fact]
        public void FormattedTextKeepsTheSpaceBetweenTwoFormattedWords()
        {
            var text = new QModelText();
            // Both the setter and SetFormattedText with true have to keep the space that sits
            // between the two tags.
            text.FormattedText = "<b>Force</b> <i>F</i>";
            Assert.Equal("Force F", text.Text);
            text.SetFormattedText("<b>Force</b> <i>F</i>", true);
            Assert.Equal("Force F", text.Text);
        }

        [Fact]
        public void SeriesKeepsItsCapacityWhenItsDataHasFewerRows()
        {
            var file = Path.Combine(Path.GetTempPath(), "series-data.xml");
            // The series gets two rows of data next to capacity 200, and the capacity has to stay
            // 200 rather than fall to the row count.
            File.WriteAllText(file, File.ReadAllText(Data("simulation.xml").LocalPath)
                .Replace("<series name=\"out\" capacity=\"200\"/>", "<series name=\"out\" capacity=\"200\"><data>0 0; 0 0</data></series>"));

            QDocumentRoot root = QTestPage.LoadDocumentFromXml(new Uri(file));
            var series = Descendants(root.Model).OfType<QModelDataSeriesPoint>().Single();
            Assert.Equal(200, series.Points.Capacity);
            root.Close();
            File.Delete(file);
        }

        [Fact]
        public void LogarithmicGridLinesOfAnAxisGrownToSixteenDecadesFitTheirArray()
        {
            // A first range of four decades, then a second of sixteen over the same object, so the
            // second calculation runs on what the first left.
            var gridLines = new QModelGridLinesLogarithmic(null);
            gridLines.Calculate(1, 1e4);
            gridLines.Calculate(1, 1e16);

            var major = new float[QModelGridLines.MaximumMajorLines];
            int count = 0;
            // count starts at 0 and is passed by ref; after the copy it has to lie between 1 and
            // the array's length.
            gridLines.CopyMajor(major, ref count);
            Assert.InRange(count, 1, QModelGridLines.MaximumMajorLines);
        }

        [Fact]
        public void DocumentScriptStartsASimulationWhoseProbeFillsThePlotSeries()
        {
            // Only the document's own script starts the simulation here; the test never calls
            // Start.
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("simulation.xml"));
            var simulation = Descendants(root.Model).OfType<QModelSimulation>().Single();
            var series = Descendants(root.Model).OfType<QModelDataSeriesPoint>().Single();

            // Waits up to 10 seconds for the simulation to stop with more than 40 points plotted.
            Assert.True(SpinWait.SpinUntil(() => simulation.IsStopped() && series.Points.Count > 40, 10000));
            var points = series.Points.ToArray();
            foreach (var point in points)
            {
                // Each sample has to match 2·sin(2πx) to three decimals; for example at x = 0.25
                // the expected Y is 2.
                Assert.Equal(2 * Math.Sin(2 * Math.PI * point.X), point.Y, 3);
            }
            root.Close();
        }

        [Fact]
        public void ButtonScriptChangesATextAndAScriptComputesWithAMatrixAndAVector()
        {
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("script.xml"));
            // Only named texts are kept, keyed by name; ToDictionary throws if two texts share a
            // name.
            var texts = Descendants(root.Model).OfType<QModelText>().Where(t => !string.IsNullOrEmpty(t.Name)).ToDictionary(t => t.Name);

            // The asserts read the texts right after Click returns. In the result, 17.5 is 11·0.5
            // + 12·1 and 32.5 is 21·0.5 + 22·1.
            Descendants(root.Model).OfType<QModelButton>().Single().Click();

            Assert.Equal("Pressed", texts["message"].Text);
            // [[11 12] [21 22]] times [0.5 1], from an initialiser that returns integers.
            Assert.Equal("17.5 32.5", texts["result"].Text);
            // io and os, routed through qio: a file written and read back, a folder made and removed.
            Assert.Equal("lever true false", texts["files"].Text);
            root.Close();
        }

        [Fact]
        public void ClientAndStreamDeliverTheDoublesOfALoopbackPeerIntoTheSimulation()
        {
            var sent = new[] { 1.5, -2.25, 3.0 };
            // Port 0 lets the system pick a free port, which is read back after Start and written
            // into the document.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Every connection, the client's and the stream's, gets the same doubles.
            var peer = Task.Run(async () =>
            {
                var connections = new List<TcpClient>();
                while (connections.Count < 2)
                {
                    var connection = await listener.AcceptTcpClientAsync();
                    connections.Add(connection);
                    // Three doubles of eight bytes each make 24 bytes, in the machine's own byte
                    // order from BitConverter, sent once on each of the two connections.
                    var bytes = sent.SelectMany(BitConverter.GetBytes).ToArray();
                    await connection.GetStream().WriteAsync(bytes, 0, bytes.Length);
                }
                return connections;
            });
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            var file = Path.Combine(Path.GetTempPath(), "stream-" + port + ".xml");
            // The data file holds a {PORT} placeholder, and the copy's name carries the port.
            File.WriteAllText(file, File.ReadAllText(Data("stream.xml").LocalPath).Replace("{PORT}", port));

            QDocumentRoot root = QTestPage.LoadDocumentFromXml(new Uri(file));
            var simulation = Descendants(root.Model).OfType<QModelSimulation>().Single();
            // Waits up to 20 seconds for the simulation, which runs without a Start call here, to
            // stop.
            Assert.True(SpinWait.SpinUntil(() => simulation.IsStopped(), 20000));

            foreach (var series in Descendants(root.Model).OfType<QModelDataSeriesPoint>())
            {
                var points = series.Points.ToArray();
                // The signal holds each value for a step at least, and reads 0 before the first.
                var received = points.Select(p => (double)p.Y).Where(y => y != 0).Distinct();
                // Removing the zeros and repeats leaves the values in arrival order, so the order
                // has to match too; this works because none of the sent values is 0.
                Assert.Equal(sent, received);
            }
            root.Close();
            listener.Stop();
            // peer.Result waits for the peer task, which ends after both connections are accepted,
            // before they are disposed.
            peer.Result.ForEach(c => c.Dispose());
            File.Delete(file);
        }

        [Fact]
        public void DemultiplexerWithAnOutputCountSplitsTheSimulationsVectorOverItsProbes()
        {
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("demux.xml"));
            var simulation = Descendants(root.Model).OfType<QModelSimulation>().Single();
            var series = Descendants(root.Model).OfType<QModelDataSeriesPoint>().ToDictionary(s => s.Name);

            // Unlike the script-started document, this one is started by the test.
            simulation.Start();
            Assert.True(SpinWait.SpinUntil(() => simulation.IsStopped(), 10000));
            // outputs="2" with two probes: the first element reaches the first probe, the second the second.
            foreach (var (name, value) in new[] { ("first", 1.5f), ("second", -2f) })
            {
                var points = series[name].Points.ToArray();
                Assert.NotEmpty(points);
                // Every point of a probe has to hold its element: 1.5 on "first" and -2 on
                // "second".
                Assert.All(points, point => Assert.Equal(value, point.Y));
            }
            root.Close();
        }

        [Fact]
        public void SolverAtAThirdOfTheSimulationRateStartsAndSamples()
        {
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("rates.xml"));
            var simulation = Descendants(root.Model).OfType<QModelSimulation>().Single();
            var series = Descendants(root.Model).OfType<QModelDataSeriesPoint>().Single();

            // A solver period of 0.3 over a base of 0.1, whose quotient is 2.9999999999999996 in doubles.
            simulation.Start();
            Assert.True(SpinWait.SpinUntil(() => simulation.IsStopped() && series.Points.Count > 0, 10000));
            var points = series.Points.ToArray();
            // Every sample has to read 2, and the wait above needs at least one sample after the
            // simulation stops.
            Assert.All(points, point => Assert.Equal(2f, point.Y));
            root.Close();
        }

        [Fact]
        public void IntegratorWithAnUnwiredResetInputIntegratesItsInput()
        {
            QDocumentRoot root = QTestPage.LoadDocumentFromXml(Data("unwired.xml"));
            var simulation = Descendants(root.Model).OfType<QModelSimulation>().Single();
            var series = Descendants(root.Model).OfType<QModelDataSeriesPoint>().Single();

            simulation.Start();
            Assert.True(SpinWait.SpinUntil(() => simulation.IsStopped() && series.Points.Count > 40, 10000));
            var points = series.Points.ToArray();
            // The reset input reads 0, so the output is the integral of 1: the time itself.
            foreach (var point in points)
            {
                // Checked to one decimal; at X = 2.0 the output should be close to 2.0.
                Assert.Equal(point.X, point.Y, 1);
            }
            root.Close();
        }

        [Fact]
        public void SingleThreadContextPumpsWhatIsPostedToItOnEveryRun()
        {
            // RunOnCurrentThread runs the function with this context current and pumps callbacks
            // posted to it until the returned task completes; the loop shows that a second run
            // still pumps.
            var context = new QSingleThreadSynchronizationContext();
            for (var run = 1; run <= 2; run++)
            {
                var posted = new TaskCompletionSource<int>();
                // The task completes only once the posted callback runs, so getting back run (1,
                // then 2) shows the post was pumped during that call.
                Assert.Equal(run, context.RunOnCurrentThread(() =>
                {
                    SynchronizationContext.Current.Post(_ => posted.SetResult(run), null);
                    return posted.Task;
                }));
                var done = new TaskCompletionSource<bool>();
                context.RunOnCurrentThread(() =>
                {
                    SynchronizationContext.Current.Post(_ => done.SetResult(true), null);
                    // The cast makes the function return a plain Task, so the run returns nothing.
                    return (Task)done.Task;
                });
                // done has to be complete as soon as the call returns, without any waiting here.
                Assert.True(done.Task.IsCompleted);
            }
        }

        [Fact]
        public async Task AsyncTcpDriverListensAndAcceptsAPeer()
        {
            var port = QTestApp.FreeLoopbackPort();
            // The factory gives the asynchronous driver for the "tcpip" scheme; Listen binds to
            // the free port taken just before.
            var listening = QContext.Container.Resolve<IQStreamDriverFactory>().GetAsyncDriver("tcpip");
            listening.Listen(new Uri("tcpip://127.0.0.1:" + port));
            // The accept is started before the peer connects, and it is awaited only after the
            // connection.
            var accepting = listening.AcceptAsync();

            using (var peer = new TcpClient())
            {
                await peer.ConnectAsync(IPAddress.Loopback, port);
                var accepted = await accepting;
                await peer.GetStream().WriteAsync(new byte[] { 1, 2, 3 }, 0, 3);
                var buffer = new byte[3];
                // ReadAsync fills a list of segments and returns the bytes read: all three here,
                // in the order sent.
                Assert.Equal(3, await accepted.ReadAsync(new[] { new ArraySegment<byte>(buffer) }, CancellationToken.None));
                Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
                accepted.Close();
            }
            listening.Close();
        }

        [Fact]
        public void OldStreamFlushesMoreThanItsSendBufferAndSwapsShortsToBigEndian()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var stream = new QOldStream();
            // A send buffer of 4 bytes, so the 6 bytes of three shorts go out in more than one piece.
            Assert.True(stream.Connect(new Uri("tcpip://127.0.0.1:" + port), false, 4, 8192));
            using (var peer = listener.AcceptTcpClient())
            {
                // With swapping on, each short goes out high byte first, so 0x0102 arrives as 1
                // then 2.
                stream.SetSwapBytes(true);
                Assert.Equal(3, stream.SendShorts(new short[] { 0x0102, 0x0304, 0x0506 }));
                Assert.True(stream.Flush());
                var bytes = new byte[6];
                // A single Read may return fewer bytes than asked, so the loop reads until all six
                // have arrived.
                for (var read = 0; read < 6; )
                {
                    read += peer.GetStream().Read(bytes, read, 6 - read);
                }
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, bytes);

                // Echoing the same big-endian bytes back checks that receiving swaps them back to
                // the original shorts.
                peer.GetStream().Write(bytes, 0, 6);
                var shorts = new short[3];
                Assert.Equal(3, stream.ReceiveShortArray(shorts));
                Assert.Equal(new short[] { 0x0102, 0x0304, 0x0506 }, shorts);
            }
            stream.Close();
            listener.Stop();
        }

        [Fact]
        public async Task DownloadGoesToTheFileItsPathNamesOrUnderItsNameIntoTheDocumentsFolder()
        {
            // The app runs with no server here; the download goes to the local listener below.
            QTestApp.StartWithoutServer();
            var url = "http://127.0.0.1:" + QTestApp.FreeLoopbackPort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var body = System.Text.Encoding.UTF8.GetBytes("1,2,3");
            // The listener answers exactly two requests, each with the same body and the
            // attachment name served.csv.
            var served = Task.Run(async () =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentType = "text/csv";
                    context.Response.AddHeader("Content-Disposition", "attachment; filename=served.csv");
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            // The app's "/documents" folder as a real path, where the downloaded files are looked
            // for.
            var documents = QContext.FileManager.GetFullPath("/documents", out bool isRoot);
            using (var client = QContext.Container.Resolve<IQRestClient>())
            using (var responses = new System.Collections.Concurrent.BlockingCollection<QRestResponse>())
            {
                // Each finished download adds its response to the collection, and TryTake waits up
                // to 20 seconds for it.
                client.AddDownloadCallback(responses.Add);

                // A relative path puts the file under the documents folder, and the folders in the
                // path are made there.
                client.Download(url + "readings", "downloads/readings.csv", true);
                Assert.True(responses.TryTake(out QRestResponse toFile, 20000));
                Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(documents, "downloads", "readings.csv")));

                // With no path, the file keeps the name the server gives it, in the documents folder.
                client.Download(url + "readings", "", true);
                Assert.True(responses.TryTake(out QRestResponse toFolder, 20000));
                Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(documents, "served.csv")));
            }
            // Awaiting the server task checks that both requests were served before the listener
            // stops.
            await served;
            listener.Stop();
        }

        /// <summary>
        /// Depth-first and lazy: each child is yielded before its own descendants, the group passed
        /// in is not yielded, and nested groups are walked by recursion.
        /// </summary>
        private static IEnumerable<IQModel> Descendants(IQModelGroup group)
        {
            foreach (var child in group.Children)
            {
                yield return child;
                if (child is IQModelGroup childGroup)
                {
                    foreach (var descendant in Descendants(childGroup))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
