/*
 * Holds per-color alignment values for XML settings: the color name is written as an attribute,
 * and the forward and reverse halfhead and color-to-color adjustments as elements.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using VeltaDex.Iris.Properties;
using VeltaDex.Iris.Head;

namespace VeltaDex.Iris
{
	#region Configuration
	[Serializable]
	public struct ColorAdjustment
	{
		[XmlAttribute]
		public string ColorName;
		public double HalfheadAlignmentAdjustment;
		public double ColorToColorAdjustment;
		public double HalfheadAlignmentAdjustmentReverse;
		public double ColorToColorAdjustmentReverse;
	}
	#endregion
}
