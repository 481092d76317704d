/*
 * Wraps the native DMC library for one controller handle. The Open methods resolve a registry
 * number and store it, with the handle the library returns, in m_nController and m_hDmc. Every ec*
 * wrapper passes m_hDmc on and returns the library's error code instead of throwing. Library
 * notifications never reach a real Windows queue: the static constructor installs
 * PostThreadMessageA as the library's poster, which queues each message in memory by thread id,
 * and boolThreadWaitForUnsolicitedOrInterruptMsg takes them off on the waiting thread. An Open
 * must succeed before any ec* wrapper is used, since they all read m_hDmc.
 */
namespace Veltevik
{
	#region Using Directives
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	#endregion

	/// <summary>
	/// The part of DMCAPI that calls the DMC Function library: the native declarations, the ec*
	/// wrappers that return its error codes, and the thread message queue its events arrive on.
	/// </summary>
	public partial class DMCAPI
	{
		internal const string DMCLibrary = "VeltevikDMC.dll";
		private const int RESPONSE_BUFFER_SIZE = 4096;
		private const uint WM_QUIT = 0x0012;

		#region -- Native Declarations --
		[DllImport(DMCLibrary)] private static extern int DMCOpen(ushort usController, IntPtr hWnd, out int phDmc);
		[DllImport(DMCLibrary)] private static extern int DMCOpen2(ushort usController, int lThreadID, out int phDmc);
		[DllImport(DMCLibrary)] private static extern int DMCClose(int hDmc);
		[DllImport(DMCLibrary)] private static extern int DMCCommand(int hDmc, string pszCommand, StringBuilder pchResponse, int cbResponse);
		[DllImport(DMCLibrary)] private static extern int DMCWriteData(int hDmc, string pchBuffer, int cbBuffer, out int pulBytesWritten);
		[DllImport(DMCLibrary)] private static extern int DMCWaitForMotionComplete(int hDmc, string pszAxes, short fDispatchMsgs);
		[DllImport(DMCLibrary)] private static extern int DMCDownloadFile(int hDmc, string pszFileName, string pszLabel);
		[DllImport(DMCLibrary)] private static extern int DMCDownloadFromBuffer(int hDmc, string pszBuffer, string pszLabel);
		[DllImport(DMCLibrary)] private static extern int DMCUploadFile(int hDmc, string pszFileName);
		[DllImport(DMCLibrary)] private static extern int DMCSendFile(int hDmc, string pszFileName);
		[DllImport(DMCLibrary)] private static extern int DMCSendBinaryFile(int hDmc, string pszFileName);
		[DllImport(DMCLibrary)] private static extern int DMCArrayDownload(int hDmc, string pszArrayName, ushort usFirstElement, ushort usLastElement, string pchData, int cbData, out int cbBytesWritten);
		[DllImport(DMCLibrary)] private static extern int DMCArrayUpload(int hDmc, string pszArrayName, ushort usFirstElement, ushort usLastElement, StringBuilder pchData, int cbData, out int pcbBytesReturned, short fComma);
		[DllImport(DMCLibrary)] private static extern int DMCDownloadFirmwareFile(int hDmc, string pszFileName, short fDisplayDialog);
		[DllImport(DMCLibrary)] private static extern int DMCCompressFile(string pszInputFileName, string pszOutputFileName, ushort usLineWidth, out ushort pusLineCount);
		[DllImport(DMCLibrary)] private static extern int DMCCommand_AsciiToBinary(int hDmc, string pchCommand, int cbCommand, [Out] byte[] pbBinaryResult, int cbBinaryResult, out int pulBinaryResultLength);
		[DllImport(DMCLibrary)] private static extern int DMCCommand_BinaryToAscii(int hDmc, byte[] pbCommand, int cbCommand, StringBuilder pchAsciiResult, int cbAsciiResult, out int pulAsciiResultLength);
		[DllImport(DMCLibrary)] private static extern int DMCFile_AsciiToBinary(int hDmc, string pszInputFileName, string pszOutputFileName);
		[DllImport(DMCLibrary)] private static extern int DMCFile_BinaryToAscii(int hDmc, string pszInputFileName, string pszOutputFileName);
		[DllImport(DMCLibrary)] private static extern int DMCReadSpecialConversionFile(int hDmc, string pszFileName);
		[DllImport(DMCLibrary)] private static extern int DMCClear(int hDmc);
		[DllImport(DMCLibrary)] private static extern int DMCReset(int hDmc);
		[DllImport(DMCLibrary)] private static extern int DMCMasterReset(int hDmc);
		[DllImport(DMCLibrary)] private static extern int DMCDiagnosticsOff(int hDmc);
		[DllImport(DMCLibrary)] private static extern int DMCChangeInterruptNotification(int hDmc, int lHandle);
		[DllImport(DMCLibrary)] private static extern unsafe void GetUnsolicitedMsgFromLParam(int lParam, sbyte* pchMessage);

