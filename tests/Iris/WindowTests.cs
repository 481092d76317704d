/*
 * Runs the printer's main window as the program does and drives it through its tabs, menus and
 * dialogs. The tests then check the status text, the motion and tending objects, and the files the
 * window saves. PrinterWindow shows the window and pumps its messages until start-up has finished.
 * While Pump or Click runs, a 50 ms WinForms timer calls AnswerBox, which presses Yes or OK on any
 * visible message box and records its text. Private fields and methods are reached by name through
 * reflection, so renaming them in the window breaks these tests. Menu and Drive catch a modal
 * dialog from a timer, because the click that opens it does not return until the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Iris;
using VeltaDex.Iris.Printing;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// The printer program's window as Main runs it, on the stand-ins, answering its message boxes
    /// as an operator would (Yes to homing, OK to "clear the table").
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Holds one running window and the folder it runs in. The constructor waits up to 30
        /// seconds for start-up, answering the homing prompts as it goes.
        /// </summary>
        sealed class PrinterWindow : IDisposable
        {
            /// <summary>
            /// Created before the window in initialiser order, so the folder exists when IrisGUI is
            /// constructed.
            /// </summary>
            readonly PrinterFolder folder = new PrinterFolder();
            public readonly IrisGUI Window = new IrisGUI();
            /// <summary>
            /// Every message-box text seen, in order. The tests assert on it, and timeouts print
            /// it.
            /// </summary>
            public readonly List<string> Boxes = new List<string>();

            public PrinterWindow()
            {
                Window.Show();
                // Start-up is complete once the rest-jet timer runs and the gantry has homed. Both
                // of these need the message loop pumped, because homing asks through message
                // boxes.
                Pump(() => Get<Timer>("restJetTimer").Enabled && Get<IrisDMCMotion>("motionControl").GantryHasHomed, 30000);
            }

            public T Get<T>(string field)
            {
                // GetField returns null for a field name the window lacks, so a wrong name fails
                // with a NullReferenceException, and a wrong T fails with an InvalidCastException.
                return (T)typeof(IrisGUI).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
            }

            public string Status
            {
                get { return Get<RichTextBox>("status_RichTextBox").Text; }
            }

            /// <summary>
            /// Runs the window's messages until done says so, answering each message box with
            /// its Yes or OK button and keeping its text.
            /// </summary>
            public void Pump(Func<bool> done, int milliseconds)
            {
                DateTime giveUp = DateTime.Now.AddMilliseconds(milliseconds);
                // A WinForms timer ticks only while messages are pumped. That includes the nested
                // loop of a modal box shown on this thread, which is how a box the window shows
                // during Pump gets answered.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += delegate { AnswerBox(); };
                answer.Start();
                try
                {
                    while (!done())
                    {
                        // On timeout, the failure message carries the boxes seen so far and the
                        // whole status text.
                        Assert.True(DateTime.Now < giveUp, "Timed out; boxes: " + string.Join(" / ", Boxes) + "; the status reads:\n" + Status);
                        // DoEvents runs the window's pending messages, and the short sleep keeps
                        // the loop from spinning at full speed.
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                }
                finally
                {
                    // The timer is stopped in finally, so a failed assertion does not leave it
                    // answering boxes later.
                    answer.Stop();
                    answer.Dispose();
                }
            }

            void AnswerBox()
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Message boxes are recognised by their type's name, and their text is read
                    // from the private msgbox_text field.
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
                        continue;
                    Boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    foreach (Control control in form.Controls)
                        if (control is Button && (control.Text == "Yes" || control.Text == "OK"))
                        {
                            // A box a worker thread shows is answered on that thread.
                            Button button = (Button)control;
                            // A box shown by a worker thread belongs to that thread, so the click
                            // is posted with BeginInvoke. This tick does not wait for that thread.
                            if (form.InvokeRequired)
                                form.BeginInvoke((MethodInvoker)delegate { button.PerformClick(); });
                            else
                                button.PerformClick();
                            // Only one box is answered per tick; any other open box waits for the
                            // next tick, 50 ms later.
                            return;
                        }
                }
            }

            /// <summary>Clicks a button on its tab, which is brought to the front first.</summary>
            public void Click(string button)
            {
                // Walks up from the button to its TabPage and selects that tab. A button that is
                // not on a tab ends the walk in a NullReferenceException.
                Button control = Get<Button>(button);
                Control page = control;
                while (!(page is TabPage))
                    page = page.Parent;
                Get<TabControl>("gui_TabControl").SelectedTab = (TabPage)page;
                // The tab change is processed before the click, because PerformClick raises Click
                // only when the button can be selected, which needs it on a visible page.
                Application.DoEvents();
                // Boxes the click handler shows run modal loops in which this timer ticks, so they
                // are answered before PerformClick returns.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += delegate { AnswerBox(); };
                answer.Start();
                control.PerformClick();
                answer.Stop();
                answer.Dispose();
            }

            /// <summary>
            /// Clicks a menu item and, once the dialog of type T it opens shows, runs act on it.
            /// </summary>
            public void Menu<T>(string item, Action<T> act) where T : Form
            {
                // Opens the dialog by clicking the menu item stored in the named window field.
                Drive(() => Get<ToolStripMenuItem>(item).PerformClick(), item, act);
            }

            /// <summary>
            /// Runs open and, once the dialog of type T it opens shows, runs act on it.
            /// </summary>
            public void Drive<T>(Action open, string what, Action<T> act) where T : Form
            {
                // done keeps a later tick from acting a second time. The timer is stopped before
                // act runs, because act may pump messages while it works the dialog.
                bool done = false;
                Timer drive = new Timer { Interval = 100 };
                drive.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (!done && form is T && form.Visible)
                        {
                            done = true;
                            drive.Stop();
                            act((T)form);
                            return;
                        }
                };
                drive.Start();
                // open blocks until the dialog closes, so act runs from the timer inside the
                // dialog's own loop.
                open();
                drive.Stop();
                drive.Dispose();
                // Reaching this line with done still false means open returned without ever
                // showing a visible T.
                Assert.True(done, what + " showed no " + typeof(T).Name);
            }

            public void Dispose()
            {
                // The window's timers are stopped before anything is disposed, so no tick runs
                // against a disposed object. WinForms timers and System.Timers timers are fetched
                // as their own types, and a field that is still null is skipped.
                foreach (string timer in new[] { "restJetTimer", "initTimer", "postPrintTimeoutTimer" })
                    if (Get<Timer>(timer) != null)
                        Get<Timer>(timer).Stop();
                foreach (string timer in new[] { "recirculateTimer", "headIdleTimeoutTimer", "tankIdleTimeoutTimer", "eStopWatchDogTimer", "bulbStateTimer" })
                    if (Get<System.Timers.Timer>(timer) != null)
                        Get<System.Timers.Timer>(timer).Stop();
                // The tending manager and carriage are fetched before the window is disposed.
                // Their heater control, ink control and carriage are then released after the
                // window.
                TTecTending tending = Get<TTecTending>("tendingManager");
                IrisCarriage carriage = Get<IrisCarriage>("carriage");
                Window.Dispose();
                tending.HeaterControl.Dispose();
                tending.InkControl.Dispose();
                carriage.Dispose();
                folder.Dispose();
            }
        }

        [Fact]
        public void StartsTheSubsystemsHomesAndKeepsTheTendingBoxesUpdated()
        {
            // The controller keeps its axes homed between windows; it starts here as after power-up.
            global::Veltevik.DMCAPI controller = new global::Veltevik.DMCAPI().apiOpen2(1, 0);
            controller.apiCmdDiscard("carhome=0;ganhome=0");
            controller.apiClose();
            using (var printer = new PrinterWindow())
            {
                // Each start-up step is checked by its line in the status box.
                foreach (string line in new[] { "INFO:  Starting carriage subsystem.", "INFO:  MotionIO firmware version is 2.0.", "INFO:  Heater firmware version is 1.4.",
                    "INFO:  Vacuum firmware version is 1.7.", "INFO:  Print control subsystem started.", "The carriage is homed." })
                    Assert.Contains(line, printer.Status);
                Assert.Equal(2, printer.Boxes.FindAll(b => b.Contains("Home now?")).Count);
                IrisDMCMotion motion = printer.Get<IrisDMCMotion>("motionControl");
                Assert.True(motion.CarriageHasHomed && motion.GantryHasHomed);
                // The gantry's homed message can arrive after the window reports it has homed, so
                // the test pumps until the status shows it.
                printer.Pump(() => printer.Status.Contains("The gantry is homed."), 5000);
                Assert.True(motion.CarriageIsHome);

                NumericTextBox water0 = printer.Get<NumericTextBox>("water0Temp_NumericTextBox");
                // The water temperature box is filled from the tending polls, so the test pumps
                // until it rounds to 42.
                printer.Pump(() => Math.Round(water0.Value) == 42, 10000);
                printer.Pump(() => printer.Get<TextBox>("leftLampStatusTending_TextBox").Text == "Off", 5000);
                // The head grid has one row for each of the twelve heads.
                Assert.Equal(12, printer.Get<DataGridView>("headData_DataGridView").RowCount);
            }
        }

        /// <summary>
        /// The motion tab's buttons that run on the window's own thread: home, park and calibrate
        /// (the typed moves ask on a worker thread, which this test cannot answer). The position
        /// boxes keep a typed value within the travel.
        /// </summary>
        [Fact]
        public void TheMotionTabHomesParksAndCalibrates()
        {
            using (var printer = new PrinterWindow())
            {
                IrisDMCMotion motion = printer.Get<IrisDMCMotion>("motionControl");
                var carriageBox = printer.Get<MetricEnglishConversionTextBox>("sendCarriageAbsolute_MetricEnglishConversionTextBox");
                // The position boxes clamp a typed value: 200 becomes 130 and 1 becomes 5.5.
                carriageBox.Value = 200;
                Assert.Equal(130, carriageBox.Value);
                printer.Get<MetricEnglishConversionTextBox>("sendGantryAbsolute_MetricEnglishConversionTextBox").Value = 1;
                Assert.Equal(5.5, printer.Get<MetricEnglishConversionTextBox>("sendGantryAbsolute_MetricEnglishConversionTextBox").Value);

                // The carriage is moved away from home first, so parking has to move it back. The
                // park asks the operator to clear the table, and that box's text is recorded.
                motion.CarriageMoveAbsolute(20);
                motion.WaitForCarriageMotionComplete();
                printer.Click("parkCarriage_Button");
                Assert.True(motion.CarriageIsHome);
                Assert.Contains("Make sure the table is clear of all loose items, then click OK to start moving.", printer.Boxes);

                printer.Click("homeGantry_Button");
                Assert.True(motion.GantryHasHomed);
                // Homing the gantry sets its encoder position to zero.
                Assert.Equal(0, motion.GetXEncoderPosition());

                // Steps per inch is set to 5000 first, so the 5897 afterwards must come from the
                // calibration, not from an earlier run.
                printer.Get<IrisGlobalConfigObject>("configObject").MotionSettings.CarriageMotorStepsPerInch = 5000;
                printer.Click("calibrateCarriage_Button");
                Assert.Equal(5897, printer.Get<IrisGlobalConfigObject>("configObject").MotionSettings.CarriageMotorStepsPerInch, 0);
                Assert.Contains("INFO:  Carriage calibrated at 5897", printer.Status);
            }
        }
    
        static Control Child(Control parent, Func<Control, bool> match)
        {
            // Searches depth-first, in Controls order, and returns the first match or null when
            // nothing matches.
            foreach (Control control in parent.Controls)
            {
                if (match(control))
                    return control;
                Control inner = Child(control, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        static Button ButtonOf(Form form, string text)
        {
            // The cast of a null result is null, so a missing button fails when it is clicked.
            return (Button)Child(form, c => c is Button && c.Text == text);
        }

        [Fact]
        public void ANewBulbModeIsSavedAndListed()
        {
            using (var printer = new PrinterWindow())
            {
                printer.Menu<global::VeltaDex.Iris.Dialogs.BulbModeSetupDialog>("setupBulbModesToolStripMenuItem", dialog =>
                {
                    // Sets up the new mode: the TextBox placed directly on the dialog takes the
                    // name, the first ComboBox is set to its first entry, and the "Lamp on" box
                    // under the "Right lamp" group is checked.
                    ButtonOf(dialog, "New").PerformClick();
                    ((TextBox)Child(dialog, c => c is TextBox && c.Parent == dialog)).Text = "Right only";
                    ((ComboBox)Child(dialog, c => c is ComboBox)).SelectedIndex = 0;
                    ((CheckBox)Child(dialog, c => c.Text == "Lamp on" && c.Parent.Text == "Right lamp")).Checked = true;
                    ButtonOf(dialog, "Save").PerformClick();
                });
                ComboBox uni = printer.Get<ComboBox>("uniLampMode_ComboBox");
                // The newly saved mode is listed last in the unidirectional lamp-mode list.
                // Loading bulbModes.xml shows it reached the file.
                BulbMode added = (BulbMode)uni.Items[uni.Items.Count - 1];
                Assert.Equal("Right only", added.Name);
                Assert.True(added.RightBulb.LampOn && !added.LeftBulb.LampOn);
                Assert.Equal(5, BulbMode.LoadBulbModes("bulbModes.xml").Count);
            }
        }

        [Fact]
        public void AlignmentsChangedWithOkAreSavedAndCancelLeavesThem()
        {
            using (var printer = new PrinterWindow())
            {
                printer.Menu<IrisHeadAlignmentForm>("alignHeadsToolStripMenuItem", form =>
                {
                    // The grids are taken in the form's Controls order: waveforms first, then
                    // print alignments, then colour adjustments. Values are written as strings, as
                    // a user would type them.
                    var grids = new List<DataGridView>();
                    foreach (Control control in form.Controls)
                        if (control is DataGridView)
                            grids.Add((DataGridView)control);
                    grids[0].Rows[0].Cells[2].Value = "11000";
                    grids[1].Rows[0].Cells[2].Value = "3";
                    grids[2].Rows[1].Cells[2].Value = "0.004";
                    ButtonOf(form, "OK").PerformClick();
                });
                // A new configuration object is read from disk, so these checks prove OK saved the
                // values.
                var config = new IrisGlobalConfigObject();
                Assert.Equal(11000, config.WaveformMaps[0].FireFrequency);
                Assert.Equal(3, config.PrintAlignments[0].LeftRightAdjustment);
                Assert.Equal(0.004, config.PrintAlignments[0].ColorAdjustments[1].ColorToColorAdjustment);

                printer.Menu<IrisHeadAlignmentForm>("alignHeadsToolStripMenuItem", form =>
                {
                    foreach (Control control in form.Controls)
                        if (control is DataGridView)
                        {
                            ((DataGridView)control).Rows[0].Cells[2].Value = "1";
                            break;
                        }
                    ButtonOf(form, "Cancel").PerformClick();
                });
                // Cancel leaves the saved fire frequency at 11000, not the 1 typed into the grid.
                Assert.Equal(11000, new IrisGlobalConfigObject().WaveformMaps[0].FireFrequency);
            }
        }

        [Fact]
        public void OptionsSwitchToMetricAndSetTheLampTimeout()
        {
            using (var printer = new PrinterWindow())
            {
                printer.Menu<global::VeltaDex.Iris.Dialogs.MiscellaneousSetupDialog>("optionsToolStripMenuItem", dialog =>
                {
                    ((CheckBox)Child(dialog, c => c is CheckBox)).Checked = true;
                    ((NumericUpDown)Child(dialog, c => c is NumericUpDown && ((NumericUpDown)c).Minimum == 1)).Value = 7;
                    ButtonOf(dialog, "OK").PerformClick();
                });
                printer.Pump(() => printer.Get<Label>("leftEdge_Label").Text == "mm", 5000);
                Assert.Equal("mm of H2O", printer.Get<Label>("vac0_Label").Text);
                var vacuum = printer.Get<MetricEnglishConversionTextBox>("vac0Setting_MetricEnglishConversionTextBox");
                Assert.Equal(MetricEnglishConversionTextBox.ConversionUnits.Millimeters, vacuum.Units);
                // The vacuum box keeps the value 13 and now shows it in millimetres, 13 × 25.4.
                Assert.Equal(13 * 25.4, vacuum.Value, 6);
                var bulb = printer.Get<global::VeltaDex.Iris.Bulb.GuiBulb>("leftBulb");
                Assert.Equal(TimeSpan.FromMinutes(7), typeof(global::VeltaDex.Iris.Bulb.GuiBulb).GetProperty("BulbOnStateTimeout").GetValue(bulb, null));
                Assert.True(new IrisGlobalConfigObject().GuiSettings.MetricMachine);
            }
        }

        [Fact]
        public void ProfilingVoltagesRewritesTheCalibration()
        {
            using (var printer = new PrinterWindow())
            {
                DateTime before = System.IO.File.GetLastWriteTime("voltageCalibration.xml");
                // Drive is used because the click opens the calibration dialog modally. Start runs
                // the profile, and Close ends it.
                printer.Drive<VoltageCalibrationDialog>(() => printer.Click("profileVoltages_Button"), "profileVoltages_Button", form =>
                {
                    ButtonOf(form, "Start").PerformClick();
                    ButtonOf(form, "Close").PerformClick();
                });
                List<VoltageCalibrationElement> table = global::VeltaDex.Global.XmlFileLoader.LoadFile<VoltageCalibrationElement>("voltageCalibration.xml");
                Assert.Equal(9, table.Count);
                // Spot checks of two rows, at counts 2000 and 1800, within 0.1 volt. The window's
                // configuration also holds the new nine rows.
                Assert.Equal(20, table.Find(r => r.CountValue == 2000).ChannelVoltages[3], 1);
                Assert.Equal(24, table.Find(r => r.CountValue == 1800).ChannelVoltages[15], 1);
                Assert.Equal(9, printer.Get<IrisGlobalConfigObject>("configObject").VoltageCalibrationElements.Count);
                // The file's write time must not be older than before the profile ran.
                Assert.True(System.IO.File.GetLastWriteTime("voltageCalibration.xml") >= before);
            }
        }

        [Fact]
        public void AboutShowsTheProgram()
        {
            using (var printer = new PrinterWindow())
            {
                string text = null;
                printer.Menu<global::VeltaDex.Iris.Dialogs.AboutDialog>("aboutToolStripMenuItem", dialog =>
                {
                    // The first Label found in the dialog holds the program's name and version.
                    text = Child(dialog, c => c is Label).Text;
                    ButtonOf(dialog, "OK").PerformClick();
                });
                Assert.StartsWith("T1000 Control Program\nVersion ", text);
            }
        }
        /// <summary>
        /// Runs a File menu item and cancels the file dialog it opens.
        /// </summary>
        static void FileMenuCancelled(PrinterWindow printer, string item, FileDialog dialog)
        {
            // Works like Drive, but matches the file dialog's window by a type name containing
            // "DialogForm", other than the main window. It cancels by invoking FileDialog's
            // non-public OnClickCancelButton on the dialog object the window holds.
            bool answered = false;
            Timer drive = new Timer { Interval = 100 };
            drive.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (!answered && form.Visible && form != printer.Window && form.GetType().FullName.Contains("DialogForm"))
                    {
                        answered = true;
                        MethodInfo cancel = typeof(FileDialog).GetMethod("OnClickCancelButton", BindingFlags.NonPublic | BindingFlags.Instance);
                        // The cancel is posted to the dialog's window, so it runs inside the
                        // dialog's loop after this tick returns.
                        form.BeginInvoke((MethodInvoker)delegate { cancel.Invoke(dialog, new object[] { null, EventArgs.Empty }); });
                        return;
                    }
            };
            drive.Start();
            printer.Get<ToolStripMenuItem>(item).PerformClick();
            drive.Stop();
            drive.Dispose();
            Assert.True(answered);
        }

        /// <summary>
        /// Save and Load print setup as the File menu runs them; a cancelled file dialog changes
        /// nothing. (The file names are given to the setup calls the menu items make: Mono's file
        /// dialog takes a typed name only in the first window a process opens.)
        /// </summary>
        [Fact]
        public void APrintSetupIsSavedAndLoadedBack()
        {
            using (var printer = new PrinterWindow())
            {
                string setup = System.IO.Path.Combine(Environment.CurrentDirectory, "setup1.config");
                IrisGlobalConfigObject config = printer.Get<IrisGlobalConfigObject>("configObject");
                // A cancelled save or load must leave headdefs.config exactly as it was, and must
                // not create the setup file.
                string before = System.IO.File.ReadAllText("headdefs.config");
                FileMenuCancelled(printer, "savePrintSetupToolStripMenuItem", printer.Get<SaveFileDialog>("printSetup_SaveFileDialog"));
                FileMenuCancelled(printer, "loadToolStripMenuItem", printer.Get<OpenFileDialog>("printSetup_OpenFileDialog"));
                Assert.False(System.IO.File.Exists(setup));
                Assert.Equal(before, System.IO.File.ReadAllText("headdefs.config"));

                config.SavePrintConfig(setup);
                // A saved print setup has exactly the text of headdefs.config.
                Assert.Equal(before, System.IO.File.ReadAllText(setup));
                config.HeadDefinitions.HeadProperties[0].FireVoltageAdjustment = 0.75;
                // Save writes the changed adjustment of 0.75 into headdefs.config. Loading the
                // setup then restores 0 and writes headdefs.config back to its earlier text.
                config.Save();
                Assert.True(config.LoadConfig(setup));
                Assert.Equal(0, config.HeadDefinitions.HeadProperties[0].FireVoltageAdjustment);
                Assert.Equal(before, System.IO.File.ReadAllText("headdefs.config"));
            }
        }

        /// <summary>
        /// A head temperature typed into its box takes effect on Enter, not at each keystroke
        /// (the "4" on the way to 40 is out of the heads' range), and the heads follow it.
        /// </summary>
        [Fact]
        public void ATypedHeadTemperatureTakesEffectOnEnter()
        {
            using (var printer = new PrinterWindow())
            {
                NumericTextBox box = printer.Get<NumericTextBox>("headTemp0Setting_NumericTextBox");
                // Setting Text alone does not change the target; it stays at 42 through "4" and
                // "40".
                box.Text = "4";
                box.Text = "40";
                TTecTending tending = printer.Get<TTecTending>("tendingManager");
                Assert.Equal(42, tending.GetHeadStatsAtAddress(0).TargetTemp);
                // OnKeyPress is protected, so Enter is delivered by reflection. Only then is 40
                // applied, and the head's reading follows within 10 seconds.
                typeof(NumericTextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
                Assert.Equal(40, tending.GetHeadStatsAtAddress(0).TargetTemp);
                printer.Pump(() => Math.Round(tending.GetHeadStatsAtAddress(0).HeadTemp) == 40, 10000);
            }
        }

        /// <summary>
        /// Sorting an alignment grid by a column and pressing OK saves each resolution's own values.
        /// </summary>
        [Fact]
        public void ASortedAlignmentGridSavesEachResolutionsOwnValues()
        {
            using (var printer = new PrinterWindow())
            {
                printer.Menu<IrisHeadAlignmentForm>("alignHeadsToolStripMenuItem", form =>
                {
                    DataGridView waveforms = (DataGridView)Child(form, c => c is DataGridView);
                    // Clicks the header of column 2, the value column the alignment test types
                    // into. The sort goes through the protected handler, as a mouse click would.
                    typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(waveforms,
                        new object[] { new DataGridViewCellMouseEventArgs(2, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
                    ButtonOf(form, "OK").PerformClick();
                });
                var config = new IrisGlobalConfigObject();
                // After sorting, each resolution's waveform still saves its own frequency: 12000
                // above 600 and 6000 below.
                Assert.Equal(12000, config.WaveformMaps.Find(m => m.HResolution > 600).FireFrequency);
                Assert.Equal(6000, config.WaveformMaps.Find(m => m.HResolution < 600).FireFrequency);
            }
        }

        /// <summary>
        /// The print list the window makes for an image, after it is chosen and the print tab's
        /// boxes are set, as Start print makes it.
        /// </summary>
        static List<SinglePrintInfo> PrintListFor(PrinterWindow printer, string image, Action set)
        {
            // Calls the window's private image-selection handler, then sets the print tab's boxes,
            // then builds the list the way Start print does. The boxes are set after the image is
            // chosen, because choosing an image can reset them.
            typeof(IrisGUI).GetMethod("SelectedImageChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(printer.Window, new object[] { image });
            set();
            return (List<SinglePrintInfo>)typeof(IrisGUI).GetMethod("GetSingleLayerPrintInfoList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(printer.Window, new object[] { image });
        }

        /// <summary>
        /// Copies across and down make one image source of the whole grid, with its gaps.
        /// </summary>
        [Fact]
        public void CopiesAcrossAndDownPrintTheWholeGrid()
        {
            using (var printer = new PrinterWindow())
            {
                string image = Tests.VeltaDex.IsiFiles.Write(System.IO.Path.GetFullPath("copies.isi"), new Tests.VeltaDex.IsiFiles.Image { Width = 200, Height = 240 });
                SinglePrintInfo print = PrintListFor(printer, image, () =>
                {
                    printer.Get<NumericUpDown>("horizontalCopies_NumericUpDown").Value = 2;
                    printer.Get<NumericUpDown>("verticalCopies_NumericUpDown").Value = 3;
                    printer.Get<MetricEnglishConversionTextBox>("horizontalCopyGap_MetricEnglishConversionTextBox").Value = 1;
                })[0];
                // Two copies across with one gap give twice the width plus 605 dots of gap. No gap
                // is set downward, so the height is three copies' height.
                Assert.Equal(2 * 200 + 605, print.ImageSource.HorizontalDots);
                Assert.Equal(3 * 240, print.ImageSource.VerticalDots);
            }
        }

        /// <summary>
        /// A colour-then-white image whose colour layer has no waveform for its resolution is
        /// refused as a job, not started, and so is a pair of colour layers.
        /// </summary>
        [Fact]
        public void ALayeredImageThatCannotBePreparedIsRefused()
        {
            using (var printer = new PrinterWindow())
            {
                string image = Tests.VeltaDex.IsiFiles.WriteMultifile(System.IO.Path.GetFullPath("unmapped.ism"),
                    new Tests.VeltaDex.IsiFiles.Image { HorizontalDpi = 500 }, new Tests.VeltaDex.IsiFiles.Image { HorizontalDpi = 500, Colors = new[] { "white" } });
                // A null list means the job is refused. The status names the missing waveform.
                Assert.Null(printer.Window.GetMultiLayerPrintInfoList(image));
                Assert.Contains("No waveform could be found for this image.", printer.Status);
                image = Tests.VeltaDex.IsiFiles.WriteMultifile(System.IO.Path.GetFullPath("colours.ism"),
                    new Tests.VeltaDex.IsiFiles.Image { HorizontalDpi = 500 }, new Tests.VeltaDex.IsiFiles.Image { HorizontalDpi = 500, Colors = new[] { "magenta", "yellow" } });
                // Two colour layers with no white layer are refused too.
                Assert.Null(printer.Window.GetMultiLayerPrintInfoList(image));
            }
        }

        /// <summary>
        /// Fine quality prints the image's 4-pass resolution in the 8-pass mode one way (the shipped
        /// print_remappings.xml), and keeps the image's own mode the other way.
        /// </summary>
        [Fact]
        public void FineQualityPrintsEightPassesOneWay()
        {
            using (var printer = new PrinterWindow())
            {
                string image = Tests.VeltaDex.IsiFiles.Write(System.IO.Path.GetFullPath("fine.isi"), new Tests.VeltaDex.IsiFiles.Image { Width = 200, Height = 240 });
                ComboBox quality = printer.Get<ComboBox>("printQuality_ComboBox");
                ComboBox direction = printer.Get<ComboBox>("printDirection_ComboBox");
                // Fine quality prints the image's 4-pass resolution in the 8-pass unidirectional
                // mode. With bidirectional chosen, the image's own 4-pass mode is kept.
                Action fine = () => quality.SelectedItem = quality.Items.Cast<QualityMapping>().Single(q => q.Name == "Fine (8 pass)");
                Assert.Equal("8 pass unidirectional", PrintListFor(printer, image, fine)[0].PrintMode.Name);
                Assert.Equal("4 pass bidirectional", PrintListFor(printer, image, () => { fine(); direction.SelectedIndex = 1; })[0].PrintMode.Name);
                // Setting the direction back to unidirectional alone leaves Fine unset, so the
                // image's own 4-pass unidirectional mode is used.
                Assert.Equal("4 pass unidirectional", PrintListFor(printer, image, () => direction.SelectedIndex = 0)[0].PrintMode.Name);
            }
        }

        /// <summary>
        /// The print dialog, once shown and closed, takes the next print's progress from the print
        /// thread.
        /// </summary>
        [Fact]
        public void AClosedPrintDialogTakesTheNextPrintsProgress()
        {
            using (var dialog = new IrisModalPrintDialog())
            {
                // The timer hides the dialog after 100 ms, which ends ShowDialog, so the dialog
                // has been shown and closed before the print thread starts.
                Timer close = new Timer { Interval = 100 };
                close.Tick += delegate { close.Stop(); dialog.Hide(); };
                close.Start();
                dialog.ShowDialog();
                close.Dispose();
                Exception error = null;
                // An exception left unhandled on a worker thread would end the test process, so it
                // is caught and checked on the test thread.
                Thread printThread = new Thread(() =>
                {
                    try
                    {
                        dialog.Clear();
                        dialog.MaxPasses = 4;
                        dialog.IncrementProgressBar();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                });
                printThread.Start();
                // Messages are pumped while the print thread runs, so any call the dialog marshals
                // onto this thread can complete instead of waiting forever.
                while (printThread.IsAlive)
                    Application.DoEvents();
                Assert.Null(error);
                ProgressBar bar = dialog.Controls.OfType<ProgressBar>().Single();
                // MaxPasses sets the bar's maximum to 4, and one increment moves it to 1.
                Assert.Equal(4, bar.Maximum);
                Assert.Equal(1, bar.Value);
            }
        }
    }
}
