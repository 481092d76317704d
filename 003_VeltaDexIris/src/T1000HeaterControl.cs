using System;
using System.Collections.Generic;
using System.Linq;
using VeltaDex.Iris;
using DoubleBoardLib;
using System.Threading;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Provides a readonly access to the Heater Dobule board data.
    /// </summary>
    public class HeaterData
    {
        /// <summary>
        /// Snapshot of the board data taken when this object was built; every getter reads this
        /// copy, so values never change after GetData returns.
        /// </summary>
        private DoubleBoardLib.HeaterDoubleBoard.BoardData data;

        /// <summary>
        /// Constructor for the HeaterData.
        /// </summary>
        /// <param name="data">The board data to map.</param>
        public HeaterData(DoubleBoardLib.HeaterDoubleBoard.BoardData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Shared across all HeaterData instances, so a tank registered once is visible to every
        /// snapshot. Registration is not locked, so register tanks before any reader uses the
        /// indexer.
        /// </summary>
        static Dictionary<string, InnerTank> tanks = new Dictionary<string, InnerTank>();
        /// <summary>
        /// Maps a tank name to the float index in BoardData.Floats and to one of the eight
        /// thermistor channels, Therm0 to Therm7.
        /// </summary>
        private struct InnerTank
        {
            public int FloatNumber;
            public int TempThermistor;
        }

        /// <summary>
        /// Static method to register a tank.
        /// </summary>
        /// <param name="tankName">The name of the tank to register.</param>
        /// <param name="floatNumber">The Heater Board ADC reading number for the float.</param>
        /// <param name="tempThermistor">The Heater Board ADC reading number for the thermistor.</param>
        public static void RegisterTank(string tankName, int floatNumber, int tempThermistor)
        {
            InnerTank tank = new InnerTank();
            tank.FloatNumber = floatNumber;
            tank.TempThermistor = tempThermistor;
            // Dictionary.Add throws ArgumentException on a duplicate name, so each tank can be
            // registered only once per process.
            tanks.Add(tankName, tank);
        }

        /// <summary>
        /// Gets the status of the specified tanks float.
        /// </summary>
        /// <param name="tankName">The name of the tank.</param>
        /// <returns>The float status.</returns>
        public TankHeaterData this[string tankName]
        {
            get
            {
                // A new object is built on every access, so callers get a fresh copy and cannot
                // change the snapshot through it.
                TankHeaterData tank = new TankHeaterData();
                tank.Name = tankName;
                if (tanks.ContainsKey(tankName))
                {
                    InnerTank innerTank = tanks[tankName];
                    // FloatNumber is used as an index with no range check; a number outside the
                    // Floats array throws here, not at registration.
                    tank.FloatStatus = data.Floats[innerTank.FloatNumber];
                    // Only channels 0 to 7 exist on the board; any other thermistor number gives a
                    // temperature of 0 rather than throwing.
                    switch (innerTank.TempThermistor)
                    {
                        case 0:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm0);
                            break;
                        case 1:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm1);
                            break;
                        case 2:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm2);
                            break;
                        case 3:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm3);
                            break;
                        case 4:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm4);
                            break;
                        case 5:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm5);
                            break;
                        case 6:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm6);
                            break;
                        case 7:
                            tank.TankTemperature = TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm7);
                            break;
                        default:
                            tank.TankTemperature = 0;
                            break;
                    }
                }
                else
                {
                    // An unregistered name does not throw; it reads as an empty tank at 0 degrees,
                    // so callers cannot tell a bad name from a real empty reading.
                    tank.FloatStatus = HeaterDoubleBoard.FloatStatus.Dry;
                    tank.TankTemperature = 0;
                }
                return tank;
            }
        }

        /// <summary>
        /// Gets the status of the recirculation pump.
        /// </summary>
        public bool PumpOn
        {
            get
            {
                return data.PumpOn;
            }
        }

        /// <summary>
        /// Retrieves the status of the head fan.
        /// </summary>
        public bool FanOn
        {
            get
            {
                return data.FanOn;
            }
        }

        /// <summary>
        /// Gets the setpoint for the water heater (head).
        /// </summary>
        public double WaterHeater0SetPoint
        {
            get
            {
                return data.WaterHeater0SetPoint;
            }
        }

        /// <summary>
        /// Gets the setpoint for the water heater (head).
        /// </summary>
        public double WaterHeater1SetPoint
        {
            get
            {
                return data.WaterHeater1SetPoint;
            }
        }

        /// <summary>
        /// The state of the cyan tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus CyanTankInkState
        {
            get
            {
                return data.Floats[0];
            }
        }

        /// <summary>
        /// The state of the magenta tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus MagentaTankInkState
        {
            get
            {
                return data.Floats[1];
            }
        }

        /// <summary>
        /// The state of the yellow tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus YellowTankInkState
        {
            get
            {
                return data.Floats[2];
            }
        }

        /// <summary>
        /// The state of the black tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus BlackTankInkState
        {
            get
            {
                return data.Floats[3];
            }
        }

        /// <summary>
        /// The state of the white A tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus WhiteATankInkState
        {
            get
            {
                return data.Floats[4];
            }
        }

        /// <summary>
        /// The state of the white B tank float.
        /// </summary>
        public DoubleBoardLib.HeaterDoubleBoard.FloatStatus WhiteBTankInkState
        {
            get
            {
                return data.Floats[5];
            }
        }

        /// <summary>
        /// Gets the temperature of the cyan tank.
        /// </summary>
        public double CyanTankTemperature
        {
            get
            {
                // Cyan, magenta, yellow and black all read Therm1, so these four properties always
                // return the same value.
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm1);
            }
        }

        /// <summary>
        /// Gets the temperature of the magenta tank.
        /// </summary>
        public double MagentaTankTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm1);
            }
        }

        /// <summary>
        /// Gets the temperature of the yellow tank.
        /// </summary>
        public double YellowTankTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm1);
            }
        }

        /// <summary>
        /// Gets the temperature of the black tank.
        /// </summary>
        public double BlackTankTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm1);
            }
        }

        /// <summary>
        /// Gets the temperature of the white A tank.
        /// </summary>
        public double WhiteATankTemperature
        {
            get
            {
                // Both white tanks read Therm0, so WhiteA and WhiteB always return the same value.
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm0);
            }
        }

        /// <summary>
        /// Gets the temperature of the white B tank.
        /// </summary>
        public double WhiteBTankTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm0);
            }
        }

        /// <summary>
        /// Gets the temperature of the water in the head.
        /// </summary>
        public double Water0Temperature
        {
            get
            {
                // The head water thermistors on Therm6 and Therm7 use
                // OldTemperatureResistanceLookup, while every other channel uses
                // TemperatureResistanceLookup. Keep the table that matches the sensor when
                // changing a channel.
                return OldTemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm6);
            }
        }
        /// <summary>
        /// Gets the temperature of the water flowing out of the water tank warmer.
        /// </summary>
        public double WaterTank0OutTemperature
        {
            get
            {
                // Loop 0 uses Therm2 for water in and Therm3 for water out; loop 1 uses Therm4 and
                // Therm5.
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm3);
            }
        }

        /// <summary>
        /// Gets the temperature of the water entering the water tank warmer.
        /// </summary>
        public double WaterTank0InTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm2);
            }
        }

        /// <summary>
        /// Gets the temperature of the water in the head.
        /// </summary>
        public double Water1Temperature
        {
            get
            {
                return OldTemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm7);
            }
        }

        /// <summary>
        /// Gets the temperature of the water flowing out of the water tank warmer.
        /// </summary>
        public double WaterTank1OutTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm5);
            }
        }

        /// <summary>
        /// Gets the temperature of the water entering the water tank warmer.
        /// </summary>
        public double WaterTank1InTemperature
        {
            get
            {
                return TemperatureResistanceLookup.CountToTemperature(data.ADCReading.Therm4);
            }
        }
    }

    /// <summary>
    /// Implements the heater control of the 1000.
    /// </summary>
    public class T1000HeaterControl : IDisposable
    {
        /// <summary>
        /// Fallback run cycles for settings that hold zero or a negative value, one for the four
        /// heaters and one for the two supplies.
        /// </summary>
        protected const int runCycleDefaultHeater = 100;
        protected const int runCycleDefaultSupply = 500;

        /// <summary>
        /// Name that identifies the heater USB board.
        /// </summary>
        private const string heaterBoardName = "ttec1000_ink_";
        /// <summary>
        /// Cuts off the heater if the temperature gets wild (about 70C).
        /// </summary>
        protected const short heaterCutOffLimit = 314;

        protected DoubleBoardLib.HeaterDoubleBoard heaterBoard;
        protected DoubleBoardLib.HeaterDoubleBoard.HeaterConfig heaterConfig;
        protected DoubleBoardLib.HeaterDoubleBoard.SupplyConfig supplyConfig;
        protected System.Timers.Timer heartbeatTimer;

        /// <summary>
        /// Serializes every board call from the timer thread and the caller threads, since the
        /// heartbeat fires on a thread-pool thread.
        /// </summary>
        private readonly object heaterSyncLock = new object();

        /// <summary>
        /// Head temperatures in Celsius that go into every GetBoardData request. They start at 30
        /// until UpdateHeadTemperatures supplies real readings.
        /// </summary>
        protected readonly int[] headTemps = new int[] { 30, 30 };
        
        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="inkSettings">The configuration file with settings.</param>
        public T1000HeaterControl(InkModuleSettings inkSettings)
        {
            // Replace a non-positive run cycle with the default before the settings are cast to
            // PIDSetting. Note that this writes into the caller's settings object.
            if (inkSettings.HeaterSettings.Heater0.RunCycle <= 0)
            {
                inkSettings.HeaterSettings.Heater0.RunCycle = runCycleDefaultHeater;
            }
            if (inkSettings.HeaterSettings.Heater1.RunCycle <= 0)
            {
                inkSettings.HeaterSettings.Heater1.RunCycle = runCycleDefaultHeater;
            }
            if (inkSettings.HeaterSettings.Heater2.RunCycle <= 0)
            {
                inkSettings.HeaterSettings.Heater2.RunCycle = runCycleDefaultHeater;
            }
            if (inkSettings.HeaterSettings.Heater3.RunCycle <= 0)
            {
                inkSettings.HeaterSettings.Heater3.RunCycle = runCycleDefaultHeater;
            }
            if (inkSettings.SupplySettings.Supply0.Settings.RunCycle <= 0)
            {
                inkSettings.SupplySettings.Supply0.Settings.RunCycle = runCycleDefaultSupply;
            }
            if (inkSettings.SupplySettings.Supply1.Settings.RunCycle <= 0)
            {
                inkSettings.SupplySettings.Supply1.Settings.RunCycle = runCycleDefaultSupply;
            }

            // The configs are built here but only sent to the board in Init, because the board
            // does not exist yet.
            heaterConfig = new HeaterDoubleBoard.HeaterConfig();
            heaterConfig.HeaterCutoff = heaterCutOffLimit;
            heaterConfig.InkHeater0 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater0;
            heaterConfig.InkHeater1 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater1;
            heaterConfig.WaterHeater0 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater2;
            heaterConfig.WaterHeater1 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater3;

            supplyConfig = new HeaterDoubleBoard.SupplyConfig();
            supplyConfig.Supply0HeaterOffset = inkSettings.SupplySettings.Supply0.SupplyHeaterOffset;
            supplyConfig.Supply0 = (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply0.Settings;
            supplyConfig.Supply1HeaterOffset = inkSettings.SupplySettings.Supply1.SupplyHeaterOffset;
            supplyConfig.Supply1 = (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply1.Settings;
        }

        /// <summary>
        /// Initializes the Heater Double Board and configuration files.
        /// </summary>
        public void Init()
        {
            lock (heaterSyncLock)
            {
                // Repeated calls do nothing while a board is open; after Dispose, a new board and
                // timer are created.
                if (null == heaterBoard)
                {
                    heaterBoard = new HeaterDoubleBoard();
                    // Open the board before pushing the configs; the Set calls below need an open
                    // connection.
                    heaterBoard.Init(heaterBoardName);
                    heaterBoard.SetHeaterConfigs(heaterConfig);
                    heaterBoard.SetSupplyConfigs(supplyConfig);
                    // Throw away any earlier timer so its Elapsed handler cannot fire twice.
                    if (null != heartbeatTimer)
                    {
                        heartbeatTimer.Stop();
                        heartbeatTimer.Dispose();
                        heartbeatTimer = null;
                    }
                    heartbeatTimer = new System.Timers.Timer(500);
                    heartbeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(heartbeatTimer_Elapsed);
                    heartbeatTimer.Start();
                }
            }
        }

        /// <summary>
        /// Disposes of this module and closes the USB port.
        /// </summary>
        public void Dispose()
        {
            lock (heaterSyncLock)
            {
                // Close the board first, under the lock, so a timer tick already waiting on the
                // lock finds heaterBoard null and skips the call.
                if (null != heaterBoard)
                {
                    heaterBoard.Dispose();
                    heaterBoard = null;
                }
                if (null != heartbeatTimer)
                {
                    heartbeatTimer.Stop();
                    heartbeatTimer.Dispose();
                    heartbeatTimer = null;
                }
            }
        }

        /// <summary>
        /// Heartbeat: polls the board so it keeps receiving the current head temperatures. The
        /// returned data is thrown away.
        /// </summary>
        void heartbeatTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (heaterSyncLock)
            {
                if (null != heaterBoard)
                {
                    // Each poll sends the latest head temperatures, so the board always works with
                    // the most recent values passed to UpdateHeadTemperatures.
                    heaterBoard.GetBoardData(headTemps[0], headTemps[1]);
                }
            }
        }

        /// <summary>
        /// Gets the sensor data from the Heater Double Board.
        /// </summary>
        /// <returns>A Heater Data object.</returns>
        public HeaterData GetData()
        {
            DoubleBoardLib.HeaterDoubleBoard.BoardData? data;
            lock (heaterSyncLock)
            {
                data = null;
                if (heaterBoard != null)
                {
                    data = heaterBoard.GetBoardData(headTemps[0], headTemps[1]);
                }
                if (data != null)
                {
                    return new HeaterData(data.Value);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns all heaters on.
        /// </summary>
        public void TurnOnHeaters()
        {
            lock (heaterSyncLock)
            {
                if (null != heaterBoard)
                {
                    heaterBoard.TurnOnHeaters();
                }
            }
        }
     
        /// <summary>
        /// Turns all heaters off.
        /// </summary>
        public void TurnOffHeaters()
        {
            lock (heaterSyncLock)
            {
                if (null != heaterBoard)
                {
                    heaterBoard.TurnOffHeaters();
                }
            }
        }

        /// <summary>
        /// Updates the heater board settings.
        /// </summary>
        /// <param name="inkSettings">The new heater board settings.</param>
        public void UpdateSettings(InkModuleSettings inkSettings)
        {
            // Writes the new PID settings into the live configs and pushes them. Unlike the
            // constructor, this does not default non-positive run cycles, and it does not reset
            // HeaterCutoff.
            lock (heaterSyncLock)
            {
                heaterConfig.InkHeater0 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater0;
                heaterConfig.InkHeater1 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater1;
                heaterConfig.WaterHeater0 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater2;
                heaterConfig.WaterHeater1 = (HeaterDoubleBoard.PIDSetting)inkSettings.HeaterSettings.Heater3;
                supplyConfig.Supply0HeaterOffset = inkSettings.SupplySettings.Supply0.SupplyHeaterOffset;
                supplyConfig.Supply0 = (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply0.Settings;
                supplyConfig.Supply1HeaterOffset = inkSettings.SupplySettings.Supply1.SupplyHeaterOffset;
                supplyConfig.Supply1 = (HeaterDoubleBoard.PIDSetting)inkSettings.SupplySettings.Supply1.Settings;
                // Reload runs inside this lock, which it does not take itself.
                Reload();
            }
        }
        
        /// <summary>
        /// Sets the temperature of the ink tanks.
        /// </summary>
        /// <param name="temp">The target temperature in Celsius.</param>
        public void SetTankTemps(int temp)
        {
            lock (heaterSyncLock)
            {
                // With no board open, the new target is dropped and not stored either, so a later
                // Init or Reload still sends the old target.
                if (heaterBoard != null)
                {
                    // Targets are stored as ADC counts, so the Celsius value is converted with the
                    // same table used to read the tank thermistors.
                    heaterConfig.InkHeater0.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    heaterConfig.InkHeater1.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    heaterBoard.SetHeaterConfigs(heaterConfig);
                }
            }
        }

        /// <summary>
        /// Sets the temperature of the internal ink tanks without updating the configuration. Use for the Clean operation only.
        /// </summary>
        /// <param name="temp">The target temperature in Celsius.</param>
        public void SetTemporaryTankTemps(int temp)
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    // The clone is changed and sent while the stored heaterConfig is left alone,
                    // so a later Reload or UpdateSettings puts back the configured targets.
                    DoubleBoardLib.HeaterDoubleBoard.HeaterConfig temporaryConfig = heaterConfig.Clone();
                    temporaryConfig.InkHeater0.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    temporaryConfig.InkHeater1.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    heaterBoard.SetHeaterConfigs(temporaryConfig);
                }
            }
        }

        /// <summary>
        /// Sets the temperature of the heads.
        /// </summary>
        /// <param name="temp">The target temperature in Celsius.</param>
        public void SetHeadTemps(int temp)
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    // Both head supplies get the same target. Use the two-argument overload to
                    // give each group its own target.
                    supplyConfig.Supply0.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    supplyConfig.Supply1.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    heaterBoard.SetSupplyConfigs(supplyConfig);
                }
            }
        }
        
        /// <summary>
        /// Sets the temperature of the heads.
        /// </summary>
        /// <param name="tempGroup0">The target temperature of head group 0 in Celsius.</param>
        /// <param name="tempGroup1">The target temperature of head group 1 in Celsius.</param>
        public void SetHeadTemps(int tempGroup0, int tempGroup1)
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    supplyConfig.Supply0.Target = TemperatureResistanceLookup.TemperatureToCount(tempGroup0);
                    supplyConfig.Supply1.Target = TemperatureResistanceLookup.TemperatureToCount(tempGroup1);
                    heaterBoard.SetSupplyConfigs(supplyConfig);
                }
            }
        }
        /// <summary>
        /// Sets the temperature of the heads without updating the configuration. Use for the Clean operation only.
        /// </summary>
        /// <param name="temp">The target temperature in Celsius.</param>
        public void SetTemporaryHeadTemps(int temp)
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    // Same pattern as SetTemporaryTankTemps: only the clone is sent, so Reload
                    // puts back the stored supply targets.
                    DoubleBoardLib.HeaterDoubleBoard.SupplyConfig temporaryConfig = supplyConfig.Clone();
                    temporaryConfig.Supply0.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    temporaryConfig.Supply1.Target = TemperatureResistanceLookup.TemperatureToCount(temp);
                    heaterBoard.SetSupplyConfigs(temporaryConfig);
                }
            }
        }

        /// <summary>
        /// Turns on the water pump.
        /// </summary>
        public void TurnOnWaterPump()
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    heaterBoard.TurnOnWaterPump();
                }
            }
        }

        /// <summary>
        /// Turns off the water pump.
        /// </summary>
        public void TurnOffWaterPump()
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    heaterBoard.TurnOffWaterPump();
                }
            }
        }

        /// <summary>
        /// Turns on the fan.
        /// </summary>
        public void TurnOnFan()
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    heaterBoard.TurnOnFan();
                }
            }
        }

        /// <summary>
        /// Turns off the fan.
        /// </summary>
        public void TurnOffFan()
        {
            lock (heaterSyncLock)
            {
                if (heaterBoard != null)
                {
                    heaterBoard.TurnOffFan();
                }
            }
        }
        
        /// <summary>
        /// This method configures the two retrieved head temperatures.
        /// These values are used in the Heater Board config packets.
        /// </summary>
        /// <param name="headTempList">The retrieved head temperatures; the first two are used.</param>
        public void UpdateHeadTemperatures(IList<int> headTempList)
        {
            lock (heaterSyncLock)
            {
                // Lists that are null or shorter than two are ignored, and the previous
                // temperatures are kept. Entries past the second are not used.
                if (null != headTempList && headTempList.Count >= 2)
                {
                    headTemps[0] = headTempList[0];
                    headTemps[1] = headTempList[1];
                }
            }
        }

        /// <summary>
        /// Reloads the configuration onto the heater board.
        /// </summary>
        public void Reload()
        {
            // Does not take the lock; callers that run alongside other board calls should hold
            // heaterSyncLock, as UpdateSettings does.
            if (heaterBoard != null)
            {
                heaterBoard.SetHeaterConfigs(heaterConfig);
                heaterBoard.SetSupplyConfigs(supplyConfig);
            }
        }

        /// <summary>
        /// Retrieves the firmware of the control board.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // Throws NullReferenceException if called before Init or after Dispose.
                return heaterBoard.FirmwareVersion;
            }
        }
    }
}
