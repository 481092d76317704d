using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using VeltaDex.Image;
using VeltaDex.Iris;
using VeltaDex.Iris.Head;
using VeltaDex.Global;
using VeltaDex.Iris.Motion;
using VeltaDex.GUIControls;


namespace VeltaDex.Iris
{
    /// <summary>
    /// IrisGUI controls one T1000/Iris Head.
    /// </summary>

    public partial class IrisGUI: Form
    {
        /// <summary>
        /// Called when we get a PrintPassFinished event.  Updates information on the bulbs,
        /// recalculates the printing voltages, dumps the temperatures and advances the progress bar.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event arguments.</param>
        private void printControl_PrintPassFinishedEvent(object sender, EventArgs e)
        {
            // The bulb timeouts are advanced once per pass so the lamp state keeps moving during a
            // print.
            leftBulb.UpdateBulbOnTimeout();
            rightBulb.UpdateBulbOnTimeout();

            if (configObject.CarriageSettings.ThermalCompensationEnabled)
            {
                RecalculatePrintingVoltages();
            }

            if (printTemperatureDumpBooleanSwitch.Enabled)
            {
                List<double> headTemps = tendingManager.GetAverageHeadTemps();
                // Each water temperature is the mean of its inlet and outlet readings.
                double water0Temp = (this.water0InTemp_NumericTextBox.Value + this.water0OutTemp_NumericTextBox.Value) / 2;
                double water1Temp = (this.water1InTemp_NumericTextBox.Value + this.water1OutTemp_NumericTextBox.Value) / 2;
                double vacuum0Reading = Math.Round(this.vac0Reading_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches),2);
                double vacuum1Reading = Math.Round(this.vac1Reading_MetricEnglishConversionTextBox.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches),2);

