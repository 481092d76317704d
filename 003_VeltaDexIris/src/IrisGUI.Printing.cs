/*
 * Builds print jobs from image files and drives the printer through starting, finishing and test
 * printing, plus idle-time head and tank care. StartPrint turns the path in the image box into a
 * list of SinglePrintInfo, from GetSingleLayerPrintInfoList for .isi files or from
 * GetMultiLayerPrintInfoList for .ism files, which picks a layer setup by layer count. It then
 * hands that list to printControl and blocks behind a modal progress dialog. FinishPrint undoes
 * what StartPrint set: process priority, idle timers, the pauseRestJet flag, lamps and the GUI.
 * printStarting and testPrinting are shared flags between these steps. TestPrint saves the
 * operator's settings so that FinishPrint can restore them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Timers;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;
using System.IO.Ports;
using VeltaDex.Global;
using VeltaDex.Ink;
using VeltaDex.Image;
using VeltaDex.Motion;
using VeltaDex.Iris.Head;
using VeltaDex.GUIControls;
using IrisBootloaderInkModule;

namespace VeltaDex.Iris
{
	public partial class IrisGUI : Form
	{
		private List<SinglePrintInfo> Get2LayerSetup(List<IrisISIFile3> layers, string printFile)
		{
			List<SinglePrintInfo> returnList = new List<SinglePrintInfo>();
			// One line source per layer. Fewer than two sources means the pair can't be set up, so
			// the job is refused with null.
			List<ISIFileImageLineSource> sources = GetImageLineSourceList(layers);
			if (sources == null || sources.Count < 2)
				return null;
			ColorMap firstMap = sources[0].GetColorMap();
			ColorMap secondMap = sources[1].GetColorMap();
			// A white-only first layer under a multi-colour second layer, for example [white] then
			// [cyan, magenta, yellow, black], is merged into one pass set. It uses the second
			// layer's settings and runs printed backwards.
			if (firstMap.NumberOfColors == 1 && firstMap.Colors[0] == "white" && secondMap.NumberOfColors > 1)
			{
				// Both sources are reversed before merging, and PrintBackwards is set below. The
				// printed order therefore matches the case where white is the second layer.
				ReversedImageLineSource firstSource = new ReversedImageLineSource(sources[0]);
				ReversedImageLineSource secondSource = new ReversedImageLineSource(sources[1]);
				SourceMergingImageLineSource source = new SourceMergingImageLineSource(firstSource, secondSource);
				List<SinglePrintInfo> printInfoList = GetLayerPrintInfoList(layers[1], source, printFile, false);
				if (printInfoList == null)
					return null;
				// Only the first entry of the returned list is used. It is added Overprints times,
				// so an Overprints of 0 gives an empty list rather than null.
				SinglePrintInfo printInfo = printInfoList[0];
				printInfo.PrintBackwards = true;
				for (int i = 0; i < printInfo.Overprints; i++)
					returnList.Add(printInfo);
			}
			else if (firstMap.NumberOfColors > 1 && secondMap.NumberOfColors == 1 && secondMap.Colors[0] == "white")
			{
				SourceMergingImageLineSource source = new SourceMergingImageLineSource(sources[0], sources[1]);
				List<SinglePrintInfo> printInfoList = GetLayerPrintInfoList(layers[0], source, printFile, false);
				if (printInfoList == null)
					return null;
				returnList.AddRange(printInfoList);
			}
			else
			{
				// Any other pair of layers is printed as two independent jobs, first layer then
				// second. If either layer fails, the job is refused with null.
				List<SinglePrintInfo> firstList = GetLayerPrintInfoList(layers[0], printFile);
				List<SinglePrintInfo> secondList = GetLayerPrintInfoList(layers[1], printFile);
				if (firstList == null)
					LogEvent(new LogEventArgs("ISI", "There was an error reading the layer 1 of the image.", EventLogEntryType.Error, 0, 0, true));
				else if (secondList == null)
					LogEvent(new LogEventArgs("ISI", "There was an error reading the layer 2 of the image.", EventLogEntryType.Error, 0, 0, true));
				if (firstList == null || secondList == null)
					return null;
				else
				{
					returnList.AddRange(firstList);
					returnList.AddRange(secondList);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Rebuilds RowIndicesUsed as the distinct row indices of heads carrying any colour in the
		/// map. For example, heads on row 0 with cyan and magenta and on row 1 with white, checked
		/// against a map of {cyan}, give [0]. The previous list is replaced, and the same printInfo
		/// is returned so the caller can assign it back.
		/// </summary>
		private SinglePrintInfo CheckHeadRowsUsed(SinglePrintInfo printInfo, ColorMap colorMap)
		{
			printInfo.RowIndicesUsed = new List<int>();
			foreach (IrisTTecPrinthead head in carriage.Heads)
			{
				foreach (string color in head.ColorList)
				{
					// The Contains check on the row list keeps each row once, even when a head has
					// several matching colours.
					if (colorMap.Colors.Contains(color) && !printInfo.RowIndicesUsed.Contains(head.RowIndex))
						printInfo.RowIndicesUsed.Add(head.RowIndex);
				}
			}
			return printInfo;
		}

		/// <summary>
		/// Layers are appended in file order. An unreadable layer refuses the whole job with null.
		/// </summary>
		private List<SinglePrintInfo> Get3PlusLayerSetup(List<IrisISIFile3> layers, string printFile)
		{
			List<SinglePrintInfo> returnList = new List<SinglePrintInfo>();
			for (int layerNumber = 0; layerNumber < layers.Count; layerNumber++)
			{
				List<SinglePrintInfo> singleList = null;
				singleList = GetLayerPrintInfoList(layers[layerNumber], printFile);
				if (singleList == null)
				{
					// layerNumber is zero-based, so one is added to make the message match a layer
					// count starting at 1.
					LogEvent(new LogEventArgs("ISI", string.Format("There was an error reading the layer {0} of the image.", layerNumber + 1), EventLogEntryType.Error, 0, 0, true));
					return null;
				}
				returnList.AddRange(singleList);
			}
			return returnList;
		}

		/// <summary>
		/// Returns null on any failure: a missing file, a wrong extension, an unopenable file, a
		/// bad layer version, zero layers, or an unreadable layer. Each failure is logged.
		/// </summary>
		public List<SinglePrintInfo> GetMultiLayerPrintInfoList(string printFile)
		{
 			List<IrisISIFile3> layers;
			List<SinglePrintInfo> returnList;
			ISIMultifile multifile = null;
			if (File.Exists(printFile))
			{
				// The ToLower comparison makes the extension check case-insensitive, so ".ISM" is
				// accepted too.
				if (System.IO.Path.GetExtension(printFile).ToLower() == ".ism")
				{
					returnList = new List<SinglePrintInfo>();
					multifile = new ISIMultifile(printFile);
					multifile.Open();
					// When the file fails to open, the list allocated above is discarded. Control
					// falls to the common Dispose and return null at the end.
					if (!multifile.IsOpen)
					{
						LogEvent(new LogEventArgs("ISI", "There was an error opening the image.", EventLogEntryType.Error, 0, 0, true));
					}
					else
					{
						try
						{
							layers = multifile.GetLayers<IrisISIFile3>();
						}
						catch(IrisISIFileBadVersionException exc)
						{
							layers = null;
							LogEvent(new LogEventArgs("ISI", exc.Message, EventLogEntryType.Error, 0, 0, true));
						}  
						if (layers == null)
						{
							LogEvent(new LogEventArgs("ISI", "There was an error reading the image layers.", EventLogEntryType.Error, 0, 0, true));
						}
						else
						{
							// TestPrint is read from the file itself, not from the GUI's
							// testPrinting flag.
							if (!multifile.TestPrint)
							{ 
								switch (layers.Count)
								{
									case 0:
										LogEvent(new LogEventArgs("ISI", "The image contains no valid layers.", EventLogEntryType.Error, 0, 0, true));
										returnList = null;
										break;
									case 1:
										// A single layer goes straight through with false as the
										// third argument. The test-print path passes true here
										// instead.
										returnList = GetLayerPrintInfoList(layers[0], printFile, false);
										break;
									case 2:
										returnList = Get2LayerSetup(layers, printFile);
										break;
									default:
										returnList = Get3PlusLayerSetup(layers, printFile);
										break;
								} 
							}
							else
							{ 
								//  Do test print.
								returnList = GetTestPrintMultiLayerPrintInfoList(layers, printFile);
								if (returnList != null)
								{
									for (int i = 0; i < returnList.Count; i++)
									{
										SinglePrintInfo info = returnList[i];
										if (i == 0)
											info.DoBoundsCheck = true;
										//  Bounds checking is done first on the first image, this saves time when
										//  checking multilayer images with a large layercount.
										info.UsePrecalculatedBounds = true;
										// Total span of the copy grid: the image size times copies
										// plus one, plus a gap between each copy. For example,
										// Width 1000 with HorizontalCopies 2 and HorizontalCopyGap
										// 50 gives 1000*3 + 50*2 = 3100, in the same units as
										// Width and the gap.
										info.TestPrintWidth = (multifile.Width * (info.HorizontalCopies + 1)) + (info.HorizontalCopyGap * (info.HorizontalCopies));
										info.TestPrintHeight = (multifile.Height * (info.VerticalCopies + 1)) + (info.VerticalCopyGap * (info.VerticalCopies));
										// Each layer's global start is pinned to its own left and
										// top edge.
										info.GlobalXStart = info.LeftEdge;
										info.GlobalYStart = info.TopEdge;
										// The entry is written back by index, so the changes are
										// stored in the list whatever kind of type SinglePrintInfo
										// is.
										returnList[i] = info; 
									}
								}
							}
							// The multifile is disposed on the success path here, and on every
							// failure path just before the final return null.
							if (multifile != null)
								multifile.Dispose();
							return returnList;  
						}
					}
				}
				else
					LogEvent(new LogEventArgs("ISI", "The selected file is not an ISI image file.", EventLogEntryType.Error, 0, 0, true));
			}
			else
				LogEvent(new LogEventArgs("ISI", "The selected image file does not exist.", EventLogEntryType.Error, 0, 0, true));
			if (multifile != null)
				multifile.Dispose();
			return null;
		}

		/// <summary>
		/// Every layer goes through the test-print variant, in file order. One unreadable layer
		/// refuses the whole test job with null.
		/// </summary>
		private List<SinglePrintInfo> GetTestPrintMultiLayerPrintInfoList(List<IrisISIFile3> layers, string printFile)
		{
			List<SinglePrintInfo> returnList = new List<SinglePrintInfo>();
			foreach(IrisISIFile3 layer in layers)
			{
				List<SinglePrintInfo> singleList = GetLayerPrintInfoList(layer, printFile, true);
				if (singleList == null)
				{
					LogEvent(new LogEventArgs("ISI", "There was an error reading the image layers.", EventLogEntryType.Error, 0, 0, true));
					return null;
				}
				returnList.AddRange(singleList);
			}
			return returnList;
		}

		/// <summary>
		/// Estimates how many lines are sent for the first print and sets that as the dialog's
		/// MaxPasses. The estimate uses the first control block and opens the image source if
		/// needed to read its height.
		/// </summary>
		private void SetModalProgressBar(SinglePrintInfo print)
		{
			if (!print.ImageSource.IsOpen)
				print.ImageSource.Open();
			// Image lines per head nozzle, used to convert the control block's line range into
			// nozzle elements.
			double dotsPerHeadElement = print.PrintMode.ImageVerticalDPI / IrisTTecPrinthead.FullHeadVDPI;
			int firstControlBlockElement = (int)(print.PrintMode.ControlBlockList[0].TopLine / dotsPerHeadElement);
			int lastControlBlockElement = (int)(print.PrintMode.ControlBlockList[0].BottomLine / dotsPerHeadElement);
			int dotsInControlBlock = lastControlBlockElement - firstControlBlockElement + 1;
			int blankLines = print.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
			int extraPasses = print.PrintMode.NumberOfPasses - 1;
			if (extraPasses < 1)
				extraPasses = 1; 
			// Image lines covered per pass. It is forced to 1 if not positive so the division
			// below can't fail. Example: ImageVerticalDPI/FullHeadVDPI = 2, TopLine 0, BottomLine
			// 255, giving elements 0..127 and 128 dots. With 4 passes, 128/4*2 = 64.
			double adjustedVPD = ((double)dotsInControlBlock / print.PrintMode.NumberOfPasses) * dotsPerHeadElement;
			if (adjustedVPD <= 0)
				adjustedVPD = 1;  
			// Continuing the example: 1000 vertical dots plus 24 prepended blank lines is 1024,
			// and 1024/64 = 16. A HorizontalInterlace of 2 gives 32. Adding extraPasses 3 gives a
			// MaxPasses of 35. extraPasses is clamped to at least 1, so a single-pass mode still
			// adds 1.
			double imageLinesTillMiddle = Math.Round(((double)print.ImageSource.VerticalDots + blankLines)/adjustedVPD);
			imageLinesTillMiddle *= print.PrintMode.HorizontalInterlace;
			double linesToTransfer = imageLinesTillMiddle + extraPasses;
			modalPrintDialog.Clear();
			modalPrintDialog.FileName = print.ImageSource.FilePath;
			modalPrintDialog.MaxPasses = (int)linesToTransfer;
		}

		/// <summary>
		/// The button is disabled first so a second click can't start another print. Each failure
		/// path in StartPrint, and FinishPrint, re-enables it.
		/// </summary>
		private void StartPrintButton_Click(object sender,EventArgs e)
		{
			startPrint_Button.Enabled = false; 
			StartPrint();
		}

		private void StartPrint()
		{
			string path;
			double gantryPrintVelocityInches = 1.5;
			List<SinglePrintInfo> printInfoList = null;
			Process mainProcess = Process.GetCurrentProcess();
			MethodInvoker goToLiveGUI = null;
			MethodInvoker showDlgPrintActiveWindow = null;

			// printStarting stays true from here until a failure path below or FinishPrint clears
			// it.
			printStarting = true;
			LogEvent(new LogEventArgs("ISI", "Entering StartPrint.", EventLogEntryType.Information, 0, 0, false));
			try
			{
				// GetFullPath throws on an empty or malformed path. Every such failure ends up in
				// the catch below.
				path = Path.GetFullPath(GUITools.ControlGetText(this, imagePath_TextBox));
			}
			catch
			{
				LogEvent(new LogEventArgs("ISI", "There was an error finding the specified file.", EventLogEntryType.Error, 0, 0, true));
				printStarting = false;
				GUITools.ControlSetEnabled(this, startPrint_Button, true);
				return;
			}

			if(PrePrintChecks())
			{
				DeselectAllDataGridViewCells();
				StopIdleTimers(); 
				ReactivateTemps();
				// pauseRestJet stops RestJetTimer_Tick from idle spitting while the job runs.
				// FinishPrint, or the catch below, clears it.
				pauseRestJet = true;
				leftBulb.UpdateBulbOnTimeout();
				rightBulb.UpdateBulbOnTimeout();
				try
				{
					//Move carriage to home in case it is not already there 
					motionControl.CarriageMoveHome();
				}
				catch(VeltaDex.Motion.DMCMotionException exc)
				{
                    LogEvent(new LogEventArgs("ISI", string.Format("ERROR:  Motion error when moving carriage:  {0}",
                        exc.Message), EventLogEntryType.Error, 0, 0, false));
                    MessageBox.Show(string.Format("There was an error moving the carriage.  {0}", exc.Message), "Motion Error", MessageBoxButtons.OK);
					printStarting = false;
					RestartIdleTimers();
					GUITools.ControlSetEnabled(this, startPrint_Button, true);
					return;
				} 

				modalPrintDialog.FileName = path;

				motionControl.SetGantrySpeed(gantryPrintVelocityInches); 
				motionControl.SetCarriageMotionParams(30, 282, 282);

				// The orthogonality correction comes from the saved measurement only when the
				// checkbox is ticked. Otherwise it is zeroed so an earlier value doesn't carry
				// over.
				if (GUITools.CheckBoxGetChecked(this, enableGantryOrthagonality_CheckBox))
					printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;
				else
					printControl.GantryOrthagonalityMicronAdjustment = 0;

				if (uniLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this,uniLampMode_ComboBox) >= 0)
				{
					BulbMode mode = (BulbMode)GUITools.ComboBoxGetSelectedItem(this,uniLampMode_ComboBox);
				}

				if (biLampMode_ComboBox.Items.Count > 0 && GUITools.ComboBoxGetSelectedIndex(this,biLampMode_ComboBox) >= 0)
				{
					BulbMode mode = (BulbMode)GUITools.ComboBoxGetSelectedItem(this,biLampMode_ComboBox);
				} 
				// Only .isi and .ism are handled, so any other extension leaves printInfoList null
				// and takes the error path below.
				if (Path.GetExtension(path).ToLower() == ".isi")
					printInfoList = GetSingleLayerPrintInfoList(path);
				if (Path.GetExtension(path).ToLower() == ".ism")
					printInfoList = GetMultiLayerPrintInfoList(path);
				if (printInfoList == null)
				{
					LogEvent(new LogEventArgs("ISI", "There was a problem preparing the print job.  Check the file and try again.",
						EventLogEntryType.Error, 0, 0, true));
					printStarting = false;
					RestartIdleTimers();
					GUITools.ControlSetEnabled(this, startPrint_Button, true);
					return;
				}

				
				AutoFillOnOff(true);
				RecirculationOnOff(true);
				try
				{
					// Priority is raised for the whole print. FinishPrint, or the catch below,
					// sets it back to Normal.
					mainProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
					goToLiveGUI = delegate() { gui_TabControl.SelectTab("tending_TabPage"); };
					this.Invoke(goToLiveGUI);
					modalPrintDialog.Clear();
					// The post-print timer is stopped so the vacuum isn't switched off while
					// printing. FinishPrint starts it again.
					postPrintTimeoutTimer.Stop();
					carriage.CarriageController.BeepEnable(1);
					motionControl.BeepOnMoves = false;
					// The job is started before the dialog is shown because ShowDialog blocks the
					// calling thread until the dialog is hidden. FinishPrint does that hiding, and
					// it also re-enables the form.
					printControl.StartPrint(printInfoList);
					 
					showDlgPrintActiveWindow = 
						delegate()
						{
							Point modalPrintDialogLocation = new Point(0, 0); 
							modalPrintDialogLocation = headData_DataGridView.PointToScreen(modalPrintDialogLocation);
							modalPrintDialogLocation.Y = modalPrintDialogLocation.Y + headData_DataGridView.Height + 20; //20 is a value established visually
							modalPrintDialog.Location = modalPrintDialogLocation;										 
							// The main form is disabled while the modal print dialog is up.
							this.Enabled = false;
							modalPrintDialog.ShowDialog(this); 
						}; 
					if (InvokeRequired)
					{
						Invoke(showDlgPrintActiveWindow); 
					}
					else
						showDlgPrintActiveWindow();
				}  
				catch (Exception exc)
				{
					// A failure here restarts the idle timers and restores process priority.
					LogEvent(new LogEventArgs("ISI", exc.Message, EventLogEntryType.Error, 0, 0, true));
					pauseRestJet = false;   
					printStarting = false;
					RestartIdleTimers();
					mainProcess.PriorityClass = ProcessPriorityClass.Normal;
					GUITools.ControlSetEnabled(this, startPrint_Button, true);
				}
			} 
			else
			{
				printStarting = false;
				GUITools.ControlSetEnabled(this, startPrint_Button, true);
			}
		} // StartPrint

		/// <summary>
		/// Only asks printControl to stop when a print is actually running. Clean-up is left to
		/// FinishPrint.
		/// </summary>
		private void StopPrint(object sender, EventArgs e)
		{
			if (printControl != null && printControl.Printing)
			{
				printControl.StopPrint();
			}
		}

		/// <summary>
		/// Runs after a print ends and undoes StartPrint's setup. It drops priority, restarts
		/// timers, powers down head voltage and lamp UV power, and returns the GUI to the print
		/// queue. It then homes the carriage and re-enables the start button.
		/// </summary>
		private void FinishPrint()
		{ 
			Process mainProcess = Process.GetCurrentProcess();
			mainProcess.PriorityClass = ProcessPriorityClass.Normal;
			printStarting = false;
			// Starting the timer arms PostPrintTimeout, which later turns the table vacuum off.
			if (postPrintTimeoutTimer != null)
				postPrintTimeoutTimer.Start();
			ReactivateTemps(); 
			RestartIdleTimers();
			if (carriage != null)
			{
				carriage.CarriageController.VoltageController.PowerOff();
				carriage.CarriageController.SetBothLampUVPower(0, 0, 0, 0);
				// A lamp that is still on is put into standby with its fan running rather than
				// left at print power.
				if (leftBulb.State == BulbState.On)
					carriage.CarriageController.LeftShutter.SetShutterMode(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, 0, 100);
				if (rightBulb.State == BulbState.On)
					carriage.CarriageController.RightShutter.SetShutterMode(ShutterMode.FanOn | ShutterMode.LampStandbyEnable, 0, 100);
			}
			MethodInvoker goToLiveGUI = delegate()
			{
				Enabled = true;
				modalPrintDialog.Hide();
				gui_TabControl.SelectTab("printQueue_TabPage");
			};
			if (this.InvokeRequired)
				this.Invoke(goToLiveGUI); 
			else
				goToLiveGUI();
			// Homing is skipped when the carriage encoder isn't okay. A motion error while homing
			// is logged but doesn't stop the rest of the clean-up.
			if (motionControl.CarriageEncoderIsOkay())
			{
				try
				{
					motionControl.WaitForPrintPassComplete();
					motionControl.CarriageMoveAbsolute(configObject.MotionSettings.CarriageHomePositionInches);
				} 
				catch(VeltaDex.Motion.DMCMotionException exc)
				{
					LogEvent(new LogEventArgs("ISI",
						string.Format("ERROR:  Motion controller threw an exception when moving home after the print.  Exception:  {0}",
						exc.Message), EventLogEntryType.Error, 0, 0, false)); 
				}
			}
			// A finished test print puts back the path, offsets, copies and combo selections that
			// TestPrint saved.
			if (testPrinting)
			{
				testPrinting = false;
				RestorePostTestSettings();
			}  
			if (motionControl != null)
			{
				motionControl.BeepOnMoves = true;
				try
				{
					// Exceptions from this final wait are ignored so the remaining flags and the
					// button are still restored.
					motionControl.WaitForCarriageMotionComplete();
				}
				catch(VeltaDex.Motion.DMCMotionException) { }
			}   
            pauseRestJet = false;
            // An ink-out raised during the print is reported only once the print has finished, and
            // only if it hasn't been reported already.
            if (inkIsOut && !inkOutWarningRaised)
                RaiseInkOutWarning();
            tendingManager.ResetHeaterBoard = true;
			GUITools.ControlSetEnabled(this, startPrint_Button, true);
        } // FinishPrint

		private void RestorePostTestSettings()
		{
			// The saved image is reloaded first. If that fails, the path box is cleared, and the
			// offsets and combo boxes are still restored.
			GUITools.ControlSetText(this, imagePath_TextBox, printTempFileName);
			try
			{
				SelectedImageChanged(printTempFileName);
			}
			catch (Exception exc)
			{
				LogEvent(new LogEventArgs("ISI", exc.Message, EventLogEntryType.Error, 0, 0, true));
				GUITools.ControlSetText(this, imagePath_TextBox, "");
			}
			leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, printTempX);
			topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, printTempY);
			horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, printTempXCopyGap);
			verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, printTempYCopyGap);
			horizontalCopies_NumericUpDown.Value = printTempHCopies;
			verticalCopies_NumericUpDown.Value = printTempVCopies;
			// The quality combo is rebuilt from the saved copy of its items before the saved index
			// is selected, so the index points into the same list it came from.
			MethodInvoker comboSetter = delegate()
			{
				printQuality_ComboBox.Items.Clear();
				for (int i = 0; i < printTempQualityList.Count; i++)
					printQuality_ComboBox.Items.Add(printTempQualityList[i]);
				printQuality_ComboBox.SelectedIndex = printTempQualitySelection;
				printDirection_ComboBox.SelectedIndex = printTempDirectionSelection;
			};
			if (this.InvokeRequired)
				Invoke(comboSetter);
			else
				comboSetter();
		}

		/// <summary>
		/// Stops itself, so it fires once per start. The vacuum is disabled, then after 100 ms the
		/// footswitch is handed control.
		/// </summary>
		private void PostPrintTimeout(object sender, EventArgs e)
		{
			postPrintTimeoutTimer.Stop();
			motionIO.TableVacuumEnable(false, false);
			Thread.Sleep(100);
			motionIO.VacuumFootswitchEnable(true);
		}

		/// <summary>
		/// Saves the current image path, offsets, copy counts, gaps and combo state into the
		/// printTemp fields. It then sets single-copy, zero-gap settings and loads the test image.
		/// Setting testPrinting makes FinishPrint call RestorePostTestSettings.
		/// </summary>
		public bool TestPrint(string path)
		{
			bool returnValue = false;
			if (File.Exists(path))
			{
				printTempFileName = GUITools.ControlGetText(this, imagePath_TextBox);
				printTempX = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
				printTempY = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
				printTempHCopies = (int)horizontalCopies_NumericUpDown.Value;
				printTempVCopies = (int)verticalCopies_NumericUpDown.Value;
				printTempXCopyGap = horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
				printTempYCopyGap = verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
				horizontalCopies_NumericUpDown.Value = 1;
				verticalCopies_NumericUpDown.Value = 1;
				horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0);
				verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0); 
				printTempQualitySelection = printQuality_ComboBox.SelectedIndex;
				// The quality items are copied one by one so RestorePostTestSettings can rebuild
				// the combo box exactly.
				printTempQualityList = new List<object>();
				for (int i = 0; i < printQuality_ComboBox.Items.Count; i++)
					printTempQualityList.Add(printQuality_ComboBox.Items[i]);
				printTempDirectionSelection = printDirection_ComboBox.SelectedIndex;
				GUITools.ControlSetText(this, imagePath_TextBox, path);
				try
				{
					SelectedImageChanged(path);      
				}
				catch (Exception exc)
				{
					// If the test image can't be loaded, the path box is cleared and testPrinting
					// stays false.
					LogEvent(new LogEventArgs("ISI", exc.Message, EventLogEntryType.Error, 0, 0, true));
					GUITools.ControlSetText(this, imagePath_TextBox, "");
					return false;
				}
				testPrinting = true;
			}
			else
			{
				returnValue = false;
			}
			// The GUI switches to the print queue page even when the file doesn't exist.
			this.Invoke((MethodInvoker)delegate() { gui_TabControl.SelectTab("printQueue_TabPage"); });

			return returnValue;
		}  
			
		
		/// <summary>
		/// Creates the tending manager from the carriage, head and ink-module settings, and routes
		/// its log and status events to this form. carriage and configObject must already be set up
		/// before this is called.
		/// </summary>
		private void InitTendingManager()
		{
			tendingManager = new TTecTending(configObject.CarriageSettings, configObject.HeadDefinitions,
					configObject.InkModuleSettings.Settings,carriage.CarriageController.VoltageController, true, false);
		 	tendingManager.LogEvent += new LogEventDelegate<LogEventArgs>(LogEvent);
			tendingManager.TendingValuesUpdatedEvent += new GenericEventHandler<DataUpdatedEventArgs>(tendingManager_TendingValuesUpdatedEvent);
            tendingManager.InkValuesUpdatedEvent += new GenericEventHandler<InkValuesUpdatedEventArgs>(tendingManager_InkValuesUpdatedEvent);
            tendingManager.InkControl.PurgeDoneEvent += new PurgeDoneDelegate<InkRunDoneEventArgs>(InkControl_PurgeDoneEvent);
            tendingManager.InkOutEvent += new GenericEventHandler<TendingInkOutEventArgs>(tendingManager_InkOutEvent);
            tendingManager.HeaterModuleAbsentEvent += new EventHandler(tendingManager_HeaterModuleAbsentEvent);
            tendingManager.PumpShutdownEvent += new EventHandler(tendingManager_PumpShutdownEvent);
            tendingManager.HalfHeadOvertempStartedEvent += new EventHandler(tendingManager_HalfHeadOvertempStartedEvent);
            tendingManager.HalfHeadOvertempFinishedEvent += new EventHandler(tendingManager_HalfHeadOvertempFinishedEvent);
            tendingManager.AutoFillEnabled = enableAutoFill_CheckBox.Checked;
            // inkOutWarningRaised is reset so a new manager can raise its ink-out warning once.
            inkOutWarningRaised = false;
        }

        private void tendingManager_HalfHeadOvertempStartedEvent(object sender, EventArgs e)
        {
            // While a half head is over temperature, printControl is told to delay printing. The
            // matching finished event clears the flag.
            printControl.DoPrintTempDelay = true;
        }

        private void tendingManager_HalfHeadOvertempFinishedEvent(object sender, EventArgs e)
        {
            printControl.DoPrintTempDelay = false;
        }

        /// <summary>
        /// Stops any print, tells the operator, logs, then shuts down. Shutdown is queued with
        /// BeginInvoke when called off the UI thread, so the tending thread isn't blocked waiting
        /// for it.
        /// </summary>
        private void tendingManager_HeaterModuleAbsentEvent(object sender, EventArgs e)
        {
            //  Shut down printing.
            if (printControl != null)
                printControl.StopPrint();
            MessageBox.Show("The heater module has failed to respond.  The program must shut down.", "Heater module absent!", MessageBoxButtons.OK);
            LogEvent(new LogEventArgs("ISI", "ERROR:  The heater module has failed to respond.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate() { Shutdown(null);  });
                return;
            }
            Shutdown(null);
        }

        /// <summary>
        /// Handled the same way as a missing heater module: stop the print, warn, log, and shut
        /// down on the UI thread.
        /// </summary>
        private void tendingManager_PumpShutdownEvent(object sender, EventArgs e)
        { 
            //  Shut down printing.
            if (printControl != null)
                printControl.StopPrint();
            MessageBox.Show("A pump shutdown has occurred.  The program must shut down.", "Pump shutdown detected!", MessageBoxButtons.OK);
            LogEvent(new LogEventArgs("ISI", "ERROR:  A pump shutdown has occurred.  The program must shut down.", EventLogEntryType.Error, 0, 0, true));
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate() { Shutdown(null); });
                return;
            }
            Shutdown(null);
        }

		/// <summary>
		/// Needs tendingManager already built. The tank combo lists one entry per tank colour, and
		/// the first is selected when any exist.
		/// </summary>
		private void InitTendingGUI()
		{
			foreach (IrisTank tank in tendingManager.TankModules.Values)
			{
				inkManagementTank_ComboBox.Items.Add(tank.Color);
			}
			if (inkManagementTank_ComboBox.Items.Count > 0)
				inkManagementTank_ComboBox.SelectedIndex = 0;
			AutoFillOnOff(configObject.CarriageSettings.AutoFillEnabled);
			InitGridView();
		}

		/// <summary>
		/// Recirculation runs for recirculateDuration on each tick, but only while the checkbox is
		/// ticked.
		/// </summary>
		private void RecirculateTimer_Tick(object sender, EventArgs e)
		{   
			if (enableRecirculation_CheckBox.Checked)
			{ 
				tendingManager.RecirculateEnable(recirculateDuration);
			}
		}
    
		/// <summary>
		/// The timer is stopped during the spit so ticks can't overlap, and restarted afterwards.
		/// The lock and the pauseRestJet check keep spits out of a running print, and spits happen
		/// only with the carriage at home.
		/// </summary>
		private void RestJetTimer_Tick(object sender, EventArgs e)
		{
			restJetTimer.Stop();
			lock (restJetSyncLock)
			{
				if (!pauseRestJet && motionControl.CarriageIsHome)
					DoIdleSpit();
			}
			restJetTimer.Start();
		}


		/// <summary>
		/// Fires every head in place for about 1.5 s with a fixed unidirectional mode and the
		/// configured spit count. It returns early, without touching the heads, when they aren't at
		/// temperature.
		/// </summary>
		private void DoIdleSpit()
		{
			double horizontalResolution = 604.761905;
			double verticalResolution = IrisTTecPrinthead.FullHeadVDPI;
			PrintMode printMode = GetPrintMode(8, verticalResolution, PrintDirection.Unidirectional, 1, false);
			WaveformMap waveMap = GetWaveformMap(horizontalResolution, verticalResolution);
			PrintAlignment printAlignment = GetPrintAlignment(horizontalResolution, verticalResolution);
			if (!tendingManager.HeadsAreAtTemp())
				return;
			// Automatic firing sources are turned off, and heads and buffers cleared, so nothing
			// left over fires while the spit is being loaded.
			carriage.CarriageController.ControlRegister.PLLFireEnable = false;
			carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;
			carriage.CarriageController.ControlRegister.TimedFireEnable = false;
			carriage.ClearHeads();
			carriage.ClearSwathBuffers();
			carriage.CarriageController.ResetImageFIFO();
			carriage.InitHeadLines(1);
			AdjustHeadPositionsByWaveform(waveMap, printAlignment, printMode, false);
			carriage.LoadWaveforms(printMode, waveMap, printAlignment, false);
			carriage.SetHeadProperties(horizontalResolution, verticalResolution, 0x04);  
			carriage.PrintInit(waveMap.FireFrequency);
			carriage.CarriageController.VoltageController.PowerOn();
			// Head voltage is given 50 ms after power-on before fire voltages are set. If setting
			// them fails, power is switched off again and no spit is sent.
			Thread.Sleep(50);
			if (!AdjustHeadFireVoltagesFromWaveformMap(waveMap, true))
			{
				LogEvent(new LogEventArgs("ISI", "ERROR:  There was an error setting voltages for idle spit.",
					EventLogEntryType.Error, 0, 0, true));    
				carriage.CarriageController.VoltageController.PowerOff();
				return;
			}
			carriage.SetPrintTriggerPoints(0.0, 0.0);
			carriage.FillHeadsForSpit(configObject.CarriageSettings.RestJetSpitCount);
			carriage.MakeHeadSwaths(false, 0, 0);
			carriage.MakeCarriageSwath(false);
			carriage.SendCarriageSwath();
			carriage.GetCarriagePositionInches();
			// Timed firing is enabled for 1.5 s to fire the loaded swath. Then firing, power,
			// heads, buffers and the image FIFO are all reset to leave the carriage idle.
			carriage.CarriageController.ControlRegister.TimedFireEnable = true;
			Thread.Sleep(1500);
			carriage.CarriageController.ControlRegister.TimedFireEnable = false;
			carriage.CarriageController.VoltageController.PowerOff();
			carriage.ClearHeads();
			carriage.ClearSwathBuffers();
			carriage.CarriageController.ResetImageFIFO();
		}

		private void tankIdleTimeoutTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The log message reports the idle period in minutes from tankIdleTimeoutFrequency
			// before the tanks are cooled.
			LogEvent(new LogEventArgs("ISI", string.Format("INFO:  Printer has been idle for {0} minutes.  Cooling tanks.",
				tankIdleTimeoutFrequency.TotalMinutes), EventLogEntryType.Information, 0, 0, true));
			tendingManager.IdleCoolDownTanks();
		}
	}
}
