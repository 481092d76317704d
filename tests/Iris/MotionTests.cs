/*
 * Drives IrisDMCMotion through homing, absolute and profiled moves, print passes, firmware
 * download and reset, then checks the motion-I/O board's e-stop and vacuum logic and the gantry
 * profiling dialog. Each motion test runs inside a PrinterFolder, opens the controller with the
 * shipped motion settings through Open, and homes both axes through HomeBoth before anything that
 * depends on zeroed positions. Events are caught into locals or ManualResetEventSlim so the
 * asserts can run after asynchronous completion. The profiling test changes a static step size and
 * a file beside the program, so it puts both back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.Iris;
using VeltaDex.Iris.Motion;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// IrisDMCMotion on the DMC stand-in, the motion-I/O board on the SiUSBXp stand-in, and the
    /// gantry profiling dialog over both, with the shipped motion settings.
    /// </summary>
    public class MotionTests
    {
        /// <summary>
        /// Constructs the controller from the config's MotionSettings and calls InitController
        /// before returning it, so callers get a ready controller; the caller owns it and disposes
        /// it.
        /// </summary>
        static IrisDMCMotion Open(IrisGlobalConfigObject config)
        {
            var motion = new IrisDMCMotion(config.MotionSettings);
            motion.InitController();
            return motion;
        }

        static void HomeBoth(IrisDMCMotion motion)
        {
            // Homing is started on both axes with no wait in between, so the two run together; the
            // flags are then polled for up to 5000 ms, and the test fails if either is still
            // false.
            motion.CarriageHome();
            motion.GantryHome();
            Assert.True(SpinWait.SpinUntil(() => motion.CarriageHasHomed && motion.GantryHasHomed, 5000));
        }

        [Fact]
        public void HomingSetsTheFlagsAndZeroesThePositions()
        {
            // The usings nest, so the controller is disposed before the PrinterFolder it was
            // opened in.
            using (new PrinterFolder())
            using (IrisDMCMotion motion = Open(new IrisGlobalConfigObject()))
            {
                var finished = new ManualResetEventSlim();
                var messages = new List<string>();
                motion.CarriageHomeFinishedEvent += (s, e) => finished.Set();
                motion.MotionInfoEvent += (s, message) => messages.Add(message);
                // The carriage is first moved to 12 and its homed flag cleared, so the homing
                // below has to set the flag again rather than find it already true.
                motion.CarriageMoveAbsolute(12);
                motion.WaitForCarriageMotionComplete();
                motion.SetCarriageHomeFlag(false);
                Assert.False(motion.CarriageHasHomed);

                HomeBoth(motion);
                // HomeBoth only watches the flags, so the finished event is awaited separately,
                // for up to a second more.
                Assert.True(finished.Wait(1000));
                Assert.Contains("The carriage is homed.", messages);
                // After homing, the carriage linear encoder and both gantry encoders and motor
                // positions all read zero.
                Assert.Equal(new[] { 0L, 0L, 0L, 0L, 0L }, new[] { motion.GetCarriageLinearEncoderCounts(), motion.GetXEncoderPosition(),
                    motion.GetYEncoderPosition(), motion.GetXMotorPosition(), motion.GetYMotorPosition() });
            }
        }

        [Fact]
        public void CarriageAndGantryEndWhereTheyAreSent()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                using (IrisDMCMotion motion = Open(config))
                {
                    HomeBoth(motion);
                    // The handler is attached after homing, so homing moves are not counted.
                    int starts = 0;
                    motion.MoveStartingEvent += (s, e) => starts++;
                    motion.CarriageMoveAbsolute(25.4);
                    // CarriageIsMoving is checked right after the command, so the move must still
                    // be in progress when CarriageMoveAbsolute returns.
                    Assert.True(motion.CarriageIsMoving());
                    motion.WaitForCarriageMotionComplete();
                    Assert.Equal(25.4, motion.GetCarriageLocationInches(), 3);
                    // Motor counts are inches times steps per inch: 25.4 × 5897 = 149783.8,
                    // compared after both sides are rounded to whole counts.
                    Assert.Equal(25.4 * 5897, motion.GetCarriageMotorEncoderCounts(), 0);
                    Assert.True(motion.CarriageEncoderIsOkay());

                    // Index 1 of the loaded profile is the target; after the move, the encoders
                    // must land exactly on that point's recorded encoder positions.
                    IrisGantryProfilePosition point = config.LoadGantryProfile("profile.xml")[1];
                    motion.GantryMoveAbsoluteMotorCounts(point.XMotorCounts, point.YMotorCounts);
                    Assert.True(motion.GantryIsMoving());
                    motion.WaitForGantryMotionComplete();
                    Assert.Equal(new[] { point.EncoderPositionX, point.EncoderPositionY }, new[] { motion.GetXEncoderPosition(), motion.GetYEncoderPosition() });
                    // The carriage move and the gantry move each raised MoveStartingEvent once,
                    // giving 2.
                    Assert.Equal(2, starts);

                    // With BeepOnMoves off, GantryMoveNoHunting(10) ends with the X encoder at 10
                    // × 25400 = 254000, and starts staying at 2 shows that this move raised no
                    // MoveStartingEvent.
                    motion.BeepOnMoves = false;
                    motion.GantryMoveNoHunting(10);
                    motion.WaitForGantryMotionComplete();
                    Assert.Equal(254000, motion.GetXEncoderPosition());
                    Assert.Equal(2, starts);
                }
            }
        }

        [Fact]
        public void ParkingAndCalibratingTheCarriage()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                using (IrisDMCMotion motion = Open(config))
                {
                    HomeBoth(motion);
                    // Homing alone leaves CarriageIsHome false; CarriageMoveHome parks the
                    // carriage, which then reads 0.5 inches from the homed zero.
                    Assert.False(motion.CarriageIsHome);
                    motion.CarriageMoveHome();
                    Assert.True(motion.CarriageIsHome);
                    Assert.Equal(0.5, motion.GetCarriageLocationInches(), 3);

                    string info = null;
                    motion.MotionInfoEvent += (s, message) => info = message;
                    // The setting is first changed to 5000, so the assert proves that
                    // CarriageCalibrate wrote 5897 back into the shared config object, reported it
                    // through MotionInfoEvent and left the carriage parked.
                    config.MotionSettings.CarriageMotorStepsPerInch = 5000;
                    motion.CarriageCalibrate();
                    Assert.Equal(5897, config.MotionSettings.CarriageMotorStepsPerInch, 0);
                    Assert.StartsWith("Carriage calibrated at 5897", info);
                    Assert.True(motion.CarriageIsHome);
                    Assert.True(motion.CarriageEncoderIsOkay());
                }
            }
        }

        /// <summary>
        /// A print pass: the carriage crosses, and the gantry moves on once it passes the trigger.
        /// </summary>
        [Fact]
        public void APrintPassMovesTheGantryAfterTheCarriagePassesTheTrigger()
        {
            using (new PrinterFolder())
            using (IrisDMCMotion motion = Open(new IrisGlobalConfigObject()))
            {
                HomeBoth(motion);
                // The carriage is sent to 20 inches and the gantry to motor counts 4000 and 4100,
                // but the gantry waits until the carriage passes 15, so right after the call the X
                // motor is still at 0.
                motion.StartPrintPass(20, 15, 4000, 4100);
                Assert.Equal(0, motion.GetXMotorPosition());
                motion.WaitForLastDropFired(20, 15);
                Assert.True(motion.GetCarriageLocationInches() >= 15);
                motion.WaitForPrintPassComplete();
                Assert.Equal(new[] { 4000L, 4100L }, new[] { motion.GetXMotorPosition(), motion.GetYMotorPosition() });
                Assert.Equal(20, motion.GetCarriageLocationInches(), 3);

                // This second pass runs from 20 back to 2 with its trigger at 5, so it checks the
                // reverse direction; the gantry X moves on to 6000.
                motion.StartPrintPass(2, 5, 6000, 6000);
                motion.WaitForPrintPassComplete();
                Assert.Equal(6000, motion.GetXMotorPosition());
            }
        }

        [Fact]
        public void FirmwareDownloadAndReset()
        {
            using (var folder = new PrinterFolder())
            using (IrisDMCMotion motion = Open(new IrisGlobalConfigObject()))
            {
                string error = null;
                motion.MotionError += (s, e) => error = e.Message;
                // The file is written by relative name but passed through folder.Path, so the two
                // must name the same directory; its lines end in carriage returns.
                File.WriteAllText("motion.dmc", "#AUTO\rEN\r");
                Assert.True(motion.DownloadAndBurnFirmware(Path.Combine(folder.Path, "motion.dmc")));
                Assert.Null(error);
                // A missing file makes DownloadAndBurnFirmware return false and raise MotionError,
                // whose message the handler captured.
                Assert.False(motion.DownloadAndBurnFirmware(Path.Combine(folder.Path, "missing.dmc")));
                Assert.StartsWith("The motion controller program could not be installed", error);

                HomeBoth(motion);
                // ResetController clears both homed flags, so the axes have to be homed again
                // after a reset.
                motion.ResetController();
                Assert.False(motion.CarriageHasHomed);
                Assert.False(motion.GantryHasHomed);
            }
        }

        [Fact]
        public void TheMotionBoardReadsTheEStopAndKeepsTheVacuum()
        {
            // The board is used on its own, with no printer folder and no controller.
            using (var motionIO = new T1000BootloaderMotionIOXpress())
            {
                motionIO.Init("irismotion_");
                Assert.Equal("2.0", motionIO.FirmwareVersion);
                Assert.False(motionIO.EStopEnabled);
                // Setting SIUSBXP_ESTOP to 1 makes EStopEnabled read true; it is cleared in
                // finally so that a failed assert cannot leave it set for later tests in the
                // process.
                Environment.SetEnvironmentVariable("SIUSBXP_ESTOP", "1");
                try
                {
                    Assert.True(motionIO.EStopEnabled);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SIUSBXP_ESTOP", null);
                }
                // Vacuum stays enabled after HeaterPowerEnable(false, false) and drops only when
                // TableVacuumEnable(false, false) is called.
                motionIO.LeftHeaterPowerEnable(true);
                motionIO.VacuumFootswitchEnable(true);
                motionIO.TableVacuumEnable(false, true);
                Assert.True(motionIO.VacuumIsEnabled);
                motionIO.HeaterPowerEnable(false, false);
                Assert.True(motionIO.VacuumIsEnabled);
                motionIO.TableVacuumEnable(false, false);
                Assert.False(motionIO.VacuumIsEnabled);
            }
        }

        /// <summary>
        /// The profiling dialog as the window starts it, with steps of 10 cm so it takes a few
        /// seconds: one position a step in profile.xml, which reads back. The dialog writes beside
        /// the running program (here the test host's folder), where the test puts back what was
        /// there.
        /// </summary>
        [Fact]
        public void ProfilingTheGantryWritesOnePositionAStep()
        {
            // The existing profile.xml beside the program is saved byte for byte, or noted as
            // absent, and the existing backups are listed, so finally can restore the file and
            // delete only the backups this run created.
            string profile = Path.Combine(Application.StartupPath, "profile.xml");
            byte[] shipped = File.Exists(profile) ? File.ReadAllBytes(profile) : null;
            string[] before = Directory.GetFiles(Application.StartupPath, "profileBackup*.xml");
            long step = GantryProfilingDialog.MicronMoveDistance;
            // The step is static and shared by every dialog in the process, so it is set to 100000
            // here and restored in finally.
            GantryProfilingDialog.MicronMoveDistance = 100000;
            try
            {
                using (new PrinterFolder())
                {
                    var config = new IrisGlobalConfigObject();
                    using (IrisDMCMotion motion = Open(config))
                    using (var dialog = new GantryProfilingDialog(motion, config))
                    {
                        var done = new ManualResetEventSlim();
                        dialog.ProfilingDone += (s, e) => done.Set();
                        HomeBoth(motion);
                        // Both axes are homed before StartProfiling; the dialog signals the end
                        // through ProfilingDone, which is awaited for up to a minute.
                        dialog.StartProfiling();
                        Assert.True(done.Wait(60000));
                        List<IrisGantryProfilePosition> positions = config.LoadGantryProfile(profile);
                        // The profile holds 15 positions, the first at X encoder 86360; each later
                        // one must pass ProfileDataIsOkay against the one before it, with 100000
                        // and 100, and must have Y motor counts twice its Y encoder position.
                        Assert.Equal(15, positions.Count);
                        Assert.Equal(86360, positions[0].EncoderPositionX);
                        for (int i = 1; i < positions.Count; i++)
                        {
                            Assert.True(positions[i].ProfileDataIsOkay(positions[i - 1], 100000, 100));
                            Assert.Equal(2 * positions[i].EncoderPositionY, positions[i].YMotorCounts);
                        }
                    }
                }
            }
            finally
            {
                // Restoring runs even when the test fails: the static step, then the profile
                // (deleted if there was none before), then any profileBackup files this run added.
                GantryProfilingDialog.MicronMoveDistance = step;
                if (shipped != null)
                    File.WriteAllBytes(profile, shipped);
                else
                    File.Delete(profile);
                foreach (string backup in Directory.GetFiles(Application.StartupPath, "profileBackup*.xml"))
                    if (Array.IndexOf(before, backup) < 0)
                        File.Delete(backup);
            }
        }
    }
}
