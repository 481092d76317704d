/*
 * Modal wait boxes. Each one shows a message and a Cancel button, and closes when its Done is
 * called from any thread. Because Done only sets a volatile flag, a call that comes before the
 * window exists is still honoured when the box is shown. The subclasses only supply the text and a
 * public trigger. The homing box instead polls the motion controller on a UI timer and calls Done
 * itself. Restart must run before each reuse, or a stale done flag closes the box as soon as it is
 * shown.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A modal box that says what the printer waits for, with Cancel. Done, from any thread,
    /// closes it, also when it comes before the box is shown.
    /// </summary>
    public class WaitDialog : Form
    {
        private readonly Label message = new Label();
        private readonly Button cancel = new Button();
        /// <summary>
        /// Volatile because Done may write it from a worker thread while the Shown handler reads it
        /// on the UI thread.
        /// </summary>
        private volatile bool done;

        protected WaitDialog(string text)
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // With no title-bar close box, the Cancel button is the close the box shows the user.
            ControlBox = false;
            ClientSize = new Size(320, 100);
            message.SetBounds(12, 12, 296, 40);
            message.Text = text;
            cancel.SetBounds(233, 65, 75, 23);
            cancel.Text = "Cancel";
            // Cancelled is set before Close, so the caller can read it once ShowDialog returns.
            cancel.Click += delegate { Cancelled = true; Close(); };
            Controls.Add(message);
            Controls.Add(cancel);
            // Covers a Done call made before the handle existed, which Done itself could not
            // forward with BeginInvoke.
            Shown += delegate { if (done) Close(); };
        }

        public bool Cancelled { get; private set; }

        protected string Message
        {
            set { message.Text = value; }
        }

        /// <summary>
        /// Starts a new wait on this box.
        /// </summary>
        protected void Restart()
        {
            done = false;
            Cancelled = false;
        }

        protected void Done()
        {
            done = true;
            // BeginInvoke queues the Close on the UI thread without blocking the caller.
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)Close);
        }
    }

    public class TempWaitDialog : WaitDialog
    {
        public TempWaitDialog() : base("Waiting for the heads to reach their printing temperature.") { }

        public void TempsAreGood()
        {
            Done();
        }
    }

    public class BulbOnWaitDialog : WaitDialog
    {
        public BulbOnWaitDialog() : base("Waiting for the UV lamps to warm up.") { }

        public void BulbsAreOn()
        {
            Done();
        }
    }

    /// <summary>
    /// Shown while the carriage or the gantry homes; it closes once the controller says it has.
    /// </summary>
    public class MotionHomeWaitDialog : WaitDialog
    {
        private readonly IrisDMCMotion motion;
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread and can call Done
        /// directly. It polls every 250 ms.
        /// </summary>
        private readonly Timer homedCheck = new Timer();
        private bool gantry;

        public MotionHomeWaitDialog(IrisDMCMotion motion) : base("")
        {
            this.motion = motion;
            homedCheck.Interval = 250;
            homedCheck.Tick += delegate
            {
                if (gantry ? motion.GantryHasHomed : motion.CarriageHasHomed)
                {
                    homedCheck.Stop();
                    Done();
                }
            };
        }

        public void Wait(bool gantry)
        {
            this.gantry = gantry;
            Restart();
            Message = gantry ? "Homing the gantry." : "Homing the carriage.";
            homedCheck.Start();
            ShowDialog();
            // Stops polling after a Cancel as well as after a normal close.
            homedCheck.Stop();
        }
    }
}
