namespace Veltevik
{
	#region Using Directives
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System.Diagnostics;
	#endregion

	/// <summary>
	/// DMCAPI provides a Class library interface to the Veltevik DMC Function library.
	/// The DMCAPI class is the primary class used to access a Veltevik DMC motion controller.
	/// Inner classes of DMCAPI are used to fire events from the DMCAPI class.
	/// </summary>
	public partial class DMCAPI
	{
		#region -- Declarations --
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private  int m_nController=0;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private  int m_hDmc=0;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private  bool m_bCW2 = false; //controls whether \x26 = CW2 is sent after handle is closed.
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private  bool m_bUnsolMsgHandlerClosed = false; //status of Unsolicited Msg Handler
		
		public DMCDR dr; //an instance of a DMC Data Record object
		
		//Declarations to support Windows Events
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private ThreadWithState m_pEventRelay = null;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private System.Threading.Thread m_pThrdEventRelay = null; //Thread containing EventRelay
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_bWorkerThreadIsReady = false;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_nWorkerThreadId = 0;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_bUsingEvents = false;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_bDispatchMsgs = false;

		//EI Event Mask
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private DMCEIEventMask m_EventMask = DMCEIEventMask.UnsolicitedAndUserInterruptOnly;

		//Event delegates
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal UnsolicitedMessageHandler m_delUnsolMsg;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal UserInterruptHandler m_delUIMsg;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal MotionCompleteHandler m_delMotionCmplt;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal LimitSwitchHandler m_delLimSwtch;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal AppProgStoppedHandler m_delAppStopped;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal InputInterruptHandler m_delInputInt;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] internal ExcessPosInterruptHandler m_delXcessPos;
		#endregion
		#region -- Constructors --

		/// <summary>
		/// This path takes an already open handle and controller number. m_bCW2 keeps its field
		/// initializer value.
		/// </summary>
		private protected DMCAPI(int nControllerNum, int hDmc)
		{
			m_nController = nControllerNum;
			m_hDmc = hDmc;
			dr = new DMCDR(this);
			m_bUnsolMsgHandlerClosed = false;
			m_pEventRelay = null;
			m_pThrdEventRelay = null;
			m_bWorkerThreadIsReady = false;
			m_nWorkerThreadId = 0;
			m_bUsingEvents = false;
			m_bDispatchMsgs = false;
			m_EventMask = DMCEIEventMask.UnsolicitedAndUserInterruptOnly;
		}

		public DMCAPI()
		{
			dr = new DMCDR(this);
			m_bCW2 = false;
			m_bUnsolMsgHandlerClosed = false;
			m_pEventRelay = null;
			m_pThrdEventRelay = null;
			m_bWorkerThreadIsReady = false;
			m_nWorkerThreadId = 0;
			m_bUsingEvents = false;
			m_bDispatchMsgs = false;
			m_EventMask = DMCEIEventMask.UnsolicitedAndUserInterruptOnly;
		}
		#endregion

		#region -- Public Properties --
		//DMC Controller Set/Get properties
		public int Controller
		{
			get {return m_nController;}
		}

		public int hDmc
		{
			get { return m_hDmc; }
		}