                // The log columns are head 0, head 1, water 0, water 1, vacuum 0 and vacuum 1. The
                // head temps and vacuum values are rounded to 2 decimals, and the vacuum is in
                // English units.
                printTemperatureDumpTraceListener.WriteLine(string.Format("{0} - {1} - {2} - {3} - {4} - {5}", Math.Round(headTemps[0], 2), Math.Round(headTemps[1], 2), water0Temp, water1Temp, vacuum0Reading, vacuum1Reading));               
            }
            
            
            // The progress bar moves one step for each finished pass.
            this.modalPrintDialog.IncrementProgressBar();
        }

        /// <summary>
        /// Called when the image engine raises a PrintAlarm event.  Sends the bulb to the off state.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void printControl_PrintAlarmEvent(object sender, EventArgs e)
        {
            // Any print alarm turns the bulbs off.
            this.GoToBulbOff();
        }

        private bool PrePrintChecks()
        {
            //Check the motion controller first to see if there are any problems.
            if (!this.motionControl.CarriageEncoderIsOkay())
            {
                MessageBox.Show("The print cannot be started because the motion controller reported an encoder error.");
                return false;
            }

            //Now check for ink
            if (inkIsOut)
            {
                if (MessageBox.Show("An ink bottle may be empty.  Starting a print without enough ink could result in a bad image.  Do you really want to start this print?", "Really start?", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }
                else
                {
                    // Accepting the warning clears the ink-out flag, so the same warning is not
                    // shown again for the next print.
                    SetInkOutState(false);
                }
            }

            // This prompt comes after the encoder and ink checks but before the homing checks, so
            // a machine that is not homed is reported only after the user has confirmed.
            if (MessageBox.Show("Clear the table of all loose items, then click OK to start the print, or Cancel to stop it.", "Clear Print Zone", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                return false;

            if (!this.motionControl.CarriageHasHomed)
            {
                MessageBox.Show("Cannot start print, carriage has not been homed.");
                return false;
            }

            if (!this.motionControl.GantryHasHomed)
            {
                MessageBox.Show("Cannot start print, gantry has not been homed.");
                return false;
            }

            // With the vacuum off the user is only warned. Choosing OK starts the print anyway.
            if (!this.motionIO.VacuumIsEnabled)
            {
                if (MessageBox.Show("Make sure the vacuum table is on before printing.", "Vacuum Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        private bool WaitForTemps()
        {

            TempWaitDialog waitDialog = new TempWaitDialog();

            WaitCallback waiter = delegate (Object state)
            {
                // The short delay gives ShowDialog time to open before the worker can signal, so a
                // signal is less likely to arrive before the dialog is shown.
                Thread.Sleep(500);
                // Polls once a second, until the heads are at temperature or the dialog is
                // cancelled.
                while (!this.tendingManager.HeadsAreAtTemp() && !waitDialog.Cancelled)
                {
                    Thread.Sleep(1000);
                }
                waitDialog.TempsAreGood();
            };
            ThreadPool.QueueUserWorkItem(waiter);

            // ShowDialog must run on the UI thread. It blocks here until the worker reports that
            // the temperatures are good or the user cancels.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { waitDialog.ShowDialog(this); }));
            }
            else
            {
                waitDialog.ShowDialog(this);
            }

            if (waitDialog.Cancelled)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Sets up the head-bulbs.
        /// </summary>
        /// <param name="currentPrint">Image information.</param>
        /// <returns>True if the bulbs were set up without any problems.</returns>
        private bool SetupBulbs(SinglePrintInfo currentPrint)
        {

            BulbMode bulbMode = currentPrint.BulbMode;
            if (bulbMode != null) //If the user had the bulb mode setup, use it.
            {
                // Test prints skip this confirmation, so they may run with both lamps off without
                // asking.
                if (!bulbMode.LeftBulb.LampOn && !bulbMode.RightBulb.LampOn && !currentPrint.TestPrint)
                {
                    if (MessageBox.Show("The lamp mode you have selected will print with both lamps off.\nAre you sure you want to do this?", "Print with lamps off?", MessageBoxButtons.YesNo) == DialogResult.No)
                        return false;
                }

                if (bulbMode.LeftBulb.LampOn)
                {
                    this.leftBulb.GoToBulbOn();
                }
                else
                {
                    this.leftBulb.GoToBulbOff();
                }

                if (bulbMode.RightBulb.LampOn)
                {
                    this.rightBulb.GoToBulbOn();
                }
                else
                {
                    this.rightBulb.GoToBulbOff();
                }

                // The wait dialog is shown only when a lamp that should be on is not on yet. Lamps
                // that should be off are never waited for.
                if ((bulbMode.LeftBulb.LampOn && leftBulb.State != BulbState.On) ||
                    (bulbMode.RightBulb.LampOn && rightBulb.State != BulbState.On))
                {
                    BulbOnWaitDialog waitDialog = new BulbOnWaitDialog();

                    WaitCallback waiter = delegate (Object state)
                    {
                        Thread.Sleep(500);
                        // The loop keeps calling the on-timeouts so the bulb state can advance to
                        // On while the dialog blocks the caller, until the dialog is cancelled.
                        while (((bulbMode.LeftBulb.LampOn && leftBulb.State != BulbState.On) ||
                                                    (bulbMode.RightBulb.LampOn && rightBulb.State != BulbState.On)) && !waitDialog.Cancelled)
                        {
                            leftBulb.UpdateBulbOnTimeout();
                            rightBulb.UpdateBulbOnTimeout();
                            Thread.Sleep(1000);
                        }
                        waitDialog.BulbsAreOn();
                    };
                    ThreadPool.QueueUserWorkItem(waiter);

                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate { waitDialog.ShowDialog(this); }));
                    }
                    else
                    {
                        waitDialog.ShowDialog(this);
                    }

                    if (waitDialog.Cancelled)
                    {
                        return false;
                    }


                }
            }
            else //We don't have a bulb mode, so send it to print with the bulbs on.
            {
                // With no lamp mode, both lamps are switched on without waiting for them to reach
                // the On state.
                leftBulb.GoToBulbOn();
                rightBulb.GoToBulbOn();
            }

            return true;
        }

        /// <summary>
        /// Finds the given print mode in the configuration object's list of print modes.
        /// </summary>
        /// <param name="name">Name of the print mode we want.</param>
        /// <returns>The found PrintMode or null if no PrintMode is found.</returns>
        private PrintMode GetPrintMode(string name)
        {
            // A null name returns null rather than matching a mode that has a null name.
            if (name != null)
            {
                return this.configObject.PrintModes.Find(
                    delegate(PrintMode p)
                    {
                        return p.Name == name;
                    }
                );
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Find the PrintMode in the configuration object that best matches given the provided parameters.
        /// </summary>
        /// <param name="passes">The number of print passes.</param>
        /// <param name="vdpi">The image vertical DPI.</param>
        /// <param name="direction">The printing direction of the pass.</param>
        /// <param name="horizontalInterlace">The horizontal interlace.</param>
        /// <param name="whiteOnly">Whether the print mode is intended for only white ink.</param>
        /// <returns>The found PrintMode or null if no PrintMode is found.</returns>
        private PrintMode GetPrintMode(int passes, double vdpi, PrintDirection direction,
            int horizontalInterlace, bool whiteOnly)
        {
            return this.configObject.PrintModes.Find(
                delegate(PrintMode p)
                {
                    return (
                        p.NumberOfPasses == passes &&
                        Math.Round(p.ImageVerticalDPI, 3) == Math.Round(vdpi, 3) &&
                        p.Direction == direction &&
                        p.HorizontalInterlace == horizontalInterlace &&
                        p.WhiteOnly == whiteOnly
                    );
                }
            );
        }

        /// <summary>
        /// Finds the given waveform map in the configuration object's list of waveform maps based on the image layer's resolution.
        /// </summary>
        /// <param name="image">The image from which to read resolution data.</param>
        /// <returns>The found WaveformMap or null if no WaveformMap is found.</returns>
        private WaveformMap GetWaveformMap(IrisISIFile3 image)
        {
            return this.configObject.WaveformMaps.Find(
                delegate(WaveformMap map)
                {
                    // The match uses the image's own DPI, while the alignment below uses the DPI
                    // stored in the print mode.
                    return (
                        Math.Round(image.HorizontalDotsPerInch, 3) == Math.Round(map.HResolution, 3) &&
                        Math.Round(image.VerticalDotsPerInch, 3) == Math.Round(map.VResolution, 3)
                    );
                }
            );
        }

        /// <summary>
        /// Finds the given waveform map in the configuration object's list of waveform maps based on the provided resolution.
        /// </summary>
        /// <param name="hDPI">The horizontal resolution of the waveform map.</param>
        /// <param name="vDPI">The vertical resolution of the waveform map.</param>
        /// <returns>The found WaveformMap or null if no WaveformMap is found.</returns>
        private WaveformMap GetWaveformMap(double hDPI, double vDPI)
        {
            return this.configObject.WaveformMaps.Find(
                delegate(WaveformMap map)
                {
                    return (
                        Math.Round(hDPI, 3) == Math.Round(map.HResolution, 3) &&
                        Math.Round(vDPI, 3) == Math.Round(map.VResolution, 3)
                    );
                }
            );
        }

        /// <summary>
        /// Finds the given print alignment in the configuration object's list of print alignments based on the provided resolution.
        /// </summary>
        /// <param name="hDPI">The horizontal resolution of the print alignment which we will search for.</param>
        /// <param name="vDPI">The vertical resolution of the print alignment whcih we will search for.</param>
        /// <returns>The found PrintAlignment mode or null if no PrintAlignment is found.</returns>
        private PrintAlignment GetPrintAlignment(double hDPI, double vDPI)
        {
            return this.configObject.PrintAlignments.Find(
                delegate(PrintAlignment alignment)
                {
                    return (
                        Math.Round(hDPI, 3) == Math.Round(alignment.HResolution, 3) &&
                        Math.Round(vDPI, 3) == Math.Round(alignment.VResolution, 3)
                    );
                }
            );
        }

        /// <summary>
        /// Gets the appropriate shutter mode for the given bulbs and bulb modes.
        /// </summary>
        /// <param name="bulbMode">The desired bulb modes.</param>
        /// <returns>A shutter mode that is appropriate for the given parameters.</returns>
        private PrintLampMode GetLampMode(BulbMode bulbMode)
        {
            // Start with every shutter disabled, then OR in the flags for each open direction. The
            // fan and standby flags are shared, so opening both directions sets them only once.
            PrintLampMode lampMode = new PrintLampMode("", ShutterMode.AllDisabled, ShutterMode.AllDisabled);

            if (bulbMode != null)
            {
                if (bulbMode.LeftBulb.ForwardShutterState == ShutterState.Open)
                    lampMode.LeftShutterMode |= ShutterMode.FanOn |
                        ShutterMode.ShutterForwardEnable | ShutterMode.LampForwardPWMEnable | ShutterMode.LampStandbyEnable;

                if (bulbMode.LeftBulb.ReverseShutterState == ShutterState.Open)
                    lampMode.LeftShutterMode |= ShutterMode.FanOn |
                        ShutterMode.ShutterReverseEnable | ShutterMode.LampReversePWMEnable | ShutterMode.LampStandbyEnable;

                if (bulbMode.RightBulb.ForwardShutterState == ShutterState.Open)
                    lampMode.RightShutterMode |= ShutterMode.FanOn |
                        ShutterMode.ShutterForwardEnable | ShutterMode.LampForwardPWMEnable | ShutterMode.LampStandbyEnable;

                if (bulbMode.RightBulb.ReverseShutterState == ShutterState.Open)
                    lampMode.RightShutterMode |= ShutterMode.FanOn |
                        ShutterMode.ShutterReverseEnable | ShutterMode.LampReversePWMEnable | ShutterMode.LampStandbyEnable;

            }

            return lampMode;
        }

        /// <summary>
        /// Gets the appropriate bulb mode based on the current state of the user interface (currently selected bulb, etc.)
        /// </summary>
        /// <param name="layer">The current image layer.</param>
        /// <returns>A bulb mode based on the current parameters.</returns>
        private BulbMode GetBulbMode(IrisISIFile3 layer)
        {
            BulbMode bulbMode;

            PrintDirection printDirection = PrintDirection.Unidirectional;
            // This reads the direction by item text, while GetPrintInfo and GetPrintRemappings use
            // SelectedIndex 1. The combo order and the item text must stay consistent.
            if (printDirection_ComboBox.SelectedItem != null && (string) printDirection_ComboBox.SelectedItem == "Bidirectional")
                printDirection = PrintDirection.Bidirectional;


            BulbMode uniLamp;

            if (uniLampMode_ComboBox.Items.Count > 0 && VeltaDex.GUIControls.GUITools.ComboBoxGetSelectedIndex(this, uniLampMode_ComboBox) >= 0)
                uniLamp = (BulbMode)VeltaDex.GUIControls.GUITools.ComboBoxGetSelectedItem(this, uniLampMode_ComboBox);
            else
                uniLamp = null;

            BulbMode biLamp;

            if (biLampMode_ComboBox.Items.Count > 0 && VeltaDex.GUIControls.GUITools.ComboBoxGetSelectedIndex(this, biLampMode_ComboBox) >= 0)
                biLamp = (BulbMode)VeltaDex.GUIControls.GUITools.ComboBoxGetSelectedItem(this, biLampMode_ComboBox);
            else
                biLamp = null;

            if (!this.testPrinting) //Get the bulb mode based upon the print direction.
            {
                if (printDirection == PrintDirection.Unidirectional)
                    bulbMode = uniLamp;
                else
                    bulbMode = biLamp;
            }
            else //Get the bulb made based upon the bulb's state.
            {
                // For test prints, exactly one hot lamp selects the unidirectional lamp mode and
                // two hot lamps select the bidirectional one. When neither is hot, the choice
                // falls back to the print direction.
                if ((leftBulb.IsHot && !rightBulb.IsHot) || (!leftBulb.IsHot && rightBulb.IsHot))
                {
                    bulbMode = uniLamp;
                }
                else if (leftBulb.IsHot && rightBulb.IsHot)
                {
                    bulbMode = biLamp;
                }
                else
                {
                    if (printDirection == PrintDirection.Unidirectional)
                        bulbMode = uniLamp;
                    else
                        bulbMode = biLamp;
                }
            }

            return bulbMode;
        }

        /// <summary>
        /// Get the print information for a single layer at a given path.
        /// </summary>
        /// <param name="layer">The image layer.</param>
        /// <param name="imagePath">The location on the disk from where the image is/will be accessed.</param>
        /// <returns>The print information for the layer.</returns>
        private SinglePrintInfo GetPrintInfo(IrisISIFile3 layer, string imagePath)
        {
            return GetPrintInfo(layer, imagePath, false);
        }

        /// <summary>
        /// Get the print information for a single layer at a given path.
        /// </summary>
        /// <param name="layer">The image layer.</param>
        /// <param name="imagePath">The location on the disk from where the image is/will be accessed.</param>
        /// <param name="testPrint">Whether we are doing a test print.</param>
        /// <returns>The print information for the layer.</returns>
        private SinglePrintInfo GetPrintInfo(IrisISIFile3 layer, string imagePath, bool testPrint)
        {
            SinglePrintInfo printInfo = new SinglePrintInfo();

            printInfo.HorizontalInterlace = layer.PrintModeInterleave;
            // An interleave of 2 turns on even and odd printing. Other values leave it off.
            if (layer.PrintModeInterleave == 2)
                printInfo.EvenOdd = true;
            else
                printInfo.EvenOdd = false;

            printInfo.PrintBackwards = false;
            if (testPrint)
                printInfo.TestPrint = layer.TestPrint;
            else
            {
                printInfo.TestPrint = false;
            }

            // The UI counts total copies, but the print info counts extra copies. For example, 1
            // in the box gives 0 extra copies.
            printInfo.HorizontalCopies = (int)this.horizontalCopies_NumericUpDown.Value - 1;
            printInfo.VerticalCopies = (int)this.verticalCopies_NumericUpDown.Value - 1;

            // The lowest allowed edge is the maximum print Y measured from the print origin. For
            // example, a MaxPrintY of 50 with an origin of 2 gives 52.
            printInfo.MaxBottomEdge = this.configObject.MotionSettings.MaxPrintY + this.configObject.MotionSettings.PrintOriginY;

            printInfo.HorizontalDPI = layer.HorizontalDotsPerInch;

            printInfo.SetPrintOrigins(this.configObject.MotionSettings.PrintOriginX, this.configObject.MotionSettings.PrintOriginY);
            printInfo.SetPrintMaximums(this.configObject.MotionSettings.MaxPrintX, this.configObject.MotionSettings.MaxPrintY);
            double requestedLeftMargin = this.leftMediaEdge_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);
            double requestedTopMargin = this.topMediaEdge_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);
            double requestedHorizontalCopyGap = this.horizontalCopyGap_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);
            double requestedVerticalCopyGap = this.verticalCopyGap_MetricEnglishConversionTextBox.GetInUnits(VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits.Inches);
            printInfo.SetPositions(layer, requestedLeftMargin, requestedTopMargin, false);

            printInfo.SetCopyGaps(requestedHorizontalCopyGap, requestedVerticalCopyGap, false);

            printInfo.PrePrintSpitCountWhite = configObject.CarriageSettings.PrePrintWhiteSpitCount;
            printInfo.PrePrintSpitCount = configObject.CarriageSettings.PrePrintSpitCount;

            PrintDirection printDirection = PrintDirection.Unidirectional;
            if (this.printDirection_ComboBox.SelectedIndex == 1)
                printDirection = PrintDirection.Bidirectional;

            // The layer counts as white-only when every color name starts with "white", ignoring
            // case. A layer with an empty color list also counts as white-only.
            bool layerIsWhiteOnly = layer.ColorMap.Colors.TrueForAll(
                delegate(string color)
                {
                    return color.ToLower().StartsWith("white");
                }
            );

            if (layer.BitsPerPixel == 3)
            {
                // A 3-bit image is printed as 4 bits per pixel, which keeps the depth a power of
                // two.
                printInfo.BitsPerPixel = 4;
            }
            else
            {
                printInfo.BitsPerPixel = layer.BitsPerPixel;
            }
            printInfo.ImagePath = imagePath;

            BulbMode bulbMode = GetBulbMode(layer);

            // With no lamp mode selected, a mode with both shutters closed and zero power is used,
            // so GetLampMode returns all shutters disabled. The right lamp's LampOn is left at its
            // default here.
            if (bulbMode == null)
            {
                bulbMode = new BulbMode();
                bulbMode.LeftBulb.LampOn = false;
                bulbMode.LeftBulb.ForwardHighPowerPercentage = 0;
                bulbMode.LeftBulb.ReverseHighPowerPercentage = 0;
                bulbMode.LeftBulb.ForwardShutterState = ShutterState.Closed;
                bulbMode.LeftBulb.ReverseShutterState = ShutterState.Closed;
                bulbMode.RightBulb.ForwardHighPowerPercentage = 0;
                bulbMode.RightBulb.ReverseHighPowerPercentage = 0;
                bulbMode.RightBulb.ForwardShutterState = ShutterState.Closed;
                bulbMode.RightBulb.ReverseShutterState = ShutterState.Closed;
                if (printDirection == PrintDirection.Bidirectional)
                    bulbMode.Direction = PrintDirection.Bidirectional;
                else
                    bulbMode.Direction = PrintDirection.Unidirectional;
            }

            printInfo.SetBulbMode(bulbMode, GetLampMode(bulbMode));
            // The layer stores extra overprints, so 0 on the layer gives a single print.
            printInfo.Overprints = layer.Overprints + 1;

            // The print mode is chosen by name first and by matching parameters only when the name
            // is missing or not found.
            printInfo.PrintMode = GetPrintMode(layer.PrintModeName);

            if (printInfo.PrintMode == null)
            {
                // A white-only layer first looks for a white-only mode and falls back to a general
                // mode with the same passes, DPI, direction and interlace.
                if (layerIsWhiteOnly)
                    printInfo.PrintMode = GetPrintMode(layer.PrintModePasses, layer.PrintModeVerticalDpi, printDirection, layer.PrintModeInterleave, true);

                if (printInfo.PrintMode == null)
                    printInfo.PrintMode = GetPrintMode(layer.PrintModePasses, layer.PrintModeVerticalDpi, printDirection, layer.PrintModeInterleave, false);
            }

            printInfo.WaveformMap = GetWaveformMap(layer);
            printInfo.PrintAlignment = GetPrintAlignment(layer.PrintModeHorizontalDpi, layer.PrintModeVerticalDpi);

            return printInfo;
        }

        /// <summary>
        /// Builds a list of PrintInfo based on a layer, using a file as the source.
        /// </summary>
        /// <param name="layer">A layer containing relevant geometric and print mode information.</param>
        /// <param name="imagePath">The path to the file from which we will generate the image data.</param>
        /// <returns>A list with one print info item for each overprint.</returns>
        private List<SinglePrintInfo> GetLayerPrintInfoList(IrisISIFile3 layer, string imagePath)
        {
            return GetLayerPrintInfoList(layer, null, imagePath, layer.TestPrint);
        }

        /// <summary>
        /// Builds a list of print info based on a layer, using a file as the source.
        /// </summary>
        /// <param name="layer">A layer containing relevant geometric and print mode information.</param>
        /// <param name="imagePath">The path to the file from which we will generate the image data.</param>
        /// <param name="testPrint">Whether we are doing a test print.</param>
        /// <returns>A list with one print info item for each overprint.</returns>
        private List<SinglePrintInfo> GetLayerPrintInfoList(IrisISIFile3 layer, string imagePath, bool testPrint)
        {
            return GetLayerPrintInfoList(layer, null, imagePath, testPrint);
        }

        /// <summary>
        /// Builds a list of print info based on a layer, using an arbitrary line source.
        /// </summary>
        /// <param name="layer">A layer containing relevant geometric and print mode information.</param>
        /// <param name="alternateSource">An arbitrary line source.</param>
        /// <param name="imagePath">The path that will be the "source image" in all the subsequent print info structs.</param>
        /// <returns>A list with one print info item for each overprint.</returns>
        private List<SinglePrintInfo> GetLayerPrintInfoList(IrisISIFile3 layer, ImageLineSource alternateSource, string imagePath)
        {
            return GetLayerPrintInfoList(layer, alternateSource, imagePath, false);
        }

        /// <summary>
        /// Builds a list of print info based on a layer, using an arbitrary line source.
        /// </summary>
        /// <param name="layer">A layer containing relevant geometric and print mode information.</param>
        /// <param name="alternateSource">An arbitrary line source.</param>
        /// <param name="imagePath">The path that will be the "source image" in all the subsequent print info structs.</param>
        /// <param name="testPrint">Whether we are doing a test print.</param>
        /// <returns>A list with one print info item for each overprint.</returns>
        private List<SinglePrintInfo> GetLayerPrintInfoList(IrisISIFile3 layer, ImageLineSource alternateSource, string imagePath, bool testPrint)
        {
            List<SinglePrintInfo> printInfoList = new List<SinglePrintInfo>();
            SinglePrintInfo printInfo;
            StitchingImageLineSource.StitchingInfo stitchInfo;
            bool openSuccess;
            int MAX_OVERPRINTS = 4;

            try
            {
                openSuccess = layer.Open(); //Opens the ISI image file and reads important header information.
            }
            catch (IrisISIFileBadVersionException ex) //Thrown by the image file if it doesn't have the correct version number.
            {
                openSuccess = false;
                this.LogEvent(new LogEventArgs("ISI", ex.Message, System.Diagnostics.EventLogEntryType.Error, 0, 0, true));
            }

            if (openSuccess)
            {
                // The layer must be opened first, because GetPrintInfo reads header values such as
                // the DPI, interleave and color map.
                printInfo = GetPrintInfo(layer, imagePath, testPrint);
                printInfo.Mask = null;
                SinglePrintInfo unremappedInfo = printInfo;
                // SinglePrintInfo is a value type (it is used as Nullable), so unremappedInfo
                // keeps its own copy of the original settings, including its BitsPerPixel. A null
                // result means there is no remappings file or the remapped print mode was not
                // found; either way printing goes on with the unremapped info.
                SinglePrintInfo? remappedInfo = GetPrintRemappings(printInfo, layer);
                if (remappedInfo.HasValue)
                    printInfo = remappedInfo.Value;
                // This overrides the TestPrint value GetPrintInfo took from the layer with the
                // caller's flag.
                printInfo.TestPrint = testPrint;

                // A remapping may have set a mask, so it is cleared again for test prints.
                if (printInfo.TestPrint)
                {
                    printInfo.Mask = null;
                }

                // Any missing waveform, alignment or print mode aborts the whole layer with null
                // rather than printing with partial settings.
                if (printInfo.WaveformMap == null)
                {
                    this.LogEvent(new LogEventArgs("ISI", "No waveform could be found for this image.", EventLogEntryType.Error, 0, 0, true));
                    return null;
                }

                if (printInfo.PrintAlignment == null)
                {
                    this.LogEvent(new LogEventArgs("ISI", "No print alignments could be found for this image.", EventLogEntryType.Error, 0, 0, true));
                    return null;
                }

                if (printInfo.PrintMode == null)
                {
                    this.LogEvent(new LogEventArgs("ISI", "No print mode could be found for this image.", EventLogEntryType.Error, 0, 0, true));
                    return null;
                }

                stitchInfo = new StitchingImageLineSource.StitchingInfo();
                stitchInfo.HorizontalCopies = printInfo.HorizontalCopies;
                stitchInfo.HorizontalCopyGap = printInfo.HorizontalCopyGap;
                stitchInfo.VerticalCopies = printInfo.VerticalCopies;
                stitchInfo.VerticalCopyGap = printInfo.VerticalCopyGap;
                // The vertical copy gap is converted using the print mode's vertical DPI, so this
                // needs the null check on PrintMode above.
                stitchInfo.VerticalGapDPI = printInfo.PrintMode.ImageVerticalDPI;
                stitchInfo.VerticalImageOffset = 0;
                stitchInfo.ImagePath = imagePath;
                stitchInfo.LeftEdge = 0;

                // A count above MAX_OVERPRINTS only asks the user to confirm. Answering Yes prints
                // all of the overprints.
                if (printInfo.Overprints > MAX_OVERPRINTS)
                {
                    DialogResult dialogAnswer =
                        MessageBox.Show(
                            "You are starting a print with a large number of overprints.  " +
                            "Are you sure you want to continue?",
                            "Lots of overprints!",
                            MessageBoxButtons.YesNo);
                    if (dialogAnswer == DialogResult.No)
                        return null;
                }

                // The remapping may have changed HorizontalInterlace after GetPrintInfo set
                // EvenOdd, so EvenOdd is set again here, on for an interlace of 2 and off otherwise.
                printInfo.EvenOdd = printInfo.HorizontalInterlace == 2;

                for (int opCount = 0; opCount < printInfo.Overprints; opCount++)
                {
                    // This is a copy of printInfo for this overprint, so the ref changes made by
                    // the Configure methods below touch only this entry and not the shared
                    // printInfo.
                    SinglePrintInfo overprintInfo = printInfo;

                    if (alternateSource == null)
                        stitchInfo.ImageSource = new ISIFileImageLineSource(new IrisISIFile3(imagePath, FileMode.Open, FileAccess.Read, layer.FileOffset), false);
                    else
                        stitchInfo.ImageSource = alternateSource;

                    // A changed bit depth means a remapping asked for more bits per pixel than the
                    // file holds, so an upscaling chain is put in front of the stitching source.
                    // Equal depths use the stitching source directly.
                    if (unremappedInfo.BitsPerPixel != overprintInfo.BitsPerPixel)
                    {
                        if (unremappedInfo.BitsPerPixel == 1 && overprintInfo.BitsPerPixel == 4)
                        {
                            ConfigureRemappedImageSource1To4(layer, printInfo, ref overprintInfo, stitchInfo);
                        }
                        else if (unremappedInfo.BitsPerPixel == 1 && overprintInfo.BitsPerPixel == 2)
                        {
                            ConfigureRemappedImageSource1To2(layer, printInfo, ref overprintInfo, stitchInfo);
                        }
                        else
                        {
                            // Every other mismatch is treated as 2 to 4 bits per pixel.
                            ConfigureRemappedImageSource2To4(layer, printInfo, ref overprintInfo, stitchInfo);
                        }
                    }
                    else
                    {
                        overprintInfo.ImageSource = new T1000StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel);
                    }

                    overprintInfo.ImageSource.Open();
                    overprintInfo = this.CheckHeadRowsUsed(overprintInfo, overprintInfo.ImageSource.GetColorMap());
                    // The DPI is divided per interlace pass. For example, 720 DPI with an
                    // interlace of 2 gives 360 DPI for each pass. This runs after
                    // CheckHeadRowsUsed, so that call still sees the full-resolution value.
                    overprintInfo.HorizontalDPI = overprintInfo.HorizontalDPI / overprintInfo.HorizontalInterlace;

                    printInfoList.Add(overprintInfo);
                }

                return printInfoList;
            }
            else
            {
                this.LogEvent(new LogEventArgs("ISI", "There was an error opening the image.", EventLogEntryType.Error, 0, 0, true));
                return null;
            }
        }

        //This configures a source to read a 1 bit-per-pixel image to print 4 bit-per-pixel
        //using the color-swapping method.
        private void ConfigureRemappedImageSource1To4(IrisISIFile3 layer, SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo, StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            StitchingImageLineSource unremappedSource =
                new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel);

            UpscaleImageLineSource1To2 upscaleSource = new UpscaleImageLineSource1To2(unremappedSource, 
                new byte[] { 0x00, 0x01 });
            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] bitmap = new byte[2];
                        bitmap[0] = remappedInfo.TranslationTable[key][0];
                        bitmap[1] = remappedInfo.TranslationTable[key][1];
                        upscaleSource.AddColorConversion(key, bitmap);
                    }
                }
                remappedInfo.ImageSource =
                    new UpscaleImageLineSource2To4(upscaleSource, new byte[] { 0x00, 0x01, 0x02, 0x03 });
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] bitmap = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            // Each translation table entry carries the 1 to 2 bit conversion in
                            // bytes 0 and 1 and the 2 to 4 bit conversion in bytes 2 to 5. An
                            // entry used here therefore needs at least six bytes.
                            bitmap[i] = remappedInfo.TranslationTable[key][i + 2];
                        }
                        ((UpscaleImageLineSource2To4)remappedInfo.ImageSource).AddColorConversion(key, bitmap);
                    }
                }
            }
            else
            {
                remappedInfo.ImageSource =
                    new UpscaleImageLineSource2To4(upscaleSource, new byte[] { 0x00, 0x01, 0x02, 0x03 });
            }
        }

        //This configures a source to read a 1 bit-per-pixel image to print 2 bit-per-pixel.
        private void ConfigureRemappedImageSource1To2(IrisISIFile3 layer, SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo, StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            StitchingImageLineSource unremappedSource =
                new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel);

            remappedInfo.ImageSource = new UpscaleImageLineSource1To2(unremappedSource, new byte[] { 0x00, 0x01 });

            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        byte[] bitmap = new byte[2];

                        bitmap[0] = remappedInfo.TranslationTable[key][0];
                        bitmap[1] = remappedInfo.TranslationTable[key][1];

                        ((UpscaleImageLineSource1To2)remappedInfo.ImageSource).AddColorConversion(key, bitmap);
                    }
                }
            }
        }

        //This configures a source to read a 2 bit-per-pixel image to print 4 bit-per-pixel
        //using the color-swapping method.
        private void ConfigureRemappedImageSource2To4(IrisISIFile3 layer, SinglePrintInfo printInfo, ref SinglePrintInfo remappedInfo, StitchingImageLineSource.StitchingInfo stitchInfo)
        {
            //Create the stitching source here and set to the proper data source.  
            //Then create the upscale source right after (from the stitching source), and use the
            //upscale source as the source info from here on down
            StitchingImageLineSource stitchingImageSource = new StitchingImageLineSource(stitchInfo, layer.HorizontalDotsPerInch, layer.BitsPerPixel);
            UpscaleImageLineSource2To4 upscaleImageSource = new UpscaleImageLineSource2To4(stitchingImageSource, 
                new byte[] { 0x00, 0x01, 0x02, 0x03 });

            if (remappedInfo.TranslationTable != null)
            {
                foreach (string key in remappedInfo.TranslationTable.Keys)
                {
                    if (remappedInfo.TranslationTable[key] != null)
                    {
                        upscaleImageSource.AddColorConversion(key, remappedInfo.TranslationTable[key]);
                    }
                }
            }

            remappedInfo.ImageSource = upscaleImageSource;
        }

        private SinglePrintInfo? GetPrintRemappings(SinglePrintInfo printInfo, IrisISIFile3 layer)
        {
            RemappingLoader remapping;

            try
            {
                remapping = new RemappingLoader(printRemappingsFile);
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }

            QualityMapping quality = null;
            if (printQuality_ComboBox.Items.Count > 0 && printQuality_ComboBox.SelectedIndex >= 0)
                quality = (QualityMapping)printQuality_ComboBox.SelectedItem;

            // The lookup uses the HorizontalDPI from printInfo but takes the vertical DPI straight
            // from the layer.
            // With no quality chosen no entry matches, and the print is not remapped.
            RemappingEntry entry =
                remapping.GetRemappingEntry(printInfo.HorizontalDPI, layer.VerticalDotsPerInch, quality == null ? -1 : quality.Index);

            if (entry != null)
            {
                PrintDirection printDirection = PrintDirection.Unidirectional;
                if (printDirection_ComboBox.SelectedIndex == 1)
                    printDirection = PrintDirection.Bidirectional;

                // An empty or null mode name for the current direction leaves the print mode found
                // from the layer in place.
                if (printDirection == PrintDirection.Unidirectional && entry.UniPrintMode != null &&
                    entry.UniPrintMode != "")
                    printInfo.PrintMode = GetPrintMode(entry.UniPrintMode);
                else if (printDirection == PrintDirection.Bidirectional && entry.BiPrintMode != null &&
                    entry.BiPrintMode != "")
                    printInfo.PrintMode = GetPrintMode(entry.BiPrintMode);

                if (printInfo.PrintMode == null)
                {
                    this.LogEvent(new LogEventArgs("ISI", "The remapped print mode could not be found.", EventLogEntryType.Error, 0, 0, true));
                    return null;
                }

                // A negative Overprints value in the entry keeps the layer's own count. Zero means
                // a single pass, for example entry 0 gives 1 print.
                if (entry.Overprints >= 0)
                {
                    printInfo.Overprints = entry.Overprints + 1;
                }

                // Zero or negative values in the entry mean "no override" for the fire frequency,
                // bit depth and interlace.
                if (entry.FireFrequency > 0)
                {
                    printInfo.WaveformMap.FireFrequency = entry.FireFrequency;
                }

                if (entry.Bpp >= 1)
                {
                    printInfo.BitsPerPixel = entry.Bpp;
                }

                if (entry.HorizontalInterlace > 0)
                {
                    printInfo.HorizontalInterlace = entry.HorizontalInterlace;
                }

                Mask newMask;
                // The mask follows the direction of the chosen print mode, not the direction combo
                // box, because the two can differ once a remapped mode is picked.
                if (printInfo.PrintMode.Direction == PrintDirection.Unidirectional)
                {
                    newMask = entry.UniMask;
                }
                else
                {
                    newMask = entry.BiMask;
                }

                printInfo.Mask = newMask;

            }

            return printInfo;
        }

        /// <summary>
        /// Builds a list of print info based on the ISI image on disk referenced with the provided path.
        /// </summary>
        /// <param name="printFile">The path to the image on disk.</param>
        /// <returns>A list with one item for each overprint.</returns>
        private List<SinglePrintInfo> GetSingleLayerPrintInfoList(string printFile)
        {
            List<SinglePrintInfo> printInfoList;
            IrisISIFile3 layer = null;

            if (System.IO.File.Exists(printFile))
            {
                if (System.IO.Path.GetExtension(printFile).ToLower() == ".isi")
                {
                    layer = new IrisISIFile3(printFile, FileMode.Open, FileAccess.Read);
                    printInfoList = GetLayerPrintInfoList(layer, printFile);
                    if (printInfoList == null)
                    {
                        this.LogEvent(new LogEventArgs("ISI", "There was an error reading the image.", EventLogEntryType.Error, 0, 0, true));
                    }
                    else
                    {
                        // The layer is disposed on both the success path and the failure path. The
                        // list's sources hold their own file handles.
                        if (layer != null)
                            layer.Dispose();
                        return printInfoList;
                    }
                }
                else
                {
                    this.LogEvent(new LogEventArgs("ISI", "The selected file is not an ISI image file.", EventLogEntryType.Error, 0, 0, true));
                }
            }
            else
            {
                this.LogEvent(new LogEventArgs("ISI", "The selected image file does not exist.", EventLogEntryType.Error, 0, 0, true));
            }

            if (layer != null)
                layer.Dispose();

            return null;
        }

        /// <summary>
        /// Gets a list of open ISI file image line sources to be used in subsequent print operations.
        /// </summary>
        /// <param name="layers">A list of layers from which we will generate the line sources.</param>
        /// <returns>A list of image line souces with the same length as the input list or null if an error occurred.</returns>
        private List<ISIFileImageLineSource> GetImageLineSourceList(List<IrisISIFile3> layers)
        {
            List<ISIFileImageLineSource> imageLineSources = new List<ISIFileImageLineSource>();

            for (int layerCount = 0; layerCount < layers.Count; layerCount++)
            {
                imageLineSources.Add(new ISIFileImageLineSource(layers[layerCount], false));

                // If one layer fails to open, every source created so far, including the failed
                // one, is disposed and null is returned. This means a caller never gets a partial
                // list.
                if (!imageLineSources[layerCount].Open())
                {
                    this.LogEvent(new LogEventArgs("ISI", "There was an error opening the image layers.", EventLogEntryType.Error, 0, 0, true));
                    foreach (ISIFileImageLineSource source in imageLineSources)
                    {
                        source.Dispose();
                    }
                    return null;
                }
            }

            return imageLineSources;
        }

    }   // end class
}