		/// <summary>
		/// The library posts its interrupt and unsolicited-message notifications to a thread
		/// through this function, as Windows posts thread messages.
		/// </summary>
		private delegate bool ThreadMessagePoster(uint idThread, uint msg, uint wParam, int lParam);
		[DllImport(DMCLibrary)] private static extern void DMCSetThreadMessagePoster(ThreadMessagePoster poster);
		/// <summary>
		/// Held in a static field so the delegate stays reachable for the life of the type, and the
		/// garbage collector cannot reclaim it while the library still holds its function pointer.
		/// </summary>
		private static readonly ThreadMessagePoster m_poster = PostThreadMessageA;
		#endregion

		#region -- Thread Calls --
		/// <summary>
		/// Thread messages posted to each thread, by thread id, waiting to be read.
		/// </summary>
		private static readonly Dictionary<uint, Queue<int[]>> m_threadMessages = new Dictionary<uint, Queue<int[]>>();

		/// <summary>
		/// Runs before any member of DMCAPI is used, so the poster is in place before any Open can
		/// ask for notifications.
		/// </summary>
		static DMCAPI()
		{
			DMCSetThreadMessagePoster(m_poster);
		}

		private static void Sleep(uint dwMilliseconds)
		{
			Thread.Sleep(TimeSpan.FromMilliseconds(dwMilliseconds));
		}

		/// <summary>
		/// This is the managed thread id, not the operating system's. A thread that waits for
		/// messages must therefore pass this same value as hThreadId when opening, or the messages
		/// land in a queue it never reads.
		/// </summary>
		private static uint GetCurrentThreadId()
		{
			return (uint)Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Creates a queue the first time a thread id is seen. It stores each message as {msg,
		/// wParam, lParam} and always reports success. PulseAll wakes every waiter, because the
		/// waiters share one lock object while each one checks only its own queue.
		/// </summary>
		private static bool PostThreadMessageA(uint idThread, uint msg, uint wParam, int lParam)
		{
			lock (m_threadMessages)
			{
				Queue<int[]> queue;
				if (!m_threadMessages.TryGetValue(idThread, out queue))
				{
					queue = new Queue<int[]>();
					m_threadMessages.Add(idThread, queue);
				}
				queue.Enqueue(new int[] { (int)msg, (int)wParam, lParam });
				Monitor.PulseAll(m_threadMessages);
				return true;
			}
		}

		/// <summary>
		/// Blocks until a message is posted to this thread: an interrupt gives its event number, an
		/// unsolicited message its text; WM_QUIT or the library's closing notice ends the wait with
		/// false and MsgCommHasClosed.
		/// </summary>
		internal bool boolThreadWaitForUnsolicitedOrInterruptMsg(ref int nEventNumber, out string sMsg, bool bDispatchMsgs, ref DMCThreadWaitMsgType msgType)
		{
			int[] message;
			uint nThreadId = GetCurrentThreadId();
			lock (m_threadMessages)
			{
				Queue<int[]> queue;
				// The loop is needed because a pulse meant for another thread also wakes this one.
				// Monitor.Wait releases the lock while blocked, and there is no timeout.
				while (!m_threadMessages.TryGetValue(nThreadId, out queue) || queue.Count == 0)
				{
					Monitor.Wait(m_threadMessages);
				}
				message = queue.Dequeue();
			}

			// Set to empty so every path out of the switch leaves sMsg assigned; only the
			// unsolicited case fills it.
			sMsg = "";
			switch (message[0])
			{
				case (int)DMCUserMessage.InterruptMsg:
					// For an interrupt, the event number travels in wParam, the second slot.
					nEventNumber = message[1];
					msgType = DMCThreadWaitMsgType.InterruptMsgRecvd;
					return true;
				case (int)DMCUserMessage.UnsolicitedMsg:
					// For an unsolicited message, the third slot, the lParam, is passed on as a
					// pointer.
					sMsg = sGetUnsolicitedMsgFromLParam((IntPtr)message[2]);
					msgType = DMCThreadWaitMsgType.UnsolicitedMsgRecvd;
					return true;
				case (int)DMCUserMessage.DMCThreadClosing:
				case (int)WM_QUIT:
					msgType = DMCThreadWaitMsgType.MsgCommHasClosed;
					return false;
				// Any other message is consumed and true is returned, so a caller looping on the
				// result keeps waiting.
				default:
					msgType = DMCThreadWaitMsgType.OtherMsgInQueue;
					return true;
			}
		}
		#endregion

		#region -- Open --
		/// <summary>
		/// Opens controller nControllerNum (its registry number), notifying thread hThreadId of its
		/// interrupts and unsolicited messages (0: none).
		/// </summary>
		public DMCAPI apiOpen2(int nControllerNum, int hThreadId)
		{
			int hDmc;
			int nError = DMCOpen2((ushort)nControllerNum, hThreadId, out hDmc);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, nControllerNum, 0, DMCException.BuildParameterInfo("apiOpen2",
					"nControllerNum", nControllerNum.ToString(), "hThreadId", hThreadId.ToString()));
			}
			// These fields are written only after success; on failure the exception leaves the
			// previous controller and handle in place.
			m_nController = nControllerNum;
			m_hDmc = hDmc;
			return this;
		}

