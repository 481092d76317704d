namespace VeltaDex.Iris
{
    using System;
    using System.Globalization;
    using System.Threading;
    using Veltevik;
    using VeltaDex.Global;
    using VeltaDex.Motion;

    public class IrisMotionErrorEvent : EventArgs
    {
        public IrisMotionErrorEvent(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// The printer's motion through the DMC controller. Axis Z is the carriage: a stepper
    /// commanded in motor steps (TD reads them) with a linear encoder on TP. Axes X and Y are the
    /// gantry's two sides: servos commanded in motor counts (TP) with a linear encoder each on TD.
    /// Both linear encoders count microns. Whether each has been homed is kept on the controller
    /// (variables carhome and ganhome), so it outlives this program. Controller failures come out
    /// as DMCMotionException; those of the homing and print-pass threads as MotionError.
    /// </summary>
    public class IrisDMCMotion : IDisposable
    {
        const string CarriageAxis = "Z";
        const string GantryAxes = "XY";
        public const double GantryMotorCountsPerInch = 50800;
        /// <summary>
        /// The carriage is off the print area beyond this, at its maintenance station.
        /// </summary>
        const double MaintenancePositionInches = 130.0;
        /// <summary>
        /// How far from the carriage's position it reads as at home.
        /// </summary>
        const double HomeToleranceInches = 0.05;
        /// <summary>
        /// How far the carriage's encoder and its motor steps may disagree.
        /// </summary>
        const double EncoderToleranceInches = 0.1;

        private readonly IrisMotionConfigurationSection settings;
        private DMCAPI api;
        private readonly ManualResetEvent lastDropFired = new ManualResetEvent(true);

        public event GenericEventHandler<object, IrisMotionErrorEvent> MotionError;
        public event GenericEventHandler<object, string> MotionInfoEvent;
        public event EventHandler MoveStartingEvent;
        public event EventHandler CarriageHomeFinishedEvent;

        public IrisDMCMotion(IrisMotionConfigurationSection motionSettings)
        {
            settings = motionSettings;
            BeepOnMoves = true;
        }

        /// <summary>
        /// Whether each move raises MoveStartingEvent (the window beeps on it).
        /// </summary>
        public bool BeepOnMoves { get; set; }

        public bool CarriageHasHomed
        {
            get { return Flag("carhome"); }
        }

        public bool GantryHasHomed
        {
            get { return Flag("ganhome"); }
        }

        public bool CarriageIsHome
        {
            get { return !CarriageIsMoving() && Math.Abs(GetCarriageLocationInches() - settings.CarriageHomePositionInches) < HomeToleranceInches; }
        }

        public double CarriageDecelerationDistance
        {
            get { return 1.0; }
        }

        public double CarriageDecelerationDistance1xTestPrint
        {
            get { return 0.5; }
        }

        public double CarriageMaintenancePositionInches
        {
            get { return MaintenancePositionInches; }
        }

        public double CarriageMotorStepsPerInch
        {
            get { return settings.CarriageMotorStepsPerInch; }
        }

        public double CarriageLinearEncoderStepsPerInch
        {
            get { return IrisCarriage.LinearEncoderCountsPerInch; }
        }

        public double GantryLinearEncoderStepsPerInch
        {
            get { return 25400; }
        }

        public double GantryPrintOrigin
        {
            get { return settings.PrintOriginY; }
        }

        /// <summary>
        /// Opens the controller settings.ControllerIndex names and turns the motors on.
        /// </summary>
        public void InitController()
        {
            try
            {
                api = new DMCAPI().apiOpen2(settings.ControllerIndex, 0);
            }
            catch (DMCException ex)
            {
                throw new DMCMotionException(string.Format("The motion controller could not be opened:  {0}", ex.Message));
            }
            Command("SH XYZ");
            SetCarriageMotionParams(30, 282, 282);
            SetGantrySpeed(1.5);
        }

        /// <summary>
        /// Resets the controller, which forgets that the axes were homed, and turns the motors on.
        /// </summary>
        public void ResetController()
        {
            try
            {
                api.apiReset();
            }
            catch (DMCException ex)
            {
                throw new DMCMotionException(ex.Message);
            }
            Command("SH XYZ");
        }

        /// <summary>
        /// Downloads the controller's program from the .dmc file and burns it; false, with a
        /// MotionError, when either fails.
        /// </summary>
        public bool DownloadAndBurnFirmware(string fileName)
        {
            try
            {
                api.apiDownloadAppProgramFromFile(fileName, null);
                api.apiCmdDiscard("BP");
                return true;
            }
            catch (DMCException ex)
            {
                FireMotionError(string.Format("The motion controller program could not be installed:  {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Measures the carriage's motor steps per inch against its linear encoder over a move
        /// from 10 to 60 inches, keeps it in the motion settings, and parks the carriage.
        /// </summary>
        public void CarriageCalibrate()
        {
            CarriageMoveAbsolute(10);
            WaitForCarriageMotionComplete();
            double encoderStart = GetCarriageLinearEncoderCounts(), motorStart = GetCarriageMotorEncoderCounts();
            CarriageMoveAbsolute(60);
            WaitForCarriageMotionComplete();
            double inches = (GetCarriageLinearEncoderCounts() - encoderStart) / CarriageLinearEncoderStepsPerInch;
            settings.CarriageMotorStepsPerInch = (GetCarriageMotorEncoderCounts() - motorStart) / inches;
            FireMotionInfo(string.Format("Carriage calibrated at {0:F2} motor steps per inch.", settings.CarriageMotorStepsPerInch));
            CarriageMoveHome();
        }

        /// <summary>
        /// True when the carriage's linear encoder and its motor steps agree on where it is.
        /// </summary>
        public bool CarriageEncoderIsOkay()
        {
            return Math.Abs(GetCarriageLocationInches() - GetCarriageMotorEncoderCounts() / CarriageMotorStepsPerInch) < EncoderToleranceInches;
        }

        /// <summary>
        /// Starts homing the carriage to its home switch; CarriageHasHomed turns true and
        /// CarriageHomeFinishedEvent fires once it is there.
        /// </summary>
        public void CarriageHome()
        {
            SetCarriageHomeFlag(false);
            StartMove("HM " + CarriageAxis + ";BG " + CarriageAxis);
            RunInBackground(delegate()
            {
                WaitForCarriageMotionComplete();
                SetCarriageHomeFlag(true);
                FireMotionInfo("The carriage is homed.");
                CarriageHomeFinishedEvent.Fire(this);
            });
        }

        /// <summary>
        /// Starts homing both sides of the gantry; GantryHasHomed turns true once they are there.
        /// </summary>
        public void GantryHome()
        {
            Command("ganhome=0");
            StartMove("HM " + GantryAxes + ";BG " + GantryAxes);
            RunInBackground(delegate()
            {
                WaitForGantryMotionComplete();
                Command("ganhome=1");
                FireMotionInfo("The gantry is homed.");
            });
        }

        public void SetCarriageHomeFlag(bool isHome)
        {
            Command("carhome=" + (isHome ? "1" : "0"));
        }

        public bool CarriageIsMoving()
        {
            return Value("_BG" + CarriageAxis) != 0;
        }

        public bool GantryIsMoving()
        {
            return Value("_BGX") != 0 || Value("_BGY") != 0;
        }

        public void CarriageMoveAbsolute(double positionInches)
        {
            StartMove(string.Format(CultureInfo.InvariantCulture, "PA {0}={1};BG {0}", CarriageAxis, Math.Round(positionInches * CarriageMotorStepsPerInch)));
        }

        /// <summary>
        /// Parks the carriage at its home position and waits until it is there.
        /// </summary>
        public void CarriageMoveHome()
        {
            CarriageMoveAbsolute(settings.CarriageHomePositionInches);
            WaitForCarriageMotionComplete();
        }

        /// <summary>
        /// Speed in inches a second, acceleration and deceleration in inches a second squared.
        /// </summary>
        public void SetCarriageMotionParams(double speed, int acceleration, int deceleration)
        {
            Command(string.Format(CultureInfo.InvariantCulture, "SP {0}={1};AC {0}={2};DC {0}={3}", CarriageAxis,
                Math.Round(speed * CarriageMotorStepsPerInch), Math.Round(acceleration * CarriageMotorStepsPerInch), Math.Round(deceleration * CarriageMotorStepsPerInch)));
        }

        public double GetCarriageLocationInches()
        {
            return GetCarriageLinearEncoderCounts() / CarriageLinearEncoderStepsPerInch;
        }

        public double GetCarriageMotorEncoderCounts()
        {
            return Value("_TD" + CarriageAxis);
        }

        public long GetCarriageLinearEncoderCounts()
        {
            return (long)Value("_TP" + CarriageAxis);
        }

        /// <summary>
        /// Moves each side of the gantry to its own motor counts (from the gantry profile).
        /// </summary>
        public void GantryMoveAbsoluteMotorCounts(long xCounts, long yCounts)
        {
            StartMove(string.Format("PA {0},{1};BG {2}", xCounts, yCounts, GantryAxes));
        }

        /// <summary>
        /// Moves both sides to position inches at the nominal motor counts an inch, without
        /// correcting either side from its linear encoder.
        /// </summary>
        public void GantryMoveNoHunting(double position)
        {
            long counts = (long)Math.Round(position * GantryMotorCountsPerInch);
            GantryMoveAbsoluteMotorCounts(counts, counts);
        }

        /// <summary>
        /// Speed in inches a second.
        /// </summary>
        public void SetGantrySpeed(double speed)
        {
            long counts = (long)Math.Round(speed * GantryMotorCountsPerInch);
            Command(string.Format("SP {0},{0}", counts));
        }

        public long GetXEncoderPosition()
        {
            return (long)Value("_TDX");
        }

        public long GetYEncoderPosition()
        {
            return (long)Value("_TDY");
        }

        public long GetXMotorPosition()
        {
            return (long)Value("_TPX");
        }

        public long GetYMotorPosition()
        {
            return (long)Value("_TPY");
        }

        /// <summary>
        /// Starts a print pass: the carriage moves to carriageDestination, and once it passes
        /// gantryTrigger (the last drop of the pass fired) the gantry moves to the counts given,
        /// once its previous move has ended.
        /// </summary>
        public void StartPrintPass(double carriageDestination, double gantryTrigger, long gantryX, long gantryY)
        {
            bool forward = carriageDestination > GetCarriageLocationInches();
            lastDropFired.Reset();
            CarriageMoveAbsolute(carriageDestination);
            RunInBackground(delegate()
            {
                try
                {
                    while (CarriageIsMoving() && (forward ? GetCarriageLocationInches() < gantryTrigger : GetCarriageLocationInches() > gantryTrigger))
                        Thread.Sleep(2);
                    WaitForGantryMotionComplete();
                    GantryMoveAbsoluteMotorCounts(gantryX, gantryY);
                }
                finally
                {
                    lastDropFired.Set();
                }
            });
        }

        public void WaitForCarriageMotionComplete()
        {
            WaitForMotion(CarriageAxis);
        }

        public void WaitForGantryMotionComplete()
        {
            WaitForMotion(GantryAxes);
        }

        /// <summary>
        /// Waits until the pass StartPrintPass began has passed its gantry trigger and the carriage
        /// has stopped at its destination.
        /// </summary>
        public void WaitForLastDropFired(double carriageDestination, double gantryTrigger)
        {
            if (!lastDropFired.WaitOne(TimeSpan.FromMinutes(1)))
                throw new DMCMotionException("The print pass did not reach its gantry trigger.");
            WaitForCarriageMotionComplete();
        }

        /// <summary>
        /// Waits until the carriage and the gantry, with the gantry move of a print pass, stop.
        /// </summary>
        public void WaitForPrintPassComplete()
        {
            WaitForLastDropFired(0, 0);
            WaitForMotion(CarriageAxis + GantryAxes);
        }

        public void Dispose()
        {
            if (api != null)
                api.apiClose();
            api = null;
        }

        private void WaitForMotion(string axes)
        {
            try
            {
                api.apiWaitForMotionComplete(axes, false);
            }
            catch (DMCException ex)
            {
                throw new DMCMotionException(ex.Message);
            }
        }

        private void StartMove(string commands)
        {
            if (BeepOnMoves)
                MoveStartingEvent.Fire(this);
            Command(commands);
        }

        private void RunInBackground(ThreadStart work)
        {
            Thread thread = new Thread(delegate()
            {
                try
                {
                    work();
                }
                catch (DMCMotionException ex)
                {
                    FireMotionError(ex.Message);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void FireMotionInfo(string message)
        {
            GenericEventHandler<object, string> handler = MotionInfoEvent;
            if (handler != null)
                handler(this, message);
        }

        private void FireMotionError(string message)
        {
            GenericEventHandler<object, IrisMotionErrorEvent> handler = MotionError;
            if (handler != null)
                handler(this, new IrisMotionErrorEvent(message));
        }

        /// <summary>
        /// A homed flag on the controller; false until it has been set there.
        /// </summary>
        private bool Flag(string name)
        {
            try
            {
                return Value(name) == 1;
            }
            catch (DMCMotionException)
            {
                return false;
            }
        }

        private double Value(string operand)
        {
            return double.Parse(Command("MG " + operand), CultureInfo.InvariantCulture);
        }

        private string Command(string commands)
        {
            try
            {
                return api.sCmdTrim(commands);
            }
            catch (DMCException ex)
            {
                throw new DMCMotionException(string.Format("The motion controller refused \"{0}\":  {1}", commands, ex.Message));
            }
        }
    }
}
