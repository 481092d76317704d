using System;
using System.Windows.Forms;

using VeltaDex.USB;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// Lists the USBXpress boards present, as CypressEZUsbDeviceList does for the Ez-USB boards.
    /// </summary>
    public partial class USBXpressDeviceList : UserControl
    {
        #region --> Constructor
        public USBXpressDeviceList()
        {
            InitializeComponent();
        }
        #endregion

        #region --> Event Handlers
        /// <summary>
        /// Also wired to Load. Each board is opened only while its row is read, so the boards stay
        /// free for the programs that use them.
        /// </summary>
        private void refreshDevicesButton_Click(object sender, EventArgs e)
        {
            deviceListview.Items.Clear();

            int index = 0;
            foreach (string serial in MUSBExpressDevice.GetSerialNumbers())
            {
                MUSBExpressDevice device = MUSBExpressDevice.GetDevice(serial);
                if (device == null)
                {
                    // A board that is open elsewhere still gets a row.
                    deviceListview.Items.Add(new ListViewItem(new String[] { index.ToString(), serial, "", "", "", "", "" }));
                }
                else
                {
                    deviceListview.Items.Add(new ListViewItem(new String[] { index.ToString(), device.GetRandomID(), device.GetDeviceID(),
                        device.GetBootloaderFWVersion(), device.GetAppFWVersion(), device.GetLibFWVersion(),
                        device.IsAppRunning() ? "Application" : "Bootloader" }));
                    device.Dispose();
                }
                index++;
            }
        }
        #endregion
    }
}
