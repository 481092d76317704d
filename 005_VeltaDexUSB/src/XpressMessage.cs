using System.Runtime.InteropServices;

namespace VeltaDex.USB
{
    /// <summary>
    /// Header of every USBXpress board message: the op-code byte, then the padded length of the
    /// message on the wire. Derived messages add their payload after it, packed, and are marshalled
    /// whole; the header has no member named OpCode, because each board names its op-code enum so.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class XpressMessage
    {
        internal byte opCode;
        internal byte size;

        public XpressMessage(byte opCode, byte size)
        {
            this.opCode = opCode;
            this.size = size;
        }
    }
}