        public int Timeout
		{
			set
			{
				int nError = Interop.DMCSetTimeout(m_hDmc, value);
				if (nError != (int)DMCErrorCode.DMCError_None)
				{
					throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
						"property set_Timeout", "m_hDmc", m_hDmc.ToString(), "nTimeout", value.ToString()));
				}
				//If we got here, everything went okay
			}
		}

        public bool SendCW2OnClose
		{
			get {return m_bCW2;}
		}
		#endregion

		#region -- Public Event Handlers --
		/// <summary>
		/// Handlers are combined without a lock, and the relay thread reads these delegates, so
		/// adding or removing handlers while events are firing is not synchronized.
		/// </summary>
		public event UnsolicitedMessageHandler UnsolMsg
		{
			add
			{
				m_delUnsolMsg = (UnsolicitedMessageHandler)System.Delegate.Combine(m_delUnsolMsg, value);
			}
			remove
			{
				m_delUnsolMsg = (UnsolicitedMessageHandler)System.Delegate.Remove(m_delUnsolMsg, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="UnsolMsg"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="UnsolMsgEventArgs"/> that contains the event data.</param>
		public void raise_UnsolMsg(object sender, UnsolMsgEventArgs e)
		{
			// These handlers run on the event relay worker thread, not on the thread that opened
			// the connection.
			UnsolicitedMessageHandler handler = m_delUnsolMsg;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event UserInterruptHandler UIMsg
		{
			add
			{
				m_delUIMsg = (UserInterruptHandler)System.Delegate.Combine(m_delUIMsg, value);
			}
			remove
			{
				m_delUIMsg = (UserInterruptHandler)System.Delegate.Remove(m_delUIMsg, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="UIMsg"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.UserInterruptEventArgs"/> that contains the event data.</param>
		public void raise_UIMsg(object sender, UserInterruptEventArgs e)
		{
			UserInterruptHandler handler = m_delUIMsg;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event MotionCompleteHandler MotionComplete
		{
			add
			{
				m_delMotionCmplt = (MotionCompleteHandler)System.Delegate.Combine(m_delMotionCmplt, value);
			}
			remove
			{
				m_delMotionCmplt = (MotionCompleteHandler)System.Delegate.Remove(m_delMotionCmplt, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="MotionComplete"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.MotionCompleteEventArgs"/> that contains the event data.</param>
		public void raise_MotionComplete(object sender, MotionCompleteEventArgs e)
		{
			MotionCompleteHandler handler = m_delMotionCmplt;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event LimitSwitchHandler LimitSwitch
		{
			add
			{
				m_delLimSwtch = (LimitSwitchHandler)System.Delegate.Combine(m_delLimSwtch, value);
			}
			remove
			{
				m_delLimSwtch = (LimitSwitchHandler)System.Delegate.Remove(m_delLimSwtch, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="LimitSwitch"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.LimitSwitchEventArgs"/> that contains the event data.</param>
		public void raise_LimitSwitch(object sender, LimitSwitchEventArgs e)
		{
			LimitSwitchHandler handler = m_delLimSwtch;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event AppProgStoppedHandler AppProgStopped
		{
			add
			{
				m_delAppStopped = (AppProgStoppedHandler)System.Delegate.Combine(m_delAppStopped, value);
			}
			remove
			{
				m_delAppStopped = (AppProgStoppedHandler)System.Delegate.Remove(m_delAppStopped, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="AppProgStopped"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.AppProgStoppedEventArgs"/> that contains the event data.</param>
		public void raise_AppProgStopped(object sender, AppProgStoppedEventArgs e)
		{
			AppProgStoppedHandler handler = m_delAppStopped;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event InputInterruptHandler InputInterrupt
		{
			add
			{
				m_delInputInt = (InputInterruptHandler)System.Delegate.Combine(m_delInputInt, value);
			}
			remove
			{
				m_delInputInt = (InputInterruptHandler)System.Delegate.Remove(m_delInputInt, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="InputInterrupt"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.InputInterruptEventArgs"/> that contains the event data.</param>
		public void raise_InputInterrupt(object sender, InputInterruptEventArgs e)
		{
			InputInterruptHandler handler = m_delInputInt;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event ExcessPosInterruptHandler ExcessPosition
		{
			add
			{
				m_delXcessPos = (ExcessPosInterruptHandler)System.Delegate.Combine(m_delXcessPos, value);
			}
			remove
			{
				m_delXcessPos = (ExcessPosInterruptHandler)System.Delegate.Remove(m_delXcessPos, value);
			}
		}

		/// <summary>
		/// Raises the <see cref="ExcessPosition"/> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DMCAPI.ExcessPosEventArgs"/> that contains the event data.</param>
		public void raise_ExcessPosition(object sender, ExcessPosEventArgs e)
		{
			ExcessPosInterruptHandler handler = m_delXcessPos;
			if (handler != null)
			{
				handler(sender, e);
			}
		}
		#endregion

		//***********************************************************************
		//***** COMMUNICATION ROUTINES - These do not use the DMC Dictionary *****
		//***********************************************************************

        #region -- Public High-level Communication Routines --
		/// <summary>
		/// Assigns an instance of a DMCAPI class to an open communication handle given a string giving the controller description
		/// or a string giving the IP address of the controller.
		/// </summary>
		/// <param name="sDescription">String containing the controller description or string giving the IP address of the controller.</param>
		/// <param name="hWnd">Handle to the windows that should be notified of any interrupts. Not needed for Waiting Msg Handling.</param>
		/// <returns>Returns an instance of a DMCAPI class with an open handle.</returns>
		public DMCAPI apiOpenDesc(string sDescription, IntPtr hWnd)
		{
			int nError = ecOpenDesc(sDescription, hWnd);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, 0, 0, DMCException.BuildParameterInfo("apiOpenDesc",
					"sDescription", sDescription, "hWnd", hWnd.ToString()));
			}
			return this;	
		}

		/// <summary>
		/// Assigns an instance of a DMCAPI class to an open communication handle given a string giving the controller description
		/// or a string giving the IP address of the controller.
		/// </summary>
		/// <param name="sDescription">String containing the controller description or string giving the IP address of the controller.</param>
		/// <param name="hThreadId">Thread ID of the thread that should be notified of any interrupts. Not needed for Waiting Msg Handling.</param>
		/// <returns>Returns an instance of a DMCAPI class with an open handle.</returns>
		public DMCAPI apiOpenDesc2(string sDescription, int hThreadId)
		{
			int nError = ecOpenDesc2(sDescription, hThreadId);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, 0, 0, DMCException.BuildParameterInfo("apiOpenDesc2",
					"sDescription", sDescription, "hThreadId", hThreadId.ToString()));
			}
			return this;
		}

		/// <summary>
		/// Close an instance of a DMCAPI class with an open handle.
		/// </summary>
		/// <param name="hDmc">The handle to the controller that should be closed.</param>
		/// <returns>Error status.</returns>
		public static int ecClose(int hDmc)
		{
			return DMCClose(hDmc);
		}
 
		/// <summary>
		/// Close a handle to an instance of an open DMCAPI class the instance is associated with.
		/// </summary>
		/// <returns>Error status.</returns>
		public int ecClose()
		{
			int nError, nReturn;
			string sCmd;
			string sResponse = null;

			// EI0 is sent before closing so the controller stops posting interrupts while the
			// relay thread is shutting down. Its result is ignored, and the close goes ahead even
			// if EI0 fails.
			if (m_bUsingEvents)
			{
				sCmd = "EI0";
				nReturn = ecCommand(sCmd, out sResponse);
				if (nReturn == (int)DMCErrorCode.DMCError_None)
				{
                    sResponse.EndsWith(":");
					//Ignore return value
				}
				//Ignore DMC command error if any - we are popping out
			}

			// The handle, controller number and event state are cleared only when DMCClose
			// succeeds. On failure this instance still holds the old handle.
			nReturn = DMCClose(m_hDmc);
			if (nReturn == (int)DMCErrorCode.DMCError_None)
			{
				m_nController = 0;
				m_hDmc = 0;
				if (m_bUsingEvents)
				{
					nError = 0;
					//Wait briefly for the thread to close
					//Do not trap for thread exceptions, but we do need to close the thread handle
					if (!m_pThrdEventRelay.Join(250))
					{
						do
						{
							if (nError > 5)
							{
								m_pThrdEventRelay.Abort();
								break;
							}
							nError += 1;
						}
						while (!m_pThrdEventRelay.Join(250));
					}

					// These resets let a later apiOpenWithEventsEnabled on this instance start a
					// new relay thread instead of throwing DMCError_Busy.
					m_pEventRelay = null;
					m_pThrdEventRelay = null;
					m_bWorkerThreadIsReady = false;
					m_nWorkerThreadId = 0;
					m_bUsingEvents = false;
					m_bUnsolMsgHandlerClosed = false;
				}
			}
			return nReturn;
		}

		/// <summary>
		/// Close a handle to an instance of an open DMCAPI class the instance is associated with.
		/// </summary>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiClose()
		{
			int nError, nReturn;
			string sCmd;
			string sResponse = null;

			// This follows the same sequence as ecClose, except that a failed DMCClose throws here
			// and all instance state is left unchanged.
			if (m_bUsingEvents)
			{
				sCmd = "EI0";
				nReturn = ecCommand(sCmd, out sResponse);
				if (nReturn == (int)DMCErrorCode.DMCError_None)
				{
					sResponse.EndsWith(":");
					//Ignore return value
				}
				//Ignore DMC command error if any - we are popping out
			}

			nReturn = DMCClose(m_hDmc);
			if (nReturn != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nReturn, m_nController, m_hDmc, "apiClose");
			}

			//If we got here, close it okay
			m_nController = 0;
			m_hDmc = 0;
			if (m_bUsingEvents)
			{
				nError = 0;
				//Wait briefly for the thread to close
				//Do not trap for thread exceptions, but we do need to close the thread handle
				if (!m_pThrdEventRelay.Join(250))
				{
					do
					{
						if (nError > 5)
						{
							m_pThrdEventRelay.Abort();
							break;
						}
						nError += 1;
					}
					while (!m_pThrdEventRelay.Join(250));
				}

				m_pEventRelay = null;
				m_pThrdEventRelay = null;
				m_bWorkerThreadIsReady = false;
				m_nWorkerThreadId = 0;
				m_bUsingEvents = false;
				m_bUnsolMsgHandlerClosed = false;
			}
			return this;
		}
		#endregion

        #region -- Public Mid-level Communication Routines --
		/// <summary>
		/// Changes the thread or window notified when unsolicited or status bit messages arrive.
		/// </summary>
		/// <param name="hThreadId">The id of the thread that should be notified of the arrival of unsolicited messages.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiChangeMsgTargetToThread(int hThreadId)
		{
			// The id is the target for later interrupt and unsolicited notifications on this open
			// handle.
			int nError = DMCChangeInterruptNotification(m_hDmc, hThreadId);
			if (nError == (int)DMCErrorCode.DMCError_None)
			{
				return this;
			}
			else
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiChangeMsgTargetToThread", "hThreadId", hThreadId.ToString()));
			}
		}
        /// <summary>
		/// Changes the thread or window notified when unsolicited or status bit messages arrive.
		/// </summary>
		/// <param name="hWnd">The id of the window that should be notified of the arrival of unsolicited messages.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiChangeMsgTargetToWindow(IntPtr hWnd)
		{
			// ToInt32 throws OverflowException when the window handle value exceeds 32 bits.
			int nError = DMCChangeInterruptNotification(m_hDmc, hWnd.ToInt32());
			if (nError == (int)DMCErrorCode.DMCError_None)
			{
				return this;
			}
			else
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiChangeMsgTargetToWindow", "hWnd", hWnd.ToString()));
			}
		}
		#endregion

        #region -- Public Low-level Communication Routines --
		/// <summary>
		/// Send a telegram of commands to the controller and returns a telegram of responses.
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// </summary>
		/// <param name="sCmd">The commands to send to the controller.</param>
		/// <returns>The response from the controller.</returns>
		public string sCommand(string sCmd)
		{
			int nError;
			string sResponse = null;
			nError = ecCommand(sCmd, out sResponse);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("sCommand",
					"sCmd", sCmd));
			}
			//If we got here, all also returned okay
			return sResponse;
		}

		/// <summary>
		/// Send a telegram of commands to the controller and returns a telegram of responses.
		/// The telegram of commands string must end with a delimiter (;, ", ").
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// </summary>
		/// <param name="sCmd">The commands to send to the controller.</param>
		/// <param name="sResponse">Outputs the response from the controller.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiCommand(string sCmd, out string sResponse)
		{
			int nError = ecCommand(sCmd, out sResponse);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("apiCommand",
					"sCmd", sCmd));
			}
			//If we got here, all commands performed okay
            return this;
	}

		/// <summary>
		/// Send a telegram of commands to the controller and returns a array of strings (broken on the DMC delimiter, ":").
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// </summary>
		/// <param name="sCmd">The commands to send to the controller.</param>
		/// <returns>An array of the responses from the controller. The DMC delimiter is removed from being part of the responses</returns>
		public string[] sarCmd(string sCmd)
		{
			int nStatus;
			string[] srgsReturn;
			string sResponse = null;
			string[] sarReturn;
			char[] carDelimiter = ":".ToCharArray();

			nStatus = ecCommand(sCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sCmdTrim",
					"sCmd", sCmd));
			}
			//If we got here, all commands performed okay

			srgsReturn = sResponse.Split(carDelimiter);
			//remove last element if it is "" (empty)
			if (srgsReturn[srgsReturn.GetUpperBound(0)] == "")
			{
				int nNumElements;
				int nI;
				nNumElements = srgsReturn.Length - 1;
				sarReturn = new string[nNumElements];
				for (nI = 0; nI < nNumElements; nI++)
				{
					sarReturn[nI] = srgsReturn[nI];
				}
				return sarReturn;
			}
			else
			{
				return srgsReturn;
			}
		}

		/// <summary>
		/// Send a telegram of commands to the controller and returns a trimmed array of strings (broken on the DMC delimiter, ":").
		/// The trimmed array has the leading and training spaces (and tabs) removed from each response
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// The only caveat for this routine is that a response client-supplied command string must consist of 79 or less bytes. 
		/// this routine's use of terminal sockets limits the response buffer to 79 bytes.
		/// This restriction doesn't apply to the standard serial link connections (PCI or RS-232)
		/// </summary>
		/// <param name="sCmd">The commands to send to the controller.</param>
		/// <returns>An array of the responses from the controller. The DMC delimiter is removed from being part of the responses</returns>
		public string[] sarCmdTrim(string sCmd)
		{
			int nStatus;
			string[] sarResponse;
			int nI;
			string[] sarReturn;
			char[] carDelimiter = ":".ToCharArray();
			string sResponse = null;

			nStatus = ecCommand(sCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sCmdTrim",
					"sCmd", sCmd));
			}
			//If we got here, all commands performed okay
			sarResponse = sResponse.Split(carDelimiter);
			//trim each of the responses
			for (nI = 0; nI < sarResponse.Length; nI++)
			{
				sarResponse[nI] = sarResponse[nI].Trim();
			}
			if (sarResponse[sarResponse.GetUpperBound(0)] == "")
			{
				int nNumElements;
				nNumElements = sarResponse.Length - 1;
				sarReturn = new string[nNumElements];
				Array.Copy(sarResponse, sarReturn, nNumElements);
				return sarReturn;
			}
			else
			{
				return sarResponse;
			}
		}

		/// <summary>
		/// Send a telegram of commands to the controller and returns a trimmed string.
		/// The trimmed string has the leading and training spaces (and tabs) removed
		/// </summary>
		/// <param name="sCmd">The commands to send to the controller.</param>
		/// <returns>A trimmed string of all responses for the given command telegram</returns>
		public string sCmdTrim(string sCmd)
		{
			int nStatus;
			string sResponse = null;
			//Attempt the command
			nStatus = ecCommand(sCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sCmdTrim",
					"sCmd", sCmd));
			}
			//If we don't throw an exception, the command worked okay
			if (sResponse.EndsWith(":"))
			{
				sResponse = sResponse.Remove(sResponse.Length - 1, 1); 
			}
			sResponse = sResponse.Trim();
			return sResponse;
		}

		/// <summary>
		/// Send an ASCII command to a controller and discard any responses.
		/// This method is useful for selecting Axis, defin ing profile parameters such as PA, PR, SP, 
		///  setting variables, setting global variables, etc.  It can also be used to read variables.
		/// Because it uses gcommand, this method works with terminal and 2 way TCP/IP (Ethernet) communication.
		/// </summary>
		/// <param name="sCmd">String containing the commands to be sent to the controller. The buffer
		/// should end with ;, \" or \r as delimiter.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiCmdDiscard(string sCmd)
		{
			int nStatus;
			string sResponse = null;

			nStatus = ecCommand(sCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiCmdDiscard", "sCmd", sCmd, "Response was", sResponse));
			}

			// A successful call still counts as a failure unless the response ends with the ':'
			// prompt.
			if (!sResponse.EndsWith(":"))
			{
				throw new DMCException((int)DMCErrorCode.DMCError_UnrecognizedResponse, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiCmdDiscard", "sCmd", sCmd, "Response was", sResponse));
			}
			return this;
		}

		/// <summary>
		/// Send an ASCII command to a controller and discard any responses.
		/// This method is useful for selecting Axis, defin ing profile parameters such as PA, PR, SP, 
		///  setting variables, setting global variables, etc.  It can also be used to read variables.
		/// Because it uses gcommand, this method works with terminal and 2 way TCP/IP (Ethernet) communication.
		/// </summary>
		/// <param name="sCmd">String containing the commands to be sent to the controller. The buffer
		/// should end with ;, \" or \r as delimiter.</param>
		/// <returns>Error code status, </returns>
		public int ecCmdDiscard(string sCmd)
		{
			int nStatus;
			string sResponse = null;

			nStatus = ecCommand(sCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				return nStatus;
			}

			// This mirrors apiCmdDiscard but returns DMCError_UnrecognizedResponse instead of
			// throwing.
			if (sResponse.EndsWith(":"))
			{
				return (int)DMCErrorCode.DMCError_None;
			}
			else
			{
				return (int)DMCErrorCode.DMCError_UnrecognizedResponse;
			}
		}

		/// <summary>
		/// Send a ASCII command and associated data to the controller and return a telegram of responses.
		/// This method is not used for sending commands only.
		/// This method should only be used after a command or set of commands that expects additional data.
		/// </summary>
		/// <param name="sData">String containing command telegram and associated data to send.</param>
		/// <param name="bytesWritten">Ref: returns the number of bytes written.</param>
		/// <returns>instance of this DMCAPI class.</returns>
		public DMCAPI apiWriteData(string sData, ref int bytesWritten)
		{
			int nStatus = ecWriteData(sData, ref bytesWritten);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiWriteData", "sData", sData));
			}

			return this;
		}

		/// <summary>
		/// Pauses program for a specified period of time.  
		/// It uses the Windows Sleep() method to puase the thread.
		/// </summary>
		/// <param name="nMillisec">Time in Milliseconds.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiSleep(int nMillisec)
		{
			// A negative nMillisec becomes a very large unsigned delay after this cast.
			Sleep((uint)nMillisec);
			return this;
		}

        /// <summary>
		/// Puases program until Motion is Complete on specified axes (requires Ethernet or serial communications).  
		/// This program runs in a loop that continuously calls MO, which returns -1 if motion is not complete 
		/// on specified axes.  
		/// </summary>
		/// <param name="sAxes">A string specifying the axis or axes on which to poll for Motion Complete, 
		/// using a syntax such as "AXB" or "XY" (no quotes, no delimiter as the last character). </param>
		/// <param name="bDoEvents">Your application will pause for Windows events before entering the loop.  This will allow unsolicited messages.</param>
		/// <returns>The Instance of this DMCAPI class.</returns>
		public DMCAPI apiWaitForMotionComplete(string sAxes, bool bDoEvents)
		{
			int nError = ecWaitForMotionComplete(sAxes, bDoEvents);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("apiWaitForMotionComplete",
					"sAxes", sAxes, "bDoEvents", bDoEvents.ToString()));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Downloads an application program to the controller (requires Ethernet or serial communications).  
		/// Uses gdownload to download program, and then compiles the program.
		/// </summary>
		/// <param name="sFileName">The path and file name of the program to download</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiDownloadAppProgramFromFile(string sFileName, string sLabel)
		{
			int nError = ecDownloadAppProgramFromFile(sFileName, sLabel);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("apiDownloadAppProgramFromFile", 
					"sFileName", sFileName, "sLabel", sLabel));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Downloads an application program to the controller (requires Ethernet or serial communications).  
		/// Uses gdownload to download program, and then compiles the program.
		/// </summary>
		/// <param name="sAppProgram">A string containing the program to download</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiDownloadAppProgram(string sAppProgram, string sLabel)
		{
			int nError = ecDownloadAppProgram(sAppProgram, sLabel);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("apiDownloadAppProgramFromBuffer",
					"sAppProgram", sAppProgram, "sLabel", sLabel));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Uploads an application program from the controller (requires Ethernet or serial communications).  
		/// Uses gclear, gdiagnosticsoff (Eth only), gopen1 (Eth only), gcommand, gupload, gclose (Eth only), gclear.
		/// The source program is deleted from the controller.
		/// </summary>
		/// <param name="sFileName">Path and file name of the program to upload.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiUploadAppProgramToFile(string sFileName)
		{
			int nError = ecUploadAppProgramToFile(sFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiUploadAppProgramToFile", "sFileName", sFileName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Downloads a command file to the controller (requires Ethernet or serial communications).  
		/// Uses gdownload to download program.
		/// </summary>
		/// <param name="sFileName">The path and file name of the command file to download.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiSendCmdFileToController(string sFileName)
		{
			int nError = ecSendCmdFileToController(sFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiSendCmdFileToController", "sCmdFileName", sFileName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Sends a previously formatted binary command file to the controller (requires Ethernet or serial communications).  
		/// Uses gdownload to download program.
		/// </summary>
		/// <param name="sBinaryCmdFileName">The path and file name of the command file to download.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiSendBinaryCmdFileToController(string sBinaryCmdFileName)
		{
			int nError = ecSendBinaryCmdFileToController(sBinaryCmdFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiSendBinaryCmdFileToController", "sBinaryCmdFileName", sBinaryCmdFileName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Downloads an EEPROMArray to the controller (requires Ethernet or serial communications).  
		/// </summary>
		/// <param name="ar">An instance of an EEPROM array that contains the array's name, start index, end index and data that will be downloaded to the array.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiDownloadArrayToController(DMCArray ar)
		{
			int nError = ecDownloadArrayToController(ar);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiDownloadArrayToController", "ar", ar.DMCName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Uploads an EEPROMArray from the controller (requires Ethernet or serial communications).  
		/// </summary>
		/// <param name="ar">An instance of an EEPROM array that you want to download. Provide name, start index, and end index values.</param>
		/// <returns>Instance of this DMCAPI class and the 'data' component of the 'ar' argument contains the results of the read.</returns>
		public DMCAPI apiUploadArrayFromController(DMCArray ar)
		{
			int nError = ecUploadArrayFromController(ar);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiUploadArrayFromController", "ar", ar.DMCName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Downloads firmware to the controller (requires serial communications).
		/// For a DMC-1000 you need to specify COM1 the first time down you will need to specify COM2.
		/// PC104 architecture controllers (e.g. DMC-1700 or DMC-1800) may be downloaded using an Ethernet interface.
		/// </summary>
		/// <param name="sFileName">The firmware file to be downloaded.</param>
		/// <param name="bDisplayDialog">If true displays a Veltevik Firmware.</param>
		/// <returns></returns>
		public DMCAPI apiDownloadFirmware(string sFileName, bool bDisplayDialog)
		{
			int nError = ecDownloadFirmware(sFileName, bDisplayDialog);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiDownloadFirmware", "sFileName", sFileName, "bDisplayDialog", bDisplayDialog.ToString()));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Compress the lead whitespace of each line in an input file. 
		/// </summary>
		/// <param name="sInputFileName">The name of the input file. If file not found error of 131 occurs.</param>
		/// <param name="sOutputFileName">The name of the output file. If file already exists error of 132 occurs.</param>
		/// <param name="nLineWidth">The character width of the output file.</param>
		/// <param name="nResultingLineCount">The number of lines in the output file.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiCompressFile(string sInputFileName, string sOutputFileName, int nLineWidth, ref int nResultingLineCount)
		{
			int nError = ecCompressFile(sInputFileName, sOutputFileName, nLineWidth, ref nResultingLineCount);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiCompressFile", "sInputFileName", sInputFileName, "sOutputFileName", sOutputFileName, 
					"nLineWidth", nLineWidth.ToString()));
			}
			//If we got here, everything went okay
			return this;
		}
		#endregion

        #region -- Public Binary Communication Routines --
		//***************************************
		//***** Native Binary Communications *****
		//***************************************

        /// <summary>
        /// Send a binary command to the DMC controller
        /// </summary>
        /// <param name="binaryCmd">The binary command</param>
        /// <param name="sResponse">Outputs the associated ascii response.</param>
        /// <returns></returns>
        public DMCAPI apiBinaryCommand(byte[] binaryCmd, out string sResponse)
        {
            int nError = ecBinaryCommand(binaryCmd, out sResponse);
            if (nError != (int)DMCErrorCode.DMCError_None)
            {
                throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("apiBinaryCommand",
                    "binaryCmd", binaryCmd.ToString()));
            }
            //If we got here, all also returned okay
            return this;
        }

        /// <summary>
        /// Send a binary command to the DMC controller
        /// </summary>
        /// <param name="binaryCmd">The binary command</param>
        /// <returns>string containing the ascii response.</returns>
        public string sBinaryCommand(byte[] binaryCmd)
        {
            int nError;
            string sResponse = null;
            nError = ecBinaryCommand(binaryCmd, out sResponse);
            if (nError != (int)DMCErrorCode.DMCError_None)
            {
                throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo("sBinaryCommand",
                    "binaryCmd", binaryCmd.ToString()));
            }
            //If we got here, all also returned okay
            return sResponse;
        }

        /// <summary>
        /// Send a binary command to the DMC controller. This is for C users only.
        /// </summary>
        /// <param name="binaryCmd">The binary command</param>
        /// <param name="sResponse">Outputs the associated ascii response.</param>
        /// <returns></returns>
        public unsafe int ecBinaryCommand(byte[] binaryCmd, out string sResponse)
        {
            unsafe
            {
                sbyte* response;
                byte* binCmd;
                uint binaryCommandSize = (uint) binaryCmd.Length;
                //Allocate required memory for the command
                binCmd = (byte*)cs2cpp.allocateBytes(binaryCommandSize);

                //Move the .NET string into a C++ friendly pointer
                Marshal.Copy(binaryCmd, 0, (IntPtr)binCmd, (int) binaryCommandSize);

                //Allocate space for the null terminated sbyte* (for DMC response)
                response = (sbyte*)cs2cpp.allocateString(1024);
                //Send command to DMC controller and receive null terminated ascii response
                int iResult = Interop.DMCBinaryCommand(m_hDmc, binCmd, binaryCommandSize, response, 1024u);
                //Convert the response into a managed string
                sResponse = new string(response);

                //Free the memory
                cs2cpp.freeString(response);
                cs2cpp.freeString((sbyte*)binCmd);
                return iResult;
            }
        }

		/// <summary>
		/// Send a binary telegram of commands to the controller and returns a array of strings (broken on the DMC delimiter, ":").
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// </summary>
		/// <param name="binaryCmd">The commands to send to the controller.</param>
		/// <returns>An array of the responses from the controller. The DMC delimiter is removed from being part of the responses</returns>
		public string[] sarBinaryCmd(byte[] binaryCmd)
		{
			int nStatus;
			string[] srgsReturn;
			string  sResponse = null;
			string[] sarReturn;
			char[] carDelimiter = ":".ToCharArray();

			nStatus = ecBinaryCommand(binaryCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sarBinaryCmd",
					"binaryCmd", binaryCmd.ToString()));
			}
			//If we got here, all commands performed okay

			srgsReturn = sResponse.Split(carDelimiter);
			//remove last element if it is "" (empty)
			if (srgsReturn[srgsReturn.GetUpperBound(0)] == "")
			{
				int nNumElements;
				int nI;
				nNumElements = srgsReturn.Length - 1;
				sarReturn = new string[nNumElements];
				for (nI = 0; nI < nNumElements; nI++)
				{
					sarReturn[nI] = srgsReturn[nI];
				}
				return sarReturn;
			}
			else
			{
				return srgsReturn;
			}
		}

		/// <summary>
		/// Send a binary telegram of commands to the controller and returns a trimmed array of strings (broken on the DMC delimiter, ":").
		/// The trimmed array has the leading and training spaces (and tabs) removed from each response
		/// This call throws an exception if the error code is not 0 (e.g. timeout error or other error occurred)
		/// </summary>
		/// <param name="binaryCmd">The commands to send to the controller.</param>
		/// <returns>An array of the responses from the controller. The DMC delimiter is removed from being part of the responses</returns>
		public string[] sarBinaryCmdTrim(byte[] binaryCmd)
		{
			int nStatus;
			string[] sarResponse;
			int nI;
			string[] sarReturn;
			char[] carDelimiter = ":".ToCharArray();
			string sResponse = null;

			nStatus = ecBinaryCommand(binaryCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sarBinaryCmdTrim",
					"binaryCmd", binaryCmd.ToString()));
			}
			//If we got here, all commands performed okay
			sarResponse = sResponse.Split(carDelimiter);
			//trim each of the responses
			for (nI = 0; nI < sarResponse.Length; nI++)
			{
				sarResponse[nI] = sarResponse[nI].Trim();
			}
			if (sarResponse[sarResponse.GetUpperBound(0)] == "")
			{
				int nNumElements;
				nNumElements = sarResponse.Length - 1;
				sarReturn = new string[nNumElements];
				Array.Copy(sarResponse, sarReturn, nNumElements);
				return sarReturn;
			}
			else
			{
				return sarResponse;
			}
		}

		/// <summary>
		/// Send a binary telegram of commands to the controller and returns a trimmed string.
		/// The trimmed string has the leading and training spaces (and tabs) removed
		/// </summary>
		/// <param name="binaryCmd">The commands to send to the controller.</param>
		/// <returns>A trimmed string of all responses for the given command telegram</returns>
		public string sBinaryCmdTrim(byte[] binaryCmd)
		{
			int nStatus;
			string sResponse = null;
			//Attempt the command
			nStatus = ecBinaryCommand(binaryCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo("sBinaryCmdTrim",
					"binaryCmd", binaryCmd.ToString()));
			}
			//If we don't throw an exception, the command worked okay
			if (sResponse.EndsWith(":"))
			{
				sResponse = sResponse.Remove(sResponse.Length - 1, 1); 
			}
			sResponse = sResponse.Trim();
			return sResponse;
		}

		/// <summary>
		/// Send a binary telegram to the DMC controller and discard the ascii response.
		/// This method is useful for selecting Axis, defin ing profile parameters such as PA, PR, SP, 
		///  setting variables, setting global variables, etc.  It can also be used to read variables.
		/// Because it uses gcommand, this method works with terminal and 2 way TCP/IP (Ethernet) communication.
		/// </summary>
		/// <param name="binaryCmd">array of bytes containing the commands to be sent to the controller. The buffer
		/// should end with ;, \" or \r as delimiter.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiBinaryCmdDiscard(byte[] binaryCmd)
		{
			int nStatus;
			string sResponse = null;

			nStatus = ecBinaryCommand(binaryCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nStatus, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiBinaryCmdDiscard", "binaryCmd", binaryCmd.ToString()));
			}

			if (!sResponse.EndsWith(":"))
			{
				throw new DMCException((int)DMCErrorCode.DMCError_UnrecognizedResponse, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiBinaryCmdDiscard", "binaryCmd", binaryCmd.ToString()));
			}
			return this;
		}

		/// <summary>
		/// Send a binary telegram of command to a controller and discard any responses.
		/// This method is useful for selecting Axis, defin ing profile parameters such as PA, PR, SP, 
		///  setting variables, setting global variables, etc.  It can also be used to read variables.
		/// Because it uses gcommand, this method works with terminal and 2 way TCP/IP (Ethernet) communication.
		/// </summary>
		/// <param name="binaryCmd">Telegram containing the commands to be sent to the controller. The buffer
		/// should end with ;, \" or \r as delimiter.</param>
		/// <returns>Error code status, </returns>
		public int ecBinaryCmdDiscard(byte[] binaryCmd)
		{
			int nStatus;
			string sResponse = null;

			nStatus = ecBinaryCommand(binaryCmd, out sResponse);
			if (nStatus != (int)DMCErrorCode.DMCError_None)
			{
				return nStatus;
			}

			if (sResponse.EndsWith(":"))
			{
				return (int)DMCErrorCode.DMCError_None;
			}
			else
			{
				return (int)DMCErrorCode.DMCError_UnrecognizedResponse;
			}
        }
        #endregion

        #region -- Public File Conversion Methods --
		//*******************************
		//***** File Conversion Methods *****
		//*******************************


		/// <summary>
		/// Converts a single telegram from an ascii string into a binary telegram (buffer).
		/// </summary>
		/// <param name="asciiCmd">The ascii command telegram to be converted</param>
		/// <param name="binaryCmd">Outputs the associated binary buffer.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiConvertAsciiCmdToBinary(string asciiCmd, out byte[] binaryCmd)
		{
			int nError = ecConvertAsciiCmdToBinary(asciiCmd, out binaryCmd);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiConvertAsciiCmdToBinary", "asciiCmd", asciiCmd));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Converts a single telegram from an ascii string into a binary telegram (buffer).
		/// </summary>
		/// <param name="asciiCmd">The ascii command telegram to be converted</param>
		/// <returns>The associated binary buffer.</returns>
		public byte[] byteConvertAsciiCmdToBinary(string asciiCmd)
		{
			int nError;
			byte[] binaryCmd = null;

			nError = ecConvertAsciiCmdToBinary(asciiCmd, out binaryCmd);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"byteConvertAsciiCmdToBinary", "asciiCmd", asciiCmd));
			}
			return binaryCmd;
		}

		/// <summary>
		/// Converts a single telegram from a binary telegram (buffer) to an ascii string.
		/// </summary>
		/// <param name="binaryCmd">The binary command telegram to be converted.</param>
		/// <param name="asciiCmd">Outputs the associated ascii responses.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiConvertBinaryCmdToAscii(byte[] binaryCmd, out string asciiCmd)
		{
			int nError = ecConvertBinaryCmdToAscii(binaryCmd, out asciiCmd);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiConvertBinaryCmdToAscii", "binaryCmd", binaryCmd.ToString()));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Converts a single telegram from a binary telegram (buffer) to an ascii string.
		/// </summary>
		/// <param name="binaryCmd">The binary command telegram to be converted.</param>
		/// <returns>The associated ascii responses.</returns>
		public string sConvertBinaryCmdToAscii(byte[] binaryCmd)
		{
			int nError;
			string asciiCmd = null;

			nError = ecConvertBinaryCmdToAscii(binaryCmd, out asciiCmd);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"sConvertBinaryCmdToAscii", "binaryCmd", binaryCmd.ToString()));
			}
			return asciiCmd;
		}

		/// <summary>
		/// Converts the entire contents of an ascii command file into a binary buffer.
		/// </summary>
		/// <param name="sAsciiInputFileName">The file containing the commands to convert.</param>
		/// <param name="sBinaryOutputFileName">The name of the file to put the results in.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiConvertAsciiCmdFileToBinary(string sAsciiInputFileName, string sBinaryOutputFileName)
		{
			int nError = ecConvertAsciiCmdFileToBinary(sAsciiInputFileName, sBinaryOutputFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiConvertAsciiCmdFileToBinary", "sAsciiInputFileName", sAsciiInputFileName, "sBinaryOutputFileName", sBinaryOutputFileName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Converts the entire contents of a binary file into an ascii command file.
		/// </summary>
		/// <param name="sBinaryInputFileName">The file containing the commands to convert.</param>
		/// <param name="sAsciiOutputFileName">The name of the file to put the results in.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiConvertBinaryCmdFileToAscii(string sBinaryInputFileName, string sAsciiOutputFileName)
		{
			int nError = ecConvertBinaryCmdFileToAscii(sBinaryInputFileName, sAsciiOutputFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiConvertBinaryCmdFileToAscii", "sBinaryInputFileName", sBinaryInputFileName, "sAsciiOutputFileName", sAsciiOutputFileName));
			}
			//If we got here, everything went okay
			return this;
		}

		/// <summary>
		/// Read a special binary command conversion file.
		/// </summary>
		/// <param name="sFileName">A special binary command conversion file (see pages 901-915 in the Command Reference).</param>
		/// <returns>Instance of this DMCAPI class.</returns>
		public DMCAPI apiReadSpecialBinaryCmdConversionFile(string sFileName)
		{
			int nError = ecReadSpecialBinaryCmdConversionFile(sFileName);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiReadSpecialBinaryCmdConversionFile", "sFileName", sFileName));
			}
			//If we got here, everything went okay
			return this;
		}
		#endregion

        #region -- Windows Message Handling Methods --
		//*******************************
		//***** Windows Message Handling Methods *****
		//*******************************

		/// <summary>
		/// Decipher a lparam to an unsolicited message string.
		/// </summary>
		/// <param name="lParam">The lparam to decipher.</param>
		/// <returns>The unsolicited message string, or empty string if no unsol msg.</returns>
        public unsafe string sGetUnsolicitedMsgFromLParam(IntPtr lParam)
		{
			try
			{
                // The cast to Int32 throws OverflowException when the pointer value does not fit
                // in 32 bits. The catch below reports that as DMCError_NoUnsolMsgForLParam.
                int iLParam = (Int32)lParam;
                sbyte* msg;
				//Allocate a null terminated string
                msg = (sbyte*) cs2cpp.allocateString(1024);

				//When packaging parameters for Platform Invoke of COM components, use fixed size strings - not varying length strings or the call will fail
				GetUnsolicitedMsgFromLParam(iLParam, msg); //clears unsol msg flag
			
				//Convert to a .NET string
				string sTemp = new string(msg);
				
				//Free the memory
				cs2cpp.freeString(msg);
				//Return it
                return sTemp;
			}
			catch (Exception)
			{
				//If non-unsolicited message event, we will always get here
				throw new DMCException((int)DMCErrorCode.DMCError_NoUnsolMsgForLParam, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"sGetUnsolicitedMsgFromLParam", "lParam", lParam.ToString()));
			}
		}

		/// <summary>
		/// Decipher a lparam to an unsolicited message string.
		/// </summary>
		/// <param name="lParam">The lparam to decipher.</param>
		/// <param name="sMsg">Outputs the unsolicited message string, or empty string if no unsol msg.</param>
		/// <returns>Instance of this DMCAPI class.</returns>
        public unsafe DMCAPI apiGetUnsolicitedMsgFromLParam(IntPtr lParam, out string sMsg)
		{
			try
			{
                int iLParam = (Int32)lParam;
                sbyte* msg;
				//Allocate a null terminated string
				
                msg = (sbyte*) cs2cpp.allocateString(1024);

				//When packaging parameters for Platform Invoke of COM components, use fixed size strings - not varying length strings or the call will fail
				GetUnsolicitedMsgFromLParam(iLParam, msg); //clears unsol msg flag
			
				//Convert to a .NET string
				sMsg = new string(msg);
				
				//Free the memory
				cs2cpp.freeString(msg);
				return this;
			}
			catch (Exception)
			{
				//If non-unsolicited message event, we will always get here
				throw new DMCException((int)DMCErrorCode.DMCError_NoUnsolMsgForLParam, m_nController, m_hDmc, DMCException.BuildParameterInfo(
                    "apiGetUnsolicitedMsgFromLParam", "lParam", lParam.ToString()));
			}
		}
		#endregion

        #region -- Public Native Methods --
		//*************************************
		//***** Native Methods *****
		//*************************************

        /// <summary>
        /// Clear both the input and output FIFOs of the controller
        /// </summary>
        /// <returns></returns>
		public DMCAPI apiClearFifos()
		{
			int nError = DMCClear(m_hDmc);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiClearFifos", "", ""));
			}
			//If we got here, everything went okay
			return this;
		}

		//Native to Veltevik DMC controller via GClear
		public int ecClearFifos()
		{
			return DMCClear(m_hDmc);
		}

		/// <summary>
		/// Perform a full system reset without resetting the ethernet chip. 
		/// Will not close communications to the controller.
		/// A white book called "DMC Series Quick Reference" lists all controller defaults.
		/// </summary>
		public DMCAPI apiReset()
		{
			int nError = DMCReset(m_hDmc);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiReset", "", ""));
			}
			//If we got here, everything went okay
			return this;
		}

		//Native to Veltevik DMC controller via GReset
		public int ecReset()
		{
			return DMCReset(m_hDmc);
		}

		/// <summary>
		/// Perform a full system reset including resetting the ethernet chip. 
		/// Will close all communications to the controller. 
		/// A white book called "DMC Series Quick Reference" lists all controller defaults.
		/// </summary>
		public DMCAPI apiMasterReset()
		{
			int nError = DMCMasterReset(m_hDmc);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiMasterReset", "", ""));
			}
			//If we got here, everything went okay
			return this;
		}	

		//Native to Veltevik DMC controller via GMasterReset
		public int ecMasterReset()
		{
			return DMCMasterReset(m_hDmc);
		}

		/// <summary>
		/// Turn the diagnostic routines off during operation. This speeds throughput.
		/// See GDiagnosticsOn to reactivate the diagnostics.
		/// Only effects an open connection via this method
		/// </summary>
		public DMCAPI apiDiagnosticsOff()
		{
			int nError = DMCDiagnosticsOff(m_hDmc);
			if (nError != (int)DMCErrorCode.DMCError_None)
			{
				throw new DMCException(nError, m_nController, m_hDmc, DMCException.BuildParameterInfo(
					"apiDiagnosticsOff", "", ""));
			}
			//If we got here, everything went okay
			return this;
		}

		//Native to Veltevik DMC controller via GDiagnosticsOff
		public int ecDiagnosticsOff()
		{
			return DMCDiagnosticsOff(m_hDmc);
		}
		#endregion

        #region -- Public Event Methods --
        /// <summary>
		/// Open communication using the Veltevik Thunk enabling events.
		/// </summary>
		/// <param name="nControllerNum">The controller number to configure.</param>
		/// <param name="EventMask">Mask specifying which event messages you wish to enable.</param>
		/// <returns>this on success exception on failure.</returns>
		public DMCAPI apiOpenWithEventsEnabled(int nControllerNum, DMCEIEventMask EventMask)
		{
			int nError;

			if (m_bUsingEvents)
			{
				throw new DMCException((int)DMCErrorCode.DMCError_Busy, nControllerNum, 0, DMCException.BuildParameterInfo("apiOpenWithEventsEnabled",
					"nControllerNum", nControllerNum.ToString()));
			}
			else
			{
				m_bUsingEvents = true;
				m_bDispatchMsgs = false; //If you need message processing create another thunk with different thread ID and using a wizard add calls to your dispatching routine.

				m_pEventRelay = new ThreadWithState(this);
				m_pThrdEventRelay = new System.Threading.Thread(new System.Threading.ThreadStart(m_pEventRelay.EventRelayProc));
				m_pThrdEventRelay.Start();

				nError = 0;
				// The worker thread sets m_bWorkerThreadIsReady only after it has stored its
				// thread id, so m_nWorkerThreadId is not usable until this loop exits. The loop
				// polls every 500 ms and gives up after seven sleeps (nError 0 through 6), about
				// 3.5 seconds, then aborts the thread and throws.
				while (!m_bWorkerThreadIsReady)
				{
					System.Threading.Thread.Sleep(500);
					if (nError > 5)
					{
						m_pThrdEventRelay.Abort();
						throw new DMCMoreException("apiOpenWithEventsEnabled failed to start a required worker thread.", null);
					}
					nError += 1;
				}
                
				DMCAPI aDMC;
				try
				{
					// The handle is opened against the worker thread's id, so interrupt and
					// unsolicited messages are posted to that thread's queue and not to the
					// caller's.
					aDMC = apiOpen2(nControllerNum, m_nWorkerThreadId);
					m_EventMask = EventMask;
					SetEventMask();
				}
				catch (DMCException)
				{
                    // The event state is cleared here, so either apiOpenWithEventsEnabled overload
                    // can start a new relay thread on this instance.
                    m_bUsingEvents = false; //Cleanup by having no event messages
					m_bWorkerThreadIsReady = false;
					m_bDispatchMsgs = false;
					m_pEventRelay = null;
                    
					// Tell the worker thread to exit before we delete it.
					PostThreadMessageA((uint)m_nWorkerThreadId, WM_QUIT, 0u, 0); 
					m_pThrdEventRelay = null;

					throw new DMCMoreException(string.Format("An DMCException occurred while trying to open a communication handle to the controller number:{0}",
                        nControllerNum.ToString()), null);
				}
				return aDMC;
			}
		}

		/// <summary>
		/// Open communication using the Veltevik Thunk enabling events.
		/// </summary>
		/// <param name="sDescription">The description field specifies an Ethernet address of the form “###.###.###.###”, or “COM###” to specify a communications port.</param>
		/// <param name="EventMask">Mask specifying which event messages you wish to enable.</param>
		/// <returns>this on success exception on failure.</returns>
		public DMCAPI apiOpenWithEventsEnabled(string sDescription, DMCEIEventMask EventMask)
		{
			int nError;

			if (m_bUsingEvents)
			{
				throw new DMCException((int)DMCErrorCode.DMCError_Busy, 0, 0, DMCException.BuildParameterInfo("apiOpenWithEventsEnabled",
					"sDescription", sDescription));
			}
			else
			{
				m_bUsingEvents = true;
				m_bDispatchMsgs = false; //If you need message processing create another thunk with different thread ID and using a wizard add calls to your dispatching routine.

                m_pEventRelay = new ThreadWithState(this);
				m_pThrdEventRelay = new System.Threading.Thread(new System.Threading.ThreadStart(m_pEventRelay.EventRelayProc));
				m_pThrdEventRelay.Start();

				nError = 0;
				// The wait here matches the controller-number overload: seven 500 ms sleeps at
				// most before the thread is aborted and a DMCMoreException is thrown.
				while (!m_bWorkerThreadIsReady)
				{
					System.Threading.Thread.Sleep(500);
					if (nError > 5)
					{
						m_pThrdEventRelay.Abort();
						throw new DMCMoreException("apiOpenWithEventsEnabled failed to start a required worker thread.", null);
					}
					nError += 1;
				}
                
				DMCAPI aDMC;
				try
				{
					// apiOpenDesc2 returns this, so aDMC is this same instance once the handle is
					// open.
					aDMC = apiOpenDesc2(sDescription, m_nWorkerThreadId);
					m_EventMask = EventMask;
					SetEventMask();
				}
				catch (DMCException)
				{
                    // As in the other overload, the event state is cleared after a failed open.
                    m_bUsingEvents = false;
					m_bWorkerThreadIsReady = false;
					m_bDispatchMsgs = false;
					m_pEventRelay = null;
                    
					// Tell the worker thread to exit before we delete it.
					PostThreadMessageA((uint)m_nWorkerThreadId, WM_QUIT, 0u, 0);
					m_pThrdEventRelay = null;

					throw new DMCMoreException(string.Format("An DMCException occurred while trying to open a communication handle to the controller with description string:{0}",
                        sDescription), null);
				}
				return aDMC;
			}
		}

		/// <summary>
		/// enables or re-enables events for this instance of DMC.
		/// Events must be enabled before hand.
		/// </summary>
		/// <returns>nothing</returns>
		public void ReEnableEvents()
		{
			// This does nothing unless events were enabled, and it resends the mask stored at open
			// time.
			if (m_bUsingEvents)
			{
				SetEventMask();
			}
		}

		/// <summary>
		/// The DMCEIEventMask value packs two fields. Bits 0-15 are the user mask and bits 16-23
		/// are the prefix. For example 0x00030005 gives nUserMask 5 and nPrefix 3, and the command
		/// sent is "EI 5,3".
		/// </summary>
		private void SetEventMask()
		{
			int nUserMask = (int)m_EventMask & 0x0000FFFF;
			int nPrefix = ((int)m_EventMask >> 16)& 0x000000FF;

			// The two-argument EI form is used only when the prefix byte is nonzero. With a zero
			// prefix and a zero user mask, no command is sent.
			if (nPrefix > 0)
			{
				// The status from ecCmdDiscard is not checked, so a failed EI does not raise an
				// error from SetEventMask.
				ecCmdDiscard(string.Format("EI {0},{1}", nUserMask.ToString(), nPrefix.ToString()));
			}
			else
			{
				if (nUserMask > 0)
				{
					ecCmdDiscard(string.Format("EI {0}", nUserMask.ToString()));
				}
			}
		}
		#endregion

		#region -- Private Workerthread Event Relay Procedures --
		//private workerthread used for event notification
		private class ThreadWithState
		{
			// State information used in the task.
			public DMCAPI m_pAPI;

			// The constructor obtains the state information.
			public ThreadWithState(DMCAPI pAPI)
			{
				m_pAPI = pAPI;
			}

			// The thread procedure performs the task.
			public void EventRelayProc()
			{
				DMCAPI pDMC;
				int i;
				DMCThreadWaitMsgType ThreadWaitMsgType;

				try
				{
					// The id is stored before m_bWorkerThreadIsReady is set, because the opening
					// thread reads it as soon as the flag turns true.
					m_pAPI.m_nWorkerThreadId = (int)GetCurrentThreadId();
					// MsgCommHasClosed is the starting value, so if the wait call returns false
					// without updating the type, the loop exits after one pass.
					ThreadWaitMsgType = DMCThreadWaitMsgType.MsgCommHasClosed;
					string sMsg = "";
					int nEventNumber = 0;

					m_pAPI.m_bWorkerThreadIsReady = true;

					//Wait for UnsolMsg or UserInterrupt Msgs
					while (true)
					{
						pDMC = m_pAPI;
						// The wait blocks until a message arrives. It reports the message kind
						// through ThreadWaitMsgType and fills either nEventNumber or sMsg.
						if (pDMC.boolThreadWaitForUnsolicitedOrInterruptMsg(ref nEventNumber, out sMsg, pDMC.m_bDispatchMsgs, ref ThreadWaitMsgType))
						{
							if (ThreadWaitMsgType == DMCThreadWaitMsgType.UnsolicitedMsgRecvd)
							{
								if (sMsg.Length > 0)
								{
									// When no UnsolMsg handler is attached, the unsolicited text
									// is dropped rather than queued.
									if (m_pAPI.m_delUnsolMsg != null)
									{
										string[] sReturn;

										char[] carDelimiter = "\r\n".ToCharArray();
										// Splitting on both '\r' and '\n' with RemoveEmptyEntries
										// turns "A\r\nB\r\n" into {"A","B"}. Each line is raised
										// as its own UnsolMsg event, in arrival order.
										sReturn = sMsg.Split(carDelimiter, StringSplitOptions.RemoveEmptyEntries);
										//split of remove empty dont remove trailer and leader space and returns on EH so trim
										for (i = 0; i < sReturn.Length; i++)
										{
											sReturn[i] = sReturn[i].Trim();
										}
										for (i = 0; i < sReturn.Length; i++)
										{
											UnsolMsgEventArgs e = new UnsolMsgEventArgs(sReturn[i]);
											pDMC = m_pAPI;
											pDMC.raise_UnsolMsg(pDMC, e);
										}
									}
								}
							}
							else if (ThreadWaitMsgType == DMCThreadWaitMsgType.InterruptMsgRecvd) //Limit Switch, Excess Position, Motion Complete, Stop, Input Interrupt, User Interrupt
							{
								// Event numbers that no case matches are ignored with no event
								// raised.
								switch (nEventNumber)
								{
									case 192: //Limit switch
									{
										pDMC = m_pAPI;
										pDMC.raise_LimitSwitch(pDMC, new LimitSwitchEventArgs());
										break;
									}
									case 200: //Excess position error
									{
										pDMC = m_pAPI;
										pDMC.raise_ExcessPosition(pDMC, new ExcessPosEventArgs());
										break;
									}
									case 208: //Motion complete
									case 209:
									case 210:
									case 211:
									case 212:
									case 213:
									case 214:
									case 215:
									case 216:
									{
										// The event number is cast straight to
										// DMCMotionCompleteAxis, so 208-216 must stay in step with
										// that enum's values.
										MotionCompleteEventArgs e = new MotionCompleteEventArgs((DMCMotionCompleteAxis)nEventNumber);
										pDMC = m_pAPI;
										pDMC.raise_MotionComplete(pDMC, e);
										break; 
									}
									case 219: //Application program stopped
									{
										pDMC = m_pAPI;
										pDMC.raise_AppProgStopped(pDMC, new AppProgStoppedEventArgs());
                                        break;
									}
									case 225: //Input interrupt
									case 226:
									case 227:
									case 228:
									case 229:
									case 230:
									case 231:
									case 232:
                                    {
										// The event number is cast straight to
										// DMCInputLineInterrupt, so 225-232 must stay in step with
										// that enum's values.
										InputInterruptEventArgs e = new InputInterruptEventArgs((DMCInputLineInterrupt)nEventNumber);
										pDMC = m_pAPI;
										pDMC.raise_InputInterrupt(pDMC, e);
										break; 
									}
									case 240: //User interrupt
									case 241:
									case 242:
									case 243:
									case 244:
									case 245:
									case 246:
									case 247:
									case 248:
									case 249:
									case 250:
									case 251:
									case 252:
									case 253:
									case 254:
									case 255:
									{
										// The raw event number is passed as UserCode, so handlers
										// see 240-255 and not 0-15.
										UserInterruptEventArgs e = new UserInterruptEventArgs(nEventNumber);
										pDMC = m_pAPI;
										pDMC.raise_UIMsg(pDMC, e);
										break;
									}
								}
							}
						}
						// The loop checks this type even when the wait returned false, so a closed
						// connection ends the thread either way.
						if (ThreadWaitMsgType == DMCThreadWaitMsgType.MsgCommHasClosed)
						{
							break;
						}
					}
				}
				catch (System.Threading.ThreadAbortException)
				{
					//Swallow this exception
				}
				catch (Exception e)
				{
					throw e;
				}
			}
		}
		#endregion
		public delegate void UnsolicitedMessageHandler(object sender, UnsolMsgEventArgs e);
		public delegate void UserInterruptHandler(object sender, UserInterruptEventArgs e);
		public delegate void MotionCompleteHandler(object sender, MotionCompleteEventArgs e);
		public delegate void LimitSwitchHandler(object sender, LimitSwitchEventArgs e);
		public delegate void AppProgStoppedHandler(object sender, AppProgStoppedEventArgs e);
		public delegate void InputInterruptHandler(object sender, InputInterruptEventArgs e);
		public delegate void ExcessPosInterruptHandler(object sender, ExcessPosEventArgs e);

		#region -- Event Classes --
		public class UnsolMsgEventArgs : EventArgs
		{
			//EventArgs for DMC UnsolMsg event
			[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string m_sMsg;

			public UnsolMsgEventArgs(string sMsg)
			{
				m_sMsg = sMsg;
			}

			public string sMsg
			{
				get { return m_sMsg; }
			}
		}

		public class UserInterruptEventArgs : EventArgs
		{
			//EventArgs for DMC UserInterrupt event
			[DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_nUserCode;

			public UserInterruptEventArgs(int nUserCode)
			{
				m_nUserCode = nUserCode;
			}

			public int UserCode
			{
				get { return m_nUserCode; }
			}
		}

		public class MotionCompleteEventArgs : EventArgs
		{
			//EventArgs for DMC Motion Complete event
			[DebuggerBrowsable(DebuggerBrowsableState.Never)] private DMCMotionCompleteAxis m_enumAxis;

			public MotionCompleteEventArgs(DMCMotionCompleteAxis enumAxis)
			{
				m_enumAxis = enumAxis;
			}

			public DMCMotionCompleteAxis Axis
			{
				get { return m_enumAxis; }
			}
		}

		public class LimitSwitchEventArgs : EventArgs
		{
			//EventArgs for DMC Limit Switch event
		}

		public class AppProgStoppedEventArgs : EventArgs
		{
			//EventArgs for DMC Application Program Stopped event
		}

		public class InputInterruptEventArgs : EventArgs
		{
			//EventArgs for DMC Input Interrupt event
			private DMCInputLineInterrupt m_enumInput;

			public InputInterruptEventArgs(DMCInputLineInterrupt enumInput)
			{
				m_enumInput = enumInput;
			}

			public DMCInputLineInterrupt InputInterrupt
			{
				get { return m_enumInput; }
			}
		}

		public class ExcessPosEventArgs : EventArgs
		{
		}
		#endregion
	}
}
