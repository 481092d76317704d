namespace VeltaDex.Iris
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using VeltaDex.Global;

    /// <summary>
    /// A named setting of both UV lamps for one print direction, as bulbModes.xml holds them.
    /// </summary>
    public class BulbMode
    {
        [XmlAttribute]
        public string Name;
        public PrintDirection Direction;
        public BulbSetting LeftBulb = new BulbSetting();
        public BulbSetting RightBulb = new BulbSetting();

        public static List<BulbMode> LoadBulbModes(string fileName)
        {
            return XmlFileLoader.LoadFile<BulbMode>(fileName);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One lamp in a bulb mode: whether it is lit, its high power each way, and whether its
    /// shutter opens each way.
    /// </summary>
    public class BulbSetting
    {
        public bool LampOn;
        public int ForwardHighPowerPercentage;
        public int ReverseHighPowerPercentage;
        public ShutterState ForwardShutterState = ShutterState.Closed;
        public ShutterState ReverseShutterState = ShutterState.Closed;
    }

    /// <summary>
    /// The shutter modes a print sends to the two lamps.
    /// </summary>
    public class PrintLampMode
    {
        public PrintLampMode(string name, ShutterMode leftShutterMode, ShutterMode rightShutterMode)
        {
            Name = name;
            LeftShutterMode = leftShutterMode;
            RightShutterMode = rightShutterMode;
        }

        public string Name { get; private set; }
        public ShutterMode LeftShutterMode { get; set; }
        public ShutterMode RightShutterMode { get; set; }
    }
}
