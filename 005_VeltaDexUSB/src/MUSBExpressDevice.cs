using System;
using System.Collections.Generic;

namespace VeltaDex.USB
{
    /// <summary>
    /// giving the Management view of a MUSBExpress device.
    /// </summary>
    public partial class MUSBExpressDevice : IDisposable
    {
        /// <summary>
        /// Used to build a lookup device dictionary. The key for the dictionary is the hardware serial number.
        /// Shared across all instances, so access to it has to be synchronized by its users.
        /// </summary>
        private static Dictionary<string, MUSBExpressDevice> deviceLookup = new Dictionary<string, MUSBExpressDevice>();

        //used for accessing one device at a time.
        object selfLock = null;
        string deviceID = null;
        IntPtr deviceHandle;
        bool appMode = false;
        /// <summary>
        /// Default timeout is 1000, and the constructor resets it to the same value.
        /// </summary>
        int timeout = 1000;

        #region deviceManagement
        /// <summary>
        /// bootloader firmware major version number
        /// </summary>
        byte di_BL_FW_ver_high;
        /// <summary>
        /// bootloader firmware minor version number
        /// </summary>
        byte di_BL_FW_ver_low;
        /// <summary>
        /// usb library major version
        /// </summary>
        byte di_USBX_FWLib_ver_high;
        /// <summary>
        /// usb library minor version
        /// </summary>
        byte di_USBX_FWLib_ver_low;
        byte di_App_FW_ver_high;
        byte di_App_FW_ver_low;
        /// <summary>
        /// Returned by GetRandomID as the device serial number.
        /// </summary>
        string di_randomID = null;
        UInt32 di_signature;
        byte di_devCode;
        #endregion

        /// <summary>
        /// Returns usb id of the device>
        /// </summary>
        /// <returns></returns>
        public string GetDeviceID()
        {
            return deviceID;
        }

        /// <summary>
        /// Formats as "high.low", for example 1 and 5 give "1.5".
        /// </summary>
        public string GetBootloaderFWVersion()
        {
            return string.Format("{0}.{1}", di_BL_FW_ver_high, di_BL_FW_ver_low);
        }

        /// <summary>
        /// Returns usb application FW version of the device
        /// </summary>
        /// <returns></returns>
        public string GetAppFWVersion()
        {
            return string.Format("{0}.{1}", di_App_FW_ver_high, di_App_FW_ver_low);
        }

        /// <summary>
        /// Returns usb library version of the device
        /// </summary>
        /// <returns></returns>
        public string GetLibFWVersion()
        {
            return string.Format("{0}.{1}", di_USBX_FWLib_ver_high, di_USBX_FWLib_ver_low);
        }

        /// <summary>
        /// Used to obtain the serial number of the device
        /// </summary>
        /// <returns></returns>
        public string GetRandomID()
        {
            return di_randomID;
        }

        /// <summary>
        /// True only when the device is running its application firmware.
        /// </summary>
        public bool IsAppRunning()
        {
            return appMode;
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Checks the handle under selfLock, so it cannot observe a handle that is only partly
        /// updated.
        /// </summary>
        public bool IsValid
        {
            get
            {
                using (ObjectLock l = new ObjectLock(selfLock))
                {
                    return (deviceHandle != MUSBUtils.INVALID_HANDLE_VALUE);
                }
            }
        }

        /// <summary>
        /// Private constructor, so instances are only created inside the class.
        /// </summary>
        private MUSBExpressDevice()
        {
            // Starts with an invalid handle, so IsValid is false until a device is opened.
            deviceHandle = MUSBUtils.INVALID_HANDLE_VALUE;
            deviceID = null;
            selfLock = new object();
            appMode = false;
            timeout = 1000;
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
