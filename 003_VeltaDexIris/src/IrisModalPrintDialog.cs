/*
 * Shows a running print's file name, pass progress and elapsed time, and reports the Stop button
 * through StopButtonClickEvent without closing itself. Its setters and methods may be called from
 * another thread. Each goes through ownThread, a control created on the dialog's thread, and the
 * clock's start, stop and reset run there through OnOwnThread. Clear resets progress and clock,
 * MaxPasses sizes the bar, StartTick starts the clock and IncrementProgressBar adds one pass.
 */
namespace VeltaDex.Iris.Printing
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using VeltaDex.GUIControls;

    /// <summary>
    /// Shown while a print runs: the file, the passes done of MaxPasses, the time since the print
    /// started, and Stop.
    /// </summary>
    public class IrisModalPrintDialog : Form
    {
        private readonly Label fileName_Label = new Label();
        private readonly Label elapsed_Label = new Label();
        private readonly ProgressBar passes_ProgressBar = new ProgressBar();
        private readonly Button stop_Button = new Button();
        private readonly Timer elapsedTimer = new Timer();
        // The dialog's own handle goes when it closes, so its members run on its thread through
        // this control, whose handle stays.
        private readonly Control ownThread = new Control();
        private DateTime started;

        public event EventHandler<EventArgs> StopButtonClickEvent;

        public IrisModalPrintDialog()
        {
            // Creating the handle now ties ownThread to the constructing thread, which
            // InvokeRequired and Invoke then use.
            ownThread.CreateControl();
            Text = "Printing";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            ControlBox = false;
            ClientSize = new Size(400, 120);
            fileName_Label.SetBounds(12, 12, 376, 20);
            passes_ProgressBar.SetBounds(12, 40, 376, 20);
            passes_ProgressBar.Step = 1;
            elapsed_Label.SetBounds(12, 70, 250, 20);
            stop_Button.SetBounds(313, 85, 75, 23);
            stop_Button.Text = "Stop";
            stop_Button.Click += delegate
            {
                // Copying the event to a local keeps the null test and the call on the same
                // handler list.
                EventHandler<EventArgs> handler = StopButtonClickEvent;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            };
            elapsedTimer.Interval = 1000;
            elapsedTimer.Tick += delegate { ShowElapsed(); };
            Controls.AddRange(new Control[] { fileName_Label, passes_ProgressBar, elapsed_Label, stop_Button });
        }

        public string FileName
        {
            set { GUITools.ControlSetText(ownThread, fileName_Label, value); }
        }

        public int MaxPasses
        {
            // A maximum below 1 is raised to 1, so a value of 0 passes still gives a valid bar.
            set { GUITools.ProgressBarSetMaximum(ownThread, passes_ProgressBar, Math.Max(1, value)); }
        }

        /// <summary>
        /// No passes done, and the clock stopped at 0.
        /// </summary>
        public void Clear()
        {
            GUITools.ProgressBarSetValue(ownThread, passes_ProgressBar, 0);
            OnOwnThread(delegate
            {
                elapsedTimer.Stop();
                started = DateTime.Now;
                ShowElapsed();
            });
        }

        public void StartTick()
        {
            OnOwnThread(delegate
            {
                started = DateTime.Now;
                // Starting the Windows Forms timer on the dialog's thread keeps its Tick, and so
                // ShowElapsed, on that thread. The first update comes one interval, 1000 ms, after
                // the start.
                elapsedTimer.Start();
            });
        }

        public void IncrementProgressBar()
        {
            GUITools.ProgressBarPerformStep(ownThread, passes_ProgressBar);
        }

        private void OnOwnThread(MethodInvoker action)
        {
            if (ownThread.InvokeRequired)
                ownThread.Invoke(action);
            else
                action();
        }

        private void ShowElapsed()
        {
            TimeSpan elapsed = DateTime.Now - started;
            // For example, 3725 seconds shows as 01:02:05.
            elapsed_Label.Text = string.Format("Elapsed time:  {0:D2}:{1:D2}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
        }
    }
}
