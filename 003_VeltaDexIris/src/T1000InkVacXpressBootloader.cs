/*
 * Drives a two-pump legacy ink board through the inherited ink/vacuum board calls. Status
 * properties turn a USBExpressDeviceException into a fixed answer instead of passing it on. Vacuum
 * settings are sent as one state for both vacuums, and the filter and error range are remembered
 * so later set-point changes can reuse them. Purges start a board purge group and then arm a
 * one-shot timer that raises PurgeDoneEvent on a thread-pool thread.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Threading;
    using DoubleBoardLib;
    using VeltaDex.USB;

    /// <summary>
    /// A legacy ink board (pump001_pmp1, pump001_pmp2): one meniscus vacuum, pumps and valves run
    /// for a number of milliseconds (0 closes a valve), and the purge groups, over the ink/vacuum
    /// board's messages. A purge returns at once and PurgeDoneEvent fires when it has run.
    /// </summary>
    public class T1000InkVacXpressBootloader : InkVacDoubleBoard
    {
        const int WhitePurgeGroup = 0;
        const int ColorPurgeGroup = 2;

        /// <summary>
        /// Kept from the last three-argument UpdateVacuumSettings call for the one-argument
        /// overload; both stay 0 until that call is made.
        /// </summary>
        private short errorRange;
        private short readingFilter;

        public event EventHandler PurgeDoneEvent;

        /// <summary>
        /// False when the board does not answer.
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    // Only the round trip matters; the status itself is thrown away. Exceptions of
                    // other types are not caught here.
                    GetBoardStatus();
                    return true;
                }
                catch (USBExpressDeviceException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A board that does not answer counts as shut down.
        /// </summary>
        public bool ShutdownIsActive
        {
            get
            {
                try
                {
                    return GetBoardStatus().ShutdownActive != 0;
                }
                catch (USBExpressDeviceException)
                {
                    return true;
                }
            }
        }

        public double VacuumInInchesOfWater
        {
            // Only the first vacuum (Vac0) is reported. This getter has no try, so a failed read
            // is passed to the caller.
            get { return GetVacuumStatus().Vac0.VacuumReadingInches; }
        }

        public void GetPressureAndShutdown(out double pressure, out bool shutdown)
        {
            // These are two separate board reads. If the board stops answering, shutdown comes
            // back true, but the vacuum read that follows does not catch the failure.
            shutdown = ShutdownIsActive;
            pressure = VacuumInInchesOfWater;
        }

        public void UpdateVacuumSettings(double setPoint)
        {
            UpdateVacuumSettings(setPoint, errorRange, readingFilter);
        }

        public void UpdateVacuumSettings(double setPoint, short errorRange, short readingFilter)
        {
            this.errorRange = errorRange;
            this.readingFilter = readingFilter;
            SingleVacuumState vacuum = new SingleVacuumState(setPoint, errorRange, readingFilter);
            // The same state object is sent for both vacuums, so they always get identical
            // settings from here.
            SetVacuums(vacuum, vacuum);
        }

        public void RunPump(int pump, int milliseconds)
        {
            // Converts to seconds for the double overload; for example, 1500 ms becomes 1.5.
            RunPump(pump, milliseconds / 1000.0);
        }

        public void Purge(double seconds)
        {
            PurgeAll(TimeSpan.FromSeconds(seconds));
        }

        public void PurgeAll(TimeSpan duration)
        {
            // The white and colour groups are started back to back. Only PurgeColor arms a timer,
            // so PurgeAll raises PurgeDoneEvent once, timed from the colour start.
            RunPurgeGroup(WhitePurgeGroup, duration.TotalSeconds);
            PurgeColor(duration);
        }

        public void PurgeColor(TimeSpan duration)
        {
            RunPurgeGroup(ColorPurgeGroup, duration.TotalSeconds);
            FirePurgeDoneAfter(duration);
        }

        public void PurgeWhite(TimeSpan duration)
        {
            RunPurgeGroup(WhitePurgeGroup, duration.TotalSeconds);
            FirePurgeDoneAfter(duration);
        }

        private void FirePurgeDoneAfter(TimeSpan duration)
        {
            Timer timer = null;
            // The variable is declared before the lambda so the callback can dispose its own
            // timer. A period of -1 ms makes the timer fire once.
            timer = new Timer(delegate(object state)
            {
                timer.Dispose();
                // Copying the handler first means an unsubscribe between the null check and the
                // call cannot cause a null call.
                EventHandler handler = PurgeDoneEvent;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }, null, duration, TimeSpan.FromMilliseconds(-1));
        }
    }
}
