/*
 * Defines two XML-serializable settings structs. The first is a print pass control block holding
 * line and nozzle ranges for full-head, half-head and two-board printing, blank-line counts, media
 * and image advances, a reverse flag and the index of the next block. The second is a voltage
 * adjustment keyed by head name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using VeltaDex.Iris.Properties;

namespace VeltaDex.Iris
{
    #region Print Control
	[Serializable]
	public struct PrintPassControlBlock
	{
		// New Line Settings
		[XmlElement]
		public Int32 TopLine;
		[XmlElement]
		public Int32 BottomLine;
		// 2 Board Mode
		[XmlElement(ElementName = "TopNozzleB"), DefaultValue(0)]
		public Int32 TopNozzleB;
		[XmlElement(ElementName = "BottomNozzleB"), DefaultValue(0)]
		public Int32 BottomNozzleB;
		[XmlElement(ElementName = "TopLineB"), DefaultValue(0)]
		public Int32 TopLineB;
		[XmlElement(ElementName = "BottomLineB"), DefaultValue(0)]
		public Int32 BottomLineB;
		
		// Half Head
		[XmlElement(ElementName = "PrependedBlankLineCountHalf"), DefaultValue(0)]
		public Int32 PrependedBlankLineCountHalf;
		[XmlElement(ElementName = "TopNozzleA"), DefaultValue(0)]
		public Int32 TopNozzleA;
		[XmlElement(ElementName = "BottomNozzleA"), DefaultValue(0)]
		public Int32 BottomNozzleA;
		/// <summary>
		/// The XML element name differs from the field name, so renaming either one breaks reading
		/// of files already saved.
		/// </summary>
		[XmlElement(ElementName = "PrependedBlankLineCount")]
		public Int32 PrependedBlankLineCountFull;

		// Print Pass Parameters
		[XmlElement]
		public Int32 PrePrintMediaAdvance;
		[XmlElement]
		public Boolean PrintReverseFlag;
		[XmlElement]
		public Int32 PostPrintImageAdvance;
		[XmlElement]
		public Int32 PostPrintMediaAdvance;
		/// <summary>
		/// Left out of the XML when false, so files without this element read as not waiting.
		/// </summary>
		[XmlElement, DefaultValue(false)]
		public Boolean WaitForGantryMotionComplete;
		[XmlElement]
		public Int32 NextControlBlockIndex;
		[XmlElement]
		public Int32 HorizontalInterlacePhase;
	}
    #endregion

	#region Operating Mode
	[Serializable]
	public struct HeadWaveformAdjustments
	{
		/// <summary>
		/// The head name is written as an attribute, so each adjustment appears as one element with
		/// the name on it.
		/// </summary>
		[XmlAttribute]
		public string HeadName;
		public double VoltageAdjustment;
	}
	#endregion
}
