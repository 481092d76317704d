/*
 * Holds the managed form of one controller registry record and copies it to and from the native
 * record buffer at fixed byte offsets. DMCRegBase owns the header that every controller type
 * shares: model string, model id, controller type, timeout, serial number and description. Each
 * subclass adds the fields for its connection type at offset 36 onward, a region that the types
 * lay out differently. For that reason the controller type at offset 20 decides which subclass may
 * interpret a buffer. In both directions a subclass first calls the base method for the header and
 * then handles its own offsets, and each read method returns the object itself so it can be built
 * and filled in one expression.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;

namespace Veltevik
{
    public partial class DMCVeltevikRegistry
    {

        /// <summary>
        /// The class is abstract, so a record object is always one of the connection-specific
        /// subclasses. Its fields are private protected, which lets only subclasses in this
        /// assembly reach them, and they are hidden from the debugger so that only the properties
        /// show.
        /// </summary>
        public abstract class DMCRegBase
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected string m_sModelString;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nSerialNumber;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCProductType m_nControllerType;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nTimeout;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected string m_sDescription;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCModelId m_ModelId;

            public string ModelString
            {
                get
                {
                    return m_sModelString;
                }

                set
                {
                    m_sModelString = value;
                }
            }

            public int SerialNumber
            {
                get
                {
                    return m_nSerialNumber;
                }

                set
                {
                    m_nSerialNumber = value;
                }
            }

            public DMCProductType ControllerType
            {
                get
                {
                    return m_nControllerType;
                }

                set
                {
                    m_nControllerType = value;
                }
            }

            public int Timeout
            {
                get
                {
                    return m_nTimeout;
                }

                set
                {
                    m_nTimeout = value;
                }
            }

            public string Description
            {
                get
                {
                    return m_sDescription;
                }

                set
                {
                    m_sDescription = value;
                }
            }

            public DMCModelId ModelId
            {
                get
                {
                    return m_ModelId;
                }

                set
                {
                    m_ModelId = value;
                }
            }

            /// <summary>
            /// Returns this same instance typed as object, not a copy, so changes made through the
            /// result change this record.
            /// </summary>
            public object GetRegObject()
            {
                return this;
            }

            /// <summary>
            /// Reads the shared header from a native record. The model string is ANSI text at
            /// offset 2, read up to its zero byte. The model id at 18 and the controller type at 20
            /// are 16-bit values. The timeout at 24 and the serial number at 32 are 32-bit values.
            /// The description is ANSI text at offset 132.
            /// </summary>
            private protected void SetMembersFromGalReg3(IntPtr pgalreg3)
            {
                // The 16-bit value is reinterpreted as unsigned before the enum cast, so raw bits
                // 0xFFFF become 65535 rather than -1.
                m_nControllerType = (DMCProductType)(ushort)Marshal.ReadInt16(pgalreg3, 20);
                m_nSerialNumber = Marshal.ReadInt32(pgalreg3, 32);
                m_nTimeout = Marshal.ReadInt32(pgalreg3, 24);
                // PtrToStringAnsi stops at the first zero byte, so the string read back is
                // everything before that terminator; FillGalReg3FromMembers writes this field as a
                // fixed 16 bytes.
                m_sModelString = Marshal.PtrToStringAnsi(IntPtr.Add(pgalreg3, 2));
                m_sDescription = Marshal.PtrToStringAnsi(IntPtr.Add(pgalreg3, 132));
                m_ModelId = (DMCModelId)(ushort)Marshal.ReadInt16(pgalreg3, 18);
            }

            /// <summary>
            /// Writes the header back into a native record buffer. The model string and the
            /// description must both be non-null, since their Length is read.
            /// </summary>
            private protected void FillGalReg3FromMembers(IntPtr pgalReg3)
            {
                int nStrIndex = 0;
                Marshal.WriteInt16(pgalReg3, 20, (short)m_nControllerType);
                Marshal.WriteInt32(pgalReg3, 32, m_nSerialNumber);
                Marshal.WriteInt32(pgalReg3, 24, m_nTimeout);
                // Writes exactly 16 bytes at offsets 2 to 17: first the characters, each narrowed
                // to its low byte, then zeros. For the model "DMC", bytes 2 to 4 hold the letters
                // and bytes 5 to 17 are zero; a longer string is cut at 16 characters.
                for (nStrIndex = 0; nStrIndex <= 15; nStrIndex++)
                {
                    if (nStrIndex < m_sModelString.Length)
                    {
                        Marshal.WriteByte(pgalReg3, 2 + nStrIndex, (byte)m_sModelString[nStrIndex]);
                    }
                    else
                    {
                        Marshal.WriteByte(pgalReg3, 2 + nStrIndex, 0);
                    }
                }

                // The description uses the same 16-byte fixed-field rule, at offsets 132 to 147.
                for (nStrIndex = 0; nStrIndex <= 15; nStrIndex++)
                {
                    if (nStrIndex < m_sDescription.Length)
                    {
                        Marshal.WriteByte(pgalReg3, 132 + nStrIndex, (byte)m_sDescription[nStrIndex]);
                    }
                    else
                    {
                        Marshal.WriteByte(pgalReg3, 132 + nStrIndex, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Serial controller record: it adds the port number at offset 36 (16-bit), the baud rate
        /// at 40 (32-bit) and the handshake method at 44 (16-bit).
        /// </summary>
        public class DMCRegSerial : DMCRegBase
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCSerialPort m_nCommPort;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCSerialPortBaudRate m_nCommSpeed;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCSerialPortHandshakeMethod m_nHandshake;

            public DMCSerialPort SerialPortNumber
            {
                get
                {
                    return m_nCommPort;
                }

                set
                {
                    m_nCommPort = value;
                }
            }

            public DMCSerialPortBaudRate SerialPortBaudRate
            {
                get
                {
                    return m_nCommSpeed;
                }

                set
                {
                    m_nCommSpeed = value;
                }
            }

            public DMCSerialPortHandshakeMethod Handshake
            {
                get
                {
                    return m_nHandshake;
                }

                set
                {
                    m_nHandshake = value;
                }
            }

            /// <summary>
            /// Hides the base method with an internal one of the same name. The base call fills the
            /// header first, then the serial fields are layered on top.
            /// </summary>
            internal DMCRegSerial SetMembersFromGalReg3(IntPtr pgalReg3)
            {
                base.SetMembersFromGalReg3(pgalReg3);
                // The port and handshake values are reinterpreted as unsigned 16-bit before the
                // enum cast; the baud rate is a full 32-bit value and is cast directly.
                m_nCommPort = (DMCSerialPort)(ushort)Marshal.ReadInt16(pgalReg3, 36);
                m_nCommSpeed = (DMCSerialPortBaudRate)Marshal.ReadInt32(pgalReg3, 40);
                m_nHandshake = (DMCSerialPortHandshakeMethod)(ushort)Marshal.ReadInt16(pgalReg3, 44);
                return this;
            }

            /// <summary>
            /// Writes the header and then the serial fields; the short casts keep only the low 16
            /// bits of the port and handshake values.
            /// </summary>
            internal void FillGalReg3FromMembers(IntPtr pgalReg3)
            {
                base.FillGalReg3FromMembers(pgalReg3);
                Marshal.WriteInt16(pgalReg3, 36, (short)m_nCommPort);
                Marshal.WriteInt32(pgalReg3, 40, (int)m_nCommSpeed);
                Marshal.WriteInt16(pgalReg3, 44, (short)m_nHandshake);
            }
        }

        /// <summary>
        /// ISA bus record, with its own fields between offsets 42 and 69. PortAddress, Interrupt
        /// and DataRecordSize have no setter, so their values only come from a native record and
        /// are written back unchanged.
        /// </summary>
        public class DMCRegISA : DMCRegBase
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nPortAddress;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nInterrupt;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCDataRecordAccessMethod m_nDataRecordAccess;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDataRecordSize;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCBusDataRecordRefreshRate m_nRefreshRate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nPortAddress2;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCIsaDMAChannel m_nDMAChannel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCBusCommunicationMethod m_nCommWaitMethod;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDataRecordCacheDepth;

            public int PortAddress
            {
                get
                {
                    return m_nPortAddress;
                }
            }

            public int Interrupt
            {
                get
                {
                    return m_nInterrupt;
                }
            }

            public DMCDataRecordAccessMethod DataRecordAccess
            {
                get
                {
                    return m_nDataRecordAccess;
                }

                set
                {
                    m_nDataRecordAccess = value;
                }
            }

            public int DataRecordSize
            {
                get
                {
                    return m_nDataRecordSize;
                }
            }

            public DMCBusDataRecordRefreshRate RefreshRate
            {
                get
                {
                    return m_nRefreshRate;
                }

                set
                {
                    m_nRefreshRate = value;
                }
            }

            public DMCIsaDMAChannel DMAChannel
            {
                get
                {
                    return m_nDMAChannel;
                }

                set
                {
                    m_nDMAChannel = value;
                }
            }

            public DMCBusCommunicationMethod CommWaitMethod
            {
                get
                {
                    return m_nCommWaitMethod;
                }

                set
                {
                    m_nCommWaitMethod = value;
                }
            }

            public int DataRecordCacheDepth
            {
                get
                {
                    return m_nDataRecordCacheDepth;
                }

                set
                {
                    m_nDataRecordCacheDepth = value;
                }
            }

            internal DMCRegISA SetMembersFromGalReg3(IntPtr pgalReg3)
            {
                base.SetMembersFromGalReg3(pgalReg3);
                // Each of these 16-bit fields is read as unsigned, so a stored port address of
                // 0xFFFF becomes 65535.
                m_nPortAddress = (ushort)Marshal.ReadInt16(pgalReg3, 42);
                m_nInterrupt = (ushort)Marshal.ReadInt16(pgalReg3, 46);
                m_nDataRecordAccess = (DMCDataRecordAccessMethod)(ushort)Marshal.ReadInt16(pgalReg3, 48);
                m_nDataRecordSize = (ushort)Marshal.ReadInt16(pgalReg3, 52);
                m_nRefreshRate = (DMCBusDataRecordRefreshRate)(ushort)Marshal.ReadInt16(pgalReg3, 54);
                m_nPortAddress2 = (ushort)Marshal.ReadInt16(pgalReg3, 58);
                // The DMA channel sits at offset 50, between data record access at 48 and data
                // record size at 52, so the read order here does not follow the offsets.
                m_nDMAChannel = (DMCIsaDMAChannel)(ushort)Marshal.ReadInt16(pgalReg3, 50);
                m_nCommWaitMethod = (DMCBusCommunicationMethod)(ushort)Marshal.ReadInt16(pgalReg3, 62);
                // Cache depth is read without the unsigned cast, so its 16 bits are sign-extended:
                // 0xFFFF gives -1 here, while the fields above give 65535.
                m_nDataRecordCacheDepth = Marshal.ReadInt16(pgalReg3, 68);
                return this;
            }

            /// <summary>
            /// Mirrors SetMembersFromGalReg3 offset for offset. The short casts keep only the low
            /// 16 bits, so a value of 0x10010 is stored as 0x0010.
            /// </summary>
            internal void FillGalReg3FromMembers(IntPtr pgalReg3)

            {
                base.FillGalReg3FromMembers(pgalReg3);
                Marshal.WriteInt16(pgalReg3, 42, (short)m_nPortAddress);
                Marshal.WriteInt16(pgalReg3, 46, (short)m_nInterrupt);
                Marshal.WriteInt16(pgalReg3, 48, (short)m_nDataRecordAccess);
                Marshal.WriteInt16(pgalReg3, 52, (short)m_nDataRecordSize);
                Marshal.WriteInt16(pgalReg3, 54, (short)m_nRefreshRate);
                Marshal.WriteInt16(pgalReg3, 58, (short)m_nPortAddress2);
                Marshal.WriteInt16(pgalReg3, 50, (short)m_nDMAChannel);
                Marshal.WriteInt16(pgalReg3, 62, (short)m_nCommWaitMethod);
                Marshal.WriteInt16(pgalReg3, 68, (short)m_nDataRecordCacheDepth);
            }
        }

        /// <summary>
        /// PCI bus record. It uses the same offsets as ISA from 42 to 68 for port address, data
        /// record settings, second port address, wait method and cache depth, and offsets 40 and 44
        /// for the I/O style and interrupt style, which have no properties here.
        /// </summary>
        public class DMCRegPCI : DMCRegBase
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nPortAddress;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nIOStyle;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nInterruptStyle;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCDataRecordAccessMethod m_nDataRecordAccess;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDataRecordSize;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCBusDataRecordRefreshRate m_nRefreshRate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nPortAddress2;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCBusCommunicationMethod m_nCommWaitMethod;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDataRecordCacheDepth;

            public int PortAddress
            {
                get
                {
                    return m_nPortAddress;
                }
            }

            /// <summary>
            /// This property is read-only here, unlike DataRecordAccess on DMCRegISA, so its value
            /// only comes from a native record.
            /// </summary>
            public DMCDataRecordAccessMethod DataRecordAccess
            {
                get
                {
                    return m_nDataRecordAccess;
                }
            }

            public int DataRecordSize
            {
                get
                {
                    return m_nDataRecordSize;
                }
            }

            public DMCBusDataRecordRefreshRate RefreshRate
            {
                get
                {
                    return m_nRefreshRate;
                }

                set
                {
                    m_nRefreshRate = value;
                }
            }

            public int PortAddress2
            {
                get
                {
                    return m_nPortAddress2;
                }
            }

            public DMCBusCommunicationMethod CommWaitMethod
            {
                get
                {
                    return m_nCommWaitMethod;
                }

                set
                {
                    m_nCommWaitMethod = value;
                }
            }

            public int DataRecordCacheDepth
            {
                get
                {
                    return m_nDataRecordCacheDepth;
                }

                set
                {
                    m_nDataRecordCacheDepth = value;
                }
            }

            /// <summary>
            /// Fills the header first, then the PCI fields; every field except cache depth is read
            /// as unsigned 16-bit.
            /// </summary>
            internal DMCRegPCI SetMembersFromGalReg3(IntPtr pgalReg3)
            {
                base.SetMembersFromGalReg3(pgalReg3);
                m_nPortAddress = (ushort)Marshal.ReadInt16(pgalReg3, 42);
                m_nIOStyle = (ushort)Marshal.ReadInt16(pgalReg3, 40);
                m_nInterruptStyle = (ushort)Marshal.ReadInt16(pgalReg3, 44);
                m_nDataRecordAccess = (DMCDataRecordAccessMethod)(ushort)Marshal.ReadInt16(pgalReg3, 48);
                m_nDataRecordSize = (ushort)Marshal.ReadInt16(pgalReg3, 52);
                m_nRefreshRate = (DMCBusDataRecordRefreshRate)(ushort)Marshal.ReadInt16(pgalReg3, 54);
                m_nPortAddress2 = (ushort)Marshal.ReadInt16(pgalReg3, 58);
                m_nCommWaitMethod = (DMCBusCommunicationMethod)(ushort)Marshal.ReadInt16(pgalReg3, 62);
                m_nDataRecordCacheDepth = Marshal.ReadInt16(pgalReg3, 68);
                return this;
            }

            /// <summary>
            /// Writes back the same offsets that SetMembersFromGalReg3 reads, including the I/O and
            /// interrupt style kept from the last read, so those values survive a read-then-write
            /// round trip through this object.
            /// </summary>
            internal void FillGalReg3FromMembers(IntPtr pgalReg3)
            {
                base.FillGalReg3FromMembers(pgalReg3);
                Marshal.WriteInt16(pgalReg3, 42, (short)m_nPortAddress);
                Marshal.WriteInt16(pgalReg3, 40, (short)m_nIOStyle);
                Marshal.WriteInt16(pgalReg3, 44, (short)m_nInterruptStyle);
                Marshal.WriteInt16(pgalReg3, 48, (short)m_nDataRecordAccess);
                Marshal.WriteInt16(pgalReg3, 52, (short)m_nDataRecordSize);
                Marshal.WriteInt16(pgalReg3, 54, (short)m_nRefreshRate);
                Marshal.WriteInt16(pgalReg3, 58, (short)m_nPortAddress2);
                Marshal.WriteInt16(pgalReg3, 62, (short)m_nCommWaitMethod);
                Marshal.WriteInt16(pgalReg3, 68, (short)m_nDataRecordCacheDepth);
            }
        }

        /// <summary>
        /// USB record: the shared header is all it carries, so both of its methods only delegate to
        /// DMCRegBase.
        /// </summary>
        public class DMCRegUSB : DMCRegBase
        {
            internal DMCRegUSB SetMembersFromGalReg3(IntPtr pgalReg3)
            {
                base.SetMembersFromGalReg3(pgalReg3);

                return this;
            }

            internal void FillGalReg3FromMembers(IntPtr pgalReg3)

            {
                base.FillGalReg3FromMembers(pgalReg3);
            }
        }

        /// <summary>
        /// Ethernet record. After the header come the TCP port at 36 (32-bit), the IPv4 address
        /// text at 40 to 71 and the primary protocol at 72. Then come a 32-bit flag word at 76, the
        /// message protocol at 80, and 16-bit values at 82, 84, 86 and 88.
        /// </summary>
        public class DMCRegEthernet : DMCRegBase
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nPrimaryTCPPort;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected string m_sIPv4Address;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCEthernetProtocol m_nPrimaryProtocol;
            /// <summary>
            /// Stored in negated form: true means no multicast handle, which matches the sense of
            /// bit 1 in the flag word at offset 76.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected bool m_bNoMultiCastHandle;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected bool m_bOpenMsgHandle;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected DMCEthernetProtocol m_nMsgProtocol;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected bool m_bUseEthernetWait;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected bool m_bUseUnsolicitedDR;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDRRefreshRate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private protected int m_nDRCacheDepth;
            public int PrimaryTCPPort
            {
                get
                {
                    return m_nPrimaryTCPPort;
                }

                set
                {
                    m_nPrimaryTCPPort = value;
                }
            }

            public string IPv4Address
            {
                get
                {
                    return m_sIPv4Address;
                }

                set
                {
                    m_sIPv4Address = value;
                }
            }

            public DMCEthernetProtocol PrimaryProtocol
            {
                get
                {
                    return m_nPrimaryProtocol;
                }

                set
                {
                    m_nPrimaryProtocol = value;
                }
            }

            /// <summary>
            /// The stored flag is the inverse of this property: set means no multicast handle.
            /// </summary>
            public bool OpenMulticastHandle
            {
                get
                {
                    return !m_bNoMultiCastHandle;
                }

                set
                {
                    // Stores the inverse of value through a 0-or-1 byte: assigning true stores
                    // false, so a later FillGalReg3FromMembers clears bit 1 of the flag word.
                    byte i = default;
                    if (value == false)
                        i = 1;
                    else
                        i = 0;
                    m_bNoMultiCastHandle = System.Convert.ToBoolean(i);
                }
            }

            public bool OpenUnsolicitedMsgHandle
            {
                get
                {
                    return m_bOpenMsgHandle;
                }

                set
                {
                    m_bOpenMsgHandle = value;
                }
            }

            public DMCEthernetProtocol MessageHandleProtocol
            {
                get
                {
                    return m_nMsgProtocol;
                }

                set
                {
                    m_nMsgProtocol = value;
                }
            }

            public bool UseEventDrivenCommunication
            {
                get
                {
                    return m_bUseEthernetWait;
                }

                set
                {
                    m_bUseEthernetWait = value;
                }
            }

            public bool OpenDataRecordHandle
            {
                get
                {
                    return m_bUseUnsolicitedDR;
                }

                set
                {
                    m_bUseUnsolicitedDR = value;
                }
            }

            public int DataRecordRefreshRate
            {
                get
                {
                    return m_nDRRefreshRate;
                }

                set
                {
                    m_nDRRefreshRate = value;
                }
            }

            public int DataRecordCacheDepth
            {
                get
                {
                    return m_nDRCacheDepth;
                }

                set
                {
                    m_nDRCacheDepth = value;
                }
            }

            /// <summary>
            /// Fills the header first, then the Ethernet fields from offset 36 onward.
            /// </summary>
            internal DMCRegEthernet SetMembersFromGalReg3(IntPtr pgalReg3)
            {
                base.SetMembersFromGalReg3(pgalReg3);
                m_nPrimaryTCPPort = Marshal.ReadInt32(pgalReg3, 36);
                // The address is read as ANSI text up to its zero byte; when written back, it
                // fills a fixed 32-byte field.
                m_sIPv4Address = Marshal.PtrToStringAnsi(IntPtr.Add(pgalReg3, 40));
                m_nPrimaryProtocol = (DMCEthernetProtocol)(ushort)Marshal.ReadInt16(pgalReg3, 72);
                // Bits 1 and 2 of the same 32-bit word give two separate flags; no other bits of
                // that word are read into this object.
                m_bNoMultiCastHandle = Convert.ToBoolean(Marshal.ReadInt32(pgalReg3, 76) & 1);
                m_bOpenMsgHandle = Convert.ToBoolean(Marshal.ReadInt32(pgalReg3, 76) & 2);
                m_nMsgProtocol = (DMCEthernetProtocol)(ushort)Marshal.ReadInt16(pgalReg3, 80);
                // Any nonzero 16-bit value reads as true.
                m_bUseEthernetWait = Convert.ToBoolean(Marshal.ReadInt16(pgalReg3, 82));
                m_bUseUnsolicitedDR = Convert.ToBoolean(Marshal.ReadInt16(pgalReg3, 84));
                // Refresh rate and cache depth are read as unsigned, giving values from 0 to
                // 65535.
                m_nDRRefreshRate = (ushort)Marshal.ReadInt16(pgalReg3, 86);
                m_nDRCacheDepth = (ushort)Marshal.ReadInt16(pgalReg3, 88);
                return this;
            }

            /// <summary>
            /// Writes the Ethernet record. The flag word at 76 is updated by read-modify-write, so
            /// the buffer should already hold the record being saved: bits other than 1, 2 and 4
            /// are carried over from whatever is there.
            /// </summary>
            internal void FillGalReg3FromMembers(IntPtr pgalReg3)

            {
                Int32 nMask = default;
                int nStrIndex = 0;
                base.FillGalReg3FromMembers(pgalReg3);
                Marshal.WriteInt32(pgalReg3, 36, m_nPrimaryTCPPort);
                // Writes 32 bytes at offsets 40 to 71, first the characters narrowed to bytes and
                // then zeros, so the field ends just before the primary protocol at 72. Longer
                // text is cut at 32 characters.
                for (nStrIndex = 0; nStrIndex <= 31; nStrIndex++)
                {
                    if (nStrIndex < m_sIPv4Address.Length)
                    {
                        Marshal.WriteByte(pgalReg3, 40 + nStrIndex, (byte)m_sIPv4Address[nStrIndex]);
                    }
                    else
                    {
                        Marshal.WriteByte(pgalReg3, 40 + nStrIndex, 0);
                    }
                }

                Marshal.WriteInt16(pgalReg3, 72, (short)m_nPrimaryProtocol);
                // Example: an existing word of 0x08, with no-multicast set and the message handle
                // clear, becomes 0x08|1 = 0x09. Clearing bit 2 leaves it at 0x09, and setting bit
                // 4 gives 0x0D.
                nMask = Marshal.ReadInt32(pgalReg3, 76);
                if (m_bNoMultiCastHandle)
                {
                    nMask = nMask | 1;
                }
                else
                {
                    nMask = nMask & ~1;
                }

                if (m_bOpenMsgHandle)
                {
                    nMask = nMask | 2;
                }
                else
                {
                    nMask = nMask & ~2;
                }

                if (m_bOpenMsgHandle == false)
                {
                    nMask = nMask | 4;
                }
                else
                {
                    nMask = nMask & ~4;
                }

                Marshal.WriteInt32(pgalReg3, 76, nMask);
                Marshal.WriteInt16(pgalReg3, 80, (short)m_nMsgProtocol);
                // Convert.ToInt16 stores each bool as 1 or 0, which the read side turns back into
                // true or false.
                Marshal.WriteInt16(pgalReg3, 82, Convert.ToInt16(m_bUseEthernetWait));
                Marshal.WriteInt16(pgalReg3, 84, Convert.ToInt16(m_bUseUnsolicitedDR));
                Marshal.WriteInt16(pgalReg3, 86, (short)m_nDRRefreshRate);
                Marshal.WriteInt16(pgalReg3, 88, (short)m_nDRCacheDepth);
            }
        }
    }
}
