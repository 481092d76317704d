/*
 * Sets up the main printer control form and starts the printer in three stages. The constructor
 * reads the global configuration, sets the form's title and icon, loads the gantry profile and
 * works out the scale factors for the layout preview. When the form is first shown,
 * PrinterGUI_Shown connects to the motion I/O board, stopping the process if that fails, and
 * builds the timers. It then starts a one-second UI timer that runs InitIris. InitIris brings up
 * logging, carriage, motion, tending, print control, the bulb state machine and the main GUI in
 * that order, offers homing, and finally starts the periodic timers. Most later steps depend on
 * fields that earlier steps fill, such as configObject, carriage, motionControl and
 * tendingManager.
 */
using VeltaDex.Global;
using VeltaDex.GUIControls;
using VeltaDex.Iris.Bulb;
using VeltaDex.Iris.Head;
using VeltaDex.Iris.Motion;
using VeltaDex.Iris.Printing;
using VeltaDex.Iris.Properties;
using VeltaDex.Motion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Timer = System.Windows.Forms.Timer;

namespace VeltaDex.Iris
{
	public partial class IrisGUI : Form
	{
		/// <summary>
		/// These paths are relative, so they resolve against the process's current working
		/// directory, not the executable's folder.
		/// </summary>
		private const string printRemappingsFile = ".\\print_remappings.xml";
		private string profilePath = ".\\profile.xml";
		private string bulbModeFile = ".\\bulbModes.xml";
		/// <summary>
		/// Goes one directory up from the working directory, so the jet-ID print is found only if
		/// the program is launched from the expected folder layout.
		/// </summary>
		private string jetIDFilePath = "..\\diagnostic prints\\IQ-Hex-JetID.isi";
		/// <summary>
		/// Starts at -1, which no DataGridView row index can equal.
		/// </summary>
		private int headRowEdit = -1;
		private int tankRowEdit = -1;
		/// <summary>
		/// Passed to tendingManager.RecirculateEnable in InitIris, which happens only when
		/// whiteMachine is true.
		/// </summary>
		private TimeSpan recirculateDuration = TimeSpan.FromMinutes(2.0);
		/// <summary>
		/// Becomes recirculateTimer's interval, so with AutoReset on, RecirculateTimer_Tick fires
		/// every 20 minutes.
		/// </summary>
		private TimeSpan recirculateFrequency = TimeSpan.FromMinutes(20.0);
		/// <summary>
		/// This default and the tank default below are replaced with configuration values in
		/// PrinterGUI_Shown before either idle timer is built, so they take effect only up to that
		/// point.
		/// </summary>
		private TimeSpan headIdleTimeoutFrequency = TimeSpan.FromMinutes(45.0);
		private TimeSpan tankIdleTimeoutFrequency = TimeSpan.FromMinutes(30.0);
		/// <summary>
		/// Tick period of bulbStateTimer, which drives StateMachine once a second.
		/// </summary>
		private TimeSpan bulbStateTimerInterval = TimeSpan.FromSeconds(1.0);
		private DataGridViewRow tempHeadEditRow;
		private DataGridViewRow tempTankEditRow;
		/// <summary>
		/// True from the top of the constructor until InitIris has brought up every subsystem. It
		/// is cleared before the tending update thread starts.
		/// </summary>
		private bool initializing;
		/// <summary>
		/// When false, InitMainGUI disables the recirculation and white-emptying controls and
		/// InitIris skips RecirculateEnable.
		/// </summary>
		private bool whiteMachine;
		private bool pauseRestJet;
		private bool metricMachine;
		private Bitmap previewBitmap;
		private Bitmap layoutBitmap;
		/// <summary>
		/// Pixels per unit of maximum print size, derived in the constructor from the layout
		/// picture box's client area.
		/// </summary>
		private double widthScaleFactor;
		private double heightScaleFactor;
		private IrisDMCMotion motionControl;
		private TTecTending tendingManager;
		private IrisPrintControl printControl;
		private T1000BootloaderMotionIOXpress motionIO;
		private IrisGlobalConfigObject configObject;
		private IrisCarriage carriage;
		private IrisModalPrintDialog modalPrintDialog;
		private GantryProfilingDialog gantryProfileDialog;
		private IrisHeadAlignmentForm headAlignForm;
		private MotionHomeWaitDialog homeWaitDialog;
		private VoltageCalibrationDialog voltageCalibrationDialog;
		/// <summary>
		/// The Timer alias is System.Windows.Forms.Timer, so these three raise Tick on the UI
		/// thread through the message loop.
		/// </summary>
		private Timer initTimer;
		private Timer postPrintTimeoutTimer;
		private Timer restJetTimer;
		/// <summary>
		/// System.Timers.Timer instances raise Elapsed on a thread-pool thread, not the UI thread,
		/// so their handlers run alongside UI code.
		/// </summary>
		private System.Timers.Timer headIdleTimeoutTimer;
		private System.Timers.Timer tankIdleTimeoutTimer;
		private System.Timers.Timer recirculateTimer;
		private System.Timers.Timer bulbStateTimer;
		private System.Timers.Timer eStopWatchDogTimer;
		private EventLog appLog;
		private Dictionary<string, DateTime> lastInkLowMessageTimes;
		private Dictionary<int, int> headModuleOrderInDataGrid;
		private Dictionary<int, string> tankModuleOrderInDataGrid;
		private List<IrisGantryProfilePosition> gantryProfile;
		private GuiBulb leftBulb;
		private GuiBulb rightBulb;
		private bool exiting;
		private bool inkIsOut;
		private bool runCarriageSimulation;
		private IContainer components;
		private OpenFileDialog isiFile_OpenFileDialog;
		private TabPage tending_TabPage;
		private TabPage option_TabPage;
		private TabPage diagnostic_TabPage;
		private TabControl gui_TabControl;
		private DataGridView headData_DataGridView;
		private TabPage motion_TabPage;
		private Button sendCarriageAbsolute_Button;
		private StatusStrip statusStrip1;
		private OpenFileDialog maskFile_OpenFileDialog;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem toolStripMenuItem1;
		private ToolStripMenuItem savePrintSetupToolStripMenuItem;
		private ToolStripMenuItem loadToolStripMenuItem;
		private OpenFileDialog printSetup_OpenFileDialog;
		private ToolStripMenuItem exitToolStripMenuItem1;
		private SaveFileDialog printSetup_SaveFileDialog;
		private RichTextBox status_RichTextBox;
		private ToolStripMenuItem setupMenu_ToolStripMenuItem;
		private ToolStripMenuItem alignHeadsToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem iSISupportWebsiteToolStripMenuItem;
		private ToolStripMenuItem aboutToolStripMenuItem;
		private Button parkCarriage_Button;
		private Button sendGantryAbsolute_Button;
		private OpenFileDialog waveform_OpenFileDialog;
		private Button homeGantry_Button;
		private Button homeCarriage_Button;
		private CheckBox enableCarriageYaw_CheckBox;
		private ToolTip printModeFilter_ToolTip;
		private ToolStripMenuItem setupBulbModesToolStripMenuItem;
		private CheckBox enableGantryOrthagonality_CheckBox;
		private Button parkGantry_Button;
		private Button profileGantry_Button;
		private Button getScrewPitchData_Button;
		private Button updateVeltevikFirmware_Button;
		private Button simulateGantryPrint_Button;
		private Button calibrateCarriage_Button;
		private Label gantryMove_Label;
		private Label carriageMove_Label;
		private TextBox rightLampStatusTending_TextBox;
		private TextBox leftLampStatusTending_TextBox;
		private Label label15;
		private Label label13;
		private DataGridView tankData_DataGridView;
		private Label label1;
		private Label label5;
		private NumericTextBox water0Temp_NumericTextBox;
		private Label label12;
		private Button profileVoltages_Button;
		private Label label29;
		private Label label25;
		private NumericTextBox v39Reading_NumericTextBox;
		private GroupBox inkManagement_GroupBox;
		private IntegerTextBox runPump_IntegerTextBox;
		private CheckBox enableRecirculation_CheckBox;
		private Button cancelEmptyingWhite_Button;
		private Button startEmptyingWhite_Button;
		private Label label2;
		private ComboBox inkManagementTank_ComboBox;
		private CheckBox enableAutoFill_CheckBox;
		private Button runPump_Button;
		private Label label6;
		private Button firePrinthead_Button;
		private ToolStripMenuItem optionsToolStripMenuItem;
		private Button simulateCarriageMovement_Button;
		private Button stopCarriageSimulation_Button;
		private Label label7;
		private Label label34;
		private NumericTextBox water0OutTemp_NumericTextBox;
		private Label label30;
		private NumericTextBox water0InTemp_NumericTextBox;
		private NumericTextBox headTemp0Setting_NumericTextBox;
		private Label label37;
		private Label vac0_Label;
		private Label label24;
		private Label label17;
		private Label vac1_Label;
		private Label label8;
		private NumericTextBox headTemp1Setting_NumericTextBox;
		private NumericTextBox water1InTemp_NumericTextBox;
		private Label label21;
		private Label label36;
		private Label label38;
		private Label label16;
		private NumericTextBox water1OutTemp_NumericTextBox;
		private NumericTextBox water1Temp_NumericTextBox;
		private MetricEnglishConversionTextBox vac0Setting_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox vac0Reading_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox vac1Reading_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox vac1Setting_MetricEnglishConversionTextBox;
		private TabPage printQueue_TabPage;
		private Label printQuality_Label;
		private ComboBox printQuality_ComboBox;
		private Label vCopyGap_Label;
		private Label hCopyGap_Label;
		private Label label33;
		private NumericUpDown verticalCopies_NumericUpDown;
		private Button purgeColor_Button;
		private Label label31;
		private Label label35;
		private Button purgeWhite_Button;
		private Label topEdge_Label;
		private Label label28;
		private NumericUpDown horizontalCopies_NumericUpDown;
		private Label label9;
		private Label label32;
		private ComboBox biLampMode_ComboBox;
		private Button enableUVBulb_Button;
		private Label leftEdge_Label;
		private Button disableUVBulb_Button;
		private Label label27;
		private TextBox leftLampStatus_TextBox;
		private Label label18;
		private Label label10;
		private TextBox rightLampStatus_TextBox;
		private ComboBox uniLampMode_ComboBox;
		private Label label3;
		private Button jetIDFront_Button;
		private TextBox imagePath_TextBox;
		private Label label26;
		private Button browseImage_Button;
		private PictureBox preview_PictureBox;
		private Button startPrint_Button;
		private TextBox imageInfo_TextBox;
		private DataGridViewTextBoxColumn headNum_DataGridViewColumn;
		private DataGridViewTextBoxColumn headName_DataGridViewColumn;
		private DataGridViewTextBoxColumn headTempReading_DataGridViewColumn;
		private DataGridViewTextBoxColumn headTempSetting_DataGridViewColumn;
		private DataGridViewTextBoxColumn fireVoltageReading_DataGridViewColumn;
		private DataGridViewTextBoxColumn fireVoltageAdjustment_DataGridViewColumn;
		private DataGridViewTextBoxColumn targetVoltage_DataGridViewColumn;
		private ComboBox printDirection_ComboBox;
		private Label label22;
		private GroupBox vacuum0_GroupBox;
		private DataGridViewTextBoxColumn tankColor_DataGridViewColumn;
		private DataGridViewTextBoxColumn tankTemp_DataGridViewColumn;
		private DataGridViewTextBoxColumn tankTempSetting_DataGridViewColumn;
		private DataGridViewTextBoxColumn inkLevel_DataGridViewColumn;
		private GroupBox vacuum1_GroupBox;
		private TabControl preview_TabControl;
		private TabPage preview_TabPage;
		private TabPage layout_TabPage;
		private PictureBox layout_PictureBox;
		private MetricEnglishConversionTextBox topMediaEdge_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox leftMediaEdge_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox horizontalCopyGap_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox verticalCopyGap_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox sendCarriageAbsolute_MetricEnglishConversionTextBox;
		private MetricEnglishConversionTextBox sendGantryAbsolute_MetricEnglishConversionTextBox;
		private Button bleedPurgeWhite_Button;
		private Button bleedPurgeColor_Button;
		private Button resetHeaterBoard_Button;
		private string printTempFileName;
		private bool testPrinting;
		private bool printStarting;
		private double printTempX;
		private double printTempY;
		private double printTempXCopyGap;
		private double printTempYCopyGap;
		private List<object> printTempQualityList;
		private int printTempDirectionSelection;
		/// <summary>
		/// Copy counts start at 1, and the quality selection starts at -1, a value no ComboBox item
		/// index takes.
		/// </summary>
		private int printTempHCopies = 1;
		private int printTempVCopies = 1;
		private int printTempQualitySelection = -1;
		protected BooleanSwitch printTemperatureDumpBooleanSwitch;
		protected TextWriterTraceListener printTemperatureDumpTraceListener;
		private bool inkOutWarningRaised;
		private string inkOutColor;
		private TimeSpan inkOutInterval;

