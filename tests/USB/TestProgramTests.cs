/*
 * Drives the Test program's main form through its two tabs against the simulated boards, clicking
 * buttons and checking list rows and captured message texts. xUnit builds a new instance, and so a
 * new shown form, for each test, and disposes it afterwards. The eeprom test also opens a core
 * directly to check what the board actually stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.USB
{
    /// <summary>
    /// The Test program's window, on the simulated boards of stubs/.
    /// </summary>
    public class TestProgramTests : IDisposable
    {
        readonly Test.Form1 form = new Test.Form1();

        public TestProgramTests()
        {
            // Show raises the form's Load event, and DoEvents then runs the window messages that
            // showing queued, before any test reads a control.
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        ListView ShowEzUsbTab()
        {
            // Index 1 is the second tab, Ez-USB as OpensWithBothTabs checks; DoEvents lets the
            // selection change be handled before the list is returned.
            Dialogs.Find<TabControl>(form, "tabControl1").SelectedIndex = 1;
            Application.DoEvents();
            return Dialogs.Find<ListView>(form, "idListview");
        }

        static string[] Row(ListView list, int index)
        {
            // Trailing NULs are trimmed because an id read back from a board can be padded with
            // '\0' to sixteen characters, so "AB" plus fourteen NULs compares as "AB".
            return list.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text.TrimEnd('\0')).ToArray();
        }

        [Fact]
        public void OpensWithBothTabs()
        {
            var pages = Dialogs.Find<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text);
            Assert.Equal(new[] { "USBXpress", "Ez-USB" }, pages);
        }

        [Fact]
        public void UsbXpressTabListsTheBoards()
        {
            ListView list = Dialogs.Find<ListView>(form, "deviceListview");
            Assert.Equal(new[] { "irismotion_0001", "ttec1000_ink_0001", "pump_vac_0001", "bulk_ink_0001", "pump001_pmp1", "pump001_pmp2" },
                list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            Assert.Equal(new[] { "0", "irismotion_0001", "Motion I/O board", "1.2", "2.0", "3.1", "Application" }, Row(list, 0));
        }

        [Fact]
        public void EzUsbRefreshShowsEachBoardAndUnknownType()
        {
            ListView list = ShowEzUsbTab();
            Assert.Equal(3, list.Items.Count);
            Assert.Equal(new[] { "0", "0xfbb", "0x3225", "TTecCarrige_Spartan3A", "T660 CARRIAGE", "1.4.300" }, Row(list, 0));
            Assert.Equal(new[] { "2", "0xfbb", "0x3301", "UNKNOWN", "", "0.1.1" }, Row(list, 2));
        }

        [Fact]
        public void ChangeEepromIdShowsInRowAndReadsBackPaddedAndTruncated()
        {
            ListView list = ShowEzUsbTab();
            TextBox name = Dialogs.Find<TextBox>(form, "nameTextbox");
            Button change = Dialogs.Find<Button>(form, "changeEepromIDButton");

            list.Items[1].Selected = true;
            name.Text = "TESTER-0123456789AB";
            // Nineteen characters are typed, but the row shows only the first sixteen, "TESTER-"
            // plus "012345678", and no message is captured on success.
            Assert.Empty(Dialogs.Capture(change.PerformClick));
            Assert.Equal("TESTER-012345678", list.Items[1].SubItems[4].Text);

            // The refresh button sits inside the device-list user control, so it is looked up
            // within that control.
            Button refresh = Dialogs.Find<Button>(Dialogs.Find<UserControl>(form, "cypressEZUsbDeviceList1"), "refreshDevicesButton");
            refresh.PerformClick();
            Assert.Equal("TESTER-012345678", Row(list, 1)[4]);

            list.Items[1].Selected = true;
            name.Text = "AB";
            change.PerformClick();
            refresh.PerformClick();
            Assert.Equal("AB", Row(list, 1)[4]);
            // Column 0 holds the device index, so core 1 is the board in row 1; a short id set
            // through the window reads back padded with fourteen NULs to sixteen characters.
            var core = new global::VeltaDex.USB.UsbFpgaCore();
            core.Open(1);
            Assert.Equal("AB" + new string('\0', 14), core.GetEepromID());
            core.Close();
        }

        [Fact]
        public void ChangeEepromIdNeedsARowAndAnId()
        {
            ListView list = ShowEzUsbTab();
            Button change = Dialogs.Find<Button>(form, "changeEepromIDButton");
            Dialogs.Find<TextBox>(form, "nameTextbox").Text = "X";
            // The id text is set but no row is selected, so the selection check answers first; the
            // empty-id message comes only once a row is selected.
            Assert.Equal(new[] { "Please select a device!" }, Dialogs.Capture(change.PerformClick));

            list.Items[0].Selected = true;
            Dialogs.Find<TextBox>(form, "nameTextbox").Text = "";
            Assert.Equal(new[] { "Please type in the new eeprom id!" }, Dialogs.Capture(change.PerformClick));
        }

        [Fact]
        public void LoadFpgaReportsSuccessAndUnreadableFile()
        {
            ListView list = ShowEzUsbTab();
            TextBox path = Dialogs.Find<TextBox>(form, "fpgaPathTextbox");
            Button load = Dialogs.Find<Button>(form, "fpgaLoadButton");
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1000]);

            list.Items[0].Selected = true;
            path.Text = file;
            Assert.Equal(new[] { file + " loaded successfully!" }, Dialogs.Capture(load.PerformClick));

            File.Delete(file);
            // The row stays selected and the path is unchanged, so only the deleted file makes
            // this second load fail.
            Assert.Equal(new[] { "failed to load - " + file }, Dialogs.Capture(load.PerformClick));
        }
    }
}
