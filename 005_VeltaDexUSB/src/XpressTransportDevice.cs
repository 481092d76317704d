using System;
using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// A USBXpress board that answers each fixed-size request with one reply of the same op-code.
    /// </summary>
    public class XpressTransportDevice : IDisposable
    {
        private ManagedXpressDevice device;

        public XpressTransportDevice() { }

        /// <summary>
        /// Opens the board whose serial number starts with deviceName; throws when it is absent.
        /// </summary>
        public void Init(string deviceName)
        {
            device = ManagedXpressDevice.GetDevice(deviceName);
            if (device == null)
                throw new USBExpressDeviceException("No USBXpress device " + deviceName + "* found");
        }

        /// <summary>
        /// The application firmware version, "high.low".
        /// </summary>
        public string FirmwareVersion
        {
            get { return device.AppFWVersion; }
        }

        /// <summary>
        /// Sends the message padded to its size and returns the reply as responseType; null when the
        /// exchange fails or the reply carries another op-code.
        /// </summary>
        protected XpressMessage SendReceiveMessage(XpressMessage message, Type responseType)
        {
            if (device == null)
                return null;

            int length = Math.Max(message.size, Math.Max(Marshal.SizeOf(message), Marshal.SizeOf(responseType)));
            byte[] request = new byte[message.size];
            byte[] reply = new byte[message.size];
            IntPtr buffer = Marshal.AllocHGlobal(length);
            try
            {
                Marshal.Copy(new byte[length], 0, buffer, length);
                Marshal.StructureToPtr(message, buffer, false);
                Marshal.Copy(buffer, request, 0, request.Length);

                if (device.WriteRead(request, reply) != (int)MUSBUtils.DeviceReturn.SUCCESS || reply[0] != message.opCode)
                    return null;

                Marshal.Copy(new byte[length], 0, buffer, length);
                Marshal.Copy(reply, 0, buffer, reply.Length);
                return (XpressMessage)Marshal.PtrToStructure(buffer, responseType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static void EnableDevice(string deviceName)
        {
            MUSBExpressDevice.EnableDevice(deviceName, true);
        }

        public static void DisableDevice(string deviceName)
        {
            MUSBExpressDevice.EnableDevice(deviceName, false);
        }

        public void Dispose()
        {
            if (device != null)
                device.Dispose();
            device = null;
        }
    }
}
