/*
 * Defines flag values for an ink sensor's dry and wet readings, each with a description string.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using VeltaDex.Global;
using VeltaDex.Iris.Properties;

namespace VeltaDex.Iris
{
	[Flags]
	public enum TTecInkLevelStatus : int
	{
		[EnumValueDescription("Ink sensor dry")]
		InkSensorDry = 0x1,
		[EnumValueDescription("Ink sensor wet")]
		InkSensorWet = 0x2
	}
}
