/*
 * Runs a multi-layer print job on its own thread and moves the carriage and gantry while a
 * five-stage swath pipeline feeds it. For each layer, PrintControl loads an image cache and an
 * optional mask, works out carriage and gantry positions and lamp timing, and starts worker
 * threads for cache fill, head fill, transpose, carriage swath building and swath sending. These
 * threads pass work along through six auto-reset wait handles. The control loop uses the
 * swathsBuilt and swathsOnCarriage counters, which the workers update, to pace its passes. After
 * the passes it runs cure passes, homes the carriage and raises a finished, stopped or error
 * event, while stopFlag and threadStopFlag end the control loop and the workers. Gantry targets in
 * inches become motor counts by linear interpolation between entries of a gantry profile table.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Iris.Head;
using VeltaDex.Global;
using VeltaDex.Motion;
using VeltaDex.Print;
using VeltaDex.Image;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;

namespace VeltaDex.Iris
	{
		/// <summary>
		/// Implements the log interface through the LogEvent event and the two FireLogEvent
		/// overloads. Handlers for every event here run on the print control thread.
		/// </summary>
		public class IrisPrintControl : IDisposable, VeltaDex.Global.ILog
		{

			private static object printSyncLock = new object();

			/// <summary>Event fired when print starts - this event is fired on the print control 
			/// thread, so the subscriber must return control to the caller as soon as possible.
			/// </summary>
			public event EventHandler<PrintEventArgs> PrintStartedEvent;

			/// <summary>Event fired when print completes - this event is fired on the print control 
			/// thread, so the subscriber must return control to the caller as soon as possible.
			/// </summary>
			public event EventHandler<PrintEventArgs> PrintFinishedEvent;

			/// <summary>Event fired when print stops - this event is fired on the print control 
			/// thread, so the subscriber must return control to the caller as soon as possible.
			/// </summary>
			public event EventHandler<PrintEventArgs> PrintStoppedEvent;

			/// <summary>Event fired when print stops because of error - this event is fired on the print control 
			/// thread, so the subscriber must return control to the caller as soon as possible.
			/// </summary>
			public event EventHandler<PrintEventArgs> PrintErrorEvent;

			/// <summary>Event fired after the manager module events are complete</summary>
			public event EventHandler<PrintInitEventArgs> PrintInitEvent;

			/// <summary>
			/// Raised once per layer before the head lines are set up. The print thread then blocks
			/// on PrePrintInitFinished, so a handler or StopPrint must set that handle or the layer
			/// does not continue.
			/// </summary>
			public event EventHandler<PrintInitEventArgs> PrintHeadSetupEvent;

			/// <summary>Event fired after each print pass completes</summary>
			public event EventHandler PrintPassFinishedEvent;

			/// <summary>Event fired if the print is still running when the completion time expires</summary>
			public event EventHandler PrintTooLongEvent;

			/// <summary>Event fired when a print error occurs</summary>
			public event EventHandler PrintAlarmEvent;

			/// <summary>
			/// Auto-reset handle that each layer waits on twice, after PrintHeadSetupEvent and
			/// after PrintInitEvent. StopPrint sets it so that a waiting print thread wakes and
			/// sees stopFlag.
			/// </summary>
			public readonly EventWaitHandle PrePrintInitFinished = new EventWaitHandle(false, EventResetMode.AutoReset);

			/// <summary>
			/// Set at the end of StartPrintPass to the pass's gantry destination in inches times
			/// the encoder steps per inch.
			/// </summary>
			private long previousGantryDestinationMicrons = 0;
			/// <summary>
			/// Written by every CalculateMotorCount call. The Y value equals the X value plus the
			/// orthogonality adjustment passed in.
			/// </summary>
			public long XPreviousMicronDestination;
			public long YPreviousMicronDestination;
			/// <summary>
			/// Holds the message of the exception that ended a layer and is placed in the text of
			/// PrintErrorEvent.
			/// </summary>
			private string lastErrorMessage = "";

			private IrisDMCMotion motion;
			/// <summary>
			/// Whether or not the printer should pause between print passes.
			/// </summary>
			public bool DoPrintTempDelay;
			/// <summary>
			/// The time the printer should wait between print passes.
			/// </summary>
			public TimeSpan PrintTempDelay;
			/// <summary>
			/// The time to wait before reenabling the heater.
			/// </summary>
			public TimeSpan PrintHeaterDisableDuration;
			/// <summary>
			/// Receives head fills, swath building and sending, trigger points, shutters and lamp
			/// power.
			/// </summary>
			private IrisCarriage carriage;
			/// <summary>
			/// Private copy of the profile table, searched by FindProfileIndex and interpolated by
			/// CalculateMotorCount.
			/// </summary>
			private List<IrisGantryProfilePosition> gantryProfile;
			/// <summary>
			/// Only HeatersOn and HeatersOff are called. HeatersOff runs before a final print, and
			/// HeatersOn runs when the timer elapses or in the finally block.
			/// </summary>
			private TTecTending tendingManager;

			/// <summary>
			/// Factor applied to every gantry advance in StartPrintPass. It defaults to 1.0, and a
			/// value of 1.01 makes each advance 1% longer.
			/// </summary>
			private double mediaAdvanceAdjustment;
			/// <summary>
			/// Replaced at the start of each layer by PrintAlignment.LeftRightAdjustment. It is
			/// added in full to the right print trigger and by half to the right gantry trigger.
			/// </summary>
			private double rightLeftAdjustment;
			/// <summary>
			/// Ends the control loop and the cure passes. Its value after the layer loop decides
			/// whether a finished event or a stopped/error event is raised.
			/// </summary>
			private bool stopFlag;
			private bool printThreadRunning;
			/// <summary>
			/// Tells the pipeline worker threads to exit. It is set in each layer's finally block
			/// and cleared at the start of the next layer.
			/// </summary>
			private bool threadStopFlag;
			private bool useWhiteMask;
			/// <summary>
			/// Set by the RightLeftAdjustment setter and cleared when PrintControl starts.
			/// </summary>
			private bool rightLeftHasChanged;
			private string dumpFileFront = "";
			private StreamWriter gantryDump;
			/// <summary>
			/// Counts swaths sent to the carriage that have not yet printed. The send thread
			/// increments it and keeps it below 5. The control thread decrements it after each
			/// pass's last drop, and once for the spit swath.
			/// </summary>
			private int swathsOnCarriage;
			/// <summary>
			/// Counts swaths the mux thread has built that have not been consumed. StartPrintPass
			/// and FirePrePrintSpitSwath decrement it, so it is changed only through Interlocked.
			/// </summary>
			private int swathsBuilt;
			/// <summary>
			/// Added to the Y destination in steps for every motor count calculation done during a
			/// print.
			/// </summary>
			private int gantryOrthagonalityMicronAdjustment;

			/// <summary>
			/// Runs PrintControl. Each StartPrint call replaces it.
			/// </summary>
			private Thread printControlThread;
			/// <summary>
			/// These five pipeline threads are created per layer by InitThreads and set to null by
			/// StopThreads once they have exited.
			/// </summary>
			private Thread cacheFillThread;
			private Thread headFillThread;
			private Thread headSwathThread;
			private Thread carriageSwathThread;
			private Thread sendSwathThread;

			/// <summary>
			/// Per-layer carriage and gantry geometry built by InitMoveBlock. StartPrintPass takes
			/// it by ref so that changes to GantryLineAccumulator carry over from pass to pass.
			/// </summary>
			internal struct PrintPassMoveInfo
			{
				/// <summary>
				/// All distances in this struct are in inches, based on the carriage and gantry
				/// positions computed in InitMoveBlock.
				/// </summary>
				public double LeftImageEdge;
				public double TopGantryPosition;
				public double BottomGantryPosition;
				public double MaxGantryPosition;
				public double ImageWidth;
				public double ImageHorizontalDPI;
				public double ImageVerticalDPI;
				/// <summary>
				/// Carriage positions where printing starts and stops. For an EvenOdd print the
				/// right trigger is one column shorter than the image width.
				/// </summary>
				public double LeftPrintTrigger;
				public double RightPrintTrigger;

				public double LeftDestination;
				public double RightDestination;
				public double LeftGantryTrigger;
				public double RightGantryTrigger;

				// super-resolution
				public double SingleColumnPush;
				/// <summary>
				/// Triggers shifted one column (SingleColumnPush) to the right, used in EvenOdd
				/// mode for passes whose interlace phase is 1.
				/// </summary>
				public double LeftPrintTriggerPushed;
				public double RightPrintTriggerPushed;
				public int MaskInterleave;
				public int InterleaveMoveCount;
				public bool MoveEvenColumn;
				/// <summary>
				/// Running total of image lines advanced. Dividing it by ImageVerticalDPI gives the
				/// gantry offset in inches from the starting edge.
				/// </summary>
				public long GantryLineAccumulator;
				public bool EvenOdd;
				public bool PrintBackwards;
				/// <summary>
				/// The print mode block for the current pass. It follows NextControlBlockIndex
				/// after every print pass and cure pass.
				/// </summary>
				public PrintPassControlBlock PrintModePassBlock;
			}
			/// <summary>
			/// Pipeline handshakes. Cache fill signals head fill, head fill signals transpose and
			/// cache fill, transpose signals head fill and mux, and mux signals transpose. Because
			/// they are auto-reset, each Set releases only one waiting thread.
			/// </summary>
			EventWaitHandle sigCacheFillDone = new EventWaitHandle(false, EventResetMode.AutoReset);
			EventWaitHandle sigHeadFillDoneStartCacheFill = new EventWaitHandle(false, EventResetMode.AutoReset);
			EventWaitHandle sigHeadFillDoneStartTranspose = new EventWaitHandle(false, EventResetMode.AutoReset);
			EventWaitHandle sigTransposeDoneStartHeadFill = new EventWaitHandle(false, EventResetMode.AutoReset);
			EventWaitHandle sigTransposeDoneStartMux = new EventWaitHandle(false, EventResetMode.AutoReset);
			EventWaitHandle sigMuxDoneStartTranspose = new EventWaitHandle(false, EventResetMode.AutoReset);

			/// <summary>
			/// Copies the profile into a new list, so later changes to the caller's list do not
			/// change the positions computed here. The media advance factor starts at 1.0 and the
			/// left-right adjustment at 0.
			/// </summary>
			public IrisPrintControl(IrisDMCMotion motionControl, TTecTending tendingManager, IrisCarriage carriageControl, List<IrisGantryProfilePosition> profile)
			{
				motion = motionControl;
				this.tendingManager = tendingManager;
				carriage = carriageControl;
				gantryProfile = new List<IrisGantryProfilePosition>(profile);
				rightLeftAdjustment = 0.0;
				mediaAdvanceAdjustment = 1.0;
				stopFlag = false;
				printThreadRunning = false;
				threadStopFlag = false;
				useWhiteMask = false;
				rightLeftHasChanged = false;
			}

			/// <summary>
			/// Raises both stop flags, then aborts and joins each worker thread that has been
			/// started, and the control thread last. Threads that StopThreads has already set to
			/// null are skipped.
			/// </summary>
			public void Dispose()
			{
				stopFlag = true;
				threadStopFlag = true;
				if (cacheFillThread != null && cacheFillThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					cacheFillThread.Abort();
					cacheFillThread.Join();
				}
				if (headFillThread != null && headFillThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					headFillThread.Abort();
					headFillThread.Join();
				}
				if (headSwathThread != null && headSwathThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					headSwathThread.Abort();
					headSwathThread.Join();
				}
				if (carriageSwathThread != null && carriageSwathThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					carriageSwathThread.Abort();
					carriageSwathThread.Join();
				}
				if (sendSwathThread != null && sendSwathThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					sendSwathThread.Abort();
					sendSwathThread.Join();
				}
				if (printControlThread != null)
				{
					printControlThread.Abort();
					printControlThread.Join();
				}
			}

			/// <summary>
			/// Replaces the table reference. CalculateMotorCount reads gantryProfile on every call,
			/// so the new table applies from the next position calculation, even during a print.
			/// </summary>
			public void SetNewGantryProfile(List<IrisGantryProfilePosition> profile)
			{
				gantryProfile = new List<IrisGantryProfilePosition>(profile);
			}

			/// <summary>
			/// Each Fire helper checks whether its event has subscribers and, if it has, invokes it
			/// with this object as sender.
			/// </summary>
			private void FirePrintInitEvent(PrintInitEventArgs e)
			{
				FirePrintInitEvent(this, e);
			}
			private void FirePrintInitEvent(object sender, PrintInitEventArgs e)
			{
				if (PrintInitEvent != null)
				{
					PrintInitEvent(sender, e);
				}
			}
			private void FirePrintHeadSetupEvent(PrintInitEventArgs e)
			{
				FirePrintHeadSetupEvent(this, e);
			}
			private void FirePrintHeadSetupEvent(object sender, PrintInitEventArgs e)
			{
				if (PrintHeadSetupEvent != null)
				{
					PrintHeadSetupEvent(sender, e);
				}
			}
			private void FirePrintStartedEvent(PrintEventArgs e)
			{
				FirePrintStartedEvent(this, e);
			}
			private void FirePrintStartedEvent(object sender, PrintEventArgs e)
			{
				if (PrintStartedEvent != null)
				{
					PrintStartedEvent(sender, e);
				}
			}
			private void FirePrintFinishedEvent(PrintEventArgs e)
			{
				FirePrintFinishedEvent(this, e);
			}
			private void FirePrintFinishedEvent(object sender, PrintEventArgs e)
			{
				if (PrintFinishedEvent != null)
				{
					PrintFinishedEvent(sender, e);
				}
			}
			private void FirePrintStoppedEvent(PrintEventArgs e)
			{
				FirePrintStoppedEvent(this, e);
			}
			private void FirePrintStoppedEvent(object sender, PrintEventArgs e)
			{
				if (PrintStoppedEvent != null)
				{
					PrintStoppedEvent(sender, e);
				}
			}
			private void FirePrintErrorEvent(PrintEventArgs e)
			{
				FirePrintErrorEvent(this, e);
			}
			private void FirePrintErrorEvent(object sender, PrintEventArgs e)
			{
				if (PrintErrorEvent != null)
				{
					PrintErrorEvent(sender, e);
				}
			}
			/// <summary>
			/// Handlers receive null as the EventArgs argument.
			/// </summary>
			private void FirePrintPassFinishedEvent()
			{
				FirePrintPassFinishedEvent(this, null);
			}
			private void FirePrintPassFinishedEvent(object sender, EventArgs e)
			{
				if (PrintPassFinishedEvent != null)
				{
					PrintPassFinishedEvent(sender, e);
				}
			}
			private void FirePrintTooLongEvent()
			{
				if (PrintTooLongEvent != null)
				{
					PrintTooLongEvent(this, null);
				}
			}
			/// <summary>
			/// Handlers are invoked only when at least one is subscribed.
			/// </summary>
			public void FireLogEvent(LogEventArgs e)
			{
				if (LogEvent != null)
				{
					LogEvent(this, e);
				}
			}
			public void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay)
			{
				if (LogEvent != null)
				{
					LogEvent(this, new LogEventArgs(eventSource, eventMessage, eventEntryType, id, eventCategory, statusDisplay));
				}
			}
			public event LogEventDelegate<LogEventArgs> LogEvent;

			/// <summary>
			/// Starts the print process
			/// </summary>
			/// <param name="printInfo">Information about the images to print</param>
			public void StartPrint(IEnumerable<SinglePrintInfo> printInfo)
			{
				if (printControlThread != null && printControlThread.IsAlive)
				{
					stopFlag = true;
					threadStopFlag = true;
					printControlThread.Join();
				}
				printControlThread = new Thread(delegate() { PrintControl(printInfo); });
				printControlThread.Name = "PrintControlThread";
				printControlThread.Priority = ThreadPriority.AboveNormal;
				printControlThread.Start();
			}


			/// <summary>
			/// Pads the cache with prependLineCount blank lines and signals that the first block is
			/// ready. After each head fill it retires the current block's PostPrintImageAdvance
			/// lines and follows the same block chain as head fill. If no lines remain,
			/// sigCacheFillDone is not set, so head fill gets no more work and no further swaths
			/// are built.
			/// </summary>
			private void CacheFillThreadRun(ImageCache imgCache, PhaseMaskCollection phaseMask, PrintMode pMode, Mask printMask, int prependLineCount)
			{
				int passIndex = 0;
				InitCache(imgCache, phaseMask, prependLineCount, printMask);
				sigCacheFillDone.Set();
				while (!threadStopFlag)
				{
					sigHeadFillDoneStartCacheFill.WaitOne();
					if (threadStopFlag)
					{
						break;
					}
					// Retiring lines also advances the mask phases, either by the retired count or
					// by the next rolled value.
					UpdateImageCache(imgCache, phaseMask, pMode.ControlBlockList[passIndex].PostPrintImageAdvance, printMask);
					passIndex = pMode.ControlBlockList[passIndex].NextControlBlockIndex;
					if (imgCache.LinesInCache > 0)
					{
						sigCacheFillDone.Set();
					}
					else
					{
						Thread.Sleep(2);
					}
				}
			}

			/// <summary>
			/// First loads the heads with the spit pattern and passes it to transpose. Then, for
			/// each block, it fills the heads from the cache, frees the cache thread to advance and
			/// transpose to start. It waits for transpose to take the data before refilling, so the
			/// head buffers are never overwritten while in use.
			/// </summary>
			private void HeadFillThreadRun(ImageCache imgCache, PhaseMaskCollection phaseMask, PrintMode pMode, int prePrintSpitCount, int prePrintSpitCountWhite)
			{
				PrintPassControlBlock currentBlock;
				int passIndex;
				bool horizontalInterlace = false;

				passIndex = 0;
				if (!threadStopFlag)
				{
					// The spit fill happens before any cache data is used and produces the first
					// swath the carriage fires.
					carriage.FillHeadsForSpit(imgCache.SourceColorMap, prePrintSpitCount, prePrintSpitCountWhite);
					sigHeadFillDoneStartTranspose.Set();
					sigTransposeDoneStartHeadFill.WaitOne();
				}
				// An interlace count above 1 turns on horizontal interlace for every fill in this
				// layer.
				if (pMode.HorizontalInterlace > 1)
				{
					horizontalInterlace = true;
				}
				currentBlock = pMode.ControlBlockList[0];
				while (!threadStopFlag)
				{
					sigCacheFillDone.WaitOne();
					if (threadStopFlag)
					{
						break;
					}
					bool useMasks = false;
					// Phase masks are used only when both the print mode lists mask phases and the
					// collection has at least one phase. Otherwise the non-mask overload gets the
					// pass index and pass count.
					if (pMode.MaskPhaseIndexList != null && pMode.MaskPhaseIndexList.Count > 0 && phaseMask != null && phaseMask.NumberOfPhases > 0)
					{
						useMasks = true;
					}
					if (useMasks)
					{
						carriage.FillHeadsFromCache(imgCache, phaseMask[0], 0, currentBlock.TopLine, currentBlock.BottomLine, currentBlock.TopLineB, currentBlock.BottomLineB, currentBlock.PrintReverseFlag, horizontalInterlace, currentBlock.HorizontalInterlacePhase);

					}
					else
					{
						carriage.FillHeadsFromCache(imgCache, phaseMask, passIndex, pMode.HorizontalInterlace, pMode.NumberOfPasses, pMode.ImageVerticalDPI, currentBlock.TopLine, currentBlock.BottomLine, currentBlock.TopLineB, currentBlock.BottomLineB, currentBlock.PrintReverseFlag, horizontalInterlace, currentBlock.HorizontalInterlacePhase);
					}
					sigHeadFillDoneStartCacheFill.Set();
					sigHeadFillDoneStartTranspose.Set();
					sigTransposeDoneStartHeadFill.WaitOne();
					// passIndex counts passes one by one, while currentBlock follows the
					// NextControlBlockIndex chain.
					passIndex++;


					currentBlock = pMode.ControlBlockList[currentBlock.NextControlBlockIndex];
				}
			}

			/// <summary>
			/// Turns head data into head swaths. The first swath, the spit swath, is always made in
			/// the forward direction. Each later swath uses the current block's reverse flag, and
			/// the thread waits for the mux stage to finish before taking the next head fill.
			/// </summary>
			private void TransposeThreadRun(PrintMode pMode)
			{
				sigHeadFillDoneStartTranspose.WaitOne();
				if (!threadStopFlag)
				{
					carriage.MakeHeadSwaths(false, 0, 0);
					sigTransposeDoneStartHeadFill.Set();
					sigTransposeDoneStartMux.Set();
					sigMuxDoneStartTranspose.WaitOne();
				}
				PrintPassControlBlock currentBlock = pMode.ControlBlockList[0];
				while (!threadStopFlag)
				{
					sigHeadFillDoneStartTranspose.WaitOne();
					if (threadStopFlag)
					{
						break;
					}

					carriage.MakeHeadSwaths(currentBlock.PrintReverseFlag, 0, 0);
					sigTransposeDoneStartHeadFill.Set();
					// Pauses of 50 ms come after freeing head fill and after signalling the mux
					// stage.
					Thread.Sleep(50);
					sigTransposeDoneStartMux.Set();
					Thread.Sleep(50);
					sigMuxDoneStartTranspose.WaitOne();
					currentBlock = pMode.ControlBlockList[currentBlock.NextControlBlockIndex];
				}
			}

			/// <summary>
			/// Combines head swaths into carriage swaths. Before each build it polls every 5 ms
			/// until a carriage swath buffer is free. swathsBuilt is incremented with Interlocked
			/// because the control thread decrements it.
			/// </summary>
			private void CarriageSwathThreadRun(PrintMode pMode)
			{
				int passIndex = 0;
				sigTransposeDoneStartMux.WaitOne();
				while (carriage.CarriageSwathBuffersAvailable <= 0 && !threadStopFlag)
				{
					Thread.Sleep(5);
				}
				if (threadStopFlag)
				{
					return;
				}
				// The first carriage swath is the spit swath and is always built forward. Later
				// swaths use the reverse flag of the block at passIndex.
				carriage.MakeCarriageSwath(false);
				Interlocked.Increment(ref swathsBuilt);
				sigMuxDoneStartTranspose.Set();
				while (!threadStopFlag)
				{
					sigTransposeDoneStartMux.WaitOne();
					while (carriage.CarriageSwathBuffersAvailable <= 0 && !threadStopFlag)
					{
						Thread.Sleep(5);
					}
					if (threadStopFlag)
					{
						break;
					}
					carriage.MakeCarriageSwath(pMode.ControlBlockList[passIndex].PrintReverseFlag);
					Interlocked.Increment(ref swathsBuilt);
					passIndex = pMode.ControlBlockList[passIndex].NextControlBlockIndex;
					sigMuxDoneStartTranspose.Set();
				}
			}

			/// <summary>
			/// Polls every 5 ms and sends a ready carriage swath only while fewer than 5 are on the
			/// carriage, so at most 5 sent swaths await printing.
			/// </summary>
			private void SendSwathThreadRun()
			{
				int passIndex = 0;

				while (!threadStopFlag)
				{
					if (swathsOnCarriage < 5 && carriage.CarriageSwathsReadyToSend > 0)
					{
						carriage.SendCarriageSwath(false, "");
						passIndex++;
						Interlocked.Increment(ref swathsOnCarriage);
					}
					else
					{
						Thread.Sleep(5);
					}
				}
			}

			/// <summary>
			/// Does nothing if no print thread is running. Setting PrePrintInitFinished wakes a
			/// thread blocked after an init event, and the layer's finally block then releases and
			/// ends the pipeline threads.
			/// </summary>
			public void StopPrint()
			{
				if (printControlThread != null && printControlThread.IsAlive)
				{
					stopFlag = true;
					threadStopFlag = true;
					PrePrintInitFinished.Set();
				}
			}

			/// <summary>
			/// Clears the cache and loads padLines lines. With rolled mask values the phases start
			/// at 0; otherwise they start at the pad count, so mask rows line up with the image
			/// lines.
			/// </summary>
			private void InitCache(ImageCache cache, PhaseMaskCollection phaseMask, int padLines, Mask printMask)
			{
				cache.ClearCache();
				cache.CacheLines(padLines);
				if (phaseMask != null)
				{
					if (printMask != null && printMask.MaskRollValues != null && printMask.MaskRollValues.Count > 0)
					{
						phaseMask.InitPhases(0);
					}
					else
					{
						phaseMask.InitPhases(padLines);
					}
				}
			}

			/// <summary>
			/// Example with roll values [3, 5, 7]: the phases advance by 3 and the list becomes [5,
			/// 7, 3], so the values repeat in turn for later passes. Without roll values the phases
			/// advance by retireLines.
			/// </summary>
			private void UpdateImageCache(ImageCache cache, PhaseMaskCollection phaseMask, int retireLines, Mask printMask)
			{
				cache.RetireLines(retireLines);
				if (phaseMask != null)
				{
					if (printMask != null && printMask.MaskRollValues != null && printMask.MaskRollValues.Count > 0)
					{
						phaseMask.UpdatePhases(printMask.MaskRollValues[0]);
						printMask.MaskRollValues.Add(printMask.MaskRollValues[0]);
						printMask.MaskRollValues.RemoveAt(0);
					}
					else
					{
						phaseMask.UpdatePhases(retireLines);
					}
				}
			}

			/// <summary>
			/// Opens the mask file and wraps it to the bits per pixel in use: one upscaler for 2
			/// bpp, two chained upscalers for 4 bpp, and the file as it is otherwise. It is
			/// reversed for backward prints and set as a single phase covering every mask line.
			/// PrintControl always passes a non-null collection.
			/// </summary>
			private void SetupMask(PhaseMaskCollection phaseMask, Mask mask, PrintMode pMode, bool isBackwards, int bpp)
			{
				ISIFileImageLineSource fileSource = null;
				ImageLineSource maskImageSource = null;
				int maskImageHeight = 0;
				List<MaskPhase> phaseList = new List<MaskPhase>();
				byte[] upscaleMap1To2, upscaleMap2To4;

				upscaleMap1To2 = new byte[] { 0, 3 };
				upscaleMap2To4 = new byte[] { 0, 3, 9, 15 };
				if (phaseMask != null)
				{
					phaseMask.Close();
				}
				else
				{
					phaseMask = new PhaseMaskCollection();
				}
				// Any exception while opening the file leaves maskImageHeight at 0, so the layer
				// prints without a mask phase.
				try
				{
					fileSource = new ISIFileImageLineSource(mask.MaskFile, true);
					if (fileSource.Open())
					{
						maskImageHeight = (int)fileSource.VerticalDots;
					}
				}
				catch
				{
					if (fileSource != null)
					{
						fileSource.Dispose();
					}
					fileSource = null;
				}
				// A mask that did not open, or has no lines, is not used, so its source is closed.
				if (maskImageHeight <= 0 && fileSource != null)
					fileSource.Dispose();
				if (maskImageHeight > 0)
				{
					switch (bpp)
					{
						case 2:
							{
								maskImageSource = new UpscaleImageLineSource1To2(fileSource, upscaleMap1To2);
								break;
							}
						case 4:
							{
								maskImageSource = new UpscaleImageLineSource2To4(new UpscaleImageLineSource1To2(fileSource, upscaleMap1To2), upscaleMap2To4);
								break;
							}
						default:
							{
								maskImageSource = fileSource;
								break;
							}
					}
					if (isBackwards)
					{
						maskImageSource = new ReversedImageLineSource(maskImageSource);
					}
					phaseList.Add(new MaskPhase(0, maskImageHeight - 1));
					phaseMask.SetPhases(maskImageSource, phaseList);
				}
			}

			/// <summary>
			/// Uses no orthogonality adjustment, so the X and Y destinations are the same.
			/// </summary>
			public void CalculateMotorCount(double inchesDestination, out long xCounts, out long yCounts)
			{
				CalculateMotorCount(inchesDestination, out xCounts, out yCounts, 0);
			}

			/// <summary>
			/// Converts an inch target to encoder steps, adds the adjustment for Y, and finds for
			/// each axis the profile segment that brackets the target. It then reads the motor
			/// count off the line through the segment's two points. Example: with points (encoder
			/// 1000, motor 2000) and (2000, 4000), the slope is 0.5 and the offset 0, so target
			/// 1500 gives 3000 counts.
			/// </summary>
			public void CalculateMotorCount(double inchesDestination, out long xCounts, out long yCounts, int gantryOrthagonalityMicrons)
			{
				int xIndex, yIndex;

				double orthogonalAdjustment = gantryOrthagonalityMicrons;
				long destinationXmicrons = (long)(Math.Round(inchesDestination * motion.GantryLinearEncoderStepsPerInch));
				long destinationYmicrons = (long)(destinationXmicrons + orthogonalAdjustment);

				XPreviousMicronDestination = destinationXmicrons;
				YPreviousMicronDestination = destinationYmicrons;

				xIndex = GetProfileIndexGuess(destinationXmicrons);
				yIndex = GetProfileIndexGuess(destinationYmicrons);

				xIndex = FindProfileIndex(true, destinationXmicrons, xIndex);
				yIndex = FindProfileIndex(false, destinationYmicrons, yIndex);

				//quickfix - when we change the correction map, the gantry will fail - so just set it to something close
				if (xIndex < 0)
				{
					xIndex = 0;
				}
				else if (xIndex >= gantryProfile.Count - 1)
				{
					xIndex = gantryProfile.Count - 2;
				}

				if (yIndex < 0)
				{
					yIndex = 0;
				}
				else if (yIndex >= gantryProfile.Count - 1)
				{
					yIndex = gantryProfile.Count - 2;
				}

				double encoderX, motorCountsX, encoderXPlusOne, motorCountsXPlusOne;
				double encoderY, motorCountsY, encoderYPlusOne, motorCountsYPlusOne;
				double xSlope, xOffset, ySlope, yOffset;

				encoderX = gantryProfile[xIndex].EncoderPositionX;
				motorCountsX = gantryProfile[xIndex].XMotorCounts;
				encoderXPlusOne = gantryProfile[xIndex + 1].EncoderPositionX;
				motorCountsXPlusOne = gantryProfile[xIndex + 1].XMotorCounts;
				encoderY = gantryProfile[yIndex].EncoderPositionY;
				motorCountsY = gantryProfile[yIndex].YMotorCounts;
				encoderYPlusOne = gantryProfile[yIndex + 1].EncoderPositionY;
				motorCountsYPlusOne = gantryProfile[yIndex + 1].YMotorCounts;

				xSlope = (encoderXPlusOne - encoderX) / (motorCountsXPlusOne - motorCountsX);
				xOffset = encoderX - xSlope * motorCountsX;
				ySlope = (encoderYPlusOne - encoderY) / (motorCountsYPlusOne - motorCountsY);
				yOffset = encoderY - ySlope * motorCountsY;
				// The cast after Math.Round truncates toward zero, so only the whole part of the
				// count is sent to the motors.
				xCounts = (long)Math.Round(((destinationXmicrons - xOffset) / xSlope), 8);
				yCounts = (long)Math.Round(((destinationYmicrons - yOffset) / ySlope), 8);
			}

			/// <summary>
			/// Estimates a profile index from the target's distance in steps past the print origin
			/// less a fixed offset, divided by 1000. This assumes entries about 1000 steps apart.
			/// For example, 5400 steps gives 5, and -500 truncates to 0. FindProfileIndex then
			/// corrects the estimate.
			/// </summary>
			private int GetProfileIndexGuess(long micronDestination)
			{

				double loadCellOffset = 2.688;
				double indexEstimateRemainder = micronDestination - (motion.GantryPrintOrigin - loadCellOffset) * motion.GantryLinearEncoderStepsPerInch;
				return (int)(indexEstimateRemainder / 1000);
			}

			/// <summary>
			/// A guess below 0 becomes 0, and one at or past Count becomes Count minus 2, without
			/// searching. Otherwise it walks down or up until the entry is at or below the target
			/// and the next entry above it. It can return -1 below the first entry or Count minus 1
			/// at or above the last, and CalculateMotorCount clamps both.
			/// </summary>
			private int FindProfileIndex(bool xEncoder, long micronDestination, int indexGuess)
			{

				if (indexGuess < 0)
					indexGuess = 0;
				else if (indexGuess >= gantryProfile.Count)
					indexGuess = gantryProfile.Count - 2;
				else
				{
					if (xEncoder)
					{
						while (indexGuess >= 0)
						{
							if (indexGuess < (gantryProfile.Count - 1))
							{
								if (micronDestination >= gantryProfile[indexGuess].EncoderPositionX)
								{
									if (micronDestination < gantryProfile[indexGuess + 1].EncoderPositionX)
										break;
									else
										indexGuess++;
								}
								else
								{
									indexGuess--;
								}
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						while (indexGuess >= 0)
						{
							if (indexGuess < gantryProfile.Count - 1)
							{
								if (micronDestination >= gantryProfile[indexGuess].EncoderPositionY)
								{
									if (micronDestination < gantryProfile[indexGuess + 1].EncoderPositionY)
										break;
									else
										indexGuess++;
								}
								else
								{
									indexGuess--;
								}
							}
							else
							{
								break;
							}
						}
					}
				}

				return indexGuess;

			}

			/// <summary>
			/// Starts one carriage pass and consumes one built swath. When advanceGantry is set it
			/// adds the block's media advance first. For example, top 2.0 in, accumulator 600
			/// lines, 600 dpi and factor 1.0 give a 3.0 in gantry target. Backward prints subtract
			/// from the bottom position instead.
			/// </summary>
			private void StartPrintPass(ref PrintPassMoveInfo passBlock, bool curepass, bool advanceGantry)
			{
				double dest;
				long xCounts = 0, yCounts = 0;

				Interlocked.Decrement(ref swathsBuilt);
				if (advanceGantry)
				{
					if (!passBlock.PrintBackwards)
					{
						passBlock.GantryLineAccumulator += passBlock.PrintModePassBlock.PostPrintMediaAdvance;
					}
					else
					{
						passBlock.GantryLineAccumulator += passBlock.PrintModePassBlock.PostPrintMediaAdvance;
					}
				}
				if (!passBlock.PrintBackwards)
				{
					dest = passBlock.TopGantryPosition + mediaAdvanceAdjustment * (passBlock.GantryLineAccumulator / passBlock.ImageVerticalDPI);
				}
				else
				{
					dest = passBlock.BottomGantryPosition - mediaAdvanceAdjustment * (passBlock.GantryLineAccumulator / passBlock.ImageVerticalDPI);
				}
				// Cure passes skip this limit check, so they can run even at the last printed
				// position.
				if (!curepass && dest > passBlock.MaxGantryPosition)
				{
					throw new ImageOutOfBoundsException(String.Format("The gantry cannot move below {0} inches during a print.", passBlock.MaxGantryPosition));
				}


				CalculateMotorCount(dest, out xCounts, out yCounts, gantryOrthagonalityMicronAdjustment);
				// Only EvenOdd prints change triggers per pass. Interlace phase 1 uses the
				// one-column-pushed triggers.
				if (passBlock.EvenOdd)
				{
					if (passBlock.PrintModePassBlock.HorizontalInterlacePhase == 1)
						carriage.SetPrintTriggerPoints(passBlock.LeftPrintTriggerPushed, passBlock.RightPrintTriggerPushed);
					else
						carriage.SetPrintTriggerPoints(passBlock.LeftPrintTrigger, passBlock.RightPrintTrigger);
				}
				// Reverse passes move toward the left destination and forward passes toward the
				// right. A stop seen before a forward pass returns without moving or recording the
				// destination.
				if (passBlock.PrintModePassBlock.PrintReverseFlag)
				{
					motion.StartPrintPass(passBlock.LeftDestination, passBlock.LeftGantryTrigger, xCounts, yCounts);
				}
				else
				{
					if (stopFlag)
					{
						return;
					}
					motion.StartPrintPass(passBlock.RightDestination, passBlock.RightGantryTrigger, xCounts, yCounts);
				}

				previousGantryDestinationMicrons = Convert.ToInt64(dest * motion.GantryLinearEncoderStepsPerInch);
			}

			/// <summary>
			/// Checks the test print's global rectangle with the same four limits as InitMoveBlock,
			/// using the same fixed margins around the deceleration distance. It throws
			/// ImageOutOfBoundsException on the first limit that fails.
			/// </summary>
			private void DoGlobalTestBoundCheck(SinglePrintInfo currentPrint)
			{
				double leftDestination;
				double rightDestination;
				double globalRightImageEdge;
				double topGantryPosition;
				double bottomGantryPosition;

				double width = 0.2;
				leftDestination = currentPrint.GlobalXStart - motion.CarriageDecelerationDistance - 6;
				rightDestination = currentPrint.GlobalXStart + currentPrint.TestPrintWidth + IrisCarriage.CarriageWidthInInches + width + motion.CarriageDecelerationDistance + 10.5;
				topGantryPosition = currentPrint.GlobalYStart;
				bottomGantryPosition = currentPrint.GlobalYStart + currentPrint.TestPrintHeight;
				globalRightImageEdge = currentPrint.GlobalXStart + currentPrint.TestPrintWidth;
				if (leftDestination < 0)
				{
					throw new ImageOutOfBoundsException("The print's left edge is off the table.");
				}
				// Check if carriage destination is within the table boundaries OR if global print bounds cross the table boundaries
				if (rightDestination > motion.CarriageMaintenancePositionInches || (globalRightImageEdge > currentPrint.MaxPrintX + currentPrint.PrintOriginX))
				{
					throw new ImageOutOfBoundsException(string.Format("The print's right edge is off the table. {0}", globalRightImageEdge));
				}
				if (topGantryPosition < 0 || topGantryPosition > currentPrint.MaxBottomEdge)
				{
					throw new ImageOutOfBoundsException(string.Format("The gantry cannot move above 0 or below {0}.", currentPrint.MaxBottomEdge));
				}
				if (bottomGantryPosition > currentPrint.MaxBottomEdge)
				{
					throw new ImageOutOfBoundsException("The print is too long to fit on the table.");
				}
			}

			/// <summary>
			/// Builds a layer's pass geometry and sets the initial print triggers. Example for
			/// width rounding: at 2 bpp there are 4 dots per byte, so 1001 dots become 251 bytes,
			/// or 1004 pixels. Carriage destinations extend past both image edges by the
			/// deceleration distance plus fixed margins, and a separate deceleration distance
			/// applies when the interlace is 1.
			/// </summary>
			private PrintPassMoveInfo InitMoveBlock(SinglePrintInfo currentPrint, long imageWidthDots)
			{
				PrintPassMoveInfo moveInfo = new PrintPassMoveInfo();
				PrintMode pMode = currentPrint.PrintMode;
				double headHeight = carriage.GetFullCarriageHeight();
				int forwardPassPage;
				int reversePassPage;
				int bitsPerPixel;
				int pixelCount;
				int dotsPerByte;
				double forwardCarriageWidth;
				double reverseCarriageWidth;
				double printHeight;
				double rightImageEdge;
				double leftRightHeadOffset = 0.4;
				double carriageReturnTiltOffset = rightLeftAdjustment / 2;

				reversePassPage = pMode.NumberOfPasses / 2;
				if (reversePassPage < 1) reversePassPage = 1;
				forwardPassPage = currentPrint.PrintMode.NumberOfPasses / 2;
				if (forwardPassPage < 1) forwardPassPage = 1;
				bitsPerPixel = currentPrint.BitsPerPixel;
				dotsPerByte = 8 / bitsPerPixel;

				pixelCount = (int)((imageWidthDots + (dotsPerByte - 1)) / dotsPerByte);
				pixelCount = pixelCount * dotsPerByte;
				forwardCarriageWidth = carriage.GetForwardEffectiveCarriageWidthInches();
				reverseCarriageWidth = carriage.GetReverseEffectiveCarriageWidthInches();
				printHeight = currentPrint.ImageSource.VerticalDots / currentPrint.PrintMode.ImageVerticalDPI;
				moveInfo.EvenOdd = currentPrint.EvenOdd;
				moveInfo.PrintBackwards = currentPrint.PrintBackwards;
				moveInfo.ImageHorizontalDPI = currentPrint.HorizontalDPI;
				moveInfo.ImageVerticalDPI = pMode.ImageVerticalDPI;
				moveInfo.ImageWidth = (pixelCount - 1) / currentPrint.WaveformMap.HResolution;
				moveInfo.InterleaveMoveCount = 0;
				moveInfo.GantryLineAccumulator = 0;
				moveInfo.LeftImageEdge = currentPrint.LeftEdge;
				moveInfo.MaskInterleave = forwardPassPage;
				moveInfo.SingleColumnPush = 1.0 / currentPrint.WaveformMap.HResolution;
				if (currentPrint.HorizontalInterlace == 1)
				{
					moveInfo.LeftDestination = moveInfo.LeftImageEdge - motion.CarriageDecelerationDistance1xTestPrint - 6;
					moveInfo.RightDestination = moveInfo.LeftImageEdge + moveInfo.ImageWidth + IrisCarriage.CarriageWidthInInches + leftRightHeadOffset + motion.CarriageDecelerationDistance1xTestPrint + 10.5;
				}
				else
				{
					moveInfo.LeftDestination = moveInfo.LeftImageEdge - motion.CarriageDecelerationDistance - 6;
					moveInfo.RightDestination = moveInfo.LeftImageEdge + moveInfo.ImageWidth + IrisCarriage.CarriageWidthInInches + leftRightHeadOffset + motion.CarriageDecelerationDistance + 10.5;
				}


				moveInfo.LeftGantryTrigger = moveInfo.LeftImageEdge;
				// The right gantry trigger includes half of the left-right adjustment, while the
				// right print trigger gets all of it.
				moveInfo.RightGantryTrigger = moveInfo.LeftImageEdge + moveInfo.ImageWidth + IrisCarriage.CarriageWidthInInches + leftRightHeadOffset + carriageReturnTiltOffset;

				moveInfo.LeftPrintTrigger = moveInfo.LeftImageEdge;
				if (!currentPrint.EvenOdd)
				{
					moveInfo.RightPrintTrigger = moveInfo.LeftImageEdge + moveInfo.ImageWidth + IrisCarriage.CarriageWidthInInches + leftRightHeadOffset + rightLeftAdjustment;
				}
				else
				{
					// EvenOdd prints end the right trigger two columns short of the rounded pixel
					// count, where the non-EvenOdd trigger uses one fewer column than the pixel
					// count.
					int numberOfColumns = pixelCount - 1 - 1;
					double widthPushed = numberOfColumns / currentPrint.WaveformMap.HResolution;
					moveInfo.RightPrintTrigger = moveInfo.LeftImageEdge + widthPushed + IrisCarriage.CarriageWidthInInches + leftRightHeadOffset + rightLeftAdjustment;
				}
				moveInfo.LeftPrintTriggerPushed = moveInfo.LeftPrintTrigger + moveInfo.SingleColumnPush;
				moveInfo.RightPrintTriggerPushed = moveInfo.RightPrintTrigger + moveInfo.SingleColumnPush;
				carriage.SetPrintTriggerPoints(moveInfo.LeftPrintTrigger, moveInfo.RightPrintTrigger);

				// Forward prints start the gantry above the top edge by the blank lines prepended
				// to the cache. The half count applies when every used row index is 0, which
				// includes an empty list, since TrueForAll returns true for it.
				if (!currentPrint.PrintBackwards)
				{
					bool firstBlockIsZero = currentPrint.RowIndicesUsed.TrueForAll(delegate(int val) { return val == 0; });
					double prependedHeight;
					if (firstBlockIsZero)
					{
					  	prependedHeight = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountHalf / currentPrint.PrintMode.ImageVerticalDPI;
					}
					else
					{
					  	prependedHeight = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull / currentPrint.PrintMode.ImageVerticalDPI;
					}

					moveInfo.TopGantryPosition = currentPrint.TopEdge;
					moveInfo.TopGantryPosition = moveInfo.TopGantryPosition - prependedHeight;
					moveInfo.BottomGantryPosition = currentPrint.TopEdge + printHeight;
				}
				else
				{
					// Backward prints start from the bottom, raised by the carriage height less
					// the full prepended gap.
					double gap = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull / currentPrint.PrintMode.ImageVerticalDPI;
					double headHeightBuffer;
					headHeightBuffer = headHeight - gap;

					moveInfo.TopGantryPosition = currentPrint.TopEdge;
					moveInfo.BottomGantryPosition = currentPrint.TopEdge + printHeight - headHeightBuffer;
				}
				// reversePassPage divided by a double DPI gives a fraction, and the ceiling rounds
				// it up. For example, 4 / 600 rounds to 1, so the limit is MaxBottomEdge plus 1
				// inch.
				moveInfo.MaxGantryPosition = currentPrint.MaxBottomEdge + Math.Ceiling(reversePassPage / pMode.ImageVerticalDPI);
				moveInfo.PrintModePassBlock = pMode.ControlBlockList[0];
				rightImageEdge = moveInfo.LeftImageEdge + moveInfo.ImageWidth;
				// When precalculated bounds are used, the global check runs only if DoBoundsCheck
				// is set. Otherwise the layer's own geometry is always checked.
				if (currentPrint.UsePrecalculatedBounds && currentPrint.TestPrintWidth > 0 && currentPrint.TestPrintHeight > 0)
				{
					if (currentPrint.DoBoundsCheck)
					{
						DoGlobalTestBoundCheck(currentPrint);
					}
				}
				else
				{
					if (moveInfo.LeftDestination < 0)
					{
						throw new ImageOutOfBoundsException("The print's left edge is off the table.");
					}
					// Check if carriage destination is within the table boundaries OR if the print crosses the table boundaries
					if (moveInfo.RightDestination > motion.CarriageMaintenancePositionInches || rightImageEdge > currentPrint.MaxPrintX + currentPrint.PrintOriginX)
					{
						throw new ImageOutOfBoundsException(string.Format("The print's right edge is off the table. {0}", rightImageEdge));
					}
					if (moveInfo.TopGantryPosition < 0 || moveInfo.TopGantryPosition > currentPrint.MaxBottomEdge)
					{
						throw new ImageOutOfBoundsException(string.Format("The gantry cannot move above 0 or below {0}.", currentPrint.MaxBottomEdge));
					}
					if (moveInfo.BottomGantryPosition > currentPrint.MaxBottomEdge)
					{
						throw new ImageOutOfBoundsException("The print is too long to fit on the table.");
					}
				}
				return moveInfo;
			}

			/// <summary>
			/// The previous layer's finally block sets all six handles, so they are cleared here
			/// before new threads start waiting on them.
			/// </summary>
			private void ResetThreadSignals()
			{
				sigCacheFillDone.Reset();
				sigHeadFillDoneStartCacheFill.Reset();
				sigHeadFillDoneStartTranspose.Reset();
				sigTransposeDoneStartHeadFill.Reset();
				sigTransposeDoneStartMux.Reset();
				sigMuxDoneStartTranspose.Reset();
			}

			/// <summary>
			/// Picks the cache padding with the same rule InitMoveBlock uses for the gantry offset,
			/// so the padded lines match the raised start position. The threads are only created
			/// here; StartThreads runs them.
			/// </summary>
			private void InitThreads(SinglePrintInfo currentPrint, ImageCache imgCache, PhaseMaskCollection phaseMask)
			{
				int passBlockCount = currentPrint.PrintMode.NumberOfPasses / 2;
				if (passBlockCount < 1) passBlockCount = 1;
				int prependLineCount;
				if (!currentPrint.PrintBackwards)
				{
					if (currentPrint.RowIndicesUsed.TrueForAll(delegate(int val) { return val == 0; }))
					{
						prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountHalf;
					}
					else
					{
						prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
					}
				}
				else
				{
					prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
				}
				cacheFillThread = new Thread(delegate() { CacheFillThreadRun(imgCache, phaseMask, currentPrint.PrintMode, currentPrint.Mask, prependLineCount); });
				headFillThread = new Thread(delegate() { HeadFillThreadRun(imgCache, phaseMask, currentPrint.PrintMode, currentPrint.PrePrintSpitCount, currentPrint.PrePrintSpitCountWhite); });
				headSwathThread = new Thread(delegate() { TransposeThreadRun(currentPrint.PrintMode); });
				carriageSwathThread = new Thread(delegate() { CarriageSwathThreadRun(currentPrint.PrintMode); });
				sendSwathThread = new Thread(delegate() { SendSwathThreadRun(); });
				cacheFillThread.Name = "CacheFillThread";
				headFillThread.Name = "HeadFillThread";
				headSwathThread.Name = "HeadSwathThread";
				carriageSwathThread.Name = "CarriageSwathThread";
				sendSwathThread.Name = "SendSwathThread";
			}

			/// <summary>
			/// Cache fill starts first because head fill waits on its first signal. The later
			/// stages also block on their handles until work arrives.
			/// </summary>
			private void StartThreads()
			{
				cacheFillThread.Start();
				headFillThread.Start();
				headSwathThread.Start();
				carriageSwathThread.Start();
				sendSwathThread.Start();
			}

			/// <summary>
			/// Polls every 5 ms until all five workers have exited. This relies on threadStopFlag
			/// being set and on every handle being signalled, as the finally block does. Clearing
			/// the fields lets Dispose skip them.
			/// </summary>
			private void StopThreads()
			{
				while (cacheFillThread != null && cacheFillThread.IsAlive || sendSwathThread != null && sendSwathThread.IsAlive || carriageSwathThread != null && carriageSwathThread.IsAlive || headSwathThread != null && headSwathThread.IsAlive || headFillThread != null && headFillThread.IsAlive)
				{
					Thread.Sleep(5);
				}
				cacheFillThread = null;
				carriageSwathThread = null;
				headSwathThread = null;
				headFillThread = null;
				sendSwathThread = null;
			}

			private void ResetCarriageBuffers()
			{
				carriage.ClearHeads();
				carriage.ClearSwathBuffers();
				carriage.CarriageController.ResetImageFIFO();
			}

			/// <summary>
			/// Sets the lamp power values and configures the timing for the shutters
			/// </summary>
			private void SetLampPowers(SinglePrintInfo currentPrint, PrintPassMoveInfo moveBlock)
			{
				double leftLampForwardTriggerOffset = -7.105;
				double rightLampForwardTriggerOffset = -6.000;
				double rightLampReverseTriggerOffset = 11.605;

				double leftReverseCurePosition, rightReverseCurePosition;

				double leftEvenOddOffset = 10.0;


				leftReverseCurePosition = moveBlock.LeftPrintTrigger + leftLampForwardTriggerOffset;
				rightReverseCurePosition = moveBlock.RightPrintTrigger + rightLampReverseTriggerOffset;
      			double leftForwardCurePosition = moveBlock.LeftPrintTrigger + leftEvenOddOffset;
                double rightForwardCurePosition = moveBlock.RightPrintTrigger + rightLampForwardTriggerOffset;

				if (currentPrint.BulbMode.RightBulb.LampOn)
				{
					carriage.CarriageController.RightShutter.SetShutterMode(currentPrint.LampMode.RightShutterMode, leftReverseCurePosition, rightForwardCurePosition);
				}
				if (currentPrint.BulbMode.LeftBulb.LampOn)
				{
					carriage.CarriageController.LeftShutter.SetShutterMode(currentPrint.LampMode.LeftShutterMode, leftForwardCurePosition, rightReverseCurePosition);
				}


				carriage.CarriageController.SetBothLampUVPower(
					currentPrint.LeftLampForwardPower,
					currentPrint.LeftLampReversePower,
					currentPrint.RightLampForwardPower,
					currentPrint.RightLampReversePower);

			}

			/// <summary>
			/// Fires the spit swath on a timer instead of position triggers. Triggers are zeroed,
			/// timed fire runs for 1500 ms, and the built and on-carriage counts each drop by one
			/// for the spit swath. PrintControl restores the real triggers afterward.
			/// </summary>
			private void FirePrePrintSpitSwath()
			{
				carriage.SetPrintTriggerPoints(0, 0);
				carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;
				carriage.CarriageController.ControlRegister.TimedFireEnable = true;
				System.Threading.Thread.Sleep(1500);
				Interlocked.Decrement(ref swathsBuilt);
				Interlocked.Decrement(ref swathsOnCarriage);
				carriage.CarriageController.ControlRegister.TimedFireEnable = false;
				carriage.CarriageController.ControlRegister.AutoHeadResetEnable = true;
			}

			/// <summary>
			/// Returns when at least one swath is on the carriage or a stop is requested.
			/// </summary>
			private void WaitForSwathsOnCarriage()
			{
				while (swathsOnCarriage < 1 && !stopFlag)
				{
					Thread.Sleep(5);
				}
			}

			/// <summary>
			/// Sets stopFlag so the print and cure loops end. It also logs the message for status
			/// display and raises PrintAlarmEvent.
			/// </summary>
			private void LogMotionError(string errorMessage)
			{
				stopFlag = true;
				FireLogEvent("ISI", errorMessage, EventLogEntryType.Error, 0, 0, true);
				PrintAlarmEvent.Fire(this);
			}

			/// <summary>
			/// Simulates cache retirement through the block chain to count passes. Example: 1000
			/// image lines plus 200 prepended lines, advancing 300 per pass, take 4 passes.
			/// </summary>
			private int GetExpectedPasses(SinglePrintInfo print)
			{
				int passCounter = 0;
				long linesInImage = print.ImageSource.VerticalDots + print.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
				PrintPassControlBlock currentPrintPosition = print.PrintMode.ControlBlockList[0];
				while (linesInImage > 0)
				{
					linesInImage -= currentPrintPosition.PostPrintImageAdvance;
					passCounter++;
					currentPrintPosition = print.PrintMode.ControlBlockList[currentPrintPosition.NextControlBlockIndex];
				}
				return passCounter;
			}

			/// <summary>
			/// Uses fixed motion settings for this move. A print whose first block runs in reverse
			/// starts from home, otherwise from the left destination. On a motion error it logs,
			/// which also sets stopFlag, and returns false.
			/// </summary>
			private bool MoveCarriageToPrintStart(PrintPassMoveInfo moveBlock, PrintMode pMode)
			{
				try
				{
					motion.SetCarriageMotionParams(30, 282, 282);
					if (pMode.ControlBlockList[0].PrintReverseFlag)
					{
						motion.CarriageMoveHome();
					} else
						{
						motion.CarriageMoveAbsolute(moveBlock.LeftDestination);
					}
					motion.WaitForPrintPassComplete();
				}
				catch (DMCMotionException ex)
				{
					LogMotionError(String.Format("ERROR:  Motion controller threw an exception while moving carriage to start point.  Exception:  {0}", ex.Message));
					return false;
				}
				return true;
			}


			/// <summary>
			/// Runs on a timer thread once PrintHeaterDisableDuration has elapsed after HeatersOff.
			/// </summary>
			private void heaterEnableTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
			{
				if (tendingManager != null)
				{
					tendingManager.HeatersOn();
				}
			}

			/// <summary>
			/// Performs the entire print job for all print passes
			/// </summary>
			/// <param name="printLayout">It is a list of layers to constitute the print.</param>
			private void PrintControl(IEnumerable<SinglePrintInfo> printLayout)
			{
				ImageCache imgCache = null;
				PhaseMaskCollection phaseMask = null;
				PrintMode pMode;
				PrintPassMoveInfo moveBlock = new PrintPassMoveInfo();
				ImageLineSource imageSource;
				double printSpeed;
				int expectedPasses = 0;
				int printPassCount = 0;
				bool badExitFlag = false;

				System.Timers.Timer heaterEnableTimer = null;

				stopFlag = false;
				printThreadRunning = true;
				threadStopFlag = false;
				rightLeftHasChanged = false;

				// Begin print layout loop
				int layerIndex = 0;

				foreach (SinglePrintInfo currentPrint in printLayout)
				{
					layerIndex++;
					// A new timer is made per layer, and the previous layer's is disposed. It is used
					// only to turn the heaters back on after the disable time.
					if (heaterEnableTimer != null)
						heaterEnableTimer.Dispose();
					// AutoReset is false, so the heaters are turned back on only once per layer.
					heaterEnableTimer = new System.Timers.Timer();
					heaterEnableTimer.AutoReset = false;
					heaterEnableTimer.Interval = this.PrintHeaterDisableDuration.TotalMilliseconds;
					heaterEnableTimer.Elapsed += new System.Timers.ElapsedEventHandler(heaterEnableTimer_Elapsed);

					printPassCount = 0;
					expectedPasses = GetExpectedPasses(currentPrint);
					threadStopFlag = false;
					pMode = currentPrint.PrintMode;
					// Carriage print speed equals the fire frequency divided by horizontal DPI.
					// For example, 12000 divided by 600 gives 20.
					printSpeed = currentPrint.WaveformMap.FireFrequency / currentPrint.HorizontalDPI;
					double rewindSpeed = 50.0;
					try
					{
						ResetCarriageBuffers();
						carriage.CarriageController.ControlRegister.AutoHeadResetEnable = true;
						// Releases the previous layer's cache before a new one is made for this
						// layer's image.
						if (imgCache != null)
						{
							imgCache.ClearCache();
							imgCache.ClearDataSource();
						}
						// ImageCache is caching 8k rows
						imageSource = currentPrint.ImageSource;
						imgCache = new ImageCache(8000);
						imgCache.SetDataSource(imageSource);

						PrePrintInitFinished.Reset();
						FirePrintHeadSetupEvent(new PrintInitEventArgs(currentPrint));
						PrePrintInitFinished.WaitOne();
						if (stopFlag)
						{
							break;
						}

						carriage.InitHeadLines(currentPrint.ImageSource.LineLengthBytes);
						carriage.CarriageController.ControlRegister.PLLFireEnable = false;
						carriage.CarriageController.ControlRegister.TimedFireEnable = false;
						// Both counters are reset before the worker threads start, since the
						// workers begin changing them right away.
						swathsOnCarriage = 0;
						swathsBuilt = 0;
						if (phaseMask != null)
						{
							phaseMask.Close();
						}
						else
						{
							phaseMask = new PhaseMaskCollection();
						}
						if (currentPrint.Mask != null)
						{
							SetupMask(phaseMask, currentPrint.Mask, currentPrint.PrintMode, currentPrint.PrintBackwards, currentPrint.BitsPerPixel);
						}
						// This overwrites any value set through RightLeftAdjustment, and
						// InitMoveBlock uses it next.
						rightLeftAdjustment = currentPrint.PrintAlignment.LeftRightAdjustment;
						ResetThreadSignals();
						InitThreads(currentPrint, imgCache, phaseMask);
						motion.SetCarriageMotionParams(printSpeed, 282, 282);
						// Can throw ImageOutOfBoundsException, which is caught below and ends the
						// print as an error before the threads start.
						moveBlock = InitMoveBlock(currentPrint, imageSource.HorizontalDots);

						SetLampPowers(currentPrint, moveBlock);

						// Once started, the pipeline builds and sends the spit swath and then the
						// image swaths while the gantry moves.
						StartThreads();

						PrePrintInitFinished.Reset();
						FirePrintInitEvent(new PrintInitEventArgs(currentPrint));
						PrePrintInitFinished.WaitOne();


						if (stopFlag)
						{
							break;
						}
						// Heaters are turned off only for non-test prints. The timer turns them
						// back on, or the finally block does if the timer has not fired yet.
						if (!currentPrint.TestPrint)   // for any final print (not a layer test print)
						{
							tendingManager.HeatersOff();
							heaterEnableTimer.Start();
						}
						long xCounts = 0, yCounts = 0;
						// The gantry starts at the top position for forward prints and at the
						// bottom position for backward prints.
						if (!moveBlock.PrintBackwards)
							CalculateMotorCount(moveBlock.TopGantryPosition, out xCounts, out yCounts, gantryOrthagonalityMicronAdjustment);
						else
							CalculateMotorCount(moveBlock.BottomGantryPosition, out xCounts, out yCounts, gantryOrthagonalityMicronAdjustment);

						motion.GantryMoveAbsoluteMotorCounts(xCounts, yCounts);
						if (stopFlag)
						{
							break;
						}
						// Waits for the spit swath to reach the carriage and for the gantry to
						// arrive before firing it.
						WaitForSwathsOnCarriage();
						if (!stopFlag)
						{
							motion.WaitForGantryMotionComplete();

							FirePrePrintSpitSwath();
						}
						else
						{
							break;
						}

						// Puts back the real triggers that FirePrePrintSpitSwath zeroed.
						carriage.SetPrintTriggerPoints(moveBlock.LeftPrintTrigger, moveBlock.RightPrintTrigger);

						WaitForSwathsOnCarriage();
						if (!stopFlag)
						{
							// A failed move sets stopFlag through LogMotionError, so the print
							// loop below does not run.
							if (!MoveCarriageToPrintStart(moveBlock, pMode))
							{
								badExitFlag = true;
							}
						}
						else
						{
							break;
						}
						SetLampPowers(currentPrint, moveBlock);
						motion.SetCarriageMotionParams(printSpeed, 282, 282);
						FirePrintStartedEvent(new PrintEventArgs(
							string.Format("Print started: {0} - Mode: {1} layer# {2} at {3:G}\nWaveform:  {4}\n{5} pass {6}x{7}",
								currentPrint.ImagePath, pMode.Name, layerIndex, DateTime.Now,
								Path.GetFileName(currentPrint.WaveformPath), pMode.NumberOfPasses, currentPrint.HorizontalDPI, currentPrint.PrintMode.ImageVerticalDPI),
							DateTime.Now));
						FireLogEvent("ISI", String.Format("INFO:  Preparing to enter print loop with {0} swaths built and {1} swaths on the carriage.", swathsBuilt, swathsOnCarriage), EventLogEntryType.Information, 0, 0, false);
						// Each pass waits for a swath, waits for the previous motion, starts the
						// pass, waits for the last drop and, for unidirectional modes, returns the
						// carriage. The loop ends when no built swath remains.
						while (!stopFlag)
						{
							if (printPassCount == 0)
							{
								FireLogEvent("ISI", "INFO:  Entered print loop.", EventLogEntryType.Information, 0, 0, false);
							}


							if (swathsBuilt > 0)
							{
								if (swathsOnCarriage < 1)
								{
									FireLogEvent("ISI", "WARNING: Waiting for a swath to arrive on the carriage.", EventLogEntryType.Warning, 0, 0, false);
								}

								WaitForSwathsOnCarriage();
								if (!stopFlag)
								{
									try
									{
										if (moveBlock.PrintModePassBlock.WaitForGantryMotionComplete)
										{
											motion.WaitForPrintPassComplete();
										}
										else
										{
											motion.WaitForCarriageMotionComplete();
										}
										// When exactly one swath is built and it is on the
										// carriage, the pass starts without advancing the gantry.
										if (swathsOnCarriage == 1 && swathsBuilt == 1)
										{
											StartPrintPass(ref moveBlock, false, false);
										}
										else
										{
											StartPrintPass(ref moveBlock, false, true);
										}
									}
									catch (DMCMotionException ex)
									{
										badExitFlag = true;
										LogMotionError(String.Format("ERROR:  Motion controller threw an exception during print pass {0}.  Exception:  {1}", printPassCount, ex.Message));
									}

									GC.Collect(2, GCCollectionMode.Optimized);

									if (!stopFlag)
									{
										try
										{
											//Wait for last drop to fire
											if (!moveBlock.PrintModePassBlock.PrintReverseFlag)
											{
												motion.WaitForLastDropFired(moveBlock.RightDestination, moveBlock.RightGantryTrigger);
											}
											else
											{
												motion.WaitForLastDropFired(moveBlock.LeftDestination, moveBlock.LeftGantryTrigger);
											}
											// The swath is counted as printed only after its last
											// drop fires, which lets the send thread push another.
											Interlocked.Decrement(ref swathsOnCarriage);
											// Unidirectional modes return the carriage to its
											// starting side at the rewind speed before the next
											// pass.
											if (pMode.Direction == PrintDirection.Unidirectional)
											{
												if (moveBlock.PrintModePassBlock.PrintReverseFlag)
												{
													WaitForCarriageReturn(moveBlock.RightDestination, moveBlock.RightGantryTrigger, rewindSpeed, printSpeed);
												}
												else
												{
													WaitForCarriageReturn(moveBlock.LeftDestination, moveBlock.LeftGantryTrigger, rewindSpeed, printSpeed);
												}
											}
										}
										catch (DMCMotionException ex)
										{
											badExitFlag = true;
											LogMotionError(String.Format("ERROR:  Motion controller threw an exception during carriage return for print pass {0}.  Exception:  {1}", printPassCount, ex.Message));
										}
										moveBlock.PrintModePassBlock = pMode.ControlBlockList[moveBlock.PrintModePassBlock.NextControlBlockIndex];
										FirePrintPassFinishedEvent();
										printPassCount++;
										if (DoPrintTempDelay)
										{
											Thread.Sleep(PrintTempDelay);
										}
									}
								}
							}
							else
							{
								// No swath is built when the cache has run out of lines, which is
								// how the end of the image ends the loop.
								FireLogEvent("ISI", "INFO:  No swaths have been built.  Exiting print loop.", EventLogEntryType.Information, 0, 0, false);
								break;
							}
						}  // while (!stopFlag)
					}  // try
					catch (ImageOutOfBoundsException ex)
					{
						stopFlag = true;
						badExitFlag = true;
						lastErrorMessage = ex.Message;
					}
					catch (Exception ex)
					{
						stopFlag = true;
						badExitFlag = true;
						lastErrorMessage = ex.Message;
					}
					finally
					{
						// Marks the workers to stop, then signals every handle so that any worker
						// blocked in WaitOne wakes, sees the flag and exits.
						threadStopFlag = true;
						sigCacheFillDone.Set();
						sigHeadFillDoneStartCacheFill.Set();
						sigHeadFillDoneStartTranspose.Set();
						sigTransposeDoneStartHeadFill.Set();
						sigTransposeDoneStartMux.Set();
						sigMuxDoneStartTranspose.Set();
						//reset capture register so we can move
						carriage.CarriageController.SetPrintStartPositions(200, 200);

						carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;
						carriage.CarriageController.VoltageController.PowerOff();
						if (heaterEnableTimer != null && heaterEnableTimer.Enabled)
						{
							heaterEnableTimer.Stop();
							tendingManager.HeatersOn();
						}
						FireLogEvent("ISI", "INFO:  Exited print loop.", EventLogEntryType.Information, 0, 0, false);
						// Cure passes run only when the layer was not stopped. Their count is the
						// pass count minus 1, at least 1, or 0 when no bulb is on. For example, an
						// 8-pass mode gets 7 cure passes at the last gantry position.
						if (!stopFlag)
						{
							int curePassCount = pMode.NumberOfPasses - 1;
							if (curePassCount <= 0)
								curePassCount = 1;

							if (currentPrint.BulbMode == null || (!currentPrint.BulbMode.LeftBulb.LampOn && !currentPrint.BulbMode.RightBulb.LampOn))
								curePassCount = 0;

							FireLogEvent("ISI", String.Format("INFO:  Running {0} cure passes.", curePassCount), EventLogEntryType.Information, 0, 0, false);
							for (int i = 0; i < curePassCount && !stopFlag; i++)
							{
								try
								{
									motion.WaitForCarriageMotionComplete();
									StartPrintPass(ref moveBlock, true, false);
									if (stopFlag)
									{
										break;
									}
									//Wait for last drop to fire
									if (!moveBlock.PrintModePassBlock.PrintReverseFlag)
									{
										motion.WaitForLastDropFired(moveBlock.RightDestination, moveBlock.RightGantryTrigger);
									}
									else
									{
										motion.WaitForLastDropFired(moveBlock.LeftDestination, moveBlock.LeftGantryTrigger);
									}
									if (pMode.Direction == PrintDirection.Unidirectional)
									{
										if (moveBlock.PrintModePassBlock.PrintReverseFlag)
										{
											WaitForCarriageReturn(moveBlock.RightDestination, moveBlock.RightGantryTrigger, rewindSpeed, printSpeed);
										}
										else
										{
											WaitForCarriageReturn(moveBlock.LeftDestination, moveBlock.LeftGantryTrigger, rewindSpeed, printSpeed);
										}
									}
								}
								catch (DMCMotionException ex)
								{
									badExitFlag = true;
									LogMotionError(String.Format("ERROR:  Motion controller threw an exception during cure pass {0}.  Exception:  {1}", i, ex.Message));
								}
								moveBlock.PrintModePassBlock = pMode.ControlBlockList[moveBlock.PrintModePassBlock.NextControlBlockIndex];
								FirePrintPassFinishedEvent();
							}  // for (int i = 0; i < curePassCount && !stopFlag; i++)

							FireLogEvent("ISI", "INFO:  Finished cure passes.", EventLogEntryType.Information, 0, 0, false);
						}
						// The workers are joined only after the cure passes, then the cache, mask
						// and carriage buffers are released.
						StopThreads();
						if (imgCache != null)
						{
							imgCache.ClearCache();
							imgCache.ClearDataSource();
							imgCache.RemoveDataSource();
						}
						if (phaseMask != null)
						{
							phaseMask.Close();
						}
						ResetCarriageBuffers();
						motion.WaitForCarriageMotionComplete();
						// The carriage is homed only when the encoder reads correctly. Otherwise
						// an error is logged and it stays where it is.
						if (motion.CarriageEncoderIsOkay())
						{
							try
							{
								motion.WaitForPrintPassComplete();
								motion.CarriageMoveHome();

								motion.WaitForPrintPassComplete();
							}
							catch (Exception ex)
							{
								badExitFlag = true;
								LogMotionError(String.Format("ERROR:  Motion controller threw an exception when moving home after the print.  Exception:  {0}", ex.Message));
							}
						} else
						{
							FireLogEvent("ISI", "ERROR:  Error reading carriage encoders.", EventLogEntryType.Error, 0, 0, true);
						}


						if (!stopFlag)
						{
							// Up to 3 passes fewer than expected are allowed. For example, with 20
							// expected, 16 passes is an error and 17 is not.
							if (printPassCount < expectedPasses - 3)
							{
								badExitFlag = true;
								FireLogEvent("ISI", String.Format("ERROR:  Print finished earlier than expected.  If the print file is located on a network share, copy it to a local drive and try again.  Expected passes:  {0} - Actual passes:  {1}", expectedPasses, printPassCount), EventLogEntryType.Error, 0, 0, true);
							}
						}
					}  // finally
				}  // foreach (SinglePrintInfo currentPrint in printLayout)

				// After the layer loop, printPassCount and the flags reflect the last layer that
				// ran.
				printThreadRunning = false;
				DateTime printFinish = DateTime.Now;

				// An error exit gives PrintErrorEvent, and a stop without an error flag gives
				// PrintStoppedEvent.
				if (!stopFlag)
				{
					if (printPassCount == 0)
					{
						FireLogEvent("ISI", String.Format("INFO:  Print finished zero passes.  {0} swaths built and {1} swaths on the carriage.", swathsBuilt, swathsOnCarriage), EventLogEntryType.Information, 0, 0, false);
					}

					FirePrintFinishedEvent(new PrintEventArgs(String.Format("Print finished successfully at {0:G} with {1} passes.", printFinish, printPassCount), printFinish));
				}
				else
				{
					if (badExitFlag)
					{
						FirePrintErrorEvent(new PrintEventArgs(String.Format("Print stopped due to error at {0:G} : {1}.", printFinish, lastErrorMessage), printFinish));
					}
					else
					{
						FirePrintStoppedEvent(new PrintEventArgs(String.Format("Print stopped by user at {0:G}.", printFinish), printFinish));
					}
				}
			}

			/// <summary>
			/// Commands the move to carriageDest, sets the rewind speed and waits, then restores
			/// the print speed for the next pass.
			/// </summary>
			private void WaitForCarriageReturn(double carriageDest, double carriageReturnedTrigger,
			double rewindSpeed, double printSpeed)
			{
				motion.CarriageMoveAbsolute(carriageDest);
				motion.SetCarriageMotionParams(rewindSpeed, 282, 282);
				motion.WaitForCarriageMotionComplete();
				motion.SetCarriageMotionParams(printSpeed, 282, 282);
			}

			/// <summary>
			/// True from the start of PrintControl until its layer loop ends.
			/// </summary>
			public bool Printing
			{
				get { return printThreadRunning; }
			}
			public double RightLeftAdjustment
			{
				get { return rightLeftAdjustment; }
				// A value set before or during a print is replaced at the next layer's start by
				// that layer's alignment setting.
				set { rightLeftAdjustment = value; rightLeftHasChanged = true; }
			}

			public double MediaAdvanceAdjustment
			{
				get { return mediaAdvanceAdjustment; }
				// Read on every StartPrintPass call, so a change takes effect on the next pass.
				set { mediaAdvanceAdjustment = value; }
			}

			public int GantryOrthagonalityMicronAdjustment
			{
				get { return gantryOrthagonalityMicronAdjustment; }
				// Read each time a motor count is calculated, so a change applies to the next
				// gantry move.
				set { gantryOrthagonalityMicronAdjustment = value; }
			}

			public bool WhiteInkEnabled
			{
				get { return useWhiteMask; }
				set { useWhiteMask = value; }
			}
		}
	}
