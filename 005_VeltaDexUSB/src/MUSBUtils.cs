using System;

namespace VeltaDex.USB
{
    /// <summary>
    /// Values shared by the USB wrappers.
    /// </summary>
    public static class MUSBUtils
    {
        /// <summary>
        /// The handle value of a device that is not open.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Managed result of a device call: the driver's status codes fold into these three.
        /// </summary>
        public enum DeviceReturn
        {
            SUCCESS,
            OPERATION_ERROR,
            DEVICE_NOT_CONNECTED
        }
    }
}
