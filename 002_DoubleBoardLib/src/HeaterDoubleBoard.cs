/*
 * Controls a heater board over the Xpress USB transport. It reads thermistor counts, heater duty
 * cycles, pump and fan state and float switches; it also sets individual outputs, enables heaters,
 * and reads and writes PID configurations for heaters and supplies. Every operation builds a
 * packed message and sends it through the inherited SendReceiveMessage while holding
 * heaterSyncLock. Query methods copy the reply's payload into a public struct, or return null when
 * there is no reply. Temperatures cross the wire as counts: TemperatureResistanceLookup converts
 * head temperatures to counts on the way out and set points back to temperatures on the way in.
 * Helpers such as TurnOnFan and the shorter SetHeaterConfigs overloads reduce to the same few
 * message senders.
 */
using System;
using System.Runtime.InteropServices;
using VeltaDex;
using VeltaDex.USB;

namespace DoubleBoardLib
{
    public class HeaterDoubleBoard : XpressTransportDevice
    {
        /// <summary>
        /// Members take implicit values 0 to 10, for example GetData 8, SetOutput 9 and SetEnables
        /// 10. Each is cast to byte as the message code, so reordering or inserting members changes
        /// every code after the change.
        /// </summary>
        protected enum OpCode
        {
            NoMessage,
            UsbCommTest,
            SetFilterCount,
            SetHeaterConfig,
            SetSupplyConfig,
            GetFilterCount,
            GetHeaterConfig,
            GetSupplyConfig,
            GetData,
            SetOutput,
            SetEnables
        }

        /// <summary>
        /// Cast to byte as the output index in SetOutputMessage. Pump is 4 and Fan is 5, which are
        /// the values the pump and fan helpers send.
        /// </summary>
        protected enum OutputIndex
        {
            InkHeater0,
            InkHeater1,
            WaterHeater0,
            WaterHeater1,
            Pump,
            Fan
        }

        /// <summary>
        /// FloatData returns Invalid only for an index above 15.
        /// </summary>
        public enum FloatStatus
        {
            Invalid = 0,
            Wet = 1,
            Dry = 2
        }

        /// <summary>
        /// Packs to 9 bytes (two shorts, three bytes, one short) with no padding. Changing a
        /// field's type or order shifts every following field inside HeaterConfig and SupplyConfig.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PIDSetting
        {
            public short RunCycle;
            public short Target;
            public byte Kp;
            public byte Ki;
            public byte Kd;
            public short ILimit;

            /// <summary>
            /// Builds a copy field by field. All fields are value types, so the copy shares nothing
            /// with the original.
            /// </summary>
            public PIDSetting Clone()
            {
                return new PIDSetting
                {
                    RunCycle = this.RunCycle,
                    Target = this.Target,
                    Kp = this.Kp,
                    Ki = this.Ki,
                    Kd = this.Kd,
                    ILimit = this.ILimit
                };
            }
        }

        /// <summary>
        /// Packs to 38 bytes: the 2-byte cutoff, then four 9-byte PID settings in the order ink 0,
        /// ink 1, water 0, water 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HeaterConfig
        {
            public short HeaterCutoff;
            public PIDSetting InkHeater0;
            public PIDSetting InkHeater1;
            public PIDSetting WaterHeater0;
            public PIDSetting WaterHeater1;

            public HeaterConfig(short heaterCutoff, PIDSetting inkHeater0, PIDSetting inkHeater1, PIDSetting waterHeater0, PIDSetting waterHeater1)
            {
                HeaterCutoff = heaterCutoff;
                InkHeater0 = inkHeater0;
                InkHeater1 = inkHeater1;
                WaterHeater0 = waterHeater0;
                WaterHeater1 = waterHeater1;
            }

            public HeaterConfig Clone()
            {
                return new HeaterConfig()
                {
                    HeaterCutoff = this.HeaterCutoff,
                    InkHeater0 = this.InkHeater0.Clone(),
                    InkHeater1 = this.InkHeater1.Clone(),
                    WaterHeater0 = this.WaterHeater0.Clone(),
                    WaterHeater1 = this.WaterHeater1.Clone()
                };
            }
        }

        /// <summary>
        /// Packs to 22 bytes, with each supply's 2-byte offset placed directly before its 9-byte
        /// PID setting.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SupplyConfig
        {
            public short Supply0HeaterOffset;
            public PIDSetting Supply0;
            public short Supply1HeaterOffset;
            public PIDSetting Supply1;

            public SupplyConfig(short supply0Offset, PIDSetting supply0Setting, short supply1Offset, PIDSetting supply1Setting)
            {
                Supply0HeaterOffset = supply0Offset;
                Supply0 = supply0Setting;
                Supply1HeaterOffset = supply1Offset;
                Supply1 = supply1Setting;
            }
            public SupplyConfig Clone()
            {
                return new SupplyConfig()
                {
                    Supply0HeaterOffset = this.Supply0HeaterOffset,
                    Supply0 = this.Supply0.Clone(),
                    Supply1HeaterOffset = this.Supply1HeaterOffset,
                    Supply1 = this.Supply1.Clone()
                };
            }
        }

