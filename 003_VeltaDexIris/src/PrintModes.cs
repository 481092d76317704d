using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    /// <summary>
    /// One way of printing an image: its passes and their control blocks (PrintModes.xml).
    /// </summary>
    [Serializable]
    public class PrintMode
    {
        [XmlAttribute]
        public string Name;
        public PrintDirection Direction;
        public int NumberOfPasses;
        public double ImageVerticalDPI;
        public int HorizontalInterlace = 1;
        public bool WhiteOnly;
        public List<int> MaskPhaseIndexList = new List<int>();
        public List<PrintPassControlBlock> ControlBlockList = new List<PrintPassControlBlock>();
    }

    /// <summary>
    /// The fire frequency and head waveforms for one print resolution (waveformmaps.xml).
    /// </summary>
    [Serializable]
    public class WaveformMap
    {
        public double HResolution;
        public double VResolution;
        public int FireFrequency;
        public string DefaultWaveform;
        public List<CustomWaveformEntry> CustomWaveforms = new List<CustomWaveformEntry>();

        /// <summary>
        /// The head's own waveform, when it has one (the name match ignores case).
        /// </summary>
        public bool GetCustomWaveform(string name, ref CustomWaveformEntry entry)
        {
            foreach (CustomWaveformEntry custom in CustomWaveforms)
            {
                if (string.Equals(custom.HeadName, name, StringComparison.OrdinalIgnoreCase))
                {
                    entry = custom;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The head and colour adjustments for one print resolution (printAlignments.xml).
    /// </summary>
    [Serializable]
    public class PrintAlignment
    {
        public double HResolution;
        public double VResolution;
        public int LeftRightAdjustment;
        public List<HeadWaveformAdjustments> HeadAdjustments = new List<HeadWaveformAdjustments>();
        public List<ColorAdjustment> ColorAdjustments = new List<ColorAdjustment>();

        /// <summary>
        /// The adjustments of this colour, when it has them (the name match ignores case).
        /// </summary>
        public bool GetColorAdjustments(string color, out ColorAdjustment adjustment)
        {
            adjustment = ColorAdjustments.Find(delegate(ColorAdjustment c) { return string.Equals(c.ColorName, color, StringComparison.OrdinalIgnoreCase); });
            return adjustment.ColorName != null;
        }
    }

    /// <summary>
    /// The qualities offered for images of one resolution (qualitydefs.xml).
    /// </summary>
    [Serializable]
    public class QualitySet
    {
        public double HorizontalDpi;
        public double VerticalDpi;
        public List<QualityMapping> Mappings = new List<QualityMapping>();

        /// <summary>
        /// Orders the mappings by Index.
        /// </summary>
        public void Sort()
        {
            Mappings.Sort(delegate(QualityMapping a, QualityMapping b) { return a.Index.CompareTo(b.Index); });
        }

        /// <summary>
        /// The set for this resolution (compared at three decimals), or null.
        /// </summary>
        public static QualitySet GetQualitySet(List<QualitySet> sets, double horizontalDpi, double verticalDpi)
        {
            return sets.Find(delegate(QualitySet s)
            {
                return Math.Round(s.HorizontalDpi, 3) == Math.Round(horizontalDpi, 3) && Math.Round(s.VerticalDpi, 3) == Math.Round(verticalDpi, 3);
            });
        }
    }

    /// <summary>
    /// A quality as the print quality list shows it: its name, its number of passes, and its index.
    /// </summary>
    [Serializable]
    public class QualityMapping
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public int Passes;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One calibration row of the head voltage DAC: the count sent and the voltage each channel gave
    /// (voltageCalibration.xml).
    /// </summary>
    [Serializable]
    public class VoltageCalibrationElement
    {
        [XmlAttribute]
        public int CountValue;
        public List<double> ChannelVoltages = new List<double>();
    }

    /// <summary>
    /// An entry of tankdefs.xml, which nothing loads yet (IrisGlobalConfigObject.InitTankDefs).
    /// </summary>
    [Serializable]
    public class TankGroup
    {
    }

    /// <summary>
    /// One point of the gantry profile: the two linear encoders (microns) and the two motors
    /// (counts) at one position.
    /// </summary>
    public struct IrisGantryProfilePosition
    {
        public long EncoderPositionX;
        public long EncoderPositionY;
        public long XMotorCounts;
        public long YMotorCounts;

        /// <summary>
        /// True when both encoders moved by step from previous, within tolerance.
        /// </summary>
        public bool ProfileDataIsOkay(IrisGantryProfilePosition previous, long step, int tolerance)
        {
            return Math.Abs(EncoderPositionX - (previous.EncoderPositionX + step)) <= tolerance
                && Math.Abs(EncoderPositionY - (previous.EncoderPositionY + step)) <= tolerance;
        }
    }
}
