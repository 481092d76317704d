using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DoubleBoardLib;
using VeltaDex.Ink;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Class holds data for a single ink tank.
    /// </summary>
    public class InkTank
    {
        /// <summary>
        /// StopFillTime and StopRecirculationTime are scheduled end times. DateTime.MinValue means
        /// nothing is pending, because it is never later than now.
        /// </summary>
        public string Name;
        public int FillPump;
        /// <summary>
        /// A value of -1 means the tank has no recirculation valve; such tanks fill by pump alone
        /// and ignore recirculation.
        /// </summary>
        public int RecirculationValve;
        public DateTime StopFillTime;
        public DateTime StopRecirculationTime;
    }

    /// <summary>
    /// Terminology: all ink tanks will reiceive the fill time for each block separately, but
    /// each block will have only one purge cycle (a pump will push one time for all tanks
    /// in the block).
    /// </summary>
    public class TankBlock
    {
        public string Name;
        public int PurgeGroup;
    }

    /// <summary>
    /// This class provides most user-level operations of the ink module.
    /// </summary>
    public class T1000InkControl : IDisposable
    {
        /// <summary>
        /// List of ink tanks we control, in a general way.
        /// </summary>
        protected List<InkTank> tanks;
        /// <summary>
        /// List of tank blocks, a generic concept relevant to multiple platforms.
        /// </summary>
        protected List<TankBlock> blocks;
        /// <summary>
        /// The InkVac Double Board, which drives this module.
        /// </summary>
        protected InkVacDoubleBoard pumpController;

        /// <summary>
        /// Called when a purge cycle has completed, this call
        /// is relayed out of us to an operator interface or application logic.
        /// </summary>
        private PurgeDoneDelegate<InkRunDoneEventArgs> purgeDoneHandler;
        /// <summary>
        /// The Synchronized accessors lock the instance while the handler chain is changed, so
        /// subscribers on other threads do not lose each other's updates.
        /// </summary>
        public event PurgeDoneDelegate<InkRunDoneEventArgs> PurgeDoneEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                purgeDoneHandler = (PurgeDoneDelegate<InkRunDoneEventArgs>)System.Delegate.Combine(purgeDoneHandler, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                purgeDoneHandler = (PurgeDoneDelegate<InkRunDoneEventArgs>)System.Delegate.Remove(purgeDoneHandler, value);
            }
        }

        /// <summary>
        /// Constructor for this class. 
        /// </summary>
        public T1000InkControl(double vacuumTargetInches, short vacuumErrorRange, short vacuumReadingFilter,
            double whiteVacuumTargetInches, short whiteVacuumErrorRange, short whiteVacuumReadingFilter)
        {
            tanks = new List<InkTank>();
            blocks = new List<TankBlock>();

            // The board opens inside the constructor, so a missing device fails here rather than
            // on first use.
            pumpController = new InkVacDoubleBoard();
            pumpController.Init("pump_vac_");

            // The vacuumErrorRange and whiteVacuumErrorRange arguments are not used; every vacuum
            // gets a fixed 0.08 in their place.
            pumpController.SetVacuums(
                new InkVacDoubleBoard.SingleVacuumState(vacuumTargetInches, 0.08, vacuumReadingFilter),
                new InkVacDoubleBoard.SingleVacuumState(whiteVacuumTargetInches, 0.08, whiteVacuumReadingFilter));

            // Set up the tank information now.
            this.AddTank("cyan", 0, -1);
            // Fill pumps 0 to 5 follow the tank order. Only the two white tanks have recirculation
            // valves, 0 and 1.
            this.AddTank("magenta", 1, -1);
            this.AddTank("yellow", 2, -1);
            this.AddTank("black", 3, -1);
            this.AddTank("white1", 4, 0);
            this.AddTank("white2", 5, 1);

            // Purge group 0 serves both white tanks and group 2 serves the four color tanks, so
            // each block purges with one pump run.
            this.AddTankBlock("w", 0);
            this.AddTankBlock("cmyk", 2);
        }

        /// <summary>
        /// Dtor for this class.
        /// </summary>
        public void Dispose()
        {
            if (pumpController != null)
            {
                pumpController.Dispose();
                pumpController = null;
            }
        }

        /// <summary>
        /// Adds a single ink tank to the module load.
        /// </summary>
        /// <param name="name">Name of the tank (this name can be used to refer to the tank in all other calls).</param>
        /// <param name="fillPump">Fill pump number of the tank.</param>
        /// <param name="recircValve">Recirculation valve number of the tank.</param>
        public void AddTank(string name, int fillPump, int recircValve)
        {
            InkTank tank = new InkTank();

            // Checked before adding; a duplicate name leaves the list unchanged and throws.
            if (tanks.Find(delegate(InkTank t) { return t.Name == name; }) != null)
            {
                throw new ArgumentException("Tank names must be unique.");
            }

            tank.Name = name;
            tank.FillPump = fillPump;
            tank.RecirculationValve = recircValve;
            tank.StopFillTime = System.DateTime.MinValue;
            tank.StopRecirculationTime = System.DateTime.MinValue;

            tanks.Add(tank);
        }

        /// <summary>
        /// Defines a tank block - block encapsulates the grouping of tanks 
        /// by use case (for example, all the tanks used for recirculation, etc.).
        /// </summary>
        /// <param name="name">Name of the block (this name can be used to refer to the block
        /// in all other calls).</param>
        /// <param name="purgeGroup">Purge group number of the tank (the logical pump number which handles this block).</param>
        public void AddTankBlock(string name, int purgeGroup)
        {
            TankBlock block = new TankBlock();

            if (blocks.Find(delegate(TankBlock b) { return b.Name == name; }) != null)
            {
                throw new ArgumentException("Block names must be unique.");
            }

            block.Name = name;
            block.PurgeGroup = purgeGroup;

            blocks.Add(block);
        }

        protected void FirePurgeDoneEvent(InkRunDoneEventArgs e)
        {
            PurgeDoneDelegate<InkRunDoneEventArgs> handler = purgeDoneHandler;
            if (null != handler)
            {
                // Handlers run on the caller's thread, which is the thread that ran the blocking
                // purge.
                handler(this, e);
            }
        }

        /// <summary>
        /// Retrieves the pressure from the two vacuum sensors which control the meniscus
        /// and the board shutdown status.
        /// </summary>
        /// <param name="vacuum1InInchesOfWater">Returns the reading of sensor 1</param>
        /// <param name="vacuum2InInchesOfWater">Returns the Reading of sensor 2</param>
        /// <param name="shutdownActive">Returns true if a board shutdown message is active</param>
        public void GetBoardPressureAndShutdown(out double vacuum1InInchesOfWater, out double vacuum2InInchesOfWater,
            out bool shutdownActive)
        {
            try
            {
                InkVacDoubleBoard.StatusMessage status = pumpController.GetBoardStatus();
                // Any nonzero value from the board counts as an active shutdown.
                if (status.ShutdownActive == 0)
                {
                    shutdownActive = false;
                }
                else
                {
                    shutdownActive = true;
                }
            }
            catch (VeltaDex.USB.USBExpressDeviceException)
            {
                // We START OUT in shutdown status - this is 
                // user friendly if the board isn't even plugged
                // in.
                shutdownActive = true;
            }
            // The vacuum read is tried separately, so a failed status read still lets the
            // pressures come through, and the reverse.
            try
            {
                InkVacDoubleBoard.VacuumStatus vacStatus = pumpController.GetVacuumStatus();
                vacuum1InInchesOfWater = vacStatus.Vac0.VacuumReadingInches;
                vacuum2InInchesOfWater = vacStatus.Vac1.VacuumReadingInches;
            }
            catch (VeltaDex.USB.USBExpressDeviceException)
            {
                // On a USB error the vacuums report 0 inches, which cannot be told apart from a
                // true zero reading.
                vacuum1InInchesOfWater = 0;
                vacuum2InInchesOfWater = 0;
            }
        }

        /// <summary>
        /// Checks to see if a fill or recirculate event needs to be processed for the specified tank.
        /// </summary>
        /// <param name="tankName">The name of the tank to process.</param>
        public void ProcessHeadEvents(string tankName)
        {
            InkTank tank = TankSearch(tankName);
            int fillTime;
            DateTime currentTime = DateTime.Now;
            if (null != tank)
            {
                if (tank.StopFillTime > currentTime)
                {
                    // Runs the whole remaining time in one go; for example, a stop time 12.4 s
                    // away rounds to 12 s. StopFillTime is not cleared, so a later call before
                    // that time runs the pump again for the remainder.
                    fillTime = Convert.ToInt32((tank.StopFillTime - currentTime).TotalSeconds);
                    this.Fill(tank, fillTime);
                }
                else if (tank.StopRecirculationTime > currentTime)
                {
                    // Recirculation runs one second per call, so the caller's polling rate sets
                    // how often the pump runs until StopRecirculationTime passes.
                    Recirculate(tank, 1); 
                }
            }
        }

        /// <summary>
        /// This method schedules a fill of the specified ink tank.
        /// </summary>
        /// <param name="tankName">The name of the ink tank we want to fill.</param>
        /// <param name="length">How long to fill </param>
        public void Fill(string tankName, TimeSpan length)
        {
            InkTank tank = TankSearch(tankName);
            if (tank != null)
            {
                // Scheduling only; nothing runs until ProcessHeadEvents is called for this tank. A
                // second call replaces the earlier end time and does not add to it.
                tank.StopFillTime = DateTime.Now + length;
            }
        }

        /// <summary>
        /// Fill operation.
        /// </summary>
        protected void Fill(InkTank tank, double seconds)
        {
            // For tanks with a valve, the valve stays open for the pump run and this thread sleeps
            // for the full time, so the call blocks. Tanks without a valve return as soon as the
            // pump command is sent.
            if (tank.RecirculationValve > -1)
            {
                pumpController.ValveOn(tank.RecirculationValve);
                try
                {
                    pumpController.RunPump(tank.FillPump, seconds);
                    Thread.Sleep((int)(seconds * 1000));
                }
                finally
                {
                    // The valve is closed even if RunPump or the sleep throws.
                    pumpController.ValveOff(tank.RecirculationValve);
                }
            }
            else
            {
                pumpController.RunPump(tank.FillPump, seconds);
            }
        }

        /// <summary>
        /// Cancels a pending fill event for the specified ink tank.
        /// </summary>
        /// <param name="tankName">The name of the ink tank to cancel.</param>
        public void FillCancel(string tankName)
        {
            InkTank tank = TankSearch(tankName);
            if (tank != null)
            {
                tank.StopFillTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Cancels all pending fill events.
        /// </summary>
        public void FillCancelAll()
        {
            for (int index = 0; index < tanks.Count; ++index)
            {
                tanks[index].StopFillTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// This method schedules a recirculation of the specified ink tank.
        /// </summary>
        /// <param name="tankName">The name of the ink tank we want to recirculate.</param>
        /// <param name="length">How long to recirculate for.</param>
        public void Recirculate(string tankName, TimeSpan length)
        {
            InkTank tank = TankSearch(tankName);
            if (tank != null)
            {
                tank.StopRecirculationTime = DateTime.Now + length;
            }
        }

        /// <summary>
        /// Recirculatge this tank asynchronously for the specified 
        /// number of seconds.
        /// </summary>
        protected void Recirculate(InkTank tank, double seconds)
        {
            // Only tanks with a recirculation valve recirculate; for the others this does nothing.
            // The call does not open the valve, it only runs the fill pump.
            if (tank.RecirculationValve >= 0)
            {
                pumpController.RunPump(tank.FillPump, seconds);
            }
        }

        /// <summary>
        /// Recirculates the specified ink tank for a specified number
        /// of seconds.  
        /// </summary>
        /// <param name="tankName">The name of the ink tank we want to recirculate.</param>
        /// <param name="seconds">How long to recirculate for.</param>
        protected void Recirculate(string tankName, double seconds)
        {
            InkTank tank = TankSearch(tankName);
            // TankSearch returns null for an unknown name, and the overload it calls then throws
            // NullReferenceException.
            Recirculate(tank, seconds);
        }

        /// <summary>
        /// Cancels any pending recirculation jobs for the specified
        /// ink tank.
        /// </summary>
        /// <param name="tankName">The name of the ink tank we want to cancel.</param>
        public void RecirculateCancel(string tankName)
        {
            InkTank tank = TankSearch(tankName);
            if (tank != null)
            {
                tank.StopRecirculationTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Cancels all pending recirculation jobs for every ink tank.
        /// </summary>
        public void RecirculateCancelAll()
        {
            for (int index = 0; index < tanks.Count; ++index)
            {
                tanks[index].StopRecirculationTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Whole seconds only; for example, a TimeSpan of 2.9 s purges for 2 s.
        /// </summary>
        public void Purge(string blockName, TimeSpan duration)
        {
            Purge(blockName, (int)duration.TotalSeconds);
        }

        /// <summary>
        /// Runs the pump in the block so the header will purge into the selected tanks.
        /// </summary>
        /// <param name="blockName">The block of tanks we will purge.</param>
        /// <param name="seconds">How long to run the purge.</param>
        public void Purge(string blockName, double seconds)
        {
            TankBlock block = BlockSearch(blockName);
            if (block != null)
            {
                // The board runs the purge while this thread sleeps for the same time, so the done
                // event fires only after the purge time has passed. An unknown block name does
                // nothing and fires no event.
                pumpController.RunPurgeGroup(block.PurgeGroup, seconds);
                System.Threading.Thread.Sleep((int)(seconds * 1000));
                FirePurgeDoneEvent(new InkRunDoneEventArgs());
            }
        }

        /// <summary>
        /// Purges each block for the specified time, one after the other.
        /// </summary>
        public void PurgeMultiple(List<string> blocks, TimeSpan duration)
        {
            // Blocks run one after another, each blocking for the full duration, and an event
            // fires after each one. Unknown names are skipped.
            foreach (string blockName in blocks)
            {
                TankBlock block = BlockSearch(blockName);
                if (block != null)
                {
                    pumpController.RunPurgeGroup(block.PurgeGroup, duration.TotalSeconds);
                    System.Threading.Thread.Sleep((int)duration.TotalMilliseconds);
                    FirePurgeDoneEvent(new InkRunDoneEventArgs());
                }
            }
        }

        /// <summary>
        /// Sends the meniscus vacuum settings to the pump controller.
        /// </summary>
        public void UpdateMeniscusVacuumSettings(double inchesOfWater, short vacuumRange, short vacuumFilter,
            double secondInches, short secondRange, short secondFilter)
        {
            // vacuumRange and secondRange are not used; a fixed 0.08 takes their place, as in the
            // constructor.
            pumpController.SetVacuums(
                new InkVacDoubleBoard.SingleVacuumState(inchesOfWater, 0.08, vacuumFilter),
                new InkVacDoubleBoard.SingleVacuumState(secondInches, 0.08, secondFilter));
        }

        /// <summary>
        /// This method just searches for an ink tank.
        /// </summary>
        /// <param name="tankName">The ink tank we want to search for.</param>
        /// <returns>The Tank instance.</returns>
        protected InkTank TankSearch(string tankName)
        {
            // Linear search by exact, case-sensitive name; returns null when the name is not
            // found.
            return tanks.Find(delegate(InkTank t) { return t.Name == tankName; });
        }

        /// <summary>
        /// This method just searches for a tank block.
        /// </summary>
        /// <param name="blockName">The tank block we want to search for.</param>
        /// <returns>The TankBlock instance.</returns>
        protected TankBlock BlockSearch(string blockName)
        {
            return blocks.Find(delegate(TankBlock b) { return b.Name == blockName; });
        }

        /// <summary>
        /// Same rule as GetBoardPressureAndShutdown: a USB error counts as shutdown, so a board
        /// that is not plugged in reports shutdown active.
        /// </summary>
        public bool ShutdownIsActive
        {
            get
            {
                try
                {
                    InkVacDoubleBoard.StatusMessage status = pumpController.GetBoardStatus();
                    if (status.ShutdownActive == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (VeltaDex.USB.USBExpressDeviceException)
                {
                    // We START OUT in shutdown status - this is 
                    // user friendly if the board isn't even plugged
                    // in.
                    return true;
                }
            }
        }

        /// <summary>
        /// Retrieves the firmware of the control board.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return pumpController.FirmwareVersion;
            }
        }
    }
}