		public int ecOpenDesc(string sDescription, IntPtr hWnd)
		{
			return OpenByDescription(sDescription, false, hWnd.ToInt32());
		}

		public int ecOpenDesc2(string sDescription, int hThreadId)
		{
			return OpenByDescription(sDescription, true, hThreadId);
		}

		/// <summary>
		/// Opens the controller found by FindControllerByDescription, notifying the thread (or the
		/// window) hNotify.
		/// </summary>
		private int OpenByDescription(string sDescription, bool bNotifyThread, int hNotify)
		{
			int nController = FindControllerByDescription(sDescription);
			// Zero means no entry matched. The library is not called and DMCError_Registry is
			// returned.
			if (nController == 0)
				return (int)DMCErrorCode.DMCError_Registry;
			int hDmc;
			// bNotifyThread picks DMCOpen2, which notifies a thread id, or DMCOpen, which notifies
			// a window handle. Both use the same hNotify value.
			int nError = bNotifyThread ? DMCOpen2((ushort)nController, hNotify, out hDmc) : DMCOpen((ushort)nController, (IntPtr)hNotify, out hDmc);
			// Unlike apiOpen2, a failure is returned as a code rather than thrown, and the stored
			// handle is left unchanged.
			if (nError == (int)DMCErrorCode.DMCError_None)
			{
				m_nController = nController;
				m_hDmc = hDmc;
			}
			return nError;
		}

		/// <summary>
		/// The registry number of the controller whose description, or IP address, is sDescription;
		/// 0 when there is none.
		/// </summary>
		private static int FindControllerByDescription(string sDescription)
		{
			// Reads the whole registry on each call. This throws DMCException if the registry
			// cannot be read.
			object[] controllers = new DMCVeltevikRegistry().GetAllControllersFromRegistry();
			for (int i = 0; i < controllers.Length; i++)
			{
				// Every entry is cast to DMCRegBase, so an entry of another type throws
				// InvalidCastException.
				DMCVeltevikRegistry.DMCRegBase controller = (DMCVeltevikRegistry.DMCRegBase)controllers[i];
				DMCVeltevikRegistry.DMCRegEthernet ethernet = controller as DMCVeltevikRegistry.DMCRegEthernet;
				if (controller.Description == sDescription || (ethernet != null && ethernet.IPv4Address == sDescription))
					return i + 1;
			}
			return 0;
		}
		#endregion

		#region -- Error Code Wrappers --
		public int ecCommand(string sCmd, out string sResponse)
		{
			StringBuilder response = new StringBuilder(RESPONSE_BUFFER_SIZE);
			// The buffer's full capacity is passed as cbResponse, and the response is returned
			// even when nError reports a failure.
			int nError = DMCCommand(m_hDmc, sCmd, response, RESPONSE_BUFFER_SIZE);
			sResponse = response.ToString();
			return nError;
		}

		public int ecWriteData(string sData, ref int bytesWritten)
		{
			// The character count of sData is passed as its byte count.
			return DMCWriteData(m_hDmc, sData, sData.Length, out bytesWritten);
		}

		public int ecWaitForMotionComplete(string sAxes, bool bDoEvents)
		{
			return DMCWaitForMotionComplete(m_hDmc, sAxes, (short)(bDoEvents ? 1 : 0));
		}

		public int ecDownloadAppProgramFromFile(string sFileName, string sLabel)
		{
			return DMCDownloadFile(m_hDmc, sFileName, sLabel);
		}

		public int ecDownloadAppProgram(string sAppProgram, string sLabel)
		{
			return DMCDownloadFromBuffer(m_hDmc, sAppProgram, sLabel);
		}

		public int ecUploadAppProgramToFile(string sFileName)
		{
			return DMCUploadFile(m_hDmc, sFileName);
		}

		public int ecSendCmdFileToController(string sFileName)
		{
			return DMCSendFile(m_hDmc, sFileName);
		}

		public int ecSendBinaryCmdFileToController(string sBinaryCmdFileName)
		{
			return DMCSendBinaryFile(m_hDmc, sBinaryCmdFileName);
		}

