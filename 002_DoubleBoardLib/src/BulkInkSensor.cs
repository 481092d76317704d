/*
 * Talks to a bulk ink sensor board over the Xpress USB transport inherited from
 * XpressTransportDevice. Each public method builds a fixed-size request message and sends it
 * through SendReceiveMessage while holding a shared lock. Query methods then copy the payload out
 * of the reply. The message classes are laid out sequentially with one-byte packing, so their
 * fields map byte for byte onto the board's packets. GetBoardData builds on GetBoardDataCounts and
 * turns the raw ADC counts into ten per-channel ink-low flags. When there is no reply, the query
 * methods return null.
 */
using System.Runtime.InteropServices;
using VeltaDex.USB;

namespace DoubleBoardLib
{
    public class BulkInkSensor : XpressTransportDevice
    {
        /// <summary>
        /// Members have implicit values: NoMessage 0, UsbCommTest 1, SetConfig 2, GetConfig 3,
        /// GetData 4, SetErrorFrequency 5. Each is cast to byte as the message code, so reordering
        /// or inserting members changes what the board receives.
        /// </summary>
        protected enum OpCode
        {
            NoMessage,
            UsbCommTest,
            SetConfig,
            GetConfig,
            GetData,
            SetErrorFrequency
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ADCReading
        {
            /// <summary>
            /// Ten raw 16-bit ADC counts, one per ink channel, packed into 20 bytes with no
            /// padding. Field order must match the order in the reply.
            /// </summary>
            public short InkLow0;
            public short InkLow1;
            public short InkLow2;
            public short InkLow3;
            public short InkLow4;
            public short InkLow5;
            public short InkLow6;
            public short InkLow7;
            public short InkLow8;
            public short InkLow9;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InkConfig
        {
            byte FilterCount;
            short CutoffCount;
        }

        public class InkLowData
        {
            private bool[] inkLowData;

            /// <summary>
            /// A channel is flagged low when its count is strictly below lowThresholdCounts (700).
            /// A count of 650 gives true, and 700 or more gives false. The switch maps loop index i
            /// to field InkLow{i}, so indexer position n always corresponds to InkLow n.
            /// </summary>
            internal InkLowData(ADCReading reading)
            {
                inkLowData = new bool[10];
                for(int i = 0; i < 10; i++)
                {
                    switch(i)
                    {
                        case 0: inkLowData[i] = reading.InkLow0 < lowThresholdCounts;break;
                        case 1: inkLowData[i] = reading.InkLow1 < lowThresholdCounts; break;
                        case 2: inkLowData[i] = reading.InkLow2 < lowThresholdCounts; break;
                        case 3: inkLowData[i] = reading.InkLow3 < lowThresholdCounts; break;
                        case 4: inkLowData[i] = reading.InkLow4 < lowThresholdCounts; break;
                        case 5: inkLowData[i] = reading.InkLow5 < lowThresholdCounts; break;
                        case 6: inkLowData[i] = reading.InkLow6 < lowThresholdCounts; break;
                        case 7: inkLowData[i] = reading.InkLow7 < lowThresholdCounts; break;
                        case 8: inkLowData[i] = reading.InkLow8 < lowThresholdCounts; break;
                        case 9: inkLowData[i] = reading.InkLow9 < lowThresholdCounts; break;
                    }
                }
            }

            /// <summary>
            /// Valid indices are 0 to 9; any other index throws from the underlying array.
            /// </summary>
            public bool this[int index]
            {
                get { return inkLowData[index]; }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetInkConfigMessage : XpressMessage
        {
            InkConfig Config;

            public SetInkConfigMessage() : base((byte)OpCode.SetConfig, USB_MSG_SIZE) { }

            public SetInkConfigMessage(InkConfig config) : base((byte)OpCode.SetConfig, USB_MSG_SIZE)
            {
                this.Config = config;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetInkConfigMessage : XpressMessage
        {
            public InkConfig Config;
            public GetInkConfigMessage() : base((byte)OpCode.GetConfig, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataMessage : XpressMessage
        {
            public GetDataMessage() : base((byte)OpCode.GetData, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class GetDataResponseMessage : XpressMessage
        {
            public ADCReading ADC;
            public GetDataResponseMessage() : base((byte)OpCode.GetData, USB_MSG_SIZE) { }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected class SetErrorFrequencyMessage : XpressMessage
        {
            short Frequency;
            public SetErrorFrequencyMessage() : base((byte)OpCode.SetErrorFrequency, USB_MSG_SIZE) { }

            public SetErrorFrequencyMessage(short freq) : base((byte)OpCode.SetErrorFrequency, USB_MSG_SIZE)
            {
                this.Frequency = freq;
            }
        }

        /// <summary>
        /// Passed as the message size to every message constructor in this class.
        /// </summary>
        protected const byte USB_MSG_SIZE = 64;
        protected const int lowThresholdCounts = 700;

        /// <summary>
        /// Held around each SendReceiveMessage call. One request and its reply therefore complete
        /// before another thread using this instance can send.
        /// </summary>
        protected readonly object bulkInkSyncLock = new object();
        public BulkInkSensor() : base() { }

        /// <summary>
        /// Returns Count values for the ADC sensors. This is the raw counts of the ADC without
        /// any conversion
        /// </summary>
        public ADCReading? GetBoardDataCounts()
        {
            GetDataMessage message = new GetDataMessage();
            GetDataResponseMessage response = null;
            lock (bulkInkSyncLock)
            {
                // The expected reply type tells the transport how to read the incoming bytes. A
                // null result means there is no usable reply, and the method then returns a null
                // reading.
                response = (GetDataResponseMessage)SendReceiveMessage(message, typeof(GetDataResponseMessage));
            }

            if (response == null)
                return null;

            return response.ADC;
        }

        public InkLowData GetBoardData()
        {
            var adcData = GetBoardDataCounts();

            if (!adcData.HasValue)
                return null;

            return new InkLowData(adcData.Value);
        }

        public InkConfig? GetInkConfig()
        {
            GetInkConfigMessage message = new GetInkConfigMessage();
            lock (bulkInkSyncLock)
            {
                // The request variable is reused to hold the reply. The reply has the same layout
                // and carries the config read back from the board.
                message = (GetInkConfigMessage)SendReceiveMessage(message, typeof(GetInkConfigMessage));
            }

            if (message == null)
                return null;

            return message.Config;
        }

        public void SetInkConfig(InkConfig config)
        {
            SetInkConfigMessage message = new SetInkConfigMessage(config);
            lock (bulkInkSyncLock)
            {
                // The returned reply is discarded, so the caller gets no indication of whether the
                // board applied the config; SetErrorFrequency behaves the same way.
                SendReceiveMessage(message, typeof(SetInkConfigMessage));
            }
        }

        public void SetErrorFrequency(short freq)
        {
            var message = new SetErrorFrequencyMessage(freq);
            lock (bulkInkSyncLock)
            {
                SendReceiveMessage(message, typeof(SetErrorFrequencyMessage));
            }
        }
    }
}