        /// <summary>
        /// One byte per heater, which the constructor sets to 1 when enabled and 0 when disabled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct HeaterEnable
        {
            public byte InkHeater0;
            public byte InkHeater1;
            public byte WaterHeater0;
            public byte WaterHeater1;

            public HeaterEnable(bool ink0, bool ink1, bool water0, bool water1)
            {
                if (ink0)
                    InkHeater0 = 1;
                else
                    InkHeater0 = 0;
                if (ink1)
                    InkHeater1 = 1;
                else
                    InkHeater1 = 0;
                if (water0)
                    WaterHeater0 = 1;
                else
                    WaterHeater0 = 0;
                if (water1)
                    WaterHeater1 = 1;
                else
                    WaterHeater1 = 0;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class EnableHeatersMessage : XpressMessage
        {
            public HeaterEnable Heaters;

            public EnableHeatersMessage() : base((byte)OpCode.SetEnables, USB_MSG_SIZE) { }

            public EnableHeatersMessage(HeaterEnable heaterEnable) : base((byte)OpCode.SetEnables, USB_MSG_SIZE)
            {
                this.Heaters = heaterEnable;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetFilterCountMessage : XpressMessage
        {
            public byte FilterCount;

            public SetFilterCountMessage() : base((byte)OpCode.SetFilterCount, USB_MSG_SIZE) { }

            public SetFilterCountMessage(byte filterCount) : base((byte)OpCode.SetFilterCount, USB_MSG_SIZE) 
            {
                this.FilterCount = filterCount;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetFilterCountMessage : XpressMessage
        {
            public byte FilterCount;
            public GetFilterCountMessage() : base((byte)OpCode.GetFilterCount, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetHeaterConfigMessage : XpressMessage
        {
            public HeaterConfig Config;

            public SetHeaterConfigMessage() : base((byte)OpCode.SetHeaterConfig, USB_MSG_SIZE) { }

            public SetHeaterConfigMessage(HeaterConfig config) : base((byte)OpCode.SetHeaterConfig, USB_MSG_SIZE) 
            {
                this.Config = config;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetHeaterConfigMessage : XpressMessage
        {
            public HeaterConfig Config;
            public GetHeaterConfigMessage() : base((byte)OpCode.GetHeaterConfig, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetSupplyConfigMessage : XpressMessage
        {
            public SupplyConfig Config;

            public SetSupplyConfigMessage() : base((byte)OpCode.SetSupplyConfig, USB_MSG_SIZE) { }

            public SetSupplyConfigMessage(SupplyConfig config) : base((byte)OpCode.SetSupplyConfig, USB_MSG_SIZE) 
            {
                this.Config = config;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetSupplyConfigMessage : XpressMessage
        {
            public SupplyConfig Config;
            public GetSupplyConfigMessage() : base((byte)OpCode.GetSupplyConfig, USB_MSG_SIZE) { }
        }

        /// <summary>
        /// Index selects an output by its OutputIndex value, and Output is the value to drive it to
        /// (1 or 0 in the helpers below).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetOutputMessage : XpressMessage
        {
            public byte Index;
            public byte Output;

            public SetOutputMessage() : base((byte)OpCode.SetOutput, USB_MSG_SIZE) { }

            public SetOutputMessage(byte index, byte output) : base((byte)OpCode.SetOutput, USB_MSG_SIZE)
            {
                this.Index = index;
                this.Output = output;
            }
        }

        /// <summary>
        /// The request itself carries two head temperatures as counts, which GetBoardData fills in
        /// before sending.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataMessage : XpressMessage
        {
            public HeadTemp HeadTemps;
            public GetDataMessage() : base((byte)OpCode.GetData, USB_MSG_SIZE) { }
        }

        /// <summary>
        /// Only the order of fields inside this struct affects the packed layout; where the struct
        /// is declared in the file does not.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected struct HeadTemp
        {
            public short Temp0;
            public short Temp1;
        }

        /// <summary>
        /// Reply layout for GetData, 33 bytes in all: an 18-byte thermistor reading, six duty
        /// bytes, pump, fan and error bytes, two set points in counts, and a 16-bit float bitmask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class GetDataResponse : XpressMessage
        {
            public ADCReading ADCReading;
            public byte Heater0Duty;
            public byte Heater1Duty;
            public byte Heater2Duty;
            public byte Heater3Duty;
            public byte Heater4Duty;
            public byte Heater5Duty;
            public byte PumpOn;
            public byte FanOn;
            public byte ADCError;
            public short WaterHeater0SetPoint;
            public short WaterHeater1SetPoint;
            public ushort InkLowStatus;

            public GetDataResponse() : base((byte)OpCode.GetData, USB_MSG_SIZE) { }
        }

        /// <summary>
        /// Nine raw 16-bit counts, eight thermistor channels followed by Ref24v, packed into 18
        /// bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ADCReading
        {
            public short Therm0;
            public short Therm1;
            public short Therm2;
            public short Therm3;
            public short Therm4;
            public short Therm5;
            public short Therm6;
            public short Therm7;
            public short Ref24v;
        }

        public struct FloatData
        {
            private ushort floatBits;

            internal FloatData(ushort bits)
            {
                floatBits = bits;
            }

            /// <summary>
            /// A set bit n in the mask means Dry, and a clear bit means Wet. Indices above 15 fall
            /// outside the 16-bit mask and return Invalid. For a mask of 0x0005, indices 0 and 2
            /// are Dry, index 1 is Wet and index 16 is Invalid.
            /// </summary>
            private FloatStatus GetFloatSet(int floatBit)
            {
                if (floatBit > 15)
                    return FloatStatus.Invalid;

                if ((floatBits & (1 << floatBit)) > 0)
                    return FloatStatus.Dry;

                return FloatStatus.Wet;
            }

            public FloatStatus this[int index]
            {
                get { return GetFloatSet(index); }
            }
        }

        /// <summary>
        /// Caller-facing copy of GetDataResponse. Byte flags become bools, set-point counts become
        /// temperatures, and the float bitmask is wrapped in FloatData.
        /// </summary>
        public struct BoardData
        {

            public ADCReading ADCReading;
            public byte Heater0Duty;
            public byte Heater1Duty;
            public byte Heater2Duty;
            public byte Heater3Duty;
            public byte Heater4Duty;
            public byte Heater5Duty;
            public bool PumpOn;
            public bool FanOn;
            public byte ADCError;
            public double WaterHeater0SetPoint;
            public double WaterHeater1SetPoint;
            private FloatData floats;

            internal BoardData(GetDataResponse data)
            {
                ADCReading = data.ADCReading;

                Heater0Duty = data.Heater0Duty;
                Heater1Duty = data.Heater1Duty;
                Heater2Duty = data.Heater2Duty;
                Heater3Duty = data.Heater3Duty;
                Heater4Duty = data.Heater4Duty;
                Heater5Duty = data.Heater5Duty;
                // Any nonzero byte counts as on, so both 1 and 255 give true.
                PumpOn = data.PumpOn > 0;
                FanOn = data.FanOn > 0;

                ADCError = data.ADCError;

                // Set points arrive as counts and are converted to temperatures here, the opposite
                // direction to the head temperature conversion in GetBoardData.
                WaterHeater0SetPoint = TemperatureResistanceLookup.CountToTemperature(data.WaterHeater0SetPoint);
                WaterHeater1SetPoint = TemperatureResistanceLookup.CountToTemperature(data.WaterHeater1SetPoint);

                floats = new FloatData(data.InkLowStatus);
            }

            public FloatData Floats
            {
                get { return floats; }
            }

        }
        protected const byte USB_MSG_SIZE = 64;
        /// <summary>
        /// Cutoff in counts, used by the SetHeaterConfigs overload that takes no cutoff argument.
        /// </summary>
        protected const short heaterCutOffLimit = 314;
        /// <summary>
        /// Every send in this class holds this lock, so one request and its reply finish before
        /// another thread using the same instance can send.
        /// </summary>
        protected readonly object heaterSyncLock = new object();

        public HeaterDoubleBoard() : base() { }

        public byte? GetFilterCounts()
        {
            GetFilterCountMessage message = new GetFilterCountMessage();

            lock (heaterSyncLock)
            {
                // The reply replaces the request variable. A null reply means there was no usable
                // response, and the method returns null.
                message = (GetFilterCountMessage)SendReceiveMessage(message, typeof(GetFilterCountMessage));
            }
            if (message == null)
                return null;

            return message.FilterCount;
        }

        public BoardData? GetBoardData(int headTemp0, int headTemp1)
        {
            GetDataMessage message = new GetDataMessage();
            GetDataResponse response = null;
            // Head temperatures are converted to counts before sending, because the message fields
            // carry counts rather than degrees.
            message.HeadTemps.Temp0 = TemperatureResistanceLookup.TemperatureToCount(headTemp0);
            message.HeadTemps.Temp1 = TemperatureResistanceLookup.TemperatureToCount(headTemp1);

            lock (heaterSyncLock)
            {
                response = (GetDataResponse)SendReceiveMessage(message, typeof(GetDataResponse));
            }

            if (response == null)
                return null;

            return new BoardData(response);
        }

        /// <summary>
        /// Sends a single output change. The reply is discarded, so neither this method nor the
        /// pump and fan helpers report whether the board acted.
        /// </summary>
        protected void SetOutput(byte index, byte output)
        {
            SetOutputMessage message = new SetOutputMessage(index, output);

            lock (heaterSyncLock)
            {
                SendReceiveMessage(message, typeof(SetOutputMessage));
            }
        }

        public void TurnOnWaterPump()
        {
            SetOutput((byte)OutputIndex.Pump, 1);
        }

        public void TurnOffWaterPump()
        {
            SetOutput((byte)OutputIndex.Pump, 0);
        }

        public void TurnOnFan()
        {
            SetOutput((byte)OutputIndex.Fan, 1);
        }

        public void TurnOffFan()
        {
            SetOutput((byte)OutputIndex.Fan, 0);
        }

        /// <summary>
        /// All four heaters are set in one message. Each call therefore overwrites every heater's
        /// enable state, not only the ones meant to change.
        /// </summary>
        public void SetHeatersEnable(bool inkHeater0, bool inkHeater1, bool waterHeater0, bool waterHeater1)
        {
            HeaterEnable enable = new HeaterEnable(inkHeater0, inkHeater1, waterHeater0, waterHeater1);
            var msg = new EnableHeatersMessage(enable);

            lock (heaterSyncLock)
            {
                SendReceiveMessage(msg, typeof(EnableHeatersMessage));
            }
        }

        public void TurnOnHeaters()
        {
            SetHeatersEnable(true, true, true, true);
        }

        public void TurnOffHeaters()
        {
            SetHeatersEnable(false, false, false, false);
        }

        /// <summary>
        /// Passes the caller's cutoff through unchanged. The four-argument overload uses
        /// heaterCutOffLimit (314 counts) instead.
        /// </summary>
        public void SetHeaterConfigs(short heaterCutoffCounts, PIDSetting inkHeater0Config, PIDSetting inkHeater1Config, PIDSetting waterHeater0Config, PIDSetting waterHeater1Config)
        {
            SetHeaterConfigs(new HeaterConfig(heaterCutoffCounts, inkHeater0Config, inkHeater1Config, waterHeater0Config, waterHeater1Config));
        }

        public void SetHeaterConfigs( PIDSetting inkHeater0Config, PIDSetting inkHeater1Config, PIDSetting waterHeater0Config, PIDSetting waterHeater1Config)
        {
            SetHeaterConfigs(new HeaterConfig(heaterCutOffLimit, inkHeater0Config, inkHeater1Config, waterHeater0Config, waterHeater1Config));
        }

        /// <summary>
        /// Sends the whole 38-byte config in one message. There is no per-heater update, so to
        /// change one heater, read with GetHeaterConfigs, modify the value, and write it back.
        /// </summary>
        public void SetHeaterConfigs(HeaterConfig config)
        {
            SetHeaterConfigMessage msg = new SetHeaterConfigMessage(config);

            lock (heaterSyncLock)
            {
                SendReceiveMessage(msg, typeof(SetHeaterConfigMessage));
            }
        }

        public HeaterConfig? GetHeaterConfigs()
        {
            GetHeaterConfigMessage msg = new GetHeaterConfigMessage();

            lock (heaterSyncLock)
            {
                // The reply replaces the request and carries the board's current heater config;
                // with no reply the method returns null.
                msg = (GetHeaterConfigMessage)SendReceiveMessage(msg, typeof(GetHeaterConfigMessage));
            }

            if (msg == null)
                return null;

            return msg.Config;
        }

        public void SetSupplyConfigs(short supply0OffsetCounts, PIDSetting supply0Config, short supply1OffsetCounts, PIDSetting supply1Config)
        {
            SetSupplyConfigs(new SupplyConfig(supply0OffsetCounts, supply0Config, supply1OffsetCounts, supply1Config));
        }

        /// <summary>
        /// As with SetHeaterConfigs, the full supply config goes in a single message and the reply
        /// is discarded.
        /// </summary>
        public void SetSupplyConfigs(SupplyConfig config)
        {
            SetSupplyConfigMessage msg = new SetSupplyConfigMessage(config);

            lock (heaterSyncLock)
            {
                SendReceiveMessage(msg, typeof(SetSupplyConfigMessage));
            }
        }

        public SupplyConfig? GetSupplyConfigs()
        {
            GetSupplyConfigMessage msg = new GetSupplyConfigMessage();

            lock (heaterSyncLock)
            {
                // The reply replaces the request variable; a null reply leads to a null result.
                msg = (GetSupplyConfigMessage)SendReceiveMessage(msg, typeof(GetSupplyConfigMessage));
            }

            if (msg == null)
                return null;

            return msg.Config;

        }
    }
}
