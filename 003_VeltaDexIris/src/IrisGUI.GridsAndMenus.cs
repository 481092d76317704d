/*
 * Keeps two data grids of ink head and ink tank status filled with live readings, and handles
 * shutdown, the menus, bulb mode lists, unit switching and a carriage test loop for the main print
 * window. InitGridView builds two maps from grid row index to head address and to tank color, and
 * every CellValueNeeded call reads them back to fetch current stats from tendingManager. The head
 * grid and the tank grid each have their own lock, which all of that grid's handlers enter. The
 * exiting and initializing flags make the grid handlers return nothing while the hardware objects
 * are missing or being shut down. Shutdown powers the hardware down before calling
 * Application.Exit, and a close request that arrives before then is cancelled so that Shutdown can
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Iris.Dialogs;
using VeltaDex.Global;
using System.Security.Cryptography;
using System.Drawing;

namespace VeltaDex.Iris
{
    /// <summary>
    /// This is the primary operator interface/GUI that has all the code
    /// for the IRIS print application.
    /// </summary>
    public partial class IrisGUI : System.Windows.Forms.Form
    {
        #region Heater board related methods

        /// <summary>
        /// Initializes the head data datagridview with generics about the heads only.
        /// Temps, pressures, and levels are updated live.
        /// </summary>
        private void InitGridView()
        {
            // count serves as both the grid row index and the map key, because rows are appended
            // in the same order the modules are enumerated.
            int headAddress;
            int count = 0;

            // New maps are built on every call, so no entries remain from an earlier layout.
            // Dictionary.Add throws on a duplicate key, so two tanks that share a color would stop
            // the setup at the second one.
            lastInkLowMessageTimes = new Dictionary<string, DateTime>();
            headModuleOrderInDataGrid = new Dictionary<int, int>();
            tankModuleOrderInDataGrid = new Dictionary<int, string>();

            //We need to deduce what heads are there and init the DGV at that point
            foreach (TTecHeadStats stats in tendingManager.HeadModules)
            {
                headAddress = stats.Address;
                headData_DataGridView.Rows.Add();
                //This sets the value that differentiates is from the other head rows
                headData_DataGridView.Rows[count].Cells["headNum_DataGridViewColumn"].Value = headAddress;
                // Maps row index to head address for CellValueNeeded. For example, heads at
                // addresses 3 and 5 give {0→3, 1→5}, so row 1 shows the head at address 5.
                headModuleOrderInDataGrid.Add(count, headAddress);
                count++;
            }

            count = 0;
            foreach (IrisTank tank in tendingManager.TankModules.Values)
            {
                tankData_DataGridView.Rows.Add();
                tankData_DataGridView.Rows[count].Cells["tankColor_DataGridViewColumn"].Value = tank.Color;
                // Each color starts at DateTime.MinValue, which is earlier than any real time.
                lastInkLowMessageTimes.Add(tank.Color, DateTime.MinValue);
                // Maps tank row index to color, the key that tank CellValueNeeded passes to
                // GetTankStatsAtColor.
                tankModuleOrderInDataGrid.Add(count, tank.Color);
                count++;
            }

            // Runs after both grids are filled, so every added cell starts out unselected.
            DeselectAllDataGridViewCells();
        }

        /// <summary>
        /// Walks every cell of both grids and clears its Selected flag, row by row.
        /// </summary>
        private void DeselectAllDataGridViewCells()
        {
            foreach (DataGridViewRow row in headData_DataGridView.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Selected = false;
                }
            }

            foreach (DataGridViewRow row in tankData_DataGridView.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Selected = false;
                }
            }
        }

        /// <summary>
        /// Count - 2 skips the last row of the grid. The edit state is kept only when the row being
        /// edited is at that position and its index equals the number of head modules. For example,
        /// with 4 heads, headRowEdit 4 passes only when the grid holds 6 rows. Any other case
        /// resets the state, and -1 means no row is being edited.
        /// </summary>
        private void headData_DataGridView_CancelRowEdit(object sender, System.Windows.Forms.QuestionEventArgs e)
        {
            try
            {
                // Every head grid handler takes headDataGridSyncLock, and Exit sits in finally so
                // that early returns and exceptions still release it. The tank grid uses a
                // separate lock, so work on one grid doesn't block the other.
                Monitor.Enter(headDataGridSyncLock);
                if (headRowEdit == headData_DataGridView.Rows.Count - 2
                      && headRowEdit == tendingManager.HeadModules.Count)
                {
                    //this is a new row that we want to allow editing on
                    tempHeadEditRow = new DataGridViewRow();
                }
                else
                {
                    tempHeadEditRow = null;
                    headRowEdit = -1;
                }
            }
            finally
            {
                Monitor.Exit(headDataGridSyncLock);
            }
        }

        /// <summary>
        /// The grid raises this in virtual mode to ask whether the current row has uncommitted
        /// changes. The answer is whether the current cell holds an uncommitted edit.
        /// </summary>
        private void headData_DataGridView_RowDirtyStateNeeded(object sender, System.Windows.Forms.QuestionEventArgs e)
        {
            try
            {
                Monitor.Enter(headDataGridSyncLock);
                e.Response = headData_DataGridView.IsCurrentCellDirty;
            }
            finally
            {
                Monitor.Exit(headDataGridSyncLock);
            }
        }

        private void headData_DataGridView_NewRowNeeded(object sender, System.Windows.Forms.DataGridViewRowEventArgs e)
        {
            try
            {
                Monitor.Enter(headDataGridSyncLock);

                // Only the row just past all known heads gets a scratch row. For example, with 4
                // heads, a new row at index 4 qualifies and any other index leaves the edit state
                // unchanged.
                if (tendingManager.HeadModules.Count == e.Row.Index)
                {
                    //this is a new row that we want to allow editing on
                    tempHeadEditRow = new DataGridViewRow();
                    headRowEdit = -1;
                }
            }
            finally
            {
                Monitor.Exit(headDataGridSyncLock);
            }
        }

        /// <summary>
        /// In virtual mode the grid stores no values and asks for each cell as it paints. So each
        /// repaint maps the row to a head address, fetches that head's current stats and formats
        /// the value for the column.
        /// </summary>
        private void headData_DataGridView_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
        {
            try
            {
                Monitor.Enter(headDataGridSyncLock);
                // Shutdown sets exiting before it disposes tendingManager, so from then on this
                // handler leaves cells blank instead of querying it.
                if (!initializing && !exiting)
                {
                    // A row index that InitGridView did not put in the map throws
                    // KeyNotFoundException here, and finally still releases the lock.
                    int headAddress = headModuleOrderInDataGrid[e.RowIndex];
                    TTecHeadStats stats = tendingManager.GetHeadStatsAtAddress(headAddress);

                    // With no stats for that address, e.Value stays unset and the cell shows
                    // empty.
                    if (stats == null)
                        return;

                    // The columns are matched by Name, so their display order doesn't matter. A
                    // column with no case below stays blank.
                    switch (headData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "headNum_DataGridViewColumn":
                            e.Value = stats.Address;
                            break;
                        case "headName_DataGridViewColumn":
                            e.Value = stats.Name;
                            break;
                        case "headTempSetting_DataGridViewColumn":
                            // Every head row shows the same Supply0 target with one decimal, so a
                            // target of 45 appears as "45.0".
                            e.Value = string.Format("{0:f1}", configObject.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees);
                            break;
                        case "headTempReading_DataGridViewColumn":
                            // The back color is set at the same time the value is supplied, so it
                            // follows the reading on each repaint: yellow when the head isn't at
                            // temperature, ControlLight when it is.
                            if (stats.IsAtTemp == false)
                                headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Yellow;
                            else
                                headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = SystemColors.ControlLight;

                            // A NaN reading is detected by searching the formatted text for "NaN".
                            // It is logged on every repaint of this cell, and the text is still
                            // shown.
                            string temp = string.Format("{0:f1}", stats.HeadTemp);
                            if (temp.Contains("NaN"))
                                LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Got NaN on head {0}.", stats.Name), EventLogEntryType.Error, 0, 0, true));
                            e.Value = temp;

                            break;
                        case "fireVoltageReading_DataGridViewColumn":
                            // The fire voltage is read fresh on each request and shown with two
                            // decimals, so 21.456 appears as "21.46".
                            double voltage = stats.GetFireVoltage();
                            e.Value = string.Format("{0:f2}", voltage);
                            break;
                        case "fireVoltageAdjustment_DataGridViewColumn":
                            e.Value = string.Format("{0:f2}", stats.FireVoltageAdjustment);
                            break;
                        case "targetVoltage_DataGridViewColumn":
                            e.Value = string.Format("{0:f2}", stats.TargetVoltage);
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(headDataGridSyncLock);
            }
        }

        /// <summary>
        /// Only the fire voltage adjustment column stores anything. The new value goes into the
        /// configured HeadProperties under the head's address. Other columns pass validation
        /// without any effect.
        /// </summary>
        private void headData_DataGridView_CellValidating(object sender, System.Windows.Forms.DataGridViewCellValidatingEventArgs e)
        {
            int headAddress;
            double newAdjustment;

            try
            {
                Monitor.Enter(headDataGridSyncLock);

                DataGridViewCell cell = headData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                try
                {
                    // Text that doesn't parse, or that parses to NaN, returns without setting
                    // e.Cancel, so the edit is not blocked but nothing is stored.
                    if (!IsCellValidNumeric(e.FormattedValue.ToString()))
                        return;

                    newAdjustment = Convert.ToDouble(e.FormattedValue);
                    // The row index is used as a position in HeadModules to find the address that
                    // keys HeadProperties.
                    headAddress = tendingManager.HeadModules[e.RowIndex].Address;

                    switch (headData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "fireVoltageAdjustment_DataGridViewColumn":
                            #region Update Adjust Voltage for that head
                            configObject.HeadDefinitions.HeadProperties[headAddress].FireVoltageAdjustment = newAdjustment;
                            #endregion

                            break;
                        default:
                            break;
                    }
                }
                catch (System.Exception exc)
                {
                    // An exception is logged and not rethrown, and the edit is not cancelled.
                    LogEvent(new LogEventArgs("VELVOVO", string.Format("ERROR:  Got exception during head data validation:\n{0}", exc.Message), EventLogEntryType.Error, 0, 0, false));
                }
            }
            finally
            {
                Monitor.Exit(headDataGridSyncLock);
            }
        }

        private void tankData_DataGridView_CancelRowEdit(object sender, System.Windows.Forms.QuestionEventArgs e)
        {
            try
            {
                Monitor.Enter(tankDataGridSyncLock);
                // This uses the same row test as the head grid, against the tank count. For
                // example, with 3 tanks, tankRowEdit 3 passes only when the grid holds 5 rows.
                if (tankRowEdit == tankData_DataGridView.Rows.Count - 2
                       && tankRowEdit == tendingManager.TankModules.Count)
                {
                    //this is a new row that we want to allow editing on
                    tempTankEditRow = new DataGridViewRow();
                }
                else
                {
                    tempTankEditRow = null;
                    tankRowEdit = -1;
                }
            }
            finally
            {
                Monitor.Exit(tankDataGridSyncLock);
            }
        }

        /// <summary>
        /// Tank cells are filled the same way as head cells, except that rows are keyed by color
        /// through tankModuleOrderInDataGrid.
        /// </summary>
        private void tankData_DataGridView_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
        {
            try
            {
                Monitor.Enter(tankDataGridSyncLock);
                if (!initializing && !exiting)
                {
                    string tankColor = tankModuleOrderInDataGrid[e.RowIndex];
                    IrisTank tank = tendingManager.GetTankStatsAtColor(tankColor);

                    if (tank == null)
                        return;

                    switch (tankData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "tankColor_DataGridViewColumn":
                            e.Value = tank.Color;
                            break;
                        case "tankTempSetting_DataGridViewColumn":
                            // Every tank row shows Heater0's target. Tank CellValidating writes
                            // the same value to Heater0, Heater1 and Heater2, so Heater0 stands
                            // for all three.
                            e.Value = string.Format("{0:f1}", configObject.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees);
                            break;
                        case "tankTemp_DataGridViewColumn":
                            if (tank.IsAtTemp == false)
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Yellow;
                            else
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = SystemColors.ControlLight;

                            e.Value = string.Format("{0:f1}", tank.TankTemp);
                            break;
                        case "inkLevel_DataGridViewColumn":
                            // A Dry float status shows "Low" on red. Every other status shows
                            // "Full" on green.
                            if (tank.InkLevelStatus == DoubleBoardLib.HeaterDoubleBoard.FloatStatus.Dry)
                            {
                                e.Value = "Low";
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Red;
                            }
                            else
                            {
                                e.Value = "Full";
                                tankData_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Green;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(tankDataGridSyncLock);
            }
        }

        /// <summary>
        /// A new row at the index equal to the tank count gets a scratch row and clears
        /// tankRowEdit. For example, with 3 tanks, that is index 3.
        /// </summary>
        private void tankData_DataGridView_NewRowNeeded(object sender, System.Windows.Forms.DataGridViewRowEventArgs e)
        {
            try
            {
                Monitor.Enter(tankDataGridSyncLock);

                if (tendingManager.TankModules.Count == e.Row.Index)
                {
                    //this is a new row that we want to allow editing on
                    tempTankEditRow = new DataGridViewRow();
                    tankRowEdit = -1;
                }
            }
            finally
            {
                Monitor.Exit(tankDataGridSyncLock);
            }
        }

        /// <summary>
        /// Reports whether the current tank cell holds an uncommitted edit when the grid asks about
        /// row dirty state.
        /// </summary>
        private void tankData_DataGridView_RowDirtyStateNeeded(object sender, System.Windows.Forms.QuestionEventArgs e)
        {
            try
            {
                Monitor.Enter(tankDataGridSyncLock);

                e.Response = tankData_DataGridView.IsCurrentCellDirty;
            }
            finally
            {
                Monitor.Exit(tankDataGridSyncLock);
            }
        }

        /// <summary>
        /// Applies a new tank temperature typed into the setting column. The hardware is updated
        /// before the configuration, so when UpdateTankTemp throws ArgumentOutOfRangeException the
        /// configuration stays unchanged. Setting e.Cancel then keeps the user in the cell.
        /// </summary>
        private void tankData_DataGridView_CellValidating(object sender, System.Windows.Forms.DataGridViewCellValidatingEventArgs e)
        {
            double newSetting;

            try
            {
                Monitor.Enter(tankDataGridSyncLock);

                if (!initializing && !exiting)
                {
                    switch (tankData_DataGridView.Columns[e.ColumnIndex].Name)
                    {
                        case "tankTempSetting_DataGridViewColumn":
                            // CellValidating also fires when focus merely leaves a cell, so only a
                            // cell that was actually in edit mode is applied.
                            if (tankData_DataGridView.IsCurrentCellInEditMode)
                            {
                                if (!IsCellValidNumeric(e.FormattedValue.ToString()))
                                {
                                    break;
                                }

                                newSetting = Convert.ToDouble(e.FormattedValue);

                                try
                                {
                                    // For example, typing 40 calls UpdateTankTemp(40), sets all
                                    // three heater targets to 40, and the column then shows
                                    // "40.0".
                                    tendingManager.UpdateTankTemp(newSetting);
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees = newSetting;
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater1.TargetDegrees = newSetting;
                                    configObject.InkModuleSettings.Settings.HeaterSettings.Heater2.TargetDegrees = newSetting;

                                    // These two calls run only after the update succeeds, and an
                                    // out-of-range value skips them.
                                    ReactivateTemps();
                                    RestartIdleTimers();
                                }
                                catch (System.ArgumentOutOfRangeException)
                                {
                                    e.Cancel = true;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(tankDataGridSyncLock);
            }
        }

        private bool IsCellValidNumeric(string formattedValue)
        {
            try
            {
                double val = Convert.ToDouble(formattedValue);

                if (!double.IsNaN(val))
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The tooltip is cleared first and then appended to, so it lists only the current
        /// problems. The test is strictly greater than 30 seconds, so 30 seconds exactly is still
        /// okay, while 45 seconds gives false and sets the message.
        /// </summary>
        private bool StatusOkay(IrisTank tank, DataGridViewCell statusCell)
        {
            bool retVal = true;
            statusCell.ToolTipText = "";

            if (tank.LowInkDuration > TimeSpan.FromSeconds(30))
            {
                retVal = false;
                statusCell.ToolTipText += "Ink has been low for more than 30 seconds.\n";
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Checks the status of the emergency stop button to see if it has been depressed.  If so,
        /// the program will shut itself down immediately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void eStopWatchDogTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A first reading that shows the stop set is checked twice more, 50 ms apart. Shutdown
            // happens only when all three readings are set, so a single spurious reading is
            // ignored.
            int retryCount = 2;
            bool eStopEnabled;

            try
            {
                eStopEnabled = motionIO.EStopEnabled;

                if (eStopEnabled)
                {
                    for (int i = 0; i < retryCount; ++i)
                    {
                        Thread.Sleep(50);
                        eStopEnabled = motionIO.EStopEnabled;

                        // One clear reading ends the recheck and lets the timer run on.
                        if (eStopEnabled == false)
                            break;
                    }
                }
            }
            catch (NullReferenceException)
            {
                // A null reference while reading the stop is logged and treated as not pressed, so
                // the watchdog keeps running.
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Check for emergency stop gave a null response.", System.Diagnostics.EventLogEntryType.Error, 0, 0, true));
                eStopEnabled = false;
            }
            if (eStopEnabled)
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  The emergency stop is enabled.  The program must shut down.", System.Diagnostics.EventLogEntryType.Error, 0, 0, true));
                // Shutdown runs on the timer's thread with no exception, and returning skips the
                // restart below.
                Shutdown(null);
                return;
            }

            // The timer is started again only at the end of a tick that found no stop.
            eStopWatchDogTimer.Start();
        }

        /// <summary>
        /// The first close request is cancelled, and Shutdown is started through the delegate's
        /// BeginInvoke, so it runs off the UI thread. Shutdown later calls Application.Exit with
        /// exiting set, and that second close request is let through.
        /// </summary>
        private void PrinterGUI_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            ShutdownDelegate progressMonitor = new ShutdownDelegate(Shutdown);

            // Once Shutdown has run, its Application.Exit closes the window.
            if (exiting)
                return;
            // The window stays open until Shutdown has powered the hardware down and closes it.
            e.Cancel = true;
            if (printControl != null && printControl.Printing)
            {
                // If the user answers No, the close stays cancelled and nothing else happens.
                if (MessageBox.Show("This will cancel your print.  Are you sure you want to quit?", "Really quit?", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    progressMonitor.BeginInvoke(null, null, null);
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                progressMonitor.BeginInvoke(null, null, null);
            }
        }

        /// <summary>
        /// Runs the shutdown sequence on any thread. It raises the stop flags, turns off head
        /// voltage and heater power, stops the print and disposes the timers and tendingManager. If
        /// the stop isn't pressed, it also disables the shutters and fans. It then reports any
        /// exception and asks the UI thread to exit.
        /// </summary>
        public void Shutdown(Exception e)
        {
            // exiting is set before anything is disposed, so the grid handlers return blank from
            // here on.
            pauseRestJet = true;
            exiting = true;
            // Each link in the chain is checked, so shutdown still completes when some hardware
            // objects were never created.
            if (carriage != null && carriage.CarriageController != null && carriage.CarriageController.VoltageController != null)
                carriage.CarriageController.VoltageController.PowerOff();

            if (motionIO != null)
                motionIO.HeaterPowerEnable(false, false);

            StopPrint(null, null);

            if (restJetTimer != null)
                restJetTimer.Dispose();
            if (headIdleTimeoutTimer != null)
                headIdleTimeoutTimer.Dispose();
            if (tankIdleTimeoutTimer != null)
                tankIdleTimeoutTimer.Dispose();

            if (tendingManager != null)
                tendingManager.Dispose();

            if (motionIO != null)
            {
                // EStopEnabled is read again here. Shutter and fan commands are sent only when the
                // stop is not pressed, and otherwise the operator sees a message instead.
                if (!motionIO.EStopEnabled)
                {
                    //Turn off shutters.  We want to do this before turning off stagger because we want to leave the staggers in the 
                    //state they were in while printing.
                    if (carriage != null && carriage.CarriageController != null)
                    {
                        carriage.CarriageController.SetShutterModes(ShutterMode.AllDisabled, ShutterMode.AllDisabled, 0, 100);
                        carriage.CarriageController.FanControl(false, false); //turn off fans
                    }
                }
                else
                {
                    MessageBox.Show("ERROR:  The emergency stop is enabled.  The program must shut down.", "Emergency Stop Detected!", System.Windows.Forms.MessageBoxButtons.OK);
                }
            }

            // The message and stack trace are logged, and the dialog blocks until OK is pressed,
            // so the exit waits for the operator.
            if (e != null)
            {
                LogEventArgs args = new LogEventArgs("VELVOVO", string.Format("ERROR: {0} \r\nStack Trace:\r\n\r\n{1}", e.Message, e.StackTrace), EventLogEntryType.Error, 0, 0, false);
                LogEvent(args);
                MessageBox.Show("A fatal error occurred.  Wait for the carriage to finish moving, then hit OK.\r\nThe error encountered was:  " + e.Message, "Fatal error", MessageBoxButtons.OK);
            }

            Thread.Sleep(1000);

            // The window closes, is disposed and saves the settings on its own thread, once.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(Application.Exit));
            }
            else
            {
                Application.Exit();
            }
        }

        #region Context menu handlers

        /// <summary>
        /// The dialog gets the current waveform maps and print alignments, and its results are
        /// copied back only by headAlignForm_FormClosing on OK.
        /// </summary>
        private void alignHeadsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            headAlignForm = new IrisHeadAlignmentForm(configObject.WaveformMaps, configObject.PrintAlignments);
            headAlignForm.FormClosing += new FormClosingEventHandler(headAlignForm_FormClosing);
            headAlignForm.ShowDialog();
        }

        private void savePrintSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling the file dialog leaves the configuration untouched.
            if (printSetup_SaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                configObject.SavePrintConfig(printSetup_SaveFileDialog.FileName);
            }
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (printSetup_OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                // This loads into configObject only. Nothing on the form is refreshed here.
                configObject.LoadConfig(printSetup_OpenFileDialog.FileName);
            }
        }

        /// <summary>
        /// Uses the same path as closing the window. Shutdown's Application.Exit then closes the
        /// form, and FormClosing lets it through because exiting is set.
        /// </summary>
        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ShutdownDelegate progressMonitor = new ShutdownDelegate(Shutdown);
            if (printControl.Printing)
            {
                if (MessageBox.Show("This will cancel your print.  Are you sure you want to quit?", "Really quit?", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    progressMonitor.BeginInvoke(null, null, null);
                }
            }
            else
            {
                progressMonitor.BeginInvoke(null, null, null);
            }
        }

        private void setupBulbModesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The combo boxes are rebuilt from the file after the editor closes, so any saved
            // changes appear in them.
            BulbModeSetupDialog modeEditor = new BulbModeSetupDialog(bulbModeFile);
            modeEditor.ShowDialog();
            SplitBulbModes();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutDialog aboutDialog = new AboutDialog();
            aboutDialog.ShowDialog();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MiscellaneousSetupDialog miscForm = new MiscellaneousSetupDialog(configObject);
            miscForm.FormClosed += new FormClosedEventHandler(miscDialog_FormClosed);
            miscForm.ShowDialog(this);
        }
        #endregion 

        #region Bulb Mode handling

        /// <summary>
        /// Reloads all bulb modes from the file into two combo boxes by print direction, then
        /// reselects the mode names saved in the settings. For example, a saved unidirectional name
        /// that is present in the file is selected again. A missing name logs an error and leaves
        /// that combo box without a selection.
        /// </summary>
        private void SplitBulbModes()
        {
            List<BulbMode> allModes;
            List<BulbMode> unidirectionalModes;
            List<BulbMode> bidirectionalModes;
            string uniModeName;
            string biModeName;
            bool foundUni = false;
            bool foundBi = false;

            allModes = BulbMode.LoadBulbModes(bulbModeFile);

            uniLampMode_ComboBox.Items.Clear();
            biLampMode_ComboBox.Items.Clear();

            // Modes with any other Direction value land in neither list.
            unidirectionalModes = allModes.FindAll(delegate(BulbMode b) { return b.Direction == PrintDirection.Unidirectional; });
            bidirectionalModes = allModes.FindAll(delegate(BulbMode b) { return b.Direction == PrintDirection.Bidirectional; });

            if (unidirectionalModes != null)
            {
                foreach (BulbMode mode in unidirectionalModes)
                {
                    uniLampMode_ComboBox.Items.Add(mode);
                    // The name match uses string equality, which is case-sensitive.
                    if (foundUni == false && mode.Name == configObject.GuiSettings.UniBulbMode)
                    {
                        foundUni = true;
                    }
                }
            }

            if (bidirectionalModes != null)
            {
                foreach (BulbMode mode in bidirectionalModes)
                {
                    biLampMode_ComboBox.Items.Add(mode);
                    if (foundBi == false && mode.Name == configObject.GuiSettings.BiBulbMode)
                    {
                        foundBi = true;
                    }
                }
            }

            if (foundUni)
                uniModeName = configObject.GuiSettings.UniBulbMode;
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Could not select the saved unidirectional bulb mode.  Please re-select it.", EventLogEntryType.Error, 0, 0, true));
                uniModeName = null;
            }

            if (foundBi)
                biModeName = configObject.GuiSettings.BiBulbMode;
            else
            {
                LogEvent(new LogEventArgs("VELVOVO", "ERROR:  Could not select the saved bidirectional bulb mode.  Please re-select it.", EventLogEntryType.Error, 0, 0, true));
                biModeName = null;
            }

            // When several modes share the name, the first one in the list is selected.
            if (uniModeName != null && uniModeName.Length > 0)
            {
                foreach (BulbMode mode in uniLampMode_ComboBox.Items)
                {
                    if (mode.Name == uniModeName)
                    {
                        uniLampMode_ComboBox.SelectedItem = mode;
                        break;
                    }
                }
            }

            if (biModeName != null && biModeName.Length > 0)
            {
                foreach (BulbMode mode in biLampMode_ComboBox.Items)
                {
                    if (mode.Name == biModeName)
                    {
                        biLampMode_ComboBox.SelectedItem = mode;
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// On OK, the alignments and waveform maps are copied into the configuration, and only the
        /// waveform maps are saved right away. Closing any other way leaves the configuration as it
        /// was.
        /// </summary>
        private void headAlignForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (headAlignForm.CloseResult == DialogResult.OK)
            {
                //need to do this so that when they are next
                //saved, the proper calibration data is saved
                //with them
                configObject.PrintAlignments = headAlignForm.PrintAlignments;

                configObject.WaveformMaps = headAlignForm.WaveformMaps;
                this.configObject.SaveWaveformMaps();
            }
        }

        #region Miscellaneous
        /// <summary>
        /// Runs on the UI thread. It saves the configuration, copies the derived settings back into
        /// the form's objects, and then switches labels and the ten conversion boxes to millimeters
        /// or inches according to MetricMachine.
        /// </summary>
        private void miscDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            MethodInvoker mi = delegate
            {
                bool oldMetric = metricMachine;

                configObject.Save();

                metricMachine = configObject.GuiSettings.MetricMachine;
                printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;
                leftBulb.BulbOnStateTimeout = configObject.GuiSettings.BulbOnTimeout;
                rightBulb.BulbOnStateTimeout = configObject.GuiSettings.BulbOnTimeout;

                if (metricMachine)
                {
                    {
                        //We went from English to Metric or Metric to Metric
                        SetMetricLabels();

                        leftMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        topMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        horizontalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        verticalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;

                        sendGantryAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;

                        vac0Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        vac1Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        vac0Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                        vac1Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                    }
                }
                else
                {
                    //we're going to English, no matter what
                    SetEnglishLabels();

                    leftMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    topMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    horizontalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    verticalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;

                    sendGantryAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;

                    vac0Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    vac1Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    vac0Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                    vac1Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
                }
            };

            // The work is marshalled to the UI thread when this is raised from another thread, and
            // runs directly otherwise.
            if (this.InvokeRequired)
            {
                this.Invoke(mi);
            }
            else
            {
                mi();
            }
        }

        /// <summary>
        /// The flag is set before the loop is queued, so the first loop check sees it. The stop
        /// button clears it again.
        /// </summary>
        private void simulateCarriageMovement_Button_Click(object sender, EventArgs e)
        {
            runCarriageSimulation = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(SimulateCarriageMovement));
        }

        /// <summary>
        /// Moves the carriage back and forth between 10 and 65 until runCarriageSimulation is
        /// cleared, and logs position readings from motionControl and carriage to a text file and a
        /// CSV file. The flag is checked once per cycle, so stopping waits for the current cycle to
        /// finish. FileMode.Create overwrites both files on each run.
        /// </summary>
        private void SimulateCarriageMovement(object state)
        {
            double startPoint;
            double endPoint;
            double TEMP_PL_Pos;
            double TEMP_TPZ_Pos;
            double TEMP_TDZ;

            double DELTA_PL_Pos;
            double DELTA_TPZ_Pos;
            double DELTA_TDZ;
            FileStream fsRowData = new FileStream(@"c:\carriage_simulation.txt", FileMode.Create, FileAccess.Write);
            StreamWriter fwstream = new StreamWriter(fsRowData);
            FileStream fsExcel = new FileStream(@"c:\carriage_simulation.csv", FileMode.Create, FileAccess.Write);
            StreamWriter fwExcel = new StreamWriter(fsExcel);

            startPoint = 10;
            endPoint = 65;

            motionControl.SetCarriageMotionParams(30, 80, 80);

            while (runCarriageSimulation)
            {
                // These readings are taken before the move to startPoint, where the previous cycle
                // left the carriage at endPoint, or wherever it sat on the first pass.
                TEMP_TPZ_Pos = motionControl.GetCarriageLocationInches();
                TEMP_PL_Pos = motionControl.GetCarriageMotorEncoderCounts();
                TEMP_TDZ = carriage.GetCarriagePositionInches();
                // Encoder counts divided by steps per inch gives inches. For example, 40000 counts
                // at 4000 per inch gives 10.
                TEMP_PL_Pos /= motionControl.CarriageMotorStepsPerInch;

                motionControl.CarriageMoveAbsolute(startPoint);
                motionControl.WaitForCarriageMotionComplete();

                DELTA_TPZ_Pos = motionControl.GetCarriageLocationInches();
                DELTA_PL_Pos = motionControl.GetCarriageMotorEncoderCounts();
                DELTA_TDZ = carriage.GetCarriagePositionInches();
                DELTA_PL_Pos /= motionControl.CarriageMotorStepsPerInch;

                // Each difference subtracts the motionControl location from the carriage reading
                // taken at the same stop.
                double TPZ_Delta = DELTA_TDZ - DELTA_TPZ_Pos;
                double TDZ_Delta = TEMP_TDZ - TEMP_TPZ_Pos;

                fwstream.WriteLine(string.Format("Carriage:  {0} - TPZ:  {1} - Difference:  {2} - TDZ:  {3}  ::  Carriage:  {4} - TPZ:  {5} - Difference:  {6} - TDZ:  {7}",
                    TEMP_TDZ, TEMP_TPZ_Pos, TDZ_Delta, TEMP_PL_Pos,
                    DELTA_TDZ, DELTA_TPZ_Pos, TPZ_Delta, DELTA_PL_Pos));

                // The CSV row carries the same eight values, in the same order, as the text line
                // above it.
                fwExcel.WriteLine(string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                    TEMP_TDZ, TEMP_TPZ_Pos, TDZ_Delta, TEMP_PL_Pos,
                    DELTA_TDZ, DELTA_TPZ_Pos, TPZ_Delta, DELTA_PL_Pos));

                motionControl.CarriageMoveAbsolute(endPoint);
                motionControl.WaitForCarriageMotionComplete();
            }

            // Each writer is closed before its stream, so the lines still buffered in the writer
            // reach the file.
            fwstream.Close();
            fsRowData.Close();

            fwExcel.Close();
            fsExcel.Close();
        }

        private void stopCarriageSimulation_Button_Click(object sender, EventArgs e)
        {
            runCarriageSimulation = false;
        }


        #endregion /* Miscellaneous */
        #region Print Setup Tab

        /// <summary>
        /// All four layout inputs funnel into RecalculateExistingLayout.
        /// </summary>
        private void verticalCopies_NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            RecalculateExistingLayout();
        }

        private void horizontalCopies_NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            RecalculateExistingLayout();
        }

        private void verticalCopyGap_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            RecalculateExistingLayout();
        }

        private void horizontalCopyGap_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
        {
            RecalculateExistingLayout();
        }
        #endregion

        #region ToolTip handling
        private void gui_TabControl_Resize(object sender, EventArgs e)
        {
            // Repaints the tab control each time it is resized.
            gui_TabControl.Refresh();
        }
        #endregion

        private void resetHeaterBoard_Button_Click(object sender, EventArgs e)
        {
            // Only raises a request flag on tendingManager, and does nothing if tendingManager was
            // never created.
            if (tendingManager != null)
                tendingManager.ResetHeaterBoard = true; 
        }

        #region Dispose method
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // exiting is set first, so the grid handlers stop querying while the hardware objects
            // are disposed below.
            exiting = true;

            // The configuration is saved when the form is disposed, so settings are written on
            // every normal exit.
            if (configObject != null)
            {
                configObject.Save();
            }

            if (tendingManager != null)
                tendingManager.Dispose();

            if (printControl != null)
                printControl.Dispose();
            if (motionControl != null)
                motionControl.Dispose();
            if (motionIO != null)
                motionIO.Dispose();

            // The designer components are released only when disposing is true, while the objects
            // above are released on either path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
