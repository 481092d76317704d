using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

using VeltaDex.GUIControls;
using VeltaDex.Global;
using VeltaDex.Head;
using VeltaDex.Image;
using VeltaDex.Iris.Head;
using VeltaDex.Motion;
using VeltaDex.Printhead;


namespace VeltaDex.Iris
{
	public partial class IrisGUI : Form
	{
		/// <summary>
		/// Initializes the carriage.
		/// </summary>
		private void InitCarriage()
		{
			// Build the carriage from every configured head definition before adding heads, so
			// carriage.AddHead below always has a target.
			carriage = new IrisCarriage(configObject.HeadDefinitions.HeadProperties);
			if (configObject.VoltageCalibrationElements != null)
			{
				// The voltage calibration table is optional in the config. Without it the voltage
				// controller keeps whatever table it already has.
				carriage.CarriageController.VoltageController.LoadCalibrationTable(configObject.VoltageCalibrationElements);
			}
			foreach (TTecHeadElement curHead in configObject.HeadDefinitions.HeadProperties)
			{
				// Any configured head whose name contains "white" (any case) marks this as a white
				// machine, even an inactive one. InitPrintControl copies this flag into
				// printControl.WhiteInkEnabled, so this method must run before InitPrintControl.
				if (curHead.Name.ToLower().Contains("white"))
				{
					whiteMachine = true;
				}
				if (curHead.Active)
				{
					// Alignments are looked up by the head's Address. Every active head therefore
					// needs an alignment entry at that index.
					TTecHeadAlignment ha = configObject.AlignmentSettings.HeadAlignments[curHead.Address];
					VeltaDex.Head.DatumLocation dl = ha.ForwardHeadDatum;
					//make room for LC adjustments in the alignment
					dl.XForward += 0.2;
					dl.XReverse += 0.2;
					// Colors are a comma-separated list, and empty entries are dropped. For
					// example, "Cyan,,Magenta," becomes { "Cyan", "Magenta" }.
					String[] sColors = curHead.Color.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					IrisTTecPrinthead head = new IrisTTecPrinthead(curHead.Address, curHead.Name, sColors, dl, ha.Angle, curHead.DrivingVoltageAL, curHead.RowIndex);
					// Heads start with half-head resolution. Per-print resolution is applied later
					// through carriage.SetHeadProperties in printControl_PrintHeadSetupEvent.
					head.SetHeadProperties(IrisTTecPrinthead.HalfHeadHDPI, IrisTTecPrinthead.HalfHeadVDPI);
					carriage.AddHead(head);
				}
			}
			// Until the carriage is homed, its position is seeded from the configured home
			// position. InitMotion overwrites it with the controller's reading if the carriage has
			// already homed.
			carriage.SetCarriagePositionInches(configObject.MotionSettings.CarriageHomePositionInches);
			carriage.CarriageController.FanControl(true, true);
		}

		/// <summary>
		/// Renews all of the head alignments based on a waveform map and print alignment.
		/// </summary>
		/// <param name="map">The waveform map.</param>
		/// <param name="alignment">The print alignment.</param>
		/// <param name="pMode">The print mode.</param>
		/// <param name="reversed">True if the print is running in the reverse direction.</param>
		private void AdjustHeadPositionsByWaveform(WaveformMap map, PrintAlignment alignment, PrintMode pMode, bool reversed)
		{
			if (map != null)
			{
				//find the half alignments
				foreach (TTecHeadAlignment ha in configObject.AlignmentSettings.HeadAlignments)
				{
					// ca holds a value only when bAdjusted becomes true, and it is read only in
					// that case.
					ColorAdjustment ca = default(ColorAdjustment);
					VeltaDex.Head.DatumLocation dl;
					bool bAdjusted = false;
					// Alignments for heads that are not on the carriage (for example, inactive
					// heads) are skipped.
					if (carriage.Heads[ha.Name] != null)
					{
						// Only the first color on the head that has an adjustment is used. The
						// search stops there, so later colors on the same head are ignored.
						foreach (String color in carriage.Heads[ha.Name].ColorList)
						{
							//Check if this head has any color adjustments
							if (alignment.GetColorAdjustments(color, out ca))
							{
								bAdjusted = true;
								break;
							}
						}
						BasePrinthead head = carriage.Heads[ha.Name];
						// Each head starts again from its stored forward datum, not from its
						// current datum, so repeated prints do not pile adjustments on top of each
						// other.
						dl = ha.ForwardHeadDatum;
						head.SaberAngle = ha.Angle;
						// For a reversed print only the Y datum and the angle come from the
						// reverse alignment. The X datum stays the forward one.
						if (reversed)
						{
							dl.YForward = ha.ReverseHeadDatum.YForward;
							dl.YReverse = ha.ReverseHeadDatum.YReverse;
							head.SaberAngle = ha.ReverseAngle;
						}
						if (bAdjusted)
						{
							// Reverse-pass adjustments are subtracted, so a positive reverse value
							// moves the reverse datum the opposite way from a positive forward
							// value.
							dl.XForward += ca.ColorToColorAdjustment;
							dl.XReverse -= ca.ColorToColorAdjustmentReverse;

							//An adjustment for halfhead alignment.  The halfhead firing times can be off.
							//We measured ~200 microns off alignment between firing times. With correction for
							//68 degree saber angles (68 degrees vs 70 degrees), this is equal to about 20 
							//microns~1.5 TTec pixels of print head alignment.
							if (ha.Name.ToLower().EndsWith("b"))
							{
								dl.XForward += ca.HalfheadAlignmentAdjustment;
								dl.XReverse -= ca.HalfheadAlignmentAdjustmentReverse;
							}
						}
						//make room for LC adjustments in the alignment
						dl.XForward += 0.2;
						dl.XReverse += 0.2;
						head.ResetDatum(dl);
					}
				}
			}
			// Head properties are refreshed even when map is null and no datum was touched.
			carriage.UpdateHeadProperties();
		}

