/*
 * Drives TTecTending through its worker threads on the heater, ink/vacuum and carriage boards the
 * test process exposes, and checks what each poll reports. Each test builds a Tending wrapper,
 * which wires the manager to a fresh printer folder and the carriage's voltage controller and
 * tears all of it down in Dispose. Most tests call StartUpdateThread and then NextPolls, so their
 * readings come from complete poll cycles taken after the test's last change. Tests that purge ink
 * either fill the tanks back or let auto-fill do it, so later tests find the floats wet. The last
 * two tests check the reading rules and the two-board white ink control directly, with no manager
 * thread involved.
 */
using System;
using System.Linq;
using System.Threading;
using DoubleBoardLib;
using VeltaDex.Iris;
using VeltaDex.USB;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// TTecTending as the window builds it (shipped configuration, the carriage's voltage
    /// controller, a white printer), on the heater, ink/vacuum and carriage board stand-ins. The
    /// stand-ins' tanks are shared by the process, so each test that draws ink down fills it back.
    /// </summary>
    public class TendingTests
    {
        /// <summary>
        /// Holds one test's objects. Dispose releases the manager first, then the heater and ink
        /// controls it exposes, then the carriage, and the folder last.
        /// </summary>
        sealed class Tending : IDisposable
        {
            /// <summary>
            /// Field initialisers run in textual order, so the folder exists before Config, the
            /// carriage and the manager are constructed.
            /// </summary>
            readonly PrinterFolder folder = new PrinterFolder();
            public readonly IrisGlobalConfigObject Config = new IrisGlobalConfigObject();
            public readonly IrisCarriage Carriage;
            public readonly TTecTending Manager;

            /// <summary>
            /// Auto-fill is off unless asked for, so a purged tank stays dry until the test fills
            /// it. Only the auto-fill test passes true.
            /// </summary>
            public Tending(bool autoFill = false)
            {
                Config.CarriageSettings.AutoFillEnabled = autoFill;
                // A short ink-out interval lets the ink-out test see its event well inside its
                // 15-second wait; that test asserts an EmptyLength over these 2 seconds.
                Config.CarriageSettings.InkOutInterval = TimeSpan.FromSeconds(2);
                // The carriage is built from the same head properties the manager receives, and
                // its voltage controller is handed to the manager below.
                Carriage = new IrisCarriage(Config.HeadDefinitions.HeadProperties);
                Manager = new TTecTending(Config.CarriageSettings, Config.HeadDefinitions, Config.InkModuleSettings.Settings,
                    Carriage.CarriageController.VoltageController, true, false);
            }

            public TTecHeadStats Head(string name)
            {
                // Find returns null for a name with no head, so a mistyped name fails as a
                // NullReferenceException at the assertion rather than as an unequal value.
                return Manager.HeadModules.Find(h => h.Name == name);
            }

            public IrisTank Tank(string color)
            {
                // Tank is looked up again on every call, so the SpinUntil conditions below see
                // each new poll's status.
                return Manager.GetTankStatsAtColor(color);
            }

            /// <summary>Waits for the tending thread's next two polls.</summary>
            public void NextPolls()
            {
                // Two polls are needed because the first event can come from a poll that was
                // already running before the caller's last change; only the second poll is sure to
                // have started after it.
                var polls = new CountdownEvent(2);
                IrisBootloaderInkModule.DataUpdatedEventArgs last = null;
                // The handler stops signalling once the count reaches zero, because Signal on a
                // CountdownEvent that is already set throws.
                global::VeltaDex.Global.GenericEventHandler<IrisBootloaderInkModule.DataUpdatedEventArgs> counter = (s, e) => { last = e; if (!polls.IsSet) polls.Signal(); };
                Manager.TendingValuesUpdatedEvent += counter;
                // Gives the polls 10 seconds; a false result fails the test here instead of
                // letting it hang.
                Assert.True(polls.Wait(10000));
                Manager.TendingValuesUpdatedEvent -= counter;
            }

            /// <summary>
            /// Pumps each tank named, one after the other, until its float reads wet again (a white
            /// fill holds the fill pass while it runs).
            /// </summary>
            public void FillBack(params string[] colors)
            {
                // Tanks are filled one at a time; each Fill runs its pump for 2 seconds and must
                // read wet within 10 seconds before the next tank starts.
                foreach (string color in colors)
                {
                    Manager.InkControl.Fill(color, TimeSpan.FromSeconds(2));
                    Assert.True(SpinWait.SpinUntil(() => Tank(color).InkLevelStatus == HeaterDoubleBoard.FloatStatus.Wet, 10000));
                }
                // Cancels any pump run still going, so the next test starts with every pump idle.
                Manager.InkControl.FillCancelAll();
            }

            public void Dispose()
            {
                Manager.Dispose();
                Manager.HeaterControl.Dispose();
                Manager.InkControl.Dispose();
                Carriage.Dispose();
                folder.Dispose();
            }
        }

        /// <summary>
        /// The four colour tanks; the two white tanks are named separately where they are needed.
        /// </summary>
        static readonly string[] Colors = { "cyan", "magenta", "yellow", "black" };

        [Fact]
        public void TheUpdateThreadReadsHeadsTanksInkAndVacuums()
        {
            using (var tending = new Tending())
            {
                // The ink thread raises its own event with the vacuum readings, separate from the
                // tending event NextPolls counts, so the test waits for both.
                var ink = new ManualResetEventSlim();
                InkValuesUpdatedEventArgs vacuums = null;
                tending.Manager.InkValuesUpdatedEvent += (s, e) => { vacuums = e; ink.Set(); };
                tending.Manager.StartUpdateThread();
                tending.NextPolls();
                Assert.True(ink.Wait(5000));

                // Twelve heads; cyanA stands for the colour heads at 42 and white2B for the white
                // heads at 38.
                Assert.Equal(12, tending.Manager.HeadModules.Count);
                Assert.Equal(42, tending.Head("cyanA").HeadTemp, 0);
                Assert.Equal(38, tending.Head("white2B").HeadTemp, 0);
                Assert.True(tending.Manager.HeadsAreAtTemp());
                // The tank keys come back in this order, the four colours and then white1 and
                // white2, and the assertion checks that order.
                Assert.Equal(new[] { "cyan", "magenta", "yellow", "black", "white1", "white2" }, tending.Manager.TankModules.Keys);
                Assert.Equal(45, tending.Tank("cyan").TankTemp, 0);
                Assert.Equal(40, tending.Tank("white1").TankTemp, 0);
                Assert.True(tending.Manager.TanksAreAtTemp());
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Wet, tending.Tank("black").InkLevelStatus);
                // Both boards' vacuums are compared as one pair, so a failure shows the two values
                // together.
                Assert.Equal(new[] { 13.0, 12.0 }, new[] { vacuums.VacuumInInchesOfWaterBoard1, vacuums.VacuumInInchesOfWaterBoard2 });
                Assert.Equal(42, tending.Manager.Water0Temp, 0);

                // Stopped and ended, the threads start again.
                tending.Manager.StopUpdateThread();
                // The private thread fields are read by reflection and joined, proving both
                // threads actually end after StopUpdateThread; the restart below then shows the
                // manager can start them again afterwards.
                foreach (string thread in new[] { "updateThread", "inkUpdateThread" })
                    Assert.True(((Thread)typeof(TTecTending).GetField(thread, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tending.Manager)).Join(10000));
                tending.Manager.StartUpdateThread();
                tending.NextPolls();
            }
        }

        /// <summary>
        /// UpdateHeadTemps takes the colour target first and the white target second, as the blackB
        /// and white1A readings show. The colour target also reaches Supply0's TargetDegrees in the
        /// configuration.
        /// </summary>
        [Fact]
        public void HeadAndTankTargetsReachTheHeaterAndTheReadingsFollow()
        {
            using (var tending = new Tending())
            {
                tending.Manager.StartUpdateThread();
                tending.NextPolls();
                tending.Manager.UpdateHeadTemps(45, 40);
                tending.Manager.UpdateTankTemp(50);
                tending.NextPolls();
                Assert.Equal(45, tending.Head("blackB").HeadTemp, 0);
                Assert.Equal(40, tending.Head("white1A").HeadTemp, 0);
                Assert.Equal(45, tending.Config.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees);
                Assert.Equal(50, tending.Tank("magenta").TankTemp, 0);
                Assert.Equal(50, tending.Tank("white2").TankTemp, 0);
                Assert.True(tending.Manager.HeadsAreAtTemp());
                // A head target of 61 and a tank target of 24.9 are both refused with
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => tending.Manager.UpdateHeadTemps(61, 40));
                Assert.Throws<ArgumentOutOfRangeException>(() => tending.Manager.UpdateTankTemp(24.9));
            }
        }

        /// <summary>
        /// The six arguments are split per board: the first three belong to board 1 and the last
        /// three to board 2. Their first values, 10.5 and 9.5, come back as the two vacuum
        /// readings.
        /// </summary>
        [Fact]
        public void VacuumTargetsReachTheInkBoardAndTheReadingsFollow()
        {
            using (var tending = new Tending())
            {
                tending.Manager.StartUpdateThread();
                tending.Manager.InkControl.UpdateMeniscusVacuumSettings(10.5, 7, 8, 9.5, 7, 8);
                InkValuesUpdatedEventArgs vacuums = null;
                var read = new ManualResetEventSlim();
                tending.Manager.InkValuesUpdatedEvent += (s, e) => { vacuums = e; read.Set(); };
                Assert.True(read.Wait(5000));
                Assert.Equal(new[] { 10.5, 9.5 }, new[] { vacuums.VacuumInInchesOfWaterBoard1, vacuums.VacuumInInchesOfWaterBoard2 });
            }
        }

        /// <summary>
        /// Both Purge overloads are used, by number and by TimeSpan. "cmyk" draws down the four
        /// colours and "w" draws down both white tanks. All three PurgeDoneEvent counts are in
        /// place as soon as the calls return.
        /// </summary>
        [Fact]
        public void PurgesDrawTheTanksDownAndAPumpRunFillsOne()
        {
            using (var tending = new Tending())
            {
                int purges = 0;
                tending.Manager.InkControl.PurgeDoneEvent += (s, e) => purges++;
                tending.Manager.StartUpdateThread();
                tending.Manager.InkControl.Purge("cmyk", 1.0);
                tending.Manager.InkControl.Purge("cmyk", TimeSpan.FromSeconds(2));
                tending.Manager.InkControl.Purge("w", TimeSpan.FromSeconds(3));
                Assert.Equal(3, purges);
                tending.NextPolls();
                // After a full poll cycle, every tank reads dry.
                Assert.All(Colors.Concat(new[] { "white1", "white2" }), c => Assert.Equal(HeaterDoubleBoard.FloatStatus.Dry, tending.Tank(c).InkLevelStatus));

                // Pumping cyan alone makes cyan wet while magenta stays dry, which shows that Fill
                // touches only the tank it names.
                tending.Manager.InkControl.Fill("cyan", TimeSpan.FromMilliseconds(1500));
                Assert.True(SpinWait.SpinUntil(() => tending.Tank("cyan").InkLevelStatus == HeaterDoubleBoard.FloatStatus.Wet, 10000));
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Dry, tending.Tank("magenta").InkLevelStatus);
                tending.FillBack("magenta", "yellow", "black", "white1", "white2");
            }
        }

        /// <summary>
        /// With auto-fill on, yellow still reads dry at the first poll after the purge. All four
        /// colours then turn wet within 30 seconds with no Fill call.
        /// </summary>
        [Fact]
        public void AutoFillRecirculationAndEmptyingWhite()
        {
            using (var tending = new Tending(autoFill: true))
            {
                tending.Manager.StartUpdateThread();
                tending.Manager.InkControl.Purge("cmyk", 3.0);
                tending.NextPolls();
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Dry, tending.Tank("yellow").InkLevelStatus);
                Assert.True(SpinWait.SpinUntil(() => Colors.All(c => tending.Tank(c).InkLevelStatus == HeaterDoubleBoard.FloatStatus.Wet), 30000));

                // Auto-fill is turned off before white is emptied, so nothing refills the white
                // tanks while the test waits for them to read dry.
                tending.Manager.AutoFillEnabled = false;
                tending.Manager.StartEmptyingWhite();
                Assert.True(SpinWait.SpinUntil(() => tending.Tank("white1").InkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry
                    && tending.Tank("white2").InkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry, 10000));
                int purges = 0;
                tending.Manager.InkControl.PurgeDoneEvent += (s, e) => purges++;
                // The first 1.5-second sleep lets any purge already under way finish. No
                // PurgeDoneEvent may arrive during the second one.
                tending.Manager.CancelEmptyingWhite();
                Thread.Sleep(1500);
                int afterCancel = purges;
                Thread.Sleep(1500);
                Assert.Equal(afterCancel, purges);

                // A 3-second recirculation run brings both white floats back to wet, and the run
                // is cancelled before Dispose.
                tending.Manager.RecirculateEnable(TimeSpan.FromSeconds(3));
                Assert.True(SpinWait.SpinUntil(() => tending.Tank("white1").InkLevelStatus == HeaterDoubleBoard.FloatStatus.Wet
                    && tending.Tank("white2").InkLevelStatus == HeaterDoubleBoard.FloatStatus.Wet, 10000));
                tending.Manager.InkControl.RecirculateCancelAll();
            }
        }

        [Fact]
        public void TheHeaterBoardIsResetAndAMissingOneIsReported()
        {
            using (var tending = new Tending())
            {
                T1000HeaterControl first = tending.Manager.HeaterControl;
                tending.Manager.StartUpdateThread();
                tending.NextPolls();
                // After the flag is set, the next poll cycle replaces HeaterControl with a new
                // object. A further cycle shows readings from the new board.
                tending.Manager.ResetHeaterBoard = true;
                tending.NextPolls();
                Assert.NotSame(first, tending.Manager.HeaterControl);
                tending.NextPolls();
                Assert.Equal(42, tending.Head("cyanB").HeadTemp, 0);
            }
            using (var tending = new Tending())
            {
                // DisableDevice is static, so the heater board stays hidden from every test until
                // it is enabled again. The finally block re-enables it even when the assertion
                // fails.
                XpressTransportDevice.DisableDevice("ttec1000_ink_");
                try
                {
                    // StartUpdateThread throws when it cannot find the heater board, rather than
                    // starting threads that have nothing to poll.
                    InkModuleException missing = Assert.Throws<InkModuleException>(() => tending.Manager.StartUpdateThread());
                    Assert.Equal("Heater module could not be found.", missing.Message);
                }
                finally
                {
                    XpressTransportDevice.EnableDevice("ttec1000_ink_");
                }
            }
        }

        [Fact]
        public void ALowTankRaisesInkOutAndIdleLowersTheTargets()
        {
            using (var tending = new Tending())
            {
                TendingInkOutEventArgs inkOut = null;
                var raised = new ManualResetEventSlim();
                tending.Manager.InkOutEvent += (s, e) => { inkOut = e; raised.Set(); };
                tending.Manager.StartUpdateThread();
                // The purge leaves the colour tanks dry long enough to pass the 2-second
                // InkOutInterval set in the constructor. The event then names one of the four
                // colours with an EmptyLength past that interval.
                tending.Manager.InkControl.Purge("cmyk", 3.0);
                Assert.True(raised.Wait(15000));
                Assert.Contains(inkOut.EmptyColor, Colors);
                Assert.True(inkOut.EmptyLength > TimeSpan.FromSeconds(2));
                // The ink-out state is cleared before the tanks are filled back, so the rest of
                // the test runs as if no ink-out had happened.
                tending.Manager.SetInkOutState(false);
                tending.FillBack(Colors);

                // Idle cool-down lowers both heads and tanks to 30, so HeadsAreAtTemp turns false.
                // ActiveWarmup restores the head target of 42 and clears HeadsAreIdle.
                tending.Manager.IdleCoolDownHeads();
                tending.Manager.IdleCoolDownTanks();
                tending.NextPolls();
                Assert.True(tending.Manager.HeadsAreIdle && tending.Manager.TanksAreIdle);
                Assert.Equal(30, tending.Head("cyanA").HeadTemp, 0);
                Assert.Equal(30, tending.Tank("cyan").TankTemp, 0);
                Assert.False(tending.Manager.HeadsAreAtTemp());
                tending.Manager.ActiveWarmup();
                tending.NextPolls();
                Assert.Equal(42, tending.Head("cyanA").HeadTemp, 0);
                Assert.False(tending.Manager.HeadsAreIdle);
            }
        }

        /// <summary>
        /// The rules the readings rest on: each thermistor conversion, the at-temperature limits,
        /// how long a tank has read dry, and the head groups' averages.
        /// </summary>
        [Fact]
        public void TemperatureAndInkLevelRules()
        {
            // Each lookup class converts a raw count with its own table. With precision 0,
            // Assert.Equal rounds both sides to whole degrees before comparing.
            Assert.Equal(40, VoltageControllerTemperatureResistanceLookup.CountToTemperature(2175), 0);
            Assert.Equal(25, OldTemperatureResistanceLookup.CountToTemperature(512), 0);
            Assert.Equal(25, global::VeltaDex.TemperatureResistanceLookup.CountToTemperature(696), 0);

            // A reading of 39.9 is below the low limit of 40, so IsAtTemp is false; a reading
            // equal to the high limit of 47 counts as at temperature.
            var head = new TTecHeadStats { HeadTemp = 39.9, HighLimit = 47, LowLimit = 40 };
            Assert.False(head.IsAtTemp);
            head.HeadTemp = 47;
            Assert.True(head.IsAtTemp);

            // Setting Dry again after 100 ms does not restart the low-ink clock, so the duration
            // measured from the first Dry is at least 100 ms.
            var tank = new IrisTank { Color = "cyan", InkLevelStatus = HeaterDoubleBoard.FloatStatus.Dry };
            Thread.Sleep(100);
            tank.InkLevelStatus = HeaterDoubleBoard.FloatStatus.Dry;
            // The copy keeps its own status: after the original turns Wet and its duration drops
            // to zero, the copy still reports a non-zero duration.
            IrisTank copy = tank.GetCopy();
            Assert.True(copy.LowInkDuration >= TimeSpan.FromMilliseconds(100));
            tank.InkLevelStatus = HeaterDoubleBoard.FloatStatus.Wet;
            Assert.Equal(TimeSpan.Zero, tank.LowInkDuration);
            Assert.True(copy.LowInkDuration > TimeSpan.Zero);

            using (var tending = new Tending())
            {
                tending.Manager.StartUpdateThread();
                tending.NextPolls();
                // GetAverageHeadTemps gives the colour group's average first and the white group's
                // second, here 42 and 38.
                Assert.Equal(new[] { 42.0, 38.0 }, tending.Manager.GetAverageHeadTemps().Select(t => Math.Round(t)));
            }
        }
    
        /// <summary>
        /// The legacy two-board ink control (nothing in the window creates it) on its own boards:
        /// a head name it has no slot for is refused, and emptying the white runs both white pumps.
        /// </summary>
        [Fact]
        public void TheLegacyWhiteInkControlRunsItsBoards()
        {
            // The bulk ink sensor reads the same boards, so the test can watch the white pumps
            // through the InkLow4 and InkLow5 counts.
            var sensor = new BulkInkSensor();
            sensor.Init("bulk_ink_");
            using (sensor)
            using (var legacy = new IrisInkControlWhite(11.0, 7, 8, 10.0, 7, 8))
            {
                var purged = new ManualResetEventSlim();
                legacy.PurgeDoneEvent += (s, e) => purged.Set();
                Assert.Equal(11.0, legacy.MeniscusPressure);
                legacy.MeniscusPressure = 9.0;
                Assert.Equal(9.0, legacy.MeniscusPressure);
                Assert.False(legacy.ShutdownIsActive);
                double vacuum;
                bool shutdown;
                legacy.GetBoard2PressureAndShutdown(out vacuum, out shutdown);
                Assert.Equal(10.0, vacuum);
                legacy.PurgeColor(TimeSpan.FromMilliseconds(200));
                Assert.True(purged.Wait(5000));
                int white1 = sensor.GetBoardDataCounts().Value.InkLow4;
                // "orange" has no slot, so filling it and processing head events leaves the white1
                // count unchanged.
                legacy.Fill("orange", TimeSpan.FromSeconds(1));
                legacy.ProcessHeadEvents("white1");
                Assert.Equal(white1, sensor.GetBoardDataCounts().Value.InkLow4);
                legacy.Fill("white1", TimeSpan.FromSeconds(1));
                legacy.ProcessHeadEvents("white1");
                legacy.FillCancel("white1");
                // The counts are taken after the white1 fill is cancelled, so the comparison below
                // measures only the emptying.
                white1 = sensor.GetBoardDataCounts().Value.InkLow4;
                int white2 = sensor.GetBoardDataCounts().Value.InkLow5;
                legacy.StartEmptyWhite();
                legacy.ProcessHeadEvents("white2");
                legacy.CancelEmptyWhite();
                // Emptying white is expected to lower both white counts by the same 80.
                Assert.Equal(new[] { white1 - 80, white2 - 80 }, new int[] { sensor.GetBoardDataCounts().Value.InkLow4, sensor.GetBoardDataCounts().Value.InkLow5 });
            }
        }
    }
}
