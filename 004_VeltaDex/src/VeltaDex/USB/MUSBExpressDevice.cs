using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace VeltaDex.USB
{
		/// <summary>
	/// giving the Management view of a MUSBExpress device.
	/// </summary>
	public partial class MUSBExpressDevice : IDisposable
	{
		
//used to build a lookup device dictionary. The 
		/// Key for the dictionary is the hardware serial number
		static Dictionary<string, MUSBExpressDevice> deviceLookup = new Dictionary<string, MUSBExpressDevice>();
		//used for accessing one device at a time.
		private object selfLock;

		/// <summary>
		/// Stays null until a device is assigned; GetDeviceID returns null before then.
		/// </summary>
		private string deviceID;
		private unsafe void* deviceHandle;
		private bool appMode;
		private int timeout;

		#region deviceManagement
		/// <summary>
		/// bootloader firmware major version number
		/// </summary>
		private byte di_BL_FW_ver_high;
		/// <summary>
		/// bootloader firmware minor version number
		/// </summary>
		private byte di_BL_FW_ver_low;
		/// <summary>
		/// usb library major version
		/// </summary>
		private byte di_USBX_FWLib_ver_high;
		/// <summary>
		/// usb library minor version
		/// </summary>
		private byte di_USBX_FWLib_ver_low;
		private byte di_App_FW_ver_high;
		private byte di_App_FW_ver_low;
		/// <summary>
		/// Returned by GetRandomID as the device serial number.
		/// </summary>
		private string di_randomID;
		private UInt32 di_signature;
		private byte di_devCode;
		#endregion


		/// <summary>
		/// Returns usb id of the device>
		/// </summary>
		/// <returns></returns>
		public string GetDeviceID()
		{
			return deviceID;
		}
#region get Versions
		/// <summary>
		/// Returns Bootloader FW version of the device
		/// </summary>
		/// <returns></returns>
		public string GetBootloaderFWVersion()
		{
			// Formatted as major.minor, so major 1 and minor 5 give "1.5".
			return String.Format("{0}.{1}", di_BL_FW_ver_high, di_BL_FW_ver_low);
		}

		/// <summary>
		/// Returns usb application FW version of the device
		/// </summary>
		/// <returns></returns>
		public string GetAppFWVersion()
		{
			return String.Format("{0}.{1}", di_App_FW_ver_high, di_App_FW_ver_low);
		}
		/// <summary>
		/// Returns usb library version of the device
		/// </summary>
		/// <returns></returns>
		public string GetLibFWVersion()
		{
			return String.Format("{0}.{1}", di_USBX_FWLib_ver_high, di_USBX_FWLib_ver_low);
		}
#endregion

		/// <summary>
		/// Used to obtain the serial number of the device
		/// </summary>
		/// <returns></returns>
		public string GetRandomID()
		{
			return di_randomID;
		}

		/// <summary>
		/// Indicates if the application firmware is running on the device or
		/// if the device is executing in bootloader mode
		/// </summary>
		/// <returns>
		/// true if the device is running the application firmware.
		/// false if the device is executing in bootloader mode
		/// </returns>
		public bool IsAppRunning()
		{
			return appMode;
		}

		/// <summary>
		/// Used to set the operation timeout. Set to zero for no timeout
		/// </summary>
		public int Timeout
		{
			set { timeout = value; }
			get { return timeout; }
		}

		/// <summary>
		/// Used to see if the device is valid
		/// </summary>
		public unsafe bool IsValid
		{
			get
			{
				bool bRet;
				using (ObjectLock lck = new ObjectLock(selfLock))
				{
					// Read under selfLock so the check does not race another thread that opens or
					// closes the handle.
					bRet = (int)deviceHandle != -1;
				}
				return bRet;
			}
		}

		private unsafe MUSBExpressDevice()
		{
			// A handle of -1 marks an unopened or closed device; IsValid tests for exactly this
			// value.
			deviceHandle = (void*)(-1);
			deviceID = null;
			selfLock = new object();
			appMode = false;
			// Default operation timeout is 1000; setting Timeout to zero means no timeout.
			timeout = 1000;
		}
		#region IDisposable Members

		public void Dispose()
		{
			// Dispose(bool) is declared in another part of this partial class.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