		/// <summary>
		/// Inits the motion control.
		/// </summary>
		private void InitMotion()
		{
			motionControl = new IrisDMCMotion(configObject.MotionSettings);
			// The controller is initialized before the handlers are attached, so events raised
			// during InitController are not handled here.
			motionControl.InitController();
			//setup a function for the end of the home
			motionControl.CarriageHomeFinishedEvent += new EventHandler(OnHomeDone);
			//setup a function for the beginning of any move
			motionControl.MoveStartingEvent += new EventHandler(MoveStarting);
			//setup a function to receive DMC errors
			motionControl.MotionError += new GenericEventHandler<object, IrisMotionErrorEvent>(motionControl_MotionError);
			//setup a function to receive DMC info events
			motionControl.MotionInfoEvent += new GenericEventHandler<object, string>(motionControl_MotionInfoEvent);

			//Set our carriage position from hard home, if we already have
			if (motionControl.CarriageHasHomed)
			{
				// A negative location is treated as a failed read rather than as a real position.
				double pos = motionControl.GetCarriageLocationInches();
				//verify that the position we pulled from the carriage was valid before setting it
				if (pos < 0)
				{
					MessageBox.Show("There was an error getting the carriage's position.  Make sure the motion controller's program is present, then restart the program.");
					// Startup is aborted after the operator is told. The carriage position is
					// never set from a negative value.
					throw new DMCMotionException("Error getting carriage position.");
				}
				else
				{
					carriage.SetCarriagePositionInches(pos);
				}
			}
		}

		/// <summary>
		/// Handles the MotionInfoEvent of the motionControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="args">The info message.</param>
		private void motionControl_MotionInfoEvent(object sender, string args)
		{
			LogEventArgs e = new LogEventArgs("ISI", String.Format("INFO:  {0}", args), EventLogEntryType.Information, 0, 0, true);
			LogEvent(e);
		}

		/// <summary>
		/// Handles the MotionError event of the motionControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="args">The <see cref="IrisMotionErrorEvent"/> instance containing the event data.</param>
		private void motionControl_MotionError(object sender, IrisMotionErrorEvent args)
		{
			LogEventArgs e = new LogEventArgs("ISI", String.Format("ERROR:  {0}", args.Message), EventLogEntryType.Error, 0, 0, true);
			LogEvent(e);
		}

		/// <summary>
		/// Verifies that an indication about extra points loaded in the profile is present.  If any translations
		///  from one point to another point do not look like one step in the encoder value, then a MessageBox will
		///  appear.
		/// </summary>
		/// <param name="stepCount">The step count for a full step in the gantry.</param>
		private void CheckGantryProfileData(long stepCount)
		{
			// i only counts the entries that have been visited.
			int i = 0;
			// This is the tolerance, passed to ProfileDataIsOkay, for spotting extra points
			// between neighbouring entries.
			int foundExtraPointTolerance = 100;
			long prevX = -1, prevY = -1;
			long prevMaxX = long.MinValue, prevMaxY = long.MinValue;
			bool errorShown = false;
			IrisGantryProfilePosition prevProfilePosition = new IrisGantryProfilePosition();

			foreach (IrisGantryProfilePosition profilePosition in gantryProfile)
			{
				// The first entry only seeds the previous position. It has no earlier point to
				// compare against.
				if (prevX == -1 && prevY == -1)
				{
					prevX = profilePosition.EncoderPositionX;
					prevY = profilePosition.EncoderPositionY;
					prevProfilePosition = profilePosition;
				}
				else
				{
					// The warning is shown at most once per check, however many entries fail.
					if (!profilePosition.ProfileDataIsOkay(prevProfilePosition, stepCount, foundExtraPointTolerance) && !errorShown)
					{
						MessageBox.Show("Profile data error.  There may be a problem with the motors or encoders.");
						errorShown = true;
					}
					//get the max error
					if ((profilePosition.EncoderPositionX - (prevProfilePosition.EncoderPositionX + stepCount)) > prevMaxX)
					{
						prevMaxX = (profilePosition.EncoderPositionX - (prevProfilePosition.EncoderPositionX + stepCount));
					}
					if ((profilePosition.EncoderPositionY - (prevProfilePosition.EncoderPositionY + stepCount)) > prevMaxY)
					{
						prevMaxY = (profilePosition.EncoderPositionY - (prevProfilePosition.EncoderPositionY + stepCount));
					}
					prevProfilePosition = profilePosition;
				}
				i++;
			}
		}

