/*
 * Drives DMCAPI, DMCArray and DMCVeltevikRegistry against simulated controllers: controller 1
 * takes commands and runs programs, and controller 2 is reached by description or address. Open
 * calls return the instance, so steps chain. The tests check command replies and errors, array
 * download, upload and file round trips, program transfer, registry lookup, and events.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Veltevik;
using Xunit;

namespace Tests.Veltevik
{
    /// <summary>
    /// DMCAPI, DMCArray and DMCVeltevikRegistry on the simulated controllers of stubs/dmc.c.
    /// </summary>
    public class DMCTests
    {
        [Fact]
        public void OpensByNumberAndDescriptionSendsTextAndBinaryCommandsAndCloses()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            Assert.Equal(1, api.Controller);
            // sCmdTrim strips the reply; 5+3 comes back as 8.0000.
            Assert.Equal("8.0000", api.sCmdTrim("MG 5+3"));
            // sarCmd gives one raw reply per semicolon-separated command: the assignment answers
            // empty, and MG keeps its leading space and line end.
            Assert.Equal(new[] { "", " 15.0000\r\n" }, api.sarCmd("speed=5;MG speed*3"));
            // The binary path returns the raw reply, with the colon prompt included.
            Assert.Equal(" 6.0000\r\n:", api.sBinaryCommand(api.byteConvertAsciiCmdToBinary("MG 2*3")));
            Assert.Equal(0, api.ecClose());
            // Closing returns 0 and clears the handle.
            Assert.Equal(0, api.hDmc);

            DMCAPI byDescription = new DMCAPI().apiOpenDesc("T1000 Spare", IntPtr.Zero);
            Assert.Equal(2, byDescription.Controller);
            // The description and the address both resolve to controller 2 through the registry.
            byDescription.apiClose();
            DMCAPI byAddress = new DMCAPI().apiOpenDesc("127.0.0.1", IntPtr.Zero);
            Assert.Equal(2, byAddress.Controller);
            byAddress.apiClose();
        }

        [Fact]
        public void BadCommandThrowsWithTheControllersError()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            DMCException e = Assert.Throws<DMCException>(() => api.sCommand("XYZZY"));
            Assert.Equal((int)DMCErrorCode.DMCError_Command, e.DMCErrorCode);
            Assert.Equal(1, e.DMCController);
            // The exception carries the error code, the controller number and the parameters of
            // the failing call.
            Assert.Contains("sCmd=XYZZY", e.DMCMethodParamInfo);
            // TC1 then reports the controller's text for the last error.
            Assert.Equal("1 Unrecognized command", api.sCmdTrim("TC1"));

            // An unknown description fails at the registry lookup, not at the controller.
            Assert.Equal((int)DMCErrorCode.DMCError_Registry,
                Assert.Throws<DMCException>(() => new DMCAPI().apiOpenDesc("no such controller", IntPtr.Zero)).DMCErrorCode);
            api.apiClose();
        }

        [Fact]
        public void ArrayDownloadsAndUploadsBack()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            DMCArray sent = new DMCArray("POS", 4, api).arControllerAllocate();
            for (int i = 0; i < 4; i++)
                sent.SetValue(i * 1.5f, i);
            sent.arDownloadToController();
            // Element 2 holds 2 × 1.5 = 3.
            Assert.Equal("3.0000", api.sCmdTrim("MG POS[2]"));

            DMCArray received = new DMCArray("POS", 4, api).arUploadFromController();
            Assert.Equal(new[] { 0f, 1.5f, 3f, 4.5f }, new[] { received.GetValue(0), received.GetValue(1), received.GetValue(2), received.GetValue(3) });
            received.arControllerDeallocate();
            // Once the array is freed on the controller, uploading it fails.
            Assert.Throws<DMCException>(() => received.arUploadFromController());
            api.apiClose();
        }

        [Fact]
        public void BadArrayParametersGiveInvalidArrayParms()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            DMCArray ar = new DMCArray("BIG", 20000, api);
            // 20000 elements are rejected both when allocating and when set as the last element.
            Assert.Equal((int)DMCErrorCode.DMCError_InvalidArrayParms, Assert.Throws<DMCException>(() => ar.arControllerAllocate()).DMCErrorCode);
            Assert.Equal((int)DMCErrorCode.DMCError_InvalidArrayParms, Assert.Throws<DMCException>(() => ar.DMCLastElement = 20000).DMCErrorCode);
            api.apiClose();
        }

        [Fact]
        public void ArrayLoadsFromItsSavedFileWithTheSavedLength()
        {
            string file = Path.GetTempFileName();
            // An array with no API can still be saved and loaded from file.
            DMCArray saved = new DMCArray("POS", 4);
            for (int i = 0; i < 4; i++)
                saved.SetValue(i + 0.5f, i);
            // Only the last-element mark is 2; all four values are saved, and a load keeps length
            // 4 with that mark.
            saved.DMCLastElement = 2;
            saved.arSaveToFile(file);
            // Three load paths are checked: file constructor, file plus API, and loading into a
            // 9-element array, which takes the saved length 4.
            foreach (DMCArray loaded in new[] { new DMCArray(file), new DMCArray(file, new DMCAPI()), new DMCArray(9).arLoadFromFile(file) })
            {
                Assert.Equal(new[] { 0.5f, 1.5f, 2.5f, 3.5f, 4 }, new[] { loaded.GetValue(0), loaded.GetValue(1), loaded.GetValue(2), loaded.GetValue(3), loaded.Length });
                Assert.Equal(2, loaded.DMCLastElement);
            }
            File.Delete(file);
        }

        [Fact]
        public void ArrayTextFilesLoadEveryValueAndRoundTripUnderADecimalCommaCulture()
        {
            string file = Path.GetTempFileName();
            // Commas and line breaks both separate values, giving four values in order.
            File.WriteAllText(file, "1, 2\r\n3, 4\r\n");
            DMCArray ar = new DMCArray(file);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 4 }, new[] { ar.GetValue(0), ar.GetValue(1), ar.GetValue(2), ar.GetValue(3), ar.Length });

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting writes decimals with a comma, which would clash with the comma
            // delimiter if saving and loading followed the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Both the comma and the non-comma layouts must round trip.
                foreach (bool bCommaDelim in new[] { true, false })
                {
                    DMCArray saved = new DMCArray(2);
                    saved.SetValue(1.5f, 0);
                    saved.SetValue(-2.25f, 1);
                    saved.arSaveArrayValuesToTextFile(file, bCommaDelim);
                    ar = new DMCArray(file);
                    Assert.Equal(new[] { 1.5f, -2.25f, 2 }, new[] { ar.GetValue(0), ar.GetValue(1), ar.Length });
                }
            }
            finally
            {
                // Restores the culture so later tests on this thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            File.Delete(file);
        }

        [Fact]
        public void ProgramDownloadsFromTextAndFileAndUploadsToFile()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            string file = Path.GetTempFileName();
            api.apiDownloadAppProgram("#START\rn=1\rEN", null).apiUploadAppProgramToFile(file);
            // Lines sent with bare CR come back from upload with CRLF endings.
            Assert.Equal("#START\r\nn=1\r\nEN\r\n", File.ReadAllText(file));

            File.WriteAllText(file, "#MAIN\r\nn=7\r\nEN\r\n");
            api.apiDownloadAppProgramFromFile(file, null).apiCmdDiscard("XQ #MAIN");
            // Gives the started program time to set n before it is read.
            Thread.Sleep(200);
            Assert.Equal("7.0000", api.sCmdTrim("MG n"));
            File.Delete(file);
            // The file was just deleted, so the download fails with the file error.
            Assert.Equal((int)DMCErrorCode.DMCError_File, Assert.Throws<DMCException>(() => api.apiDownloadAppProgramFromFile(file, null)).DMCErrorCode);
            api.apiClose();
        }

        [Fact]
        public void RegistryListsTheControllersAndFindsOneBySerialNumber()
        {
            var registry = new DMCVeltevikRegistry();
            object[] all = registry.GetAllControllersFromRegistry();
            Assert.Equal(2, all.Length);
            var usb = Assert.IsType<DMCVeltevikRegistry.DMCRegUSB>(all[0]);
            Assert.Equal(40123, usb.SerialNumber);
            Assert.Equal("T1000 Motion", usb.Description);
            Assert.Equal("127.0.0.1", Assert.IsType<DMCVeltevikRegistry.DMCRegEthernet>(all[1]).IPv4Address);
            Assert.True(((DMCVeltevikRegistry.DMCRegEthernet)all[1]).OpenMulticastHandle);

            int index = -1;
            // Serial 40124 belongs to the Ethernet entry; the index is 1-based, matching
            // controller 2.
            Assert.Same(typeof(DMCVeltevikRegistry.DMCRegEthernet), registry.GetControllerFromRegistry(40124, ref index).GetType());
            Assert.Equal(2, index);
            Assert.Null(registry.GetControllerFromRegistry(1, ref index));
            // An unknown serial returns null and sets the index to 0.
            Assert.Equal(0, index);
        }

        [Fact]
        public void EventsDeliverUnsolicitedMessagesInterruptsAndMotionComplete()
        {
            DMCAPI api = new DMCAPI();
            string message = null;
            int userCode = 0;
            DMCMotionCompleteAxis? axis = null;
            // One signal is expected from each event kind; Wait fails the test after 5 seconds if
            // any is missing.
            var received = new CountdownEvent(3);
            api.UnsolMsg += (s, e) => { message = e.sMsg; received.Signal(); };
            api.UIMsg += (s, e) => { userCode = e.UserCode; received.Signal(); };
            api.MotionComplete += (s, e) => { axis = e.Axis; received.Signal(); };

            api.apiOpenWithEventsEnabled(1, DMCEIEventMask.XAxisComplete);
            api.apiDownloadAppProgram("#EV\rMG \"HELLO\"\rUI 3\rEN", null);
            // XQ starts the message and interrupt program, while the X move raises motion
            // complete.
            api.apiCmdDiscard("XQ #EV;SP 100000;PA 500;BG X");
            Assert.True(received.Wait(5000));
            Assert.Equal("HELLO", message);
            Assert.Equal(243, userCode);
            Assert.Equal(DMCMotionCompleteAxis.XAxis, axis);
            // Only the whole part of the position is compared, so the decimal formatting does not
            // matter.
            Assert.Equal("500", api.sCmdTrim("TP X").Split('.')[0]);
            api.apiClose();
        }

        [Fact]
        public void FailedOpensWithEventsLeaveTheInstanceFreeToOpenWithEvents()
        {
            DMCAPI api = new DMCAPI();
            // Failed event-enabled opens, by number or by description, must leave the instance
            // able to open with events afterwards.
            Assert.Throws<DMCMoreException>(() => api.apiOpenWithEventsEnabled(9, DMCEIEventMask.XAxisComplete));
            Assert.Throws<DMCMoreException>(() => api.apiOpenWithEventsEnabled("no such controller", DMCEIEventMask.XAxisComplete));
            var complete = new ManualResetEventSlim();
            api.MotionComplete += (s, e) => complete.Set();
            api.apiOpenWithEventsEnabled(1, DMCEIEventMask.XAxisComplete).apiCmdDiscard("SP 100000;PR 10;BG X");
            Assert.True(complete.Wait(5000));
            api.apiClose();
        }

        [Fact]
        public void MoveEndsAtTheCommandedPositionAfterWaitForMotionComplete()
        {
            DMCAPI api = new DMCAPI().apiOpen2(1, 0);
            api.apiCmdDiscard("DP 0,0;SP 2000,2000;PR 100,-300;BG XY");
            // _BGY is 1 right after BG, so the Y move is still running.
            Assert.Equal("1.0000", api.sCmdTrim("MG _BGY"));
            // After the wait, both axes stand at their relative targets from position zero.
            api.apiWaitForMotionComplete("XY", false);
            Assert.Equal("100.0000,-300.0000", api.sCmdTrim("TP XY"));
            api.apiClose();
        }
    }
}
