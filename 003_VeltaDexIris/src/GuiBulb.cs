namespace VeltaDex.Iris.Bulb
{
    using System;
    using System.Threading;

    /// <summary>
    /// One UV lamp's state machine over its shutter block on the carriage board. On: the lamp is
    /// lit at standby power with its fan (Ignition), and once the ignition time is up it warms up
    /// if the board reports it no longer cool, or else cools down without ignition, first without
    /// and then with its fan. After warming it is On until the on-timeout passes with no
    /// UpdateBulbOnTimeout. Off: the lamp goes dark and its fan runs for the cooling time; asked
    /// during ignition, the ignition finishes first (IgnitionInterrupt). On asked while the lamp
    /// cools is kept, and the lamp ignites as soon as its cooling ends; asked during an
    /// interrupted ignition, the ignition goes on. An Off asked after it drops it again. Every
    /// state with a timeout moves on from the ticks StartTick starts.
    /// </summary>
    public class GuiBulb
    {
        const int TickMilliseconds = 100;

        private readonly IrisCarriageShutter shutter;
        private readonly object stateLock = new object();
        private Timer tickTimer;
        private BulbState state = BulbState.Off;
        private DateTime stateStart = DateTime.Now;
        private DateTime onTimeoutStart = DateTime.Now;
        private bool onAsked;

        public GuiBulb(IrisCarriageController controller, bool isLeft)
        {
            shutter = isLeft ? controller.LeftShutter : controller.RightShutter;
        }

        public TimeSpan BulbOnStateTimeout { private get; set; }
        public TimeSpan BulbIgnitionStateTimeout { private get; set; }
        public TimeSpan BulbWarmingStateTimeout { private get; set; }
        public TimeSpan BulbFanCoolingStateTimeout { private get; set; }
        public TimeSpan BulbNoIgnitionStateTimeout { private get; set; }
        public TimeSpan BulbNoIgnitionFanOnStateTimeout { private get; set; }

        public BulbState State
        {
            get { lock (stateLock) return state; }
        }

        /// <summary>
        /// Lit: warming up or on.
        /// </summary>
        public bool IsHot
        {
            get { lock (stateLock) return state == BulbState.WarmUp || state == BulbState.On; }
        }

        public void StartTick()
        {
            tickTimer = new Timer(Tick, null, TickMilliseconds, TickMilliseconds);
        }

        public void GoToBulbOn()
        {
            lock (stateLock)
            {
                if (state == BulbState.Off)
                {
                    SetLamp(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, BulbState.Ignition);
                }
                else if (state == BulbState.On)
                {
                    onTimeoutStart = DateTime.Now;
                }
                else if (state == BulbState.IgnitionInterrupt)
                {
                    state = BulbState.Ignition;
                }
                else if (state != BulbState.Ignition && state != BulbState.WarmUp)
                {
                    onAsked = true;
                }
            }
        }

        public void GoToBulbOff()
        {
            lock (stateLock)
            {
                onAsked = false;
                if (state == BulbState.Ignition)
                {
                    Enter(BulbState.IgnitionInterrupt);
                }
                else if (state == BulbState.WarmUp || state == BulbState.On)
                {
                    SetLamp(ShutterMode.FanOn, BulbState.CoolingFan);
                }
            }
        }

        public void UpdateBulbOnTimeout()
        {
            lock (stateLock)
                onTimeoutStart = DateTime.Now;
        }

        /// <summary>
        /// The state for the status boxes, with the seconds left in it where it times out.
        /// </summary>
        public string GetStateString()
        {
            lock (stateLock)
            {
                string text;
                switch (state)
                {
                    case BulbState.Ignition: text = "Igniting"; break;
                    case BulbState.WarmUp: text = "Warming up"; break;
                    case BulbState.On: text = "On"; break;
                    case BulbState.CoolingFan: text = "Cooling"; break;
                    case BulbState.CoolingNoIgnition: text = "No ignition, cooling"; break;
                    case BulbState.IgnitionInterrupt: text = "Igniting, then off"; break;
                    case BulbState.CoolingNoIgnitionFanOn: text = "No ignition, fan cooling"; break;
                    default: return "Off";
                }
                TimeSpan left = (state == BulbState.On ? onTimeoutStart : stateStart) + Timeout(state) - DateTime.Now;
                return string.Format("{0} ({1:0} s)", text, Math.Max(0, left.TotalSeconds));
            }
        }

        private TimeSpan Timeout(BulbState of)
        {
            switch (of)
            {
                case BulbState.Ignition:
                case BulbState.IgnitionInterrupt: return BulbIgnitionStateTimeout;
                case BulbState.WarmUp: return BulbWarmingStateTimeout;
                case BulbState.On: return BulbOnStateTimeout;
                case BulbState.CoolingFan: return BulbFanCoolingStateTimeout;
                case BulbState.CoolingNoIgnition: return BulbNoIgnitionStateTimeout;
                case BulbState.CoolingNoIgnitionFanOn: return BulbNoIgnitionFanOnStateTimeout;
                default: return TimeSpan.MaxValue;
            }
        }

        private void Tick(object unused)
        {
            lock (stateLock)
            {
                DateTime now = DateTime.Now;
                if (state == BulbState.Off || (state == BulbState.On ? now - onTimeoutStart : now - stateStart) < Timeout(state))
                    return;
                switch (state)
                {
                    case BulbState.Ignition:
                        if ((shutter.Status & ShutterStatus.LampIsCool) == 0)
                            Enter(BulbState.WarmUp);
                        else
                            SetLamp(ShutterMode.AllDisabled, BulbState.CoolingNoIgnition);
                        break;
                    case BulbState.WarmUp:
                        onTimeoutStart = now;
                        Enter(BulbState.On);
                        break;
                    case BulbState.On:
                    case BulbState.IgnitionInterrupt:
                        SetLamp(ShutterMode.FanOn, BulbState.CoolingFan);
                        break;
                    case BulbState.CoolingNoIgnition:
                        SetLamp(ShutterMode.FanOn, BulbState.CoolingNoIgnitionFanOn);
                        break;
                    default:
                        if (onAsked)
                            SetLamp(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, BulbState.Ignition);
                        else
                            SetLamp(ShutterMode.AllDisabled, BulbState.Off);
                        onAsked = false;
                        break;
                }
            }
        }

        private void SetLamp(ShutterMode mode, BulbState next)
        {
            shutter.SetShutterMode(mode, 0, 100);
            Enter(next);
        }

        private void Enter(BulbState next)
        {
            state = next;
            stateStart = DateTime.Now;
        }
    }
}
