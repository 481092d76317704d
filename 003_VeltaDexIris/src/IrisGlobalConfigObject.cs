/*
 * Loads and owns the printer's configuration: three mapped .NET configuration files (head
 * definitions, alignments and constants), the heater settings, and several XML lists read through
 * XmlFileLoader. The constructor first patches the constants file on disk with CheckEntries, then
 * opens the three Configuration objects and runs the Init methods. Each Init method either fetches
 * its section or adds an empty one marked for saving. The typed sections are handed out live, so
 * callers edit them in place and persist them with Save or SaveAlignments. LoadConfig replaces the
 * head file and reopens everything, while the waveform, alignment and quality-set getters reload
 * their files on every read.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using VeltaDex.Global;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Iris Global Config Management
    /// </summary>
    public class IrisGlobalConfigObject
    {
        #region Fields

        /// <summary>
        /// These static names are read when the constructor builds its file maps and loads the XML
        /// lists, so they must be set before an instance is created.
        /// </summary>
        public static String AlignmentFile = "alignments.config";
        public static String ConstantsFile = "constants.config";
        public static String HeadFile = "headdefs.config";
        public static String HeaterFile = "heaterSettings.config";
        public static String PrintModeFile = @".\PrintModes.xml";
        public static String WaveformFile = @".\waveformmaps.xml";
        public static String PrintAlignmentsFile = @".\printAlignments.xml";
        public static String VoltageCalibrationFile = @".\voltageCalibration.xml";
        //defines the supported quality sets for validation
        public static string QualitySetsFile = @".\qualitydefs.xml";
        public static string TankDefsFile = @".\tankdefs.xml";
        /// <summary>
        /// The maps are kept so that LoadConfig can reopen the same three files.
        /// </summary>
        private ExeConfigurationFileMap alignmentConfigs;
        private ExeConfigurationFileMap constantConfigs;
        private ExeConfigurationFileMap headConfigs;
        private IrisInkModuleSettings inkModuleSettings;
        /// <summary>
        /// Configuration opened from HeadFile; it holds the head definition section, Save writes
        /// it, and LoadConfig copies a new file over its FilePath.
        /// </summary>
        private System.Configuration.Configuration config;
        private System.Configuration.Configuration alignments;
        private System.Configuration.Configuration constants;
        private IrisMotionConfigurationSection motionSettingsSection;
        private TTecHeadAlignmentConfigurationSection tTecHeadAlignmentSection;
        private IrisCarriageConfigurationSection carriageSettingsSection;
        private IrisGuiConfigurationSection guiSettingsSection;
        private IrisHeadDefinitionConfigurationSection headDefinitionSection;
        /// <summary>
        /// Lists filled from the XML files; tankGroups is assigned only by InitTankDefs.
        /// </summary>
        private List<PrintMode> printModes;
        private List<WaveformMap> waveformMaps;
        private List<PrintAlignment> printAlignments;
        private List<VoltageCalibrationElement> voltageCalibrationElements;
        private List<QualitySet> qualitySets;
        private List<TankGroup> tankGroups;

        #endregion
        #region CTor

        public IrisGlobalConfigObject()
        {
            // Runs before the constants file is opened, so the attributes it rewrites are already
            // on disk when the configuration system reads them.
            CheckEntries();

            headConfigs = new ExeConfigurationFileMap();
            headConfigs.ExeConfigFilename = HeadFile;
            config = ConfigurationManager.OpenMappedExeConfiguration(headConfigs, ConfigurationUserLevel.None);

            alignmentConfigs = new ExeConfigurationFileMap();
            alignmentConfigs.ExeConfigFilename = AlignmentFile;
            alignments = ConfigurationManager.OpenMappedExeConfiguration(alignmentConfigs, ConfigurationUserLevel.None);

            constantConfigs = new ExeConfigurationFileMap();
            constantConfigs.ExeConfigFilename = ConstantsFile;
            constants = ConfigurationManager.OpenMappedExeConfiguration(constantConfigs, ConfigurationUserLevel.None);
            // Save writes these heater settings to HeaterFile.
            inkModuleSettings = new IrisInkModuleSettings();

            // These calls must come after the Configuration objects above are open, because each
            // Init method reads from them. InitWaveformMaps may write the waveform and alignment
            // files if it adds a missing resolution.
            InitCarriageSection();
            InitHeadSection();
            InitMotionSection();
            InitAlignments();
            InitGuiSettings();
            InitPrintModes();
            InitWaveformMaps();
            InitVoltageCalibration();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Full mode writes every property of each section, defaults included, not just the ones
        /// that changed.
        /// </summary>
        public void Save()
        {
            config.Save(ConfigurationSaveMode.Full);
            constants.Save(ConfigurationSaveMode.Full);
            alignments.Save(ConfigurationSaveMode.Full);
            inkModuleSettings.Save(HeaterFile);
        }

        /// <summary>
        /// Persists only the alignment file; head, constants and heater changes stay unsaved.
        /// </summary>
        public void SaveAlignments()
        {
            alignments.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Edits constants.config directly as XML, outside the configuration system. It drops any
        /// headPrintStartTemperature attribute from the carriage section, forces vacuumErrorRange
        /// to 7 and vacuumReadingFilter to 8 whatever they held, then saves the file. It expects
        /// the CarriageConfigurationSection element to be present in the file.
        /// </summary>
        private void CheckEntries()
        {
            //check these things to make sure they exist.
            XmlDocument doc = new XmlDocument();
            doc.Load(ConstantsFile);
            XmlNode node = doc.SelectSingleNode("//configuration/CarriageConfigurationSection");
            if (node.Attributes["headPrintStartTemperature"] != null)
                node.Attributes.RemoveNamedItem("headPrintStartTemperature");
            ((XmlElement)node).SetAttribute("vacuumErrorRange", "7");
            ((XmlElement)node).SetAttribute("vacuumReadingFilter", "8");


            // A missing motion section leaves carriageStepsValue empty, so only a literal "NaN"
            // attribute triggers the reset below.
            XmlElement motionNode = (XmlElement)doc.SelectSingleNode("//configuration/MotionConfigurationSection");
            String carriageStepsValue = motionNode != null ? motionNode.GetAttribute("carriageMotorStepsPerInch") : "";

            // A "NaN" step count is replaced with 5900.0, and a modal message box asks the user to
            // recalibrate; construction waits until the box is closed.
            if (carriageStepsValue == "NaN")
            {
                motionNode.SetAttribute("carriageMotorStepsPerInch", "5900.0");
                MessageBox.Show("The carriage needs to be recalibrated.  Click the 'Calibrate Carriage' button on the Service tab.");
            }

            // The file is always saved, because the vacuum attributes are always set.
            doc.Save(ConstantsFile);
        
        }
        /// <summary>
        /// Copies configName over the head definition file (config.FilePath), reruns CheckEntries
        /// on the constants file, reopens all three Configuration objects from their maps and
        /// refreshes the sections. Print modes, waveform maps, voltage calibration and heater
        /// settings are left as they were. If configName does not exist, it returns false and
        /// changes nothing. The section fields are reassigned, so section references taken from the
        /// properties earlier are not updated.
        /// </summary>
        public bool LoadConfig(String configName)
        {
            if (File.Exists(configName))
            {
                // Overwrite is set to true, so the current head file is replaced without any
                // check.
                File.Copy(configName, config.FilePath, true);
                CheckEntries();
                config = ConfigurationManager.OpenMappedExeConfiguration(headConfigs, ConfigurationUserLevel.None);
                alignments = ConfigurationManager.OpenMappedExeConfiguration(alignmentConfigs, ConfigurationUserLevel.None);
                constants = ConfigurationManager.OpenMappedExeConfiguration(constantConfigs, ConfigurationUserLevel.None);
                InitCarriageSection();
                InitHeadSection();
                InitMotionSection();
                InitAlignments();
                InitGuiSettings();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the file is missing or when any read fails. Otherwise it returns one
        /// position for each node the outer loop stops on, which is an empty list for an empty
        /// file.
        /// </summary>
        public List<IrisGantryProfilePosition> LoadGantryProfile(String path)
        {
            // Create a reader for the file 
            if (File.Exists(path))
            {
                List<IrisGantryProfilePosition> profilePositions = new List<IrisGantryProfilePosition>();

                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                XmlReaderSettings settings = new XmlReaderSettings();
                // Fragment conformance lets the file hold several top-level position elements
                // without a single root element.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                XmlReader reader = XmlReader.Create(fs, settings);

                try
                {
                    while (reader.Read())
                    {
                        IrisGantryProfilePosition position;
                        ReadPosition(reader, out position);
                        profilePositions.Add(position);
                    }
                }
                catch
                {
                    // Any exception discards the positions read so far; the finally block still
                    // closes the reader and the stream.
                    return null;
                }
                finally
                {
                    reader.Close();
                    fs.Close();
                }
                return profilePositions;
            }
            return null;
        }


        /// <summary>
        /// Reads the encoderX and encoderY attributes of the current element; a missing attribute
        /// yields null, which Convert.ToInt64 turns into 0. It then steps inside and reads the next
        /// two elements' text as X and then Y motor counts, without checking their names.
        /// Non-numeric content throws, which LoadGantryProfile turns into a null result.
        /// </summary>
        private void ReadPosition(XmlReader reader, out IrisGantryProfilePosition pos)
        {
            pos.EncoderPositionX = Convert.ToInt64(reader.GetAttribute("encoderX"));
            pos.EncoderPositionY = Convert.ToInt64(reader.GetAttribute("encoderY"));

            reader.Read();
            pos.XMotorCounts = reader.ReadElementContentAsLong();
            pos.YMotorCounts = reader.ReadElementContentAsLong();
        }

        /// <summary>
        /// Save the current print config to the specified path.
        /// Intended for backup at startup.
        /// </summary>
        /// <param name="configName"></param>
        public void SavePrintConfig(String configName)
        {
            // File.Copy without overwrite throws an IOException if configName already exists.
            File.Copy(config.FilePath, configName);
        }

        private void InitPrintModes()
        {
            // Print modes are loaded once here and are not reloaded by LoadConfig.
            printModes = XmlFileLoader.LoadFile<PrintMode>(PrintModeFile);
        }

        /// <summary>
        /// Reloads waveform maps and print alignments from disk, then looks for an alignment whose
        /// horizontal and vertical DPI match the head's after both sides are rounded to three
        /// decimals, so 360.0004 and 360.0001 count as equal. If none matches, it builds one from
        /// the first alignment in the file with every offset set to zero, appends it and saves both
        /// files. In that case the file must hold at least one alignment.
        /// </summary>
        private void InitWaveformMaps()
        {
            double horizontalDpi = IrisTTecPrinthead.HalfHeadHDPI;
            double verticalDpi = IrisTTecPrinthead.FullHeadVDPI;

            waveformMaps = XmlFileLoader.LoadFile<WaveformMap>(WaveformFile);
            printAlignments = XmlFileLoader.LoadFile<PrintAlignment>(PrintAlignmentsFile);
            PrintAlignment printAlignment = printAlignments.Find( delegate(PrintAlignment alignment) {
                return (Math.Round(horizontalDpi,3) == Math.Round(alignment.HResolution,3)
                        && Math.Round(verticalDpi,3) == Math.Round(alignment.VResolution,3));
            });

            if (printAlignment == null)
            {
                //if their X resolution isn't in here, add it.
                PrintAlignment defaultAlignment = printAlignments[0];
                printAlignment = new PrintAlignment();
                printAlignment.HResolution = horizontalDpi;
                printAlignment.VResolution = verticalDpi;

                printAlignment.LeftRightAdjustment = 0;

                //make a copy of the head adjustments, set the voltage adjustment to 0.
                foreach (HeadWaveformAdjustments adjustment in defaultAlignment .HeadAdjustments)
                {
                    // Each head entry of the template is added with its VoltageAdjustment set to
                    // 0.
                    HeadWaveformAdjustments newAdjustment=adjustment;
                    newAdjustment.VoltageAdjustment = 0;
                    printAlignment.HeadAdjustments.Add(newAdjustment);
                }

                foreach (ColorAdjustment colorAdjustment in defaultAlignment .ColorAdjustments)
                {
                    // Color entries keep their other fields, but all four color-to-color and
                    // half-head offsets are set to 0.
                    ColorAdjustment newColorAdjustment = colorAdjustment;
                    newColorAdjustment.ColorToColorAdjustment = 0;
                    newColorAdjustment.ColorToColorAdjustmentReverse = 0;
                    newColorAdjustment.HalfheadAlignmentAdjustment = 0;
                    newColorAdjustment.HalfheadAlignmentAdjustmentReverse = 0;
                    printAlignment.ColorAdjustments.Add(newColorAdjustment);
                }

                // Saving here puts the added resolution on disk before any caller sees the lists;
                // it also writes back the waveform maps that were just reloaded.
                printAlignments.Add(printAlignment);
                SaveWaveformMaps();
            }
        }
        private void InitTankDefs()
        {
            tankGroups = XmlFileLoader.LoadFile<TankGroup>(TankDefsFile);
        }

        /// <summary>
        /// Writes both waveformMaps and printAlignments. Call it after editing either list, because
        /// the WaveformMaps and PrintAlignments getters reload both lists from disk.
        /// </summary>
        public void SaveWaveformMaps()
        {
            XmlFileSaver.SaveFile<WaveformMap>(waveformMaps, WaveformFile);
            XmlFileSaver.SaveFile<PrintAlignment>(printAlignments, PrintAlignmentsFile);
        }

        public void InitVoltageCalibration()
        {
            voltageCalibrationElements = XmlFileLoader.LoadFile<VoltageCalibrationElement>(VoltageCalibrationFile);
        }

        /// <summary>
        /// Called on every QualitySets get, so the list is read from the file again each time.
        /// </summary>
        public void InitQualitySets()
        {
            qualitySets = XmlFileLoader.LoadFile<QualitySet>(QualitySetsFile);

        }

        /// <summary>
        /// Uses the existing CarriageConfigurationSection of the constants file, or adds a new
        /// default one. It then takes the section back through GetSection, so the field refers to
        /// the instance the Configuration hands out, and sets ForceSave so the next Save writes the
        /// section even if nothing was changed.
        /// </summary>
        private void InitCarriageSection()
        {
            if (constants.Sections["CarriageConfigurationSection"] == null)
            {
                carriageSettingsSection = new IrisCarriageConfigurationSection();
                constants.Sections.Add("CarriageConfigurationSection", carriageSettingsSection);
                carriageSettingsSection = (IrisCarriageConfigurationSection)constants.GetSection("CarriageConfigurationSection");
                carriageSettingsSection.SectionInformation.ForceSave = true;
            }
            else
            {
                carriageSettingsSection = (IrisCarriageConfigurationSection)constants.GetSection("CarriageConfigurationSection");
            }
        }

        /// <summary>
        /// Same get-or-add pattern as InitCarriageSection, applied to the head definition section
        /// of the head file.
        /// </summary>
        private void InitHeadSection()
        {
   
            if (config.Sections["HeadDefinitionConfigurationSection"] == null)
            {
                headDefinitionSection = new IrisHeadDefinitionConfigurationSection();
                config.Sections.Add("HeadDefinitionConfigurationSection", headDefinitionSection);
                headDefinitionSection = (IrisHeadDefinitionConfigurationSection)config.GetSection("HeadDefinitionConfigurationSection");
                headDefinitionSection.SectionInformation.ForceSave = true;
            }
            else
            {
                headDefinitionSection = (IrisHeadDefinitionConfigurationSection)config.GetSection("HeadDefinitionConfigurationSection");
            }

        }

        /// <summary>
        /// Same get-or-add pattern, applied to the motion section of the constants file.
        /// </summary>
        private void InitMotionSection()
        {
            if (constants.Sections["MotionConfigurationSection"] == null)
            {
                motionSettingsSection = new IrisMotionConfigurationSection();
                constants.Sections.Add("MotionConfigurationSection", motionSettingsSection);
                motionSettingsSection = (IrisMotionConfigurationSection)constants.GetSection("MotionConfigurationSection");
                motionSettingsSection.SectionInformation.ForceSave = true;
            }
            else
            {
                motionSettingsSection = (IrisMotionConfigurationSection)constants.GetSection("MotionConfigurationSection");
            }
        }

        /// <summary>
        /// Same get-or-add pattern, applied to the head alignment section of the alignment file.
        /// </summary>
        private void InitAlignments()
        {
            if (alignments.Sections["TTecHeadAlignmentConfigurationSection"] == null)
            {
                tTecHeadAlignmentSection = new TTecHeadAlignmentConfigurationSection();
                alignments.Sections.Add("TTecHeadAlignmentConfigurationSection", tTecHeadAlignmentSection);
                tTecHeadAlignmentSection = (TTecHeadAlignmentConfigurationSection)alignments.GetSection("TTecHeadAlignmentConfigurationSection");
                tTecHeadAlignmentSection.SectionInformation.ForceSave = true;
            }
            else
            {
                tTecHeadAlignmentSection = (TTecHeadAlignmentConfigurationSection)alignments.GetSection("TTecHeadAlignmentConfigurationSection");
            }
        }

        /// <summary>
        /// Same get-or-add pattern, applied to the GUI section of the constants file.
        /// </summary>
        private void InitGuiSettings()
        {
            if (constants.Sections["GuiConfigurationSection"] == null)
            {
                guiSettingsSection = new IrisGuiConfigurationSection();
                constants.Sections.Add("GuiConfigurationSection", guiSettingsSection );
                guiSettingsSection = (IrisGuiConfigurationSection)constants.GetSection("GuiConfigurationSection");
                guiSettingsSection.SectionInformation.ForceSave = true;
            }
            else
            {
                guiSettingsSection = (IrisGuiConfigurationSection)constants.GetSection("GuiConfigurationSection");
            }
        }
        #endregion
        #region Properties
        public IrisInkModuleSettings InkModuleSettings
        {
            get { return inkModuleSettings; }
        }
        public TTecHeadAlignmentConfigurationSection AlignmentSettings
        {
            get { return tTecHeadAlignmentSection; }
        }

        public IrisCarriageConfigurationSection CarriageSettings
        {
            get { return carriageSettingsSection; }
        }

        public IrisHeadDefinitionConfigurationSection HeadDefinitions
        {
            get { return headDefinitionSection; }
        }

        public IrisMotionConfigurationSection MotionSettings
        {
            get { return motionSettingsSection; }
        }

        public IrisGuiConfigurationSection GuiSettings
        {
            get { return guiSettingsSection; }
        }

        public List<PrintMode> PrintModes
        {
            get { return printModes; }
        }

        /// <summary>
        /// The getter reloads both waveform maps and print alignments from disk. A list assigned
        /// through the setter, or edits made to a list obtained earlier, are replaced in the field
        /// on the next get unless SaveWaveformMaps ran first.
        /// </summary>
        public List<WaveformMap> WaveformMaps
        {
            get {
                InitWaveformMaps();
                return waveformMaps;
            }
            set{
                waveformMaps = value;
            }
        }

        /// <summary>
        /// Shares the reload with WaveformMaps, so reading either property refreshes both lists.
        /// </summary>
        public List<PrintAlignment> PrintAlignments
        {
            get
            {
                InitWaveformMaps();
                return printAlignments;
            }
            set
            {
                printAlignments = value;
            }
        }

        /// <summary>
        /// Loaded in the constructor; calling InitVoltageCalibration reads the file again.
        /// </summary>
        public List<VoltageCalibrationElement> VoltageCalibrationElements
        {
            get { return voltageCalibrationElements; }
        }

       
        /// <summary>
        /// Quality sets loaded from the quality definitions file.
        /// </summary>
        public List<QualitySet> QualitySets
        {
            get {
                InitQualitySets();
                return qualitySets;
            }
        }

        /// <summary>
        /// Stays null until InitTankDefs runs.
        /// </summary>
        public List<TankGroup> TankGroups
        {
            get { return tankGroups; }
        }
        #endregion
    }
}
