using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// The unmanaged side of MUSBCore: one EZ-USB board reached through the EZ-USB driver
    /// (EzUsbDriver.dll), its identity, its control requests and its endpoints.
    /// </summary>
    public class CUSBCore
    {
        const string Driver = "EzUsbDriver.dll";

        [DllImport(Driver)]
        static extern int EZ_DeviceCount();

        [DllImport(Driver)]
        static extern int EZ_Open(int index, out IntPtr handle);

        [DllImport(Driver)]
        static extern void EZ_Close(IntPtr handle);

        [DllImport(Driver)]
        static extern int EZ_GetDeviceInfo(IntPtr handle, out ushort vendorId, out ushort productId, out byte maxPacketSize,
            [In, Out] byte[] serialNumber, int serialLength);

        [DllImport(Driver)]
        static extern int EZ_ControlTransfer(IntPtr handle, int directionIn, byte reqCode, ushort value, ushort index,
            [In, Out] byte[] buffer, int length, out int transferred);

        [DllImport(Driver)]
        internal static extern int EZ_ResetEndpoint(IntPtr handle, byte address);

        [DllImport(Driver)]
        internal static extern int EZ_AbortEndpoint(IntPtr handle, byte address);

        [DllImport(Driver)]
        internal static extern int EZ_BulkTransfer(IntPtr handle, byte address, [In, Out] byte[] buffer, int length,
            out int transferred);

        const int SERIAL_LENGTH = 64;

        private IntPtr handle = MUSBUtils.INVALID_HANDLE_VALUE;
        private uint vendorId;
        private uint productId;
        private byte maxPktSize;
        private char[] serialNumber = new char[0];
        private Dictionary<byte, CUSBEndPoint> endpoints = new Dictionary<byte, CUSBEndPoint>();

        public IntPtr DeviceHandle { get { return handle; } }
        public uint VendorId { get { return vendorId; } }
        public uint ProductId { get { return productId; } }
        public byte MaxPktSize { get { return maxPktSize; } }
        public char[] SerialNumber { get { return serialNumber; } }
        public int DeviceCount { get { return EZ_DeviceCount(); } }

        /// <summary>
        /// Opens the board at this enumeration index, closing the one open before.
        /// </summary>
        public bool Open(byte index)
        {
            Close();
            IntPtr opened;
            if (EZ_Open(index, out opened) != 0)
                return false;

            ushort vid, pid;
            byte[] serial = new byte[SERIAL_LENGTH];
            EZ_GetDeviceInfo(opened, out vid, out pid, out maxPktSize, serial, SERIAL_LENGTH);
            handle = opened;
            vendorId = vid;
            productId = pid;
            serialNumber = System.Text.Encoding.ASCII.GetString(serial).TrimEnd('\0').ToCharArray();
            return true;
        }

        public void Close()
        {
            if (handle != MUSBUtils.INVALID_HANDLE_VALUE)
                EZ_Close(handle);
            handle = MUSBUtils.INVALID_HANDLE_VALUE;
            endpoints.Clear();
        }

        /// <summary>
        /// Opens the next board after lastDeviceID (-1 starts at the first) with this vendor and
        /// product id; false, with nothing open, when there is none.
        /// </summary>
        public bool FindUSBDevices(uint vendorID, uint productID, int lastDeviceID)
        {
            int count = DeviceCount;
            for (int i = lastDeviceID + 1; i < count; i++)
            {
                if (Open((byte)i) && vendorId == vendorID && productId == productID)
                    return true;
            }
            Close();
            return false;
        }

        public CUSBEndPoint GetEndpoint(byte address)
        {
            CUSBEndPoint endpoint;
            if (!endpoints.TryGetValue(address, out endpoint))
            {
                endpoint = new CUSBEndPoint(this, address);
                endpoints.Add(address, endpoint);
            }
            return endpoint;
        }

        /// <summary>
        /// A vendor request on endpoint 0; directionIn reads length bytes into buffer, otherwise
        /// they are written from it.
        /// </summary>
        internal bool ControlTransfer(bool directionIn, byte reqCode, ushort value, ushort index, byte[] buffer, int length, ref int transferred)
        {
            if (handle == MUSBUtils.INVALID_HANDLE_VALUE)
                return false;
            return EZ_ControlTransfer(handle, directionIn ? 1 : 0, reqCode, value, index, buffer, length, out transferred) == 0;
        }
    }

    /// <summary>
    /// One endpoint of the open board.
    /// </summary>
    public class CUSBEndPoint
    {
        private readonly CUSBCore core;
        private readonly byte address;
        private uint xferSize = 0x1000;

        internal CUSBEndPoint(CUSBCore core, byte address)
        {
            this.core = core;
            this.address = address;
            TimeOut = 1000;
        }

        public int TimeOut { get; set; }

        public bool Reset()
        {
            return CUSBCore.EZ_ResetEndpoint(core.DeviceHandle, address) == 0;
        }

        public bool Abort()
        {
            return CUSBCore.EZ_AbortEndpoint(core.DeviceHandle, address) == 0;
        }

        /// <summary>
        /// Moves length bytes of buffer through this endpoint (OUT below 0x80, IN from 0x80) in
        /// pieces of the transfer size; length becomes the count moved.
        /// </summary>
        public bool XferData(byte[] buffer, ref int length)
        {
            int transferred;
            bool ok = CUSBCore.EZ_BulkTransfer(core.DeviceHandle, address, buffer, length, out transferred) == 0;
            length = transferred;
            return ok;
        }

        public uint GetXferSize()
        {
            return xferSize;
        }

        public void SetXferSize(uint xferSize)
        {
            this.xferSize = xferSize;
        }
    }
}
