/*
 * Handles the tending side of the printer form. Idle timers cool the heads, and an ink-out report
 * turns auto-fill off and asks the operator whether to keep filling. Each head's fire voltage is
 * worked out from waveform factors, thermal compensation and a per-head offset. Buttons purge,
 * pump, spit or empty ink. Purge and pump work runs on delegates started with BeginInvoke, and
 * purges stop the rest-jet timer while they run. Settings changes are written to configObject and
 * saved at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaDex.Global;
using VeltaDex.GUIControls;
using VeltaDex.Ink;
using VeltaDex.Iris;
using VeltaDex.Iris.Head;

using DoubleBoardLib;

using IrisBootloaderInkModule;


namespace VeltaDex.Iris
{
    public partial class IrisGUI : Form
    {
        private static object headDataGridSyncLock = new object();
        private static object tankDataGridSyncLock = new object();
        private static object stateSyncLock = new object();
        private static object statusSyncLock = new object();
        /// <summary>
        /// The manual spit takes this lock so it cannot overlap other work that holds the same
        /// lock.
        /// </summary>
        private static object restJetSyncLock = new object();
        private static object purgeLock = new object();

        private delegate void ShutdownDelegate(Exception e);

        #region Idle Timeout Events

        /// <summary>
        /// Runs when the head idle period elapses: it logs the idle time in minutes and asks the
        /// tending manager to cool the heads.
        /// </summary>
        private void headIdleTimeoutTimer_Tick(object sender, ElapsedEventArgs e)
        {
            LogEvent(new LogEventArgs("VELVOVO", string.Format("INFO:  Printer has been idle for {0} minutes.  Cooling heads.", headIdleTimeoutFrequency.TotalMinutes), EventLogEntryType.Information, 0, 0, true));
            tendingManager.IdleCoolDownHeads();
        }
        /// <summary>
        /// Called after a head temperature setpoint changes, so the heads warm up toward the new
        /// targets.
        /// </summary>
        private void ReactivateTemps()
        {
            tendingManager.ActiveWarmup();
        }
        private void StopIdleTimers()
        {
            headIdleTimeoutTimer.Stop();
            tankIdleTimeoutTimer.Stop();
        }
        /// <summary>
        /// Stopping both timers first makes the following Start begin a full new interval, so the
        /// idle countdown restarts from zero.
        /// </summary>
        private void RestartIdleTimers()
        {
            StopIdleTimers();
            // some how the timer gets disposed so we need a catch for that
            try
            {
                if (headIdleTimeoutTimer != null)
                    headIdleTimeoutTimer.Start();
            }
            catch (ObjectDisposedException)
            {
                headIdleTimeoutTimer = new System.Timers.Timer();
                headIdleTimeoutTimer.Elapsed += headIdleTimeoutTimer_Tick;
                headIdleTimeoutTimer.Interval = headIdleTimeoutFrequency.TotalMilliseconds;
                headIdleTimeoutTimer.AutoReset = false;
            }
            try
            {
                if (tankIdleTimeoutTimer != null)
                    tankIdleTimeoutTimer.Start();
            }
            catch (ObjectDisposedException)
            {
                tankIdleTimeoutTimer = new System.Timers.Timer();
                tankIdleTimeoutTimer.Elapsed += tankIdleTimeoutTimer_Tick;
                tankIdleTimeoutTimer.Interval = tankIdleTimeoutFrequency.TotalMilliseconds;
                tankIdleTimeoutTimer.AutoReset = false;
            }
            // Also starts any timer that was just rebuilt. A timer already running from the try
            // block is not reset by a second Start.
            headIdleTimeoutTimer.Start();
            tankIdleTimeoutTimer.Start();
        }

        #endregion

        #region Ink Out Events


        /// <summary>
        /// Acts only on the first report while ink is not already out. It records the empty tank's
        /// color and time for the message. While a print is running or starting, the dialog is not
        /// shown here.
        /// </summary>
        private void tendingManager_InkOutEvent(object sender, TendingInkOutEventArgs args)
        {
            if (!inkIsOut)
            {
                SetInkOutState(true);
                inkOutWarningRaised = false;
                inkOutColor = args.EmptyColor;
                inkOutInterval = args.EmptyLength;
                if (!printControl.Printing && !printStarting)
                    RaiseInkOutWarning();
            }
        }

        /// <summary>
        /// Keeps the form's flag and the tending manager's ink-out state in step; both are set in
        /// one place.
        /// </summary>
        private void SetInkOutState(bool inkOutState)
        {
            inkIsOut = inkOutState;
            tendingManager.SetInkOutState(inkOutState);
        }

        /// <summary>
        /// Turns auto-fill and recirculation off by unchecking their check boxes. It then blocks on
        /// a Yes/No dialog. Yes clears ink-out and turns auto-fill back on, with recirculation too
        /// on white machines. No marks the warning as raised.
        /// </summary>
        private void RaiseInkOutWarning()
        {
            AutoFillOnOff(false);
            RecirculationOnOff(false);
            // TimeSpan parts become two-digit fields, e.g. 1 h 5 min 30 s gives "01:05.30". Whole
            // days are not shown, since Hours runs 0 to 23.
            string minutes = string.Format("{0:D2}:{1:D2}.{2:D2}", inkOutInterval.Hours, inkOutInterval.Minutes, inkOutInterval.Seconds);
            DialogResult result = MessageBox.Show(string.Format("The {0} ink tank has not been filled in {1} minutes.  Do you want to continue trying to fill?", inkOutColor, minutes), "An ink jug may be empty", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                SetInkOutState(false);
                AutoFillOnOff(true);
                if (whiteMachine)
                    RecirculationOnOff(true);
                inkOutWarningRaised = false;
            }
            else
                inkOutWarningRaised = true;
        }

        #endregion

        #region Control Moved To The Printer

        /// <summary>
        /// Every channel starts at 24 V, and the V39 channel at 39 V. With a null map only these
        /// defaults are sent. Otherwise each head uses its custom waveform group when the map has a
        /// non-empty one and the head's address is in range; else it uses the map's default group.
        /// Returns the result of SetVoltage.
        /// </summary>
        private bool AdjustHeadFireVoltagesFromWaveformMap(WaveformMap map, bool multibit)
        {
            double[] fireVoltages = new double[T660VoltageController.ChannelCount];
            for (int i = 0; i < fireVoltages.Length; i++)
            {
                fireVoltages[i] = 24; //Default value
            }
            fireVoltages[T660VoltageController.V39Channel] = 39d;
            if (map != null)
            {
                double baseVoltage, adjustmentValue;
                CustomWaveformEntry cwe = new CustomWaveformEntry();
                IrisTTecConfigurationGroup defaultGroup = new IrisTTecConfigurationGroup(map.DefaultWaveform), currentGroup;
                foreach (TTecHeadElement head in configObject.HeadDefinitions.HeadProperties)
                {
                    TTecHeadStats stats = tendingManager.GetHeadStatsAtAddress(head.Address);
                    // Multibit printing uses the head's 7-drop base voltage; otherwise the 1-drop
                    // base is used.
                    if (multibit)
                        baseVoltage = head.FireVoltage7Drop;
                    else
                        baseVoltage = head.FireVoltage1Drop;
                    currentGroup = defaultGroup;
                    if (map.GetCustomWaveform(head.Name, ref cwe) && head.Address >= 0 && head.Address < fireVoltages.Length)
                    {
                        if (cwe.CustomWaveform != null && cwe.CustomWaveform.Length > 0)
                        {
                            currentGroup = new IrisTTecConfigurationGroup(cwe.CustomWaveform);
                        }
                    }
                    // Example: base 20 V with XFactor 1.1 and XOffset -1 gives 21 V.
                    adjustmentValue = CalculateVoltageAdjustment(baseVoltage, currentGroup.XFactor, currentGroup.XOffset);
                    double thermalAdjustment;
                    if (configObject.CarriageSettings.ThermalCompensationEnabled)
                        thermalAdjustment = CalculateThermalCompensationAdjustment(stats.HeadTemp, currentGroup.ThermalCompensation);
                    else
                        thermalAdjustment = 0;
                    // Stores the waveform voltage before the thermal and per-head terms, along
                    // with the group's coefficient. RecalculatePrintingVoltages relies on both, so
                    // this method must run first.
                    head.CalculatedVoltage = adjustmentValue;
                    head.CurrentThermalCompensation = currentGroup.ThermalCompensation;
                    // Example: 21 V, plus 0.4 V thermal, plus a 0.3 V head adjustment, gives 21.7
                    // V.
                    fireVoltages[head.Address] = adjustmentValue + thermalAdjustment + head.FireVoltageAdjustment;
                }
            }
            carriage.CarriageController.VoltageController.PowerOn();  //This has to be done before setting the voltages for them to take effect
            return carriage.CarriageController.VoltageController.SetVoltage(fireVoltages);
        }

        /// <summary>
        /// Linear scaling: voltage times factor plus offset.
        /// </summary>
        private double CalculateVoltageAdjustment(double voltage, double vFactor, double vOffset)
        {
            return voltage * vFactor + vOffset;
        }

        /// <summary>
        /// The adjustment grows with the head's distance from the reference ink temperature.
        /// Example: head 44 C, reference 42 C, coefficient 0.2 gives +0.4 V, and a cooler head
        /// gives a negative value.
        /// </summary>
        private double CalculateThermalCompensationAdjustment(double headTemp, double thermalCompensation)
        {
            double tempDiff = headTemp - configObject.GuiSettings.InkReferenceTemperature;
            return (tempDiff * thermalCompensation);
        }

        /// <summary>
        /// Inverse of the thermal formula: it gives the head temperature that would produce
        /// finalVoltage. Example: (21.4 - 21) / 0.2 + 42 = 44 C. A zero coefficient divides by zero
        /// and yields Infinity or NaN, not an exception.
        /// </summary>
        private double SolveThermalCompensationBackwards(double finalVoltage, double voltageAdjustment, double thermalCompensation)
        {
            return ((finalVoltage - voltageAdjustment) / thermalCompensation) + configObject.GuiSettings.InkReferenceTemperature;
        }

        /// <summary>
        /// Recomputes live voltages from the CalculatedVoltage and CurrentThermalCompensation
        /// stored on each head. This does not check ThermalCompensationEnabled or power the
        /// controller on, and channels without a head stay at 0 V here instead of 24 V.
        /// </summary>
        public void RecalculatePrintingVoltages()
        {
            double newVoltage;
            double maxVoltage = 31.1;
            double minVoltage = 13.9;
            double[] fireVoltages7 = new double[T660VoltageController.ChannelCount];
            fireVoltages7[T660VoltageController.V39Channel] = 39;
            TTecHeadStats stats;
            double thermalAdjust;
            foreach (TTecHeadElement head in configObject.HeadDefinitions.HeadProperties)
            {
                stats = tendingManager.GetHeadStatsAtAddress(head.Address);
                // Outside the band of target ±5 C (strict, so exactly ±5 passes), the head falls
                // back to its voltage without thermal or per-head terms. Example: target 45 C with
                // the head at 51 C gives a fallback.
                if (stats.HeadTemp < (stats.TargetTemp - 5) || stats.HeadTemp > (stats.TargetTemp + 5))
                {
                    LogEvent(new LogEventArgs("VELVOVO", string.Format("WARNING:  Head {0} had a temperature of {1} C, but target temperature is {2} C.", head.Name, stats.HeadTemp, stats.TargetTemp), EventLogEntryType.Warning, 0, 0, false));
                    fireVoltages7[head.Address] = head.CalculatedVoltage;
                }
                else
                {
                    thermalAdjust = CalculateThermalCompensationAdjustment(stats.HeadTemp, head.CurrentThermalCompensation);
                    // Thermal swings beyond ±2 V are rejected and logged, and the head falls back
                    // to CalculatedVoltage.
                    if (thermalAdjust > 2 || thermalAdjust < -2)
                    {
                        LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Thermal adjustment for head {0} was {1} volts.", head.Name, thermalAdjust), EventLogEntryType.Error, 0, 0, false));
                        fireVoltages7[head.Address] = head.CalculatedVoltage;
                    }
                    else
                    {
                        newVoltage = head.CalculatedVoltage + thermalAdjust + head.FireVoltageAdjustment;
                        // The bounds are exclusive. Example: 21 + 1.0 + 0.3 = 22.3 V is used,
                        // while 31.1 V or more falls back.
                        if (newVoltage < maxVoltage && newVoltage > minVoltage)
                        {
                            fireVoltages7[head.Address] = newVoltage;
                        }
                        else
                        {
                            LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Tried to set voltage out of range for head {0}.\nWaveform adjustment:  {1}\nThermal adjustment:  {2}\nFinal voltage:  {3}", head.Name, head.FireVoltageAdjustment, thermalAdjust, newVoltage), EventLogEntryType.Error, 0, 0, false));
                            fireVoltages7[head.Address] = head.CalculatedVoltage;
                        }
                    }
                }
            }
            carriage.CarriageController.VoltageController.SetVoltage(fireVoltages7);
        }

        #endregion

        #region Control Moved To The Ink Object

        /// <summary>
        /// Skipped while exiting. Refreshes both grids and shows the V39 channel reading to two
        /// decimals, or a red ERROR when GetVoltages returns null. The water temperatures are
        /// written straight to their boxes, rounded to two places.
        /// </summary>
        private void tendingManager_TendingValuesUpdatedEvent(object sender, DataUpdatedEventArgs e)
        {
            if (!exiting)
            {
                GUITools.ControlRefresh(this, headData_DataGridView);
                GUITools.ControlRefresh(this, tankData_DataGridView);
                double[] voltages = carriage.CarriageController.VoltageController.GetVoltages();
                if (voltages != null)
                {
                    GUITools.ControlSetBackColor(this, v39Reading_NumericTextBox, SystemColors.ControlLight);
                    GUITools.ControlSetText(this, v39Reading_NumericTextBox, string.Format("{0:f2}", voltages[T660VoltageController.V39Channel]));
                }
                else
                {
                    GUITools.ControlSetBackColor(this, v39Reading_NumericTextBox, Color.Red);
                    GUITools.ControlSetText(this, v39Reading_NumericTextBox, "ERROR");
                }

                water0Temp_NumericTextBox.Value = Math.Round(tendingManager.Water0Temp, 2);
                water0InTemp_NumericTextBox.Value = Math.Round(tendingManager.Water0InTemp, 2);
                water0OutTemp_NumericTextBox.Value = Math.Round(tendingManager.Water0OutTemp, 2);
                water1Temp_NumericTextBox.Value = Math.Round(tendingManager.Water1Temp, 2);
                water1InTemp_NumericTextBox.Value = Math.Round(tendingManager.Water1InTemp, 2);
                water1OutTemp_NumericTextBox.Value = Math.Round(tendingManager.Water1OutTemp, 2);
            }
        }

        /// <summary>
        /// Vacuum readings arrive in inches of water; each box converts them to its own display
        /// units.
        /// </summary>
        private void tendingManager_InkValuesUpdatedEvent(object sender, InkValuesUpdatedEventArgs args)
        {
            vac0Reading_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, args.VacuumInInchesOfWaterBoard1);
            vac1Reading_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, args.VacuumInInchesOfWaterBoard2);
        }

        /// <summary>
        /// Fires the heads as the rest jet does: a spit from home, unless the rest jet is paused.
        /// </summary>
        private void firePrinthead_Button_Click(object sender, EventArgs e)
        {
            // Does nothing, without any message, when the rest jet is paused or the carriage is
            // not home.
            lock (restJetSyncLock)
            {
                if (!pauseRestJet && motionControl.CarriageIsHome)
                    DoIdleSpit();
            }
        }

        /// <summary>
        /// Checks that the carriage is home on the UI thread, then runs a long color purge on a
        /// thread-pool delegate so the form stays responsive.
        /// </summary>
        private void bleedPurgeColor_Button_Click(object sender, EventArgs e)
        {
            MethodInvoker del = delegate()
            {
                PurgeColor(configObject.CarriageSettings.LongPurgeDuration);
            };
            if (motionControl.CarriageIsHome)
            {
                del.BeginInvoke(null, null);
            }
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
            }
        }

        /// <summary>
        /// Same as the color bleed, but purges the white group for the long purge duration.
        /// </summary>
        private void bleedPurgeWhite_Button_Click(object sender, EventArgs e)
        {
            MethodInvoker del = delegate()
            {
                PurgeWhite(configObject.CarriageSettings.LongPurgeDuration);
            };
            if (motionControl.CarriageIsHome)
            {
                del.BeginInvoke(null, null);
            }
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
            }
        }

        /// <summary>
        /// Runs only for a non-empty, positive value, which is read as milliseconds. Fills the tank
        /// named in the combo box, and the finally block re-enables the button even if Fill throws.
        /// </summary>
        private void runPump_Button_Click(object sender, EventArgs e)
        {
            if (runPump_IntegerTextBox.Text != "" && runPump_IntegerTextBox.Value > 0)
            {
                MethodInvoker del = delegate()
                {
                    GUITools.ControlSetEnabled(this, runPump_Button, false);
                    try
                    {
                        tendingManager.InkControl.Fill(Convert.ToString(GUITools.ComboBoxGetSelectedItem(this, inkManagementTank_ComboBox)), TimeSpan.FromMilliseconds(runPump_IntegerTextBox.Value));
                    }
                    finally
                    {
                        GUITools.ControlSetEnabled(this, runPump_Button, true);
                    }
                };
                del.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// A normal-length white purge, allowed only with the carriage at home.
        /// </summary>
        private void purgeWhite_Button_Click(object sender, EventArgs e)
        {
            MethodInvoker del = delegate()
            {
                PurgeWhite(configObject.CarriageSettings.PurgeDuration);
            };
            if (motionControl.CarriageIsHome)
            {
                del.BeginInvoke(null, null);
            }
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
            }
        }

        /// <summary>
        /// A normal-length color purge, allowed only with the carriage at home.
        /// </summary>
        private void purgeColor_Button_Click(object sender, EventArgs e)
        {
            MethodInvoker del = delegate()
            {
                PurgeColor(configObject.CarriageSettings.PurgeDuration);
            };
            if (motionControl.CarriageIsHome)
            {
                del.BeginInvoke(null, null);
            }
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "WARNING:  The carriage must be at home before heads can be purged.", EventLogEntryType.Warning, 0, 0, true));
            }
        }

        /// <summary>
        /// Auto-fill and recirculation go off before emptying starts. Then every control in the
        /// group except the cancel button is disabled, so cancel is the only way out.
        /// </summary>
        private void startEmptyingWhite_Button_Click(object sender, EventArgs e)
        {
            AutoFillOnOff(false);
            RecirculationOnOff(false);
            tendingManager.StartEmptyingWhite();
            foreach (Control control in this.inkManagement_GroupBox.Controls)
            {
                if (control != this.cancelEmptyingWhite_Button)
                    GUITools.ControlSetEnabled(this, control, false);
            }
        }

        /// <summary>
        /// After cancelling, this blocks the UI thread for one second, then re-enables every
        /// control in the ink management group.
        /// </summary>
        private void cancelEmptyingWhite_Button_Click(object sender, EventArgs e)
        {
            tendingManager.CancelEmptyingWhite();
            System.Threading.Thread.Sleep(1000);
            foreach (Control control in this.inkManagement_GroupBox.Controls)
            {
                GUITools.ControlSetEnabled(this, control, true);
            }
        }

        /// <summary>
        /// Re-enables the start print button once a purge reports done.
        /// </summary>
        private void InkControl_PurgeDoneEvent(object sender, VeltaDex.Ink.InkRunDoneEventArgs e)
        {
            LogEventArgs logEventArgs = new LogEventArgs("VELVOVO", "INFO:  Finished purging.", EventLogEntryType.Information, 0, 0, true);
            GUITools.ControlSetEnabled(this, startPrint_Button, true);
            this.LogEvent(logEventArgs);
        }

        #endregion

        #region GUI Object Control
        /// <summary>
        /// Stores the target in inches whatever units the box shows, then pushes all vacuum
        /// settings.
        /// </summary>
        private void vac0Setting_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            configObject.CarriageSettings.VacuumTargetInches = vac0Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
            UpdateVacuumSettings();
        }

        private void vac1Setting_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            configObject.CarriageSettings.WhiteVacuumTargetInches = vac1Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
            UpdateVacuumSettings();
        }

        /// <summary>
        /// Sends both boards' target, error range and filter together and saves the config on every
        /// change. Convert.ToInt16 throws OverflowException for values outside -32768 to 32767.
        /// </summary>
        private void UpdateVacuumSettings()
        {
            double vac0 = configObject.CarriageSettings.VacuumTargetInches;
            Int16 vac0Range = Convert.ToInt16(configObject.CarriageSettings.VacuumErrorRange);
            Int16 vac0Filter = Convert.ToInt16(configObject.CarriageSettings.VacuumReadingFilter);
            double vac1 = configObject.CarriageSettings.WhiteVacuumTargetInches;
            Int16 vac1Range = Convert.ToInt16(configObject.CarriageSettings.WhiteVacuumErrorRange);
            Int16 vac1Filter = Convert.ToInt16(configObject.CarriageSettings.WhiteVacuumReadingFilter);
            tendingManager.InkControl.UpdateMeniscusVacuumSettings(vac0, vac0Range, vac0Filter, vac1, vac1Range, vac1Filter);
            configObject.Save();
        }

        /// <summary>
        /// Refuses to purge if any tank reports dry, naming the first one found. Example: 5000 ms
        /// is logged as 5 seconds.
        /// </summary>
        private void PurgeAll(int durationMilliseconds)
        {
            foreach (KeyValuePair<string, IrisTank> entry in this.tendingManager.TankModules)
            {
                if (entry.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry)
                {
                    LogEvent(new LogEventArgs("VELVOVO", string.Format("WARNING:  Cannot purge, because tank {0} is low.", entry.Key), EventLogEntryType.Warning, 0, 0, true));
                    return;
                }
            }
            LogEvent(new LogEventArgs("VELVOVO", string.Format("INFO:  Purging all heads for {0} seconds.", TimeSpan.FromMilliseconds(durationMilliseconds).TotalSeconds), EventLogEntryType.Information, 0, 0, true));
            // PurgeHeads also stops and starts this timer, so the outer Start finds the timer
            // already running.
            this.restJetTimer.Stop();
            PurgeHeads(durationMilliseconds);
            this.restJetTimer.Start();
        }

        private void PurgeHeads(int durationMilliseconds)
        {
            this.restJetTimer.Stop();
            List<string> colors = new List<string>(new string[]
            {
                "cmyk",
                "w"
            });
            // Purges the "cmyk" and "w" groups with 2000 ms added, so 5000 ms runs for 7 s.
            this.tendingManager.InkControl.PurgeMultiple(colors, TimeSpan.FromMilliseconds(durationMilliseconds + 2000));
            this.restJetTimer.Start();
        }

        /// <summary>
        /// Checks only tanks whose color contains "white", in any case; the first dry one stops the
        /// purge.
        /// </summary>
        private void PurgeWhite(TimeSpan duration)
        {
            foreach (KeyValuePair<string, IrisTank> entry in this.tendingManager.TankModules)
            {
                if (entry.Value.Color.ToLower().Contains("white") && entry.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry)
                {
                    LogEvent(new LogEventArgs("VELVOVO", string.Format("WARNING:  Cannot purge, because tank {0} is low.", entry.Key), EventLogEntryType.Warning, 0, 0, true));
                    return;
                }
            }
            // The rest-jet timer is stopped only around the Purge call. If Purge throws, it is not
            // restarted.
            this.restJetTimer.Stop();
            this.tendingManager.InkControl.Purge("w", duration);
            this.restJetTimer.Start();
        }

        /// <summary>
        /// Mirror of PurgeWhite: only non-white tanks are checked, and the "cmyk" group is purged.
        /// </summary>
        private void PurgeColor(TimeSpan duration)
        {
            foreach (KeyValuePair<string, IrisTank> entry in this.tendingManager.TankModules)
            {
                if (!entry.Value.Color.ToLower().Contains("white") && entry.Value.InkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry)
                {
                    LogEvent(new LogEventArgs("VELVOVO", string.Format("WARNING:  Cannot purge, because tank {0} is low.", entry.Key), EventLogEntryType.Warning, 0, 0, true));
                    return;
                }
            }
            this.restJetTimer.Stop();
            this.tendingManager.InkControl.Purge("cmyk", duration);
            this.restJetTimer.Start();
        }

        /// <summary>
        /// Ignored during initialization. Sends both head setpoints, triggers warm-up and restarts
        /// the idle countdown.
        /// </summary>
        private void headTempSetting_NumericTextBoxes_ValueChanged(object sender, EventArgs e)
        {
            if (!initializing)
            {
                tendingManager.UpdateHeadTemps(headTemp0Setting_NumericTextBox.Value, headTemp1Setting_NumericTextBox.Value);
                ReactivateTemps();
                RestartIdleTimers();
            }
        }

        /// <summary>
        /// Writes the choice to the config and the tending manager and saves. Turning auto-fill on
        /// also clears an active ink-out state.
        /// </summary>
        private void enableAutoFill_CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            configObject.CarriageSettings.AutoFillEnabled = enableAutoFill_CheckBox.Checked;
            tendingManager.AutoFillEnabled = enableAutoFill_CheckBox.Checked;
            configObject.Save();
            if (inkIsOut && enableAutoFill_CheckBox.Checked)
            {
                SetInkOutState(false);
            }
        }

        private void AutoFillOnOff(bool on)
        {
            GUITools.CheckBoxSetChecked(this, enableAutoFill_CheckBox, on);
        }

        private void RecirculationOnOff(bool on)
        {
            GUITools.CheckBoxSetChecked(this, enableRecirculation_CheckBox, on);
        }

        private void runPumpDuration_TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandleNumericKeyPress(e);
        }
        #endregion
    }
}
