/*
 * Runs a voltage profile from a dialog built entirely in code. Start calls Calibrate on the UI
 * thread, which powers the controller, steps through the counts, and for each count sets every
 * channel, waits, and reads the voltages back into one table row. The controller is powered off in
 * a finally block, and the table is saved as an XML list only after every step has completed.
 * Application.DoEvents keeps the label, the progress bar and the Close button responsive while the
 * loop runs.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using VeltaDex.Global;

    /// <summary>
    /// Profiles the head supplies: with the heads powered, each calibration count in turn goes to
    /// every channel and the voltages read back make one row of voltageCalibration.xml (the V39
    /// channel is sent its count scaled as the controller scales it). The owner reloads the file.
    /// </summary>
    public class VoltageCalibrationDialog : Form
    {
        /// <summary>
        /// The counts profiled, from low voltage to high.
        /// </summary>
        private static readonly int[] CalibrationCounts = { 2600, 2400, 2200, 2000, 1800, 1600, 1400, 1200, 1000 };
        /// <summary>
        /// Multiplier for the V39 channel's count; the int cast truncates, so 2600 × 0.3749… =
        /// 974.76 gives 974.
        /// </summary>
        const double V39CountScale = 0.37490627343164207;

        private readonly T660VoltageController voltageController;
        private readonly Label status_Label = new Label();
        private readonly ProgressBar calibration_ProgressBar = new ProgressBar();
        private readonly Button start_Button = new Button();

        public VoltageCalibrationDialog(T660VoltageController voltageController)
        {
            this.voltageController = voltageController;
            Text = "Profile voltages";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 120);
            status_Label.SetBounds(12, 12, 336, 20);
            status_Label.Text = "Make sure the heads are connected, then click Start.";
            calibration_ProgressBar.SetBounds(12, 40, 336, 20);
            // Maximum equals the number of steps, so setting the value to step + 1 fills the bar
            // exactly on the last step.
            calibration_ProgressBar.Maximum = CalibrationCounts.Length;
            start_Button.SetBounds(192, 85, 75, 23);
            start_Button.Text = "Start";
            // Calibrate runs synchronously inside the click handler; Start stays disabled until
            // the run finishes.
            start_Button.Click += delegate { Calibrate(); };
            Button close = new Button();
            close.SetBounds(273, 85, 75, 23);
            close.Text = "Close";
            close.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { status_Label, calibration_ProgressBar, start_Button, close });
            // Resets the bar each time the dialog is shown, so progress from an earlier run is
            // cleared.
            Shown += delegate { calibration_ProgressBar.Value = 0; };
        }

        private void Calibrate()
        {
            start_Button.Enabled = false;
            List<VoltageCalibrationElement> table = new List<VoltageCalibrationElement>();
            voltageController.PowerOn();
            try
            {
                for (int step = 0; step < CalibrationCounts.Length; step++)
                {
                    // Every channel gets the same count, and the V39 entry is then overwritten
                    // with its scaled value.
                    int[] counts = new int[T660VoltageController.ChannelCount];
                    for (int channel = 0; channel < counts.Length; channel++)
                        counts[channel] = CalibrationCounts[step];
                    counts[T660VoltageController.V39Channel] = (int)(CalibrationCounts[step] * V39CountScale);
                    voltageController.SetVoltageCounts(counts);
                    // Gives the outputs 100 ms after the new counts are set before they are read
                    // back.
                    Thread.Sleep(100);
                    VoltageCalibrationElement row = new VoltageCalibrationElement();
                    row.CountValue = CalibrationCounts[step];
                    // The readings are copied into a new list, so each row keeps its own voltages.
                    row.ChannelVoltages = new List<double>(voltageController.GetVoltages());
                    table.Add(row);
                    calibration_ProgressBar.Value = step + 1;
                    // Only channel 0's voltage is shown as a progress indicator; all channels are
                    // stored in the row.
                    status_Label.Text = string.Format("{0} counts:  {1:f2} V", row.CountValue, row.ChannelVoltages[0]);
                    // Lets the label and bar repaint and lets clicks be handled while the loop
                    // keeps the UI thread busy.
                    Application.DoEvents();
                }
            }
            finally
            {
                // Runs even if a step throws; the exception then propagates and the save below is
                // skipped, so a partial table is never written.
                voltageController.PowerOff();
                start_Button.Enabled = true;
            }
            // Overwrites the calibration file with one row per count, in CalibrationCounts order.
            XmlFileSaver.SaveFile(table, IrisGlobalConfigObject.VoltageCalibrationFile);
            status_Label.Text = string.Format("Saved {0} calibration rows.", table.Count);
        }
    }
}
