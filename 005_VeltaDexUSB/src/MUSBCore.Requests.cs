/*
 * Sends vendor control transfers and bulk writes to the device. Each call to unman is made inside
 * objSyncLock, so calls from several threads never interleave on the device. The byte-value
 * overloads pass index 0 to the UInt16 forms, which make the transfer. A true first argument to
 * ControlTransfer is the reading direction and false is the writing direction, as the EEPROM pair
 * shows.
 */
using System;

namespace VeltaDex.USB
{
    /// <summary>
    /// Vendor requests on endpoint 0, and the EEPROM behind request 0xA2.
    /// </summary>
    public partial class MUSBCore
    {
        const byte EEPROM_REQUEST = 0xA2;

        /// <summary>
        /// status is set from the one-byte buffer whether or not the transfer succeeded, so it
        /// reads 0 when nothing was written into it.
        /// </summary>
        public virtual bool SendControlCodeEx(ref byte status, byte reqCode, UInt16 value, UInt16 index, ref int bytesTransferred)
        {
            byte[] buffer = new byte[1];
            bool ok = SendControlCodeEx(buffer, reqCode, value, index, ref bytesTransferred);
            status = buffer[0];
            return ok;
        }

        public virtual bool SendControlCodeEx(byte[] buffer, byte reqCode, UInt16 value, UInt16 index, ref int bytesTransferred)
        {
            lock (objSyncLock)
            {
                // The transfer length is always the whole buffer.
                return unman.ControlTransfer(true, reqCode, value, index, buffer, buffer.Length, ref bytesTransferred);
            }
        }

        /// <summary>
        /// The byte value widens to UInt16, and index is 0.
        /// </summary>
        public virtual bool SendControlCodeEx(ref byte status, byte reqCode, byte value, ref int bytesTransferred)
        {
            return SendControlCodeEx(ref status, reqCode, value, 0, ref bytesTransferred);
        }

        public virtual bool SendControlCodeEx(byte[] buffer, byte reqCode, byte value, ref int bytesTransferred)
        {
            return SendControlCodeEx(buffer, reqCode, value, 0, ref bytesTransferred);
        }

        public virtual bool SendControlCodeWriteEx(byte[] buffer, byte reqCode, UInt16 value, UInt16 index, ref int bytesTransferred)
        {
            lock (objSyncLock)
            {
                return unman.ControlTransfer(false, reqCode, value, index, buffer, buffer.Length, ref bytesTransferred);
            }
        }

        public virtual bool SendControlCodeWriteEx(byte[] buffer, byte reqCode, byte value, ref int bytesTransferred)
        {
            return SendControlCodeWriteEx(buffer, reqCode, value, 0, ref bytesTransferred);
        }

        /// <summary>
        /// Reads length bytes of the EEPROM from address into buffer.
        /// </summary>
        public bool ReadEeprom(byte[] buffer, UInt16 length, UInt16 address)
        {
            int read = 0;
            lock (objSyncLock)
            {
                // Only length bytes are requested, which may be fewer than buffer.Length; a short
                // read returns false even though part of the buffer may already be filled.
                return unman.ControlTransfer(true, EEPROM_REQUEST, address, 0, buffer, length, ref read) && read == length;
            }
        }

        /// <summary>
        /// Writes the first length bytes of buffer to the EEPROM at address.
        /// </summary>
        public bool WriteEeprom(byte[] buffer, UInt16 length, UInt16 address)
        {
            int written = 0;
            lock (objSyncLock)
            {
                // Succeeds only when exactly length bytes were accepted, and the bytes after
                // length in buffer are not sent.
                return unman.ControlTransfer(false, EEPROM_REQUEST, address, 0, buffer, length, ref written) && written == length;
            }
        }

        /// <summary>
        /// Sends the whole of buffer out through an OUT endpoint.
        /// </summary>
        public bool WriteEndpoint(int endpoint, byte[] buffer)
        {
            int length = buffer.Length;
            lock (objSyncLock)
            {
                // XferData updates length to the number of bytes sent; anything less than the
                // whole buffer returns false.
                return unman.GetEndpoint((byte)endpoint).XferData(buffer, ref length) && length == buffer.Length;
            }
        }

        /// <summary>
        /// Close runs only when disposing is true, so the finalizer path leaves the device
        /// untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }
}
