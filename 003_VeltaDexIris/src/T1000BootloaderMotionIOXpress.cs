namespace VeltaDex.Iris.Motion
{
    using System.Runtime.InteropServices;
    using VeltaDex.USB;

    /// <summary>
    /// The motion-I/O board: the emergency stop, the vacuum, and the relays for the heater power,
    /// the two table vacuum zones and the vacuum footswitch. A control message sets each relay
    /// with a RelayOpcode (RelayNoOp leaves it); a status message reads the e-stop, whether the
    /// vacuum is on, and the relays.
    /// </summary>
    public class T1000BootloaderMotionIOXpress : XpressTransportDevice
    {
        protected const byte USB_MSG_SIZE = 64;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class MotionControlMessage : XpressMessage
        {
            public byte LeftHeaterPower = (byte)RelayOpcode.RelayNoOp;
            public byte RightHeaterPower = (byte)RelayOpcode.RelayNoOp;
            public byte VacuumZone1 = (byte)RelayOpcode.RelayNoOp;
            public byte VacuumZone2 = (byte)RelayOpcode.RelayNoOp;
            public byte VacuumFootswitch = (byte)RelayOpcode.RelayNoOp;

            public MotionControlMessage() : base((byte)MotionCommandMsgType.MotionControlMessage, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class MotionStatusMessage : XpressMessage
        {
            public byte EStopPressed;
            public byte VacuumOn;

            public MotionStatusMessage() : base((byte)MotionCommandMsgType.MotionStatusMessage, USB_MSG_SIZE) { }
        }

        private readonly object motionIOSyncLock = new object();

        /// <summary>
        /// True while the emergency stop is pressed; a board that does not answer gives a
        /// NullReferenceException, which the e-stop watchdog reports.
        /// </summary>
        public bool EStopEnabled
        {
            get { return GetStatus().EStopPressed != 0; }
        }

        public bool VacuumIsEnabled
        {
            get { return GetStatus().VacuumOn != 0; }
        }

        public void HeaterPowerEnable(bool left, bool right)
        {
            MotionControlMessage message = new MotionControlMessage();
            message.LeftHeaterPower = Relay(left);
            message.RightHeaterPower = Relay(right);
            Send(message);
        }

        public void LeftHeaterPowerEnable(bool enable)
        {
            MotionControlMessage message = new MotionControlMessage();
            message.LeftHeaterPower = Relay(enable);
            Send(message);
        }

        public void TableVacuumEnable(bool zone1, bool zone2)
        {
            MotionControlMessage message = new MotionControlMessage();
            message.VacuumZone1 = Relay(zone1);
            message.VacuumZone2 = Relay(zone2);
            Send(message);
        }

        public void VacuumFootswitchEnable(bool enable)
        {
            MotionControlMessage message = new MotionControlMessage();
            message.VacuumFootswitch = Relay(enable);
            Send(message);
        }

        private static byte Relay(bool on)
        {
            return (byte)(on ? RelayOpcode.RelayOnOpcode : RelayOpcode.RelayOffOpcode);
        }

        private void Send(MotionControlMessage message)
        {
            lock (motionIOSyncLock)
                SendReceiveMessage(message, typeof(MotionControlMessage));
        }

        private MotionStatusMessage GetStatus()
        {
            lock (motionIOSyncLock)
                return (MotionStatusMessage)SendReceiveMessage(new MotionStatusMessage(), typeof(MotionStatusMessage));
        }
    }
}
