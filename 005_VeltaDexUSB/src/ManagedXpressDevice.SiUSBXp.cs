/*
 * Opens boards through the SiUSBXp calls and keeps one ManagedXpressDevice per board in the shared
 * deviceLookup, keyed by the board's full di_randomID. GetDevice first reuses a listed board whose
 * serial starts with the prefix; otherwise it opens one, copies the device-info bytes into its di_
 * fields and version strings, marks it alive and lists it. WriteRead pins the caller's arrays and
 * hands raw pointers on. Write and Read convert each SI status with ToDeviceReturn, and CheckState
 * turns a disconnect into alive = false. Dispose closes the handle under selfLock and then, under
 * the deviceLookup lock, drops the board from the list so a later GetDevice opens it afresh.
 */
using System;

namespace VeltaDex.USB
{
    /// <summary>
    /// Opening a board by the prefix of its serial number, and the single reads and writes that
    /// WriteRead pairs.
    /// </summary>
    public partial class ManagedXpressDevice
    {
        /// <summary>
        /// The open board whose serial number starts with serialPrefix, one instance per board
        /// (kept in deviceLookup until disposed); null when no such board is present.
        /// </summary>
        public static ManagedXpressDevice GetDevice(string serialPrefix)
        {
            // The lock covers both the search and the open, so concurrent callers run one at a
            // time and a second caller with the same prefix finds the board the first one listed.
            lock (deviceLookup)
            {
                // The first listed board whose serial matches wins, even when several share the
                // prefix.
                foreach (ManagedXpressDevice listed in deviceLookup.Values)
                    if (listed.di_randomID.StartsWith(serialPrefix, StringComparison.Ordinal))
                        return listed;

                ManagedXpressDevice device = new ManagedXpressDevice();
                // OpenDevice fills di_randomID and deviceID through out parameters, and the lookup
                // key is taken from them.
                device.deviceHandle = MUSBExpressDevice.OpenDevice(serialPrefix, out device.di_randomID, out device.deviceID);
                // A failed open returns null before anything is listed, so nothing is left to
                // dispose.
                if (device.deviceHandle == MUSBUtils.INVALID_HANDLE_VALUE)
                    return null;

                byte[] info = new byte[MUSBExpressDevice.DEVICE_INFO_SIZE];
                // If the info read fails, the board is still listed and alive, but its version
                // fields and strings keep their defaults.
                if (MUSBExpressDevice.ReadDeviceInfo(device.deviceHandle, info))
                {
                    device.di_BL_FW_ver_high = info[0];
                    device.di_BL_FW_ver_low = info[1];
                    device.di_USBX_FWLib_ver_high = info[2];
                    device.di_USBX_FWLib_ver_low = info[3];
                    device.di_App_FW_ver_high = info[4];
                    device.di_App_FW_ver_low = info[5];
                    // Bytes 6 to 9 are read as one UInt32 in the machine's byte order. Byte 10 is
                    // the device code, and bytes 0/1, 2/3 and 4/5 are high/low version pairs; for
                    // example, info[4] = 2 and info[5] = 7 give appVersionString "2.7".
                    device.di_signature = BitConverter.ToUInt32(info, 6);
                    device.di_devCode = info[10];
                    device.bootloaderVersionString = string.Format("{0}.{1}", info[0], info[1]);
                    device.libVersionString = string.Format("{0}.{1}", info[2], info[3]);
                    device.appVersionString = string.Format("{0}.{1}", info[4], info[5]);
                }
                // Alive is set only after a successful open, whether or not the info read worked.
                device.alive = true;
                deviceLookup.Add(device.di_randomID, device);
                return device;
            }
        }

        /// <summary>
        /// One request and its reply, each the length of its buffer.
        /// </summary>
        public unsafe int WriteRead(byte[] writeBuffer, byte[] readBuffer)
        {
            // The byte counts land in these locals and are dropped, so callers get only the
            // status.
            uint written = 0, read = 0;
            fixed (byte* w = writeBuffer, r = readBuffer)
            {
                // The lengths are cast to uint, so each transfer asks for exactly the length of
                // its array.
                return WriteRead(w, r, (uint)writeBuffer.Length, (uint)readBuffer.Length, &written, &read);
            }
        }

        private unsafe int Write(void* buffer, uint numBytesToWrite, uint* numBytesWritten)
        {
            // No overlapped structure is passed, and the SI status is mapped before it is
            // returned.
            return ToDeviceReturn(MUSBExpressDevice.SI_Write(deviceHandle, buffer, numBytesToWrite, numBytesWritten, IntPtr.Zero));
        }

        private unsafe int Read(void* buffer, uint numBytesToRead, uint* numBytesRead)
        {
            return ToDeviceReturn(MUSBExpressDevice.SI_Read(deviceHandle, buffer, numBytesToRead, numBytesRead, IntPtr.Zero));
        }

        /// <summary>
        /// A board that has gone away is no longer alive; other failures leave it as it was.
        /// </summary>
        private void CheckState(int deviceReturn)
        {
            // Only a disconnect changes state. OPERATION_ERROR and SUCCESS leave alive untouched.
            if (deviceReturn == (int)MUSBUtils.DeviceReturn.DEVICE_NOT_CONNECTED)
                alive = false;
        }

        static int ToDeviceReturn(int status)
        {
            // Three SI codes count as a lost board, and any other failure becomes OPERATION_ERROR.
            // For example, SI_DEVICE_IO_FAILED maps to DEVICE_NOT_CONNECTED, which CheckState
            // turns into alive = false.
            switch (status)
            {
                case MUSBExpressDevice.SI_SUCCESS:
                    return (int)MUSBUtils.DeviceReturn.SUCCESS;
                case MUSBExpressDevice.SI_INVALID_HANDLE:
                case MUSBExpressDevice.SI_DEVICE_IO_FAILED:
                case MUSBExpressDevice.SI_DEVICE_NOT_FOUND:
                    return (int)MUSBUtils.DeviceReturn.DEVICE_NOT_CONNECTED;
                default:
                    return (int)MUSBUtils.DeviceReturn.OPERATION_ERROR;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path nothing happens, so the handle is released only by an explicit
            // Dispose.
            if (!disposing)
                return;
            using (ObjectLock l = new ObjectLock(selfLock))
            {
                // The handle is reset to INVALID_HANDLE_VALUE after closing, so a second Dispose
                // skips SI_Close.
                if (deviceHandle != MUSBUtils.INVALID_HANDLE_VALUE)
                    MUSBExpressDevice.SI_Close(deviceHandle);
                deviceHandle = MUSBUtils.INVALID_HANDLE_VALUE;
                alive = false;
            }
            // This lock is taken only after selfLock is released, so the two locks are never held
            // together here.
            lock (deviceLookup)
            {
                if (di_randomID != null)
                    deviceLookup.Remove(di_randomID);
            }
        }
    }
}
