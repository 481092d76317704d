/*
 * Checks the transport rules the boards depend on, through a one-field message and a minimal
 * device subclass. An unknown name prefix makes Init throw, and a disabled board gives null
 * replies until it is enabled, disposed and initialised again. A failed vendor/product lookup
 * resets the ids, and eeprom ids are capped at sixteen bytes.
 */
using System.Runtime.InteropServices;
using VeltaDex.USB;
using Xunit;

namespace Tests.USB
{
    /// <summary>
    /// The rules the boards rest on: the USBXpress transport and the Ez-USB core.
    /// </summary>
    public class TransportTests
    {
        /// <summary>
        /// Sequential layout with Pack = 1 places Value with no padding before it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        class ValueMessage : XpressMessage
        {
            public int Value;
            public ValueMessage() : base(0x30, 64) { }
        }

        class Board : XpressTransportDevice
        {
            public int? Exchange(int value)
            {
                // The simulated board sends the value back, so 1234 in gives 1234 out; a missing
                // reply becomes null.
                var reply = (ValueMessage)SendReceiveMessage(new ValueMessage { Value = value }, typeof(ValueMessage));
                return reply == null ? (int?)null : reply.Value;
            }
        }

        [Fact]
        public void InitThrowsWhenNoBoardHasThePrefix()
        {
            Assert.Throws<USBExpressDeviceException>(() => new Board().Init("no_such_board_"));
        }

        [Fact]
        public void AbsentBoardGivesNullRepliesUntilEnabledAgain()
        {
            var board = new Board();
            board.Init("irismotion_");
            Assert.Equal(1234, board.Exchange(1234));

            XpressTransportDevice.DisableDevice("irismotion_");
            Assert.Null(board.Exchange(5));
            // No longer alive: nothing is sent, and the empty reply fails the op-code check.
            Assert.Null(board.Exchange(6));

            XpressTransportDevice.EnableDevice("irismotion_");
            // Enabling alone is not enough: the board is disposed and initialised again before an
            // exchange succeeds.
            board.Dispose();
            board.Init("irismotion_");
            Assert.Equal(7, board.Exchange(7));
            board.Dispose();
        }

        [Fact]
        public void InitFindsBoardsByVendorAndProduct()
        {
            var core = new MUSBCore();
            Assert.True(core.Init(0x0FBB, 0x3214));
            Assert.Equal(0x3214u, core.GetProductID());
            Assert.Equal("FPGA-0002", core.GetSerialNumber());
            Assert.False(core.Init(0x0FBB, 0x9999));
            // A failed Init leaves the vendor id at 0, not the one found by the earlier successful
            // Init.
            Assert.Equal(0u, core.GetVendorID());
        }

        [Fact]
        public void SetEepromIdTruncatesToSixteenAndKeepsTheBytesAfterAShortOne()
        {
            var core = new UsbFpgaCore();
            Assert.True(core.Open(2));
            Assert.True(core.SetEepromID("ABCDEFGHIJKLMNOPQRS"));
            Assert.Equal("ABCDEFGHIJKLMNOP", core.GetEepromID());
            // A short id overwrites only its own bytes, so the remaining fourteen of the earlier
            // id stay.
            core.SetEepromID("XY");
            Assert.Equal("XYCDEFGHIJKLMNOP", core.GetEepromID());
            core.Close();
        }
    }
}
