namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using VeltaDex.Global;

    /// <summary>
    /// How a waveform drives a head (waveforms.xml): its fire voltage is the head's base voltage
    /// times XFactor plus XOffset, and changes by ThermalCompensation volts a degree away from the
    /// ink reference temperature. A waveform the file does not list leaves the voltage as it is.
    /// </summary>
    public class IrisTTecConfigurationGroup
    {
        public const string WaveformFile = @".\waveforms.xml";

        public string Name;
        public double XFactor = 1;
        public double XOffset;
        public double ThermalCompensation;

        public IrisTTecConfigurationGroup() { }

        public IrisTTecConfigurationGroup(string waveform)
        {
            IrisTTecConfigurationGroup group = XmlFileLoader.LoadFile<IrisTTecConfigurationGroup>(WaveformFile).Find(
                delegate(IrisTTecConfigurationGroup g) { return string.Equals(g.Name, waveform, StringComparison.OrdinalIgnoreCase); });
            Name = waveform;
            if (group != null)
            {
                XFactor = group.XFactor;
                XOffset = group.XOffset;
                ThermalCompensation = group.ThermalCompensation;
            }
        }
    }
}
