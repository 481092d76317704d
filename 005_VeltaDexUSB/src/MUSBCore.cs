/*
 * Wraps a CUSBCore instance and forwards device calls to it. Calls that open, find or close
 * devices take the static coreWideSyncLock, so they never overlap across instances. Endpoint and
 * count calls take only this instance's objSyncLock. The control-code overloads pass a local byte
 * count to their Ex variants and return only the success flag. The EEPROM helpers read or write
 * fixed offsets and format the bytes as strings.
 */
using System;
using System.Text;

namespace VeltaDex.USB
{
    public partial class MUSBCore : IDisposable
    {
        /// <summary>
        /// The wrapped core object that every API call forwards to; the constructor creates it and
        /// the code shown never replaces it.
        /// </summary>
        private CUSBCore unman;

        #region Constructor/Destructor

        public MUSBCore()
        {
            unman = new CUSBCore();

            // Per-instance lock; it is readonly, so the constructor is the only place it can be
            // assigned.
            objSyncLock = new object();
        }

        #endregion

        #region USB Api Interface Functions

        /// <summary>
        /// The index is cast to byte, so in an unchecked context 256 reaches the core as 0 and 257
        /// as 1.
        /// </summary>
        public bool Open(int index)
        {
            lock (coreWideSyncLock)
            {
                return unman.Open((byte)index);
            }
        }

        /// <summary>
        /// Reads without a lock and returns 0 whenever the handle equals INVALID_HANDLE_VALUE.
        /// </summary>
        public uint GetVendorID()
        {
            if (unman.DeviceHandle != MUSBUtils.INVALID_HANDLE_VALUE)
                return unman.VendorId;
            return 0;
        }

        public uint GetProductID()
        {
            if (unman.DeviceHandle != MUSBUtils.INVALID_HANDLE_VALUE)
                return unman.ProductId;
            return 0;
        }

        /// <summary>
        /// Under the process-wide lock, searches for a matching device; on a match it requests
        /// endpoints 0x02, 0x06 and 0x88 in that order and discards the results. Without a match no
        /// endpoint is touched and the method returns false.
        /// </summary>
        public virtual bool Init(uint vendorID, uint productID, int lastDeviceID)
        {
            lock (coreWideSyncLock)
            {
                // Find the device that matches our criteria...
                if (unman.FindUSBDevices(vendorID, productID, lastDeviceID))
                {
                    unman.GetEndpoint(0x02);
                    unman.GetEndpoint(0x06);
                    unman.GetEndpoint(0x88);
                    return true;
                }
                return false;
            }
        }

        public virtual bool Init(uint vendorID, uint productID)
        {
            // Passes -1 as lastDeviceID.
            return Init(vendorID, productID, -1);
        }

        /// <summary>
        /// Each convenience overload passes a fresh local count by ref and discards it, so callers
        /// see only the bool result.
        /// </summary>
        public virtual bool SendControlCode(ref byte status, byte reqCode, UInt16 value, UInt16 index)
        {
            int bytesRead = 0;
            return SendControlCodeEx(ref status, reqCode, value, index, ref bytesRead);
        }

        public virtual bool SendControlCode(byte[] buffer, byte reqCode, UInt16 value, UInt16 index)
        {
            int bytesRead = 0;
            return SendControlCodeEx(buffer, reqCode, value, index, ref bytesRead);
        }

        public virtual bool SendControlCode(ref byte status, byte reqCode, byte value)
        {
            int bytesRead = 0;
            return SendControlCodeEx(ref status, reqCode, value, ref bytesRead);
        }

        public virtual bool SendControlCode(byte[] buffer, byte reqCode, byte value)
        {
            int bytesRead = 0;
            return SendControlCodeEx(buffer, reqCode, value, ref bytesRead);
        }

        public virtual bool SendControlCodeWrite(byte[] buffer, byte reqCode, UInt16 value, UInt16 index)
        {
            int bytesWritten = 0;
            return SendControlCodeWriteEx(buffer, reqCode, value, index, ref bytesWritten);
        }

        public virtual bool SendControlCodeWrite(byte[] buffer, byte reqCode, byte value)
        {
            int bytesWritten = 0;
            return SendControlCodeWriteEx(buffer, reqCode, value, ref bytesWritten);
        }

        /// <summary>
        /// The endpoint number is cast to byte before lookup, and only the per-device lock is held.
        /// </summary>
        public virtual bool Reset(int endpoint)
        {
            lock (objSyncLock)
            {
                return unman.GetEndpoint((byte)endpoint).Reset();
            }
        }

        public virtual bool Abort(int endpoint)
        {
            lock (objSyncLock)
            {
                return unman.GetEndpoint((byte)endpoint).Abort();
            }
        }

