namespace VeltaDex.Iris
{
    using DoubleBoardLib;

    /// <summary>
    /// The bulk ink sensor (serial prefix bulk_ink_): its channels 0 to 5 watch the bulk bottles
    /// of cyan, magenta, yellow, black and the two whites.
    /// </summary>
    public class T1000BulkInkSensor : BulkInkSensor
    {
        public class SensorData
        {
            internal SensorData(InkLowData low)
            {
                CyanLow = low[0];
                MagentaLow = low[1];
                YellowLow = low[2];
                BlackLow = low[3];
                WhiteLow = low[4] || low[5];
            }

            public bool CyanLow { get; private set; }
            public bool MagentaLow { get; private set; }
            public bool YellowLow { get; private set; }
            public bool BlackLow { get; private set; }
            public bool WhiteLow { get; private set; }
        }

        public void Init()
        {
            Init("bulk_ink_");
        }

        /// <summary>
        /// Null when the sensor does not answer.
        /// </summary>
        public SensorData GetSensorData()
        {
            InkLowData low = GetBoardData();
            return low == null ? null : new SensorData(low);
        }
    }
}
