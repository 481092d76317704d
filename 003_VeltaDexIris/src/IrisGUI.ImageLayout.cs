/*
 * Drives the image side of the Iris form: unit-aware input boxes, status and event logging, lamp
 * switching and the preview and copy-layout display for a selected print file. Choosing a file
 * goes through SelectedImageChanged, which runs the .isi or .ism loader on the UI thread. The
 * loader shows the preview, may copy offsets, gaps and copy counts from the file, fills the
 * direction and quality combos and the info text, and then draws the layout. Layout drawing
 * converts file size and box values from inches to preview pixels with widthScaleFactor and
 * heightScaleFactor and replaces layoutBitmap. Editing a media edge reopens the file named in the
 * path box and redraws. Messages go through LogEvent to the event log and the status window under
 * statusSyncLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

using VeltaDex.Global;
using VeltaDex.GUIControls;
using VeltaDex.Image;
using VeltaDex.Motion;

namespace VeltaDex.Iris
{
	public partial class IrisGUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Limits the left and top media edge boxes to 0 up to the configured maximum print width
		/// and height, then restores the positions saved by the ValueChanged handlers, which store
		/// them in inches.
		/// </summary>
		private void SetupPositionBoxes()
		{
			double defaultMaxX = configObject.MotionSettings.MaxPrintX;
			double defaultMinX = 0;
			double defaultMaxY = configObject.MotionSettings.MaxPrintY;
			double defaultMinY = 0;

			SetupMetricEnglishBoxes(this.leftMediaEdge_MetricEnglishConversionTextBox, this.topMediaEdge_MetricEnglishConversionTextBox, 
									defaultMaxX, defaultMinX, defaultMaxY, defaultMinY);

			this.leftMediaEdge_MetricEnglishConversionTextBox.Value = configObject.GuiSettings.SavedLeftPosition;
			this.topMediaEdge_MetricEnglishConversionTextBox.Value = configObject.GuiSettings.SavedTopPosition;
		}

		/// <summary>
		/// Both copy-gap boxes accept 0 to 100 and keep whatever value they already hold.
		/// </summary>
		private void SetupGapBoxes()
		{
			double defaultMaxX = 100;
			double defaultMinX = 0;
			double defaultMaxY = 100;
			double defaultMinY = 0;

			SetupMetricEnglishBoxes(this.horizontalCopyGap_MetricEnglishConversionTextBox, this.verticalCopyGap_MetricEnglishConversionTextBox, 
									defaultMaxX, defaultMinX, defaultMaxY, defaultMinY);
		}

		/// <summary>
		/// The gantry box accepts 5.5 to 60 and the carriage box 4 to 130. Each box then starts at
		/// its lower limit, so the first absolute move sent targets the minimum position.
		/// </summary>
		private void SetupMotionBoxes()
		{
			double defaultMaxX = 60;
			double defaultMinX = 5.5;
			double defaultMaxY = 130;
			double defaultMinY =4;

			SetupMetricEnglishBoxes(this.sendGantryAbsolute_MetricEnglishConversionTextBox, this.sendCarriageAbsolute_MetricEnglishConversionTextBox, 
									defaultMaxX, defaultMinX, defaultMaxY, defaultMinY);

			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Value = defaultMinX;
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Value = defaultMinY;
		}

		/// <summary>
		/// Both vacuum boxes share the range 0 to 20. They start from the carriage settings' vacuum
		/// targets, one for the regular vacuum and one for the white vacuum.
		/// </summary>
		private void SetupVacuumBoxes()
		{
			double defaultMax = 20;
			double defaultMin = 0;

			SetupMetricEnglishBoxes(this.vac0Setting_MetricEnglishConversionTextBox, this.vac1Setting_MetricEnglishConversionTextBox, 
									defaultMax, defaultMin, defaultMax, defaultMin);

			this.vac0Setting_MetricEnglishConversionTextBox.Value = configObject.CarriageSettings.VacuumTargetInches;
			this.vac1Setting_MetricEnglishConversionTextBox.Value = configObject.CarriageSettings.WhiteVacuumTargetInches;
		}

		/// <summary>
		/// Sets every unit label to millimetres. The vacuum labels get a pressure unit instead of a
		/// length. When called from a worker thread, the change is run on the UI thread through
		/// Invoke.
		/// </summary>
		private void SetMetricLabels()
		{
			MethodInvoker setMetricLabels = delegate()
			{
				this.hCopyGap_Label.Text = "mm";
				this.vCopyGap_Label.Text = "mm";
				this.topEdge_Label.Text = "mm";
				this.leftEdge_Label.Text = "mm";
				this.gantryMove_Label.Text = "mm";
				this.carriageMove_Label.Text = "mm";
				this.vac0_Label.Text = "mm of H2O";
				this.vac1_Label.Text = "mm of H2O";
			};

			if (this.InvokeRequired)
				this.Invoke(setMetricLabels);
			else
				setMetricLabels();
		}

		/// <summary>
		/// Mirror of SetMetricLabels for inches. A label added to one method needs the matching
		/// line in the other, or it keeps the old unit after a switch.
		/// </summary>
		private void SetEnglishLabels()
		{
			MethodInvoker setEnglishLabels = delegate()
			{
				this.hCopyGap_Label.Text = "inches";
				this.vCopyGap_Label.Text = "inches";
				this.topEdge_Label.Text = "inches";
				this.leftEdge_Label.Text = "inches";
				this.gantryMove_Label.Text = "inches";
				this.carriageMove_Label.Text = "inches";
				this.vac0_Label.Text = "inches of H2O";
				this.vac1_Label.Text = "inches of H2O";
			};

			if (this.InvokeRequired)
				this.Invoke(setEnglishLabels);
			else
				setEnglishLabels();
		}

		/// <summary>
		/// Registers the configured event source under the configured log name if it does not exist
		/// yet, then opens appLog on that source. LogEvent writes only while appLog is set.
		/// </summary>
		private void InitLog()
		{
			if (!EventLog.SourceExists(configObject.GuiSettings.EventLogSource))
			{
                EventLog.CreateEventSource(configObject.GuiSettings.EventLogSource, configObject.GuiSettings.EventLogName);
			}
	
			appLog = new EventLog();
            appLog.Source = configObject.GuiSettings.EventLogSource;

			// Max out the event log size
			try
			{
				// 512 * 1024 kilobytes is 512 MB. With OverwriteAsNeeded, the oldest entries are
				// overwritten once the log is full. The day count passed to ModifyOverflowPolicy
				// only applies to the OverwriteOlder policy.
				appLog.MaximumKilobytes = 512 * 1024;
				appLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
			}
			catch (NotSupportedException)
			{
				// Mono's event logs (files or none) keep no size or overflow policy.
			}
		}

        /// <summary>
		/// Show the current state of both bulbs in the lamp status boxes.
		/// </summary>
		private void StateMachine(Object sender, EventArgs e)
		{
            // Skipped while the form is initializing or exiting, when the bulbs or boxes may not
            // be ready. Each bulb's state string fills two boxes, one on the main view and one on
            // the tending view.
            if (!initializing && !exiting)
            {
                GUITools.ControlSetText(this, this.leftLampStatus_TextBox, this.leftBulb.GetStateString());
                GUITools.ControlSetText(this, this.rightLampStatus_TextBox, this.rightBulb.GetStateString());
                GUITools.ControlSetText(this, this.leftLampStatusTending_TextBox, this.leftBulb.GetStateString());
                GUITools.ControlSetText(this, this.rightLampStatusTending_TextBox, this.rightBulb.GetStateString());
            }
		}

		private void GoToBulbOn()
		{
			// Both bulbs switch while holding stateSyncLock, so any other code that takes the lock
			// never sees one bulb changed and the other not.
			lock (stateSyncLock)
			{
				leftBulb.GoToBulbOn();
				rightBulb.GoToBulbOn();
			}
		}

		private void GoToBulbOff()
		{
			// Same locking as GoToBulbOn, so an on and an off request cannot interleave between
			// the two bulbs.
			lock (stateSyncLock)
			{
				leftBulb.GoToBulbOff();
				rightBulb.GoToBulbOff();
			}
		}

		private void LogEvent(LogEventArgs e)
		{
			// Category -1 marks a message for the status window only. For example, the
			// wrong-extension error from the browse button uses -1 and never reaches the event
			// log.
			if (appLog != null && (e.Category != -1))
				appLog.WriteEntry(e.Message, e.LogEntryType, e.EventID, e.Category);

			// The line break is added after the event log write, so log entries carry none, while
			// status window lines end with one. This changes the caller's LogEventArgs object
			// itself.
			e.Message += "\r\n";

            if (e.DisplayInStatusWindow)
            {
                WriteToStatusWindow(e);
            }
		}

		/// <summary>
		/// Event-handler form of LogEvent, for subscribing to other objects' log events.
		/// </summary>
		private void LogEvent(Object sender, LogEventArgs e)
		{
			LogEvent(e);
		}

		private void WriteToStatusWindow(LogEventArgs e)
		{
			MethodInvoker writeToStatus = delegate()
			{
				lock (statusSyncLock)
				{
					// Errors are red and information is black. Warnings and other types set no
					// color, so they reuse whatever selection color the previous message left.
					switch (e.LogEntryType)
					{
						case EventLogEntryType.Error:
							GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Red);
							break;
						case EventLogEntryType.Information:
							GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Black);
							break;
						default:
							break;
					}

					// Each line is prefixed with the current time in general date/time format. The
					// message is appended as given, and its trailing line break comes from
					// LogEvent.
					status_RichTextBox.AppendText(String.Format("{0:G} -- {1}", DateTime.Now, e.Message));
					GUITools.ControlRefresh(this, status_RichTextBox);
				}
			};

			if (this.InvokeRequired)
				this.Invoke(writeToStatus);
			else
				writeToStatus();
		}

		/// <summary>
		/// Plain-text variant that always writes in black. No line break is added, so the caller
		/// must end the string with one.
		/// </summary>
		private void WriteToStatusWindow(string s)
		{
			MethodInvoker writeToStatus = delegate()
			{
				lock (statusSyncLock)
				{
					GUITools.RichTextBoxSetSelectionColor(this, status_RichTextBox, Color.Black);
					status_RichTextBox.AppendText(String.Format("{0:G} -- {1}", DateTime.Now, s));
					GUITools.ControlRefresh(this, status_RichTextBox);
				}
			};

			if (this.InvokeRequired)
				this.Invoke(writeToStatus);
			else
				writeToStatus();
		}

		private void printJetID_Button_Click(object sender, EventArgs e)
		{
			// Prints the file at jetIDFilePath through the shared TestPrint path.
			TestPrint(jetIDFilePath);
		}

		private void enableUVBulb_Button_Click(object sender, EventArgs e)
		{
			// Two checks run before the lamps switch on: the carriage must be home, and the
			// carriage encoder must report okay. Each failure logs a warning with category 0, so
			// it goes to both the event log and the status window, and the bulbs are left
			// untouched.
			if (!motionControl.CarriageIsHome)
			{
				LogEvent(new LogEventArgs("ISI", "WARNING:  The carriage must be at the maintenance station before the lamps can be turned on.", EventLogEntryType.Warning, 0, 0, true));
				return;
			}
			if (!motionControl.CarriageEncoderIsOkay())
			{
				LogEvent(new LogEventArgs("ISI", "WARNING:  The bulbs cannot be turned on while the motion controller is in an error state..", EventLogEntryType.Warning, 0, 0, true));
				return;
			}
			this.GoToBulbOn();
		}

		private void disableUVBulb_Button_Click(object sender, EventArgs e)
		{
			this.GoToBulbOff();
		}

		private void profileVoltages_Button_Click(object sender, EventArgs e)
		{
			// Rest-jet work is paused under restJetSyncLock while the modal calibration dialog
			// runs and the new table is loaded. The flag is cleared afterwards, including when the
			// load fails with ArgumentException.
			lock (restJetSyncLock)
			{
				pauseRestJet = true;
			}
			voltageCalibrationDialog.ShowDialog();
			// The configuration is rebuilt from what the dialog saved before the table goes to the
			// voltage controller.
			configObject.InitVoltageCalibration();

			try
			{
				carriage.CarriageController.VoltageController.LoadCalibrationTable(configObject.VoltageCalibrationElements);
			}
			catch (ArgumentException)
			{
				MessageBox.Show("There was an error loading the voltage calibration table.  Recalibrate the voltage controller and try again.");
			}

			lock (restJetSyncLock)
			{
				pauseRestJet = false;
			}
		}

		private void browseImage_Button_Click(object sender, EventArgs e)
		{
            if (isiFile_OpenFileDialog.ShowDialog() == DialogResult.OK)
			{
                // The extension is lowercased, so ".ISI" and ".Ism" are accepted as well.
                String extension = Path.GetExtension(isiFile_OpenFileDialog.FileName).ToLower();

                if (extension == ".isi" || extension == ".ism")
                {
                    GUITools.ControlSetText(this, imagePath_TextBox, isiFile_OpenFileDialog.FileName);

                    try
                    {
                        SelectedImageChanged(isiFile_OpenFileDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        LogEvent(new LogEventArgs("ISI", ex.Message, EventLogEntryType.Error, 0, 0, true));
                        // Clearing the path box on failure keeps RecalculateExistingLayout from
                        // reopening a file that could not be loaded.
                        GUITools.ControlSetText(this, imagePath_TextBox, "");
                    }
                }
                else
                {
                    // Category -1 shows this error in the status window without writing it to the
                    // event log.
                    LogEventArgs message = new LogEventArgs("ISI", "ERROR:  Only .isi or .ism files may be selected.", EventLogEntryType.Error, 0, -1, true);
                    LogEvent(message);     
                }
			}
		}

		private void status_RichTextBox_Click(object sender, EventArgs e)
		{
			HideCaret(this.status_RichTextBox.Handle);
		}

		private void status_RichTextBox_TextChanged(object sender, EventArgs e)
		{
			HideCaret(this.status_RichTextBox.Handle);
			// Moves the caret to the end of the text and scrolls to it after every change, so the
			// newest status line stays visible.
			this.status_RichTextBox.SelectionStart = this.status_RichTextBox.Text.Length;
			this.status_RichTextBox.ScrollToCaret();
		}

		private void leftMediaEdge_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			// Stores the left edge in inches, whatever units the box shows, then redraws the
			// layout from the file in the path box.
			configObject.GuiSettings.SavedLeftPosition = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			this.RecalculateExistingLayout();
		}

		private void topMediaEdge_MetricEnglishConversionTextBox_ValueChanged(object sender, EventArgs e)
		{
			// Same as the left edge: the value is saved in inches, then the layout is rebuilt.
			configObject.GuiSettings.SavedTopPosition = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			this.RecalculateExistingLayout();
		}

		private void HandlePositiveNumericKeyPress(KeyPressEventArgs e)
		{
			// Marking the event handled suppresses the key, so only characters GUITools accepts as
			// positive-number input reach the box.
			if (GUITools.IsValidPositiveNumericKey(e.KeyChar))
				e.Handled = false;
			else
				e.Handled = true;
		}

		private void HandleNumericKeyPress(KeyPressEventArgs e)
		{
			// Same filter as HandlePositiveNumericKeyPress, using GUITools' general numeric key
			// test.
			if (GUITools.IsValidNumericKey(e.KeyChar))
				e.Handled = false;
			else
				e.Handled = true;
		}

		/// <summary>
		/// Reopens the file named in the path box on every call and redraws its layout. Nothing
		/// happens for an empty path, a missing file or an extension other than .isi or .ism. The
		/// finally blocks dispose the file even when opening or drawing throws.
		/// </summary>
		private void RecalculateExistingLayout()
		{
            IrisISIFile3 singlePreviewFile = null;
            ISIMultifile multiFile = null;

			string imagePath = imagePath_TextBox.Text;

			if (imagePath != null && imagePath.Length > 0 && File.Exists(imagePath))
			{
                if (Path.GetExtension(imagePath).ToLower() == ".isi")
                {
                    try
                    {
                        singlePreviewFile = new IrisISIFile3(imagePath, FileMode.Open, FileAccess.Read);
                        // If Open returns false, the existing layout picture is left as it is.
                        if (singlePreviewFile.Open())
                        {
                            RecalculateLayout(singlePreviewFile);
                        }
                    }
                    finally
                    {
                        if (singlePreviewFile != null)
                        {
                            singlePreviewFile.Dispose();
                        }
                    }
                }

                if (Path.GetExtension(imagePath).ToLower() == ".ism")
                {
                    try
                    {
                        multiFile = new ISIMultifile(imagePath);
                        multiFile.Open();
                        // Layout is drawn only when the multifile reports itself open after Open.
                        if (multiFile.IsOpen)
                        {
                            RecalculateLayout(multiFile);
                        }
                    }
                    finally
                    {
                        if (multiFile != null)
                        {
                            multiFile.Dispose();
                        }
                    }
                }
			}
		}

		/// <summary>
		/// The two overloads differ only in how the image size is measured; both then go through
		/// SetupLayout.
		/// </summary>
		private void RecalculateLayout(IrisISIFile3 file)
		{
            Rectangle imageRect = GetImageRectangle(file);

			this.SetupLayout(imageRect);
		}

        private void RecalculateLayout(ISIMultifile file)
        {
            Rectangle imageRect = GetImageRectangle(file);

            this.SetupLayout(imageRect);
        }

		/// <summary>
		/// All four box values are read in inches so they match GetImageRectangle. The copy-count
		/// boxes hold totals, so one is subtracted to get extra copies. For example, 3 horizontal
		/// copies gives hCopies = 2, and BuildLayoutBitmap loops j = 0, 1, 2.
		/// </summary>
		private void SetupLayout(Rectangle imageRect)
		{
			double xOrigin = leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			double yOrigin = topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			double hGap = horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);
			double vGap = verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches);

            // The old bitmap is kept until the picture box shows the new one, so the control never
            // displays a disposed image.
            Bitmap previousBitmap = this.layoutBitmap;
            this.layoutBitmap = BuildLayoutBitmap(imageRect, xOrigin, yOrigin, (int)horizontalCopies_NumericUpDown.Value - 1, hGap, (int)verticalCopies_NumericUpDown.Value - 1, vGap);

			if (layoutBitmap != null)
			{
				this.layout_PictureBox.Image = layoutBitmap;
				// The bitmap it replaces is no longer shown.
				if (previousBitmap != null)
					previousBitmap.Dispose();
			}
		}

        /// <summary>
        /// Converts the image to inches as dots divided by dots per inch, then to preview pixels.
        /// For example, 3000 dots at 600 dpi is 5 inches, which becomes 50 pixels if
        /// widthScaleFactor were 10. The rectangle always starts at 0,0; placement happens in
        /// BuildLayoutBitmap.
        /// </summary>
        private Rectangle GetImageRectangle(IrisISIFile3 file)
        {
            Rectangle imageRect = new Rectangle();

            double width = file.HorizontalDots / file.HorizontalDotsPerInch;
            double height = file.VerticalDots / file.VerticalDotsPerInch;

            imageRect.Location = new Point(0, 0);
            imageRect.Width = (int)Math.Round(width * widthScaleFactor);
			imageRect.Height = (int)Math.Round(height * heightScaleFactor);

            return imageRect;
        }

        /// <summary>
        /// The multifile reports its width and height directly in inches, the same values
        /// SetMultiImageInfoText prints as inches, so only the scale factors are applied.
        /// </summary>
        private Rectangle GetImageRectangle(ISIMultifile file)
        {
            return new Rectangle()
            {
                Location = new Point(0, 0),
                Width = (int)Math.Round(file.Width * widthScaleFactor),
                Height = (int)Math.Round(file.Height * heightScaleFactor)
            };
        }

		/// <summary>
		/// Draws the copy grid on a bitmap the size of the layout picture box. Copy (i, j) sits at
		/// the scaled media offsets plus j widths and gaps across and i heights and gaps down. For
		/// example, with a height of 40, a scaled gap of 5 and yOffset 10, rows start at 10, 55 and
		/// 100. Copies past the bitmap edge are clipped. The caller owns the returned bitmap.
		/// </summary>
		private Bitmap BuildLayoutBitmap(Rectangle srcRect,
			double xOrigin, double yOrigin, int hCopies, double hGap, int vCopies, double vGap)
		{
			Bitmap bmp = null;
			Pen pen;
			Graphics g;
			int width;
			int height;
			int hGapScaled;
			int vGapScaled;
			int x;
			int y;

			int xOffset = (int)Math.Round(xOrigin * widthScaleFactor);
			int yOffset = (int)Math.Round(yOrigin * heightScaleFactor);
			hGapScaled = (int)Math.Round(hGap * widthScaleFactor);
			vGapScaled = (int)Math.Round(vGap * heightScaleFactor);

			width = layout_PictureBox.ClientRectangle.Width;
			height = layout_PictureBox.ClientRectangle.Height;

			bmp = new Bitmap(width, height);
			g = Graphics.FromImage(bmp);
			pen = new Pen(Color.Red, 1);

			for (int i = 0; i <= vCopies; i++)
			{
				y = yOffset + (srcRect.Height * i + vGapScaled * i);

				for (int j = 0; j <= hCopies; j++)
				{
					x = xOffset + (srcRect.Width * j + hGapScaled * j);
                    // Each cell is filled and outlined at size minus one, so the 1-pixel red
                    // border covers exactly width by height pixels and adjacent copies with zero
                    // gap do not overlap.
                    g.FillRectangle(Brushes.White, x, y, srcRect.Width - 1, srcRect.Height - 1);
					g.DrawRectangle(pen, x, y, srcRect.Width - 1, srcRect.Height - 1);
				}
			}

			g.Dispose();
			pen.Dispose();
			return bmp;
		}

		/// <summary>
		/// Opens the .isi file read-only and applies its settings to the form. An
		/// ApplicationException is raised if Open returns false. The finally block disposes the
		/// file on success and on failure.
		/// </summary>
		private void SelectedImageChangedISI(string imagePath)
		{
            IrisISIFile3 singlePreviewFile = null;

			try
			{
                singlePreviewFile = new IrisISIFile3(imagePath, FileMode.Open, FileAccess.Read);
                if (singlePreviewFile.Open())
                {
                    previewBitmap = singlePreviewFile.Preview;

                    if (previewBitmap != null)
                    {
                        preview_PictureBox.Image = previewBitmap;
                    }
                    else
                    {
                        preview_PictureBox.Image = null;
                    }

                    // The file's positions, gaps and copy counts are used only when the setting
                    // allows it and the file is not a test print. Offsets and gaps are rounded to
                    // two decimals before being shown.
                    if (configObject.GuiSettings.LoadPositionsFromPrintFile && !singlePreviewFile.TestPrint)
                    {
                        this.leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(singlePreviewFile.XOffset, 2));
                        this.topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(singlePreviewFile.YOffset, 2));
                        this.horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(singlePreviewFile.HorizontalCopyGap, 2));
                        this.verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(singlePreviewFile.VerticalCopyGap, 2));

                        this.horizontalCopies_NumericUpDown.Value = singlePreviewFile.HorizontalCopies;
                        this.verticalCopies_NumericUpDown.Value = singlePreviewFile.VerticalCopies;
                    }
                    else if (singlePreviewFile.TestPrint)
                    {
                        this.horizontalCopies_NumericUpDown.Value = 1;
                        this.verticalCopies_NumericUpDown.Value = 1;
                        this.horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0);
                        this.verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0);
                    }

                    // Index 1 must be the Bidirectional entry of the direction combo; every other
                    // direction maps to index 0.
                    if (singlePreviewFile.PrintModeDirection == PrintDirection.Bidirectional)
                    {
                        this.printDirection_ComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        this.printDirection_ComboBox.SelectedIndex = 0;
                    }

                    // A test print keeps the direction read from the file, and the user cannot
                    // change it.
                    if (singlePreviewFile.TestPrint)
                    {
                        printDirection_ComboBox.Enabled = false;
                    }
                    else
                    {
                        printDirection_ComboBox.Enabled = true;
                    }

                    // The quality list is rebuilt from the quality set that matches the file's
                    // horizontal and vertical DPI. The first sorted mapping is selected as a
                    // default, and a mapping with the file's pass count then replaces it. With no
                    // matching set, the combo stays empty.
                    this.printQuality_ComboBox.Items.Clear();

                    QualitySet currQualitySet = QualitySet.GetQualitySet(configObject.QualitySets,
                                                                            singlePreviewFile.PrintModeHorizontalDpi,
                                                                            singlePreviewFile.PrintModeVerticalDpi);
                    if (currQualitySet != null)
                    {
                        currQualitySet.Sort();

                        foreach (QualityMapping thisMapping in currQualitySet.Mappings)
                        {
                            this.printQuality_ComboBox.Items.Add(thisMapping);
                        }

                        this.printQuality_ComboBox.SelectedIndex = 0;

                        foreach (QualityMapping thisMapping in this.printQuality_ComboBox.Items)
                        {
                            if (thisMapping.Passes == singlePreviewFile.PrintModePasses)
                            {
                                this.printQuality_ComboBox.SelectedItem = thisMapping;
                                break;
                            }
                        }
                    }

                    // Layout is drawn last, so it uses the copy counts and gaps set just above.
                    this.SetSingleImageInfoText(singlePreviewFile);

                    this.RecalculateLayout(singlePreviewFile);
                }
                else
                {
                    throw new ApplicationException("Could not open image file.");
                }
			}
			finally
			{
                if (singlePreviewFile != null)
                {
                    singlePreviewFile.Dispose();
                }
			}
		}

        /// <summary>
        /// Shows size, resolution and ink type. Size is in mm on a metric machine and in inches
        /// otherwise. A color name containing "white" (case-sensitive) counts as white, and any
        /// other name counts as color. For example, cyan and white gives "Color + White". An empty
        /// color list sets neither flag and falls through to "White".
        /// </summary>
        private void SetSingleImageInfoText(IrisISIFile3 singlePreviewFile)
        {
            StringBuilder buf = new StringBuilder();
            double height = singlePreviewFile.VerticalDots / singlePreviewFile.VerticalDotsPerInch;
            double width = singlePreviewFile.HorizontalDots / singlePreviewFile.HorizontalDotsPerInch;

            if (metricMachine)
            {
                buf.AppendFormat("Image size:  {0:f2} x {1:f2} mm", MathUtils.InchesToMillimeters(width), MathUtils.InchesToMillimeters(height));
                buf.AppendLine();
            }
            else
            {
                buf.AppendFormat("Image size:  {0:f2} x {1:f2} inches", width, height);
                buf.AppendLine();
            }

            buf.AppendFormat("Resolution:  {0:f3} x {1:f3} DPI", singlePreviewFile.HorizontalDotsPerInch, singlePreviewFile.VerticalDotsPerInch);
            buf.AppendLine();

            bool hasColors = false;
            bool hasWhite = false;

            if (!singlePreviewFile.ColorMap.Colors.TrueForAll(s => s.Contains("white")))
            {
                hasColors = true;
            }

            if (singlePreviewFile.ColorMap.Colors.Find(s => s.Contains("white")) != null)
            {
                hasWhite = true;
            }

            if (hasColors && hasWhite)
            {
                buf.Append("Type:  Color + White");
            }
            else if (hasColors && !hasWhite)
            {
                buf.Append("Type:  Color");
            }
            else
            {
                buf.Append("Type:  White");
            }

            imageInfo_TextBox.Text = buf.ToString();
        }

        /// <summary>
        /// Loads an .ism multifile and fills the form as the .isi loader does. It throws
        /// ApplicationException when the file will not open or yields no layers. Direction, quality
        /// and resolution come from the first layer only.
        /// </summary>
        private void SelectedImageChangedISM(string imagePath)
        {
            ISIMultifile multiFile = null;
            List<IrisISIFile3> layers = null;

            try
            {
                multiFile = new ISIMultifile(imagePath);
                multiFile.Open();
                if (multiFile.IsOpen)
                {
                    layers = multiFile.GetLayers<IrisISIFile3>();
                }
                else
                {
                    throw new ApplicationException("Could not open image file.");
                }

                if (layers != null && layers.Count > 0)
                {
                    // The global preview is copied into a new Bitmap, so the shown image does not
                    // depend on the multifile disposed in finally.
                    previewBitmap = new Bitmap(multiFile.GlobalPreview);

                    if (previewBitmap != null)
                    {
                        preview_PictureBox.Image = previewBitmap;
                    }
                    else
                    {
                        preview_PictureBox.Image = null;
                    }

                    if (configObject.GuiSettings.LoadPositionsFromPrintFile && !multiFile.TestPrint)
                    {
                        this.leftMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(multiFile.XOffset, 2));
                        this.topMediaEdge_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(multiFile.YOffset, 2));
                        this.horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(multiFile.HorizontalCopyGap, 2));
                        this.verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches,
                                                                                        Math.Round(multiFile.VerticalCopyGap, 2));

                        this.horizontalCopies_NumericUpDown.Value = multiFile.HorizontalCopies;
                        this.verticalCopies_NumericUpDown.Value = multiFile.VerticalCopies;
                    }
                    else if (multiFile.TestPrint)
                    {
                        this.horizontalCopies_NumericUpDown.Value = 1;
                        this.verticalCopies_NumericUpDown.Value = 1;
                        this.horizontalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0);
                        this.verticalCopyGap_MetricEnglishConversionTextBox.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches, 0);
                    }

                    // Uses the same combo index mapping as the single-file loader: 1 for
                    // Bidirectional, 0 for every other direction.
                    if (layers[0].PrintModeDirection == PrintDirection.Bidirectional)
                    {
                        this.printDirection_ComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        this.printDirection_ComboBox.SelectedIndex = 0;
                    }

                    if (multiFile.TestPrint)
                    {
                        printDirection_ComboBox.Enabled = false;
                    }
                    else
                    {
                        printDirection_ComboBox.Enabled = true;
                    }

                    this.printQuality_ComboBox.Items.Clear();

                    QualitySet currQualitySet = QualitySet.GetQualitySet(configObject.QualitySets,
                                                                            layers[0].PrintModeHorizontalDpi,
                                                                            layers[0].PrintModeVerticalDpi);
                    if (currQualitySet != null)
                    {
                        currQualitySet.Sort();

                        foreach (QualityMapping thisMapping in currQualitySet.Mappings)
                        {
                            this.printQuality_ComboBox.Items.Add(thisMapping);
                        }

                        this.printQuality_ComboBox.SelectedIndex = 0;

                        foreach (QualityMapping thisMapping in this.printQuality_ComboBox.Items)
                        {
                            if (thisMapping.Passes == layers[0].PrintModePasses)
                            {
                                this.printQuality_ComboBox.SelectedItem = thisMapping;
                                break;
                            }
                        }
                    }

                    this.SetMultiImageInfoText(multiFile, layers);

                    this.RecalculateLayout(multiFile);
                }
                else
                {
                    throw new ApplicationException("Image file contains no layers.");
                }
            }
            finally
            {
                // Layers are disposed before the multifile that produced them.
                if (layers != null && layers.Count > 0)
                {
                    foreach (IrisISIFile3 thisLayer in layers)
                    {
                        thisLayer.Dispose();
                    }
                }

                if (multiFile != null)
                {
                    multiFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Size comes from the multifile; resolution comes from the first layer. The type is worked
        /// out per layer with the same "white" rule as SetSingleImageInfoText and joined with " /
        /// ", so two layers might read "Type:  Color / White".
        /// </summary>
        private void SetMultiImageInfoText(ISIMultifile multiFile, List<IrisISIFile3> layers)
        {
            StringBuilder buf = new StringBuilder();

            if (metricMachine)
            {
                buf.AppendFormat("Image size:  {0:f2} x {1:f2} mm", MathUtils.InchesToMillimeters(multiFile.Width), MathUtils.InchesToMillimeters(multiFile.Height));
                buf.AppendLine();
            }
            else
            {
                buf.AppendFormat("Image size:  {0:f2} x {1:f2} inches", multiFile.Width, multiFile.Height);
                buf.AppendLine();
            }

            buf.AppendFormat("Resolution:  {0:f3} x {1:f3} DPI", layers[0].HorizontalDotsPerInch, layers[0].VerticalDotsPerInch);
            buf.AppendLine();

            buf.Append("Type:  ");

            for (int i=0; i<layers.Count; i++)
            {
                bool hasColors = false;
                bool hasWhite = false;

                if (!layers[i].ColorMap.Colors.TrueForAll(s => s.Contains("white")))
                {
                    hasColors = true;
                }

                if (layers[i].ColorMap.Colors.Find(s => s.Contains("white")) != null)
                {
                    hasWhite = true;
                }

                if (hasColors && hasWhite)
                {
                    buf.Append("Color + White");
                }
                else if (hasColors && !hasWhite)
                {
                    buf.Append("Color");
                }
                else
                {
                    buf.Append("White");
                }

                if (i < layers.Count - 1)
                {
                    buf.Append(" / ");
                }
            }

            imageInfo_TextBox.Text = buf.ToString();
        }

        /// <summary>
        /// Resets the form to no image: previews, layout, quality list and info text are all
        /// cleared.
        /// </summary>
        private void SelectedImageChangedInvalid()
        {
            preview_PictureBox.Image = null;
            previewBitmap = null;
            layout_PictureBox.Image = null;
            layoutBitmap = null;
            printQuality_ComboBox.Items.Clear();
            imageInfo_TextBox.Clear();
        }

        /// <summary>
        /// Dispatches on the path. An empty or null path clears the form, and a missing file throws
        /// FileNotFoundException at once. .isi and .ism pick their loader, and any other extension
        /// does nothing. The try block only chooses the loader. Exceptions from the load itself
        /// reach the caller directly, and the browse handler logs them.
        /// </summary>
        private void SelectedImageChanged(string imagePath)
        {
            MethodInvoker loadAndPreviewImageFile = null;

            if (imagePath != null && imagePath != "")
			{
				if (!File.Exists(imagePath))
					throw new FileNotFoundException("ERROR:  The selected file does not exist.");

				try
				{
					imageInfo_TextBox.Clear();

                    if (Path.GetExtension(imagePath).ToLower() == ".isi")
                    {
                        loadAndPreviewImageFile = delegate()
                        {
                            this.SelectedImageChangedISI(imagePath);
                        };
                    }

                    if (Path.GetExtension(imagePath).ToLower() == ".ism")
                    {
                        loadAndPreviewImageFile = delegate()
                        {
                            this.SelectedImageChangedISM(imagePath);
                        };
                    }
                }
				catch
				{
					this.preview_PictureBox.Image = null;
					this.previewBitmap = null;
					this.imageInfo_TextBox.Clear();
					throw new ApplicationException("ERROR:  There was an error opening the selected image file.");
				}
			}
			else
			{
				loadAndPreviewImageFile = delegate()
				{
                    this.SelectedImageChangedInvalid();
				};
			}

			// The chosen loader touches many controls, so it is run on the UI thread through
			// Invoke when called from another thread.
			if (loadAndPreviewImageFile != null)
			{
				if (this.InvokeRequired)
					this.Invoke(loadAndPreviewImageFile);
				else
					loadAndPreviewImageFile();
			}
		}
	}
}
