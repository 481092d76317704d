/*
 * Holds one device's handle, alive flag and version data. Every public property and the
 * write-then-read exchange run under the same selfLock through ObjectLock, so a reader never sees
 * state halfway through an exchange. Monitor locks are reentrant, which lets WriteRead call
 * HandleIsValid and IsAlive while it already holds selfLock.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.USB
{
    public partial class ManagedXpressDevice : IDisposable
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance, keyed by string.
        /// </summary>
        private static Dictionary<string, ManagedXpressDevice> deviceLookup = new Dictionary<string, ManagedXpressDevice>();

        object selfLock = null;
        string deviceID = null;
        IntPtr deviceHandle;
        bool alive;
        /// <summary>
        /// Starts at 0 in the private constructor.
        /// </summary>
        int writeReadTimeout;

        byte di_BL_FW_ver_high;
        byte di_BL_FW_ver_low;
        byte di_USBX_FWLib_ver_high;
        byte di_USBX_FWLib_ver_low;
        byte di_App_FW_ver_high;
        byte di_App_FW_ver_low;
        string di_randomID = null;
        UInt32 di_signature;
        byte di_devCode;

        /// <summary>
        /// These version strings read "0.0" until they are assigned.
        /// </summary>
        string bootloaderVersionString = "0.0";
        string appVersionString = "0.0";
        string libVersionString = "0.0";

        #region Read/Write Function Wrappers
        /// <summary>
        /// Returns DEVICE_NOT_CONNECTED when the handle is invalid. When the device is not alive it
        /// returns SUCCESS without doing any I/O. The read runs only after a successful write, so
        /// CheckState receives either the write failure code or the read result.
        /// </summary>
        private unsafe int WriteRead(void* writeBuf, void* readBuf,
            uint numBytesToWrite, uint numBytesToRead,
            uint* numBytesWritten, uint* numBytesRead)
        {
            int retVal = (int)MUSBUtils.DeviceReturn.OPERATION_ERROR;
            using (ObjectLock l = new ObjectLock(selfLock))
            {
                if (!HandleIsValid)
                    return (int)MUSBUtils.DeviceReturn.DEVICE_NOT_CONNECTED;

                retVal = (int)MUSBUtils.DeviceReturn.SUCCESS;
                if (IsAlive)
                {
                    retVal = Write(writeBuf, numBytesToWrite, numBytesWritten);
                    if (retVal == (int)MUSBUtils.DeviceReturn.SUCCESS)
                        retVal = Read(readBuf, numBytesToRead, numBytesRead);

                    CheckState(retVal);
                }
                return retVal;
            }
        }
        #endregion
        #region Non-Interface members
        #region State queries
        /// <summary>
        /// These getters take selfLock so they cannot interleave with a WriteRead exchange.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return alive;
            }
        }

        public bool HandleIsValid
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return (deviceHandle != MUSBUtils.INVALID_HANDLE_VALUE);
            }
        }

        public string DeviceID
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return deviceID;
            }
        }

        public string RandomID
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return di_randomID;
            }
        }

        public string BootloaderFWVersion
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return bootloaderVersionString;
            }
        }

        public string AppFWVersion
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return appVersionString;
            }
        }

        public string LibFWVersion
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                    return libVersionString;
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Private, so instances can only be created inside this class; each starts with an invalid
        /// handle and not alive.
        /// </summary>
        private ManagedXpressDevice()
        {
            deviceHandle = MUSBUtils.INVALID_HANDLE_VALUE;
            deviceID = null;
            selfLock = new object();
            alive = false;
            writeReadTimeout = 0;
        }
        #region IDisposable Members

        public void Dispose()
        {
            // Runs Dispose(true) and then suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
