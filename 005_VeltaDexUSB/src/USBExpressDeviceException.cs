using System;

namespace VeltaDex.USB
{
    /// <summary>
    /// Thrown when a USBXpress board is absent or does not answer.
    /// </summary>
    public class USBExpressDeviceException : Exception
    {
        public USBExpressDeviceException(string message) : base(message) { }
    }
}
