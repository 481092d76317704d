/*
 * Holds carriage and ink-system tuning values from the CarriageConfigurationSection element of the
 * constants configuration, exposing each one as a typed property backed by the base
 * ConfigurationSection's keyed storage. Durations are stored as text attributes and reached
 * through paired TimeSpan properties that parse the text on every get and format it on every set,
 * so the file only ever holds strings. Numeric and boolean values are read straight out of the
 * storage. Where an attribute is missing, its declared DefaultValue is used, and changes reach
 * disk only when the owning Configuration object is saved.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    public sealed class IrisCarriageConfigurationSection : ConfigurationSection
    {
        #region CTor

        /// <summary>
        /// The configuration system needs a parameterless constructor to create the section when it
        /// reads the file; IrisGlobalConfigObject also calls it to add an empty section when the
        /// constants file has none.
        /// </summary>
        public IrisCarriageConfigurationSection()
        { }

        #endregion
        #region Properties

        /// <summary>
        /// XmlIgnore keeps XmlSerializer off this TimeSpan view; only RestJetIntervalString is
        /// persisted. The getter parses on every call, so text that TimeSpan.Parse rejects raises a
        /// FormatException here, at read time, rather than when the file loads. With the default
        /// "00:02:00" it returns two minutes.
        /// </summary>
        [XmlIgnore]
        public TimeSpan RestJetInterval
        {
            get {
                return TimeSpan.Parse(RestJetIntervalString); }
            set { 
                // Writes TimeSpan's constant format, for example 90 seconds becomes "00:01:30",
                // which Parse reads back to the same value.
                RestJetIntervalString = value.ToString(); 
            }
        }

        /// <summary>
        /// Same parse-on-get pattern; the default "00:00:00.5" parses to 500 milliseconds, and
        /// setting that value back stores "00:00:00.5000000".
        /// </summary>
        [XmlIgnore]
        public TimeSpan PurgeDuration
        {
            get {
                return TimeSpan.Parse(PurgeDurationString); }

            set { 
                PurgeDurationString = value.ToString(); 
            }
        }

        /// <summary>
        /// The default "00:00:03" gives three seconds.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LongPurgeDuration
        {
            get {
                return TimeSpan.Parse(LongPurgeDurationString); }
            set { 
                LongPurgeDurationString = value.ToString(); 
            }
        }

        /// <summary>
        /// The default "00:02:00" gives two minutes, stored in PrintHeaterDisableDurationString.
        /// </summary>
        [XmlIgnore]
        public TimeSpan PrintHeaterDisableDuration
        {
            get {
                return TimeSpan.Parse(PrintHeaterDisableDurationString); }
            set { 
                PrintHeaterDisableDurationString = value.ToString(); 
            }
        }

       /// <summary>
       /// String half of RestJetInterval: this is the value the configuration system reads from and
       /// writes to the restJetInterval attribute. Callers may set it directly, but text that
       /// TimeSpan.Parse rejects only fails later, when RestJetInterval is read.
       /// </summary>
       [ConfigurationProperty("restJetInterval", DefaultValue = "00:02:00", IsRequired = false)]
       public String RestJetIntervalString
        {
            get { return this["restJetInterval"].ToString(); }
            set { this["restJetInterval"] = value; }
        }

       [ConfigurationProperty("purgeDuration", DefaultValue = "00:00:00.5", IsRequired = false)]
       public String PurgeDurationString
       {
           get {
               return this["purgeDuration"].ToString(); }
           set { this["purgeDuration"] = value; }
       }

       [ConfigurationProperty("longPurgeDuration", DefaultValue = "00:00:03", IsRequired = false)]
       public String LongPurgeDurationString
       {
           get {
               return this["longPurgeDuration"].ToString(); }
           set { this["longPurgeDuration"] = value; }
       }

       [ConfigurationProperty("printHeaterDisableDuration", DefaultValue = "00:02:00", IsRequired = false)]
       public String PrintHeaterDisableDurationString
       {
           get {
               return this["printHeaterDisableDuration"].ToString(); }
           set { this["printHeaterDisableDuration"] = value; }

       }

       /// <summary>
       /// The unboxing cast needs the stored value to be a double, which the property type and the
       /// 30.0D default provide.
       /// </summary>
       [ConfigurationProperty("sleepStateHeadTemp", DefaultValue = 30.0D, IsRequired = false)]
       public double SleepStateHeadTemp
       {
           get { return (double)this["sleepStateHeadTemp"]; }
           set { this["sleepStateHeadTemp"] = value; }
       }

       [ConfigurationProperty("sleepStateTankTemp", DefaultValue = 30.0D, IsRequired = false)]
       public double SleepStateTankTemp
       {
           get { return (double)this["sleepStateTankTemp"]; }
           set { this["sleepStateTankTemp"] = value; }
       }

       /// <summary>
       /// Marked required, so the section's XML is expected to carry this attribute.
       /// IrisGlobalConfigObject.CheckEntries rewrites vacuumErrorRange and vacuumReadingFilter in
       /// the file before every load, but not this one.
       /// </summary>
       [ConfigurationProperty("vacuumTargetInches", DefaultValue = 13.0D, IsRequired = true)]
       public double VacuumTargetInches
       {
           get { return (double)this["vacuumTargetInches"]; }
           set { this["vacuumTargetInches"] = value; }
       }

       /// <summary>
       /// Declared as short with a (short) default so the unboxing cast below matches the stored
       /// type. CheckEntries overwrites the file value with 7 each time the global config object is
       /// built, so a different value saved through this setter does not survive that step.
       /// </summary>
       [ConfigurationProperty("vacuumErrorRange", DefaultValue = (short)7, IsRequired = true)]
       public short VacuumErrorRange
       {
           get { return (short)this["vacuumErrorRange"]; }
           set { this["vacuumErrorRange"] = value; }
       }

       /// <summary>
       /// Like VacuumErrorRange, CheckEntries resets this to 8 in the file before each load.
       /// </summary>
       [ConfigurationProperty("vacuumReadingFilter", DefaultValue = (short)8, IsRequired = true)]
       public short VacuumReadingFilter
       {
           get { return (short)this["vacuumReadingFilter"]; }
           set { this["vacuumReadingFilter"] = value; }
       }

       /// <summary>
       /// White-ink counterparts of the three vacuum settings above; CheckEntries does not touch
       /// these.
       /// </summary>
       [ConfigurationProperty("whiteVacuumTargetInches", DefaultValue = 13.0D, IsRequired = true)]
       public double WhiteVacuumTargetInches
       {
           get { return (double)this["whiteVacuumTargetInches"]; }
           set { this["whiteVacuumTargetInches"] = value; }
       }

       [ConfigurationProperty("whiteVacuumErrorRange", DefaultValue = (short)7, IsRequired = true)]
       public short WhiteVacuumErrorRange
       {
           get { return (short)this["whiteVacuumErrorRange"]; }
           set { this["whiteVacuumErrorRange"] = value; }
       }

       [ConfigurationProperty("whiteVacuumReadingFilter", DefaultValue = (short)8, IsRequired = true)]
       public short WhiteVacuumReadingFilter
       {
           get { return (short)this["whiteVacuumReadingFilter"]; }
           set { this["whiteVacuumReadingFilter"] = value; }
       }

       /// <summary>
       /// Read through Convert.ToBoolean rather than a cast, which also accepts a stored "true" or
       /// "false" string.
       /// </summary>
       [ConfigurationProperty("autoFillEnabled", DefaultValue = true, IsRequired = false)]
       public bool AutoFillEnabled
       {
           get { return Convert.ToBoolean(this["autoFillEnabled"] ); }
           set { this["autoFillEnabled"] = value; }
       }

       [ConfigurationProperty("whiteRecirculationEnabled", DefaultValue = false, IsRequired = false)]
       public bool WhiteRecirculationEnabled
       {
           get { return Convert.ToBoolean(this["whiteRecirculationEnabled"]); }
           set { this["whiteRecirculationEnabled"] = value; }
       }

       [ConfigurationProperty("headPrintStartTemperatureOffsetHigh", DefaultValue = "5.0", IsRequired = false)]
       public double HeadPrintStartTemperatureOffsetHigh
       {
           get { return (double)this["headPrintStartTemperatureOffsetHigh"]; }
           set { this["headPrintStartTemperatureOffsetHigh"] = value; }
       }

       [ConfigurationProperty("headPrintStartTemperatureOffsetLow", DefaultValue = "2.0", IsRequired = false)]
       public double HeadPrintStartTemperatureOffsetLow
       {
           get { return (double)this["headPrintStartTemperatureOffsetLow"]; }
           set { this["headPrintStartTemperatureOffsetLow"] = value; }
       }

        /// <summary>
        /// Same TimeSpan-over-string pattern; the default "00:45:00" gives 45 minutes.
        /// </summary>
        [XmlIgnore]
        public TimeSpan HeadCoolingTimeout
        {
            get { return TimeSpan.Parse(HeadCoolingTimeoutString); }
            set { HeadCoolingTimeoutString = value.ToString(); }
        }

       [ConfigurationProperty("headCoolingTimeout", DefaultValue = "00:45:00")]
       public String HeadCoolingTimeoutString
       {
           get { return this["headCoolingTimeout"].ToString(); }
           set { this["headCoolingTimeout"] = value; }
       }

        /// <summary>
        /// The default "00:30:00" gives 30 minutes.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TankCoolingTimeout
        {
            get { return TimeSpan.Parse(TankCoolingTimeoutString); }
            set { TankCoolingTimeoutString = value.ToString(); }
        }

       [ConfigurationProperty("tankCoolingTimeout", DefaultValue = "00:30:00")]
       public String TankCoolingTimeoutString
       {
           get { return this["tankCoolingTimeout"].ToString(); }
           set { this["tankCoolingTimeout"] = value; }
       }

       [ConfigurationProperty("prePrintSpitCount", DefaultValue = 2000, IsRequired = false)]
       public int PrePrintSpitCount
       {
           get { return (int)this["prePrintSpitCount"]; }
           set { this["prePrintSpitCount"] = value; }
       }

       [ConfigurationProperty("prePrintWhiteSpitCount", DefaultValue = 2000, IsRequired = false)]
       public int PrePrintWhiteSpitCount
       {
           get { return (int)this["prePrintWhiteSpitCount"]; }
           set { this["prePrintWhiteSpitCount"] = value; }
       }

       [ConfigurationProperty("restJetSpitCount", DefaultValue = 150, IsRequired = false)]
       public int RestJetSpitCount
       {
           get { return (int)this["restJetSpitCount"]; }
           set { this["restJetSpitCount"] = value; }
       }

        /// <summary>
        /// The default "00:10:00" gives ten minutes.
        /// </summary>
        [XmlIgnore]
        public TimeSpan InkOutInterval
        {
            get { return TimeSpan.Parse(InkOutIntervalString); }
            set { InkOutIntervalString = value.ToString(); }
        }

       [ConfigurationProperty("inkOutInterval", DefaultValue = "00:10:00", IsRequired = false)]
       public String InkOutIntervalString
       {
           get { return this["inkOutInterval"].ToString(); }
           set { this["inkOutInterval"] = value; }
       }

       [ConfigurationProperty("thermalCompensationEnabled", DefaultValue = true, IsRequired = false)]
       public Boolean ThermalCompensationEnabled
       {
           get { return (bool)this["thermalCompensationEnabled"]; }
           set { this["thermalCompensationEnabled"] = value; }
       }

       /// <summary>
       /// These three print-temperature delay settings are get-only and declare no DefaultValue, so
       /// they can only be changed by editing the file.
       /// </summary>
       [ConfigurationProperty("doPrintTempDelays")]
       public Boolean DoPrintTempDelays
       {
           get { return (bool)this["doPrintTempDelays"]; }
       }

       [ConfigurationProperty("printTempDelayMilliseconds")]
       public Int32 PrintTempDelayMilliseconds
       {
           get { return (int)this["printTempDelayMilliseconds"]; }
       }

       [ConfigurationProperty("printTempDelayThresholdDegrees")]
       public double PrintTempDelayThresholdDegrees
       {
           get { return (double)this["printTempDelayThresholdDegrees"]; }
       }
        #endregion
    }
}
