/*
 * Lists the USB devices that UsbFpgaCore enumerates and lets the user rename one device's EEPROM
 * ID or load an FPGA file onto it. A refresh, run on Load and by the refresh button, rebuilds one
 * list row per device index. Each row holds the index, vendor ID, product ID, type name, EEPROM ID
 * and revision. The change-ID and FPGA handlers read the device index back from the selected row's
 * first column. Each handler then opens its own UsbFpgaCore on that index and closes it when done,
 * so no device handle outlives a single click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Text;

using VeltaDex.USB;

namespace VeltaDex.GUIControls
{
    public partial class CypressEZUsbDeviceList : UserControl
    {
        #region --> Constants
        /// <summary>
        /// The only vendor ID for which GetTypeByVidPid looks up the product ID in types.
        /// </summary>
        const int VENDOR_ID = 0x0FBB;
        const UInt16 EEPROM_ID_ADDRESS = 0x20;
        /// <summary>
        /// Sets both the size of the buffer written to the EEPROM and the cap on how many typed
        /// bytes are copied into it.
        /// </summary>
        const UInt16 EEPROM_ID_LENGTH = 0x10;

        /// <summary>
        /// Maps a product ID to a type name; it is only read when the vendor ID equals VENDOR_ID.
        /// </summary>
        private Dictionary<int,string> types;
        #endregion

        #region --> Constructor
        public CypressEZUsbDeviceList()
        {
            InitializeComponent();
            // types has to be filled before the Load event triggers the first refresh, because
            // that refresh calls GetTypeByVidPid.
            InitTypes();
        }

        private void InitTypes()
        {
            types = new Dictionary<int, string>(16);
            types.Add(0x3210, "IsiMHexU");
            types.Add(0x3211, "IsiMHex");
            types.Add(0x3212, "IrisCarriageU");
            types.Add(0x3213, "IrisCarriage");
            types.Add(0x3214, "FpgaTesterU");
            types.Add(0x3215, "FpgaTester");
            types.Add(0x3216, "XaarPrintheadU");
            types.Add(0x3217, "XaarPrinthead");
            types.Add(0x3218, "MilanoCarrigeU");
            types.Add(0x3219, "MilanoCarrige");
            types.Add(0x3220, "TTecCarrigeU");
            types.Add(0x3221, "TTecCarrige");
            types.Add(0x3222, "FpgaTesterU_Spartan3A");
            types.Add(0x3223, "FpgaTester_Spartan3A");
            types.Add(0x3224, "TTecCarrigeU_Spartan3A");
            types.Add(0x3225, "TTecCarrige_Spartan3A");
            
        }
        #endregion

        #region --> Event Handlers
        /// <summary>
        /// The list is cleared first, so each run reflects only the current enumeration, and row i
        /// always carries device index i.
        /// </summary>
        private void refreshDevicesButton_Click(object sender, EventArgs e)
        {
            idListview.Items.Clear();

            UsbFpgaCore usbCore = new UsbFpgaCore();

            int deviceCount = usbCore.GetDeviceCount();

            string id;
            string type;

            int devicePID;
            int deviceVID;
            string revision;

            for (int i = 0; i < deviceCount; i++)
            {
                if (usbCore.Open(i))
                {
                    deviceVID = (int)usbCore.GetVendorID();
                    devicePID = (int)usbCore.GetProductID();
                    type = GetTypeByVidPid(deviceVID, devicePID);
                    // The EEPROM ID is only read from devices whose vendor and product IDs map to
                    // a known type; other devices show an empty ID.
                    if (type != "UNKNOWN")
                    {
                        id = usbCore.GetEepromID();
                    }
                    else
                        id = "";

                    revision = usbCore.GetRevision();

                    usbCore.Close();
                }
                else
                {
                    // A device that fails to open keeps its row; -1 formats through "{0:x}" as
                    // 0xffffffff in both ID columns.
                    devicePID = -1;
                    deviceVID = -1;
                    type = "";
                    revision = "";
                    id = "";
                }

                // The column order must match the designer's headers, because the handlers parse
                // SubItems[0] as the device index and overwrite SubItems[4] with the new ID.
                idListview.Items.Add(new ListViewItem
                    (new String[] {i.ToString(),String.Format("0x{0:x}",deviceVID),String.Format("0x{0:x}",devicePID),type,id,revision}));
            }

        }

        /// <summary>
        /// For example, vendor 0x0FBB with product 0x3215 gives "FpgaTester". Any other vendor
        /// short-circuits the lookup and keeps "UNKNOWN". A failed lookup leaves TryGetValue's null
        /// in retval, so "UNKNOWN" is assigned again.
        /// </summary>
        private string GetTypeByVidPid(int vendorid, int productid)
        {
            string retval = "UNKNOWN";

            if(vendorid == VENDOR_ID && !types.TryGetValue(productid,out retval))
                retval = "UNKNOWN";

            return retval;

        }

        private void changeEepromidButton_Click(object sender, EventArgs e)
        {
            if (idListview.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (nameTextbox.Text.Length == 0)
            {
                MessageBox.Show("Please type in the new eeprom id!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The index comes from the row's first column as the last refresh wrote it, not from
            // the row's position in the list.
            int index = Convert.ToInt32(idListview.Items[idListview.SelectedIndices[0]].SubItems[0].Text);

            UsbFpgaCore core = new UsbFpgaCore();

            if (core.Open(index))
            {
                // The buffer starts zeroed, so an ID shorter than 16 bytes is padded with zeros.
                // For example, "ABC" becomes 3 ASCII bytes followed by 13 zero bytes, and a
                // 20-character ID keeps only its first 16 bytes.
                byte[] data = new byte[EEPROM_ID_LENGTH];
                byte[] typedBytes = System.Text.Encoding.ASCII.GetBytes(nameTextbox.Text);
                int length = typedBytes.Length;
                if (length > EEPROM_ID_LENGTH)
                    length = EEPROM_ID_LENGTH;
                Array.Copy(typedBytes, data, length);
                // The whole 16-byte buffer is always written at address 0x20, whatever length the
                // user typed.
                bool ret = core.WriteEeprom(data, EEPROM_ID_LENGTH, EEPROM_ID_ADDRESS);
                if (ret == false)
                {
                    MessageBox.Show("Failed to write new id to EEPROM!", "Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // The row shows the ID read back from the device, as a refresh would.
                    idListview.Items[idListview.SelectedIndices[0]].SubItems[4].Text = core.GetEepromID();
                }

                // The device is closed whether the write succeeded or failed.
                core.Close();
            }
            else
                MessageBox.Show("Oops, failed to open device by index " + index, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void fpgaLoadButton_Click(object sender, EventArgs e)
        {
            if (idListview.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select a device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (fpgaPathTextbox.Text.Length == 0)
            {
                MessageBox.Show("Please select the fpga file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            int index = Convert.ToInt32(idListview.Items[idListview.SelectedIndices[0]].SubItems[0].Text);

            UsbFpgaCore core = new UsbFpgaCore();

            if (core.Open(index))
            {
                // The path is passed exactly as typed; this handler does not check the file before
                // calling LoadFPGA.
                if (!core.LoadFPGA(fpgaPathTextbox.Text))
                {
                    MessageBox.Show("failed to load - " + fpgaPathTextbox.Text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(fpgaPathTextbox.Text + " loaded successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                core.Close();
            }
            else
                MessageBox.Show("Oops, failed to open device by index " + index, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void browseFpgaFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select a fpga file ...";
            // The dialog only offers .bin files, but the path textbox can still be edited by hand.
            ofd.Filter = "Fpga File(*.bin)|*.bin";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                fpgaPathTextbox.Text = ofd.FileName;
            }
        }
        #endregion
    }
}
