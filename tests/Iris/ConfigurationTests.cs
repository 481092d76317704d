/*
 * Tests IrisGlobalConfigObject against the configuration files in a PrinterFolder scope. Every
 * constructor reads the files afresh, so a second object sees what an earlier Save wrote. Other
 * tests cover how loading repairs bad constants and adds a missing print alignment, reading gantry
 * profiles, and saving and reloading each list type through XmlFileSaver and XmlFileLoader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VeltaDex;
using VeltaDex.Global;
using VeltaDex.Iris;
using Xunit;

namespace Tests.Iris
{
    /// <summary>
    /// IrisGlobalConfigObject on the shipped configuration files.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void LoadsEverySectionAndListFromTheFiles()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                Assert.Equal(13.0, config.CarriageSettings.VacuumTargetInches);
                Assert.Equal(12.0, config.CarriageSettings.WhiteVacuumTargetInches);
                Assert.Equal(60.0, config.MotionSettings.MaxPrintX);
                Assert.Equal(5897.0, config.MotionSettings.CarriageMotorStepsPerInch);
                Assert.Equal("Uni", config.GuiSettings.UniBulbMode);
                Assert.Equal(12, config.HeadDefinitions.HeadProperties.Count);
                Assert.Equal("white1", config.HeadDefinitions.HeadProperties[8].Color);
                // The collection's indexer goes by head address, not by position: "zero" was added
                // second but is returned by [0].
                var heads = new TTecHeadElementCollection();
                heads.Add(new TTecHeadElement(1) { Name = "one" });
                heads.Add(new TTecHeadElement(0) { Name = "zero" });
                Assert.Equal("zero", heads[0].Name);
                heads[0] = new TTecHeadElement(0) { Name = "nought" };
                // Setting [0] replaces the head in place, so the order in which items were added
                // is kept when the collection is enumerated.
                Assert.Equal(new[] { "one", "nought" }, heads.Cast<TTecHeadElement>().Select(h => h.Name));
                Assert.Equal("cyanB", config.AlignmentSettings.HeadAlignments[1].Name);
                Assert.Equal(1.8, config.AlignmentSettings.HeadAlignments[2].ForwardHeadDatum.XForward);
                Assert.Equal(42, config.InkModuleSettings.Settings.SupplySettings.Supply0.Settings.TargetDegrees);

                PrintMode restJet = config.PrintModes[0];
                // The first print mode has 8 unidirectional passes at 601.183432 vertical DPI and
                // 8 control blocks.
                Assert.Equal(new object[] { 8, PrintDirection.Unidirectional, 601.183432, 8 },
                    new object[] { restJet.NumberOfPasses, restJet.Direction, restJet.ImageVerticalDPI, restJet.ControlBlockList.Count });
                Assert.Equal(PrintDirection.Bidirectional, config.PrintModes[2].Direction);

                CustomWaveformEntry custom = new CustomWaveformEntry();
                // Map 0 has a custom waveform for WHITE1A, and map 1 has none for white1A. The
                // lookup fills the ref entry and returns whether it found one.
                Assert.True(config.WaveformMaps[0].GetCustomWaveform("WHITE1A", ref custom));
                Assert.Equal("CE2_WHITE", custom.CustomWaveform);
                Assert.False(config.WaveformMaps[1].GetCustomWaveform("white1A", ref custom));

                ColorAdjustment cyan;
                Assert.True(config.PrintAlignments[0].GetColorAdjustments("cyan", out cyan));
                Assert.Equal(0.002, cyan.ColorToColorAdjustment);
                // An unknown colour returns false instead of throwing.
                Assert.False(config.PrintAlignments[0].GetColorAdjustments("orange", out cyan));

                Assert.Equal(40, config.VoltageCalibrationElements[2].ChannelVoltages[15]);
                // The quality set is chosen by horizontal and vertical DPI, and Sort orders its
                // mappings, putting the 4-pass mapping before the 8-pass one.
                QualitySet qualities = QualitySet.GetQualitySet(config.QualitySets, 604.7619047, 601.1834321);
                qualities.Sort();
                Assert.Equal(new[] { "Standard (4 pass)", "Fine (8 pass)" }, qualities.Mappings.Select(m => m.ToString()));
                // Resolutions with no quality set give null.
                Assert.Null(QualitySet.GetQualitySet(config.QualitySets, 720, 720));
            }
        }

        [Fact]
        public void SaveWritesTheSectionsAndASecondLoadReadsThem()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                config.CarriageSettings.VacuumTargetInches = 11.5;
                config.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees = 50;
                config.HeadDefinitions.HeadProperties[0].FireVoltageAdjustment = 0.25;
                // Save writes the carriage, ink module and head definition sections, while head
                // alignments have their own SaveAlignments.
                config.Save();

                config.AlignmentSettings.HeadAlignments[2].Angle = 69.5;
                config.SaveAlignments();

                // Each read of either list reloads both from disk, so each change is saved before the next read.
                config.WaveformMaps[1].FireFrequency = 9000;
                config.SaveWaveformMaps();
                config.PrintAlignments[1].LeftRightAdjustment = 5;
                config.SaveWaveformMaps();

                var reloaded = new IrisGlobalConfigObject();
                Assert.Equal(11.5, reloaded.CarriageSettings.VacuumTargetInches);
                Assert.Equal(50, reloaded.InkModuleSettings.Settings.HeaterSettings.Heater0.TargetDegrees);
                Assert.Equal(0.25, reloaded.HeadDefinitions.HeadProperties[0].FireVoltageAdjustment);
                Assert.Equal(69.5, reloaded.AlignmentSettings.HeadAlignments[2].Angle);
                // A value this test never touched still reads as it did in the shipped file after
                // all the saves.
                Assert.Equal(1.9, reloaded.AlignmentSettings.HeadAlignments[3].ForwardHeadDatum.XReverse);
                Assert.Equal(9000, reloaded.WaveformMaps[1].FireFrequency);
                Assert.Equal(5, reloaded.PrintAlignments[1].LeftRightAdjustment);
            }
        }

        [Fact]
        public void CheckEntriesRepairsConstantsAndAMissingAlignmentIsAdded()
        {
            using (new PrinterFolder())
            {
                // Sets an out-of-range vacuumErrorRange, adds an attribute unknown to the
                // constants section, and sets carriageMotorStepsPerInch to NaN.
                string constants = File.ReadAllText("constants.config")
                    .Replace("vacuumErrorRange=\"7\"", "vacuumErrorRange=\"3\" headPrintStartTemperature=\"40\"")
                    .Replace("maxPrintX=\"60.0\"", "maxPrintX=\"60.0\" carriageMotorStepsPerInch=\"NaN\"");
                File.WriteAllText("constants.config", constants);
                // The print alignment for 302.380952 DPI is renamed to 300, so no alignment is
                // left for that resolution.
                File.WriteAllText(IrisGlobalConfigObject.PrintAlignmentsFile.Substring(2), File.ReadAllText("printAlignments.xml")
                    .Replace("<HResolution>302.380952</HResolution>", "<HResolution>300</HResolution>"));

                IrisGlobalConfigObject config = null;
                // Loading the repaired constants shows one message box asking for recalibration,
                // and Capture closes it and returns its text.
                Assert.Equal(new[] { "The carriage needs to be recalibrated.  Click the 'Calibrate Carriage' button on the Service tab." },
                    Tests.Dialogs.Capture(() => config = new IrisGlobalConfigObject()));
                // The bad range goes back to 7 and NaN steps per inch to 5900, and the unknown
                // attribute is removed from the file on disk.
                Assert.Equal(7, config.CarriageSettings.VacuumErrorRange);
                Assert.Equal(5900.0, config.MotionSettings.CarriageMotorStepsPerInch);
                Assert.DoesNotContain("headPrintStartTemperature", File.ReadAllText("constants.config"));

                // The missing alignment is added at the end with zero voltage adjustments, while
                // existing entries keep theirs, and the file then holds 3 alignments.
                PrintAlignment added = config.PrintAlignments.Last();
                Assert.Equal(302.380952, added.HResolution);
                Assert.All(added.HeadAdjustments, a => Assert.Equal(0, a.VoltageAdjustment));
                Assert.Equal(0.5, config.PrintAlignments[0].HeadAdjustments[0].VoltageAdjustment);
                Assert.Equal(3, XmlFileLoader.LoadFile<PrintAlignment>("printAlignments.xml").Count);
            }
        }

        [Fact]
        public void GantryProfileGivesItsPositionsOrNullWhenMissingOrBroken()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                // Reads three positions. ProfileDataIsOkay checks each position against the one
                // before it using the limits 1000 and 100: position 2 passes against 1 but fails
                // against 0.
                List<IrisGantryProfilePosition> profile = config.LoadGantryProfile("profile.xml");
                Assert.Equal(3, profile.Count);
                Assert.Equal(new long[] { 87360, 87360, 174720, 174720 },
                    new[] { profile[1].EncoderPositionX, profile[1].EncoderPositionY, profile[1].XMotorCounts, profile[1].YMotorCounts });
                Assert.True(profile[2].ProfileDataIsOkay(profile[1], 1000, 100));
                Assert.False(profile[2].ProfileDataIsOkay(profile[0], 1000, 100));

                File.WriteAllText("broken.xml", "<Position encoderX=\"1\" encoderY=\"2\"><x>not a number</x><y>4</y></Position>");
                // A non-numeric value and a missing file both give null, while an empty file gives
                // an empty list, so callers can tell "no file" from "no positions".
                Assert.Null(config.LoadGantryProfile("broken.xml"));
                Assert.Null(config.LoadGantryProfile("missing.xml"));
                File.WriteAllText("empty.xml", "");
                Assert.Empty(config.LoadGantryProfile("empty.xml"));
            }
        }

        [Fact]
        public void EachListTypeRoundTripsThroughTheXmlFiles()
        {
            using (new PrinterFolder())
            {
                var config = new IrisGlobalConfigObject();
                XmlFileSaver.SaveFile(config.PrintModes, "modes.xml");
                // Each list is saved and loaded back, and one field per entry proves that nested
                // values such as control blocks and mask phase indexes survive the round trip.
                PrintMode mode = XmlFileLoader.LoadFile<PrintMode>("modes.xml")[3];
                Assert.Equal(new object[] { "4 pass unidirectional white", true, 80, 3 },
                    new object[] { mode.Name, mode.WhiteOnly, mode.ControlBlockList[0].PostPrintMediaAdvance, mode.MaskPhaseIndexList[3] });

                XmlFileSaver.SaveFile(config.VoltageCalibrationElements, "calibration.xml");
                Assert.Equal(2000, XmlFileLoader.LoadFile<VoltageCalibrationElement>("calibration.xml")[1].CountValue);

                XmlFileSaver.SaveFile(config.QualitySets, "qualities.xml");
                Assert.Equal(8, XmlFileLoader.LoadFile<QualitySet>("qualities.xml")[0].Mappings[0].Passes);

                // A default TankGroup also survives a round trip as a single entry.
                XmlFileSaver.SaveFile(new List<TankGroup> { new TankGroup() }, "tanks.xml");
                Assert.Single(XmlFileLoader.LoadFile<TankGroup>("tanks.xml"));
            }
        }
    }
}
