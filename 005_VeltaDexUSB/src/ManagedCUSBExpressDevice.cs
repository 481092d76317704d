using System;

namespace VeltaDex.USB
{
    /// <summary>
    /// Wraps one SiUSBXp device handle and serializes calls on it with a per-instance lock.
    /// </summary>
    public class ManagedCUSBExpressDevice : IDisposable
    {
        private uint numDevices;
        private int status;
        private IntPtr device;
        private int deviceNum;
        private string deviceName;
        private string deviceDesc;

        #region Constructor/Deconstructor
        public ManagedCUSBExpressDevice(string deviceIDString)
        {
            // Starts unopened, with an invalid handle and -1 as the device number.
            device = MUSBUtils.INVALID_HANDLE_VALUE;
            deviceName = deviceIDString;
            deviceNum = -1;

            objSyncLock = new object();
        }
        #endregion
        #region IUsbDevice Interface Implementation

        #region Wrapping Native Device
        private void UsbClose()
        {
            MUSBExpressDevice.SI_Close(this.device);
        }
        public int FlushBuffers()
        {
            lock (objSyncLock)
            {
                // The two 1 arguments ask the driver to flush both the transmit and receive
                // buffers.
                return MUSBExpressDevice.SI_FlushBuffers(this.device, 1, 1);
            }
        }

        public string GetDeviceDescription()
        {
            return deviceDesc;
        }

        public string GetDeviceName()
        {
            return deviceName;
        }

        /// <summary>
        /// General purpose IOControl for a specific device instance
        /// </summary>
        /// <param name="IOControlCode">device code</param>
        /// <param name="InBuffer">Pointer to the input buffer</param>
        /// <param name="BytesToRead">Pointer to the number of bytes that should be read from the device</param>
        /// <param name="OutBuffer">Pointer to the output buffer</param>
        /// <param name="BytesToWrite">Number of bytes to place in the OutBuffer</param>
        /// <param name="BytesSucceeded">Pointer to the number of bytes that were actually written to the device</param>
        /// <returns></returns>
        /// <remarks>
        /// Raw pointers go straight to the driver, so callers must keep the buffers pinned and
        /// sized to match the counts passed.
        /// </remarks>
        public unsafe int DeviceIOControl(uint IOControlCode, void* InBuffer, uint BytesToRead,
                                          void* OutBuffer, uint BytesToWrite, uint* BytesSucceeded)
        {
            lock (objSyncLock)
            {
                return MUSBExpressDevice.SI_DeviceIOControl(this.device, IOControlCode, InBuffer, BytesToRead,
                                                        OutBuffer, BytesToWrite, BytesSucceeded);
            }
        }

        /// <summary>
        /// Used to set the device time outs
        /// </summary>
        /// <param name="ReadTimeout">Read Timeout</param>
        /// <param name="WriteTimeout">Write Timeout</param>
        /// <returns></returns>
        /// <remarks>
        /// SI_SetTimeouts sets the timeouts for every device in the process, which is why it takes
        /// the process-wide lock.
        /// </remarks>
        public int SetTimeout(uint ReadTimeout, uint WriteTimeout)
        {
            lock (xpressWideSyncLock)
            {
                return MUSBExpressDevice.SI_SetTimeouts(ReadTimeout, WriteTimeout);
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Used to enable/disable the devices
        /// </summary>
        /// <param name="sn">The serial number of the device</param>
        /// <param name="enable">true if to enable, false to disable</param>
        /// <returns></returns>
        /// <remarks>
        /// Passes straight through to the device class using the serial number.
        /// </remarks>
        public static bool EnableDevice(string sn, bool enable)
        {
            return MUSBExpressDevice.EnableDevice(sn, enable);
        }
        #endregion
        #endregion

        #region Locking and Synchronization
        // Locking to preserve individual function atomicity on a per-device basis
        protected readonly object objSyncLock;

        // Locking across all device interfaces owned by the process
        // to preserve process level atomicity when dealing with multiple
        // devices.
        static readonly object xpressWideSyncLock = new object();

        void Lock() { System.Threading.Monitor.Enter(objSyncLock); }
        void Unlock() { System.Threading.Monitor.Exit(objSyncLock); }

        void LockAll() { System.Threading.Monitor.Enter(xpressWideSyncLock); }
        void UnlockAll() { System.Threading.Monitor.Exit(xpressWideSyncLock); }
        #endregion
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // Closes the native handle only when disposing; it is never closed by a finalizer.
            if (disposing)
            {
                // get rid of managed resources
                MUSBExpressDevice.SI_Close(this.device);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
