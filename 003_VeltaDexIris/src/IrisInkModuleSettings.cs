using System;
using System.IO;
using System.Xml.Serialization;
using DoubleBoardLib;

namespace VeltaDex.Iris
{
    /// <summary>
    /// The heater board's settings, kept in heaterSettings.config (IrisGlobalConfigObject.HeaterFile)
    /// as the XML of an InkModuleSettings; defaults while that file does not exist.
    /// </summary>
    public class IrisInkModuleSettings
    {
        private InkModuleSettings settings;

        public IrisInkModuleSettings()
        {
            if (File.Exists(IrisGlobalConfigObject.HeaterFile))
            {
                using (StreamReader reader = new StreamReader(IrisGlobalConfigObject.HeaterFile))
                {
                    settings = (InkModuleSettings)new XmlSerializer(typeof(InkModuleSettings)).Deserialize(reader);
                }
            }
            else
            {
                settings = new InkModuleSettings();
            }
        }

        public InkModuleSettings Settings
        {
            get { return settings; }
        }

        public void Save(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                new XmlSerializer(typeof(InkModuleSettings)).Serialize(writer, settings);
            }
        }
    }

    /// <summary>
    /// The four heaters (ink 0 CMYK tank, ink 1 white tank, water loops 0 and 1) and the two head
    /// supplies.
    /// </summary>
    public class InkModuleSettings
    {
        public InkModuleHeaterSettings HeaterSettings = new InkModuleHeaterSettings();
        public InkModuleSupplySettings SupplySettings = new InkModuleSupplySettings();
    }

    public class InkModuleHeaterSettings
    {
        public InkModulePIDSettings Heater0 = new InkModulePIDSettings();
        public InkModulePIDSettings Heater1 = new InkModulePIDSettings();
        public InkModulePIDSettings Heater2 = new InkModulePIDSettings();
        public InkModulePIDSettings Heater3 = new InkModulePIDSettings();
    }

    public class InkModuleSupplySettings
    {
        public InkModuleSupplyHeaterSettings Supply0 = new InkModuleSupplyHeaterSettings();
        public InkModuleSupplyHeaterSettings Supply1 = new InkModuleSupplyHeaterSettings();
    }

    /// <summary>
    /// A head supply: its temperature loop, and the offset in counts between the water and the head.
    /// </summary>
    public class InkModuleSupplyHeaterSettings
    {
        public InkModulePIDSettings Settings = new InkModulePIDSettings();
        public short SupplyHeaterOffset;
    }

    /// <summary>
    /// One temperature loop with its target in degrees Celsius; the board takes the target in
    /// thermistor counts.
    /// </summary>
    public class InkModulePIDSettings
    {
        public short RunCycle = 10;
        public double TargetDegrees = 40;
        public byte Kp = 4;
        public byte Ki = 2;
        public byte Kd = 1;
        public short ILimit = 100;

        public static explicit operator HeaterDoubleBoard.PIDSetting(InkModulePIDSettings s)
        {
            return new HeaterDoubleBoard.PIDSetting
            {
                RunCycle = s.RunCycle,
                Target = TemperatureResistanceLookup.TemperatureToCount((int)s.TargetDegrees),
                Kp = s.Kp,
                Ki = s.Ki,
                Kd = s.Kd,
                ILimit = s.ILimit
            };
        }
    }
}