        public virtual int GetDeviceCount()
        {
            lock (objSyncLock)
            {
                return unman.DeviceCount;
            }
        }

        public virtual string GetSerialNumber()
        {
            return new string(unman.SerialNumber);
        }

        public void Close()
        {
            lock (coreWideSyncLock)
            {
                unman.Close();
            }
        }

        public uint GetEndpointXferSize(int endPoint)
        {
            lock (objSyncLock)
            {
                return unman.GetEndpoint((byte)endPoint).GetXferSize();
            }
        }

        public void SetEndpointXferSize(int endPoint, uint xferSize)
        {
            lock (objSyncLock)
            {
                unman.GetEndpoint((byte)endPoint).SetXferSize(xferSize);
            }
        }

        /// <summary>
        /// TimeOut is an int, so the getter casts to uint and the setter casts back; in an
        /// unchecked context a uint above int.MaxValue becomes negative.
        /// </summary>
        public uint GetEndpointTimeOut(int endPoint)
        {
            lock (objSyncLock)
            {
                return (uint)(unman.GetEndpoint((byte)endPoint).TimeOut);
            }
        }

        public void SetEndpointTimeOut(int endPoint, uint timeout)
        {
            lock (objSyncLock)
            {
                unman.GetEndpoint((byte)endPoint).TimeOut = (int)timeout;
            }
        }

        /// <summary>
        /// Reads 4 bytes at offset 48 and combines the last two big-endian, e.g. bytes {1, 2, 0x01,
        /// 0x05} give "1.2.261" because 1*0x100+5 = 261. Returns "N/A" when the read fails.
        /// </summary>
        public string GetRevision()
        {
            byte[] rev = new byte[4];

            if (!ReadEeprom(rev, 4, 48))
                return "N/A";

            return string.Format("{0}.{1}.{2}", rev[0], rev[1], (rev[2] * 0x100 + rev[3]));
        }

        public string GetEepromID()
        {
            byte[] id = new byte[16];

            // All 16 bytes at offset 32 are decoded, so any padding bytes stay in the returned
            // string.
            if (!ReadEeprom(id, 16, 32))
                return "N/A";

            return System.Text.Encoding.ASCII.GetString(id, 0, 16);
        }

        /// <summary>
        /// A null id throws on id.Length, and ids longer than 16 characters are cut, e.g. an
        /// 18-character id writes its first 16. Encoding.ASCII turns non-ASCII characters into '?'.
        /// </summary>
        public bool SetEepromID(string id)
        {
            int stringSize = id.Length;
            if (stringSize > 16)
                stringSize = 16;

            // conver to byte array for storage
            byte[] eepromID = new byte[stringSize];
            System.Text.Encoding.ASCII.GetBytes(id, 0, stringSize, eepromID, 0);

            // Writes only stringSize bytes, starting at the same offset 32 that GetEepromID reads.
            return WriteEeprom(eepromID, (UInt16)stringSize, 32);
        }

        /// <summary>
        /// Read without taking either lock.
        /// </summary>
        public byte MaxPacketSize
        {
            get { return unman.MaxPktSize; }
        }

        #endregion

        #region Locking and Synchronization
        // Locking to preserve individual function atomicity on a per-device basis
        protected readonly object objSyncLock;

        // Locking across all device interfaces owned by the process
        // to preserve process level atomicity when dealing with multiple
        // devices.
        static readonly object coreWideSyncLock = new object();

        /// <summary>
        /// Manual Monitor pairs: every Enter must be matched by an Exit on the same thread, or the
        /// lock stays held.
        /// </summary>
        void Lock() { System.Threading.Monitor.Enter(objSyncLock); }
        void Unlock() { System.Threading.Monitor.Exit(objSyncLock); }

        void LockAll() { System.Threading.Monitor.Enter(coreWideSyncLock); }
        void UnlockAll() { System.Threading.Monitor.Exit(coreWideSyncLock); }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization after an explicit dispose, so cleanup does not run again
            // from a finalizer.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Takes a monitor in its constructor and releases it in Dispose, so a using block releases the
    /// lock even on return or exception. Dispose it exactly once, on the thread that created it; a
    /// second Exit throws SynchronizationLockException. A null lock object makes Monitor.Enter
    /// throw ArgumentNullException.
    /// </summary>
    public class ObjectLock : IDisposable
    {
        object lockedObject = null;

        public ObjectLock(object lockObject)
        {
            lockedObject = lockObject;
            System.Threading.Monitor.Enter(lockedObject);
        }

        private void UnlockObj()
        {
            System.Threading.Monitor.Exit(lockedObject);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                System.Threading.Monitor.Exit(lockedObject);
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
