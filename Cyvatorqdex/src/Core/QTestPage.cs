/*
 * Builds hand-made test pages in code. Each static property getter creates a fresh page object
 * graph on every read: a document, a page, style sets registered under new style keys, and child
 * models wired together by event lambdas. Local variables captured by those lambdas, such as
 * counters, elapsed time and accumulated formatted text, hold each page's state for as long as the
 * page lives. Some getters also start timers or simulations, or launch library and repository
 * queries, as a side effect of being read. FromXml and LoadDocumentFromXml instead parse a
 * document through the container's IQParser and open it.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Timing;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Cyvator.qdex.Core.Library;
using System.Threading.Tasks;
using Unity;


namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Every member is static and nothing is cached between reads, so reading the same property
    /// twice gives two independent pages with their own captured state and handlers.
    /// </summary>
    public static class QTestPage
    {
        /// <summary>
        /// Sender label passed to QLog.Write and to the wrapping QException, so log lines and
        /// alerts from this class carry the same tag.
        /// </summary>
        static readonly string senderName = "QTestPage";
        #region Public Properties.
        /// <summary>
        /// Page with two buttons that share one style set. The first counts its own clicks. The
        /// second shows elapsed time from a recurring timer and resets that time when clicked.
        /// </summary>
        public static IQModelPage ButtonDynamic
        {
            get
            {

                QModelDocument testButtonDocument = new QModelDocument("");
                // Font size is set once on the document's style rather than on each control.
                testButtonDocument.Style.SetStyle(QStyleKey.FontSize, -18f);


                QModelPage testButtonPage = new QModelPage(testButtonDocument);

                // Margins and color shared by both buttons. The set is registered on the document
                // under buttonStyleKey below and linked by each button through AddLinkToStyles.
                QStyleSet buttonStyle = new QStyleSet();
                buttonStyle.SetStyle(QStyleKey.MarginBottom, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginRight, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginLeft, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginTop, 10f);
                buttonStyle.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFD3D3D3));              // Light Grey

                // A fresh key is made for this set. The document stores the set under it, and each
                // button refers to it by that key.
                QStyleKey buttonStyleKey = QStyle.NewKey();
                testButtonDocument.Style.SetStyle(buttonStyleKey, buttonStyle);

            
                QModelButton buttonModel = new QModelButton(testButtonPage);
                buttonModel.Text = "Tap to count!";
                buttonModel.Style.AddLinkToStyles(buttonStyleKey);
                // counter lives in the getter's frame but is captured by the click lambda, so it
                // keeps counting across clicks: the first click shows "Clicked 1 times", the
                // second "Clicked 2 times".
                int counter = 0;
                buttonModel.OnClick += () => { 
                    buttonModel.Text = $"Clicked {++counter} times"; 
                };
                testButtonPage.AddChild(buttonModel);

                QModelButton buttonModel2 = new QModelButton(testButtonPage);
                buttonModel2.Text = "t = 0s";
                buttonModel2.Style.AddLinkToStyles(buttonStyleKey);
                testButtonPage.AddChild(buttonModel2);

                // time is shared by two lambdas: the timer callback advances it and the second
                // button's click handler zeroes it.
                float time = 0.0F;

                // Fires every 500 ms and repeats. Each tick adds 0.5 s, so after three ticks the
                // button reads "t = 1.50 s".
                QTimer elapsedTimeTimer = new QTimer() { MillisecondsDueTime = 500, Recurring=true };
                elapsedTimeTimer.OnTimerExpired += () =>
                {
                    time += 0.5F;
                    buttonModel2.Text = $"t = {time:F2} s";
                };
                // Started while the page is being built, so each read of ButtonDynamic starts
                // another timer that updates its own button.
                elapsedTimeTimer.Start();

                // Resetting only zeroes the shared value. The label still shows the old time until
                // the next tick writes "t = 0.50 s".
                buttonModel2.OnClick += () => { time = 0.0F; };

                return testButtonPage;

            }
        }


        /// <summary>
        /// Returns an empty page and starts the library query as a side effect of reading the
        /// property.
        /// </summary>
        public static IQModelPage LibraryManagerTest
        {
            get
            {
                QModelDocument testButtonDocument = new QModelDocument("");
                testButtonDocument.Style.SetStyle(QStyleKey.FontSize, -18f);
                QModelPage pageObject = new QModelPage(testButtonDocument);
                // The returned Task is not awaited, so the page comes back at once while the
                // update, download and log output carry on.
                QueryLibrary();
                return pageObject;
            }
        }

        /// <summary>
        /// Logs the local and repository module lists, downloads the first repository module it
        /// sees, then refreshes again so the lists are logged after the download.
        /// </summary>
        private async static Task QueryLibrary()
        {


            // Subscribe to library events...
            QLearningModule documentToDownload = null;
            // The handlers are attached before UpdateDocumentsAsync is awaited, so they see the
            // update events that this call raises.
            QContext.LibraryManager.OnLocalDocumentsUpdated += (sender, e) =>
            {
                QLog.Write(typeof(QTestPage), "The local documents and their local Uris are:");
                // Lists each local module with the bundle URL recorded for it.
                foreach (var learningModule in QContext.LibraryManager.LocalModules)
                {
                    QLog.Write(typeof(QTestPage), learningModule.ID + " at Uri " + learningModule.BundleUrl);
                }
            };

            // Besides logging, this handler picks the download target. documentToDownload is
            // captured from the enclosing method and set only while still null, so the first
            // module enumerated from ModuleMap.Values is the one chosen.
            QContext.LibraryManager.OnRepositoryDocumentsUpdated += (sender, e) =>
            {
                QLog.Write(typeof(QTestPage), "The repository documents and their package Uris are:");
                int i = 0;
                foreach (var learningModule in QContext.LibraryManager.ModuleMap.Values)
                {
                    QLog.Write(typeof(QTestPage), learningModule.ID + " at Uri " + learningModule.BundleUrl);
                    if (documentToDownload is null) documentToDownload = learningModule;
                    i++;
                }
            };

            // Call UpdateAsync() (this will invoke the feed back events)
            await QContext.LibraryManager.UpdateDocumentsAsync();

            // Select a document to download...

            if (documentToDownload != null)
            {
                // Runs only when the repository handler picked a module. With an empty repository
                // nothing is downloaded and only the second refresh follows.
                QLog.Write(typeof(QTestPage), $"Download one document...");
                await QContext.LibraryManager.DownloadDocumentAsync(documentToDownload);
            }

            // The second refresh raises the update events again, so both handlers log their lists
            // once more after the download.
            await QContext.LibraryManager.UpdateDocumentsAsync();
        }

        /// <summary>
        /// Mixed test page: a button, an image, a slider, an orientation-switching stack layout, a
        /// table, a small block-diagram simulation with start and stop buttons, and formatted text
        /// whose font size follows a slider.
        /// </summary>
        public static IQModelPage Page1
        {
            get
            {
                // Base style that most sets on this page are built from: 10-unit margins, full
                // width, no clipping, and fixed foreground and background colors.
                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                // The key is registered on page.Style and linked from the page itself. The test
                // slider later links the same key.
                QStyleKey defaultSSKey = QStyle.NewKey();
                

                QModelDocument pageDocument = new QModelDocument("");
                pageDocument.Style.SetStyle(QStyleKey.FontSize, -18f);

                QModelPage page = new QModelPage(pageDocument);
                page.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                page.Style.AddLinkToStyles(defaultSSKey);

                // Created here but added to the page only after the button and image, so
                // construction order and AddChild order differ.
                QModelSlider testSliderModel = new QModelSlider(page);

                // whiteFont is built from defaultSS and changes only the foreground color. Its key
                // is registered on the page and later given a different set on the row layout.
                QStyleSet whiteFont = new QStyleSet(defaultSS);
                whiteFont.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFA500));
                QStyleKey whiteFontKey = QStyle.NewKey();
                page.Style.SetStyle<IQStyleSet>(whiteFontKey, whiteFont);



                // The button links whiteFont and then overrides width and alignment on its own
                // style, so half width and right alignment are set for this button alone.
                QModelButton testButtonModel = new QModelButton(page);
                testButtonModel.Text = "Click Me!";
                testButtonModel.Style.AddLinkToStyles(whiteFontKey);
                testButtonModel.Style.SetStyle(QStyleKey.WidthPercentage, 0.5F);
                testButtonModel.Style.SetStyle(QStyleKey.HorizontalAlignment, QHorizontalAlignment.Right);
                page.AddChild(testButtonModel);
                page.AddChild(testButtonModel);
                // This handler recolors the button directly on its own style. It is one of three
                // click handlers attached to testButtonModel, and they run in the order they were
                // attached.
                testButtonModel.OnClick += () =>
                {
                    Console.WriteLine("The button model was clicked!");
                    testButtonModel.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF008000));
                };

                // Test Image
                QModelImage testImageModel = new QModelImage(page)
                {
                    ImageSource = "Harmonic_drive_animation.gif",
                    AlternateText = "Alternate Text for Image",
                };

                // Half-width, left-aligned set built from defaultSS. It is registered and linked
                // on the image's own style rather than on the page.
                QStyleSet imgStyle = new QStyleSet(defaultSS);
                imgStyle.SetStyle(QStyleKey.HorizontalAlignment, QHorizontalAlignment.Left);
                imgStyle.SetStyle(QStyleKey.WidthPercentage, 0.5F);
                QStyleKey imgStyleKey = QStyle.NewKey();
                testImageModel.Style.SetStyle<IQStyleSet>(imgStyleKey, imgStyle);
                testImageModel.Style.AddLinkToStyles(imgStyleKey);
  
                page.AddChild(testImageModel);
                // Taps are only logged through QLog with the class's sender name.
                testImageModel.OnTap += () =>
                {
                    QLog.Write(senderName, "The image model was tapped!");
                };


                //Test Button
                testButtonModel.OnClick += () =>
                {
                    // Toggles between two sources. Any value other than "Icon.png", including the
                    // initial GIF, switches to "Icon.png", and the next click switches away from
                    // it again.
                    if (testImageModel.ImageSource == "Icon.png")
                    {
                        testImageModel.ImageSource = "Nonexistant.gif";
                    }
                    else
                    {
                        testImageModel.ImageSource = "Icon.png";
                    }
                };



                // Test Slider
                testSliderModel.Style.AddLinkToStyles(defaultSSKey);
                page.AddChild(testSliderModel);

                // Set the callback to use the slider value in the button text:
                testSliderModel.OnValueChanged += (value) =>
                {
                    // Each change of the slider value replaces the button text with that number.
                    testButtonModel.Text = $"{value}";
                };
                // The range is set after the value handler is attached, so any change notification
                // these assignments raise already rewrites the button text. The range ends as -1
                // to 0 with the value at 0.
                testSliderModel.MinValue = -1F;
                testSliderModel.Value = 0F;
                testSliderModel.MaxValue = 0F;

                // And set the callback to move the slider when clicking the button:
                testButtonModel.OnClick += () =>
                {
                    // Moves the slider to the middle of its range. With Min -1 and Max 0 it sets
                    // (0 + -1) / 2 = -0.5, which, if it raises OnValueChanged, becomes the button
                    // text.
                    testSliderModel.Value = (testSliderModel.MaxValue + testSliderModel.MinValue) / 2.0f;
                };


                // Horizontal row holding the two orientation buttons. b1 and b2 switch it between
                // Horizontal and Vertical.
                QModelStackLayout row = new QModelStackLayout(page);
                row.Orientation = QLayout.Orientation.Horizontal;

                // Margin-free, full-width set for the row, so the row adds no spacing of its own
                // around its buttons.
                QStyleSet noMarginStyle = new QStyleSet();
                noMarginStyle.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                noMarginStyle.SetStyle(QStyleKey.MarginBottom, 0.0F);
                noMarginStyle.SetStyle(QStyleKey.MarginLeft, 0.0F);
                noMarginStyle.SetStyle(QStyleKey.MarginRight, 0.0F);
                noMarginStyle.SetStyle(QStyleKey.MarginTop, 0.0F);
                noMarginStyle.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFD3D3D3));              // Light Grey

                QStyleKey noMarginKey = QStyle.NewKey();
                page.Style.SetStyle<IQStyleSet>(noMarginKey, noMarginStyle);
                row.Style.AddLinkToStyles(noMarginKey);

                // rowFont is built from whiteFont but stored on the row's style under the same
                // whiteFontKey. b1 and b2 link that key, while the page holds a different set
                // under it.
                QStyleSet rowFont = new QStyleSet(whiteFont);
                rowFont.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                row.Style.SetStyle<IQStyleSet>(whiteFontKey, rowFont);


                // b1 and b2 are created with the row as parent and added to it. Later they are
                // also added to table cells, so the same two button objects become children of
                // several containers.
                QModelButton b1 = new QModelButton(row);
                QModelButton b2 = new QModelButton(row);
                b1.Style.AddLinkToStyles(whiteFontKey);
                b2.Style.AddLinkToStyles(whiteFontKey);
                
                
                b1.Text = "Horizontal";
                b2.Text = "Vertical";
                row.AddChild(b1);
                row.AddChild(b2);

                // These handlers only set Orientation. More handlers are added to b1 and b2
                // further down to append to the formatted text, and all of them run on each click.
                b1.OnClick += () => { row.Orientation = QLayout.Orientation.Horizontal; };
                b2.OnClick += () => { row.Orientation = QLayout.Orientation.Vertical; };
                // Widths are set on each button after linking whiteFontKey: b1 gets half width and
                // b2 full width.
                b1.Style.SetStyle(QStyleKey.WidthPercentage, 0.5F);
                b2.Style.SetStyle(QStyleKey.WidthPercentage, 1.0F);

                page.AddChild(row);
   

                // Variant of defaultSS for the table, given width 0.9. The table links it through
                // defaultW2Key.
                QStyleSet defaultW2 = new QStyleSet(defaultSS);
                QStyleKey defaultW2Key = QStyle.NewKey();
                page.Style.SetStyle<IQStyleSet>(defaultW2Key, defaultW2);
                defaultW2.SetStyle(QStyleKey.WidthPercentage, 0.9f);

                // defW2Tail is built from defaultW2, goes back to full width with zero margins and
                // sets its own foreground color. Both table rows link it.
                QStyleSet defW2Tail = new QStyleSet(defaultW2);
                QStyleKey defaultW2TailKey = QStyle.NewKey();
                page.Style.SetStyle<IQStyleSet>(defaultW2TailKey, defW2Tail);
                defW2Tail.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                defW2Tail.SetStyle(QStyleKey.MarginBottom, 0.0f);
                defW2Tail.SetStyle(QStyleKey.MarginLeft, 0.0f);
                defW2Tail.SetStyle(QStyleKey.MarginRight, 0.0f);
                defW2Tail.SetStyle(QStyleKey.MarginTop, 0.0f);
                defW2Tail.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF00FFFF));

                QModelTable testTableModel = new QModelTable(page);
                testTableModel.Style.AddLinkToStyles(defaultW2Key);
                page.AddChild(testTableModel);
                // Three columns whose widths, 0.3 + 0.3 + 0.4, add up to 1.0.
                float[] columnWidths = new float[] { 0.3f, 0.3f, 0.4f };
                testTableModel.ColumnWidths = columnWidths;

                QStyleSet defaultHideBg = new QStyleSet(defaultSS);
                QStyleKey defaultHideBgKey = QStyle.NewKey();
                page.Style.SetStyle<IQStyleSet>(defaultHideBgKey, defaultHideBg);

            
                // Each row is added to the table and filled with one QModelTableData per cell.
                // Here the cells are created with the table as their parent and then added to the
                // row.
                QModelTableRow tableRow1 = new QModelTableRow(testTableModel, false);
                tableRow1.Style.AddLinkToStyles(defaultW2TailKey);
                testTableModel.AddChild(tableRow1);

                // cell12 and cell13 both receive b2, and the second row reuses b1 and b2 again.
                QModelTableData cell11 = new QModelTableData(testTableModel);
                cell11.AddChild(b1);
                QModelTableData cell12 = new QModelTableData(testTableModel);
                cell12.AddChild(b2);
                QModelTableData cell13 = new QModelTableData(testTableModel);
                cell13.AddChild(b2);
                tableRow1.AddChild(cell11);
                tableRow1.AddChild(cell12);
                tableRow1.AddChild(cell13);

                // The second row covers the same three columns with two cells: ColumnSpan 1 for
                // cell21 plus ColumnSpan 2 for cell22 gives 3.
                QModelTableRow tableRow2 = new QModelTableRow(testTableModel, false);
                tableRow2.Style.AddLinkToStyles(defaultW2TailKey);
                testTableModel.AddChild(tableRow2);
                QModelTableData cell21 = new QModelTableData(testTableModel);
                cell21.AddChild(b1);
                cell21.ColumnSpan = 1;
                QModelTableData cell22 = new QModelTableData(testTableModel);
                cell22.AddChild(b2);
                cell22.ColumnSpan = 2;
                tableRow2.AddChild(cell21);
                tableRow2.AddChild(cell22);



                // Add simulation.
                QModelSimulation testModel = new QModelSimulation(page, -1.0, 0.01);
                // The solver is made for testModel, and every block below is made for this solver.
                // The solver's 0.01 matches the value given to the simulation.
                QModelSolverODE1 solver = new QModelSolverODE1(testModel, 0.01);


                // Declare the Parameters
                QParameter parameterY = new QParameter(testModel);
                // refM, parameterY and parameterX receive block outputs through
                // AssignOutputParameter further down: the reference sum, the plant and the
                // observer respectively.
                QParameter parameterX = new QParameter(testModel);
                QParameter refM = new QParameter(testModel);


                // Declare the State-Space Matrices
                double[,] ACPA = new double[2, 2]{ { 0.0, -1.0  },
                                                   { 20.0, -12.0, }};
                // The matrices follow the usual x' = Ax + Bu, y = Cx + Du form that SetABCD takes.
                // A is 2x2, so there are two states. B has two columns, so there are two inputs. C
                // and D each have one row, so there is one output.
                double[,] BCPA = new double[2, 2] { { 1.0, 0.0 },
                                                   { 0.0, 1.0 } };
                double[,] CCPA = new double[1, 2] { { -1.0, 0.0 } };
                double[,] DCPA = new double[1, 2] { { 0.0, 0.0 } };


                // Define the Signal Generator System
                QModelSystemSignalGenerator sineGenerator = new QModelSystemSignalGenerator(solver, QWaveformType.Sine, 0.2, 0.5, 0.0, 0.0);
            
                
                // Define the Constant System
                QModelSystemConstant stepReference = new QModelSystemConstant(solver, 0.5);

                // Define the Sum with Control Reference
                QModelSystemSum stepSum = new QModelSystemSum(solver, 1);


                // Assign Parameters
                stepSum.AssignOutputParameter(refM,0,0);

                // Define the State-Space System
                QModelSystemStateSpace stateSpaceSystem = new QModelSystemStateSpace(solver);
                // The plant's matrices are set before its inputs are wired and its output is
                // assigned.
                stateSpaceSystem.SetABCD(ACPA, BCPA, CCPA, DCPA);


                // Declare the Pitch Gains.
                QModelSystemGain Kpc = new QModelSystemGain(solver, -11.0);
                QModelSystemGain Kpa = new QModelSystemGain(solver, 20.0);

                // Declare the State-Feedback Gain Values.
                QModelSystemGain k1 = new QModelSystemGain(solver, -132.0);


                // Declare the Summation for T1
                QModelSystemSum controlSum = new QModelSystemSum(solver, 1);


                // Set the Input Systems.
                stepSum.SetInputSystem(sineGenerator);
                // stepSum gets two input systems, the sine generator and the 0.5 constant. Its
                // output goes to refM and feeds every gain and the observer.
                stepSum.SetInputSystem(stepReference);

                // Kpc, Kpa and k1 all read the same reference signal from stepSum.
                Kpc.SetInputSystem(stepSum);
                Kpa.SetInputSystem(stepSum);
                k1.SetInputSystem(stepSum);


                // controlSum combines the outputs of the Kpa and k1 gains.
                controlSum.SetInputSystem(Kpa);
                controlSum.SetInputSystem(k1);

                // The plant gets two input systems, Kpc and controlSum, matching the two columns
                // of BCPA and DCPA.
                stateSpaceSystem.SetInputSystem(Kpc);
                stateSpaceSystem.SetInputSystem(controlSum);

                // Assign Array Output & Parameters
                stateSpaceSystem.AssignOutputParameter(parameterY, 0, 0);

              
                // Setup the Observer Pendulum State-Space System.
                double[,] AOPA = new double[2, 2]{ { 0.0, -1.0  },
                                                   { 20.0, -12.0, }};
                // The observer uses the same A and C as the plant but a one-column B and a 1x1 D,
                // so it takes a single input, which is stepSum.
                double[,] BOPA = new double[2, 1] { { 0.0 },
                                                   { 1.0 } };
                double[,] COPA = new double[1, 2] { { -1.0, 0.0 } };
                double[,] DOPA = new double[1, 1] { { 0.0 } };

                // Define the State-Space System
                QModelSystemStateSpace observerSystem = new QModelSystemStateSpace(solver);
                observerSystem.SetABCD(AOPA, BOPA, COPA, DOPA);

                // Set the Input
                observerSystem.SetInputSystem(stepSum);


                // Assign Array Output & Parameters
                observerSystem.AssignOutputParameter(parameterX, 0, 0);
                // Add simulation output text
                QModelText testText = new QModelText(page);
                // Shows a waiting message before the run. It is rewritten on every simulation
                // update and by the two control buttons.
                testText.Style.SetStyle(QStyleKey.WidthPercentage, 0.9f);
                testText.Text = "Waiting for simulation to start...";
                page.AddChild(testText);

                // Each update writes the simulation time and output (0, 0) of stepSum and of the
                // plant, each with two decimals, for example "[1.25] Ref = 0.50, Angle = 0.12".
                testModel.OnUpdate += (simulationTime) =>
                {
                    testText.Text = $"[{simulationTime:F2}] Ref = {stepSum.OutputAt(0, 0):F2}, Angle = {stateSpaceSystem.OutputAt(0, 0):F2}";

                };

                //Add simulation
                page.AddChild(testModel);

                // Zero-margin, full-width horizontal row for the two simulation control buttons,
                // each set to half width.
                QModelStackLayout simLayout = new QModelStackLayout(page);
                simLayout.Orientation = QLayout.Orientation.Horizontal;
                simLayout.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                simLayout.Style.SetStyle(QStyleKey.MarginRight, 0.0f);
                simLayout.Style.SetStyle(QStyleKey.MarginTop, 0.0f);
                simLayout.Style.SetStyle(QStyleKey.MarginLeft, 0.0f);
                simLayout.Style.SetStyle(QStyleKey.MarginBottom, 0.0f);
                page.AddChild(simLayout);


                // Add controls for simulation...
                QModelButton startStop = new QModelButton(simLayout);
                startStop.Text = "Start/Pause sim";
                startStop.Style.SetStyle(QStyleKey.WidthPercentage, 0.5f);
                simLayout.AddChild(startStop);
                // One button cycles the simulation: Stopped starts it, Paused resumes it with
                // Play, and Running pauses it. Any other state is left unchanged.
                startStop.OnClick += () => {
                    if (testModel.State == QControlState.Stopped)
                    {
                        testModel.Start();
                    }
                    else if (testModel.State == QControlState.Paused)
                    {
                        testModel.Play();
                    }
                    else if (testModel.State == QControlState.Running)
                    {
                        testModel.Pause();
                        // After pausing, the text is rebuilt from testModel.Time and the current
                        // outputs, so it shows the values at the moment of the pause.
                        testText.Text =$"[{testModel.Time:F2}] Ref = {stepSum.OutputAt(0, 0):F2}, Angle = {stateSpaceSystem.OutputAt(0, 0):F2}";
                    }
                };

                QModelButton reset = new QModelButton(simLayout);
                reset.Style.SetStyle(QStyleKey.WidthPercentage, 0.5f);
                reset.Text = "Stop sim";
                simLayout.AddChild(reset);
                reset.OnClick += () => {
                    // After stopping, the text shows the time and outputs the simulation reports
                    // at that point.
                    testModel.Stop();
                    testText.Text = $"[{testModel.Time:F2}] Ref = {stepSum.OutputAt(0, 0):F2}, Angle = {stateSpaceSystem.OutputAt(0, 0):F2}";
                };

                // Formatted text that grows with each layout button click.
                QModelText text = new QModelText(page);
                // The text uses inline markup tags. The string is kept in a captured variable so
                // the b1 and b2 handlers can append to it and reassign the whole text.
                string originalFormattedText = "A <image src=\"eqn_1b4ccd98877b4e34b2469066224e79f5.png\" scale=\"0.0175\" baseline=\"0.25\"/>" +
                                                " <b>Bold</b> and <i>Italic</i> Text, with a very very very very very very very very  very long tail.";
                text.FormattedText = originalFormattedText;

                QStyleSet textStyleSet = new QStyleSet(defaultSS);
                textStyleSet.SetStyle(QStyleKey.ClipToBounds, false);
                QStyleKey textStyleKey = QStyle.NewKey();
                text.Style.SetStyle<IQStyleSet>(textStyleKey, textStyleSet);
                text.Style.AddLinkToStyles(textStyleKey);
                page.AddChild(text);

                // Each b1 click appends the button's text in underline tags. After two clicks the
                // text ends with " <underline>Horizontal</underline>
                // <underline>Horizontal</underline>".
                b1.OnClick += () =>
                {
                    originalFormattedText = originalFormattedText + " <underline>" + b1.Text + "</underline>";
                    text.FormattedText = originalFormattedText;
                };
                b2.OnClick += () =>
                {
                    // Each b2 click appends the button's text inside a scale tag with factor 2, so
                    // the text grows the same way.
                    originalFormattedText = originalFormattedText + " <scale factor=\"2\">" + b2.Text + "</scale>";
                    text.FormattedText = originalFormattedText;
                };

                // Font-size slider from 0.5 to 5 that starts at 1. MaxValue is assigned before
                // MinValue and Value here.
                QModelSlider fontScaleSlider = new QModelSlider(page);
                fontScaleSlider.MaxValue = 5F;
                fontScaleSlider.MinValue = 0.5f;
                fontScaleSlider.Value = 1.0f;
                fontScaleSlider.OnValueChanged += (value) =>
                {
                    // The handler writes FontSize into textStyleSet, the set registered and linked
                    // on the text's style, rather than into text.Style itself.
                    textStyleSet.SetStyle(QStyleKey.FontSize, value);
                };
                page.AddChild(fontScaleSlider);

                return page;

            }
        }


        /// <summary>
        /// Page with a text and a button that fills the text with the device's orientation and
        /// screen size.
        /// </summary>
        public static IQModelPage Page3
        {
            get
            {
                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                QStyleKey defaultSSKey = QStyle.NewKey();

                QModelPage pageObject = new QModelPage(new QModelDocument(""));
                pageObject.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                pageObject.Style.AddLinkToStyles(defaultSSKey);

                QModelText deviceInfo = new QModelText(pageObject);
                deviceInfo.Text = "Device info...";
                pageObject.AddChild(deviceInfo);

                QModelButton testButton1 = new QModelButton(pageObject);
                testButton1.Text = "Update device info";
                testButton1.OnClick += () =>
                {
                    // Values are read from QContext.Device at click time, so each click shows the
                    // current state. The newline puts the screen size on a second line.
                    deviceInfo.Text = $"Orientation: {QContext.Device.CurrentOrientation}\nScreen size: {QContext.Device.ScreenSize}";
                };
                pageObject.AddChild(testButton1);

                return pageObject;
            }
        }

        /// <summary>
        /// Benchmark page: a single button times several ways of reading the same XML resource and
        /// writes each result into its own label.
        /// </summary>
        public static IQModelPage PerformanceTest
        {
            get
            {
                // Services come from the container. Each as cast gives null if the resolved object
                // does not implement the requested interface.
                var readerFactory = QContext.Container.Resolve(typeof(IQXmlReaderFactory)) as IQXmlReaderFactory;
                var resolver = QContext.Container.Resolve(typeof(IQUriResolver)) as IQUriResolver;
                var scriptFactory = QContext.Container.Resolve(typeof(IQScriptFactory)) as IQScriptFactory;
                IQUriResolver uriResolver = QContext.Container.Resolve(typeof(IQUriResolver)) as IQUriResolver;

                // Two XML resources. autoUrl is read only by the second full parser run.
                var url = new Uri("resource:///Cyvator/qdex/Play/iOS/TestPage/XML/Bible.xml");
                var autoUrl = new Uri("resource:///Cyvator/qdex/Play/iOS/TestPage/XML/BibleAuto.xml");
                // One timer object is reused. Each measurement is Tic, the work, Toc, and then
                // GetComputationTimeMS before the next Tic.
                var timer = new QComputationTime();

                QModelPage testPage = new QModelPage(new QModelDocument(""));
                QModelText textDisplay = new QModelText(testPage);
                textDisplay.Text = "Press the button to parse a large document.";
                QModelText notice = new QModelText(testPage);
                QModelText parsing = new QModelText(testPage);
                QModelText mono = new QModelText(testPage);
                QModelText pcl = new QModelText(testPage);
                QModelText pclParser = new QModelText(testPage);
                QModelText pclAutoParser = new QModelText(testPage);
                QModelText pclSaxParser = new QModelText(testPage);
                QModelText saxParser = new QModelText(testPage);
                QModelText reading = new QModelText(testPage);
                QModelText deserializing = new QModelText(testPage);

                QModelButton parseButton = new QModelButton(testPage);
                parseButton.Text = "Parse";
                // All measurements run one after another inside this click handler.
                parseButton.OnClick += () =>
                {
                    notice.Text = "Parsing...please wait";

                    // The schema is registered on every click, and the returned id is passed to
                    // readerFactory.Create for the validating read.
                    int schemaId = readerFactory.RegisterSchema("resource://qdex.Core/Cyvator.qdex.Core.Parser.Resources.QDocument.xsd");

                    // Time VB.NET XmlReader
                    timer.Tic();
                    // Each measurement opens a new stream from the resolver, because the previous
                    // stream is disposed at the end of its using block.
                    using (var stream = resolver.GetStream(url))
                    {
                        var reader = readerFactory.Create(stream, schemaId);
                        // The empty loop body pulls every node through to the end. Only the time
                        // taken is kept.
                        while (reader.Read())
                            ;
                    }
                    timer.Toc();
                    parsing.Text = $"Validating XML: {timer.GetComputationTimeMS()} ms";

                    timer.Tic();
                    using (var stream = resolver.GetStream(url))
                    {
                        // Reads the same file with System.Xml.XmlReader and no schema, as a point
                        // of comparison with the validating reader.
                        System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream);
                        while (reader.Read())
                            ;
                    }
                    timer.Toc();
                    mono.Text = $"Mono XML: {timer.GetComputationTimeMS()} ms";

                    timer.Tic();
                    using (var stream = resolver.GetStream(url))
                    {
                        QDocumentParser parser = new QDocumentParser(uriResolver, scriptFactory);
                        // ParseTest is timed separately from the two full Parse runs below.
                        parser.ParseTest(stream);
                    }
                    timer.Toc();
                    pcl.Text = $"PCL XML: {timer.GetComputationTimeMS()} ms";

                    // The two full parses are wrapped so that a parse error shows its message in
                    // that run's label and the remaining measurements still run.
                    try
                    {
                        timer.Tic();
                        using (var stream = resolver.GetStream(url))
                        {
                            QDocumentParser parser = new QDocumentParser(resolver, scriptFactory);
                            parser.Parse(stream);
                        }
                        timer.Toc();
                        pclParser.Text = $"PCL Parser (Bible): {timer.GetComputationTimeMS()} ms";
                    }
                    catch (Exception ex)
                    {
                        pclParser.Text = ex.Message;
                    }

                    try
                    {
                        timer.Tic();
                        using (var stream = resolver.GetStream(autoUrl))
                        {
                            QDocumentParser parser = new QDocumentParser(resolver, scriptFactory);
                            parser.Parse(stream);
                        }
                        timer.Toc();
                        pclAutoParser.Text = $"PCL Parser (BibleAuto): {timer.GetComputationTimeMS()} ms";
                    }
                    catch (Exception ex)
                    {
                        pclAutoParser.Text = ex.Message;
                    }


                    // count records how many Read calls returned data and later sizes the block
                    // list.
                    int count = 0;


                    timer.Tic();
                    byte[] buffer = new byte[128];
                    using (var stream = resolver.GetStream(url))
                    {
                        // Stream.Read may return fewer bytes than requested, so count is the
                        // number of non-empty reads, not simply the file size divided by 128.
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                        {
                            count++;
                        }
                    }
                    timer.Toc();
                    reading.Text = $"Binary: {timer.GetComputationTimeMS()} ms";


                    // The second pass copies the buffer after each read. Clone gives each block
                    // its own 128-byte array, since buffer itself is overwritten by the next read.
                    List<byte[]> blocks = new List<byte[]>(count);
                    using (var stream = resolver.GetStream(url))
                    {
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                        {
                            blocks.Add((byte[])buffer.Clone());
                        }
                    }

                    // Writes a block count, then a length prefix before each block, because
                    // BinaryWriter.Write(byte[]) writes only the bytes. With n blocks of 128 bytes
                    // the file is 4 + n * 132 bytes, for example 1060 bytes for 8 blocks.
                    using (var outputStream = new System.IO.FileStream("/tmp/x.bin", System.IO.FileMode.Create))
                    using (var writer = new System.IO.BinaryWriter(outputStream))
                    {
                        writer.Write(blocks.Count);
                        foreach (var block in blocks)
                        {
                            writer.Write(block.Length);
                            writer.Write(block);
                        }
                    }

                    // Only this read-back is timed, not the write above.
                    timer.Tic();
                    using (var inputStream = new System.IO.FileStream("/tmp/x.bin", System.IO.FileMode.Open))
                    using (var binaryReader = new System.IO.BinaryReader(inputStream))
                    {
                        int blockCount = binaryReader.ReadInt32();
                        List<byte[]> restored = new List<byte[]>(blockCount);
                        for (int n = 0; n < blockCount; n++)
                        {
                            // The inner ReadInt32 runs first and reads the length prefix.
                            // ReadBytes then reads that many bytes, mirroring the writer's
                            // length-then-bytes order.
                            restored.Add(binaryReader.ReadBytes(binaryReader.ReadInt32()));
                        }
                    }
                    timer.Toc();

                    deserializing.Text = $"Deserialized: {timer.GetComputationTimeMS()} ms";




                    // Set last, after every measurement label has been written.
                    notice.Text = "Done";
                };

                // The labels were created earlier but are added here, after the button.
                testPage.AddChild(textDisplay);
                testPage.AddChild(parseButton);
                testPage.AddChild(notice);
                testPage.AddChild(parsing);
                testPage.AddChild(mono);
                testPage.AddChild(pcl);
                testPage.AddChild(pclParser);
                testPage.AddChild(pclAutoParser);
                testPage.AddChild(pclSaxParser);
                testPage.AddChild(reading);
                testPage.AddChild(deserializing);
                testPage.AddChild(saxParser);

                return testPage;
            }
        }

        /// <summary>
        /// Returns an empty page and starts the repository query without awaiting it.
        /// </summary>
        public static IQModelPage RepositoryClientTest
        {
            get
            {
                QModelDocument testButtonDocument = new QModelDocument("");
                testButtonDocument.Style.SetStyle(QStyleKey.FontSize, -18f);
                QModelPage pageObject = new QModelPage(testButtonDocument);
                QueryRepository();
                return pageObject;
            }
        }

        // Log all the documents available on the repository and download each of them.

        private async static Task QueryRepository()
        {
            // Documents are downloaded one at a time, in the order the response lists them,
            // because each DownloadDocumentAsync is awaited before the next loop pass.
            var repoClient = QContext.Container.Resolve(typeof(IQRepositoryClient)) as IQRepositoryClient;
            var documentsResponse = await repoClient.GetAllDocumentsAsync();

            QLog.Write(typeof(QTestPage), "The existing documents on the repository and their downloaded local paths are:");
            // documentsResponse.Value holds the document list. Each entry is logged with its ID
            // and bundle URL before its download starts.
            foreach (var doc in documentsResponse.Value)
            {
                QLog.Write(typeof(QTestPage), doc.ID + " at URL " + doc.BundleUrl);
                var downloadedDoc = await repoClient.DownloadDocumentAsync(doc.ID);
                // The awaited download result is logged as the local path.
                QLog.Write(typeof(QTestPage), "Downloaded locally to path " + downloadedDoc);
            }
        }

        /// <summary>
        /// Simulation page whose reference comes from a slider and whose plant output drives a
        /// second slider. The simulation is started while the page is built.
        /// </summary>
        public static IQModelPage SimulationSliders
        {
            get
            {

                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F, false);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                QStyleKey defaultSSKey = QStyle.NewKey();


                // The document's style repeats the margins and width, so they are set at document
                // level as well as in defaultSS.
                QModelDocument docModel = new QModelDocument("");
                docModel.Style.SetStyle(QStyleKey.MarginBottom, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginRight, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginLeft, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginTop, 10f);
                docModel.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                docModel.Style.SetStyle(QStyleKey.FontSize, -18f, false);

                QModelPage pageObject = new QModelPage(docModel);
                
                pageObject.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                pageObject.Style.AddLinkToStyles(defaultSSKey);

                // Time 10s In with 10 ms stride...
                QModelSimulation testModel = new QModelSimulation(pageObject, -1.0, 0.010);
                // The solver's 0.010 matches the value given to the simulation.
                QModelSolverODE1 solver = new QModelSolverODE1(testModel, 0.010);


                // Setup the Observer Pendulum State-Space System.
                double[,] AOPADA = new double[2, 2] { { 0.0, -1.0  },
                                                      { 20.0, -12.0, }};
                // Same plant matrices as in Page1: two states, two inputs and one output.
                double[,] BOPADA = new double[2, 2] { { 1.0, 0.0 },
                                                      { 0.0, 1.0 } };
                double[,] COPADA = new double[1, 2] { { -1.0, 0.0 } };
                double[,] DOPADA = new double[1, 2] { { 0.0, 0.0 } };

                #region System Model

                // step1Sum has the single constant reference as its input. controlSum is created
                // with 2, and its inputs 0 and 1 are set separately below.
                QModelSystemSum step1Sum = new QModelSystemSum(solver, 1);

                // Define the Constant System
                QModelSystemConstant constantReference = new QModelSystemConstant(solver, 1.0);


                // Define the State-Space System
                QModelSystemStateSpace boringAngleSys = new QModelSystemStateSpace(solver);
                boringAngleSys.SetABCD(AOPADA, BOPADA, COPADA, DOPADA);


                // Declare the State-Feedback Gain Values.
                QModelSystemGain k1 = new QModelSystemGain(solver, -11.0);
                QModelSystemGain Kpa = new QModelSystemGain(solver, 20.0);
                QModelSystemGain K1 = new QModelSystemGain(solver, -132.0);
                QModelSystemSum controlSum = new QModelSystemSum(solver, 2);


                step1Sum.SetInputSystem(constantReference);

                // Each gain's input 0 is wired to output 0 of step1Sum, so k1, Kpa and K1 all see
                // the reference.
                k1.SetInputSignals(0, step1Sum, 0);
                Kpa.SetInputSignals(0, step1Sum, 0);
                K1.SetInputSignals(0, step1Sum, 0);

                // controlSum input 0 takes Kpa and input 1 takes K1.
                controlSum.SetInputSignals(0, Kpa, 0);
                controlSum.SetInputSignals(1, K1, 0);

                // The two calls differ in their second index, 0 for k1 and 1 for controlSum,
                // matching the two columns of BOPADA and DOPADA.
                boringAngleSys.SetInputSignal(0, 0, k1, 0, 0);
                boringAngleSys.SetInputSignal(0, 1, controlSum, 0, 0);

                #endregion

                // Add simulation output text
                QModelText testText = new QModelText(pageObject);
                testText.Style.SetStyle(QStyleKey.WidthPercentage, 0.9f);
                testText.Text = "Waiting for simulation to start...";
                pageObject.AddChild(testText);

                // The simulation model is added to the page between the status text and the
                // reference controls.
                pageObject.AddChild(testModel);
                QModelText refLabel = new QModelText(pageObject);
                refLabel.Text = "Reference:";
                pageObject.AddChild(refLabel);

                QModelStackLayout row0Layout = new QModelStackLayout(pageObject);
                row0Layout.Orientation = QLayout.Orientation.Horizontal;
                row0Layout.Style.SetStyle(QStyleKey.MarginLeft, 0.0f);
                row0Layout.Style.SetStyle(QStyleKey.MarginRight, 0.0f);
                row0Layout.Style.SetStyle(QStyleKey.MarginBottom, 0.0f);
                row0Layout.Style.SetStyle(QStyleKey.MarginTop, 0.0f);
                pageObject.AddChild(row0Layout);


                // The reference slider spans 0 to 10 and starts at 1.0, the same value given to
                // constantReference, so the label and the model agree before the slider is moved.
                QModelSlider refButtonModel = new QModelSlider(row0Layout);
                refButtonModel.Style.SetStyle(QStyleKey.WidthPercentage, 0.8f);
       
                refButtonModel.MaxValue = 10F;
                refButtonModel.MinValue = 0.0f;
                refButtonModel.Value = 1.0f;
                
                QModelText refValue = new QModelText(row0Layout);
                // Filled from the slider's current value, giving "1.00".
                refValue.Text = $"{refButtonModel.Value:F2}";
                refValue.Style.SetStyle(QStyleKey.WidthPercentage, 0.2F);
                refValue.Style.SetStyle(QStyleKey.MarginLeft, 0.0F);
                refValue.Style.SetStyle(QStyleKey.MarginTop, 0.0F);



                // Moving the slider updates the label and replaces constantReference.Value with a
                // one-element array holding the new value. A value of 2.5 shows "2.50".
                refButtonModel.OnValueChanged += (value) =>
                {
                    refValue.Text = $"{value:F2}";
                    constantReference.Value = new double[] { value };
                };


                row0Layout.AddChild(refButtonModel);
                row0Layout.AddChild(refValue);


                QModelText outLabel = new QModelText(pageObject);
                outLabel.Text = "Output:";
                pageObject.AddChild(outLabel);

                QModelStackLayout row1Layout = new QModelStackLayout(pageObject);
                row1Layout.Orientation = QLayout.Orientation.Horizontal;
                row1Layout.Style.SetStyle(QStyleKey.MarginLeft, 0.0f);
                row1Layout.Style.SetStyle(QStyleKey.MarginRight, 0.0f);
                row1Layout.Style.SetStyle(QStyleKey.MarginBottom, 0.0f);
                row1Layout.Style.SetStyle(QStyleKey.MarginTop, 0.0f);
                pageObject.AddChild(row1Layout);


                // The output slider only displays data: OnUpdate sets its value from the plant,
                // and its own handler mirrors that value into outValue.
                QModelSlider outSlider = new QModelSlider(row1Layout);
                outSlider.Style.SetStyle(QStyleKey.WidthPercentage, 0.8f);

                outSlider.MaxValue = 10F;
                outSlider.MinValue = 0.0f;
                outSlider.Value = 0.0f;

                QModelText outValue = new QModelText(row1Layout);
                outValue.Text = $"{outSlider.Value:F2}";
                outValue.Style.SetStyle(QStyleKey.WidthPercentage, 0.2F);
                outValue.Style.SetStyle(QStyleKey.MarginLeft, 0.0F);
                outValue.Style.SetStyle(QStyleKey.MarginTop, 0.0F);

                outSlider.OnValueChanged += (value) =>
                {
                    outValue.Text = $"{value:F2}";
                };

                row1Layout.AddChild(outSlider);
                row1Layout.AddChild(outValue);


                testModel.OnUpdate += (simulationTime) =>
                {
                    // Each update copies output (0, 0) of the plant, cast from double to float,
                    // into the output slider. It shows the time with three decimals, such as
                    // "Simulation time = 1.250 seconds.".
                    outSlider.Value = (float)boringAngleSys.OutputAt(0, 0);
                    testText.Text = $"Simulation time = {simulationTime:F3} seconds.";
                
                };

               
                // Starting here means the simulation runs from the moment the page is built,
                // before the getter returns it.
                testModel.Start();

                
  
                return pageObject;

            }
        }

        /// <summary>
        /// Two tables: a two-column table with colors set per row, cell and text and long wrapping
        /// text, and a 2x3 grid whose cells a timer highlights in turn.
        /// </summary>
        public static IQModelPage TableTest
        {
            get
            {
                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                QStyleKey defaultSSKey = QStyle.NewKey();


                QModelDocument docModel = new QModelDocument("");
                docModel.Style.SetStyle(QStyleKey.MarginBottom, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginRight, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginLeft, 10f);
                docModel.Style.SetStyle(QStyleKey.MarginTop, 10f);
                docModel.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                docModel.Style.SetStyle(QStyleKey.FontSize, -18f);

                QModelPage pageObject = new QModelPage(docModel);

                pageObject.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                pageObject.Style.AddLinkToStyles(defaultSSKey);



                // Foreground colors are set separately at table, row, cell and text level, so each
                // level carries its own value.
                QModelTable testTableModel = new QModelTable(pageObject);
                testTableModel.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFF0000));

                pageObject.AddChild(testTableModel);
                testTableModel.Style.SetStyle(QStyleKey.WidthPercentage, 0.8f);
                testTableModel.GridLines = true;
                // Column widths 0.25 + 0.75 = 1.0, and the long text goes in the wider second
                // column.
                float[] columnWidths = new float[] { 0.25f, 0.75f };
                testTableModel.ColumnWidths = columnWidths;

                QModelTableRow tableRow1 = new QModelTableRow(testTableModel, false);
                tableRow1.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF0000FF));

                testTableModel.AddChild(tableRow1);

                // Cells here are created with the row as parent, whereas Page1 passes the table.
                QModelTableData cell11 = new QModelTableData(tableRow1);
                cell11.Style.SetStyle(QStyleKey.ForegroundColor, (QColor)0);

                QModelTableData cell12 = new QModelTableData(tableRow1);
                cell12.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF00FFFF));
              
                
                tableRow1.AddChild(cell11);
                tableRow1.AddChild(cell12);

                QModelText testText11 = new QModelText(cell11);
                testText11.Text = "Short";
                testText11.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFA52A2A));
               
                cell11.AddChild(testText11);
               
                QModelText testText12 = new QModelText(cell12);
                testText12.Text = "Really really really long text that goes on and on.";
                testText12.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFF00FF));                
                cell12.AddChild(testText12);


                QModelTableRow tableRow2 = new QModelTableRow(testTableModel, false);
                tableRow2.Style.SetStyle(QStyleKey.ForegroundColor, (QColor)0);
                testTableModel.AddChild(tableRow2);

                QModelTableData cell21 = new QModelTableData(tableRow2);
                cell21.Style.SetStyle(QStyleKey.ForegroundColor, (QColor)0);
                QModelTableData cell22 = new QModelTableData(tableRow2);
                cell22.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFA500));
                tableRow2.AddChild(cell21);
                tableRow2.AddChild(cell22);

                QModelText testText21 = new QModelText(cell21);
                testText21.Text = "Lorem ipsum";
                testText21.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF808080));



                cell21.AddChild(testText21);

                QModelText testText22 = new QModelText(cell22);
                testText22.Text = "dolor sit amet, consectetur adipiscing elit. Nulla pretium porta lacus vel accumsan.";
                testText22.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF008000));
                cell22.AddChild(testText22);


                // Text placed between the two tables, at full width with its own foreground color.
                QModelText info = new QModelText(pageObject);

                info.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                info.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFF0000));

                info.Text = "Hello Codex, let's play a game.";
                pageObject.AddChild(info);


                QModelTable table = new QModelTable(pageObject);
                pageObject.AddChild(table);
                table.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                table.GridLines = true;
                // Three columns, one half and two quarters: 0.5 + 0.25 + 0.25 = 1.0.
                table.ColumnWidths = new float[] { 0.5f, 0.25f, 0.25f };


                QModelTableRow row1 = new QModelTableRow(table, false);
                // Only row1 has its margins zeroed; row2 is added without any style settings.
                row1.Style.SetStyle(QStyleKey.MarginBottom, 0.0f);
                row1.Style.SetStyle(QStyleKey.MarginLeft, 0.0f);
                row1.Style.SetStyle(QStyleKey.MarginTop, 0.0f);
                row1.Style.SetStyle(QStyleKey.MarginRight, 0.0f);

                

                
                table.AddChild(row1);

                QModelTableRow row2 = new QModelTableRow(table, false);
                table.AddChild(row2);





                // The single text object foo is added to all six cells, so every cell holds the
                // same child.
                QModelText foo = new QModelText(table);
                foo.Text = "foo";
                foo.Style.SetStyle(QStyleKey.ForegroundColor, (QColor)0);

                QModelTableData cellr1_1 = new QModelTableData(row1);
                cellr1_1.AddChild(foo);
                row1.AddChild(cellr1_1);


                QModelTableData cellr1_2 = new QModelTableData(row1);
                cellr1_2.AddChild(foo);
                row1.AddChild(cellr1_2);

                QModelTableData cellr1_3 = new QModelTableData(row1);
                cellr1_3.AddChild(foo);
                row1.AddChild(cellr1_3);


                QModelTableData cellr2_1 = new QModelTableData(row2);
                cellr2_1.AddChild(foo);
                row2.AddChild(cellr2_1);


                QModelTableData cellr2_2 = new QModelTableData(row2);
                cellr2_2.AddChild(foo);
                row2.AddChild(cellr2_2);

                QModelTableData cellr2_3 = new QModelTableData(row2);
                cellr2_3.AddChild(foo);
                row2.AddChild(cellr2_3);


                // cellList fixes the highlight order: row 1 left to right, then row 2 left to
                // right.
                List<QModelTableData> cellList = new List<QModelTableData>();
                cellList.Add(cellr1_1);
                cellList.Add(cellr1_2);
                cellList.Add(cellr1_3);
                cellList.Add(cellr2_1);
                cellList.Add(cellr2_2);
                cellList.Add(cellr2_3);

                // Ticks every 1000 ms and repeats, with WaitForCallbackCompletion set to true.
                QTimer highlightTimer = new QTimer();
                QModelTableData prev = cellr1_1;
                highlightTimer.MillisecondsDueTime = 1000;
                highlightTimer.Recurring = true;
                highlightTimer.WaitForCallbackCompletion = true;
                // index starts at -1 and prev at cellr1_1, so the first tick clears cellr1_1 and
                // then highlights it again at index 0.
                int index = -1;
                highlightTimer.OnTimerExpired += () =>
                {
                    // The previous cell's foreground is reset before the next cell is set, so only
                    // one cell at a time carries the highlight color.
                    prev.Style.SetStyle(QStyleKey.ForegroundColor, (QColor)0);
                    // Wraps after the last cell: on the seventh tick ++index gives 6, which is not
                    // below the 6 cells, so index returns to 0 and cellr1_1 is highlighted again.
                    if (++index >= cellList.Count) index = 0;
                    prev = cellList[index];
                    prev.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFF00));
                };
                // Started inside the getter, so the highlighting runs from page creation.
                highlightTimer.Start();
                return pageObject;
            }
        }


        /// <summary>
        /// Page with a formatted text, a font-size slider for it, and two editable inputs. Only the
        /// first input rewrites the text.
        /// </summary>
        public static IQModelPage TextInputTest
        {
            get
            {
                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                QStyleKey defaultSSKey = QStyle.NewKey();


                QModelDocument docModel = new QModelDocument("");
                docModel.Style.SetStyle(QStyleKey.FontSize, -18f);

                QModelPage pageObject = new QModelPage(docModel);

                pageObject.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                pageObject.Style.AddLinkToStyles(defaultSSKey);


                // text starts with no content and is filled only when the first input changes.
                QModelText text = new QModelText(pageObject);
                QStyleSet textStyleSet = new QStyleSet(defaultSS);
                textStyleSet.SetStyle(QStyleKey.ClipToBounds, false);
                // Starts at font size -30. The slider below then writes values between 0.5 and 5
                // into this same set.
                textStyleSet.SetStyle(QStyleKey.FontSize, -30f);
                QStyleKey modelTextStyleKey = QStyle.NewKey();
                text.Style.SetStyle<IQStyleSet>(modelTextStyleKey, textStyleSet);
                text.Style.AddLinkToStyles(modelTextStyleKey);
                pageObject.AddChild(text);

                QModelSlider slider = new QModelSlider(pageObject);
                slider.Style.AddLinkToStyles(defaultSSKey);
                slider.MaxValue = 5F;
                slider.MinValue = 0.5f;
                slider.Value = 1.0f;
                pageObject.AddChild(slider);


                // Writes into textStyleSet, the set linked on text, rather than into the slider's
                // or the page's style.
                slider.OnValueChanged += (value) =>
                {
                    textStyleSet.SetStyle(QStyleKey.FontSize, value);
                };
 

                // Both inputs are constructed with true, and their style sets also mark them
                // Editable and Selectable.
                QModelTextInput input = new QModelTextInput(pageObject, true);
                input.PlaceholderText = "The formatted text will be replaced by this text";
                QStyleSet inputStyleSet = new QStyleSet(defaultSS);
                inputStyleSet.SetStyle(QStyleKey.ClipToBounds, false);
                inputStyleSet.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF008000));
                inputStyleSet.SetStyle(QStyleKey.Editable, true);
                inputStyleSet.SetStyle(QStyleKey.Selectable, true);
                inputStyleSet.SetStyle(QStyleKey.FontName, "serif");
                QStyleKey inputStyleSetKey = QStyle.NewKey();
                input.Style.SetStyle<IQStyleSet>(inputStyleSetKey, inputStyleSet);
                input.Style.AddLinkToStyles(inputStyleSetKey);
                pageObject.AddChild(input);
                // Every change of the input replaces the formatted text as a whole, so markup
                // typed into the input goes straight to FormattedText.
                input.OnTextChanged += (value) =>
                {
                    text.FormattedText = value;
                };

                // Built the same way as the first input but without an OnTextChanged handler, so
                // typing in it leaves the formatted text as it is.
                QModelTextInput input2 = new QModelTextInput(pageObject, true);
                input2.PlaceholderText = "This text doesn't change the formatted text";
                QStyleSet inputStyleSet2 = new QStyleSet(defaultSS);
                inputStyleSet2.SetStyle(QStyleKey.ClipToBounds, false);
                inputStyleSet2.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF008000));
                inputStyleSet2.SetStyle(QStyleKey.Editable, true);
                inputStyleSet2.SetStyle(QStyleKey.Selectable, true);
                inputStyleSet2.SetStyle(QStyleKey.FontName, "serif");
                QStyleKey inputStyleSet2Key = QStyle.NewKey();
                input2.Style.SetStyle<IQStyleSet>(inputStyleSet2Key, inputStyleSet2);
                input2.Style.AddLinkToStyles(inputStyleSet2Key);
                pageObject.AddChild(input2);


                return pageObject;
            }
        }

        /// <summary>
        /// Page with one formatted text containing an inline image tag, and a slider that sets the
        /// text's font size and reports the value.
        /// </summary>
        public static IQModelPage TextSpanTest
        {
            get
            {

                QStyleSet defaultSS = new QStyleSet();
                defaultSS.SetStyle(QStyleKey.MarginBottom, 10f);
                defaultSS.SetStyle(QStyleKey.MarginRight, 10f);
                defaultSS.SetStyle(QStyleKey.MarginLeft, 10f);
                defaultSS.SetStyle(QStyleKey.MarginTop, 10f);
                defaultSS.SetStyle(QStyleKey.WidthPercentage, 1.0F);
                defaultSS.SetStyle(QStyleKey.ClipToBounds, false);
                defaultSS.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFFFFFF));
                defaultSS.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));
                QStyleKey defaultSSKey = QStyle.NewKey();


                QModelDocument docModel = new QModelDocument("");
                docModel.Style.SetStyle(QStyleKey.FontSize, -18f);

                QModelPage pageObject = new QModelPage(docModel);

                pageObject.Style.SetStyle<IQStyleSet>(defaultSSKey, defaultSS);
                pageObject.Style.AddLinkToStyles(defaultSSKey);


                QModelText info = new QModelText(pageObject);


                // The image tag carries its own scale and baseline attributes inside the formatted
                // string.
                string originalFormattedText = "A <image src=\"eqn_1b4ccd98877b4e34b2469066224e79f5.png\" scale=\"0.0175\" baseline=\"0.25\"/>" +
                                                " Text, with a very very very very very very very very  very long tail.";
                info.FormattedText = originalFormattedText;

                QStyleSet textStyleSet = new QStyleSet(defaultSS);
                textStyleSet.SetStyle(QStyleKey.ClipToBounds, false);
                textStyleSet.SetStyle(QStyleKey.FontSize, -30f);
                QStyleKey modelTextStyleKey = QStyle.NewKey();
                info.Style.SetStyle<IQStyleSet>(modelTextStyleKey, textStyleSet);
                info.Style.AddLinkToStyles(modelTextStyleKey);
                pageObject.AddChild(info);

                QModelSlider scaleSlider = new QModelSlider(pageObject);
                scaleSlider.Style.AddLinkToStyles(defaultSSKey);
                scaleSlider.MaxValue = 5F;
                scaleSlider.MinValue = 0.5f;
                scaleSlider.Value = 1.0f;
                pageObject.AddChild(scaleSlider);

                QModelText scaleText = new QModelText(pageObject);
                scaleText.Text = $"Font scale: -";
                // scaleText shows "Font scale: -" until the slider first reports a value.
                pageObject.AddChild(scaleText);
                scaleText.Style.AddLinkToStyles(modelTextStyleKey);

                scaleSlider.OnValueChanged += (value) =>
                {
                    // Moving the slider to 2.5 sets FontSize 2.5 in textStyleSet and shows "Font
                    // scale: 2.5".
                    textStyleSet.SetStyle(QStyleKey.FontSize, value);
                    scaleText.Text = $"Font scale: {value}";
                };

                return pageObject;

            }
        }
        #endregion
#pragma warning restore CS1998

        #region The Object Model Toolkit
        /// <summary>
        /// new Uri(string) throws UriFormatException for a relative or malformed string, so callers
        /// must pass an absolute URI.
        /// </summary>
        public static IQModelPage FromXml(string url)
        {
            // ReSharper disable once ArrangeObjectCreationWhenTypeEvident
            return FromXml(new Uri(url));
        }

        /// <summary>
        /// Parses through the container's IQParser, makes the result QContext.CurrentDocument,
        /// opens it and returns its first page. No exceptions are caught here.
        /// </summary>
        public static IQModelPage FromXml(Uri url)
        {
            // The pattern test gives the parsed root when the container returns an IQParser, and
            // default otherwise.
            var qDocumentRoot = QContext.Container.Resolve(typeof(IQParser)) is IQParser parser ? parser.Parse(url) : default;
            QContext.CurrentDocument = qDocumentRoot;
            qDocumentRoot.Open();
            return qDocumentRoot.Pages[0];
        }

        /// <summary>
        /// Has the same absolute-URI requirement as FromXml(string).
        /// </summary>
        public static QDocumentRoot LoadDocumentFromXml(string url)
        {
            // ReSharper disable once ArrangeObjectCreationWhenTypeEvident
            return LoadDocumentFromXml(new Uri(url));
        }

        /// <summary>
        /// Unlike FromXml, this does not set QContext.CurrentDocument. It catches failures and
        /// reports them to the user, and returns the root rather than a page.
        /// </summary>
        public static QDocumentRoot LoadDocumentFromXml(Uri url)
        {
            // Stays null if parsing throws. If Parse succeeds but Open throws, the parsed root is
            // still returned after the error is reported.
            QDocumentRoot qDocumentRoot = null;

            try
            {                
                // Now load the new document
                qDocumentRoot = QContext.Container.Resolve(typeof(IQParser)) is IQParser parser ? parser.Parse(url) : default;
                // Open runs inside the try, so its failures go to the same handlers as parse
                // failures.
                qDocumentRoot.Open();

            }
            catch (QException q)
            {
                // QException must be caught before Exception, because C# rejects a catch clause
                // that an earlier, more general one already covers. This branch logs the error,
                // wraps it in a new QException carrying the alert message and passes that to
                // QException.Alert.
                QLog.Write(senderName, string.Format(CoreResources.GenericCannotLoadLocalDocument_Id_Path_Reason, url.PathAndQuery, url.LocalPath, q.Message), QLogLevel.Error);
                var alertMessage = string.Format(CoreResources.CannotLoadLocalDocumentParsingErrorAlertMessage_Title, url.PathAndQuery);
                QException.Alert(new QException(senderName, alertMessage, q) { AlertMessage = alertMessage }, true);

            }
            catch (Exception e)
            {
                // Any other exception is logged the same way but shown through QAlertService.Show,
                // with a message and a title built from resource strings.
                QLog.Write(senderName, string.Format(CoreResources.GenericCannotLoadLocalDocument_Id_Path_Reason, url.PathAndQuery, url.LocalPath, e.Message), QLogLevel.Error);
                var alertMessage = string.Format(CoreResources.CannotLoadLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                QAlertService.Show(string.Format(CoreResources.CannotLoadLocalDocumentAlertMessage_Title, url.PathAndQuery), alertMessage);
            }

            return qDocumentRoot;
        }
        #endregion

        /// <summary>
        /// Page with one section shown through a section subset, holding a heading and two groups
        /// of five choices each.
        /// </summary>
        public static IQModelPage Choices
        {
            get
            {
                QModelDocument mainPageDocument = new QModelDocument("");
                mainPageDocument.Style.SetStyle(QStyleKey.MarginBottom, 10f);
                mainPageDocument.Style.SetStyle(QStyleKey.MarginRight, 10f);
                mainPageDocument.Style.SetStyle(QStyleKey.MarginLeft, 10f);
                mainPageDocument.Style.SetStyle(QStyleKey.MarginTop, 10f);
                mainPageDocument.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f, false);
                mainPageDocument.Style.SetStyle(QStyleKey.FontSize, -18f, false);

                QModelPage pageObject = new QModelPage(mainPageDocument);
                // The page repeats margins and width from the document and adds clipping,
                // foreground and background settings of its own.
                pageObject.Style.SetStyle(QStyleKey.MarginBottom, 10f);
                pageObject.Style.SetStyle(QStyleKey.MarginRight, 10f);
                pageObject.Style.SetStyle(QStyleKey.MarginLeft, 10f);
                pageObject.Style.SetStyle(QStyleKey.MarginTop, 10f);
                pageObject.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f, false);
                pageObject.Style.SetStyle(QStyleKey.ClipToBounds, false);
                pageObject.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFF0FFFF));
                pageObject.Style.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF000000));


                pageObject.PageNumber = 1;

                // Add a section, and a subset of it on the page.
                QModelSection s1 = new QModelSection(pageObject, 1);
                // The section links the built-in Sections style key. The subset is built from the
                // document and the section; then the section goes into the document and the subset
                // onto the page.
                s1.Style.AddLinkToStyles(QStyleKey.Sections);
                QModelSectionSubset set1 = new QModelSectionSubset(mainPageDocument, s1);

                mainPageDocument.AddChild(s1);
                pageObject.AddChild(set1);

                QModelText set1Txt = new QModelText(s1);
                set1Txt.Text = "Choices";
                set1Txt.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                s1.AddChild(set1Txt);
                // The heading is added to both s1 and set1, and the group headings and lists below
                // follow the same pattern.
                set1.AddChild(set1Txt);


                // Create a document-level Style Set for sizing buttons.
                QStyleSet buttonStyle = new QStyleSet();
                // Choice style registered on the document under choiceStyle and linked by every
                // choice. WidthPercentage is written twice, first 0.5 and then -1.
                buttonStyle.SetStyle(QStyleKey.WidthPercentage, 0.5f);
                buttonStyle.SetStyle(QStyleKey.MarginBottom, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginRight, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginLeft, 10f);
                buttonStyle.SetStyle(QStyleKey.MarginTop, 10f);
                buttonStyle.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFD3D3D3));              // Light Grey
                buttonStyle.SetStyle(QStyleKey.WidthPercentage, -1f);
                QStyleKey choiceStyle = QStyle.NewKey();
                mainPageDocument.Style.SetStyle(choiceStyle, buttonStyle);
               


                // gi takes the values 1 and 2, giving headings "Choices Group 1" and "Choices
                // Group 2". Each pass creates a new list with its own colors and centered text.
                for (int gi = 1; gi < 3; gi++)                      // Create two groups of buttons
                {
                    // Create a single list
                    QModelChoiceList listObject1 = new QModelChoiceList(s1);
                    listObject1.Style.SetStyle(QStyleKey.BackgroundColor, unchecked((QColor)0xFF0000FF));
                    listObject1.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFFFF0000));
                    listObject1.Style.SetStyle(QStyleKey.TextAlignment, QTextAlignment.Center);
                    listObject1.Style.SetStyle(QStyleKey.WidthPercentage, -1f);

                    QModelText set1Grp1 = new QModelText(s1);
                    set1Grp1.Text = "Choices Group " + gi;
                    set1Grp1.Style.SetStyle(QStyleKey.WidthPercentage, 1.0f);
                    s1.AddChild(set1Grp1);
                    set1.AddChild(set1Grp1);

                    for (int i = 1; i <= 5; i++)                    // Create five items within the list
                    {
                        QModelChoice button1 = new QModelChoice(listObject1);
                        button1.Style.AddLinkToStyles(choiceStyle);
                        button1.Style.SetStyle(QStyleKey.WidthPercentage, -1f);
                        // Labels use i to the seventh power, cast to int: i = 1 to 5 gives Choice
                        // 1, Choice 128, Choice 2187, Choice 16384 and Choice 78125.
                        button1.Text = "Choice " + (int) Math.Pow(i, 7);

                        listObject1.AddChild(button1);

                        // Even items, i = 2 and 4, get a different foreground color and right
                        // alignment on their own style, in addition to the linked choiceStyle.
                        if (i % 2 == 0)
                        {
                            button1.Style.SetStyle(QStyleKey.ForegroundColor, unchecked((QColor)0xFF800080));
                            button1.Style.SetStyle(QStyleKey.TextAlignment, QTextAlignment.Right);
                        }
                    }

                    // The list is added after its five choices, to both s1 and set1, like the
                    // headings.
                    s1.AddChild(listObject1);
                    set1.AddChild(listObject1);
                }




                return pageObject;
            }
        }
    }
}
