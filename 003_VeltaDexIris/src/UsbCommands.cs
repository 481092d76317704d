/*
 * Names the integer codes for lamp state, ink level, motion message type, relay commands and
 * shutter control. ShutterMode and ShutterStatus are bit flags that combine with OR, e.g. FanOn |
 * ShutterOpen = 0x03, while the other enums hold one value at a time.
 */
using System;

namespace VeltaDex.Iris
{
    public enum BulbState : int
    {
        Off = 0,
        Ignition = 1,
        WarmUp = 2,
        On = 3,
        CoolingFan = 4,
        CoolingNoIgnition = 5,
        IgnitionInterrupt = 6,
        CoolingNoIgnitionFanOn = 7,
    }

    public enum InkState : int
    {
        Low = 0,
        High = 1,
    }

    public enum MotionCommandMsgType : int
    {
        NoMessage = 0,
        USBCommunicationTest = 1,
        MotionControlMessage = 2,
        MotionStatusMessage = 3,
    }

    public enum RelayOpcode : int
    {
        RelayOffOpcode = 0x00,
        RelayOnOpcode = 0xfe,
        RelayNoOp = 0xff,
    }

    public enum ShutterState : int
    {
        Open = 0,
        /// <summary>
        /// Takes the next value after Open, so Closed is 1.
        /// </summary>
        Closed,
    }

    [Flags]
    public enum ShutterMode : int
    {
        /// <summary>
        /// Zero means no mode bit is set, so it matches a cleared mask rather than acting as its
        /// own bit.
        /// </summary>
        AllDisabled = 0,
        FanOn = 0x01,
        ShutterOpen = 0x02,
        ShutterForwardEnable = 0x04,
        ShutterReverseEnable = 0x08,
        LampHighPower = 0x10,
        LampForwardPWMEnable = 0x20,
        LampReversePWMEnable = 0x40,
        LampStandbyEnable = 0x80,
    }

    [Flags]
    public enum ShutterStatus : int
    {
        InterlockIsOk = 0x01,
        LampIsCool = 0x02,
        ShutterIsOpen = 0x04,
        ShutterIsClosed = 0x08,
    }
}
