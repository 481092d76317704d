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
        /// Raw pointers go straight to the driver, so callers must keep the buffers pinned and
        /// sized to match the counts passed.
        /// </summary>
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
        /// SI_SetTimeouts sets the timeouts for every device in the process, which is why it takes
        /// the process-wide lock.
        /// </summary>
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
        /// Passes straight through to the device class using the serial number.
        /// </summary>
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
