/*
 * Runs whole print jobs through IrisPrintControl on a homed motion controller with a carriage and
 * tending, and checks the passes, event messages, homing afterwards and the values left in the
 * carriage's registers. The nested Printer builds and wires these in order: carriage, then motion
 * homed and parked, then tending on the carriage's voltage controller, then the print control with
 * the loaded gantry profile. Its handlers record events and set Done on finish, stop or error, and
 * its head-setup handler loads and powers the heads before setting PrePrintInitFinished. Layer
 * builds one SinglePrintInfo per image, Image writes test images, and Print starts a job and waits
 * for it to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Tests.VeltaDex;
using VeltaDex.Image;
using VeltaDex.Iris;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// IrisPrintControl running print jobs on the stand-ins, with its carriage, motion (homed) and
    /// tending as the window joins them, and the head set-up the window does on its events.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Owns everything a print needs and disposes it in Dispose; every ending sets Done, so
        /// Done must be Reset before a second Print on the same instance.
        /// </summary>
        sealed class Printer : IDisposable
        {
            /// <summary>
            /// Field initialisers run in textual order before the constructor body, so the folder
            /// exists before Config and the carriage are built.
            /// </summary>
            readonly PrinterFolder folder = new PrinterFolder();
            public readonly IrisGlobalConfigObject Config = new IrisGlobalConfigObject();
            public readonly IrisCarriage Carriage;
            public readonly IrisDMCMotion Motion;
            public readonly TTecTending Tending;
            public readonly IrisPrintControl Control;
            public readonly List<string> Started = new List<string>();
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// Passes counts PrintPassFinishedEvent; Finished, Stopped and Error each hold the
            /// latest message of that kind of ending.
            /// </summary>
            public int Passes;
            public string Finished, Stopped, Error;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public Printer()
            {
                Carriage = CarriageTests.BuildCarriage(Config);
                Motion = new IrisDMCMotion(Config.MotionSettings);
                Motion.InitController();
                Motion.CarriageHome();
                Motion.GantryHome();
                Assert.True(SpinWait.SpinUntil(() => Motion.CarriageHasHomed && Motion.GantryHasHomed, 5000));
                // After homing, the carriage is parked with CarriageMoveHome, so every print
                // starts with CarriageIsHome true.
                Motion.CarriageMoveHome();
                Tending = new TTecTending(Config.CarriageSettings, Config.HeadDefinitions, Config.InkModuleSettings.Settings,
                    Carriage.CarriageController.VoltageController, true, false);
                Control = new IrisPrintControl(Motion, Tending, Carriage, Config.LoadGantryProfile("profile.xml"));
                Control.PrintHeaterDisableDuration = TimeSpan.FromSeconds(1);
                // Set-up happens in order: waveforms, then head properties from the horizontal
                // DPI, the mode's vertical DPI and bits per pixel, then PrintInit with the fire
                // frequency and the image's colour map, then power on. PrePrintInitFinished is set
                // last, once the heads are ready.
                Control.PrintHeadSetupEvent += (s, e) =>
                {
                    SinglePrintInfo print = e.CurrentPrint;
                    Carriage.LoadWaveforms(print.PrintMode, print.WaveformMap, print.PrintAlignment, print.PrintBackwards);
                    Carriage.SetHeadProperties(print.HorizontalDPI, print.PrintMode.ImageVerticalDPI, print.BitsPerPixel);
                    Carriage.PrintInit(print.WaveformMap.FireFrequency, print.ImageSource.GetColorMap());
                    Carriage.CarriageController.VoltageController.PowerOn();
                    Control.PrePrintInitFinished.Set();
                };
                // PrintInitEvent does no set-up of its own and only sets PrePrintInitFinished.
                Control.PrintInitEvent += (s, e) => Control.PrePrintInitFinished.Set();
                Control.LogEvent += (s, e) => Log.Add(e.Message);
                Control.PrintStartedEvent += (s, e) => Started.Add(e.Message);
                Control.PrintPassFinishedEvent += (s, e) => Passes++;
                Control.PrintFinishedEvent += (s, e) => { Finished = e.Message; Done.Set(); };
                Control.PrintStoppedEvent += (s, e) => { Stopped = e.Message; Done.Set(); };
                Control.PrintErrorEvent += (s, e) => { Error = e.Message; Done.Set(); };
            }

            /// <summary>
            /// The print of one layer as the window's GetPrintInfo makes it, at left inches from
            /// the print origin, lamps off.
            /// </summary>
            public SinglePrintInfo Layer(string path, PrintMode mode, double left)
            {
                var layer = new IrisISIFile3(path, FileMode.Open, FileAccess.Read);
                Assert.True(layer.Open());
                var print = new SinglePrintInfo();
                print.HorizontalInterlace = 1;
                print.HorizontalDPI = layer.HorizontalDotsPerInch;
                // MaxBottomEdge adds the Y origin to MaxPrintY, so lowering MaxPrintY on the
                // config, as the off-table test does, lowers it for layers built afterwards.
                print.MaxBottomEdge = Config.MotionSettings.MaxPrintY + Config.MotionSettings.PrintOriginY;
                print.SetPrintOrigins(Config.MotionSettings.PrintOriginX, Config.MotionSettings.PrintOriginY);
                print.SetPrintMaximums(Config.MotionSettings.MaxPrintX, Config.MotionSettings.MaxPrintY);
                // The layer is placed left inches from the origin after the origins and maximums
                // are set.
                print.SetPositions(layer, left, 0, false);
                print.SetCopyGaps(0, 0, false);
                print.PrePrintSpitCount = Config.CarriageSettings.PrePrintSpitCount;
                print.PrePrintSpitCountWhite = Config.CarriageSettings.PrePrintWhiteSpitCount;
                print.BitsPerPixel = layer.BitsPerPixel;
                print.ImagePath = path;
                // An empty lamp mode with both shutter modes AllDisabled keeps the lamps off, so
                // no cure passes are added.
                print.SetBulbMode(new BulbMode(), new PrintLampMode("", ShutterMode.AllDisabled, ShutterMode.AllDisabled));
                print.Overprints = 1;
                print.PrintMode = mode;
                print.WaveformMap = Config.WaveformMaps[0];
                print.PrintAlignment = Config.PrintAlignments[0];
                // The line source reads the same ISI file that was opened above, and it is opened
                // before the print is returned.
                print.ImageSource = new ISIFileImageLineSource(layer, false);
                print.ImageSource.Open();
                print.RowIndicesUsed = new List<int> { 0, 1 };
                return print;
            }

            public string Image(string name, params string[] colors)
            {
                // Writes a 200 by 240 image into the folder, one plane per colour, with a dot
                // wherever (x + y + plane) mod 3 is 0, and returns the path from IsiFiles.Write.
                return IsiFiles.Write(Path.Combine(folder.Path, name),
                    new IsiFiles.Image { Width = 200, Height = 240, Colors = colors, Dot = (p, x, y) => (x + y + p) % 3 == 0 ? 1 : 0 });
            }

            public void Print(params SinglePrintInfo[] layers)
            {
                Control.StartPrint(layers);
                // Waits up to a minute for any ending, with the log as the failure message, then
                // up to five seconds more so that Printing is false before the test goes on.
                Assert.True(Done.Wait(60000), string.Join("\n", Log));
                Assert.True(SpinWait.SpinUntil(() => !Control.Printing, 5000));
            }

            public void Dispose()
            {
                // Disposal runs from the control down: tending and its heater and ink controls,
                // then motion and carriage, and the folder last.
                Control.Dispose();
                Tending.Dispose();
                Tending.HeaterControl.Dispose();
                Tending.InkControl.Dispose();
                Motion.Dispose();
                Carriage.Dispose();
                folder.Dispose();
            }
        }

        /// <summary>
        /// A one-layer print: three passes of 80 lines for 240 lines, each built, sent and moved,
        /// then the carriage back home; the passes' trigger points stay on the board.
        /// </summary>
        [Fact]
        public void AOneLayerPrintRunsEveryPassAndReturnsHome()
        {
            using (var printer = new Printer())
            {
                // PrintModes[1] is the 4-pass unidirectional mode; 240 lines in passes of 80 give
                // the 3 passes asserted below.
                printer.Print(printer.Layer(printer.Image("one.isi", "cyan", "magenta", "yellow", "black"), printer.Config.PrintModes[1], 0));
                Assert.True(printer.Error == null, printer.Error + string.Join("\n", printer.Log));
                Assert.StartsWith("Print finished successfully", printer.Finished);
                Assert.EndsWith("with 3 passes.", printer.Finished);
                Assert.Equal(3, printer.Passes);
                Assert.Contains("Mode: 4 pass unidirectional layer# 1", printer.Started[0]);
                Assert.True(printer.Motion.CarriageIsHome);
                Assert.Equal(0, printer.Carriage.CarriageSwathsReadyToSend);
                // The image spans 199 dot gaps at 604.761905 dpi, about 0.329 inches. Register
                // 0x08 holds 10 inches at 25400 counts per inch, and 0x0C holds 10 plus the image
                // width plus CarriageWidthInInches plus 0.4 inches, in the same counts.
                double imageWidth = 199 / 604.761905;
                Assert.Equal((int)Math.Round(10.0 * 25400), CarriageTests.Register32(0x08));
                Assert.Equal((int)Math.Round((10.0 + imageWidth + IrisCarriage.CarriageWidthInInches + 0.4) * 25400), CarriageTests.Register32(0x0C));
            }
        }

        [Fact]
        public void TwoLayersPrintWhiteThenColour()
        {
            using (var printer = new Printer())
            {
                // PrintModes[3] gives the white layer; layers print in array order and are
                // numbered 1 and 2, each with 3 passes, so 6 in all.
                SinglePrintInfo white = printer.Layer(printer.Image("white.isi", "white"), printer.Config.PrintModes[3], 0);
                SinglePrintInfo colour = printer.Layer(printer.Image("colour.isi", "cyan", "black"), printer.Config.PrintModes[1], 0);
                printer.Print(white, colour);
                Assert.True(printer.Error == null, printer.Error);
                Assert.Equal(2, printer.Started.Count);
                Assert.Contains("white.isi - Mode: 4 pass unidirectional white layer# 1", printer.Started[0]);
                Assert.Contains("colour.isi - Mode: 4 pass unidirectional layer# 2", printer.Started[1]);
                Assert.Equal(6, printer.Passes);
            }
        }

        /// <summary>
        /// A bidirectional print: each pass's gantry move waits for the one before it, so the
        /// controller refuses none of them.
        /// </summary>
        [Fact]
        public void ABidirectionalPrintsGantryMovesAreAllTaken()
        {
            using (var printer = new Printer())
            {
                var refused = new List<string>();
                // Any MotionError during this job would mean a gantry move was refused, so the
                // list must stay empty.
                printer.Motion.MotionError += (s, e) => refused.Add(e.Message);
                printer.Print(printer.Layer(printer.Image("both.isi", "cyan"), printer.Config.PrintModes[2], 0));
                Assert.True(printer.Error == null, printer.Error);
                Assert.Empty(refused);
                Assert.EndsWith("with 3 passes.", printer.Finished);
            }
        }

        [Fact]
        public void AStoppedPrintCleansUpAndGoesHome()
        {
            using (var printer = new Printer())
            {
                // StopPrint is called from the first pass-finished event, so exactly one pass
                // completes; the stop still parks the carriage, empties the swaths and leaves
                // register 0x48 at 0.
                printer.Control.PrintPassFinishedEvent += (s, e) => printer.Control.StopPrint();
                printer.Print(printer.Layer(printer.Image("stop.isi", "cyan"), printer.Config.PrintModes[0], 0));
                Assert.StartsWith("Print stopped by user", printer.Stopped);
                Assert.Null(printer.Finished);
                Assert.Equal(1, printer.Passes);
                Assert.True(printer.Motion.CarriageIsHome);
                Assert.Equal(0, printer.Carriage.CarriageSwathsReadyToSend);
                Assert.Equal(0, CarriageTests.Register(0x48));
            }
        }

        /// <summary>
        /// The bounds InitMoveBlock checks, each with its message through the error event.
        /// </summary>
        [Fact]
        public void APrintOffTheTableFailsWithItsReason()
        {
            using (var printer = new Printer())
            {
                string path = printer.Image("wide.isi", "cyan");
                // At 60 inches from the origin the right edge is off the table, and at -5 the left
                // edge is; each failure arrives through PrintErrorEvent with its reason, and Done
                // is Reset between jobs.
                printer.Print(printer.Layer(path, printer.Config.PrintModes[1], 60));
                Assert.Contains("The print's right edge is off the table.", printer.Error);
                Assert.StartsWith("Print stopped due to error", printer.Error);

                printer.Done.Reset();
                printer.Print(printer.Layer(path, printer.Config.PrintModes[1], -5));
                Assert.Contains("The print's left edge is off the table.", printer.Error);

                printer.Done.Reset();
                // MaxPrintY is changed on the shared config after the control was built; Layer
                // reads it again through MaxBottomEdge and SetPrintMaximums, so the 240-line image
                // becomes too long.
                printer.Config.MotionSettings.MaxPrintY = 0.2;
                printer.Print(printer.Layer(path, printer.Config.PrintModes[1], 0));
                Assert.Contains("The print is too long to fit on the table.", printer.Error);
                Assert.Null(printer.Finished);
                Assert.True(printer.Motion.CarriageIsHome);
            }
        }

        /// <summary>
        /// A remapped print (print_remappings.xml, quality 1): the 8-pass mode with a mask; with
        /// no quality chosen there is no remapping. A lit lamp adds a cure pass for each pass of the
        /// mode but one, with the lamp powers on the board.
        /// </summary>
        [Fact]
        public void ARemappedPrintWithAMaskAndCurePasses()
        {
            using (var printer = new Printer())
            {
                // The mask is a 16 by 8 checkerboard, written next to the remapping file that
                // names it.
                IsiFiles.Write("mask.isi", new IsiFiles.Image { Width = 16, Height = 8, Colors = new[] { "mask" }, Dot = (p, x, y) => (x + y) % 2 });
                File.WriteAllText("print_remappings.xml", "<ArrayOfRemappingEntry><RemappingEntry>" +
                    "<HorizontalDpi>604.761905</HorizontalDpi><VerticalDpi>601.183432</VerticalDpi><Index>1</Index>" +
                    "<UniPrintMode>8 pass unidirectional</UniPrintMode><UniMaskFile>mask.isi</UniMaskFile>" +
                    "<UniMaskRollValues><int>3</int><int>5</int></UniMaskRollValues><Overprints>0</Overprints></RemappingEntry></ArrayOfRemappingEntry>");
                var remappings = new RemappingLoader("print_remappings.xml");
                // Quality -1 finds no entry; quality 1 matches even though the DPIs passed differ
                // from the file's in the seventh decimal place.
                Assert.Null(remappings.GetRemappingEntry(604.761905, 601.183432, -1));
                RemappingEntry entry = remappings.GetRemappingEntry(604.7619047, 601.1834321, 1);
                // A new entry's Overprints defaults to -1, while the file sets 0; the file gives
                // no BiMask, so it is null.
                Assert.Equal(-1, new RemappingEntry().Overprints);
                Assert.Null(entry.BiMask);

                // The print mode is looked up by the entry's UniPrintMode name, and the entry's
                // UniMask is applied.
                SinglePrintInfo print = printer.Layer(printer.Image("mapped.isi", "cyan", "yellow"), printer.Config.PrintModes.Find(m => m.Name == entry.UniPrintMode), 0);
                print.Mask = entry.UniMask;
                BulbMode lamps = new BulbMode();
                lamps.LeftBulb.LampOn = true;
                lamps.LeftBulb.ForwardHighPowerPercentage = 80;
                // Only the left lamp is on, at 80% forward high power; the 8-pass mode runs 6
                // print passes, and the lamp adds 8 - 1 = 7 cure passes, after which register 0x40
                // reads 80.
                print.SetBulbMode(lamps, new PrintLampMode("", ShutterMode.FanOn | ShutterMode.LampStandbyEnable, ShutterMode.AllDisabled));
                printer.Print(print);
                Assert.True(printer.Error == null, printer.Error);
                Assert.Contains("Mode: 8 pass unidirectional", printer.Started[0]);
                Assert.Equal(6 + 7, printer.Passes);
                Assert.Equal(80, CarriageTests.Register(0x40));
                // A missing remapping file throws FileNotFoundException when the loader is
                // constructed.
                Assert.Throws<FileNotFoundException>(() => new RemappingLoader("missing.xml"));
            }
        }
    }
}
