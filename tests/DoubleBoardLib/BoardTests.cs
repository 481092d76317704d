/*
 * Tests the heater, ink/vacuum and bulk ink board classes against simulated boards opened by
 * serial prefix ("ttec1000_ink_", "pump_vac_", "bulk_ink_"). Each test Inits its boards, acts,
 * asserts, and disposes in finally. Because tank and bottle levels carry over between tests, the
 * finally blocks put back what a test changed: pumps refill tanks, and disabled boards are
 * re-enabled. The last two tests need no board: they check the temperature/count conversion and
 * the marshalled sizes of the board messages.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DoubleBoardLib;
using VeltaDex;
using VeltaDex.USB;
using Xunit;

namespace Tests.DoubleBoardLib
{
    /// <summary>
    /// The heater, ink/vacuum and bulk ink boards on the simulated boards of stubs/siusbxp.c, which
    /// share one ink system (tanks filled by the pumps, drawn down by purging).
    /// </summary>
    public class BoardTests
    {
        static HeaterDoubleBoard.PIDSetting Pid(int celsius)
        {
            // Target is stored as the ADC count for the Celsius value and the gains are fixed, so
            // two settings made with the same temperature compare equal when read back.
            return new HeaterDoubleBoard.PIDSetting { RunCycle = 10, Target = TemperatureResistanceLookup.TemperatureToCount(celsius), Kp = 4, Ki = 2, Kd = 1, ILimit = 100 };
        }

        [Fact]
        public void HeaterConfigsReadBackAndDataFollowsTargetsOutputsAndEnables()
        {
            var board = new HeaterDoubleBoard();
            board.Init("ttec1000_ink_");
            try
            {
                var heater = new HeaterDoubleBoard.HeaterConfig(314, Pid(45), Pid(35), Pid(50), Pid(50));
                var supply = new HeaterDoubleBoard.SupplyConfig(20, Pid(40), 20, Pid(38));
                board.SetHeaterConfigs(heater);
                board.SetSupplyConfigs(supply);
                // The getters return nullable structs, and Value is compared field by field with
                // what was set.
                Assert.Equal(heater, board.GetHeaterConfigs().Value);
                Assert.Equal(supply, board.GetSupplyConfigs().Value);

                board.TurnOffHeaters();
                board.TurnOffWaterPump();
                Assert.False(board.GetBoardData(40, 38).Value.PumpOn);

                board.SetHeatersEnable(true, true, true, false);
                board.TurnOnWaterPump();
                board.TurnOnFan();
                var warm = board.GetBoardData(40, 38).Value;
                // The simulated thermistors settle on the PID targets given, 45 for Therm1 and 35
                // for Therm0. Precision 0 compares after rounding to whole degrees.
                Assert.Equal(45, TemperatureResistanceLookup.CountToTemperature(warm.ADCReading.Therm1), 0);
                Assert.Equal(35, TemperatureResistanceLookup.CountToTemperature(warm.ADCReading.Therm0), 0);
                Assert.True(warm.WaterHeater0SetPoint > 40);
                Assert.True(warm.PumpOn && warm.FanOn);
                // The three enabled heater channels report duty 50, and the disabled fourth
                // reports 0.
                Assert.Equal(new byte[] { 50, 50, 50, 0 }, new[] { warm.Heater0Duty, warm.Heater1Duty, warm.Heater2Duty, warm.Heater3Duty });
                Assert.NotEmpty(board.FirmwareVersion);
            }
            finally
            {
                // Heaters are switched off again even when an assertion fails, so later tests
                // start with them off.
                board.TurnOffHeaters();
                board.Dispose();
            }
        }

        [Fact]
        public void InkVacSetsVacuumsRunsPumpsAndPurgeGroupsAndSwitchesValves()
        {
            var inkVac = new InkVacDoubleBoard();
            var heater = new HeaterDoubleBoard();
            inkVac.Init("pump_vac_");
            heater.Init("ttec1000_ink_");
            try
            {
                inkVac.SetVacuums(new InkVacDoubleBoard.SingleVacuumState(13.0, 0.08, 8), new InkVacDoubleBoard.SingleVacuumState(11.5, 0.08, 4));
                var vacuums = inkVac.GetVacuumStatus();
                // The first argument of each SingleVacuumState comes back as that channel's vacuum
                // reading.
                Assert.Equal(13.0, vacuums.Vac0.VacuumReadingInches);
                Assert.Equal(11.5, vacuums.Vac1.VacuumReadingInches);
                Assert.Equal(0, inkVac.GetBoardStatus().ShutdownActive);

                // Purging draws the shared tanks down: afterwards float 0 reads dry and float 4
                // still wet.
                inkVac.RunPurgeGroup(2, 3);
                var floats = heater.GetBoardData(40, 40).Value.Floats;
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Dry, floats[0]);
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Wet, floats[4]);

                // The pump runs with valve 0 open and refills tank 0, so float 0 turns wet while
                // float 3 stays dry; float index 16 reads Invalid.
                inkVac.ValveOn(0);
                inkVac.RunPump(0, 2);
                inkVac.ValveOff(0);
                floats = heater.GetBoardData(40, 40).Value.Floats;
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Wet, floats[0]);
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Dry, floats[3]);
                Assert.Equal(HeaterDoubleBoard.FloatStatus.Invalid, floats[16]);
            }
            finally
            {
                // Pumps 1 to 3 refill the tanks the purge drew down, so later tests find them as
                // before.
                for (int pump = 1; pump < 4; pump++)
                    inkVac.RunPump(pump, 2);
                inkVac.Dispose();
                heater.Dispose();
            }
        }

        [Fact]
        public void BulkInkSensorReadsLevelsAndALowOneAsLow()
        {
            var sensor = new BulkInkSensor();
            var inkVac = new InkVacDoubleBoard();
            sensor.Init("bulk_ink_");
            inkVac.Init("pump_vac_");
            try
            {
                // Other tests' pumps share the bottles, so the level is taken as found, low or not;
                // bottle 9, which no pump draws, reads as not low.
                int before = sensor.GetBoardDataCounts().Value.InkLow5;
                inkVac.RunPump(5, 8);
                // Pump 5 run for 8 lowers bottle 5's count by exactly 320, 40 counts per unit.
                Assert.Equal(before - 320, sensor.GetBoardDataCounts().Value.InkLow5);
                Assert.True(sensor.GetBoardData()[5]);
                // GetBoardData gives one low flag per bottle; index 5 is now low.
                Assert.False(sensor.GetBoardData()[9]);
            }
            finally
            {
                sensor.Dispose();
                inkVac.Dispose();
            }
        }

        [Fact]
        public void AbsentBoardThrowsForStatusAndGivesNullData()
        {
            var inkVac = new InkVacDoubleBoard();
            var heater = new HeaterDoubleBoard();
            inkVac.Init("pump_vac_");
            heater.Init("ttec1000_ink_");
            // The boards are disabled after Init, so the open objects now meet an absent board.
            XpressTransportDevice.DisableDevice("pump_vac_");
            XpressTransportDevice.DisableDevice("ttec1000_ink_");
            try
            {
                // Status calls throw USBExpressDeviceException, while GetBoardData returns null
                // instead.
                Assert.Throws<USBExpressDeviceException>(() => inkVac.GetVacuumStatus());
                Assert.Throws<USBExpressDeviceException>(() => inkVac.GetBoardStatus());
                Assert.Null(heater.GetBoardData(40, 40));
            }
            finally
            {
                // Both boards are re-enabled before disposal, so later tests can open them.
                XpressTransportDevice.EnableDevice("pump_vac_");
                XpressTransportDevice.EnableDevice("ttec1000_ink_");
                inkVac.Dispose();
                heater.Dispose();
            }
        }

        [Fact]
        public void CountsAndTemperaturesConvertBothWays()
        {
            // Counts fall as temperature rises: 25 °C gives 696 and 45 °C gives 493.
            Assert.Equal((short)696, TemperatureResistanceLookup.TemperatureToCount(25));
            Assert.Equal((short)493, TemperatureResistanceLookup.TemperatureToCount(45));
            Assert.Equal(60, TemperatureResistanceLookup.CountToTemperature(TemperatureResistanceLookup.TemperatureToCount(60)), 0);
            // Counts beyond the table clamp to its ends: 1000 reads as 0 °C and 100 as 100 °C.
            Assert.Equal(0.0, TemperatureResistanceLookup.CountToTemperature(1000));
            Assert.Equal(100.0, TemperatureResistanceLookup.CountToTemperature(100));
            Assert.Equal(0, TemperatureResistanceLookup.GetOffsetTemperature(45.7, 0), 1);
        }

        [Fact]
        public void EveryBoardMessageFitsTheSixtyFourByteMessage()
        {
            // Gathers every nested type in the board assembly that derives from XpressMessage. The
            // count of 20 catches a message added or removed.
            var messages = typeof(HeaterDoubleBoard).Assembly.GetTypes()
                .SelectMany(t => t.GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                .Where(t => typeof(XpressMessage).IsAssignableFrom(t)).ToList();
            Assert.Equal(20, messages.Count);
            // Each message must marshal to between 2 and 64 bytes, the size of one message.
            Assert.All(messages, t => Assert.InRange(Marshal.SizeOf(t), 2, 64));
            // Fixed sizes pin the layouts of the config structs that are sent as message payloads.
            Assert.Equal(38, Marshal.SizeOf(typeof(HeaterDoubleBoard.HeaterConfig)));
            Assert.Equal(22, Marshal.SizeOf(typeof(HeaterDoubleBoard.SupplyConfig)));
            Assert.Equal(26, Marshal.SizeOf(typeof(InkVacDoubleBoard.SingleVacuumState)));
        }
    }
}
