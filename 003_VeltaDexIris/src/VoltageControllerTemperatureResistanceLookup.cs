namespace VeltaDex.Iris
{
    using System;

    /// <summary>
    /// The head thermistors as the voltage controller reads them: the same thermistor as the
    /// heater boards' (TemperatureResistanceLookup), on the low side of a 4700 ohm divider into
    /// the controller's 12-bit ADC with a 2.5 V reference. Count 2175 is about 40 °C.
    /// </summary>
    public static class VoltageControllerTemperatureResistanceLookup
    {
        public static double CountToTemperature(int count)
        {
            double volts = 2.5 * count / 4095.0;
            return TemperatureResistanceLookup.ResistanceToTemperature(volts * 4700.0 / (2.5 - volts));
        }
    }

    /// <summary>
    /// Head temperatures out of the range allowed while the heads are powered, with the raw
    /// big-endian ADC words they came from.
    /// </summary>
    public class TemperatureRangeErrorEventArgs : EventArgs
    {
        public TemperatureRangeErrorEventArgs(double[] temperatures, byte[] adcCounts)
        {
            Temperatures = temperatures;
            AdcCounts = adcCounts;
        }

        public double[] Temperatures { get; private set; }
        public byte[] AdcCounts { get; private set; }
    }
}