		/// <summary>
		/// Win32 HideCaret from user32, bound through P/Invoke. It takes a window handle and
		/// returns an int status.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "HideCaret")]
		public static extern int HideCaret(IntPtr handle);

		public IrisGUI()
		{
			// Set before InitializeComponent so that any handler raised while the designer code
			// assigns control values already sees the form as initializing.
			initializing = true;
			pauseRestJet = false;
			whiteMachine = false;
			InitializeComponent();
			// configObject is built here and read by every later init step, including the
			// PrinterGUI_Shown timers, so it must exist before the form is shown.
			configObject = new IrisGlobalConfigObject();
			// If the caller is not on the thread that owns the form's handle, the title and icon
			// are set through Invoke. Otherwise both branches do the same assignments directly.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate()
				{
					Text = configObject.GuiSettings.FormTitle;
					Icon = VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
				}));
			}
			else
			{
				Text = configObject.GuiSettings.FormTitle;
				Icon = VeltaDex.Iris.Properties.Resources.T660_Icon_32x32_3;
			}
			// The gantry profile comes from profilePath and is later checked in PrinterGUI_Shown
			// by CheckGantryProfileData.
			gantryProfile = configObject.LoadGantryProfile(profilePath);
			metricMachine = configObject.GuiSettings.MetricMachine;
			// Must run after InitializeComponent has sized layout_PictureBox. Casting to double
			// makes this a floating-point division: a 400 px width over MaxPrintX 80 gives 5.0 px
			// per unit. A zero maximum gives infinity instead of throwing.
			widthScaleFactor = (double)layout_PictureBox.ClientRectangle.Width / configObject.MotionSettings.MaxPrintX;
			heightScaleFactor = (double)layout_PictureBox.ClientRectangle.Height / configObject.MotionSettings.MaxPrintY;
		}

		/// <summary>
		/// Runs when the form is first shown. It does only the quick hardware connection and timer
		/// setup, then hands the long startup to InitIris.
		/// </summary>
		private void PrinterGUI_Shown(object sender, EventArgs e)
		{
			motionIO = new T1000BootloaderMotionIOXpress();
			// If the board cannot be opened, the error is logged, the user is told to check the
			// USB cable and breaker, the object is disposed, and the process exits with code 0.
			try
			{
				motionIO.Init("irismotion_");
			}
			catch (Exception exception)
			{
				LogEvent(new LogEventArgs("ISI", string.Format("ERROR:  motionIO.Init threw {0}:  {1}", exception.GetType().ToString(), exception.Message), EventLogEntryType.Error, 0, 0, false));
				MessageBox.Show("Could not connect to printer.  Make sure the USB cable is plugged in and the main breaker is on.");
				motionIO.Dispose();
				motionIO = null;
				Environment.Exit(0);
			}
			// Startup is refused while the emergency stop is active. The error is logged and
			// Shutdown is called with no exception.
			if (motionIO.EStopEnabled)
			{
				LogEvent(new LogEventArgs("ISI", "ERROR:  Cannot start when emergency stop is enabled.", EventLogEntryType.Error, 0, 0, false));
				Shutdown(null);
			}
			motionIO.LeftHeaterPowerEnable(true);
			initTimer = new Timer();
			initTimer.Tick += new EventHandler(InitIris);
			initTimer.Interval = 1000;
			restJetTimer = new Timer();
			restJetTimer.Tick += new EventHandler(RestJetTimer_Tick);
			// The configured rest-jet interval is converted to whole milliseconds. A Windows Forms
			// Timer rejects an Interval below 1 with an exception, so a zero interval fails here.
			restJetTimer.Interval = (int)configObject.CarriageSettings.RestJetInterval.TotalMilliseconds;

			recirculateTimer = new System.Timers.Timer();
			recirculateTimer.Elapsed += new ElapsedEventHandler(RecirculateTimer_Tick);
			recirculateTimer.Interval = recirculateFrequency.TotalMilliseconds;
			// AutoReset true makes recirculation repeat. The idle and e-stop timers below use
			// false, so each of them fires once per Start.
			recirculateTimer.AutoReset = true;
			// The configured cooling timeouts replace the field defaults before the idle timers
			// read them.
			headIdleTimeoutFrequency = configObject.CarriageSettings.HeadCoolingTimeout;
			tankIdleTimeoutFrequency = configObject.CarriageSettings.TankCoolingTimeout;

			headIdleTimeoutTimer = new System.Timers.Timer();
			headIdleTimeoutTimer.Elapsed += new ElapsedEventHandler(headIdleTimeoutTimer_Tick);
			headIdleTimeoutTimer.Interval = headIdleTimeoutFrequency.TotalMilliseconds;
			headIdleTimeoutTimer.AutoReset = false;
			tankIdleTimeoutTimer = new System.Timers.Timer();
			tankIdleTimeoutTimer.Elapsed += new ElapsedEventHandler(tankIdleTimeoutTimer_Tick);
			tankIdleTimeoutTimer.Interval = tankIdleTimeoutFrequency.TotalMilliseconds;
			tankIdleTimeoutTimer.AutoReset = false;
			eStopWatchDogTimer = new System.Timers.Timer();
			eStopWatchDogTimer.Elapsed += new ElapsedEventHandler(eStopWatchDogTimer_Tick);
			// A three-second, single-shot watchdog. It does not run until InitIris starts it.
			eStopWatchDogTimer.Interval = TimeSpan.FromSeconds(3.0).TotalMilliseconds;
			eStopWatchDogTimer.AutoReset = false;
			// Checks the gantry profile loaded in the constructor, using the profiling dialog's
			// move distance, before any subsystem is initialized.
			CheckGantryProfileData(GantryProfilingDialog.MicronMoveDistance);
			// Deferring InitIris to a timer lets this handler return and the form paint first.
			// InitIris then runs on the UI thread about one second later.
			initTimer.Start();
		}

		/// <summary>
		/// Performs the full startup in dependency order. Carriage must exist before the bulbs and
		/// dialogs that use carriage.CarriageController, motion before motionIO and motionControl
		/// are queried, and tending before its firmware versions are read.
		/// </summary>
		private void InitIris(object sender, EventArgs e)
		{
			// Stopped first so the tick runs only once. The message boxes below pump messages, and
			// a running timer would re-enter this method.
			initTimer.Stop();
			// Logging is initialized before the first LogEvent call that follows.
			InitLog();
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			string versionText = version.ToString();
			// The version comes from the executing assembly's metadata, joined with the build
			// timestamp constant.
			LogEvent(new LogEventArgs("ISI", "INFO:  T1000 Control Program version is " + versionText + " (" + BuildInformation.BUILD_DATETIME + ").", EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Starting carriage subsystem.", EventLogEntryType.Information, 0, 0, true));
			InitCarriage();
			LogEvent(new LogEventArgs("ISI", "INFO:  Carriage subsystem started.", EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Starting motion subsystem.", EventLogEntryType.Information, 0, 0, true));
			// If motion startup throws a DMCMotionException, its message is logged and Shutdown
			// receives that exception.
			try
			{
				InitMotion();
			}
			catch (DMCMotionException ex)
			{
				LogEvent(new LogEventArgs("ISI", ex.Message, EventLogEntryType.Error, 0, 0, false));
				Shutdown(ex);
			}
			string firmwareVersion = motionIO.FirmwareVersion;
			LogEvent(new LogEventArgs("ISI", string.Format("INFO:  MotionIO firmware version is {0}.", firmwareVersion), EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Motion subsystem started.", EventLogEntryType.Information, 0, 0, true));
			// Blocks the UI thread for two seconds between motion and tending startup, so the form
			// does not respond during that time.
			Thread.Sleep(2000);
			LogEvent(new LogEventArgs("ISI", "INFO:  Starting tending subsystem.", EventLogEntryType.Information, 0, 0, true));
			InitTendingManager();
			// The tending GUI is set up right after the manager, before the manager's heater and
			// ink controllers are asked for firmware versions.
			InitTendingGUI();
			firmwareVersion = tendingManager.HeaterControl.FirmwareVersion;
			LogEvent(new LogEventArgs("ISI", string.Format("INFO:  Heater firmware version is {0}.", firmwareVersion), EventLogEntryType.Information, 0, 0, true));
			firmwareVersion = tendingManager.InkControl.FirmwareVersion;
			LogEvent(new LogEventArgs("ISI", string.Format("INFO:  Vacuum firmware version is {0}.", firmwareVersion), EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Tending subsystem started.", EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Starting print control subsystem.", EventLogEntryType.Information, 0, 0, true));
			InitPrintControl();
			LogEvent(new LogEventArgs("ISI", "INFO:  Print control subsystem started.", EventLogEntryType.Information, 0, 0, true));
			LogEvent(new LogEventArgs("ISI", "INFO:  Initializing GUI.", EventLogEntryType.Information, 0, 0, true));
			// The bulb state machine is created before InitMainGUI, and both depend on the
			// carriage and motion objects made above.
			InitBulbStateMachine();
			InitMainGUI();
			LogEvent(new LogEventArgs("ISI", "INFO:  Printer initialization complete.\r\n", EventLogEntryType.Information, 0, 0, true));
			// Cleared once every subsystem and the GUI are up, but before the update thread starts
			// and before the homing prompts.
			initializing = false;
			try
			{
				// Starting the update thread is where a missing heater module shows up as an
				// InkModuleException. The user is told to reconnect boards and restart, and
				// Shutdown is called.
				tendingManager.StartUpdateThread();
			}
			catch (InkModuleException ex)
			{
				MessageBox.Show("The heater module could not be found.  Make sure all boards are connected, then restart the program.", "Ink module missing", MessageBoxButtons.OK);
				Shutdown(ex);
			}
			// Encoders are synced first. The carriage home flag is then cleared, so the carriage
			// counts as unhomed and the user is always asked to home it.
			SyncCarriageAndMotionEncoders();
			motionControl.SetCarriageHomeFlag(false);
			if (MessageBox.Show("The carriage must be homed before carriage movement can be made.\r\nMake sure the table is clear of all loose items.\r\n\r\nHome now?", "Home carriage?", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				motionControl.CarriageHome();
				// Blocks until homing finishes. The carriage wait passes false and the gantry wait
				// passes true.
				homeWaitDialog.Wait(false);
			}
			// The gantry prompt appears only when motionControl reports the gantry has not homed
			// yet, unlike the carriage prompt, which always appears.
			if (!motionControl.GantryHasHomed && MessageBox.Show("The gantry must be homed before gantry movement can be made.\r\nMake sure the table is clear of all loose items.\r\n\r\nHome now?", "Home gantry?", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				motionControl.GantryHome();
				homeWaitDialog.Wait(true);
			}
			// Recirculation is enabled for recirculateDuration only on a white machine.
			if (whiteMachine)
			{
				tendingManager.RecirculateEnable(recirculateDuration);
			}
			// The periodic and watchdog timers start last, after homing, so none of their handlers
			// fire during startup.
			restJetTimer.Start();
			recirculateTimer.Start();
			headIdleTimeoutTimer.Start();
			tankIdleTimeoutTimer.Start();
			eStopWatchDogTimer.Start();
		}

		/// <summary>
		/// Builds one GuiBulb per side on the same carriage controller. The boolean argument picks
		/// the side: true for left, false for right.
		/// </summary>
		private void InitBulbStateMachine()
		{
			// All six state timeouts are read once from configuration and given identically to
			// both bulbs.
			TimeSpan bulbOnTimeout = configObject.GuiSettings.BulbOnTimeout;
			TimeSpan bulbIgnitionInterval = configObject.GuiSettings.BulbIgnitionInterval;
			TimeSpan bulbWarmingInterval = configObject.GuiSettings.BulbWarmingInterval;
			TimeSpan bulbFanCoolingInterval = configObject.GuiSettings.BulbFanCoolingInterval;
			TimeSpan bulbNoIgnitionCoolingInterval = configObject.GuiSettings.BulbNoIgnitionCoolingInterval;
			TimeSpan bulbNoIgnitionFanOnInterval = configObject.GuiSettings.BulbNoIgnitionFanOnInterval;
			leftBulb = new GuiBulb(carriage.CarriageController, true);
			rightBulb = new GuiBulb(carriage.CarriageController, false);
			leftBulb.BulbOnStateTimeout = bulbOnTimeout;
			leftBulb.BulbIgnitionStateTimeout = bulbIgnitionInterval;
			leftBulb.BulbWarmingStateTimeout = bulbWarmingInterval;
			leftBulb.BulbFanCoolingStateTimeout = bulbFanCoolingInterval;
			leftBulb.BulbNoIgnitionStateTimeout = bulbNoIgnitionCoolingInterval;
			leftBulb.BulbNoIgnitionFanOnStateTimeout = bulbNoIgnitionFanOnInterval;
			rightBulb.BulbOnStateTimeout = bulbOnTimeout;
			rightBulb.BulbIgnitionStateTimeout = bulbIgnitionInterval;
			rightBulb.BulbWarmingStateTimeout = bulbWarmingInterval;
			rightBulb.BulbFanCoolingStateTimeout = bulbFanCoolingInterval;
			rightBulb.BulbNoIgnitionStateTimeout = bulbNoIgnitionCoolingInterval;
			rightBulb.BulbNoIgnitionFanOnStateTimeout = bulbNoIgnitionFanOnInterval;
			// Elapsed runs StateMachine on a thread-pool thread every second, repeating because
			// AutoReset is true.
			bulbStateTimer = new System.Timers.Timer();
			bulbStateTimer.Elapsed += new ElapsedEventHandler(StateMachine);
			bulbStateTimer.Interval = bulbStateTimerInterval.TotalMilliseconds;
			bulbStateTimer.AutoReset = true;
			// The shared timer starts before each bulb's own StartTick call.
			bulbStateTimer.Start();
			leftBulb.StartTick();
			rightBulb.StartTick();
		}

		/// <summary>
		/// Sets up input boxes, dialogs and the post-print timer. It needs motionControl, carriage
		/// and configObject, so it must run after those are initialized.
		/// </summary>
		private void InitMainGUI()
		{
			// The four Setup calls come first, so the millimetre assignments below are applied
			// after them on a metric machine.
			SetupPositionBoxes();
			SetupGapBoxes();
			SetupMotionBoxes();
			SetupVacuumBoxes();
			if (metricMachine)
			{
				SetMetricLabels();
				// Ten conversion boxes switch to millimetres. Boxes not listed keep whatever units
				// the setup calls gave them.
				horizontalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				verticalCopyGap_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				leftMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				topMediaEdge_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				vac0Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				vac1Setting_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				vac0Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				vac1Reading_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				sendGantryAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
				sendCarriageAbsolute_MetricEnglishConversionTextBox.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
			}
			modalPrintDialog = new IrisModalPrintDialog();
			// The print dialog's stop button is routed to StopPrint.
			modalPrintDialog.StopButtonClickEvent += new EventHandler<EventArgs>(StopPrint);
			gantryProfileDialog = new GantryProfilingDialog(motionControl, configObject);
			gantryProfileDialog.ProfilingCanceled += new EventHandler(gantryProfileDialog_ProfilingCanceled);
			gantryProfileDialog.ProfilingDone += new EventHandler(gantryProfileDialog_ProfilingDone);
			SplitBulbModes();
			// The homing wait dialog is built on motionControl and is used by InitIris right after
			// this method returns.
			homeWaitDialog = new MotionHomeWaitDialog(motionControl);
			voltageCalibrationDialog = new VoltageCalibrationDialog(carriage.CarriageController.VoltageController);
			// The post-print timer is only configured here, with its interval taken from
			// configuration. It is not started.
			postPrintTimeoutTimer = new Timer();
			postPrintTimeoutTimer.Tick += new EventHandler(PostPrintTimeout);
			postPrintTimeoutTimer.Interval = (int)configObject.GuiSettings.PostPrintTimeout.TotalMilliseconds;
			// On a non-white machine, the recirculation check box and both white-emptying buttons
			// are disabled through GUITools.ControlSetEnabled.
			if (!whiteMachine)
			{
				GUITools.ControlSetEnabled(this, enableRecirculation_CheckBox, false);
				GUITools.ControlSetEnabled(this, startEmptyingWhite_Button, false);
				GUITools.ControlSetEnabled(this, cancelEmptyingWhite_Button, false);
			}
			// The two head temperature boxes show the target temperatures of ink supplies 0 and 1
			// from configuration.
			headTemp0Setting_NumericTextBox.Value = configObject.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees;
			headTemp1Setting_NumericTextBox.Value = configObject.InkModuleSettings.Settings.SupplySettings.Supply1.Settings.TargetDegrees;
		}

		/// <summary>
		/// Sets both boxes to inches, then gives each its own limits. For example, a call with (10,
		/// 0, 5, 1) leaves the first box limited to 0 to 10 and the second to 1 to 5.
		/// </summary>
		private void SetupMetricEnglishBoxes(MetricEnglishConversionTextBox first, MetricEnglishConversionTextBox second, double fMax, double fMin, double sMax, double sMin)
		{
			first.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
			second.Units = MetricEnglishConversionTextBox.ConversionUnits.Inches;
			first.Maximum = fMax;
			first.Minimum = fMin;
			second.Maximum = sMax;
			second.Minimum = sMin;
		}
	}
}
