/*
 * Keeps a live model of each print head (voltage, temperature, targets) and each ink tank
 * (temperature, float state), fed by a heater board, an ink and vacuum controller and a voltage
 * board. The constructor builds the models and board objects but starts nothing; StartUpdateThread
 * turns on pumps and heaters and then starts two loops. TendingThread polls the heater and voltage
 * boards about once a second, refreshes the models and signals AutoFillThread. AutoFillThread then
 * reads vacuum, runs short fills for low tanks and raises low-ink and ink-out notices. Heater
 * board calls are serialized on inkModuleLock and some ink-control calls on inkControlLock;
 * clearing runUpdateLoop ends both loops, and the tending loop turns pumps and heaters off as it
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using VeltaDex;
using VeltaDex.Global;
using VeltaDex.USB;
using System.Runtime.CompilerServices;
using static DoubleBoardLib.HeaterDoubleBoard;

namespace VeltaDex.Iris {
    /// <summary>
    /// Encapsulates T-Tec 1000 feature set, using model view architecture.
    /// </summary>
    public class TTecTending : IDisposable, ILog {
        #region Private Constants
        /// <summary>
        /// Device name passed to XpressTransportDevice when ReInitHeaterBoard power-cycles the
        /// heater board.
        /// </summary>
        private const string inkModuleName = "ttec1000_ink_";
        #endregion

        #region Private Variables
        /// <summary>
        /// Held around the ink-control calls in SetInkOutState and around the per-tank pass of
        /// AutoFillThread, so cancelling every fill does not interleave with head-event processing.
        /// </summary>
        private object inkControlLock = new object();
        /// <summary>
        /// Serializes inkModule calls between the tending thread, ReInitHeaterBoard and the public
        /// heater, pump and idle methods; ReInitHeaterBoard replaces the instance while holding it,
        /// so callers that take this lock do not use a board that is being swapped.
        /// </summary>
        private object inkModuleLock = new object();

        /// <summary>
        /// Exposes heater module communication.
        /// </summary>
        private T1000HeaterControl inkModule;

        /// <summary>
        /// Exposes vacuum motor communication and ink filling/recirculation control.
        /// </summary>
        private T1000InkControl inkControl;

        /// <summary>
        /// Exposes voltage board communication.
        /// </summary>
        private T660VoltageController voltageController;

        /// <summary>
        /// Created only when the constructor is told a bulk ink sensor is present; otherwise null,
        /// and GetBulkInkSensorData returns null.
        /// </summary>
        private T1000BulkInkSensor bulkInkSensor;

        /// <summary>
        /// Upper heater limit.
        /// </summary>
        private double tempSetHighLimit = 60.0;

        /// <summary>
        /// Lower heater limit.
        /// </summary>
        private double tempSetLowLimit = 25.0;

        /// <summary>
        /// List of head modulues used by tender.
        /// </summary>
        private List<TTecHeadStats> headModules;

        /// <summary>
        /// Pause at the end of every pass of both loops, so a cycle lasts this long plus its work;
        /// it also sets how long Dispose may wait for a loop to see runUpdateLoop cleared.
        /// </summary>
        private TimeSpan updateThreadLoopInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Manual-reset and never reset here: set after the first good tending cycle, so
        /// AutoFillThread waits on it only until heater data first arrives, and not on later
        /// restarts.
        /// </summary>
        private ManualResetEvent inkPollingStart = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset: set after each good tending cycle and consumed by the autofill wait, so the
        /// fill pass runs at most once per fresh set of tank data.
        /// </summary>
        private AutoResetEvent tankDataUpdated = new AutoResetEvent(false);

        /// <summary>
        /// Thread object to perform main tender update loop, such as heater and voltage board data 
        /// polling, error correction, and updates.
        /// </summary>
        private Thread updateThread;
        /// <summary>
        /// Runs AutoFillThread; started and replaced together with updateThread in
        /// StartUpdateThread.
        /// </summary>
        private Thread inkUpdateThread;

        /// <summary>
        /// Defines when update thread loop terminates.
        /// </summary>
        private bool runUpdateLoop;

        /// <summary>
        /// Supplies vacuum setup, print-start offsets, sleep temperatures, ink-out interval and
        /// print-delay settings; headSettings gives the head list and inkModuleSettings the heater
        /// and supply targets.
        /// </summary>
        private IrisCarriageConfigurationSection carriageSettings;
        private IrisHeadDefinitionConfigurationSection headSettings;
        private InkModuleSettings inkModuleSettings;
        private bool whitePrinter;

        /// <summary>
        /// Read by AutoFillThread on every pass, so a change through AutoFillEnabled takes effect
        /// on the next cycle.
        /// </summary>
        private bool autofillEnabled;

        private bool whiteRecirculationEnabled;

        private bool bulkInkSensorActive;

        /// <summary>
        /// One tank per lowercase first color of a head's Color list, shared by every head of that
        /// color.
        /// </summary>
        private Dictionary<string, IrisTank> tankModules;

        /// <summary>
        /// Set by AutoFillThread when it raises InkOutEvent and changed through SetInkOutState;
        /// while true, no further ink-out events are raised.
        /// </summary>
        private bool inkOutState;

        /// <summary>
        /// Set through ResetHeaterBoard; the tending loop re-initializes the board after its next
        /// good cycle and clears it.
        /// </summary>
        private bool resetHeaterBoard;

        /// <summary>
        /// Volatile so the purge thread started by StartEmptyingWhite sees the write made by
        /// CancelEmptyingWhite.
        /// </summary>
        private volatile bool emptyingWhite;

        /// <summary>
        /// Whether the heads are held at their idle temperature.
        /// </summary>
        private bool headsIdle;

        /// <summary>
        /// Whether the tanks are held at their idle temperature.
        /// </summary>
        private bool tanksIdle;

        /// <summary>
        /// Water0 current temperature.
        /// </summary>
        private double water0Temp;
        /// <summary>
        /// Inlet and outlet readings for water loop 0, copied from each good heater data sample.
        /// </summary>
        private double water0InTemp;
        private double water0OutTemp;

        /// <summary>
        /// Water1 current temperature.
        /// </summary>
        private double water1Temp;
        /// <summary>
        /// Inlet and outlet readings for water loop 1, copied alongside loop 0.
        /// </summary>
        private double water1InTemp;
        private double water1OutTemp;
        #endregion

        #region Events
        /// <summary>
        /// Used anytime a new representation of heater data is available.
        /// </summary>
        public event GenericEventHandler<IrisBootloaderInkModule.DataUpdatedEventArgs> TendingValuesUpdatedEvent;
        /// <summary>
        /// Raised by AutoFillThread on every pass with the two vacuum readings.
        /// </summary>
        public event GenericEventHandler<InkValuesUpdatedEventArgs> InkValuesUpdatedEvent;
        /// <summary>
        /// Raised at most once per InkOutInterval, and only while inkOutState is false.
        /// </summary>
        public event GenericEventHandler<TendingInkOutEventArgs> InkOutEvent;
        /// <summary>
        /// Raised once the pump shutdown flag has persisted past its threshold; the autofill loop
        /// then ends.
        /// </summary>
        public event EventHandler PumpShutdownEvent;
        /// <summary>
        /// Raised when the heater board has failed to answer for the full failure threshold and the
        /// tending loop has stopped.
        /// </summary>
        public event EventHandler HeaterModuleAbsentEvent;
        /// <summary>
        /// Started and Finished come from UpdateHeadTemperatures: exactly one of the two is raised
        /// on every tending cycle, not only when the state changes.
        /// </summary>
        public event EventHandler HalfHeadOvertempStartedEvent;
        public event EventHandler HalfHeadOvertempFinishedEvent;
        #endregion

        /// <summary>
        /// Constructor setting parameters and starting tender update loop, with variables defining target temperature.
        /// </summary>
        /// <param name="carriageSettings">IrisCarriageConfigurationSection object defining target temperatures.</param>
        /// <param name="headSettings"></param>
        /// <param name="inkModuleSettings"></param>
        /// <param name="voltageController"></param>
        /// <param name="whitePrinter"></param>
        /// <param name="bulkInkSensorActive"></param>
        public TTecTending(IrisCarriageConfigurationSection carriageSettings, IrisHeadDefinitionConfigurationSection headSettings, InkModuleSettings inkModuleSettings, T660VoltageController voltageController, bool whitePrinter, bool bulkInkSensorActive) {
            this.carriageSettings = carriageSettings;
            this.headSettings = headSettings;
            this.inkModuleSettings = inkModuleSettings;
            this.voltageController = voltageController;
            this.whitePrinter = whitePrinter;
            this.bulkInkSensorActive = bulkInkSensorActive;

            autofillEnabled = carriageSettings.AutoFillEnabled;
            whiteRecirculationEnabled = carriageSettings.WhiteRecirculationEnabled;

            // Threads are only created here; StartUpdateThread starts them.
            runUpdateLoop = false;
            updateThread = new Thread(new ThreadStart(TendingThread));
            inkUpdateThread = new Thread(new ThreadStart(AutoFillThread));

            headModules = new List<TTecHeadStats>();
            tankModules = new Dictionary<string, IrisTank>();

            headsIdle = false;
            tanksIdle = false;

            // These subscriptions are removed again in Dispose.
            voltageController.TemperatureOutOfRangeErrorEvent += TemperatureRangeErrorHandler;
            voltageController.NoAdcResponseEvent += new EventHandler(voltageController_NoAdcResponseEvent);
            voltageController.BadAdcResponseEvent += new EventHandler(voltageController_BadAdcResponseEvent);

            // The heater board is opened and initialized here, before StartUpdateThread turns on
            // its pumps and heaters.
            inkModule = new T1000HeaterControl(inkModuleSettings);
            inkModule.Init();
            // First three values configure the color vacuum, the last three the white vacuum.
            inkControl = new T1000InkControl(
                carriageSettings.VacuumTargetInches,
                carriageSettings.VacuumErrorRange,
                carriageSettings.VacuumReadingFilter,
                carriageSettings.WhiteVacuumTargetInches,
                carriageSettings.WhiteVacuumErrorRange,
                carriageSettings.WhiteVacuumReadingFilter);
            if (bulkInkSensorActive) {
                bulkInkSensor = new T1000BulkInkSensor();
                bulkInkSensor.Init();
            }
            else {
                bulkInkSensor = null;
            }

            // Builds the head and tank models from configuration, so it must follow the settings
            // assignments above.
            this.InitHeads();
        }

        /// <summary>
        /// Logged with the final flag true, unlike the two entries from
        /// TemperatureRangeErrorHandler.
        /// </summary>
        void voltageController_BadAdcResponseEvent(object sender, EventArgs e) {
            this.FireLogEvent(new LogEventArgs("ISI", "Voltage controller returned zero bytes.", EventLogEntryType.Error, 0, 0, true));
        }

        void voltageController_NoAdcResponseEvent(object sender, EventArgs e) {
            this.FireLogEvent(new LogEventArgs("ISI", "Voltage controller failed to respond.", EventLogEntryType.Error, 0, 0, true));
        }

        /// <summary>
        /// Formats each ADC byte as two hex digits and each temperature to two decimals, each
        /// followed by ", ", then logs a short notice and a second entry holding the data; bytes 10
        /// and 255 become "0a, ff, ".
        /// </summary>
        private void TemperatureRangeErrorHandler(object sender, TemperatureRangeErrorEventArgs e) {
            StringBuilder adcCountsValues = new StringBuilder();
            StringBuilder temperaturesValues = new StringBuilder();

            foreach (byte adcByte in e.AdcCounts) {
                adcCountsValues.AppendFormat("{0:x2}, ", adcByte);
            }

            foreach (double temp in e.Temperatures) {
                temperaturesValues.AppendFormat("{0:f2}, ", temp);
            }

            string eventMessage = string.Format("ADC counts: {0}\nConverted temperatures:  {1}",
                adcCountsValues.ToString(), temperaturesValues.ToString());

            this.FireLogEvent(new LogEventArgs("ISI", "Received bad data from voltage controller.  Check the event log to see the data.", EventLogEntryType.Error, 0, 0, false));
            this.FireLogEvent(new LogEventArgs("ISI", String.Format("Bad temperature data:\n{0}", eventMessage), EventLogEntryType.Error, 0, 0, false));
        }

        /// <summary>
        /// Stops the update threads when this object is disposed, then releases what it holds.
        /// </summary>
        public void Dispose() {
            // Subscribers are dropped first, before the loops are told to stop.
            TendingValuesUpdatedEvent = null;
            LogEvent = null;

            // StopUpdateThread only clears the flag; each loop ends after its current pass and
            // sleep. The waits pump Windows messages while polling IsAlive so the calling UI
            // thread stays responsive, and they must finish first because TendingThread still uses
            // inkModule to turn pumps and heaters off.
            StopUpdateThread();
            if (updateThread != null) {
                while(updateThread.IsAlive) {
                    Application.DoEvents();
                }
            }
            if (inkUpdateThread != null) {
                while (inkUpdateThread.IsAlive) {
                    Application.DoEvents();
                }
            }

            // With the threads ended, the voltage controller's handlers are detached and the
            // boards and wait handles this object made are released.
            voltageController.TemperatureOutOfRangeErrorEvent -= TemperatureRangeErrorHandler;
            voltageController.NoAdcResponseEvent -= new EventHandler(voltageController_NoAdcResponseEvent);
            voltageController.BadAdcResponseEvent -= new EventHandler(voltageController_BadAdcResponseEvent);
            inkModule.Dispose();
            if (bulkInkSensor != null)
                bulkInkSensor.Dispose();
            inkPollingStart.Close();
            tankDataUpdated.Close();
        }

        /// <summary>
        /// Acts only when heads or tanks were idled: both flags are cleared and the heater board is
        /// reloaded; otherwise nothing happens.
        /// </summary>
        public void ActiveWarmup() {
            if (headsIdle || tanksIdle) {
                headsIdle = false;
                tanksIdle = false;
                lock (inkModuleLock) {
                    inkModule.Reload();
                }
            }
        }

        /// <summary>
        /// The flag and the temporary tank temperature are set under the same lock; the sleep
        /// temperature is truncated to an int.
        /// </summary>
        public void IdleCoolDownTanks() {
            lock (inkModuleLock) {
                tanksIdle = true;
                inkModule.SetTemporaryTankTemps((int)this.carriageSettings.SleepStateTankTemp);
            }
        }

        /// <summary>
        /// Same as the tank version, for the heads, using the sleep head temperature.
        /// </summary>
        public void IdleCoolDownHeads() {
            lock (inkModuleLock) {
                headsIdle = true;
                inkModule.SetTemporaryHeadTemps((int)this.carriageSettings.SleepStateHeadTemp);
            }
        }

        public void UpdateTankTemp(double temperature) {
            // Accepts 25 to 60 inclusive, the bounds held in tempSetLowLimit and tempSetHighLimit;
            // nothing changes when the value is rejected.
            if (temperature > tempSetHighLimit || temperature < tempSetLowLimit) {
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");
            }

            // With 45 and offsets of 2 (high) and 3 (low), tanks get limits 47 and 42; the board
            // receives the truncated target, so 45.7 is sent as 45 while the models keep 45.7.
            double upperLimit = temperature + this.carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double lowerLimit = temperature - this.carriageSettings.HeadPrintStartTemperatureOffsetLow;
            lock (inkModuleLock) {
                inkModule.SetTankTemps((int)temperature);
            }

            // Every tank gets the same target and band, whatever its color group.
            foreach (IrisTank tank in this.tankModules.Values) {
                tank.TargetTankTemp = temperature;
                tank.HighLimit = upperLimit;
                tank.LowLimit = lowerLimit;
            }
        }

        public void UpdateHeadTemps(double group0Temp, double group1Temp) {
            // Group 0 is heads whose names start with one of these lowercase strings
            // (case-sensitive); every other head, such as a white one, is group 1.
            List<string> group0Color = new List<string>() { "cyan", "magenta", "yellow", "black" };

            // Both values are checked before anything is sent or stored.
            if (group0Temp > tempSetHighLimit || group0Temp < tempSetLowLimit) {
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");
            }

            if (group1Temp > tempSetHighLimit || group1Temp < tempSetLowLimit) {
                throw new ArgumentOutOfRangeException("Temperature must be less than 60 degrees and greater than 25 degrees.");
            }

            double group0UpperLimit = group0Temp + this.carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double group0LowerLimit = group0Temp - this.carriageSettings.HeadPrintStartTemperatureOffsetLow;
            double group1UpperLimit = group1Temp + this.carriageSettings.HeadPrintStartTemperatureOffsetHigh;
            double group1LowerLimit = group1Temp - this.carriageSettings.HeadPrintStartTemperatureOffsetLow;
            lock (inkModuleLock) {
                // Both targets are truncated to int for the board.
                inkModule.SetHeadTemps((int)group0Temp, (int)group1Temp);
            }

            foreach (TTecHeadStats head in this.headModules) {
                if (group0Color.Find(s => head.Name.StartsWith(s)) != null) {
                    head.TargetTemp = group0Temp;
                    head.HighLimit = group0UpperLimit;
                    head.LowLimit = group0LowerLimit;
                }
                else {
                    head.TargetTemp = group1Temp;
                    head.HighLimit = group1UpperLimit;
                    head.LowLimit = group1LowerLimit;
                }
            }

            // Written back into the shared settings object, the same fields InitHeads reads for
            // head targets.
            this.inkModuleSettings.SupplySettings.Supply0.Settings.TargetDegrees = group0Temp;
            this.inkModuleSettings.SupplySettings.Supply1.Settings.TargetDegrees = group1Temp;
        }

        public event LogEventDelegate<LogEventArgs> LogEvent;
        /// <summary>
        /// Fires the global log event.
        /// </summary>
        /// <param name="e"></param>
        public void FireLogEvent(LogEventArgs e) {
            // Raised only when a handler is attached; otherwise the entry is dropped.
            if (LogEvent != null) {
                LogEvent(this, e);
            }
        }
        /// <summary>
        /// Builds the event arguments from the parts and raises them the same way.
        /// </summary>
        public void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay) {
            if (LogEvent != null) {
                LogEvent(this, new VeltaDex.Global.LogEventArgs(eventSource, eventMessage, eventEntryType, id, eventCategory, statusDisplay));
            }
        }

        #region Private Methods

        /// <summary>
        /// Creates one stats object per configured head and one tank per distinct color, setting
        /// each target and its print-start band from configuration.
        /// </summary>
        private void InitHeads() {
            List<string> group0Color = new List<string>() { "cyan", "magenta", "yellow", "black" };

            foreach (TTecHeadElement head in this.headSettings.HeadProperties) {
                TTecHeadStats headModule = new TTecHeadStats();
                headModule.Address = head.Address;
                headModule.Name = head.Name;
                headModule.FireVoltageAdjustment = head.FireVoltageAdjustment;
                // Heads are grouped by the same name-prefix test as in UpdateHeadTemps, taking
                // their target from the Supply0 or Supply1 settings.
                if (group0Color.Find(s => head.Name.StartsWith(s)) != null) {
                    headModule.TargetTemp = this.inkModuleSettings.SupplySettings.Supply0.Settings.TargetDegrees;
                }
                else {
                    headModule.TargetTemp = this.inkModuleSettings.SupplySettings.Supply1.Settings.TargetDegrees;
                }

                headModule.HighLimit = headModule.TargetTemp + this.carriageSettings.HeadPrintStartTemperatureOffsetHigh;
                headModule.LowLimit = headModule.TargetTemp - this.carriageSettings.HeadPrintStartTemperatureOffsetLow;

                // Only the first comma-separated color names the tank, lowercased: a Color of
                // "White1,White" gives the key "white1". A Color with no entries leaves the array
                // empty, so the index throws.
                string[] headColor = head.Color.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string headColorName = headColor[0].ToLower();

                headModules.Add(headModule);
                // The first head of each color creates the tank; later heads of that color share
                // it.
                if (!this.tankModules.ContainsKey(headColorName)) {
                    IrisTank tank = new IrisTank();
                    tank.Color = headColorName;
                    // Tanks use the same prefix test on their color, but take their target from
                    // the heater settings rather than the supply settings used for heads.
                    if (group0Color.Find(s => tank.Color.StartsWith(s)) != null) {
                        tank.TargetTankTemp = this.inkModuleSettings.HeaterSettings.Heater0.TargetDegrees;
                    }
                    else {
                        tank.TargetTankTemp = this.inkModuleSettings.HeaterSettings.Heater1.TargetDegrees;
                    }

                    tank.HighLimit = tank.TargetTankTemp + this.carriageSettings.HeadPrintStartTemperatureOffsetHigh;
                    tank.LowLimit = tank.TargetTankTemp - this.carriageSettings.HeadPrintStartTemperatureOffsetLow;

                    this.tankModules.Add(headColorName, tank);
                }
            }
        }

        public void StartUpdateThread() {
            // Both threads start together, and only if neither is running. A Thread object can be
            // started only once, so threads that have run and ended are replaced.
            if (updateThread != null && !updateThread.IsAlive && this.inkUpdateThread != null && !this.inkUpdateThread.IsAlive) {
                //Start pumps

                //If an exception is thrown when attempting to write to an invalid heater board
                //we must assume a board was removed and no communication could be attempted.
                //This runs on the caller's thread, so the caller receives the exception.
                try {
                    // Pumps go on before heaters; the GetData check then confirms the board
                    // answers.
                    this.WaterPumpsOn();
                    this.HeatersOn();
                    // A board that does not answer is routed into the same failure path as one
                    // that throws.
                    if (inkModule.GetData() == null) throw new NullReferenceException();
                }
                catch (NullReferenceException ex) {
                    // Callers see InkModuleException with the original exception as its inner
                    // exception, and the loops are not started.
                    throw new InkModuleException("Heater module could not be found.", ex);
                }
                // Set before Start so each loop's while condition holds on entry.
                runUpdateLoop = true;
                if (updateThread.ThreadState == System.Threading.ThreadState.Stopped)
                    updateThread = new Thread(new ThreadStart(TendingThread));
                if (inkUpdateThread.ThreadState == System.Threading.ThreadState.Stopped)
                    inkUpdateThread = new Thread(new ThreadStart(AutoFillThread));
                updateThread.Start();
                this.inkUpdateThread.Start();
            }
        }

        /// <summary>
        /// Does not wait for the loops; TendingThread turns pumps and heaters off as it exits.
        /// </summary>
        public void StopUpdateThread() {
            this.runUpdateLoop = false;
        }

        /// <summary>
        /// Disables, re-enables, and reinits a faulty heater board
        /// </summary>
        private void ReInitHeaterBoard() {
            // The whole power cycle runs under inkModuleLock; HeatersOn and WaterPumpsOn take the
            // same lock again, which works because Monitor locks are re-entrant on the owning
            // thread.
            lock (inkModuleLock) {
                //Dont try to dispose if not initialized
                //this prevents exceptions while halting initialization process
                if (inkModule != null) {
                    inkModule.Dispose();
                }
                // Disables and re-enables the USB device named by inkModuleName, pausing 50 ms
                // after each, before a fresh control object is built and initialized.
                XpressTransportDevice.DisableDevice(inkModuleName);
                Thread.Sleep(50);
                XpressTransportDevice.EnableDevice(inkModuleName);
                Thread.Sleep(50);

                inkModule = new T1000HeaterControl(inkModuleSettings);
                inkModule.Init();
                this.HeatersOn();
                this.WaterPumpsOn();
            }
        }

        //Gets heater data, and increases failureCount + logs event if heater data is null
        //returns true for successful operation, errors are logged
        private bool GetData(ref HeaterData data, ref int failureCount, int failureThreshold) {
            // Trace with threshold 5: failures 1 to 4 each log a warning and re-initialize the
            // board; the fifth only returns false, and TendingThread then shuts down. Only the
            // caller resets the count, after a good read.
            try {
                lock (inkModuleLock) {
                    data = inkModule.GetData();
                }
                if (data == null) throw new NullReferenceException();
            } catch (NullReferenceException ex) {
                failureCount++;
                if (failureCount < failureThreshold) {
                    this.FireLogEvent(new LogEventArgs("ISI", String.Format("WARNING:  Heater module has been absent for {0} cycles.", failureCount), EventLogEntryType.Warning, 0, 0, false));
                    this.ReInitHeaterBoard();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieves the voltage of each powered head.
        /// </summary>
        private void UpdateVoltages() {
            double[] voltages;
            List<double> targetVoltages;

            // Both lists are indexed by head address, not list position.
            voltages = this.voltageController.GetVoltages();
            targetVoltages = this.voltageController.GetTargetVoltages();

            if (voltages != null) {
                // The loop also ends once i reaches voltages.Length, so with 4 readings only the
                // first 4 heads in the list are considered, and each only if its address is below
                // 4.
                for (int i = 0; i < this.headModules.Count && i < voltages.Length; i++) {
                    if (voltages.Length > this.headModules[i].Address) {
                        this.headModules[i].UpdateVoltage(voltages[this.headModules[i].Address]);
                    }
                }
            }

            if (targetVoltages != null) {
                // Target voltages are also looked up by head address. Assignment stops at the
                // first head whose address is not below the count of returned targets.
                for (int i = 0; i < this.headModules.Count; i++) {
                    if (this.headModules[i].Address < targetVoltages.Count) {
                        this.headModules[i].TargetVoltage = targetVoltages[this.headModules[i].Address];
                    }
                    else {
                        return;
                    }
                }
            }
            else {
                // No targets came back, so every head's target is zeroed.
                for (int i = 0; i < this.headModules.Count; i++) {
                    this.headModules[i].TargetVoltage = 0.0;
                }
            }
        }

        /// <summary>
        /// Retrieves temperature data.
        /// </summary>
        private void UpdateHeadTemperatures() {
            double group0Temp;
            double group1Temp;
            double[] headTemperatures;
            List<int> convertedTemps = new List<int>();
            double group0TargetTemp;
            double group1TargetTemp;

            // Both targets start at 45.0; group 1 takes the target of the last head whose name
            // contains "white", group 0 that of the last head without it. This split tests for
            // "white", unlike the color-name test in GetAverageHeadTemps.
            group1TargetTemp = 45.0;
            group0TargetTemp = 45.0;
            for (int i = 0; i < this.headModules.Count; i++) {
                if (this.headModules[i].Name.Contains("white")) {
                    group1TargetTemp = this.headModules[i].TargetTemp;
                }
            }

            for (int i = 0; i < this.headModules.Count; i++) {
                if (!this.headModules[i].Name.Contains("white")) {
                    group0TargetTemp = this.headModules[i].TargetTemp;
                }
            }

            // Temperatures are mapped by address, with the same bounds as in UpdateVoltages.
            headTemperatures = this.voltageController.GetTemperatures();
            for (int i = 0; i < this.headModules.Count && i < headTemperatures.Length; i++) {
                if (headTemperatures.Length > this.headModules[i].Address) {
                    this.headModules[i].HeadTemp = headTemperatures[this.headModules[i].Address];
                }
            }
            List<double> averageTemps = this.GetAverageHeadTemps();
            group0Temp = averageTemps[0];
            group1Temp = averageTemps[1];
            // A group with no heads has no average (NaN), so its target is sent in its place.
            if (double.IsNaN(group0Temp))
                group0Temp = group0TargetTemp;
            if (double.IsNaN(group1Temp))
                group1Temp = group1TargetTemp;

            // With delays on, target 45 and threshold 3, a group average of 48.5 raises Started,
            // while 48.0 raises Finished; with delays off, Finished is always raised.
            if (this.carriageSettings.DoPrintTempDelays &&
                (group1Temp > group1TargetTemp + carriageSettings.PrintTempDelayThresholdDegrees || group0Temp > group0TargetTemp + carriageSettings.PrintTempDelayThresholdDegrees)) {
                this.HalfHeadOvertempStartedEvent.Fire(this);
            }
            else {
                this.HalfHeadOvertempFinishedEvent.Fire(this);
            }

            // The group averages are truncated to int and sent to the heater board, group 0 first.
            convertedTemps.Clear();
            convertedTemps.Add((int)group0Temp);
            convertedTemps.Add((int)group1Temp);

            inkModule.UpdateHeadTemperatures(convertedTemps);
        }

        /// <summary>
        /// Group 0 is any head whose lowercase name contains black, cyan, yellow or magenta; every
        /// other head is group 1. Returns the two averages in that order. An empty group divides 0
        /// by 0 and yields NaN: cyan at 40 and magenta at 42 with no other heads gives 41 and NaN.
        /// </summary>
        public List<double> GetAverageHeadTemps() {
            double group0Temp;
            double group1Temp;
            int group0Count;
            int group1Count;
            List<double> averages = new List<double>();

            group0Temp = 0;
            group1Temp = 0;
            group0Count = 0;
            group1Count = 0;
            for (int i = 0; i < this.headModules.Count; i++) {
                string name = this.headModules[i].Name.ToLower();
                if (name.Contains("black") || name.Contains("cyan") || name.Contains("yellow") || name.Contains("magenta")) {
                    group0Temp += this.headModules[i].HeadTemp;
                    group0Count++;
                }
                else {
                    group1Temp += this.headModules[i].HeadTemp;
                    group1Count++;
                }
            }

            group0Temp /= group0Count;
            group1Temp /= group1Count;

            averages.Add(group0Temp);
            averages.Add(group1Temp);
            return averages;
        }

        /// <summary>
        /// Update ink module internal tank representation of temperatures and ink levels
        /// </summary>
        private void UpdateTankTemperaturesAndInkLevels(HeaterData data) {
            // Tanks whose key is not one of the six names below keep their previous readings.
            foreach (IrisTank tank in this.tankModules.Values) {
                switch (tank.Color) {
                    case "cyan":
                        tank.InkLevelStatus = data.CyanTankInkState;
                        tank.TankTemp = data.CyanTankTemperature;
                        break;
                    case "magenta":
                        tank.InkLevelStatus = data.MagentaTankInkState;
                        tank.TankTemp = data.MagentaTankTemperature;
                        break;
                    case "yellow":
                        tank.InkLevelStatus = data.YellowTankInkState;
                        tank.TankTemp = data.YellowTankTemperature;
                        break;
                    case "black":
                        tank.InkLevelStatus = data.BlackTankInkState;
                        tank.TankTemp = data.BlackTankTemperature;
                        break;
                    // white1 and white2 read the board's WhiteA and WhiteB channels.
                    case "white1":
                        tank.InkLevelStatus = data.WhiteATankInkState;
                        tank.TankTemp = data.WhiteATankTemperature;
                        break;
                    case "white2":
                        tank.InkLevelStatus = data.WhiteBTankInkState;
                        tank.TankTemp = data.WhiteBTankTemperature;
                        break;
                }
            }
        }

        /// <summary>
        /// Passing false re-arms ink-out reporting in AutoFillThread; either value also cancels
        /// every pending fill and recirculation.
        /// </summary>
        public void SetInkOutState(bool inkOutState) {
            this.inkOutState = inkOutState;
            lock (inkControlLock) {
                this.inkControl.FillCancelAll();
                this.inkControl.RecirculateCancelAll();
            }
        }

        /// <summary>
        /// Main update loop.  Set the interval using updateThreadLoopInterval.
        /// </summary>
        private void TendingThread() {
            // Counts consecutive failed reads; any good read sets it back to zero.
            int heaterModuleFailureCount = 0;
            const int heaterModuleFailureThreshold = 5;
            bool isDataValid = false;
            HeaterData data = null;
            Exception exception = null;

            while (runUpdateLoop) {
                //attempt reconnecting to heater board
                isDataValid = GetData(ref data, ref heaterModuleFailureCount, heaterModuleFailureThreshold);

                if (!isDataValid) {
                    if (heaterModuleFailureCount < heaterModuleFailureThreshold) {
                        //Wait for a cycle to attempt connecting again
                        //Continue skips the data exchange with the board if data was null
                        Thread.Sleep(this.updateThreadLoopInterval);
                        continue;
                    }
                    else {
                        // Clearing the flag at the threshold also ends AutoFillThread at its next
                        // check.
                        runUpdateLoop = false;
                        this.FireLogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Heater module has been absent for {0} cycles...shutting down.",
                            heaterModuleFailureCount), EventLogEntryType.Error, 0, 0, true));
                        this.HeaterModuleAbsentEvent.Fire(this);
                        break;
                    }
                }
                else {
                    heaterModuleFailureCount = 0;
                }
                // Copied for the Water properties, which other threads read.
                this.water0Temp = data.Water0Temperature;
                this.water0OutTemp = data.WaterTank0OutTemperature;
                this.water0InTemp = data.WaterTank0InTemperature;

                this.water1Temp = data.Water1Temperature;
                this.water1OutTemp = data.WaterTank1OutTemperature;
                this.water1InTemp = data.WaterTank1InTemperature;

                // Voltages and head temperatures come from the voltage board and tank data from
                // this sample; the two signals are set only after all models are refreshed, so
                // autofill always sees a complete cycle.
                this.UpdateVoltages();
                this.UpdateHeadTemperatures();
                this.UpdateTankTemperaturesAndInkLevels(data);

                this.inkPollingStart.Set();
                this.tankDataUpdated.Set();

                //Fire event
                this.TendingValuesUpdatedEvent.Fire(this, new IrisBootloaderInkModule.DataUpdatedEventArgs(data));
                // A requested reset runs here on this thread, only after a good cycle.
                if (this.resetHeaterBoard) {
                    ReInitHeaterBoard();
                    this.resetHeaterBoard = false;
                }

                Thread.Sleep(this.updateThreadLoopInterval);
            }

            //The board will have already been shut down, so it will only cause exceptions to attempt shutting it down again
            //The only time we wouldnt have shut down the board was on startup, due to a failure at this point would be unable to communicate through USB
            try {
                // Runs whether the loop ended through StopUpdateThread or because the heater
                // module was absent.
                this.WaterPumpsOff();
                this.HeatersOff();
            }
            catch (NullReferenceException ex) {
                throw new InkModuleException("Heater module could not be found.  Pumps and heaters may not have been shut off.", ex);
            }
            if (exception != null)
                throw exception;
        }

        private void AutoFillThread() {
            // Fill lengths: white tanks get 1.5 s, other colors 750 ms; a tank must be low for 2 s
            // before it is queued.
            TimeSpan colorFillDuration = TimeSpan.FromMilliseconds(750);
            //Static low ink_level_status status duration duration time constants, for showing warnings
            TimeSpan whiteFillDuration = TimeSpan.FromSeconds(1.5);
            TimeSpan tankEmptyingTime = TimeSpan.FromSeconds(2);
            TimeSpan lowInkWarningTime = TimeSpan.FromSeconds(60.0);
            TimeSpan waterCheckDelay = TimeSpan.FromSeconds(1.0);

            // Starting from thread start means the first ink-out event cannot fire until
            // InkOutInterval has passed since the loop began.
            DateTime lastInkOutTime = DateTime.Now;

            // Colors waiting for a fill, oldest first; lowInkTimes keeps the last warning time for
            // each color.
            List<string> lowInkTanks = new List<string>();
            Dictionary<string, DateTime> lowInkTimes = new Dictionary<string, DateTime>();

            Exception exception = null;

            // Counts consecutive pump-shutdown readings.
            int pumpShutdownErrorCount = 0;
            const int pumpShutdownThreshold = 10;
            bool pumpShutdown;

            // Waits in one-second steps until the tending loop has produced its first good data,
            // or until the loop flag is cleared.
            do {
            }
            while (!this.inkPollingStart.WaitOne(TimeSpan.FromSeconds(1), true) && runUpdateLoop);

            while (runUpdateLoop) {
                //Board pressure
                double vacuum2;
                double vacuum1;
                // Both vacuum values and the shutdown flag are read on every pass, whether or not
                // autofill is on.
                this.inkControl.GetBoardPressureAndShutdown(out vacuum1, out vacuum2, out pumpShutdown);
                if (pumpShutdown) {
                    // Trace with threshold 10: ten consecutive shutdown readings bring the count
                    // to 10, and the eleventh raises PumpShutdownEvent and ends this loop only,
                    // while TendingThread keeps running. Any clear reading resets the count.
                    if (pumpShutdownErrorCount >= pumpShutdownThreshold) {
                        this.PumpShutdownEvent.Fire(this);
                        break;
                    }
                    else {
                        pumpShutdownErrorCount++;
                    }
                }
                else {
                    pumpShutdownErrorCount = 0;
                }

                // The wait consumes the tending signal for up to one second; without fresh data
                // the fill pass is skipped this cycle.
                if (this.autofillEnabled && this.tankDataUpdated.WaitOne(waterCheckDelay, false)) {
                    foreach (IrisTank tank in this.tankModules.Values) {
                        // A tank low for at least 2 s is queued once; a queued tank that reads Wet
                        // again leaves the queue and its fill is cancelled.
                        if (tank.LowInkDuration >= tankEmptyingTime) {
                            if (!lowInkTanks.Contains(tank.Color)) {
                                lowInkTanks.Add(tank.Color);
                            }
                        }
                        else if (tank.InkLevelStatus == FloatStatus.Wet && lowInkTanks.Contains(tank.Color)) {
                            lowInkTanks.RemoveAll(s => s == tank.Color);
                            this.inkControl.FillCancel(tank.Color);
                        }
                    }

                    // At most one fill starts per pass, for the oldest queued color; the color is
                    // then dequeued and is queued again next pass if it is still low.
                    if (lowInkTanks.Count > 0) {
                        if (lowInkTanks[0].Contains("white")) {
                            this.inkControl.Fill(lowInkTanks[0], whiteFillDuration);
                        }
                        else {
                            this.inkControl.Fill(lowInkTanks[0], colorFillDuration);
                        }
                        lowInkTanks.RemoveAt(0);
                    }
                }

                // Held for the whole tank pass, so SetInkOutState cannot cancel fills part way
                // through it.
                lock (this.inkControlLock) {
                    foreach (IrisTank tank in this.tankModules.Values) {
                        inkControl.ProcessHeadEvents(tank.Color);
                        // The first pass past 60 s of low ink only records a time; a warning is
                        // logged once more than 60 s have passed since then, and the time is
                        // renewed, giving at most one warning per minute per color.
                        if (tank.LowInkDuration > lowInkWarningTime) {
                            // Shows hours, minutes and seconds, each as two digits: 1 min 5 s
                            // becomes "00:01.05".
                            string lowInkDurationString = String.Format("{0:D2}:{1:D2}.{2:D2}",
                                  tank.LowInkDuration.Hours, tank.LowInkDuration.Minutes, tank.LowInkDuration.Seconds);
                            if (lowInkTimes.ContainsKey(tank.Color)) {
                                if (DateTime.Now - lowInkTimes[tank.Color] > lowInkWarningTime) {
                                    this.FireLogEvent(new LogEventArgs("ISI", String.Format("WARNING:  Tank {0}'s ink has been low for {1}.", tank.Color, lowInkDurationString), EventLogEntryType.Warning, 0, 0, true));
                                    lowInkTimes[tank.Color] = DateTime.Now;
                                }
                            }
                            else {
                                lowInkTimes[tank.Color] = DateTime.Now;
                            }
                        }
                        // Needs inkOutState false, the tank low for longer than InkOutInterval,
                        // and more than InkOutInterval since the last event; only the first
                        // qualifying tank in a pass fires, because inkOutState is then true.
                        if (!inkOutState && tank.LowInkDuration > this.carriageSettings.InkOutInterval) {
                            //need to update only every ink out interval
                            if (DateTime.Now - lastInkOutTime > this.carriageSettings.InkOutInterval) {
                                inkOutState = true;
                                lastInkOutTime = DateTime.Now;
                                this.InkOutEvent.Fire(this, new TendingInkOutEventArgs(tank.Color, tank.LowInkDuration));
                            }
                        }
                    }
                }
                // Raised with a null sender on every pass.
                this.InkValuesUpdatedEvent.Fire(null, new InkValuesUpdatedEventArgs(vacuum1, vacuum2));
                Thread.Sleep(this.updateThreadLoopInterval);
            }
            if (exception != null) throw exception;
        }

        #endregion

        #region Class Public Methods

        /// <summary>
        /// Pump and fan are switched together, under inkModuleLock so this can run alongside the
        /// tending loop.
        /// </summary>
        public void WaterPumpsOn() {
            lock (inkModuleLock) {
                inkModule.TurnOnWaterPump();
                inkModule.TurnOnFan();
            }
        }

        /// <summary>
        /// Also called by TendingThread as it exits.
        /// </summary>
        public void WaterPumpsOff() {
            lock (inkModuleLock) {
                inkModule.TurnOffWaterPump();
                inkModule.TurnOffFan();
            }
        }

        public void HeatersOn() {
            lock (inkModuleLock) {
                inkModule.TurnOnHeaters();
            }
        }

        public void HeatersOff() {
            lock (inkModuleLock) {
                inkModule.TurnOffHeaters();
            }
        }

        /// <summary>
        /// Used to tell if the heads are at temp when printing.
        /// </summary>
        /// <returns>true if printable tolerance for each head/color, otherwise false</returns>
        public bool HeadsAreAtTemp() {
            // TrueForAll returns true for an empty list, so with no heads this reports at
            // temperature.
            return this.headModules.TrueForAll(headStats => headStats.IsAtTemp);
        }

        /// <summary>
        /// Also returns true when there are no tanks.
        /// </summary>
        public bool TanksAreAtTemp() {
            foreach (IrisTank tank in this.tankModules.Values) {
                if (!tank.IsAtTemp) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Empties the white tanks through the white purge group, one second at a time, until
        /// CancelEmptyingWhite.
        /// </summary>
        public void StartEmptyingWhite() {
            emptyingWhite = true;
            // Each call starts a new background thread, which does not keep the process alive;
            // every purge lasts one second, so cancellation takes effect after the current one.
            Thread emptyingThread = new Thread(delegate() {
                while (emptyingWhite) {
                    this.inkControl.Purge("w", 1.0);
                }
            });
            emptyingThread.IsBackground = true;
            emptyingThread.Start();
        }

        /// <summary>
        /// Stops emptying once the current one-second purge has run.
        /// </summary>
        public void CancelEmptyingWhite() {
            emptyingWhite = false;
        }

        /// <summary>
        /// Recirculates both white tanks for the given duration.
        /// </summary>
        public void RecirculateEnable(TimeSpan recirculateDuration) {
            this.inkControl.Recirculate("white1", recirculateDuration);
            this.inkControl.Recirculate("white2", recirculateDuration);
        }

        /// <summary>
        /// Returns the GetCopy result for the first head at that address, or null when none
        /// matches.
        /// </summary>
        public TTecHeadStats GetHeadStatsAtAddress(int address) {
            int matchingModuleIndex = this.headModules.FindIndex(stats => stats.Address == address);
            if (matchingModuleIndex > -1) {
                return this.headModules[matchingModuleIndex].GetCopy();
            }
            return null;
        }

        /// <summary>
        /// The key match is exact and case-sensitive against the lowercase keys built in InitHeads,
        /// so "Cyan" finds nothing and returns null.
        /// </summary>
        public IrisTank GetTankStatsAtColor(string color) {
            IrisTank tank = null;
            if (this.tankModules.ContainsKey(color)) {
                tank = this.tankModules[color].GetCopy();
            }
            return tank;
        }

        /// <summary>
        /// Returns null when no bulk ink sensor was created.
        /// </summary>
        public T1000BulkInkSensor.SensorData GetBulkInkSensorData() {
            if (this.bulkInkSensor != null) {
                return this.bulkInkSensor.GetSensorData();
            }
            return null;
        }
        #endregion

        #region Class Public Accessors
        /// <summary>
        /// Accessors for modeled list of head modules.
        /// </summary>
        public List<TTecHeadStats> HeadModules {
            // Builds a new list on every call, so callers cannot add to or remove from the
            // internal list.
            get {
                List<TTecHeadStats> stats = new List<TTecHeadStats>();
                foreach (TTecHeadStats module in this.headModules) {
                    stats.Add(module.GetCopy());
                }
                return stats;
            }
        }

        /// <summary>
        /// Builds a new dictionary of GetCopy results on every call, keyed like the internal one.
        /// </summary>
        public Dictionary<string, IrisTank> TankModules {
            get {
                Dictionary<string, IrisTank> tanks = new Dictionary<string, IrisTank>();
                foreach (string color in this.tankModules.Keys) {
                    tanks.Add(color, this.tankModules[color].GetCopy());
                }
                return tanks;
            }
        }

        /// <summary>
        /// Accessor for ink control functions and motor housing.
        /// </summary>
        public T1000InkControl InkControl {
            // Returns the same instance the loops use.
            get { return inkControl; }
        }

        /// <summary>
        /// Accessor for heater module to expose per head heater functions and motor housing.
        /// </summary>
        public T1000HeaterControl HeaterControl {
            // Returns the current instance; ReInitHeaterBoard disposes and replaces it, so a
            // reference held across a re-init points to the disposed one.
            get { return inkModule; }
        }

        /// <summary>
        /// Can be changed while the loops run; AutoFillThread reads it on each pass.
        /// </summary>
        public bool AutoFillEnabled {
            get { return this.autofillEnabled; }
            set { this.autofillEnabled = value; }
        }

        public double Water0Temp {
            get { return this.water0Temp; }
        }

        public double Water0InTemp {
            get { return water0InTemp; }
        }

        public double Water0OutTemp {
            get { return water0OutTemp; }
        }

        public double Water1Temp {
            get { return this.water1Temp; }
        }

        public double Water1InTemp {
            get { return water1InTemp; }
        }

        public double Water1OutTemp {
            get { return water1OutTemp; }
        }

        /// <summary>
        /// Set by IdleCoolDownHeads and cleared by ActiveWarmup.
        /// </summary>
        public bool HeadsAreIdle {
            get { return this.headsIdle; }
        }

        /// <summary>
        /// Set by IdleCoolDownTanks and cleared by ActiveWarmup.
        /// </summary>
        public bool TanksAreIdle {
            get { return this.tanksIdle; }
        }

        /// <summary>
        /// Write-only; TendingThread picks up the request after its next good cycle.
        /// </summary>
        public bool ResetHeaterBoard {
            set { this.resetHeaterBoard = value; }
        }

        #endregion
    }
}