		/// <summary>
		/// Syncs the carriage encoder count with motion controller encoder count.  May block up to about 500 ms.
		/// An error is logged when the encoder values can't be synchronized.
		/// </summary>
		private void SyncCarriageAndMotionEncoders()
		{
			int carriagePos, motionPos;
			int minimumEncoderErrorCount = 10;
			int triesCount = 0;
			// Five tries with a 25 ms sleep each add about 125 ms of sleeping, on top of the
			// controller reads.
			int maxTries = 5;	//our maximum number of attempted encoder syncs to attempt before cancelling an operation
			do
			{
				// The carriage count is written from the controller's reading and then read back
				// to confirm it took.
				motionPos = (int)motionControl.GetCarriageLinearEncoderCounts();
				carriage.CarriageController.SetCarriagePositionCounts(motionPos);
				carriagePos = carriage.CarriageController.GetCarriagePositionCounts();
				// The controller is read a second time, so the comparison is made against its
				// latest count, not the one written a moment earlier.
				motionPos = (int)motionControl.GetCarriageLinearEncoderCounts();
				triesCount++;
				Thread.Sleep(25);
			}
			while (Math.Abs(carriagePos - motionPos) > minimumEncoderErrorCount && triesCount < maxTries);
			if (Math.Abs(carriagePos - motionPos) > minimumEncoderErrorCount)
			{
				LogEvent(new LogEventArgs("ISI", "ERROR:  Carriage encoder did not match motion controller encoder.", EventLogEntryType.Error, 0, 0, true));
			}
		}

		/// <summary>
		/// Called when the homing of the carriage is done.
		/// </summary>
		/// <param name="sender">The object that sent the message.</param>
		/// <param name="e">The event arguements.</param>
		private void OnHomeDone(object sender, EventArgs e)
		{
			// A short pause after homing comes before the encoders are read for the sync.
			Thread.Sleep(100);
			SyncCarriageAndMotionEncoders();
			// The move back to home uses fixed motion parameters, and the resulting location
			// becomes the configured carriage home position.
			motionControl.SetCarriageMotionParams(30, 100, 100);
			motionControl.CarriageMoveHome();
			configObject.MotionSettings.CarriageHomePositionInches = motionControl.GetCarriageLocationInches();
		}

		/// <summary>
		/// Called when a move is starting.
		/// </summary>
		/// <param name="sender">The object that sent the message.</param>
		/// <param name="e">The event arguements.</param>
		private void MoveStarting(object sender, EventArgs e)
		{
			// Every move start enables the beep for 1.0, the same call the profiling and
			// simulation paths make.
			carriage.CarriageController.BeepEnable(1.0);
		}

		/// <summary>
		/// Handles the Click event of the homeCarriage_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void homeCarriage_Button_Click(object sender, EventArgs e)
		{
			// The encoder check comes before the confirmation prompt, so the operator is not asked
			// to clear the table for a move that cannot start.
			if (!motionControl.CarriageEncoderIsOkay())
			{
				LogEvent(new LogEventArgs("ISI", "ERROR:  Carriage encoder error when trying to home carriage.", EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show("The carriage could not be moved because the encoder readings did not match.", "Motion Error", MessageBoxButtons.OK);
				return;
			}
			if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				return;
			}
			motionControl.CarriageHome();
			// false waits on the carriage home. The gantry button passes true.
			homeWaitDialog.Wait(false);
		}

		/// <summary>
		/// Handles the click event of the homeGantry_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void homeGantry_Button_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				return;
			}
			motionControl.GantryHome();
			homeWaitDialog.Wait(true);
		}

