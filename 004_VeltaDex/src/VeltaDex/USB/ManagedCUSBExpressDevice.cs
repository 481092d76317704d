using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading;
namespace VeltaDex.USB
{
	/// <summary>
	/// Used as a managed wrapper to a usb express device
	/// </summary>
	public class ManagedCUSBExpressDevice : IDisposable
	{
		//this is just to lock the access to find first
		static object objSyncLock = new object();
		uint numDevices;
		//for all windows functions except for SetTimeouts, 0=success, non-zero=failure
		int status;

		unsafe void* device;

		/// <summary>
		/// Starts at -1 to mean no device index has been chosen.
		/// </summary>
		int deviceNum;

		string deviceName;
		string deviceDesc;

		[DllImport("SiUSBXp.dll")]
		private static extern unsafe int SI_Close(void* handle);

		[DllImport("SiUSBXp.dll")]
		private static extern unsafe int SI_FlushBuffers(void* handle, byte flushTransmit, byte flushReceive);

		[DllImport("SiUSBXp.dll")]
		private static extern unsafe int SI_DeviceIOControl(void* handle,
			uint ioControlCode,
			void* inBuffer, uint bytesToRead,
			void* outBuffer, uint bytesToWrite,
			uint* bytesSucceeded);

		/// <summary>
		/// Takes no handle, so the timeouts apply to every device opened through this library, not
		/// just this one.
		/// </summary>
		[DllImport("SiUSBXp.dll")]
		private static extern int SI_SetTimeouts(uint readTimeout, uint writeTimeout);

		/// <summary>
		/// Constructs a device object
		/// </summary>
		/// <param name="deviceIDString">id of the device to use</param>
		public unsafe ManagedCUSBExpressDevice(string deviceIDString)
		{
			// A handle of -1 means no device is open yet, so calls made before opening use this
			// value.
			device = (void*)(-1);
			deviceName = deviceIDString;
			deviceNum = -1;
		}
		/// <summary>
		/// Internally used to close the device driver
		/// </summary>
		private unsafe void CloseDevice()
		{
			// The handle is not reset to -1 afterwards, so later calls still use the closed
			// handle.
			SI_Close(device);
		}
		/// <summary>
		/// Used to ensure that all pending operations are complete of it 
		/// waits for the current operation to complete with a timeout
		/// </summary>
		/// <returns></returns>
		public unsafe int FlushBuffers()
		{
			// Passing 1 for both arguments flushes the transmit and receive buffers together.
			return SI_FlushBuffers(device, 1, 1);
		}

		/// <summary>
		/// Returns description of the device
		/// </summary>
		public string GetDeviceDescription()
		{
			return deviceDesc;
		}

		/// <summary>
		/// Returns name assigned to the device by the programmer
		/// </summary>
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
		public unsafe int DeviceIOControl(uint IOControlCode,
			void* InBuffer, uint BytesToRead,
			void* OutBuffer, uint BytesToWrite,
			uint* BytesSucceeded)
		{
			// The return code is passed through unchanged; zero means success and non-zero means
			// failure.
			return SI_DeviceIOControl(device,
				IOControlCode,
				InBuffer, BytesToRead,
				OutBuffer, BytesToWrite,
				BytesSucceeded);

		}

		/// <summary>
		/// Used to set the device time outs
		/// </summary>
		/// <param name="ReadTimeout">Read Timeout</param>
		/// <param name="WriteTimeout">Write Timeout</param>
		/// <returns></returns>
		public int SetTimeout(uint ReadTimeout, uint WriteTimeout)
		{
			return SI_SetTimeouts(ReadTimeout, WriteTimeout);
		}

		/// <summary>
		/// Used to enable/disable the devices
		/// </summary>
		/// <param name="sn">The serial number of the device</param>
		/// <param name="enable">true if to enable, false to disable</param>
		/// <returns></returns>
		public static bool EnableDevice(string sn, bool enable)
		{
			// Static, so it works by serial number and needs no open handle on this instance.
			return MUSBExpressDevice.EnableDevice(sn, enable);
		}

		#region IDisposable Members
		/// <summary>
		/// implementation of the dispose pattern
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) //if user is disposing. additional cleanup code can go here
			{
				// Only runs on an explicit Dispose; with the finalizer suppressed, an object never
				// disposed never has its device closed.
				SI_Close(device);
			}
		}
		public void Dispose()
		{
			Dispose(true);
			//it doesn't need to call finalize
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
