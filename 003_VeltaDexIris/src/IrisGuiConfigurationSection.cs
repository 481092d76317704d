/*
 * Keeps GUI, bulb-timing and event-log settings as a System.Configuration section. Each value is
 * an XML attribute, read and written through the base indexer under the name in its
 * ConfigurationProperty attribute, and the declared default is used while that attribute is
 * absent. Durations are stored as strings and exposed twice: once as the raw string, and once as a
 * TimeSpan. The TimeSpan form parses that string on every read and formats back into it on every
 * write. Both views therefore always share one stored value.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
	public sealed class IrisGuiConfigurationSection : ConfigurationSection
	{
		public IrisGuiConfigurationSection() 
		{
		}

        /// <summary>
        /// Window position as doubles; the getter unboxes with a direct (double) cast rather than
        /// converting.
        /// </summary>
        [ConfigurationProperty("savedLeftPosition", DefaultValue = 0.0)]
        public double SavedLeftPosition
        {
            get { return (double)this["savedLeftPosition"]; }
            set { this["savedLeftPosition"] = value; }
        }

        [ConfigurationProperty("savedTopPosition", DefaultValue = 0.0)]
        public double SavedTopPosition
        {
            get { return (double)this["savedTopPosition"]; }
            set { this["savedTopPosition"] = value; }
        }

        /// <summary>
        /// Plain string setting; the default caption applies only while the attribute is absent
        /// from the section.
        /// </summary>
        [ConfigurationProperty("formTitle", DefaultValue = "T1000 Control Program")]
        public string FormTitle
        {
            get { return (string)this["formTitle"]; }
            set { this["formTitle"] = value; }
        }

        /// <summary>
        /// The four bulb-mode strings default to empty, so readers must handle "" when nothing has
        /// been saved.
        /// </summary>
        [ConfigurationProperty("uniBulbMode", DefaultValue = "")]
        public string UniBulbMode
        {
            get { return (string)this["uniBulbMode"]; }
            set { this["uniBulbMode"] = value; }
        }
        [ConfigurationProperty("uniWhiteBulbMode", DefaultValue = "")]
        public string UniWhiteBulbMode
        {
            get { return (string)this["uniWhiteBulbMode"]; }
            set { this["uniWhiteBulbMode"] = value; }
        }
        [ConfigurationProperty("biBulbMode", DefaultValue = "")]
        public string BiBulbMode
        {
            get { return (string)this["biBulbMode"]; }
            set { this["biBulbMode"] = value; }
        }
        [ConfigurationProperty("biWhiteBulbMode", DefaultValue = "")]
        public string BiWhiteBulbMode
        {
            get { return (string)this["biWhiteBulbMode"]; }
            set { this["biWhiteBulbMode"] = value; }
        }        

        /// <summary>
        /// Read as a bool, false when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("metricMachine", DefaultValue = false)]
        public bool MetricMachine
        {
            get { return (bool)this["metricMachine"]; }
            set { this["metricMachine"] = value; }
        }

		/// <summary>
		/// Carries no ConfigurationProperty attribute, so it is never stored itself; it reads and
		/// writes the bulbOnTimeout string, and a malformed stored string makes the getter throw
		/// FormatException from TimeSpan.Parse.
		/// </summary>
		[XmlIgnore]
		public TimeSpan BulbOnTimeout
		{
			get { return TimeSpan.Parse(BulbOnTimeoutString); }
			// ToString writes the invariant form, e.g. five minutes becomes "00:05:00", which
			// TimeSpan.Parse reads back to the same value.
			set { BulbOnTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan BulbIgnitionInterval
		{
			// Backed by the bulbIgnitionTimeout attribute even though the names differ (Interval
			// vs Timeout); its default "00:00:15" parses to 15 seconds.
			get { return TimeSpan.Parse(BulbIgnitionTimeoutString); }
			set { BulbIgnitionTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan BulbWarmingInterval
		{
			get { return TimeSpan.Parse(BulbWarmingTimeoutString); }
			set { BulbWarmingTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan BulbFanCoolingInterval
		{
			get{ return TimeSpan.Parse(BulbFanCoolingTimeoutString); }
			set { BulbFanCoolingTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan BulbNoIgnitionCoolingInterval
		{
			get { return TimeSpan.Parse(BulbNoIgnitionCoolingTimeoutString); }
			set { BulbNoIgnitionCoolingTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan BulbNoIgnitionFanOnInterval
		{
			get { return TimeSpan.Parse(BulbNoIgnitionFanOnTimeoutString); }
			set { BulbNoIgnitionFanOnTimeoutString = value.ToString(); }
		}

		[XmlIgnore]
		public TimeSpan PostPrintTimeout
		{
			get { return TimeSpan.Parse(PostPrintTimeoutString); }
			set { PostPrintTimeoutString = value.ToString(); }
		}


		/// <summary>
		/// Two-part defaults parse as hours:minutes, so "00:05" is 5 minutes, not 5 seconds;
		/// three-part ones such as "00:00:40" are hours:minutes:seconds.
		/// </summary>
		[ConfigurationProperty("bulbOnTimeout", DefaultValue="00:05")]
		public string BulbOnTimeoutString
		{
			// Returns the stored object's ToString instead of casting; the TimeSpan wrapper above
			// then parses this text.
			get { return this["bulbOnTimeout"].ToString(); }
			set { this["bulbOnTimeout"] = value; }
		}

		[ConfigurationProperty("bulbIgnitionTimeout", DefaultValue="00:00:15")]
		public string BulbIgnitionTimeoutString
		{
			get { return this["bulbIgnitionTimeout"].ToString(); }
			set { this["bulbIgnitionTimeout"] = value; }
		}

		[ConfigurationProperty("bulbWarmingTimeout", DefaultValue="00:00:40")]
		public string BulbWarmingTimeoutString
		{
			get { return this["bulbWarmingTimeout"].ToString(); }
			set { this["bulbWarmingTimeout"] = value; }
		}

		[ConfigurationProperty("bulbFanCoolingTimeout", DefaultValue="00:00:15")]
		public string BulbFanCoolingTimeoutString
		{
			get { return this["bulbFanCoolingTimeout"].ToString(); }
			set { this["bulbFanCoolingTimeout"] = value; }
		}

		/// <summary>
		/// By the hours:minutes rule, "00:03" here is 3 minutes and the next default "00:02" is 2
		/// minutes.
		/// </summary>
		[ConfigurationProperty("bulbNoIgnitionCoolingTimeout", DefaultValue="00:03")]
		public string BulbNoIgnitionCoolingTimeoutString
		{
			get { return this["bulbNoIgnitionCoolingTimeout"].ToString(); }
			set { this["bulbNoIgnitionCoolingTimeout"] = value; }
		}

		[ConfigurationProperty("bulbNoIgnitionFanOnTimeout", DefaultValue="00:02")]
		public string BulbNoIgnitionFanOnTimeoutString
		{
			get { return this["bulbNoIgnitionFanOnTimeout"].ToString(); }
			set { this["bulbNoIgnitionFanOnTimeout"] = value; }
		}
		
		/// <summary>
		/// "00:15" is 15 minutes, while the fan-cooling default with the same digits in the seconds
		/// field, "00:00:15", is 15 seconds.
		/// </summary>
		[ConfigurationProperty("postPrintTimeout", DefaultValue="00:15")]
		public string PostPrintTimeoutString
		{
			get { return this["postPrintTimeout"].ToString(); }
			set { this["postPrintTimeout"] = value; }
		}

		[XmlIgnore]
		public TimeSpan IdleCoolingTimeout
		{
			get { return TimeSpan.Parse(IdleCoolingTimeoutString); }
			set { IdleCoolingTimeoutString = value.ToString(); }
		}

		/// <summary>
		/// "1:00" parses as one hour in the IdleCoolingTimeout wrapper just above.
		/// </summary>
		[ConfigurationProperty("idleCoolingTimeout", DefaultValue="1:00")]
		public string IdleCoolingTimeoutString
		{
			get { return this["idleCoolingTimeout"].ToString(); }
			set { this["idleCoolingTimeout"] = value; }
		}
        
        /// <summary>
        /// Event-log source and log names are plain strings returned through ToString of the stored
        /// value.
        /// </summary>
        [ConfigurationProperty("eventLogSource", DefaultValue="ISI")]
        public string EventLogSource
        {
            get { return this["eventLogSource"].ToString(); }
            set { this["eventLogSource"] = value; }
        }


        [ConfigurationProperty("eventLogName", DefaultValue="ISIEventLog")]
        public string EventLogName
        {
            get { return this["eventLogName"].ToString(); }
            set { this["eventLogName"] = value; }
        }

        /// <summary>
        /// Stored as a double and unboxed directly by the getter.
        /// </summary>
        [ConfigurationProperty("inkReferenceTemperature", DefaultValue="45.0")]
        public double InkReferenceTemperature
        {
            get { return (double)this["inkReferenceTemperature"]; }
            set { this["inkReferenceTemperature"] = value; }
        }

        /// <summary>
        /// No range check is applied here, so any int written is stored and read back as is.
        /// </summary>
        [ConfigurationProperty("whiteDensitySelectionIndex", DefaultValue=0)]
        public int WhiteDensitySelectionIndex
        {
            get { return (int)this["whiteDensitySelectionIndex"]; }
            set { this["whiteDensitySelectionIndex"] = value; }
        }

        /// <summary>
        /// False when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("loadPositionsFromPrintFile", DefaultValue=false)]
        public bool LoadPositionsFromPrintFile
        {
            get { return (bool)this["loadPositionsFromPrintFile"]; }
            set { this["loadPositionsFromPrintFile"] = value; }
        }
	}
}
