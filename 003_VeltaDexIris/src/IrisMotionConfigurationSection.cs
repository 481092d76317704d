using System;
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    public sealed class IrisMotionConfigurationSection : ConfigurationSection
    {
        public IrisMotionConfigurationSection()
        {
        }

        /// <summary>
        /// The only getter here using a direct (int) unboxing cast; IsRequired=false lets the
        /// attribute be absent, giving 0.
        /// </summary>
        [ConfigurationProperty("gantryOrthagonalityMeasurementMicrons", DefaultValue=0, IsRequired=false)]
        public int GantryOrthagonalityMeasurementMicrons
        {
            get { return (int)this["gantryOrthagonalityMeasurementMicrons"]; }
            set { this["gantryOrthagonalityMeasurementMicrons"] = value; }
        }

        [ConfigurationProperty("gantryHomePositionInches", DefaultValue = 0.0)]
        public double GantryHomePositionInches
        {
            // Both home positions read 0.0 until a value is stored.
            get { return Convert.ToDouble(this["gantryHomePositionInches"]); }
            set { this["gantryHomePositionInches"] = value; }
        }

        [ConfigurationProperty("carriageHomePositionInches", DefaultValue = 0.0)]
        public double CarriageHomePositionInches
        {
            get { return Convert.ToDouble(this["carriageHomePositionInches"]); }
            set { this["carriageHomePositionInches"] = value; }
        }

        [ConfigurationProperty("carriageMotorStepsPerInch", DefaultValue=5897.00)]
        public double CarriageMotorStepsPerInch
        {
            get { return Convert.ToDouble(this["carriageMotorStepsPerInch"]); }
            set { this["carriageMotorStepsPerInch"] = value; }
        }

        /// <summary>
        /// The default index is 1, not 0.
        /// </summary>
        [ConfigurationProperty("controllerIndex", DefaultValue=1)]
        public int ControllerIndex
        {
            get { return Convert.ToInt32(this["controllerIndex"]); }
            set { this["controllerIndex"] = value; }
        }

        /// <summary>
        /// Read as 0.100 and 1.000 respectively while their attributes are absent.
        /// </summary>
        [ConfigurationProperty("rightLeftAdjustment", DefaultValue=0.100)]
        public double RightLeftAdjustment
        {
            get { return Convert.ToDouble(this["rightLeftAdjustment"]); }
            set { this["rightLeftAdjustment"] = value; }
        }

        [ConfigurationProperty("mediaAdvanceAdjustment", DefaultValue=1.000)]
        public double MediaAdvanceAdjustment
        {
            get { return Convert.ToDouble(this["mediaAdvanceAdjustment"]); }
            set { this["mediaAdvanceAdjustment"] = value; }
        }

        /// <summary>
        /// The print origin reads 0.0 on both axes until values are stored.
        /// </summary>
        [ConfigurationProperty("printOriginX", DefaultValue=0.0)]
        public double PrintOriginX
        {
            get { return Convert.ToDouble(this["printOriginX"]); }
            set { this["printOriginX"] = value; }
        }

        [ConfigurationProperty("printOriginY", DefaultValue=0.0)]
        public double PrintOriginY
        {
            get { return Convert.ToDouble(this["printOriginY"]); }
            set { this["printOriginY"] = value; }
        }

        /// <summary>
        /// MaxPrintX and MaxPrintY declare no DefaultValue, unlike every other property in this
        /// section.
        /// </summary>
        [ConfigurationProperty("maxPrintX")]
        public double MaxPrintX
        {
            get { return Convert.ToDouble(this["maxPrintX"]); }
            set { this["maxPrintX"] = value; }
        }

        [ConfigurationProperty("maxPrintY")]
        public double MaxPrintY
        {
            get { return Convert.ToDouble(this["maxPrintY"]); }
            set { this["maxPrintY"] = value; }
        }

    }
}
