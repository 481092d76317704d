namespace VeltaDex.Iris
{
    using System;
    using DoubleBoardLib;

    public class InkModuleException : Exception
    {
        public InkModuleException(string message) : base(message) { }

        public InkModuleException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The two meniscus vacuums of the ink/vacuum board, in inches of water.
    /// </summary>
    public class InkValuesUpdatedEventArgs : EventArgs
    {
        public InkValuesUpdatedEventArgs(double vacuumBoard1, double vacuumBoard2)
        {
            VacuumInInchesOfWaterBoard1 = vacuumBoard1;
            VacuumInInchesOfWaterBoard2 = vacuumBoard2;
        }

        public double VacuumInInchesOfWaterBoard1 { get; private set; }
        public double VacuumInInchesOfWaterBoard2 { get; private set; }
    }

    /// <summary>
    /// A tank whose ink has stayed low for EmptyLength.
    /// </summary>
    public class TendingInkOutEventArgs : EventArgs
    {
        public TendingInkOutEventArgs(string emptyColor, TimeSpan emptyLength)
        {
            EmptyColor = emptyColor;
            EmptyLength = emptyLength;
        }

        public string EmptyColor { get; private set; }
        public TimeSpan EmptyLength { get; private set; }
    }

    /// <summary>
    /// One ink tank as tending sees it: its temperature against the limits around its target, and
    /// its float, with how long the float has read dry.
    /// </summary>
    public class IrisTank
    {
        private HeaterDoubleBoard.FloatStatus inkLevelStatus = HeaterDoubleBoard.FloatStatus.Wet;
        private DateTime lowSince;

        public string Color { get; set; }
        public double TankTemp { get; set; }
        public double TargetTankTemp { get; set; }
        public double HighLimit { private get; set; }
        public double LowLimit { private get; set; }

        public HeaterDoubleBoard.FloatStatus InkLevelStatus
        {
            get { return inkLevelStatus; }
            set
            {
                if (value == HeaterDoubleBoard.FloatStatus.Dry && inkLevelStatus != HeaterDoubleBoard.FloatStatus.Dry)
                    lowSince = DateTime.Now;
                inkLevelStatus = value;
            }
        }

        /// <summary>
        /// How long the float has read dry; zero while it reads wet.
        /// </summary>
        public TimeSpan LowInkDuration
        {
            get { return inkLevelStatus == HeaterDoubleBoard.FloatStatus.Dry ? DateTime.Now - lowSince : TimeSpan.Zero; }
        }

        public bool IsAtTemp
        {
            get { return TankTemp >= LowLimit && TankTemp <= HighLimit; }
        }

        public IrisTank GetCopy()
        {
            return (IrisTank)MemberwiseClone();
        }
    }

    /// <summary>
    /// One half head as tending sees it: its temperature against the limits around its target,
    /// and its fire voltage as read back and as targeted.
    /// </summary>
    public class TTecHeadStats
    {
        private double fireVoltage;

        public int Address { get; set; }
        public string Name { get; set; }
        public double HeadTemp { get; set; }
        public double TargetTemp { get; set; }
        public double HighLimit { private get; set; }
        public double LowLimit { private get; set; }
        public double TargetVoltage { get; set; }
        public double FireVoltageAdjustment { get; set; }

        public bool IsAtTemp
        {
            get { return HeadTemp >= LowLimit && HeadTemp <= HighLimit; }
        }

        public double GetFireVoltage()
        {
            return fireVoltage;
        }

        public void UpdateVoltage(double voltage)
        {
            fireVoltage = voltage;
        }

        public TTecHeadStats GetCopy()
        {
            return (TTecHeadStats)MemberwiseClone();
        }
    }

    /// <summary>
    /// One registered tank in a heater board reading.
    /// </summary>
    public class TankHeaterData
    {
        public string Name { get; set; }
        public double TankTemperature { get; set; }
        public HeaterDoubleBoard.FloatStatus FloatStatus { get; set; }
    }

    /// <summary>
    /// The head water thermistors of the older heater board design: the same thermistor as
    /// TemperatureResistanceLookup's, but on the low side of a 10 kohm divider into the 10-bit ADC
    /// on 3.3 V. Count 512 is about 25 °C.
    /// </summary>
    public static class OldTemperatureResistanceLookup
    {
        public static double CountToTemperature(int count)
        {
            double volts = 3.3 * count / 1023.0;
            return TemperatureResistanceLookup.ResistanceToTemperature(volts * 10000.0 / (3.3 - volts));
        }
    }
}

namespace IrisBootloaderInkModule
{
    using System;
    using VeltaDex.Iris;

    /// <summary>
    /// A new reading of the heater board.
    /// </summary>
    public class DataUpdatedEventArgs : EventArgs
    {
        public DataUpdatedEventArgs(HeaterData data)
        {
            Data = data;
        }

        public HeaterData Data { get; private set; }
    }
}