		/// <summary>
		/// Sends the array's elements DMCFirstElement to DMCLastElement, comma separated.
		/// </summary>
		public int ecDownloadArrayToController(DMCArray ar)
		{
			StringBuilder data = new StringBuilder();
			// The range is inclusive. For first element 2 and last element 4, this sends
			// "v2,v3,v4". The invariant culture keeps '.' as the decimal point in every locale.
			// arVals is indexed by element number, so it needs at least DMCLastElement + 1
			// entries.
			for (int i = ar.DMCFirstElement; i <= ar.DMCLastElement; i++)
			{
				if (i > ar.DMCFirstElement)
					data.Append(',');
				data.Append(ar.arVals[i].ToString(CultureInfo.InvariantCulture));
			}
			int nBytesWritten;
			return DMCArrayDownload(m_hDmc, ar.DMCName, (ushort)ar.DMCFirstElement, (ushort)ar.DMCLastElement,
				data.ToString(), data.Length, out nBytesWritten);
		}

		/// <summary>
		/// Reads the controller's elements DMCFirstElement to DMCLastElement into the array.
		/// </summary>
		public int ecUploadArrayFromController(DMCArray ar)
		{
			// Room for 16384 characters; the capacity is what the library is told it may fill.
			StringBuilder data = new StringBuilder(RESPONSE_BUFFER_SIZE * 4);
			int nBytesReturned;
			int nError = DMCArrayUpload(m_hDmc, ar.DMCName, (ushort)ar.DMCFirstElement, (ushort)ar.DMCLastElement,
				data, data.Capacity, out nBytesReturned, 1);
			if (nError != (int)DMCErrorCode.DMCError_None)
				return nError;

			// The last argument, 1, asks for comma-separated output. Commas and line breaks both
			// separate values, and empty pieces are dropped: "1.5,2\r\n3" gives three values.
			string[] values = data.ToString().Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			// Stops at DMCLastElement or when the values run out, whichever comes first. Extra
			// values are ignored, and elements with no value keep their old contents.
			for (int i = 0; i < values.Length && ar.DMCFirstElement + i <= ar.DMCLastElement; i++)
			{
				// Parsed with the invariant culture. A piece that is not a number makes
				// Convert.ToSingle throw FormatException.
				ar.SetValue(Convert.ToSingle(values[i].Trim(), CultureInfo.InvariantCulture), ar.DMCFirstElement + i);
			}
			return nError;
		}

		public int ecDownloadFirmware(string sFileName, bool bDisplayDialog)
		{
			return DMCDownloadFirmwareFile(m_hDmc, sFileName, (short)(bDisplayDialog ? 1 : 0));
		}

		public int ecCompressFile(string sInputFileName, string sOutputFileName, int nLineWidth, ref int nResultingLineCount)
		{
			ushort nLines;
			int nError = DMCCompressFile(sInputFileName, sOutputFileName, (ushort)nLineWidth, out nLines);
			nResultingLineCount = nLines;
			return nError;
		}

		public int ecConvertAsciiCmdToBinary(string asciiCmd, out byte[] binaryCmd)
		{
			// Sized at twice the command length plus 16: a 7-character command gets a 30-byte
			// buffer.
			byte[] buffer = new byte[asciiCmd.Length * 2 + 16];
			int nLength;
			int nError = DMCCommand_AsciiToBinary(m_hDmc, asciiCmd, asciiCmd.Length, buffer, buffer.Length, out nLength);
			// On failure the result is an empty array. On success it holds the first nLength bytes
			// the library wrote.
			binaryCmd = new byte[nError == (int)DMCErrorCode.DMCError_None ? nLength : 0];
			Array.Copy(buffer, binaryCmd, binaryCmd.Length);
			return nError;
		}

		public int ecConvertBinaryCmdToAscii(byte[] binaryCmd, out string asciiCmd)
		{
			// Sized at twice the binary length plus 16 characters, and that capacity is passed as
			// the buffer limit.
			StringBuilder ascii = new StringBuilder(binaryCmd.Length * 2 + 16);
			int nLength;
			int nError = DMCCommand_BinaryToAscii(m_hDmc, binaryCmd, binaryCmd.Length, ascii, ascii.Capacity, out nLength);
			asciiCmd = ascii.ToString();
			return nError;
		}

		public int ecConvertAsciiCmdFileToBinary(string sAsciiInputFileName, string sBinaryOutputFileName)
		{
			return DMCFile_AsciiToBinary(m_hDmc, sAsciiInputFileName, sBinaryOutputFileName);
		}

		public int ecConvertBinaryCmdFileToAscii(string sBinaryInputFileName, string sAsciiOutputFileName)
		{
			return DMCFile_BinaryToAscii(m_hDmc, sBinaryInputFileName, sAsciiOutputFileName);
		}

		public int ecReadSpecialBinaryCmdConversionFile(string sFileName)
		{
			return DMCReadSpecialConversionFile(m_hDmc, sFileName);
		}
		#endregion
	}
}