		/// <summary>
		/// Handles the click event of the parkCarriage_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void parkCarriage_Button_Click(object sender, EventArgs e)
		{
			// A park is a move to the home position, which is only known after a hard home.
			if (!motionControl.CarriageHasHomed)
			{
				MessageBox.Show("The carriage has not been homed.");
				return;
			}
			if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				return;
			}
			try
			{
				//move the carriage home akin to a drive to park command
				motionControl.CarriageMoveHome();
			}
			catch (DMCMotionException ex)
			{
				LogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Motion error when parking carriage:  {0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show(String.Format("There was an error moving the carriage.  {0}", ex.Message), "Motion Error", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Handles the click event of the parkGantry_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void parkGantry_Button_Click(object sender, EventArgs e)
		{
			long xMotorCount = 0, yMotorCount = 0;
			if (!motionControl.CarriageHasHomed)
			{
				MessageBox.Show("The carriage has not been homed.");
				return;
			}
			if (!motionControl.GantryHasHomed)
			{
				MessageBox.Show("The gantry has not been homed.");
				return;
			}
			if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				return;
			}
			try
			{
				//move the carriage home if necessary
				if (!motionControl.CarriageIsHome)
				{
					motionControl.CarriageMoveHome();
				}
			}
			catch (DMCMotionException ex)
			{
				LogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Motion error when moving carriage:  {0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show(String.Format("There was an error moving the carriage.  {0}", ex.Message), "Motion Error", MessageBoxButtons.OK);
				return;
			}
			// Wait for the carriage to park before moving the gantry
			motionControl.WaitForCarriageMotionComplete();
			// The gantry home position in inches is converted to X and Y motor counts, including
			// the configured orthogonality correction, so both gantry motors are commanded
			// together.
			printControl.CalculateMotorCount(configObject.MotionSettings.GantryHomePositionInches, out xMotorCount, out yMotorCount, configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons);
			motionControl.GantryMoveAbsoluteMotorCounts(xMotorCount, yMotorCount);
			motionControl.WaitForGantryMotionComplete();
		}

		/// <summary>
		/// Handles the click event of the calibrateCarriage_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void calibrateCarriage_Button_Click(object sender, EventArgs e)
		{
			if (!motionControl.CarriageHasHomed)
			{
				MessageBox.Show("The carriage has not been homed.");
				return;
			}
			try
			{
				motionControl.CarriageCalibrate();
			}
			catch (DMCMotionException ex)
			{
				LogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Motion error when calibrating carriage:  {0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show(String.Format("There was an error moving the carriage.  {0}", ex.Message), "Motion Error", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Handles the Click event of the sendCarriageAbsolute_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void sendCarriageAbsolute_Button_Click(object sender, EventArgs e)
		{
			if (!motionControl.CarriageEncoderIsOkay())
			{
				LogEvent(new LogEventArgs("ISI", "ERROR:  Carriage encoder error when trying to move carriage.", EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show("The carriage could not be moved because the encoder readings did not match.", "Motion Error", MessageBoxButtons.OK);
				return;
			}
			//start a separate thread to send the position command
			MethodInvoker mi = delegate()
			{
				if (!motionControl.CarriageHasHomed)
				{
					MessageBox.Show("The carriage must be homed before issuing a move command.");
					return;
				}
				// A new move is refused while the carriage is still moving.
				if (!motionControl.CarriageIsMoving())
				{
					if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
					{
						return;
					}
					// The button stays disabled until WaitForCarriageMotionComplete returns or the move
					// fails, which blocks repeat clicks during the move.
					GUITools.ControlSetEnabled(this, sendCarriageAbsolute_Button, false);
					try
					{
						// The text box value is always read in inches, whatever units it displays.
						double targetPosition = sendCarriageAbsolute_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
						motionControl.SetCarriageMotionParams(30, 80, 80);
						motionControl.CarriageMoveAbsolute(targetPosition);
						motionControl.WaitForCarriageMotionComplete();
					}
					catch (DMCMotionException ex)
					{
						LogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Motion error when moving carriage:  {0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
						MessageBox.Show(String.Format("There was an error moving the carriage.  {0}", ex.Message), "Motion Error", MessageBoxButtons.OK);
					}
					GUITools.ControlSetEnabled(this, sendCarriageAbsolute_Button, true);
				}
				else
				{
					MessageBox.Show("Wait for the carriage to stop before issuing a move command.");
				}
			};
			mi.BeginInvoke(null, null);
		}
		/// <summary>
		/// Handles the Click event of the sendGantryAbsolute_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void sendGantryAbsolute_Button_Click(object sender, EventArgs e)
		{
			//start a separate thread to send the position command
			MethodInvoker mi = delegate()
			{
				if (!motionControl.GantryHasHomed)
				{
					MessageBox.Show("The gantry must be homed before issuing a move command.");
					return;
				}
				if (!motionControl.GantryIsMoving())
				{
					if (MessageBox.Show("Make sure the table is clear of all loose items, then click OK to start moving.", "Clear Table", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
					{
						return;
					}
					GUITools.ControlSetEnabled(this, sendGantryAbsolute_Button, false);
					try
					{
						// The gantry speed is set to 1.5 before every absolute move, the same speed
						// the screw pitch collection uses.
						motionControl.SetGantrySpeed(1.5);
						long xMotorCount = 0, yMotorCount = 0;
						double targetPosition = sendGantryAbsolute_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
						// Calculate the target position
						printControl.CalculateMotorCount(targetPosition, out xMotorCount, out yMotorCount, configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons);
						// Move to the target position
						motionControl.GantryMoveAbsoluteMotorCounts(xMotorCount, yMotorCount);
						motionControl.WaitForGantryMotionComplete();
					}
					catch (DMCMotionException ex)
					{
						LogEvent(new LogEventArgs("ISI", String.Format("ERROR:  Motion error when moving gantry:  {0}", ex.Message), EventLogEntryType.Error, 0, 0, false));
						MessageBox.Show(String.Format("There was an error moving the gantry.  {0}", ex.Message), "Motion Error", MessageBoxButtons.OK);
					}
					GUITools.ControlSetEnabled(this, sendGantryAbsolute_Button, true);
				}
				else
				{
					MessageBox.Show("Wait for the gantry to stop before issuing a move command.");
				}
			};
			mi.BeginInvoke(null, null);
		}

		/// <summary>
		/// Handles the Click event of the profileGantry_Button control.  This method starts a profile process
		/// and shows a status dialog.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void profileGantry_Button_Click(object sender, EventArgs e)
		{
			// The dialog is shown modally with the form disabled. FinishProfile re-enables the
			// form and hides the dialog.
			MethodInvoker mi = delegate()
			{
				this.Enabled = false;
				//show a dialog on a thread that displays any info.
				gantryProfileDialog.ShowDialog(this);
			};
			// The homed check comes after the delegate is built but before any beep or profiling
			// state changes.
			if (!motionControl.GantryHasHomed)
			{
				MessageBox.Show("The gantry has not been homed.  Cancelling profile operation.");
				return;
			}
			//enable beep so we can track the movements on the print.  Avoid the gripper.
			carriage.CarriageController.BeepEnable(1.0);
			// Beeping on moves is turned off for the profile. gantryProfileDialog_ProfilingDone
			// turns it back on.
			motionControl.BeepOnMoves = false;
			// Profiling is started before the modal dialog opens, because ShowDialog blocks until
			// the dialog closes.
			gantryProfileDialog.StartProfiling();
			if (this.InvokeRequired)
			{
				this.Invoke(mi);
			}
			else
			{
				mi();
			}
		}

		/// <summary>
		/// Handles the ProfilingDone event of the gantryProfileDialog control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void gantryProfileDialog_ProfilingDone(object sender, EventArgs e)
		{
			FinishProfile();
			// The new profile is read back from profilePath and handed to print control, so later
			// prints use it.
			gantryProfile = configObject.LoadGantryProfile(profilePath);
			printControl.SetNewGantryProfile(gantryProfile);
			// The motionControl will be null if profiling was done off-line
			if (motionControl != null)
			{
				motionControl.BeepOnMoves = true;
			}
		}

		/// <summary>
		/// Handles the ProfilingCanceled event of the gantryProfileDialog control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void gantryProfileDialog_ProfilingCanceled(object sender, EventArgs e)
		{
			FinishProfile();
		}

		/// <summary>
		/// Runs a process to write screw pitch data to a text file in the executable directory.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void getScrewPitchData_Button_Click(object sender, EventArgs e)
		{
			// Collection runs on a thread-pool thread. GetScrewPitchData disables the form itself
			// through Invoke.
			ThreadPool.QueueUserWorkItem(delegate(object o) { GetScrewPitchData(); });
			//make sure the above thread starts before we return to allow the button to disable immediately
			Thread.Sleep(0);
		}

		/// <summary>
		/// Simulates a print on the gantry by calculating the motor count start of each pass and going there.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void simulateGantryPrint_Button_Click(object sender, EventArgs e)
		{
			//start at printlift of 20 inches
			double printLift = 20;
			//start at a 0.13" shingle height
			double shingleHeight = 0.13;
			long xMotorCount, yMotorCount;

			//verify the gantry has been homed
			if (!motionControl.GantryHasHomed)
			{
				MessageBox.Show("The gantry has not been homed.  Cancelling gantry print simulation.");
				return;
			}
			//setup some variables we need
			xMotorCount = 0;
			yMotorCount = 0;
			//enable beep so we can track the movements on the print.  Avoid the gripper.
			carriage.CarriageController.BeepEnable(1.0);
			//disable beep on moves
			motionControl.BeepOnMoves = false;
			//do a series of moves via the printcontrol method
			for (int i = 0; i < 10; i++)
			{
				// This overload takes no orthogonality argument, unlike the park and absolute-move
				// paths.
				printControl.CalculateMotorCount(printLift, out xMotorCount, out yMotorCount);
				motionControl.GantryMoveAbsoluteMotorCounts(xMotorCount, yMotorCount);
				motionControl.WaitForGantryMotionComplete();
				// The half-second pause after each move gives a visible stop at each pass start.
				Thread.Sleep(500);
				printLift += shingleHeight;
			}
			motionControl.BeepOnMoves = true;
		}

		/// <summary>
		/// Handles the Click event of the updateVeltevikFirmware_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void updateVeltevikFirmware_Button_Click(object sender, EventArgs e)
		{
			//setup the file explorer
			OpenFileDialog ofd = new OpenFileDialog();
			// Only a single existing .dmc file can be chosen.
			ofd.DefaultExt = "dmc";
			ofd.Filter = "DMC Firmware Files|*.dmc";
			ofd.Multiselect = false;
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			string filename = "";
			//show the fle explorer
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				filename = ofd.FileName;
				//use the file name to upgrade the motion controller
				if (motionControl.DownloadAndBurnFirmware(filename))
				{
					// The controller is reset only after a successful download and burn.
					motionControl.ResetController();
					MessageBox.Show("The motion controller program was successfully installed.");
				}
				else
				{
					MessageBox.Show("There was an error downloading the motion controller program.");
				}
			}
		}

		/// <summary>
		/// Finishes a profiling session gracefully.
		/// </summary>
		private void FinishProfile()
		{
			// This can be called from the profiling dialog's thread, so the form and dialog are
			// updated through Invoke when needed.
			MethodInvoker mi = delegate()
			{
				this.Enabled = true;
				gantryProfileDialog.Hide();
			};
			if (this.InvokeRequired)
			{
				this.Invoke(mi);
			}
			else
			{
				mi();
			}
		}

		/// <summary>
		/// Runs a sequence that tests the screw pitch at various points and writes the result to a log file.
		/// </summary>
		private void GetScrewPitchData()
		{
			long xStart, yStart, xEnd, yEnd;
			// The output file is data.txt in the current working directory. It is overwritten on
			// each run.
			StreamWriter sw = new StreamWriter(new FileStream(".\\data.txt", FileMode.Create));
			try
			{
				carriage.CarriageController.BeepEnable(1.0);
				motionControl.BeepOnMoves = false;
				// This runs on a worker thread, so the form is disabled through Invoke.
				this.Invoke((MethodInvoker)delegate()
				{
					this.Enabled = false;
				});
				WriteToStatusWindow("Beginning screw pitch data collection.\r\n");
				//move the gantry home
				motionControl.GantryHome();
				// This polls every 25 ms and returns only after the controller reports the gantry
				// homed.
				while (!motionControl.GantryHasHomed)
				{
					Thread.Sleep(25);
				}
				//make sure the gantry is at a slow pitch speed
				motionControl.SetGantrySpeed(1.5);
				//start at 6" since that's when we start generally start printing
				for (int i = 6; i <= 50; i++)
				{
					WriteToStatusWindow(String.Format("Collecting pitch data between {0} and {1}.\r\n", i, i + 1));
					// Moves without hunting are used, so the encoder readings reflect the screw travel
					// rather than a position correction.
					motionControl.GantryMoveNoHunting(i);
					motionControl.WaitForGantryMotionComplete();
					xStart = motionControl.GetXEncoderPosition();
					yStart = motionControl.GetYEncoderPosition();
					motionControl.GantryMoveNoHunting(i + 1);
					motionControl.WaitForGantryMotionComplete();
					xEnd = motionControl.GetXEncoderPosition();
					yEnd = motionControl.GetYEncoderPosition();
					// Each line holds the X and Y encoder deltas for one inch of commanded travel.
					sw.WriteLine(String.Format("Pitch from {0} to {1} =\t {2}, {3}", i, i + 1, (xEnd - xStart), (yEnd - yStart)));
				}
				WriteToStatusWindow("Screw pitch data collection complete.\r\n");
			}
			finally
			{
				this.Invoke((MethodInvoker)delegate()
				{
					this.Enabled = true;
				});
				sw.Close();
				motionControl.BeepOnMoves = true;
			}
		}

		/// <summary>
		/// Inits the v39 print control and adds it as a log event listener.
		/// </summary>
		private void InitPrintControl()
		{
			// Temperature dumping is controlled by the "PrintTemperatureDumpTraceSwitch" switch in
			// the application configuration. The listener is created either way.
			printTemperatureDumpBooleanSwitch = new System.Diagnostics.BooleanSwitch("PrintTemperatureDumpTraceSwitch", "Switch for enabling/disabling tracing of tempertures during a print.");

			printTemperatureDumpTraceListener = new TextWriterTraceListener(@"c:\print_temp_dump.txt");

			printTemperatureDumpTraceListener.TraceOutputOptions = TraceOptions.Timestamp;

			//setup print control
			testPrinting = false;
			printStarting = false;
			// Print control takes the motion control, tending manager, carriage and gantry
			// profile, so those must already exist when this method runs.
			printControl = new IrisPrintControl(motionControl, tendingManager, carriage, gantryProfile);
			// A media advance factor of 1.0 and a 0.0 inch side offset leave positions unscaled
			// and unshifted.
			printControl.MediaAdvanceAdjustment = 1.0;
			printControl.RightLeftAdjustment = 0.0;	//inches
			printControl.GantryOrthagonalityMicronAdjustment = configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons;	//from config
			//Set the update interval
			printControl.PrintTempDelay = TimeSpan.FromMilliseconds(configObject.CarriageSettings.PrintTempDelayMilliseconds);
			printControl.PrintHeaterDisableDuration = configObject.CarriageSettings.PrintHeaterDisableDuration;
			printControl.PrintInitEvent += new EventHandler<PrintInitEventArgs>(printControl_PrintInitEvent);
			printControl.PrintHeadSetupEvent += new EventHandler<PrintInitEventArgs>(printControl_PrintHeadSetupEvent);
			printControl.PrintStartedEvent += new EventHandler<PrintEventArgs>(printControl_PrintStartedEvent);
			printControl.PrintFinishedEvent += new EventHandler<PrintEventArgs>(printControl_PrintFinishedEvent);
			printControl.PrintStoppedEvent += new EventHandler<PrintEventArgs>(printControl_PrintStoppedEvent);
			printControl.PrintPassFinishedEvent += new EventHandler(printControl_PrintPassFinishedEvent);
			printControl.PrintErrorEvent += new EventHandler<PrintEventArgs>(printControl_PrintErrorEvent);
			printControl.PrintAlarmEvent += new EventHandler(printControl_PrintAlarmEvent);
			printControl.LogEvent += new LogEventDelegate<LogEventArgs>(LogEvent);
			printControl.WhiteInkEnabled = whiteMachine;
		}

		/// <summary>
		/// Handles the selected index change of the uniLampMode_ComboBox.
		/// Uses the selected bulb mode to set the uni-directional bulb's ON/OFF repeat pattern.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void uniLampMode_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The bulb mode's name is stored, not the object.
			configObject.GuiSettings.UniBulbMode = ((BulbMode)uniLampMode_ComboBox.SelectedItem).Name;
		}

		/// <summary>
		/// Handles the selected index change of the biLampMode_ComboBox.
		/// Uses the selected bulb mode to set the bi-directional bulb's ON/OFF repeat pattern.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void biLampMode_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			configObject.GuiSettings.BiBulbMode = ((BulbMode)biLampMode_ComboBox.SelectedItem).Name;
		}

		/// <summary>
		/// Gets the T1000 module and checks the bulk ink levels.
		/// </summary>
		private void CheckBulkInkLevels()
		{
			//Make sure each bulk ink jug has enough ink to last for the entire print
			T1000BulkInkSensor.SensorData bulkInkSensorData = tendingManager.GetBulkInkSensorData();
			//use the last present T1000 module for the checks
			if (bulkInkSensorData != null)
			{
				// Every low jug is logged and requests its own StopPrint, so two low jugs produce
				// two warnings and two stop requests.
				if (bulkInkSensorData.CyanLow)
				{
					LogEvent(new LogEventArgs("ISI", "WARNING:  The cyan ink jug is too low to print.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
					printControl.StopPrint();
				}
				if (bulkInkSensorData.MagentaLow)
				{
					LogEvent(new LogEventArgs("ISI", "WARNING:  The magenta ink jug is too low to print.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
					printControl.StopPrint();
				}
				if (bulkInkSensorData.YellowLow)
				{
					LogEvent(new LogEventArgs("ISI", "WARNING:  The yellow ink jug is too low to print.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
					printControl.StopPrint();
				}
				if (bulkInkSensorData.BlackLow)
				{
					LogEvent(new LogEventArgs("ISI", "WARNING:  The black ink jug is too low to print.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
					printControl.StopPrint();
				}
				if (bulkInkSensorData.WhiteLow)
				{
					LogEvent(new LogEventArgs("ISI", "WARNING:  The white ink jug is too low to print.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
					printControl.StopPrint();
				}
			}
		}

		/// <summary>
		/// Handles the PrintInitEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintInitEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintInitEvent(object sender, PrintInitEventArgs e)
		{
			// The ink check reports nothing back, so the temperature check below always runs.
			CheckBulkInkLevels();

			// WaitForTemps is called only when the heads are not already at temperature.
			if (!tendingManager.HeadsAreAtTemp() && !WaitForTemps())
			{
				LogEvent(new LogEventArgs("ISI", "WARNING:  One or more heads were not at temp.  Cancelling print.", EventLogEntryType.Warning, 0, 0, true));
				printControl.StopPrint();
				return;
			}

			// The bulbs are set up only after the temperature check has passed.
			if (!SetupBulbs(e.CurrentPrint))
			{
				LogEvent(new LogEventArgs("ISI", "INFO:  Bulb setup cancelled.", EventLogEntryType.Information, 0, 0, true));
				printControl.StopPrint();
				return;
			}

			SetModalProgressBar(e.CurrentPrint);
			//The pre-print init has finished at this point
			printControl.PrePrintInitFinished.Set();
		}

		/// <summary>
		/// Handles the PrintHeadSetupEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintInitEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintHeadSetupEvent(object sender, PrintInitEventArgs e)
		{
			//adjust the loaded wave's horizontal position based on loaded waveforms
			AdjustHeadPositionsByWaveform(e.CurrentPrint.WaveformMap, e.CurrentPrint.PrintAlignment, e.CurrentPrint.PrintMode, e.CurrentPrint.PrintBackwards);
			// After a load failure a stop is requested, and the rest of the setup below still
			// runs.
			try
			{
				//load the waveforms for all heads that have them specified
				carriage.LoadWaveforms(e.CurrentPrint.PrintMode, e.CurrentPrint.WaveformMap, e.CurrentPrint.PrintAlignment, e.CurrentPrint.PrintBackwards);
			}
			catch (FileNotFoundException)
			{
				//The sequence mapping file couldn't be found.
				LogEvent(new LogEventArgs("ISI", "ERROR:  The sequence mapping file couldn't be found.", EventLogEntryType.Error, 0, 0, true));
				printControl.StopPrint();
			}
			catch (ArgumentException)
			{
				//The sequence mapping couldn't be validated.
				LogEvent(new LogEventArgs("ISI", "ERROR:  A valid sequence mapping couldn't be found.", EventLogEntryType.Error, 0, 0, true));
				printControl.StopPrint();
			}
			//print init with the horizontal DPI
			carriage.SetHeadProperties(e.CurrentPrint.HorizontalDPI, e.CurrentPrint.PrintMode.ImageVerticalDPI, e.CurrentPrint.BitsPerPixel);
			carriage.PrintInit(e.CurrentPrint.WaveformMap.FireFrequency, e.CurrentPrint.ImageSource.GetColorMap());
			carriage.CarriageController.VoltageController.PowerOn();
			// Any bit depth above 1 is treated as multi-level for the fire voltage adjustment.
			if (e.CurrentPrint.BitsPerPixel > 1)
			{
				AdjustHeadFireVoltagesFromWaveformMap(e.CurrentPrint.WaveformMap, true);
			}
			else
			{
				AdjustHeadFireVoltagesFromWaveformMap(e.CurrentPrint.WaveformMap, false);
			}
			// dump the temperatures to the file
			if (printTemperatureDumpBooleanSwitch.Enabled)
			{
				string loggingPrintType = "unidirectional";
				if (e.CurrentPrint.PrintMode.Direction == PrintDirection.Bidirectional)
				{
					loggingPrintType = "bidirectional";
				}
				// The header line reads: image file name, horizontal x vertical DPI, pass count,
				// and direction. For example, "a.tif - 720x600 - 8 - bidirectional".
				printTemperatureDumpTraceListener.WriteLine(String.Format("{0} - {1}x{2} - {3} - {4}", System.IO.Path.GetFileName(e.CurrentPrint.ImagePath), e.CurrentPrint.HorizontalDPI, e.CurrentPrint.PrintMode.ImageVerticalDPI, e.CurrentPrint.PrintMode.NumberOfPasses, loggingPrintType));
// The second line records both head temperature settings and both vacuum settings, with the vacuum
// values in inches.
printTemperatureDumpTraceListener.WriteLine(String.Format("{0} - {1} - {2} - {3}", headTemp0Setting_NumericTextBox.Value, headTemp1Setting_NumericTextBox.Value, vac0Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches), vac1Setting_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches)));
			}

			//The pre-print init has finished at this point
			printControl.PrePrintInitFinished.Set();
		}

		/// <summary>
		/// Handles the PrintStartedEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintStartedEvent(object sender, PrintEventArgs e)
		{
			// The dialog is cleared before its timer starts, so the elapsed time covers only this
			// print.
			modalPrintDialog.Clear();
			modalPrintDialog.StartTick();
			LogEventArgs args = new LogEventArgs("ISI", e.Message, EventLogEntryType.Information, 0, 0, true);
			LogEvent(args);
		}

		/// <summary>
		/// Handles the PrintErrorEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintErrorEvent(object sender, PrintEventArgs e)
		{
			// Print state is wound down before the message is logged. The finished and stopped
			// handlers do the same.
			FinishPrint();
			LogEventArgs args = new LogEventArgs("ISI", e.Message, EventLogEntryType.Error, 0, 0, true);
			LogEvent(args);
		}

		/// <summary>
		/// Handles the PrintFinishedEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintFinishedEvent(object sender, PrintEventArgs e)
		{
			FinishPrint();
			LogEventArgs args = new LogEventArgs("ISI", e.Message, EventLogEntryType.Information, 0, 0, true);
			LogEvent(args);
		}

		/// <summary>
		/// Handles the PrintStoppedEvent of the printControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PrintEventArgs"/> instance containing the event data.</param>
		private void printControl_PrintStoppedEvent(object sender, PrintEventArgs e)
		{
			FinishPrint();
			LogEventArgs args = new LogEventArgs("ISI", e.Message, EventLogEntryType.Information, 0, 0, true);
			LogEvent(args);
		}
	}
}
