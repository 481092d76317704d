using System;
using System.IO;

namespace VeltaDex.USB
{
    /// <summary>
    /// An EZ-USB board that carries an FPGA: loading its configuration file and setting its
    /// registers.
    /// </summary>
    public class UsbFpgaCore : MUSBCore
    {
        /// <summary>
        /// Request 0xB0 carries the next piece of the configuration file (value 1 on the first piece
        /// starts a new load), 0xB1 reads the FPGA's done flag, 0xB2 writes register value to
        /// register index, 0xB3 reads register value.
        /// </summary>
        const byte FPGA_LOAD_DATA = 0xB0;
        const byte FPGA_LOAD_DONE = 0xB1;
        const byte FPGA_REGISTER = 0xB2;
        const byte FPGA_REGISTER_READ = 0xB3;

        /// <summary>
        /// Sends the .bin file to the FPGA; false when the file can't be read or the FPGA does not
        /// report done.
        /// </summary>
        public bool LoadFPGA(string fileName)
        {
            byte[] bitstream;
            try
            {
                bitstream = File.ReadAllBytes(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            int packetSize = MaxPacketSize > 0 ? MaxPacketSize : 64;
            for (int offset = 0; offset < bitstream.Length; offset += packetSize)
            {
                byte[] packet = new byte[Math.Min(packetSize, bitstream.Length - offset)];
                Array.Copy(bitstream, offset, packet, 0, packet.Length);
                if (!SendControlCodeWrite(packet, FPGA_LOAD_DATA, (UInt16)(offset == 0 ? 1 : 0), 0))
                    return false;
            }

            byte done = 0;
            return SendControlCode(ref done, FPGA_LOAD_DONE, 0) && done != 0;
        }

        public bool LoadFpgaRegister(byte register, byte value)
        {
            return SendControlCodeWrite(new byte[0], FPGA_REGISTER, register, value);
        }

        public bool ReadFpgaRegister(byte register, ref byte value)
        {
            return SendControlCode(ref value, FPGA_REGISTER_READ, register, 0);
        }
    }
}
