/*
 * Holds per-head tending state: numbers for color, fill pump, fill valve and empty valve, the stop
 * times for emptying, filling and recirculation, and an idle flag.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using VeltaDex.Iris.Properties;

namespace VeltaDex.Iris
{
	public struct IrisHeadControlBlock
	{
		public string Name;
		public int Color;
		public int FillPumpNumber;
		public int FillValve;
		public int EmptyValve;
		public DateTime StopEmptyTime;
		public DateTime StopFillTime;
		public DateTime StopRecirculationTime;
		public bool IsIdle;
	}
}
