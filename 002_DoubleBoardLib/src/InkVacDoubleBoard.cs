using System;
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace DoubleBoardLib
{
    /// <summary>
    /// Driver for the ink pump and vacuum board: two vacuum regulators, the fill pumps, the purge
    /// groups and the recirculation valves. All exchanges go through inkVacSyncLock so each request
    /// is paired with its own reply.
    /// </summary>
    public class InkVacDoubleBoard : XpressTransportDevice
    {
        /// <summary>
        /// Member position is the op-code byte sent to the board; keep the order.
        /// </summary>
        protected enum OpCode
        {
            NoMessage,
            UsbCommTest,
            SetVacuums,
            GetVacuumStatus,
            GetBoardStatus,
            RunPump,
            RunPurgeGroup,
            SetValve
        }

        /// <summary>
        /// One vacuum regulator: its target and error range in inches of water, its reading filter
        /// and, in a status reply, its reading. Packed to 26 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SingleVacuumState
        {
            public double TargetInches;
            public double ErrorRange;
            public short ReadingFilter;
            public double VacuumReadingInches;

            public SingleVacuumState(double targetInches, double errorRange, short readingFilter)
            {
                TargetInches = targetInches;
                ErrorRange = errorRange;
                ReadingFilter = readingFilter;
                VacuumReadingInches = 0;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VacuumStatus
        {
            public SingleVacuumState Vac0;
            public SingleVacuumState Vac1;
        }

        /// <summary>
        /// ShutdownActive is nonzero while the board holds its pumps off.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StatusMessage
        {
            public byte ShutdownActive;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetVacuumsMessage : XpressMessage
        {
            public VacuumStatus Vacuums;

            public SetVacuumsMessage() : base((byte)OpCode.SetVacuums, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetVacuumStatusMessage : XpressMessage
        {
            public VacuumStatus Vacuums;
            public GetVacuumStatusMessage() : base((byte)OpCode.GetVacuumStatus, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetBoardStatusMessage : XpressMessage
        {
            public StatusMessage Status;
            public GetBoardStatusMessage() : base((byte)OpCode.GetBoardStatus, USB_MSG_SIZE) { }
        }

        /// <summary>
        /// Runs pump or purge group Index for Milliseconds; the board times it, so the request
        /// returns at once.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class RunMessage : XpressMessage
        {
            public byte Index;
            public uint Milliseconds;

            public RunMessage() : base((byte)OpCode.RunPump, USB_MSG_SIZE) { }

            public RunMessage(OpCode opCode, int index, double seconds) : base((byte)opCode, USB_MSG_SIZE)
            {
                this.Index = (byte)index;
                this.Milliseconds = (uint)Math.Round(seconds * 1000);
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetValveMessage : XpressMessage
        {
            public byte Valve;
            public byte Open;

            public SetValveMessage() : base((byte)OpCode.SetValve, USB_MSG_SIZE) { }

            public SetValveMessage(int valve, bool open) : base((byte)OpCode.SetValve, USB_MSG_SIZE)
            {
                this.Valve = (byte)valve;
                this.Open = (byte)(open ? 1 : 0);
            }
        }

        protected const byte USB_MSG_SIZE = 64;
        protected readonly object inkVacSyncLock = new object();

        public InkVacDoubleBoard() : base() { }

        public void SetVacuums(SingleVacuumState vacuum0, SingleVacuumState vacuum1)
        {
            SetVacuumsMessage message = new SetVacuumsMessage();
            message.Vacuums.Vac0 = vacuum0;
            message.Vacuums.Vac1 = vacuum1;

            lock (inkVacSyncLock)
            {
                SendReceiveMessage(message, typeof(SetVacuumsMessage));
            }
        }

        /// <summary>
        /// Throws USBExpressDeviceException when the board does not answer.
        /// </summary>
        public VacuumStatus GetVacuumStatus()
        {
            GetVacuumStatusMessage message = new GetVacuumStatusMessage();

            lock (inkVacSyncLock)
            {
                message = (GetVacuumStatusMessage)SendReceiveMessage(message, typeof(GetVacuumStatusMessage));
            }
            if (message == null)
                throw new USBExpressDeviceException("The ink/vacuum board did not answer GetVacuumStatus");

            return message.Vacuums;
        }

        /// <summary>
        /// Throws USBExpressDeviceException when the board does not answer.
        /// </summary>
        public StatusMessage GetBoardStatus()
        {
            GetBoardStatusMessage message = new GetBoardStatusMessage();

            lock (inkVacSyncLock)
            {
                message = (GetBoardStatusMessage)SendReceiveMessage(message, typeof(GetBoardStatusMessage));
            }
            if (message == null)
                throw new USBExpressDeviceException("The ink/vacuum board did not answer GetBoardStatus");

            return message.Status;
        }

        public void RunPump(int pump, double seconds)
        {
            lock (inkVacSyncLock)
            {
                SendReceiveMessage(new RunMessage(OpCode.RunPump, pump, seconds), typeof(RunMessage));
            }
        }

        public void RunPurgeGroup(int group, double seconds)
        {
            lock (inkVacSyncLock)
            {
                SendReceiveMessage(new RunMessage(OpCode.RunPurgeGroup, group, seconds), typeof(RunMessage));
            }
        }

        public void ValveOn(int valve)
        {
            lock (inkVacSyncLock)
            {
                SendReceiveMessage(new SetValveMessage(valve, true), typeof(SetValveMessage));
            }
        }

        public void ValveOff(int valve)
        {
            lock (inkVacSyncLock)
            {
                SendReceiveMessage(new SetValveMessage(valve, false), typeof(SetValveMessage));
            }
        }
    }
}
