/*
 * Runs a gantry profiling pass on a worker thread while the dialog shows progress. StartProfiling
 * resets the counters and progress bar, then queues ProfileAsync on the thread pool. ProfileAsync
 * homes the gantry and steps it along X in MicronMoveDistance increments across a fixed range.
 * After each step it waits for the motor and encoder counts to stop changing, then appends them as
 * Position elements to a temporary XML file. The cancel flag is shared by the Cancel button, the
 * data error prompt and the loop; on completion the temporary file replaces profile.xml, and
 * ProfilingDone or ProfilingCanceled is raised from the worker thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using VeltaDex.GUIControls;
using System.Xml;

namespace VeltaDex.Iris
{
    public partial class GantryProfilingDialog : Form
    {
        public event EventHandler ProfilingDone;
        public event EventHandler ProfilingCanceled;

        /// <summary>
        /// Step length in microns: with micronsPerInch at 25400, 1000 gives about 0.03937 inch per
        /// move. It is public and static, so changing it affects every dialog instance.
        /// </summary>
        public static long MicronMoveDistance = 1000;

        private IrisGlobalConfigObject configObject;

        private double micronsPerInch = 25400;

        /// <summary>
        /// Set by the Cancel button or by a No answer to the data error prompt; the loop in
        /// ProfileAsync reads it only before starting each move.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// maxMoves sizes the progress bar and the time estimate; curMove counts completed moves
        /// and is reset only by StartProfiling.
        /// </summary>
        private int maxMoves;
        private int curMove;

        private IrisDMCMotion motionControl;

        public GantryProfilingDialog(IrisDMCMotion motion, IrisGlobalConfigObject config)
        {
            InitializeComponent();

            motionControl = motion;
            configObject = config;
        }

        #region Events
        private void FireProfilingDoneEvent()
        {
            if (ProfilingDone != null)
            {
                ProfilingDone(this, null);
            }
        }

        private void FireProfilingCanceledEvent()
        {
            if (ProfilingCanceled != null)
            {
                ProfilingCanceled(this, null);
            }
        }
        #endregion

        public void StartProfiling()
        {
            // Example: a MaxPrintY of 12 inches gives 12 * 25400 / 1000 = 304.8, which
            // Convert.ToInt32 rounds to 305; ProfileAsync replaces this with its own count once it
            // starts.
            maxMoves = Convert.ToInt32(configObject.MotionSettings.MaxPrintY * micronsPerInch / MicronMoveDistance);
            curMove = 0;

            GUITools.ProgressBarSetValue(this, profile_ProgressBar, 0);
            GUITools.ProgressBarSetMaximum(this, profile_ProgressBar, maxMoves);
            GUITools.ProgressBarSetStep(this, profile_ProgressBar, 1);

            cancel = false;

            // The profile runs on a pool thread, so StartProfiling returns at once and the dialog
            // stays responsive; Sleep(0) only yields the rest of the time slice.
            ThreadPool.QueueUserWorkItem(ProfileAsync);
            Thread.Sleep(0);
        }

        private void ProfileAsync(object state)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan diff;
            double timePerMove;

            double moveStartX;
            double moveEndX = 4;

            long encError;

            // Results go to a temporary file first, so an interrupted run leaves any existing
            // profile.xml untouched; FileMode.Create truncates a leftover temp file.
            FileStream fs = new FileStream(Application.StartupPath + @"\tempprofile.xml", FileMode.Create, FileAccess.ReadWrite);
            XmlWriter writer;
            XmlWriterSettings settings = new XmlWriterSettings();
            // Fragment conformance lets the writer emit a sequence of Position elements with no
            // single root element.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.Indent = true;

            IrisGantryProfilePosition prevProfilePos = new IrisGantryProfilePosition();

            moveStartX = 3.4;
            moveEndX = 60.50;
            // The scan range is fixed here: (60.5 - 3.4) * 25400 / 1000 = 1450.34, truncated to
            // 1450 moves.
            maxMoves = (int)((moveEndX - moveStartX) * micronsPerInch / MicronMoveDistance);

            GUITools.ProgressBarSetValue(this, profile_ProgressBar, 0);
            GUITools.ProgressBarSetMaximum(this, profile_ProgressBar, maxMoves);
            GUITools.ProgressBarSetStep(this, profile_ProgressBar, 1);

            if (moveStartX < 3.3)
            {
                throw new ApplicationException("Profile start point was out of bounds.");
            }
            if (moveEndX > 61)
            {
                throw new ApplicationException("Profile end point was out of bounds.");
            }

            // Homing first gives a known reference. The gantry is then parked one step before the
            // start, at about 3.3606 inches, so the first loop move is a full step like every
            // later one.
            motionControl.WaitForGantryMotionComplete();
            motionControl.GantryHome();
            motionControl.WaitForGantryMotionComplete();
            motionControl.GantryMoveNoHunting(moveStartX - MicronMoveDistance / micronsPerInch);
            motionControl.WaitForGantryMotionComplete();

            writer = XmlWriter.Create(fs, settings);
            startTime = DateTime.Now;

            while (moveStartX < moveEndX && !cancel)
            {
                GUITools.ControlSetText(this, moveNumber_Label, "Move " + curMove.ToString() + " of " + maxMoves.ToString());
                // The estimate waits until three moves are done. For example, 30 s elapsed at move
                // 10 gives 3 s per move, and 1440 moves left gives 4320 s, shown as 01:12:00.
                if (curMove > 2)
                {
                    timePerMove = (DateTime.Now - startTime).TotalSeconds / curMove;
                    diff = TimeSpan.FromSeconds(timePerMove * (maxMoves - curMove));
                    GUITools.ControlSetText(this, timeRemaining_Label, String.Format("Estimated time remaining:  {0:D2}:{1:D2}:{2:D2}",
                        diff.Hours, diff.Minutes, diff.Seconds));
                }
                // Each pass moves to the absolute X position moveStartX, which advances by one
                // step at the bottom of the loop.
                motionControl.GantryMoveNoHunting(moveStartX);

                do
                {
                    Thread.Sleep(50);
                }
                while (motionControl.GantryIsMoving());

                //Wait until encoders and motors have settled
                long encoderX = motionControl.GetXEncoderPosition();
                long encoderY = motionControl.GetYEncoderPosition();
                long motorX = motionControl.GetXMotorPosition();
                long motorY = motionControl.GetYMotorPosition();
                long prevEncoderX, prevEncoderY, prevMotorX, prevMotorY;
                bool settled;
                // Polls every 50 ms until two consecutive readings of all four counters are
                // identical, so the counts are not recorded while the axes are still creeping.
                do
                {
                    prevEncoderX = encoderX;
                    prevEncoderY = encoderY;
                    prevMotorX = motorX;
                    prevMotorY = motorY;
                    Thread.Sleep(50);
                    encoderX = motionControl.GetXEncoderPosition();
                    encoderY = motionControl.GetYEncoderPosition();
                    motorX = motionControl.GetXMotorPosition();
                    motorY = motionControl.GetYMotorPosition();
                    settled = true;
                    if (encoderX != prevEncoderX || encoderY != prevEncoderY)
                    {
                        settled = false;
                    }
                    if (motorX != prevMotorX || motorY != prevMotorY)
                    {
                        settled = false;
                    }
                }
                while (!settled);

                IrisGantryProfilePosition profilePos = new IrisGantryProfilePosition();
                profilePos.EncoderPositionX = encoderX;
                profilePos.EncoderPositionY = encoderY;
                profilePos.XMotorCounts = motorX;
                profilePos.YMotorCounts = motorY;

                // At move 0, prevProfilePos is a default-constructed object, so this check starts
                // from the third recorded position.
                if ((curMove > 1) && !profilePos.ProfileDataIsOkay(prevProfilePos, MicronMoveDistance, 100))
                {
                    // Each error is the expected encoder position, one step past the previous
                    // reading, minus the actual one; for example, a previous X of 5000 and a
                    // current X of 5990 gives 10. encError is the gap between the X and Y
                    // encoders.
                    long diffX = prevProfilePos.EncoderPositionX + MicronMoveDistance - profilePos.EncoderPositionX;
                    long diffY = prevProfilePos.EncoderPositionY + MicronMoveDistance - profilePos.EncoderPositionY;
                    encError = Math.Abs(profilePos.EncoderPositionX - profilePos.EncoderPositionY);
                    String problemString = String.Format("Profile data error.  There could be a problem with the encoder " + 
                        "or motors.  Continue profiling?\n\n" +
                        "Encoder error:  X: {0}, Y: {1}\n\nCurrent encoder difference:  {2}", 
                        diffX, diffY, encError);
                    // The message box is shown from the worker thread and blocks the scan until
                    // answered. Answering No sets cancel, but this position is still written
                    // before the loop exits.
                    DialogResult result = MessageBox.Show(problemString, "Profile Error", MessageBoxButtons.YesNo);
                    if (result == DialogResult.No)
                    {
                        cancel = true;
                    }

                }

                writer.WriteStartElement("Position");
                writer.WriteAttributeString("encoderX", profilePos.EncoderPositionX.ToString());
                writer.WriteAttributeString("encoderY", profilePos.EncoderPositionY.ToString());
                writer.WriteElementString("x", profilePos.XMotorCounts.ToString());
                writer.WriteElementString("y", profilePos.YMotorCounts.ToString());
                writer.WriteEndElement();

                // Advances by 1000 / 25400 inch; the loop ends once moveStartX reaches or passes
                // 60.5.
                moveStartX += MicronMoveDistance / micronsPerInch;

                // Flushing after each position keeps the temp file current if the run stops
                // partway.
                writer.Flush();

                curMove++;
                GUITools.ProgressBarPerformStep(this, profile_ProgressBar);

                prevProfilePos = profilePos;

            }

            writer.Close();
            fs.Close();

            // On cancel the temporary file is left on disk and profile.xml is not replaced.
            if (cancel)
            {
                writer.Close();
                FireProfilingCanceledEvent();
                return;
            }

            // File.Move throws if the target already exists, so an existing profile is first
            // renamed with a timestamp before the temp file takes its name.
            if (File.Exists(Application.StartupPath + @"\profile.xml"))
            {
                File.Move(Application.StartupPath + @"\profile.xml",
                            Application.StartupPath + @"\profileBackup" + DateTime.Now.ToString("dd-MM-yyyy-hh.mm.ss") + ".xml");
            }
            File.Move(Application.StartupPath + @"\tempprofile.xml",
                        Application.StartupPath + @"\profile.xml");

            FireProfilingDoneEvent();

        }

        private void cancel_Button_Click(object sender, EventArgs e)
        {
            // Only sets the flag; the worker finishes its current move and writes that position
            // before stopping.
            DialogResult result = MessageBox.Show("Are you sure you want to cancel?", "Cancel?", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                cancel = true;
            }
        }

        private void GantryProfilingDialog_Load(object sender, EventArgs e)
        {
            this.Icon = global::VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
        }
    }
}
