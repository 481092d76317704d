/*
 * Tests IrisCarriage and its controller against the simulated EZ-USB carriage board from
 * EzUsbDriver.dll, each inside a PrinterFolder scope whose configuration files
 * IrisGlobalConfigObject loads. BuildCarriage assembles the carriage the way the window does.
 * Register and Register32 open a second UsbFpgaCore on the same board to read back what the
 * carriage wrote. FastBulb shortens the lamp timeouts so a whole lamp cycle fits in the spin
 * waits. Tests that enable firing or set temperatures switch them back before leaving, because the
 * board's state outlives each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Tests.VeltaDex;
using VeltaDex;
using VeltaDex.Image;
using VeltaDex.Iris;
using VeltaDex.Iris.Bulb;
using VeltaDex.Iris.Head;
using VeltaDex.USB;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// The carriage on the EZ-USB stand-in's carriage board, built from the shipped head
    /// definitions as the window's InitCarriage builds it.
    /// </summary>
    public class CarriageTests
    {
        /// <summary>
        /// Sets the temperature that one head channel of the simulated board reports.
        /// GetTemperatures then reads it back.
        /// </summary>
        [DllImport("EzUsbDriver.dll")]
        static extern void EZ_SetHeadTemperature(int channel, double celsius);

        internal static IrisCarriage BuildCarriage(IrisGlobalConfigObject config)
        {
            // The calibration table is loaded before any head is added, and each head is then
            // built from its definition and from the alignment stored under its address.
            var carriage = new IrisCarriage(config.HeadDefinitions.HeadProperties);
            carriage.CarriageController.VoltageController.LoadCalibrationTable(config.VoltageCalibrationElements);
            foreach (TTecHeadElement curHead in config.HeadDefinitions.HeadProperties)
            {
                TTecHeadAlignment ha = config.AlignmentSettings.HeadAlignments[curHead.Address];
                // Colours are split on commas with empty entries dropped, so "white2" yields a
                // single-entry ColorList.
                var head = new IrisTTecPrinthead(curHead.Address, curHead.Name, curHead.Color.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                    ha.ForwardHeadDatum, ha.Angle, curHead.DrivingVoltageAL, curHead.RowIndex);
                // Every head gets the half-head horizontal and vertical DPI before it joins the
                // carriage.
                head.SetHeadProperties(IrisTTecPrinthead.HalfHeadHDPI, IrisTTecPrinthead.HalfHeadVDPI);
                carriage.AddHead(head);
            }
            // The carriage starts at the configured home position, which the first test reads back
            // as 0.5 in.
            carriage.SetCarriagePositionInches(config.MotionSettings.CarriageHomePositionInches);
            return carriage;
        }

        /// <summary>A second handle on the carriage board, to read what reached its registers.</summary>
        internal static byte Register(int register)
        {
            // Each call opens and disposes its own handle, so the read does not go through the
            // carriage's controller; Init must find the board by the controller's vendor and
            // product IDs.
            using (var board = new UsbFpgaCore())
            {
                Assert.True(board.Init(IrisCarriageController.VendorId, IrisCarriageController.ProductId));
                byte value = 0;
                Assert.True(board.ReadFpgaRegister((byte)register, ref value));
                return value;
            }
        }

        internal static int Register32(int register)
        {
            // Reads four registers low byte first. For example, 25400 = 0x6338 is Register(0x32) =
            // 0x38 plus Register(0x33) = 0x63 shifted left by 8.
            return Enumerable.Range(0, 4).Sum(i => Register(register + i) << (8 * i));
        }

        [Fact]
        public void ListsTheConfiguredHeadsWithTheirColoursAndRows()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                // Heads are listed in configuration order, with the A and B heads of each colour
                // together.
                Assert.Equal(new[] { "cyanA", "cyanB", "magentaA", "magentaB", "yellowA", "yellowB", "blackA", "blackB", "white1A", "white1B", "white2A", "white2B" },
                    carriage.Heads.Select(h => h.Name));
                Assert.Equal(new[] { "white2" }, carriage.Heads["white2B"].ColorList);
                Assert.Equal(1, carriage.Heads["white2B"].RowIndex);
                // The name indexer returns null for a head that is not configured, rather than
                // throwing.
                Assert.Null(carriage.Heads["orangeA"]);
                Assert.Equal(0.5, carriage.GetCarriagePositionInches());
            }
        }

        /// <summary>
        /// Head voltages read back as set (above the calibration's highest entry, as that entry);
        /// a head temperature out of range is reported.
        /// </summary>
        [Fact]
        public void HeadVoltagesReadBackAndATemperatureOutOfRangeIsReported()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                T660VoltageController voltages = carriage.CarriageController.VoltageController;
                Assert.True(voltages.PowerOn());
                // All channels are set to 20 V except channel 3, which is set to 24 V.
                double[] targets = Enumerable.Repeat(20.0, T660VoltageController.ChannelCount).ToArray();
                targets[3] = 24.0;
                Assert.True(voltages.SetVoltage(targets));
                double[] read = voltages.GetVoltages();
                Assert.Equal(20.0, read[0], 1);
                Assert.Equal(24.0, read[3], 1);
                // Replaces the table BuildCarriage loaded with the first two entries of the
                // calibration file, then sets the same targets again.
                voltages.LoadCalibrationTable(global::VeltaDex.Global.XmlFileLoader.LoadFile<VoltageCalibrationElement>(IrisGlobalConfigObject.VoltageCalibrationFile).GetRange(0, 2));
                Assert.True(voltages.SetVoltage(targets));
                Assert.Equal(20.0, voltages.GetVoltages()[3], 1);

                TemperatureRangeErrorEventArgs error = null;
                voltages.TemperatureOutOfRangeErrorEvent += (s, e) => error = e;
                // The heater board's water loops, which other tests run, set these as well.
                for (int channel = 0; channel < 12; channel++)
                    EZ_SetHeadTemperature(channel, 40);
                Assert.Equal(40.0, voltages.GetTemperatures()[0], 0);
                Assert.Null(error);
                // Channel 3 at 60 °C must raise TemperatureOutOfRangeErrorEvent on the next read.
                // The finally puts it back to 40 even when that read throws, so other tests see
                // in-range heads.
                EZ_SetHeadTemperature(3, 60);
                try
                {
                    voltages.GetTemperatures();
                }
                finally
                {
                    EZ_SetHeadTemperature(3, 40);
                }
                Assert.Equal(60.0, error.Temperatures[3], 0);
                // The event carries the converted temperatures and all 32 raw ADC counts.
                Assert.Equal(32, error.AdcCounts.Length);

                voltages.PowerOff();
                // After PowerOff, the channel reads 0 V rather than its last setting.
                Assert.Equal(0.0, voltages.GetVoltages()[3]);
            }
        }

        /// <summary>The left lamp, its states timing out in 0.3 s (on for 30 s), ticking.</summary>
        static GuiBulb FastBulb(IrisCarriage carriage)
        {
            // With 300 ms states, ignition plus warm-up or a fan cool-down ends well inside the 2
            // s spin waits, and 30 s on keeps the lamp on through a test.
            TimeSpan step = TimeSpan.FromMilliseconds(300);
            var bulb = new GuiBulb(carriage.CarriageController, true)
            {
                BulbIgnitionStateTimeout = step, BulbWarmingStateTimeout = step, BulbOnStateTimeout = TimeSpan.FromSeconds(30),
                BulbFanCoolingStateTimeout = step, BulbNoIgnitionStateTimeout = step, BulbNoIgnitionFanOnStateTimeout = step
            };
            // Ticking is what moves the lamp from one state to the next when a timeout ends.
            bulb.StartTick();
            return bulb;
        }

        [Fact]
        public void ALampIgnitesWarmsUpIsOnThenCoolsToOff()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                GuiBulb bulb = FastBulb(carriage);
                Assert.Equal("Off", bulb.GetStateString());
                // GoToBulbOn changes the state at once to Ignition and clears the shutter's
                // LampIsCool flag.
                bulb.GoToBulbOn();
                Assert.Equal(BulbState.Ignition, bulb.State);
                Assert.StartsWith("Igniting", bulb.GetStateString());
                Assert.Equal(0, (int)(carriage.CarriageController.LeftShutter.Status & ShutterStatus.LampIsCool));
                Assert.True(SpinWait.SpinUntil(() => bulb.State == BulbState.WarmUp, 2000));
                Assert.StartsWith("Warming up", bulb.GetStateString());
                Assert.True(bulb.IsHot);
                Assert.True(SpinWait.SpinUntil(() => bulb.State == BulbState.On, 2000));
                Assert.StartsWith("On (30 s)", bulb.GetStateString());

                // Going off passes through CoolingFan before Off. During cooling, register 0x20
                // holds FanOn, and only at Off does it become AllDisabled and LampIsCool return.
                bulb.GoToBulbOff();
                Assert.Equal(BulbState.CoolingFan, bulb.State);
                Assert.False(bulb.IsHot);
                Assert.Equal((byte)ShutterMode.FanOn, Register(0x20));
                Assert.True(SpinWait.SpinUntil(() => bulb.State == BulbState.Off, 2000));
                Assert.Equal((byte)ShutterMode.AllDisabled, Register(0x20));
                Assert.NotEqual(0, (int)(carriage.CarriageController.LeftShutter.Status & ShutterStatus.LampIsCool));
            }
        }

        /// <summary>
        /// A print asked while the lamp cools: the lamp ignites once the cooling ends.
        /// </summary>
        [Fact]
        public void AnOnAskedWhileTheLampCoolsLightsItAfterTheCooling()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                GuiBulb bulb = FastBulb(carriage);
                bulb.GoToBulbOn();
                Assert.True(SpinWait.SpinUntil(() => bulb.State == BulbState.On, 2000));
                bulb.GoToBulbOff();
                // An On asked during cooling leaves the state at CoolingFan. Cooling, ignition and
                // warm-up, about 0.3 s each, then reach On well within the 3 s wait.
                bulb.GoToBulbOn();
                Assert.Equal(BulbState.CoolingFan, bulb.State);
                Assert.True(SpinWait.SpinUntil(() => bulb.State == BulbState.On, 3000));
                // The lamp is switched off so the ticking ends on a cooling lamp, not a lit one.
                bulb.GoToBulbOff();
            }
        }

        [Fact]
        public void ShuttersFansBeepAndTheControlRegisterReachTheBoard()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                IrisCarriageController controller = carriage.CarriageController;
                controller.FanControl(true, false);
                controller.BeepEnable(1.0);
                controller.ControlRegister.TimedFireEnable = true;
                controller.ControlRegister.PLLFireEnable = true;
                // TimedFireEnable is set and then cleared, so only PLLFireEnable remains set in
                // the control register.
                controller.ControlRegister.TimedFireEnable = false;
                controller.RightShutter.SetShutterMode(ShutterMode.FanOn | ShutterMode.ShutterOpen, 1.0, 2.5);
                controller.SetBothLampUVPower(10, 20, 30, 40);
                controller.SetPrintStartPositions(200, 300);
                carriage.SetPrintTriggerPoints(1.0, 2.0);

                // Register 0x00 reads back 4, register 0x02 reads 10, and register 0x03 reads 1
                // after the fan, beep and control-register writes above.
                Assert.Equal(new byte[] { 4, 10, 1 }, new[] { Register(0x00), Register(0x02), Register(0x03) });
                // The right shutter's mode flags are at 0x30 and its two positions at 25400 counts
                // per inch: 1.0 in gives 25400 and 2.5 in gives 63500.
                Assert.Equal(new[] { 3, 25400, 63500 }, new[] { Register(0x30), Register32(0x32), Register32(0x36) });
                Assert.Equal(ShutterStatus.InterlockIsOk | ShutterStatus.LampIsCool | ShutterStatus.ShutterIsOpen, controller.RightShutter.Status);
                Assert.Equal(new byte[] { 10, 20, 30, 40 }, Enumerable.Range(0x40, 4).Select(Register));
                // The print start positions are stored as given, while trigger points 1.0 and 2.0
                // in become 25400 and 50800 counts.
                Assert.Equal(new[] { 200, 300, 25400, 50800 }, new[] { Register32(0x10), Register32(0x14), Register32(0x08), Register32(0x0C) });

                // Disabling both shutters turns the right shutter's status from open to closed,
                // while the interlock and cool flags stay set.
                controller.SetShutterModes(ShutterMode.AllDisabled, ShutterMode.AllDisabled, 0, 100);
                Assert.Equal(ShutterStatus.InterlockIsOk | ShutterStatus.LampIsCool | ShutterStatus.ShutterIsClosed, controller.RightShutter.Status);
                controller.SetCarriagePositionCounts(123456);
                Assert.Equal(123456, controller.GetCarriagePositionCounts());
                // PLL fire is cleared so later tests start with firing off.
                controller.ControlRegister.PLLFireEnable = false;
            }
        }

        /// <summary>
        /// The rest-jet spit as the window runs it: sequences loaded, every nozzle filled, one
        /// carriage swath built and sent to the image FIFO, which timed fire empties.
        /// </summary>
        [Fact]
        public void ASpitSwathIsBuiltSentAndFired()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                var config = new IrisGlobalConfigObject();
                IrisCarriageController controller = carriage.CarriageController;
                // Timed fire stays off so the image FIFO keeps the swath until it is counted at
                // register 0x48.
                controller.ControlRegister.TimedFireEnable = false;
                carriage.ClearHeads();
                carriage.ClearSwathBuffers();
                controller.ResetImageFIFO();
                carriage.InitHeadLines(1);
                carriage.LoadWaveforms(config.PrintModes[0], config.WaveformMaps[0], config.PrintAlignments[0], false);
                // The first print mode with waveform map 0 puts sequence ABC in register 0x50.
                Assert.Equal((byte)TTecCE2Sequence.ABC, Register(0x50));
                carriage.SetHeadProperties(604.761905, 601.183432, 4);
                carriage.PrintInit(12000);
                // PrintInit writes 12000 into registers 0x1C and 0x1D, low byte first, and the 4
                // given to SetHeadProperties into register 0x1E.
                Assert.Equal(new[] { 12000, 4 }, new[] { Register(0x1C) | Register(0x1D) << 8, Register(0x1E) });
                carriage.FillHeadsForSpit(150);
                // Filling for the spit sets every dot: byte 74 of each head's last nozzle line is
                // 0xFF.
                Assert.All(carriage.Heads, h => Assert.Equal(0xFF, h.Lines[0][IrisTTecPrinthead.NozzlesPerColor - 1][74]));
                carriage.MakeHeadSwaths(false, 0, 0);
                carriage.MakeCarriageSwath(false);
                // Making the carriage swath takes one of the swath buffers, and sending it leaves
                // no swath waiting.
                Assert.Equal(IrisCarriage.CarriageSwathBufferCount - 1, carriage.CarriageSwathBuffersAvailable);
                carriage.SendCarriageSwath();
                Assert.Equal(0, carriage.CarriageSwathsReadyToSend);
                // Register 0x48 counts swaths in the FIFO: 1 after the send, and 0 once timed fire
                // empties it.
                Assert.Equal(1, Register(0x48));
                controller.ControlRegister.TimedFireEnable = true;
                Assert.Equal(0, Register(0x48));
                controller.ControlRegister.TimedFireEnable = false;
            }
        }

        /// <summary>
        /// The print's stages overlap: the heads are filled for the next pass while the swath made
        /// for the previous one is laid into a carriage swath.
        /// </summary>
        [Fact]
        public void FillingTheNextPassKeepsTheSwathMadeForThePrevious()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                carriage.SetHeadProperties(604.761905, 601.183432, 4);
                carriage.InitHeadLines(1);
                carriage.FillHeadsForSpit(150);
                carriage.MakeHeadSwaths(false, 0, 0);
                IrisTTecPrinthead head = carriage.Heads["cyanA"];
                byte[] swath = head.Swath;
                int columns = head.SwathColumns;
                // Starting the next pass's head lines must not replace or resize the swath already
                // made.
                carriage.InitHeadLines(2);
                Assert.Same(swath, head.Swath);
                Assert.Equal(columns, head.SwathColumns);
            }
        }

        /// <summary>
        /// Without a mask, the four passes over a line share its dots: each dot is in exactly one.
        /// </summary>
        [Fact]
        public void PassesShareTheDotsOfALine()
        {
            using (var folder = new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                // Writes a 16-by-400 image in cyan and magenta with every dot set, so every nozzle
                // and column has ink to share out.
                string path = IsiFiles.Write(Path.Combine(folder.Path, "full.isi"),
                    new IsiFiles.Image { Width = 16, Height = 400, Colors = new[] { "cyan", "magenta" }, Dot = (p, x, y) => 1 });
                var cache = new ImageCache(8000);
                cache.SetDataSource(new ISIFileImageLineSource(new IrisISIFile3(path, FileMode.Open, FileAccess.Read), false));
                // Caches lines from the start of the image before the heads are filled from it.
                cache.CacheLines(0);
                carriage.SetHeadProperties(604.761905, 601.183432, 1);
                carriage.PrintInit(12000, cache.SourceColorMap);
                carriage.InitHeadLines(2);
                IrisTTecPrinthead rowB = carriage.Heads["magentaB"];
                var printed = new int[IrisTTecPrinthead.NozzlesPerColor, 16];
                for (int pass = 0; pass < 4; pass++)
                {
                    // Fills pass 0 to 3 of 4 with a null mask collection, which splits the dots
                    // between the passes.
                    carriage.FillHeadsFromCache(cache, (PhaseMaskCollection)null, pass, 1, 4, 601.183432, 0, 319, 0, 0, false, false, 0);
                    for (int n = 0; n < IrisTTecPrinthead.NozzlesPerColor; n++)
                        for (int x = 0; x < 16; x++)
                            printed[n, x] += ImageLineSource.GetPixel(rowB.Lines[0][n], x, 1);
                    // Yellow is not in the image, so the yellow heads stay empty on every pass.
                    Assert.Equal(0, carriage.Heads["yellowA"].Lines[0][0][0]);
                }
                Assert.All(printed.Cast<int>(), count => Assert.Equal(1, count));
            }
        }

        [Fact]
        public void WaveformsNeedTheSequenceFileAndAMappingForTheResolution()
        {
            using (new PrinterFolder())
            using (IrisCarriage carriage = BuildCarriage(new IrisGlobalConfigObject()))
            {
                var config = new IrisGlobalConfigObject();
                // Map 1 with alignment 1 and the flag set loads two sequences: CBA in register
                // 0x50 and ABC in register 0x51.
                carriage.LoadWaveforms(config.PrintModes[0], config.WaveformMaps[1], config.PrintAlignments[1], true);
                Assert.Equal(new[] { (byte)TTecCE2Sequence.CBA, (byte)TTecCE2Sequence.ABC }, new[] { Register(0x50), Register(0x51) });
                // A map at 720 horizontal DPI has no sequence mapping, so LoadWaveforms throws
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => carriage.LoadWaveforms(config.PrintModes[0], new WaveformMap { HResolution = 720 }, config.PrintAlignments[0], false));
                // Once the sequence mapping file is deleted, even a valid map fails with
                // FileNotFoundException.
                File.Delete(IrisCarriage.SequenceMappingFile);
                Assert.Throws<FileNotFoundException>(() => carriage.LoadWaveforms(config.PrintModes[0], config.WaveformMaps[0], config.PrintAlignments[0], false));
            }
        }
    }
}
