/*
 * Declares XML shapes for head waveform settings. These are a custom waveform string keyed by head
 * name, used by the fire-voltage code when non-empty; four firing-order bit patterns; and
 * per-letter shifts, written as attributes and left out of the XML when zero.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using VeltaDex.Iris.Properties;

namespace VeltaDex.Iris
{
    #region Taneo Definitions
	[Serializable]
	public struct CustomWaveformEntry
	{
		[XmlAttribute("headName")]
		public string HeadName;
		[XmlAttribute("customWaveform")]
		public string CustomWaveform;
	}
	#endregion
}

namespace VeltaDex.Iris.Head
{
    #region Taneo Definitions
	[Flags]
	public enum TTecCE2Sequence : int
	{
		ABC = 0x24, // 100100
		CBA = 0x06, // 000110
		ACB = 0x18, // 011000
		CAB = 0x12, // 010010
	}

	[Serializable]
	public struct SequenceShifts
	{
		[DefaultValue(0)]
		[XmlAttribute("a")]
		public int A;
		[DefaultValue(0)]
		[XmlAttribute("b")]
		public int B;
		[DefaultValue(0)]
		[XmlAttribute("c")]
		public int C;
	}
	#endregion
}
