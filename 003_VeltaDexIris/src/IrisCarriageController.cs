namespace VeltaDex.Iris
{
    using System;
    using VeltaDex.USB;

    /// <summary>
    /// The carriage board: an EZ-USB board with an FPGA that holds the head voltage controller,
    /// the image FIFO the swaths go to, the lamp shutters, fans and beeper, and a counter that
    /// follows the carriage's linear encoder.
    /// </summary>
    /// <remarks>
    /// FPGA registers (8 bits each; 32-bit values in four registers, low byte first):
    /// 0x00 control (bit 0 timed fire, bit 1 automatic head reset, bit 2 PLL fire),
    /// 0x01 strobe (bit 0 empties the image FIFO), 0x02 beeper time in tenths of a second,
    /// 0x03 fans (bit 0 left, bit 1 right), 0x04 carriage position counts,
    /// 0x08 / 0x0C left / right print trigger counts, 0x10 / 0x14 left / right print start
    /// counts, 0x18 head power (T660VoltageController), 0x1C fire frequency in Hz (16 bits),
    /// 0x1E bits per pixel, 0x20 / 0x30 left / right shutter block (mode, status read-only,
    /// start counts, end counts), 0x40 lamp UV power in percent (left forward, left reverse,
    /// right forward, right reverse), 0x48 swaths in the image FIFO (read-only),
    /// 0x50 / 0x51 forward / reverse fire sequence, 0x52 / 0x55 their A, B, C shifts.
    /// Swaths go out through endpoint 0x02, one transfer each.
    /// </remarks>
    public class IrisCarriageController : IDisposable
    {
        public const uint VendorId = 0x0FBB;
        public const uint ProductId = 0x3225;
        public const int ImageFIFOSwaths = 8;
        internal const byte ControlRegisterAddress = 0x00;
        const byte StrobeRegister = 0x01;
        const byte BeepRegister = 0x02;
        const byte FanRegister = 0x03;
        const byte PositionRegister = 0x04;
        const byte LeftTriggerRegister = 0x08;
        const byte RightTriggerRegister = 0x0C;
        const byte LeftPrintStartRegister = 0x10;
        const byte RightPrintStartRegister = 0x14;
        internal const byte FireFrequencyRegister = 0x1C;
        internal const byte BitsPerPixelRegister = 0x1E;
        const byte LeftShutterBlock = 0x20;
        const byte RightShutterBlock = 0x30;
        const byte LampPowerRegister = 0x40;
        const byte FIFOCountRegister = 0x48;
        internal const byte SequenceRegister = 0x50;
        internal const byte ShiftRegister = 0x52;
        const int ImageEndpoint = 0x02;

        private readonly UsbFpgaCore board = new UsbFpgaCore();

        public IrisCarriageController()
        {
            if (!board.Init(VendorId, ProductId))
                throw new ApplicationException("The carriage board could not be found.");
            VoltageController = new T660VoltageController(board);
            ControlRegister = new IrisCarriageControlRegister(this);
            LeftShutter = new IrisCarriageShutter(this, LeftShutterBlock);
            RightShutter = new IrisCarriageShutter(this, RightShutterBlock);
        }

        public T660VoltageController VoltageController { get; private set; }
        public IrisCarriageControlRegister ControlRegister { get; private set; }
        public IrisCarriageShutter LeftShutter { get; private set; }
        public IrisCarriageShutter RightShutter { get; private set; }

        /// <summary>
        /// Sounds the beeper for up to 25.5 seconds.
        /// </summary>
        public void BeepEnable(double seconds)
        {
            WriteRegister(BeepRegister, (byte)Math.Min(255, Math.Round(seconds * 10)));
        }

        public void FanControl(bool left, bool right)
        {
            WriteRegister(FanRegister, (byte)((left ? 1 : 0) | (right ? 2 : 0)));
        }

        public void ResetImageFIFO()
        {
            WriteRegister(StrobeRegister, 1);
        }

        public int GetCarriagePositionCounts()
        {
            return ReadRegister32(PositionRegister);
        }

        public void SetCarriagePositionCounts(int counts)
        {
            WriteRegister32(PositionRegister, counts);
        }

        public void SetPrintStartPositions(int left, int right)
        {
            WriteRegister32(LeftPrintStartRegister, left);
            WriteRegister32(RightPrintStartRegister, right);
        }

        internal void SetPrintTriggerCounts(int left, int right)
        {
            WriteRegister32(LeftTriggerRegister, left);
            WriteRegister32(RightTriggerRegister, right);
        }

        /// <summary>
        /// Both shutters with one window, start and end in inches of carriage travel.
        /// </summary>
        public void SetShutterModes(ShutterMode left, ShutterMode right, int start, int end)
        {
            LeftShutter.SetShutterMode(left, start, end);
            RightShutter.SetShutterMode(right, start, end);
        }

        public void SetBothLampUVPower(int leftForward, int leftReverse, int rightForward, int rightReverse)
        {
            WriteRegister(LampPowerRegister, (byte)leftForward);
            WriteRegister((byte)(LampPowerRegister + 1), (byte)leftReverse);
            WriteRegister((byte)(LampPowerRegister + 2), (byte)rightForward);
            WriteRegister((byte)(LampPowerRegister + 3), (byte)rightReverse);
        }

        internal int SwathsInImageFIFO
        {
            get { return ReadRegister(FIFOCountRegister); }
        }

        internal void SendSwath(byte[] swath, string name)
        {
            if (!board.WriteEndpoint(ImageEndpoint, swath))
                throw new VeltaDex.Print.PrintFailException(string.Format("The carriage did not take swath {0}.", name));
        }

        internal void WriteRegister(byte register, byte value)
        {
            board.LoadFpgaRegister(register, value);
        }

        internal byte ReadRegister(byte register)
        {
            byte value = 0;
            board.ReadFpgaRegister(register, ref value);
            return value;
        }

        internal void WriteRegister32(byte register, int value)
        {
            for (int i = 0; i < 4; i++)
                WriteRegister((byte)(register + i), (byte)(value >> (8 * i)));
        }

        internal int ReadRegister32(byte register)
        {
            int value = 0;
            for (int i = 0; i < 4; i++)
                value |= ReadRegister((byte)(register + i)) << (8 * i);
            return value;
        }

        public void Dispose()
        {
            board.Dispose();
        }
    }

    /// <summary>
    /// The FPGA's control register: each property sets its own bit and keeps the others.
    /// </summary>
    public class IrisCarriageControlRegister
    {
        private readonly IrisCarriageController controller;
        private byte value;

        internal IrisCarriageControlRegister(IrisCarriageController controller)
        {
            this.controller = controller;
        }

        public bool TimedFireEnable { set { SetBit(0x01, value); } }
        public bool AutoHeadResetEnable { set { SetBit(0x02, value); } }
        public bool PLLFireEnable { set { SetBit(0x04, value); } }

        private void SetBit(byte bit, bool on)
        {
            lock (this)
            {
                value = (byte)(on ? value | bit : value & ~bit);
                controller.WriteRegister(IrisCarriageController.ControlRegisterAddress, value);
            }
        }
    }

    /// <summary>
    /// One UV lamp's shutter block: its mode (ShutterMode bits, the lamp's fan and power among
    /// them), its status, and the carriage positions between which the shutter may open.
    /// </summary>
    public class IrisCarriageShutter
    {
        private readonly IrisCarriageController controller;
        private readonly byte block;

        internal IrisCarriageShutter(IrisCarriageController controller, byte block)
        {
            this.controller = controller;
            this.block = block;
        }


        public ShutterStatus Status
        {
            get { return (ShutterStatus)controller.ReadRegister((byte)(block + 1)); }
        }

        public void SetShutterMode(ShutterMode mode, double start, double end)
        {
            controller.WriteRegister32((byte)(block + 2), (int)Math.Round(start * IrisCarriage.LinearEncoderCountsPerInch));
            controller.WriteRegister32((byte)(block + 6), (int)Math.Round(end * IrisCarriage.LinearEncoderCountsPerInch));
            controller.WriteRegister(block, (byte)mode);
        }
    }
}
