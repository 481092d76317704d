using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace VeltaDex.USB
{
    /// <summary>
    /// The SiUSBXp calls, and the lookup and opening of a device by its serial number.
    /// </summary>
    public partial class MUSBExpressDevice
    {
        internal const int SI_SUCCESS = 0x00;
        internal const int SI_INVALID_HANDLE = 0x01;
        internal const int SI_DEVICE_IO_FAILED = 0x08;
        internal const int SI_DEVICE_NOT_FOUND = 0xFF;

        const uint SI_RETURN_SERIAL_NUMBER = 0x00;
        const uint SI_RETURN_DESCRIPTION = 0x01;
        const int SI_MAX_DEVICE_STRLENGTH = 256;

        /// <summary>
        /// Control code that reads the device information block: bootloader, USBXpress library and
        /// application versions (high, low), the 32-bit signature, the device code and the
        /// application-running flag, 12 bytes.
        /// </summary>
        internal const uint IOCTL_GET_DEVICE_INFO = 0x01;
        internal const int DEVICE_INFO_SIZE = 12;

        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_GetNumDevices(out uint numDevices);

        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_GetProductString(uint deviceNum, StringBuilder productString, uint options);

        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_Open(uint deviceNum, out IntPtr handle);

        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_Close(IntPtr handle);

        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_FlushBuffers(IntPtr handle, byte flushTransmit, byte flushReceive);

        [DllImport("SiUSBXp.dll")]
        internal static extern unsafe int SI_DeviceIOControl(IntPtr handle,
            uint ioControlCode,
            void* inBuffer, uint bytesToRead,
            void* outBuffer, uint bytesToWrite,
            uint* bytesSucceeded);

        /// <summary>
        /// Takes no handle, so the timeouts apply to every device opened through this library, not
        /// just this one.
        /// </summary>
        [DllImport("SiUSBXp.dll")]
        internal static extern int SI_SetTimeouts(uint readTimeout, uint writeTimeout);

        [DllImport("SiUSBXp.dll")]
        internal static extern unsafe int SI_Write(IntPtr handle, void* buffer, uint bytesToWrite, uint* bytesWritten, IntPtr overlapped);

        [DllImport("SiUSBXp.dll")]
        internal static extern unsafe int SI_Read(IntPtr handle, void* buffer, uint bytesToRead, uint* bytesReturned, IntPtr overlapped);

        /// <summary>
        /// Enables or disables every device whose serial number starts with the given text, as the
        /// device manager does; a disabled device leaves the enumeration until it is enabled again.
        /// </summary>
        [DllImport("SiUSBXp.dll")]
        static extern int SI_EnableDevice(string serialNumber, int enable);

        /// <summary>
        /// Serial numbers of the devices present, in enumeration order.
        /// </summary>
        public static List<string> GetSerialNumbers()
        {
            List<string> serials = new List<string>();
            uint count;
            if (SI_GetNumDevices(out count) != SI_SUCCESS)
                return serials;
            for (uint i = 0; i < count; i++)
                serials.Add(GetProductString(i, SI_RETURN_SERIAL_NUMBER));
            return serials;
        }

        static string GetProductString(uint deviceNum, uint options)
        {
            StringBuilder text = new StringBuilder(SI_MAX_DEVICE_STRLENGTH);
            if (SI_GetProductString(deviceNum, text, options) != SI_SUCCESS)
                return null;
            return text.ToString();
        }

        /// <summary>
        /// Opens the first device whose serial number starts with serialPrefix; returns the handle,
        /// or INVALID_HANDLE_VALUE with serial and description null when there is none.
        /// </summary>
        internal static IntPtr OpenDevice(string serialPrefix, out string serial, out string description)
        {
            List<string> serials = GetSerialNumbers();
            for (int i = 0; i < serials.Count; i++)
            {
                IntPtr handle;
                if (serials[i] == null || !serials[i].StartsWith(serialPrefix, StringComparison.Ordinal)
                    || SI_Open((uint)i, out handle) != SI_SUCCESS)
                    continue;
                serial = serials[i];
                description = GetProductString((uint)i, SI_RETURN_DESCRIPTION);
                return handle;
            }
            serial = description = null;
            return MUSBUtils.INVALID_HANDLE_VALUE;
        }

        /// <summary>
        /// Reads the device information block (IOCTL_GET_DEVICE_INFO) into info.
        /// </summary>
        internal static unsafe bool ReadDeviceInfo(IntPtr handle, byte[] info)
        {
            uint read = 0;
            fixed (byte* p = info)
            {
                return SI_DeviceIOControl(handle, IOCTL_GET_DEVICE_INFO, p, (uint)info.Length, null, 0, &read) == SI_SUCCESS
                    && read == DEVICE_INFO_SIZE;
            }
        }

        /// <summary>
        /// The management view of the device with this serial number, opened on first use and kept
        /// in deviceLookup until disposed; null when the device is absent.
        /// </summary>
        public static MUSBExpressDevice GetDevice(string serialNumber)
        {
            lock (deviceLookup)
            {
                MUSBExpressDevice device;
                if (deviceLookup.TryGetValue(serialNumber, out device))
                    return device;

                device = new MUSBExpressDevice();
                string serial;
                device.deviceHandle = OpenDevice(serialNumber, out serial, out device.deviceID);
                if (serial != serialNumber)
                {
                    device.Dispose();
                    return null;
                }
                device.di_randomID = serial;

                byte[] info = new byte[DEVICE_INFO_SIZE];
                if (ReadDeviceInfo(device.deviceHandle, info))
                {
                    device.di_BL_FW_ver_high = info[0];
                    device.di_BL_FW_ver_low = info[1];
                    device.di_USBX_FWLib_ver_high = info[2];
                    device.di_USBX_FWLib_ver_low = info[3];
                    device.di_App_FW_ver_high = info[4];
                    device.di_App_FW_ver_low = info[5];
                    device.di_signature = BitConverter.ToUInt32(info, 6);
                    device.di_devCode = info[10];
                    device.appMode = info[11] != 0;
                }
                deviceLookup.Add(serial, device);
                return device;
            }
        }

        /// <summary>
        /// Enables or disables the device by serial number; needs no open handle.
        /// </summary>
        public static bool EnableDevice(string sn, bool enable)
        {
            return SI_EnableDevice(sn, enable ? 1 : 0) == SI_SUCCESS;
        }

        /// <summary>
        /// Closes the handle and takes the device out of the lookup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            using (ObjectLock l = new ObjectLock(selfLock))
            {
                if (deviceHandle != MUSBUtils.INVALID_HANDLE_VALUE)
                    SI_Close(deviceHandle);
                deviceHandle = MUSBUtils.INVALID_HANDLE_VALUE;
            }
            lock (deviceLookup)
            {
                MUSBExpressDevice listed;
                if (di_randomID != null && deviceLookup.TryGetValue(di_randomID, out listed) && listed == this)
                    deviceLookup.Remove(di_randomID);
            }
        }
    }
}
