namespace VeltaDex.Iris
{
	partial class IrisGUI
	{
		/// <summary>
		/// Creates the controls, sets their first values, and only then wires the handlers, which
		/// need the configuration the constructor loads after this runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.isiFile_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.tending_TabPage = new System.Windows.Forms.TabPage();
			this.option_TabPage = new System.Windows.Forms.TabPage();
			this.diagnostic_TabPage = new System.Windows.Forms.TabPage();
			this.gui_TabControl = new System.Windows.Forms.TabControl();
			this.headData_DataGridView = new System.Windows.Forms.DataGridView();
			this.motion_TabPage = new System.Windows.Forms.TabPage();
			this.sendCarriageAbsolute_Button = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.maskFile_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.savePrintSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.printSetup_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.printSetup_SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.status_RichTextBox = new System.Windows.Forms.RichTextBox();
			this.setupMenu_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.alignHeadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.iSISupportWebsiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.parkCarriage_Button = new System.Windows.Forms.Button();
			this.sendGantryAbsolute_Button = new System.Windows.Forms.Button();
			this.waveform_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.homeGantry_Button = new System.Windows.Forms.Button();
			this.homeCarriage_Button = new System.Windows.Forms.Button();
			this.enableCarriageYaw_CheckBox = new System.Windows.Forms.CheckBox();
			this.printModeFilter_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.setupBulbModesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.enableGantryOrthagonality_CheckBox = new System.Windows.Forms.CheckBox();
			this.parkGantry_Button = new System.Windows.Forms.Button();
			this.profileGantry_Button = new System.Windows.Forms.Button();
			this.getScrewPitchData_Button = new System.Windows.Forms.Button();
			this.updateVeltevikFirmware_Button = new System.Windows.Forms.Button();
			this.simulateGantryPrint_Button = new System.Windows.Forms.Button();
			this.calibrateCarriage_Button = new System.Windows.Forms.Button();
			this.gantryMove_Label = new System.Windows.Forms.Label();
			this.carriageMove_Label = new System.Windows.Forms.Label();
			this.rightLampStatusTending_TextBox = new System.Windows.Forms.TextBox();
			this.leftLampStatusTending_TextBox = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.tankData_DataGridView = new System.Windows.Forms.DataGridView();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.water0Temp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.profileVoltages_Button = new System.Windows.Forms.Button();
			this.label29 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.v39Reading_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.inkManagement_GroupBox = new System.Windows.Forms.GroupBox();
			this.runPump_IntegerTextBox = new VeltaDex.GUIControls.IntegerTextBox();
			this.enableRecirculation_CheckBox = new System.Windows.Forms.CheckBox();
			this.cancelEmptyingWhite_Button = new System.Windows.Forms.Button();
			this.startEmptyingWhite_Button = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.inkManagementTank_ComboBox = new System.Windows.Forms.ComboBox();
			this.enableAutoFill_CheckBox = new System.Windows.Forms.CheckBox();
			this.runPump_Button = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.firePrinthead_Button = new System.Windows.Forms.Button();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.simulateCarriageMovement_Button = new System.Windows.Forms.Button();
			this.stopCarriageSimulation_Button = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.label34 = new System.Windows.Forms.Label();
			this.water0OutTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label30 = new System.Windows.Forms.Label();
			this.water0InTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.headTemp0Setting_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label37 = new System.Windows.Forms.Label();
			this.vac0_Label = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.vac1_Label = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.headTemp1Setting_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.water1InTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.label21 = new System.Windows.Forms.Label();
			this.label36 = new System.Windows.Forms.Label();
			this.label38 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.water1OutTemp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.water1Temp_NumericTextBox = new VeltaDex.GUIControls.NumericTextBox();
			this.vac0Setting_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.vac0Reading_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.vac1Reading_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.vac1Setting_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.printQueue_TabPage = new System.Windows.Forms.TabPage();
			this.printQuality_Label = new System.Windows.Forms.Label();
			this.printQuality_ComboBox = new System.Windows.Forms.ComboBox();
			this.vCopyGap_Label = new System.Windows.Forms.Label();
			this.hCopyGap_Label = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.verticalCopies_NumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.purgeColor_Button = new System.Windows.Forms.Button();
			this.label31 = new System.Windows.Forms.Label();
			this.label35 = new System.Windows.Forms.Label();
			this.purgeWhite_Button = new System.Windows.Forms.Button();
			this.topEdge_Label = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.horizontalCopies_NumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.label32 = new System.Windows.Forms.Label();
			this.biLampMode_ComboBox = new System.Windows.Forms.ComboBox();
			this.enableUVBulb_Button = new System.Windows.Forms.Button();
			this.leftEdge_Label = new System.Windows.Forms.Label();
			this.disableUVBulb_Button = new System.Windows.Forms.Button();
			this.label27 = new System.Windows.Forms.Label();
			this.leftLampStatus_TextBox = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.rightLampStatus_TextBox = new System.Windows.Forms.TextBox();
			this.uniLampMode_ComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.jetIDFront_Button = new System.Windows.Forms.Button();
			this.imagePath_TextBox = new System.Windows.Forms.TextBox();
			this.label26 = new System.Windows.Forms.Label();
			this.browseImage_Button = new System.Windows.Forms.Button();
			this.preview_PictureBox = new System.Windows.Forms.PictureBox();
			this.startPrint_Button = new System.Windows.Forms.Button();
			this.imageInfo_TextBox = new System.Windows.Forms.TextBox();
			this.headNum_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headName_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headTempReading_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headTempSetting_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fireVoltageReading_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fireVoltageAdjustment_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.targetVoltage_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.printDirection_ComboBox = new System.Windows.Forms.ComboBox();
			this.label22 = new System.Windows.Forms.Label();
			this.vacuum0_GroupBox = new System.Windows.Forms.GroupBox();
			this.tankColor_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tankTemp_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tankTempSetting_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.inkLevel_DataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.vacuum1_GroupBox = new System.Windows.Forms.GroupBox();
			this.preview_TabControl = new System.Windows.Forms.TabControl();
			this.preview_TabPage = new System.Windows.Forms.TabPage();
			this.layout_TabPage = new System.Windows.Forms.TabPage();
			this.layout_PictureBox = new System.Windows.Forms.PictureBox();
			this.topMediaEdge_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.leftMediaEdge_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.horizontalCopyGap_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.verticalCopyGap_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.sendGantryAbsolute_MetricEnglishConversionTextBox = new VeltaDex.GUIControls.MetricEnglishConversionTextBox();
			this.bleedPurgeWhite_Button = new System.Windows.Forms.Button();
			this.bleedPurgeColor_Button = new System.Windows.Forms.Button();
			this.resetHeaterBoard_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// isiFile_OpenFileDialog
			// 
			this.isiFile_OpenFileDialog.Filter = "ISI images (*.isi;*.ism)|*.isi;*.ism";
			// 
			// tending_TabPage
			// 
			this.tending_TabPage.Text = "Tending";
			this.tending_TabPage.Name = "tending_TabPage";
			this.tending_TabPage.UseVisualStyleBackColor = true;
			// 
			// option_TabPage
			// 
			this.option_TabPage.Text = "Options";
			this.option_TabPage.Name = "option_TabPage";
			this.option_TabPage.UseVisualStyleBackColor = true;
			// 
			// diagnostic_TabPage
			// 
			this.diagnostic_TabPage.Text = "Diagnostics";
			this.diagnostic_TabPage.Name = "diagnostic_TabPage";
			this.diagnostic_TabPage.UseVisualStyleBackColor = true;
			// 
			// gui_TabControl
			// 
			this.gui_TabControl.Name = "gui_TabControl";
			this.gui_TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// headData_DataGridView
			// 
			this.headData_DataGridView.Name = "headData_DataGridView";
			this.headData_DataGridView.Location = new System.Drawing.Point(10, 10);
			this.headData_DataGridView.Size = new System.Drawing.Size(620, 200);
			this.headData_DataGridView.AllowUserToAddRows = false;
			this.headData_DataGridView.AllowUserToDeleteRows = false;
			this.headData_DataGridView.VirtualMode = true;
			this.headData_DataGridView.RowHeadersVisible = false;
			this.headData_DataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.headData_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.headNum_DataGridViewColumn, this.headName_DataGridViewColumn, this.headTempReading_DataGridViewColumn, this.headTempSetting_DataGridViewColumn, this.fireVoltageReading_DataGridViewColumn, this.fireVoltageAdjustment_DataGridViewColumn, this.targetVoltage_DataGridViewColumn });
			// 
			// motion_TabPage
			// 
			this.motion_TabPage.Text = "Motion";
			this.motion_TabPage.Name = "motion_TabPage";
			this.motion_TabPage.UseVisualStyleBackColor = true;
			// 
			// sendCarriageAbsolute_Button
			// 
			this.sendCarriageAbsolute_Button.Name = "sendCarriageAbsolute_Button";
			this.sendCarriageAbsolute_Button.Location = new System.Drawing.Point(330, 112);
			this.sendCarriageAbsolute_Button.Size = new System.Drawing.Size(130, 25);
			this.sendCarriageAbsolute_Button.Text = "Move carriage";
			// 
			// statusStrip1
			// 
			this.statusStrip1.Name = "statusStrip1";
			// 
			// maskFile_OpenFileDialog
			// 
			this.maskFile_OpenFileDialog.Filter = "Masks (*.isi)|*.isi";
			// 
			// menuStrip1
			// 
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItem1, this.setupMenu_ToolStripMenuItem, this.helpToolStripMenuItem });
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Text = "File";
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.savePrintSetupToolStripMenuItem, this.loadToolStripMenuItem, this.exitToolStripMenuItem1 });
			// 
			// savePrintSetupToolStripMenuItem
			// 
			this.savePrintSetupToolStripMenuItem.Name = "savePrintSetupToolStripMenuItem";
			this.savePrintSetupToolStripMenuItem.Text = "Save print setup...";
			// 
			// loadToolStripMenuItem
			// 
			this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
			this.loadToolStripMenuItem.Text = "Load print setup...";
			// 
			// printSetup_OpenFileDialog
			// 
			this.printSetup_OpenFileDialog.Filter = "Print setups (*.config)|*.config";
			// 
			// exitToolStripMenuItem1
			// 
			this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
			this.exitToolStripMenuItem1.Text = "Exit";
			// 
			// printSetup_SaveFileDialog
			// 
			this.printSetup_SaveFileDialog.Filter = "Print setups (*.config)|*.config";
			this.printSetup_SaveFileDialog.DefaultExt = "config";
			// 
			// status_RichTextBox
			// 
			this.status_RichTextBox.Name = "status_RichTextBox";
			this.status_RichTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.status_RichTextBox.Height = 140;
			this.status_RichTextBox.ReadOnly = true;
			// 
			// setupMenu_ToolStripMenuItem
			// 
			this.setupMenu_ToolStripMenuItem.Name = "setupMenu_ToolStripMenuItem";
			this.setupMenu_ToolStripMenuItem.Text = "Setup";
			this.setupMenu_ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.alignHeadsToolStripMenuItem, this.setupBulbModesToolStripMenuItem, this.optionsToolStripMenuItem });
			// 
			// alignHeadsToolStripMenuItem
			// 
			this.alignHeadsToolStripMenuItem.Name = "alignHeadsToolStripMenuItem";
			this.alignHeadsToolStripMenuItem.Text = "Align heads...";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Text = "Help";
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.iSISupportWebsiteToolStripMenuItem, this.aboutToolStripMenuItem });
			// 
			// iSISupportWebsiteToolStripMenuItem
			// 
			this.iSISupportWebsiteToolStripMenuItem.Name = "iSISupportWebsiteToolStripMenuItem";
			this.iSISupportWebsiteToolStripMenuItem.Text = "Support website";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Text = "About...";
			// 
			// parkCarriage_Button
			// 
			this.parkCarriage_Button.Name = "parkCarriage_Button";
			this.parkCarriage_Button.Location = new System.Drawing.Point(10, 42);
			this.parkCarriage_Button.Size = new System.Drawing.Size(150, 25);
			this.parkCarriage_Button.Text = "Park carriage";
			// 
			// sendGantryAbsolute_Button
			// 
			this.sendGantryAbsolute_Button.Name = "sendGantryAbsolute_Button";
			this.sendGantryAbsolute_Button.Location = new System.Drawing.Point(330, 144);
			this.sendGantryAbsolute_Button.Size = new System.Drawing.Size(130, 25);
			this.sendGantryAbsolute_Button.Text = "Move gantry";
			// 
			// waveform_OpenFileDialog
			// 
			this.waveform_OpenFileDialog.Filter = "All files (*.*)|*.*";
			// 
			// homeGantry_Button
			// 
			this.homeGantry_Button.Name = "homeGantry_Button";
			this.homeGantry_Button.Location = new System.Drawing.Point(170, 10);
			this.homeGantry_Button.Size = new System.Drawing.Size(150, 25);
			this.homeGantry_Button.Text = "Home gantry";
			// 
			// homeCarriage_Button
			// 
			this.homeCarriage_Button.Name = "homeCarriage_Button";
			this.homeCarriage_Button.Location = new System.Drawing.Point(10, 10);
			this.homeCarriage_Button.Size = new System.Drawing.Size(150, 25);
			this.homeCarriage_Button.Text = "Home carriage";
			// 
			// enableCarriageYaw_CheckBox
			// 
			this.enableCarriageYaw_CheckBox.Name = "enableCarriageYaw_CheckBox";
			this.enableCarriageYaw_CheckBox.Location = new System.Drawing.Point(10, 38);
			this.enableCarriageYaw_CheckBox.Size = new System.Drawing.Size(300, 22);
			this.enableCarriageYaw_CheckBox.Text = "Correct carriage yaw";
			// 
			// printModeFilter_ToolTip
			// 
			// 
			// setupBulbModesToolStripMenuItem
			// 
			this.setupBulbModesToolStripMenuItem.Name = "setupBulbModesToolStripMenuItem";
			this.setupBulbModesToolStripMenuItem.Text = "Bulb modes...";
			// 
			// enableGantryOrthagonality_CheckBox
			// 
			this.enableGantryOrthagonality_CheckBox.Name = "enableGantryOrthagonality_CheckBox";
			this.enableGantryOrthagonality_CheckBox.Location = new System.Drawing.Point(10, 10);
			this.enableGantryOrthagonality_CheckBox.Size = new System.Drawing.Size(300, 22);
			this.enableGantryOrthagonality_CheckBox.Text = "Correct gantry orthogonality";
			// 
			// parkGantry_Button
			// 
			this.parkGantry_Button.Name = "parkGantry_Button";
			this.parkGantry_Button.Location = new System.Drawing.Point(170, 42);
			this.parkGantry_Button.Size = new System.Drawing.Size(150, 25);
			this.parkGantry_Button.Text = "Park gantry";
			// 
			// profileGantry_Button
			// 
			this.profileGantry_Button.Name = "profileGantry_Button";
			this.profileGantry_Button.Location = new System.Drawing.Point(10, 186);
			this.profileGantry_Button.Size = new System.Drawing.Size(150, 25);
			this.profileGantry_Button.Text = "Profile gantry";
			// 
			// getScrewPitchData_Button
			// 
			this.getScrewPitchData_Button.Name = "getScrewPitchData_Button";
			this.getScrewPitchData_Button.Location = new System.Drawing.Point(170, 186);
			this.getScrewPitchData_Button.Size = new System.Drawing.Size(150, 25);
			this.getScrewPitchData_Button.Text = "Screw pitch data";
			// 
			// updateVeltevikFirmware_Button
			// 
			this.updateVeltevikFirmware_Button.Name = "updateVeltevikFirmware_Button";
			this.updateVeltevikFirmware_Button.Location = new System.Drawing.Point(170, 218);
			this.updateVeltevikFirmware_Button.Size = new System.Drawing.Size(150, 25);
			this.updateVeltevikFirmware_Button.Text = "Update motion program";
			// 
			// simulateGantryPrint_Button
			// 
			this.simulateGantryPrint_Button.Name = "simulateGantryPrint_Button";
			this.simulateGantryPrint_Button.Location = new System.Drawing.Point(10, 218);
			this.simulateGantryPrint_Button.Size = new System.Drawing.Size(150, 25);
			this.simulateGantryPrint_Button.Text = "Simulate gantry print";
			// 
			// calibrateCarriage_Button
			// 
			this.calibrateCarriage_Button.Name = "calibrateCarriage_Button";
			this.calibrateCarriage_Button.Location = new System.Drawing.Point(10, 74);
			this.calibrateCarriage_Button.Size = new System.Drawing.Size(150, 25);
			this.calibrateCarriage_Button.Text = "Calibrate carriage";
			// 
			// gantryMove_Label
			// 
			this.gantryMove_Label.Name = "gantryMove_Label";
			this.gantryMove_Label.Location = new System.Drawing.Point(240, 149);
			this.gantryMove_Label.Size = new System.Drawing.Size(80, 18);
			this.gantryMove_Label.Text = "inches";
			// 
			// carriageMove_Label
			// 
			this.carriageMove_Label.Name = "carriageMove_Label";
			this.carriageMove_Label.Location = new System.Drawing.Point(240, 117);
			this.carriageMove_Label.Size = new System.Drawing.Size(80, 18);
			this.carriageMove_Label.Text = "inches";
			// 
			// rightLampStatusTending_TextBox
			// 
			this.rightLampStatusTending_TextBox.Name = "rightLampStatusTending_TextBox";
			this.rightLampStatusTending_TextBox.Location = new System.Drawing.Point(730, 270);
			this.rightLampStatusTending_TextBox.Size = new System.Drawing.Size(140, 20);
			this.rightLampStatusTending_TextBox.ReadOnly = true;
			// 
			// leftLampStatusTending_TextBox
			// 
			this.leftLampStatusTending_TextBox.Name = "leftLampStatusTending_TextBox";
			this.leftLampStatusTending_TextBox.Location = new System.Drawing.Point(730, 244);
			this.leftLampStatusTending_TextBox.Size = new System.Drawing.Size(140, 20);
			this.leftLampStatusTending_TextBox.ReadOnly = true;
			// 
			// label15
			// 
			this.label15.Name = "label15";
			this.label15.Location = new System.Drawing.Point(10, 471);
			this.label15.Size = new System.Drawing.Size(130, 18);
			this.label15.Text = "Right lamp";
			// 
			// label13
			// 
			this.label13.Name = "label13";
			this.label13.Location = new System.Drawing.Point(10, 443);
			this.label13.Size = new System.Drawing.Size(130, 18);
			this.label13.Text = "Left lamp";
			// 
			// tankData_DataGridView
			// 
			this.tankData_DataGridView.Name = "tankData_DataGridView";
			this.tankData_DataGridView.Location = new System.Drawing.Point(10, 220);
			this.tankData_DataGridView.Size = new System.Drawing.Size(620, 140);
			this.tankData_DataGridView.AllowUserToAddRows = false;
			this.tankData_DataGridView.AllowUserToDeleteRows = false;
			this.tankData_DataGridView.VirtualMode = true;
			this.tankData_DataGridView.RowHeadersVisible = false;
			this.tankData_DataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.tankData_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.tankColor_DataGridViewColumn, this.tankTemp_DataGridViewColumn, this.tankTempSetting_DataGridViewColumn, this.inkLevel_DataGridViewColumn });
			// 
			// label1
			// 
			this.label1.Name = "label1";
			this.label1.Location = new System.Drawing.Point(10, 13);
			this.label1.Size = new System.Drawing.Size(130, 18);
			this.label1.Text = "Image";
			// 
			// label5
			// 
			this.label5.Name = "label5";
			this.label5.Location = new System.Drawing.Point(10, 247);
			this.label5.Size = new System.Drawing.Size(130, 18);
			this.label5.Text = "Top media edge";
			// 
			// water0Temp_NumericTextBox
			// 
			this.water0Temp_NumericTextBox.Name = "water0Temp_NumericTextBox";
			this.water0Temp_NumericTextBox.Location = new System.Drawing.Point(800, 62);
			this.water0Temp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water0Temp_NumericTextBox.ReadOnly = true;
			// 
			// label12
			// 
			this.label12.Name = "label12";
			this.label12.Location = new System.Drawing.Point(10, 415);
			this.label12.Size = new System.Drawing.Size(130, 18);
			this.label12.Text = "Bidirectional lamps";
			// 
			// profileVoltages_Button
			// 
			this.profileVoltages_Button.Name = "profileVoltages_Button";
			this.profileVoltages_Button.Location = new System.Drawing.Point(170, 10);
			this.profileVoltages_Button.Size = new System.Drawing.Size(150, 25);
			this.profileVoltages_Button.Text = "Profile voltages";
			// 
			// label29
			// 
			this.label29.Name = "label29";
			this.label29.Location = new System.Drawing.Point(645, 273);
			this.label29.Size = new System.Drawing.Size(80, 18);
			this.label29.Text = "Right lamp";
			// 
			// label25
			// 
			this.label25.Name = "label25";
			this.label25.Location = new System.Drawing.Point(645, 169);
			this.label25.Size = new System.Drawing.Size(150, 18);
			this.label25.Text = "Water 1 in (°C)";
			// 
			// v39Reading_NumericTextBox
			// 
			this.v39Reading_NumericTextBox.Name = "v39Reading_NumericTextBox";
			this.v39Reading_NumericTextBox.Location = new System.Drawing.Point(800, 218);
			this.v39Reading_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.v39Reading_NumericTextBox.ReadOnly = true;
			// 
			// inkManagement_GroupBox
			// 
			this.inkManagement_GroupBox.Name = "inkManagement_GroupBox";
			this.inkManagement_GroupBox.Location = new System.Drawing.Point(410, 370);
			this.inkManagement_GroupBox.Size = new System.Drawing.Size(360, 110);
			this.inkManagement_GroupBox.Text = "Ink management";
			// 
			// runPump_IntegerTextBox
			// 
			this.runPump_IntegerTextBox.Name = "runPump_IntegerTextBox";
			this.runPump_IntegerTextBox.Location = new System.Drawing.Point(172, 20);
			this.runPump_IntegerTextBox.Size = new System.Drawing.Size(60, 20);
			// 
			// enableRecirculation_CheckBox
			// 
			this.enableRecirculation_CheckBox.Name = "enableRecirculation_CheckBox";
			this.enableRecirculation_CheckBox.Location = new System.Drawing.Point(125, 48);
			this.enableRecirculation_CheckBox.Size = new System.Drawing.Size(120, 22);
			this.enableRecirculation_CheckBox.Text = "Recirculation";
			// 
			// cancelEmptyingWhite_Button
			// 
			this.cancelEmptyingWhite_Button.Name = "cancelEmptyingWhite_Button";
			this.cancelEmptyingWhite_Button.Location = new System.Drawing.Point(183, 76);
			this.cancelEmptyingWhite_Button.Size = new System.Drawing.Size(165, 25);
			this.cancelEmptyingWhite_Button.Text = "Cancel emptying";
			// 
			// startEmptyingWhite_Button
			// 
			this.startEmptyingWhite_Button.Name = "startEmptyingWhite_Button";
			this.startEmptyingWhite_Button.Location = new System.Drawing.Point(8, 76);
			this.startEmptyingWhite_Button.Size = new System.Drawing.Size(165, 25);
			this.startEmptyingWhite_Button.Text = "Start emptying white";
			// 
			// label2
			// 
			this.label2.Name = "label2";
			this.label2.Location = new System.Drawing.Point(10, 191);
			this.label2.Size = new System.Drawing.Size(130, 18);
			this.label2.Text = "Direction";
			// 
			// inkManagementTank_ComboBox
			// 
			this.inkManagementTank_ComboBox.Name = "inkManagementTank_ComboBox";
			this.inkManagementTank_ComboBox.Location = new System.Drawing.Point(50, 20);
			this.inkManagementTank_ComboBox.Size = new System.Drawing.Size(90, 21);
			this.inkManagementTank_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// enableAutoFill_CheckBox
			// 
			this.enableAutoFill_CheckBox.Name = "enableAutoFill_CheckBox";
			this.enableAutoFill_CheckBox.Location = new System.Drawing.Point(8, 48);
			this.enableAutoFill_CheckBox.Size = new System.Drawing.Size(110, 22);
			this.enableAutoFill_CheckBox.Text = "Auto-fill";
			// 
			// runPump_Button
			// 
			this.runPump_Button.Name = "runPump_Button";
			this.runPump_Button.Location = new System.Drawing.Point(238, 18);
			this.runPump_Button.Size = new System.Drawing.Size(110, 25);
			this.runPump_Button.Text = "Run pump";
			// 
			// label6
			// 
			this.label6.Name = "label6";
			this.label6.Location = new System.Drawing.Point(10, 275);
			this.label6.Size = new System.Drawing.Size(130, 18);
			this.label6.Text = "Horizontal copies";
			// 
			// firePrinthead_Button
			// 
			this.firePrinthead_Button.Name = "firePrinthead_Button";
			this.firePrinthead_Button.Location = new System.Drawing.Point(10, 10);
			this.firePrinthead_Button.Size = new System.Drawing.Size(150, 25);
			this.firePrinthead_Button.Text = "Fire printheads";
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Text = "Options...";
			// 
			// simulateCarriageMovement_Button
			// 
			this.simulateCarriageMovement_Button.Name = "simulateCarriageMovement_Button";
			this.simulateCarriageMovement_Button.Location = new System.Drawing.Point(10, 250);
			this.simulateCarriageMovement_Button.Size = new System.Drawing.Size(150, 25);
			this.simulateCarriageMovement_Button.Text = "Simulate carriage";
			// 
			// stopCarriageSimulation_Button
			// 
			this.stopCarriageSimulation_Button.Name = "stopCarriageSimulation_Button";
			this.stopCarriageSimulation_Button.Location = new System.Drawing.Point(170, 250);
			this.stopCarriageSimulation_Button.Size = new System.Drawing.Size(150, 25);
			this.stopCarriageSimulation_Button.Text = "Stop simulation";
			// 
			// label7
			// 
			this.label7.Name = "label7";
			this.label7.Location = new System.Drawing.Point(10, 303);
			this.label7.Size = new System.Drawing.Size(130, 18);
			this.label7.Text = "Vertical copies";
			// 
			// label34
			// 
			this.label34.Name = "label34";
			this.label34.Location = new System.Drawing.Point(8, 23);
			this.label34.Size = new System.Drawing.Size(40, 18);
			this.label34.Text = "Tank";
			// 
			// water0OutTemp_NumericTextBox
			// 
			this.water0OutTemp_NumericTextBox.Name = "water0OutTemp_NumericTextBox";
			this.water0OutTemp_NumericTextBox.Location = new System.Drawing.Point(800, 114);
			this.water0OutTemp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water0OutTemp_NumericTextBox.ReadOnly = true;
			// 
			// label30
			// 
			this.label30.Name = "label30";
			this.label30.Location = new System.Drawing.Point(8, 21);
			this.label30.Size = new System.Drawing.Size(50, 18);
			this.label30.Text = "Target";
			// 
			// water0InTemp_NumericTextBox
			// 
			this.water0InTemp_NumericTextBox.Name = "water0InTemp_NumericTextBox";
			this.water0InTemp_NumericTextBox.Location = new System.Drawing.Point(800, 88);
			this.water0InTemp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water0InTemp_NumericTextBox.ReadOnly = true;
			// 
			// headTemp0Setting_NumericTextBox
			// 
			this.headTemp0Setting_NumericTextBox.Name = "headTemp0Setting_NumericTextBox";
			this.headTemp0Setting_NumericTextBox.Location = new System.Drawing.Point(800, 10);
			this.headTemp0Setting_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			// 
			// label37
			// 
			this.label37.Name = "label37";
			this.label37.Location = new System.Drawing.Point(10, 149);
			this.label37.Size = new System.Drawing.Size(130, 18);
			this.label37.Text = "Gantry position";
			// 
			// vac0_Label
			// 
			this.vac0_Label.Name = "vac0_Label";
			this.vac0_Label.Location = new System.Drawing.Point(125, 21);
			this.vac0_Label.Size = new System.Drawing.Size(62, 40);
			this.vac0_Label.Text = "inches of H2O";
			// 
			// label24
			// 
			this.label24.Name = "label24";
			this.label24.Location = new System.Drawing.Point(645, 143);
			this.label24.Size = new System.Drawing.Size(150, 18);
			this.label24.Text = "Head water 1 (°C)";
			// 
			// label17
			// 
			this.label17.Name = "label17";
			this.label17.Location = new System.Drawing.Point(645, 39);
			this.label17.Size = new System.Drawing.Size(150, 18);
			this.label17.Text = "Head group 1 (°C)";
			// 
			// vac1_Label
			// 
			this.vac1_Label.Name = "vac1_Label";
			this.vac1_Label.Location = new System.Drawing.Point(125, 21);
			this.vac1_Label.Size = new System.Drawing.Size(62, 40);
			this.vac1_Label.Text = "inches of H2O";
			// 
			// label8
			// 
			this.label8.Name = "label8";
			this.label8.Location = new System.Drawing.Point(10, 331);
			this.label8.Size = new System.Drawing.Size(130, 18);
			this.label8.Text = "Horizontal copy gap";
			// 
			// headTemp1Setting_NumericTextBox
			// 
			this.headTemp1Setting_NumericTextBox.Name = "headTemp1Setting_NumericTextBox";
			this.headTemp1Setting_NumericTextBox.Location = new System.Drawing.Point(800, 36);
			this.headTemp1Setting_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			// 
			// water1InTemp_NumericTextBox
			// 
			this.water1InTemp_NumericTextBox.Name = "water1InTemp_NumericTextBox";
			this.water1InTemp_NumericTextBox.Location = new System.Drawing.Point(800, 166);
			this.water1InTemp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water1InTemp_NumericTextBox.ReadOnly = true;
			// 
			// label21
			// 
			this.label21.Name = "label21";
			this.label21.Location = new System.Drawing.Point(645, 91);
			this.label21.Size = new System.Drawing.Size(150, 18);
			this.label21.Text = "Water 0 in (°C)";
			// 
			// label36
			// 
			this.label36.Name = "label36";
			this.label36.Location = new System.Drawing.Point(10, 117);
			this.label36.Size = new System.Drawing.Size(130, 18);
			this.label36.Text = "Carriage position";
			// 
			// label38
			// 
			this.label38.Name = "label38";
			this.label38.Location = new System.Drawing.Point(10, 48);
			this.label38.Size = new System.Drawing.Size(500, 18);
			this.label38.Text = "Fire printheads spits every head; Profile voltages calibrates the head supplies.";
			// 
			// label16
			// 
			this.label16.Name = "label16";
			this.label16.Location = new System.Drawing.Point(645, 13);
			this.label16.Size = new System.Drawing.Size(150, 18);
			this.label16.Text = "Head group 0 (°C)";
			// 
			// water1OutTemp_NumericTextBox
			// 
			this.water1OutTemp_NumericTextBox.Name = "water1OutTemp_NumericTextBox";
			this.water1OutTemp_NumericTextBox.Location = new System.Drawing.Point(800, 192);
			this.water1OutTemp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water1OutTemp_NumericTextBox.ReadOnly = true;
			// 
			// water1Temp_NumericTextBox
			// 
			this.water1Temp_NumericTextBox.Name = "water1Temp_NumericTextBox";
			this.water1Temp_NumericTextBox.Location = new System.Drawing.Point(800, 140);
			this.water1Temp_NumericTextBox.Size = new System.Drawing.Size(70, 20);
			this.water1Temp_NumericTextBox.ReadOnly = true;
			// 
			// vac0Setting_MetricEnglishConversionTextBox
			// 
			this.vac0Setting_MetricEnglishConversionTextBox.Name = "vac0Setting_MetricEnglishConversionTextBox";
			this.vac0Setting_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(63, 18);
			this.vac0Setting_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(60, 20);
			// 
			// vac0Reading_MetricEnglishConversionTextBox
			// 
			this.vac0Reading_MetricEnglishConversionTextBox.Name = "vac0Reading_MetricEnglishConversionTextBox";
			this.vac0Reading_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(63, 46);
			this.vac0Reading_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(60, 20);
			this.vac0Reading_MetricEnglishConversionTextBox.ReadOnly = true;
			// 
			// vac1Reading_MetricEnglishConversionTextBox
			// 
			this.vac1Reading_MetricEnglishConversionTextBox.Name = "vac1Reading_MetricEnglishConversionTextBox";
			this.vac1Reading_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(63, 46);
			this.vac1Reading_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(60, 20);
			this.vac1Reading_MetricEnglishConversionTextBox.ReadOnly = true;
			// 
			// vac1Setting_MetricEnglishConversionTextBox
			// 
			this.vac1Setting_MetricEnglishConversionTextBox.Name = "vac1Setting_MetricEnglishConversionTextBox";
			this.vac1Setting_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(63, 18);
			this.vac1Setting_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(60, 20);
			// 
			// printQueue_TabPage
			// 
			this.printQueue_TabPage.Text = "Print queue";
			this.printQueue_TabPage.Name = "printQueue_TabPage";
			this.printQueue_TabPage.UseVisualStyleBackColor = true;
			// 
			// printQuality_Label
			// 
			this.printQuality_Label.Name = "printQuality_Label";
			this.printQuality_Label.Location = new System.Drawing.Point(10, 163);
			this.printQuality_Label.Size = new System.Drawing.Size(130, 18);
			this.printQuality_Label.Text = "Quality";
			// 
			// printQuality_ComboBox
			// 
			this.printQuality_ComboBox.Name = "printQuality_ComboBox";
			this.printQuality_ComboBox.Location = new System.Drawing.Point(145, 160);
			this.printQuality_ComboBox.Size = new System.Drawing.Size(190, 21);
			this.printQuality_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// vCopyGap_Label
			// 
			this.vCopyGap_Label.Name = "vCopyGap_Label";
			this.vCopyGap_Label.Location = new System.Drawing.Point(250, 359);
			this.vCopyGap_Label.Size = new System.Drawing.Size(80, 18);
			this.vCopyGap_Label.Text = "inches";
			// 
			// hCopyGap_Label
			// 
			this.hCopyGap_Label.Name = "hCopyGap_Label";
			this.hCopyGap_Label.Location = new System.Drawing.Point(250, 331);
			this.hCopyGap_Label.Size = new System.Drawing.Size(80, 18);
			this.hCopyGap_Label.Text = "inches";
			// 
			// label33
			// 
			this.label33.Name = "label33";
			this.label33.Location = new System.Drawing.Point(8, 49);
			this.label33.Size = new System.Drawing.Size(50, 18);
			this.label33.Text = "Reading";
			// 
			// verticalCopies_NumericUpDown
			// 
			this.verticalCopies_NumericUpDown.Name = "verticalCopies_NumericUpDown";
			this.verticalCopies_NumericUpDown.Location = new System.Drawing.Point(145, 300);
			this.verticalCopies_NumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.verticalCopies_NumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.verticalCopies_NumericUpDown.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.verticalCopies_NumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// purgeColor_Button
			// 
			this.purgeColor_Button.Name = "purgeColor_Button";
			this.purgeColor_Button.Location = new System.Drawing.Point(10, 490);
			this.purgeColor_Button.Size = new System.Drawing.Size(140, 25);
			this.purgeColor_Button.Text = "Purge colour";
			// 
			// label31
			// 
			this.label31.Name = "label31";
			this.label31.Location = new System.Drawing.Point(8, 49);
			this.label31.Size = new System.Drawing.Size(50, 18);
			this.label31.Text = "Reading";
			// 
			// label35
			// 
			this.label35.Name = "label35";
			this.label35.Location = new System.Drawing.Point(145, 23);
			this.label35.Size = new System.Drawing.Size(25, 18);
			this.label35.Text = "ms";
			// 
			// purgeWhite_Button
			// 
			this.purgeWhite_Button.Name = "purgeWhite_Button";
			this.purgeWhite_Button.Location = new System.Drawing.Point(155, 490);
			this.purgeWhite_Button.Size = new System.Drawing.Size(140, 25);
			this.purgeWhite_Button.Text = "Purge white";
			// 
			// topEdge_Label
			// 
			this.topEdge_Label.Name = "topEdge_Label";
			this.topEdge_Label.Location = new System.Drawing.Point(250, 247);
			this.topEdge_Label.Size = new System.Drawing.Size(80, 18);
			this.topEdge_Label.Text = "inches";
			// 
			// label28
			// 
			this.label28.Name = "label28";
			this.label28.Location = new System.Drawing.Point(645, 247);
			this.label28.Size = new System.Drawing.Size(80, 18);
			this.label28.Text = "Left lamp";
			// 
			// horizontalCopies_NumericUpDown
			// 
			this.horizontalCopies_NumericUpDown.Name = "horizontalCopies_NumericUpDown";
			this.horizontalCopies_NumericUpDown.Location = new System.Drawing.Point(145, 272);
			this.horizontalCopies_NumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.horizontalCopies_NumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.horizontalCopies_NumericUpDown.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
			this.horizontalCopies_NumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// label9
			// 
			this.label9.Name = "label9";
			this.label9.Location = new System.Drawing.Point(10, 359);
			this.label9.Size = new System.Drawing.Size(130, 18);
			this.label9.Text = "Vertical copy gap";
			// 
			// label32
			// 
			this.label32.Name = "label32";
			this.label32.Location = new System.Drawing.Point(8, 21);
			this.label32.Size = new System.Drawing.Size(50, 18);
			this.label32.Text = "Target";
			// 
			// biLampMode_ComboBox
			// 
			this.biLampMode_ComboBox.Name = "biLampMode_ComboBox";
			this.biLampMode_ComboBox.Location = new System.Drawing.Point(145, 412);
			this.biLampMode_ComboBox.Size = new System.Drawing.Size(190, 21);
			this.biLampMode_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// enableUVBulb_Button
			// 
			this.enableUVBulb_Button.Name = "enableUVBulb_Button";
			this.enableUVBulb_Button.Location = new System.Drawing.Point(10, 498);
			this.enableUVBulb_Button.Size = new System.Drawing.Size(130, 25);
			this.enableUVBulb_Button.Text = "Lamps on";
			// 
			// leftEdge_Label
			// 
			this.leftEdge_Label.Name = "leftEdge_Label";
			this.leftEdge_Label.Location = new System.Drawing.Point(250, 219);
			this.leftEdge_Label.Size = new System.Drawing.Size(80, 18);
			this.leftEdge_Label.Text = "inches";
			// 
			// disableUVBulb_Button
			// 
			this.disableUVBulb_Button.Name = "disableUVBulb_Button";
			this.disableUVBulb_Button.Location = new System.Drawing.Point(145, 498);
			this.disableUVBulb_Button.Size = new System.Drawing.Size(130, 25);
			this.disableUVBulb_Button.Text = "Lamps off";
			// 
			// label27
			// 
			this.label27.Name = "label27";
			this.label27.Location = new System.Drawing.Point(645, 221);
			this.label27.Size = new System.Drawing.Size(150, 18);
			this.label27.Text = "V39 supply (V)";
			// 
			// leftLampStatus_TextBox
			// 
			this.leftLampStatus_TextBox.Name = "leftLampStatus_TextBox";
			this.leftLampStatus_TextBox.Location = new System.Drawing.Point(145, 440);
			this.leftLampStatus_TextBox.Size = new System.Drawing.Size(190, 20);
			this.leftLampStatus_TextBox.ReadOnly = true;
			// 
			// label18
			// 
			this.label18.Name = "label18";
			this.label18.Location = new System.Drawing.Point(645, 65);
			this.label18.Size = new System.Drawing.Size(150, 18);
			this.label18.Text = "Head water 0 (°C)";
			// 
			// label10
			// 
			this.label10.Name = "label10";
			this.label10.Location = new System.Drawing.Point(10, 387);
			this.label10.Size = new System.Drawing.Size(130, 18);
			this.label10.Text = "Unidirectional lamps";
			// 
			// rightLampStatus_TextBox
			// 
			this.rightLampStatus_TextBox.Name = "rightLampStatus_TextBox";
			this.rightLampStatus_TextBox.Location = new System.Drawing.Point(145, 468);
			this.rightLampStatus_TextBox.Size = new System.Drawing.Size(190, 20);
			this.rightLampStatus_TextBox.ReadOnly = true;
			// 
			// uniLampMode_ComboBox
			// 
			this.uniLampMode_ComboBox.Name = "uniLampMode_ComboBox";
			this.uniLampMode_ComboBox.Location = new System.Drawing.Point(145, 384);
			this.uniLampMode_ComboBox.Size = new System.Drawing.Size(190, 21);
			this.uniLampMode_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// 
			// label3
			// 
			this.label3.Name = "label3";
			this.label3.Location = new System.Drawing.Point(10, 219);
			this.label3.Size = new System.Drawing.Size(130, 18);
			this.label3.Text = "Left media edge";
			// 
			// jetIDFront_Button
			// 
			this.jetIDFront_Button.Name = "jetIDFront_Button";
			this.jetIDFront_Button.Location = new System.Drawing.Point(145, 530);
			this.jetIDFront_Button.Size = new System.Drawing.Size(130, 25);
			this.jetIDFront_Button.Text = "Print jet ID";
			// 
			// imagePath_TextBox
			// 
			this.imagePath_TextBox.Name = "imagePath_TextBox";
			this.imagePath_TextBox.Location = new System.Drawing.Point(145, 10);
			this.imagePath_TextBox.Size = new System.Drawing.Size(190, 20);
			this.imagePath_TextBox.ReadOnly = true;
			// 
			// label26
			// 
			this.label26.Name = "label26";
			this.label26.Location = new System.Drawing.Point(645, 195);
			this.label26.Size = new System.Drawing.Size(150, 18);
			this.label26.Text = "Water 1 out (°C)";
			// 
			// browseImage_Button
			// 
			this.browseImage_Button.Name = "browseImage_Button";
			this.browseImage_Button.Location = new System.Drawing.Point(340, 8);
			this.browseImage_Button.Size = new System.Drawing.Size(70, 25);
			this.browseImage_Button.Text = "Browse...";
			// 
			// preview_PictureBox
			// 
			this.preview_PictureBox.Name = "preview_PictureBox";
			this.preview_PictureBox.Location = new System.Drawing.Point(3, 3);
			this.preview_PictureBox.Size = new System.Drawing.Size(526, 405);
			this.preview_PictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.preview_PictureBox.BackColor = System.Drawing.Color.White;
			// 
			// startPrint_Button
			// 
			this.startPrint_Button.Name = "startPrint_Button";
			this.startPrint_Button.Location = new System.Drawing.Point(10, 530);
			this.startPrint_Button.Size = new System.Drawing.Size(130, 25);
			this.startPrint_Button.Text = "Start print";
			// 
			// imageInfo_TextBox
			// 
			this.imageInfo_TextBox.Name = "imageInfo_TextBox";
			this.imageInfo_TextBox.Location = new System.Drawing.Point(10, 40);
			this.imageInfo_TextBox.Size = new System.Drawing.Size(400, 110);
			this.imageInfo_TextBox.Multiline = true;
			this.imageInfo_TextBox.ReadOnly = true;
			this.imageInfo_TextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			// 
			// headNum_DataGridViewColumn
			// 
			this.headNum_DataGridViewColumn.HeaderText = "Head";
			this.headNum_DataGridViewColumn.Name = "headNum_DataGridViewColumn";
			this.headNum_DataGridViewColumn.ReadOnly = true;
			// 
			// headName_DataGridViewColumn
			// 
			this.headName_DataGridViewColumn.HeaderText = "Name";
			this.headName_DataGridViewColumn.Name = "headName_DataGridViewColumn";
			this.headName_DataGridViewColumn.ReadOnly = true;
			// 
			// headTempReading_DataGridViewColumn
			// 
			this.headTempReading_DataGridViewColumn.HeaderText = "Temperature";
			this.headTempReading_DataGridViewColumn.Name = "headTempReading_DataGridViewColumn";
			this.headTempReading_DataGridViewColumn.ReadOnly = true;
			// 
			// headTempSetting_DataGridViewColumn
			// 
			this.headTempSetting_DataGridViewColumn.HeaderText = "Setting";
			this.headTempSetting_DataGridViewColumn.Name = "headTempSetting_DataGridViewColumn";
			this.headTempSetting_DataGridViewColumn.ReadOnly = true;
			// 
			// fireVoltageReading_DataGridViewColumn
			// 
			this.fireVoltageReading_DataGridViewColumn.HeaderText = "Fire voltage";
			this.fireVoltageReading_DataGridViewColumn.Name = "fireVoltageReading_DataGridViewColumn";
			this.fireVoltageReading_DataGridViewColumn.ReadOnly = true;
			// 
			// fireVoltageAdjustment_DataGridViewColumn
			// 
			this.fireVoltageAdjustment_DataGridViewColumn.HeaderText = "Adjustment";
			this.fireVoltageAdjustment_DataGridViewColumn.Name = "fireVoltageAdjustment_DataGridViewColumn";
			this.fireVoltageAdjustment_DataGridViewColumn.ReadOnly = false;
			// 
			// targetVoltage_DataGridViewColumn
			// 
			this.targetVoltage_DataGridViewColumn.HeaderText = "Target voltage";
			this.targetVoltage_DataGridViewColumn.Name = "targetVoltage_DataGridViewColumn";
			this.targetVoltage_DataGridViewColumn.ReadOnly = true;
			// 
			// printDirection_ComboBox
			// 
			this.printDirection_ComboBox.Name = "printDirection_ComboBox";
			this.printDirection_ComboBox.Location = new System.Drawing.Point(145, 188);
			this.printDirection_ComboBox.Size = new System.Drawing.Size(190, 21);
			this.printDirection_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.printDirection_ComboBox.Items.AddRange(new object[] { "Unidirectional", "Bidirectional" });
			this.printDirection_ComboBox.SelectedIndex = 0;
			// 
			// label22
			// 
			this.label22.Name = "label22";
			this.label22.Location = new System.Drawing.Point(645, 117);
			this.label22.Size = new System.Drawing.Size(150, 18);
			this.label22.Text = "Water 0 out (°C)";
			// 
			// vacuum0_GroupBox
			// 
			this.vacuum0_GroupBox.Name = "vacuum0_GroupBox";
			this.vacuum0_GroupBox.Location = new System.Drawing.Point(10, 370);
			this.vacuum0_GroupBox.Size = new System.Drawing.Size(190, 80);
			this.vacuum0_GroupBox.Text = "Vacuum 0";
			// 
			// tankColor_DataGridViewColumn
			// 
			this.tankColor_DataGridViewColumn.HeaderText = "Tank";
			this.tankColor_DataGridViewColumn.Name = "tankColor_DataGridViewColumn";
			this.tankColor_DataGridViewColumn.ReadOnly = true;
			// 
			// tankTemp_DataGridViewColumn
			// 
			this.tankTemp_DataGridViewColumn.HeaderText = "Temperature";
			this.tankTemp_DataGridViewColumn.Name = "tankTemp_DataGridViewColumn";
			this.tankTemp_DataGridViewColumn.ReadOnly = true;
			// 
			// tankTempSetting_DataGridViewColumn
			// 
			this.tankTempSetting_DataGridViewColumn.HeaderText = "Setting";
			this.tankTempSetting_DataGridViewColumn.Name = "tankTempSetting_DataGridViewColumn";
			this.tankTempSetting_DataGridViewColumn.ReadOnly = false;
			// 
			// inkLevel_DataGridViewColumn
			// 
			this.inkLevel_DataGridViewColumn.HeaderText = "Ink level";
			this.inkLevel_DataGridViewColumn.Name = "inkLevel_DataGridViewColumn";
			this.inkLevel_DataGridViewColumn.ReadOnly = true;
			// 
			// vacuum1_GroupBox
			// 
			this.vacuum1_GroupBox.Name = "vacuum1_GroupBox";
			this.vacuum1_GroupBox.Location = new System.Drawing.Point(210, 370);
			this.vacuum1_GroupBox.Size = new System.Drawing.Size(190, 80);
			this.vacuum1_GroupBox.Text = "Vacuum 1";
			// 
			// preview_TabControl
			// 
			this.preview_TabControl.Name = "preview_TabControl";
			this.preview_TabControl.Location = new System.Drawing.Point(420, 10);
			this.preview_TabControl.Size = new System.Drawing.Size(540, 440);
			// 
			// preview_TabPage
			// 
			this.preview_TabPage.Name = "preview_TabPage";
			this.preview_TabPage.Text = "Preview";
			// 
			// layout_TabPage
			// 
			this.layout_TabPage.Name = "layout_TabPage";
			this.layout_TabPage.Text = "Layout";
			// 
			// layout_PictureBox
			// 
			this.layout_PictureBox.Name = "layout_PictureBox";
			this.layout_PictureBox.Location = new System.Drawing.Point(3, 3);
			this.layout_PictureBox.Size = new System.Drawing.Size(526, 405);
			this.layout_PictureBox.BackColor = System.Drawing.Color.White;
			// 
			// topMediaEdge_MetricEnglishConversionTextBox
			// 
			this.topMediaEdge_MetricEnglishConversionTextBox.Name = "topMediaEdge_MetricEnglishConversionTextBox";
			this.topMediaEdge_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 244);
			this.topMediaEdge_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(100, 20);
			// 
			// leftMediaEdge_MetricEnglishConversionTextBox
			// 
			this.leftMediaEdge_MetricEnglishConversionTextBox.Name = "leftMediaEdge_MetricEnglishConversionTextBox";
			this.leftMediaEdge_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 216);
			this.leftMediaEdge_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(100, 20);
			// 
			// horizontalCopyGap_MetricEnglishConversionTextBox
			// 
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Name = "horizontalCopyGap_MetricEnglishConversionTextBox";
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 328);
			this.horizontalCopyGap_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(100, 20);
			// 
			// verticalCopyGap_MetricEnglishConversionTextBox
			// 
			this.verticalCopyGap_MetricEnglishConversionTextBox.Name = "verticalCopyGap_MetricEnglishConversionTextBox";
			this.verticalCopyGap_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 356);
			this.verticalCopyGap_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(100, 20);
			// 
			// sendCarriageAbsolute_MetricEnglishConversionTextBox
			// 
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Name = "sendCarriageAbsolute_MetricEnglishConversionTextBox";
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 114);
			this.sendCarriageAbsolute_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(90, 20);
			// 
			// sendGantryAbsolute_MetricEnglishConversionTextBox
			// 
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Name = "sendGantryAbsolute_MetricEnglishConversionTextBox";
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Location = new System.Drawing.Point(145, 146);
			this.sendGantryAbsolute_MetricEnglishConversionTextBox.Size = new System.Drawing.Size(90, 20);
			// 
			// bleedPurgeWhite_Button
			// 
			this.bleedPurgeWhite_Button.Name = "bleedPurgeWhite_Button";
			this.bleedPurgeWhite_Button.Location = new System.Drawing.Point(445, 490);
			this.bleedPurgeWhite_Button.Size = new System.Drawing.Size(140, 25);
			this.bleedPurgeWhite_Button.Text = "Long purge white";
			// 
			// bleedPurgeColor_Button
			// 
			this.bleedPurgeColor_Button.Name = "bleedPurgeColor_Button";
			this.bleedPurgeColor_Button.Location = new System.Drawing.Point(300, 490);
			this.bleedPurgeColor_Button.Size = new System.Drawing.Size(140, 25);
			this.bleedPurgeColor_Button.Text = "Long purge colour";
			// 
			// resetHeaterBoard_Button
			// 
			this.resetHeaterBoard_Button.Name = "resetHeaterBoard_Button";
			this.resetHeaterBoard_Button.Location = new System.Drawing.Point(590, 490);
			this.resetHeaterBoard_Button.Size = new System.Drawing.Size(160, 25);
			this.resetHeaterBoard_Button.Text = "Reset heater board";
			this.printQueue_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.label1, this.imagePath_TextBox, this.browseImage_Button, this.imageInfo_TextBox, this.printQuality_Label, this.printQuality_ComboBox, this.label2, this.printDirection_ComboBox, this.label3, this.leftMediaEdge_MetricEnglishConversionTextBox, this.leftEdge_Label, this.label5, this.topMediaEdge_MetricEnglishConversionTextBox, this.topEdge_Label, this.label6, this.horizontalCopies_NumericUpDown, this.label7, this.verticalCopies_NumericUpDown, this.label8, this.horizontalCopyGap_MetricEnglishConversionTextBox, this.hCopyGap_Label, this.label9, this.verticalCopyGap_MetricEnglishConversionTextBox, this.vCopyGap_Label, this.label10, this.uniLampMode_ComboBox, this.label12, this.biLampMode_ComboBox, this.label13, this.leftLampStatus_TextBox, this.label15, this.rightLampStatus_TextBox, this.enableUVBulb_Button, this.disableUVBulb_Button, this.startPrint_Button, this.jetIDFront_Button, this.preview_TabControl });
			this.preview_TabControl.TabPages.AddRange(new System.Windows.Forms.TabPage[] { this.preview_TabPage, this.layout_TabPage });
			this.preview_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.preview_PictureBox });
			this.layout_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.layout_PictureBox });
			this.tending_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.headData_DataGridView, this.tankData_DataGridView, this.label16, this.headTemp0Setting_NumericTextBox, this.label17, this.headTemp1Setting_NumericTextBox, this.label18, this.water0Temp_NumericTextBox, this.label21, this.water0InTemp_NumericTextBox, this.label22, this.water0OutTemp_NumericTextBox, this.label24, this.water1Temp_NumericTextBox, this.label25, this.water1InTemp_NumericTextBox, this.label26, this.water1OutTemp_NumericTextBox, this.label27, this.v39Reading_NumericTextBox, this.label28, this.leftLampStatusTending_TextBox, this.label29, this.rightLampStatusTending_TextBox, this.vacuum0_GroupBox, this.vacuum1_GroupBox, this.inkManagement_GroupBox, this.purgeColor_Button, this.purgeWhite_Button, this.bleedPurgeColor_Button, this.bleedPurgeWhite_Button, this.resetHeaterBoard_Button });
			this.vacuum0_GroupBox.Controls.AddRange(new System.Windows.Forms.Control[] { this.label30, this.vac0Setting_MetricEnglishConversionTextBox, this.label31, this.vac0Reading_MetricEnglishConversionTextBox, this.vac0_Label });
			this.vacuum1_GroupBox.Controls.AddRange(new System.Windows.Forms.Control[] { this.label32, this.vac1Setting_MetricEnglishConversionTextBox, this.label33, this.vac1Reading_MetricEnglishConversionTextBox, this.vac1_Label });
			this.inkManagement_GroupBox.Controls.AddRange(new System.Windows.Forms.Control[] { this.label34, this.inkManagementTank_ComboBox, this.label35, this.runPump_IntegerTextBox, this.runPump_Button, this.enableAutoFill_CheckBox, this.enableRecirculation_CheckBox, this.startEmptyingWhite_Button, this.cancelEmptyingWhite_Button });
			this.motion_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.homeCarriage_Button, this.homeGantry_Button, this.parkCarriage_Button, this.parkGantry_Button, this.calibrateCarriage_Button, this.label36, this.sendCarriageAbsolute_MetricEnglishConversionTextBox, this.carriageMove_Label, this.sendCarriageAbsolute_Button, this.label37, this.sendGantryAbsolute_MetricEnglishConversionTextBox, this.gantryMove_Label, this.sendGantryAbsolute_Button, this.profileGantry_Button, this.getScrewPitchData_Button, this.simulateGantryPrint_Button, this.updateVeltevikFirmware_Button, this.simulateCarriageMovement_Button, this.stopCarriageSimulation_Button });
			this.diagnostic_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.firePrinthead_Button, this.profileVoltages_Button, this.label38 });
			this.option_TabPage.Controls.AddRange(new System.Windows.Forms.Control[] { this.enableGantryOrthagonality_CheckBox, this.enableCarriageYaw_CheckBox });
			this.gui_TabControl.TabPages.AddRange(new System.Windows.Forms.TabPage[] { this.printQueue_TabPage, this.tending_TabPage, this.motion_TabPage, this.option_TabPage, this.diagnostic_TabPage });
			// 
			// IrisGUI
			// 
			this.ClientSize = new System.Drawing.Size(1000, 760);
			this.Controls.Add(this.gui_TabControl);
			this.Controls.Add(this.status_RichTextBox);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "IrisGUI";
			this.Text = "T1000 Control Program";
			// Handlers last, so the first values above raise none of them.
			this.Shown += new System.EventHandler(this.PrinterGUI_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrinterGUI_FormClosing);
			this.jetIDFront_Button.Click += new System.EventHandler(this.printJetID_Button_Click);
			this.startPrint_Button.Click += new System.EventHandler(this.StartPrintButton_Click);
			this.runPump_IntegerTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.runPumpDuration_TextBox_KeyPress);
			this.headTemp0Setting_NumericTextBox.ValueChanged += new System.EventHandler(this.headTempSetting_NumericTextBoxes_ValueChanged);
			this.headTemp1Setting_NumericTextBox.ValueChanged += new System.EventHandler(this.headTempSetting_NumericTextBoxes_ValueChanged);
			this.status_RichTextBox.Click += new System.EventHandler(this.status_RichTextBox_Click);
			this.status_RichTextBox.TextChanged += new System.EventHandler(this.status_RichTextBox_TextChanged);
			this.gui_TabControl.Resize += new System.EventHandler(this.gui_TabControl_Resize);
			this.uniLampMode_ComboBox.SelectedIndexChanged += new System.EventHandler(this.uniLampMode_ComboBox_SelectedIndexChanged);
			this.biLampMode_ComboBox.SelectedIndexChanged += new System.EventHandler(this.biLampMode_ComboBox_SelectedIndexChanged);
			this.enableAutoFill_CheckBox.CheckedChanged += new System.EventHandler(this.enableAutoFill_CheckBox_CheckedChanged);
			this.verticalCopies_NumericUpDown.ValueChanged += new System.EventHandler(this.verticalCopies_NumericUpDown_ValueChanged);
			this.horizontalCopies_NumericUpDown.ValueChanged += new System.EventHandler(this.horizontalCopies_NumericUpDown_ValueChanged);
			this.enableUVBulb_Button.Click += new System.EventHandler(this.enableUVBulb_Button_Click);
			this.disableUVBulb_Button.Click += new System.EventHandler(this.disableUVBulb_Button_Click);
			this.profileVoltages_Button.Click += new System.EventHandler(this.profileVoltages_Button_Click);
			this.browseImage_Button.Click += new System.EventHandler(this.browseImage_Button_Click);
			this.homeCarriage_Button.Click += new System.EventHandler(this.homeCarriage_Button_Click);
			this.homeGantry_Button.Click += new System.EventHandler(this.homeGantry_Button_Click);
			this.parkCarriage_Button.Click += new System.EventHandler(this.parkCarriage_Button_Click);
			this.parkGantry_Button.Click += new System.EventHandler(this.parkGantry_Button_Click);
			this.calibrateCarriage_Button.Click += new System.EventHandler(this.calibrateCarriage_Button_Click);
			this.sendCarriageAbsolute_Button.Click += new System.EventHandler(this.sendCarriageAbsolute_Button_Click);
			this.sendGantryAbsolute_Button.Click += new System.EventHandler(this.sendGantryAbsolute_Button_Click);
			this.profileGantry_Button.Click += new System.EventHandler(this.profileGantry_Button_Click);
			this.getScrewPitchData_Button.Click += new System.EventHandler(this.getScrewPitchData_Button_Click);
			this.simulateGantryPrint_Button.Click += new System.EventHandler(this.simulateGantryPrint_Button_Click);
			this.updateVeltevikFirmware_Button.Click += new System.EventHandler(this.updateVeltevikFirmware_Button_Click);
			this.firePrinthead_Button.Click += new System.EventHandler(this.firePrinthead_Button_Click);
			this.bleedPurgeColor_Button.Click += new System.EventHandler(this.bleedPurgeColor_Button_Click);
			this.bleedPurgeWhite_Button.Click += new System.EventHandler(this.bleedPurgeWhite_Button_Click);
			this.runPump_Button.Click += new System.EventHandler(this.runPump_Button_Click);
			this.purgeWhite_Button.Click += new System.EventHandler(this.purgeWhite_Button_Click);
			this.purgeColor_Button.Click += new System.EventHandler(this.purgeColor_Button_Click);
			this.startEmptyingWhite_Button.Click += new System.EventHandler(this.startEmptyingWhite_Button_Click);
			this.cancelEmptyingWhite_Button.Click += new System.EventHandler(this.cancelEmptyingWhite_Button_Click);
			this.simulateCarriageMovement_Button.Click += new System.EventHandler(this.simulateCarriageMovement_Button_Click);
			this.stopCarriageSimulation_Button.Click += new System.EventHandler(this.stopCarriageSimulation_Button_Click);
			this.resetHeaterBoard_Button.Click += new System.EventHandler(this.resetHeaterBoard_Button_Click);
			this.alignHeadsToolStripMenuItem.Click += new System.EventHandler(this.alignHeadsToolStripMenuItem_Click);
			this.savePrintSetupToolStripMenuItem.Click += new System.EventHandler(this.savePrintSetupToolStripMenuItem_Click);
			this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
			this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
			this.setupBulbModesToolStripMenuItem.Click += new System.EventHandler(this.setupBulbModesToolStripMenuItem_Click);
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
			this.leftMediaEdge_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.leftMediaEdge_MetricEnglishConversionTextBox_ValueChanged);
			this.topMediaEdge_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.topMediaEdge_MetricEnglishConversionTextBox_ValueChanged);
			this.vac0Setting_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.vac0Setting_MetricEnglishConversionTextBox_ValueChanged);
			this.vac1Setting_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.vac1Setting_MetricEnglishConversionTextBox_ValueChanged);
			this.verticalCopyGap_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.verticalCopyGap_MetricEnglishConversionTextBox_ValueChanged);
			this.horizontalCopyGap_MetricEnglishConversionTextBox.ValueChanged += new System.EventHandler(this.horizontalCopyGap_MetricEnglishConversionTextBox_ValueChanged);
			this.headData_DataGridView.CancelRowEdit += new System.Windows.Forms.QuestionEventHandler(this.headData_DataGridView_CancelRowEdit);
			this.headData_DataGridView.RowDirtyStateNeeded += new System.Windows.Forms.QuestionEventHandler(this.headData_DataGridView_RowDirtyStateNeeded);
			this.headData_DataGridView.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.headData_DataGridView_NewRowNeeded);
			this.headData_DataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.headData_DataGridView_CellValueNeeded);
			this.headData_DataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.headData_DataGridView_CellValidating);
			this.tankData_DataGridView.CancelRowEdit += new System.Windows.Forms.QuestionEventHandler(this.tankData_DataGridView_CancelRowEdit);
			this.tankData_DataGridView.RowDirtyStateNeeded += new System.Windows.Forms.QuestionEventHandler(this.tankData_DataGridView_RowDirtyStateNeeded);
			this.tankData_DataGridView.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.tankData_DataGridView_NewRowNeeded);
			this.tankData_DataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.tankData_DataGridView_CellValueNeeded);
			this.tankData_DataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.tankData_DataGridView_CellValidating);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
