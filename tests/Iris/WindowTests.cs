using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Iris;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// The printer program's window as Main runs it, on the stand-ins, answering its message boxes
    /// as an operator would (Yes to homing, OK to "clear the table").
    /// </summary>
    public class WindowTests
    {
        sealed class PrinterWindow : IDisposable
        {
            readonly PrinterFolder folder = new PrinterFolder();
            public readonly IrisGUI Window = new IrisGUI();
            public readonly List<string> Boxes = new List<string>();

            public PrinterWindow()
            {
                Window.Show();
                Pump(() => Get<Timer>("restJetTimer").Enabled && Get<IrisDMCMotion>("motionControl").GantryHasHomed, 30000);
            }

            public T Get<T>(string field)
            {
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
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += delegate { AnswerBox(); };
                answer.Start();
                try
                {
                    while (!done())
                    {
                        Assert.True(DateTime.Now < giveUp, "Timed out; boxes: " + string.Join(" / ", Boxes) + "; the status reads:\n" + Status);
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                }
                finally
                {
                    answer.Stop();
                    answer.Dispose();
                }
            }

            void AnswerBox()
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
                        continue;
                    Boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    foreach (Control control in form.Controls)
                        if (control is Button && (control.Text == "Yes" || control.Text == "OK"))
                        {
                            // A box a worker thread shows is answered on that thread.
                            Button button = (Button)control;
                            if (form.InvokeRequired)
                                form.BeginInvoke((MethodInvoker)delegate { button.PerformClick(); });
                            else
                                button.PerformClick();
                            return;
                        }
                }
            }

            /// <summary>Clicks a button on its tab, which is brought to the front first.</summary>
            public void Click(string button)
            {
                Button control = Get<Button>(button);
                Control page = control;
                while (!(page is TabPage))
                    page = page.Parent;
                Get<TabControl>("gui_TabControl").SelectedTab = (TabPage)page;
                Application.DoEvents();
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += delegate { AnswerBox(); };
                answer.Start();
                control.PerformClick();
                answer.Stop();
                answer.Dispose();
            }

            public void Dispose()
            {
                foreach (string timer in new[] { "restJetTimer", "initTimer", "postPrintTimeoutTimer" })
                    if (Get<Timer>(timer) != null)
                        Get<Timer>(timer).Stop();
                foreach (string timer in new[] { "recirculateTimer", "headIdleTimeoutTimer", "tankIdleTimeoutTimer", "eStopWatchDogTimer", "bulbStateTimer" })
                    if (Get<System.Timers.Timer>(timer) != null)
                        Get<System.Timers.Timer>(timer).Stop();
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
                foreach (string line in new[] { "INFO:  Starting carriage subsystem.", "INFO:  MotionIO firmware version is 2.0.", "INFO:  Heater firmware version is 1.4.",
                    "INFO:  Vacuum firmware version is 1.7.", "INFO:  Print control subsystem started.", "The carriage is homed." })
                    Assert.Contains(line, printer.Status);
                Assert.Equal(2, printer.Boxes.FindAll(b => b.Contains("Home now?")).Count);
                IrisDMCMotion motion = printer.Get<IrisDMCMotion>("motionControl");
                Assert.True(motion.CarriageHasHomed && motion.GantryHasHomed);
                printer.Pump(() => printer.Status.Contains("The gantry is homed."), 5000);
                Assert.True(motion.CarriageIsHome);

                NumericTextBox water0 = printer.Get<NumericTextBox>("water0Temp_NumericTextBox");
                printer.Pump(() => Math.Round(water0.Value) == 42, 10000);
                printer.Pump(() => printer.Get<TextBox>("leftLampStatusTending_TextBox").Text == "Off", 5000);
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
                carriageBox.Value = 200;
                Assert.Equal(130, carriageBox.Value);
                printer.Get<MetricEnglishConversionTextBox>("sendGantryAbsolute_MetricEnglishConversionTextBox").Value = 1;
                Assert.Equal(5.5, printer.Get<MetricEnglishConversionTextBox>("sendGantryAbsolute_MetricEnglishConversionTextBox").Value);

                motion.CarriageMoveAbsolute(20);
                motion.WaitForCarriageMotionComplete();
                printer.Click("parkCarriage_Button");
                Assert.True(motion.CarriageIsHome);
                Assert.Contains("Make sure the table is clear of all loose items, then click OK to start moving.", printer.Boxes);

                printer.Click("homeGantry_Button");
                Assert.True(motion.GantryHasHomed);
                Assert.Equal(0, motion.GetXEncoderPosition());

                printer.Get<IrisGlobalConfigObject>("configObject").MotionSettings.CarriageMotorStepsPerInch = 5000;
                printer.Click("calibrateCarriage_Button");
                Assert.Equal(5897, printer.Get<IrisGlobalConfigObject>("configObject").MotionSettings.CarriageMotorStepsPerInch, 0);
                Assert.Contains("INFO:  Carriage calibrated at 5897", printer.Status);
            }
        }
    }
}
