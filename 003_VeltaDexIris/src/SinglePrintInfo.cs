namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using VeltaDex.Image;

    /// <summary>
    /// One pass through the printer of one layer (or one overprint of it): the image, where it
    /// goes on the table, and the mode, waveforms, alignment, mask and lamps it prints with. A
    /// value: a copy changed does not change the one it came from. Distances are in inches.
    /// </summary>
    public struct SinglePrintInfo
    {
        public int BitsPerPixel { get; set; }
        public bool DoBoundsCheck { get; set; }
        public bool EvenOdd { get; set; }
        public double GlobalXStart { get; set; }
        public double GlobalYStart { get; set; }
        public int HorizontalCopies { get; set; }
        public int VerticalCopies { get; set; }
        public double HorizontalCopyGap { get; private set; }
        public double VerticalCopyGap { get; private set; }
        public double HorizontalDPI { get; set; }
        public int HorizontalInterlace { get; set; }
        public string ImagePath { get; set; }
        public ImageLineSource ImageSource { get; set; }
        public Mask Mask { get; set; }
        public double MaxBottomEdge { get; set; }
        public int Overprints { get; set; }
        public int PrePrintSpitCount { get; set; }
        public int PrePrintSpitCountWhite { get; set; }
        public PrintAlignment PrintAlignment { get; set; }
        public bool PrintBackwards { get; set; }
        public PrintMode PrintMode { get; set; }
        public List<int> RowIndicesUsed { get; set; }
        public bool TestPrint { get; set; }
        public double TestPrintHeight { get; set; }
        public double TestPrintWidth { get; set; }
        public bool UsePrecalculatedBounds { get; set; }
        public WaveformMap WaveformMap { get; set; }

        /// <summary>
        /// Per colour, the bit conversions of an upscaled image (nothing sets one yet).
        /// </summary>
        public Dictionary<string, byte[]> TranslationTable { get; private set; }

        public double LeftEdge { get; private set; }
        public double TopEdge { get; private set; }
        public double PrintOriginX { get; private set; }
        public double PrintOriginY { get; private set; }
        public double MaxPrintX { get; private set; }
        public double MaxPrintY { get; private set; }
        public BulbMode BulbMode { get; private set; }
        public PrintLampMode LampMode { get; private set; }
        public int LeftLampForwardPower { get; private set; }
        public int LeftLampReversePower { get; private set; }
        public int RightLampForwardPower { get; private set; }
        public int RightLampReversePower { get; private set; }

        /// <summary>
        /// The waveform the print's waveform map names by default.
        /// </summary>
        public string WaveformPath
        {
            get { return WaveformMap == null ? null : WaveformMap.DefaultWaveform; }
        }

        public void SetPrintOrigins(double originX, double originY)
        {
            PrintOriginX = originX;
            PrintOriginY = originY;
        }

        public void SetPrintMaximums(double maxX, double maxY)
        {
            MaxPrintX = maxX;
            MaxPrintY = maxY;
        }

        /// <summary>
        /// Places the layer's image at left and top from the print origin (millimetres when
        /// metric), moved by the layer's own offsets.
        /// </summary>
        public void SetPositions(IrisISIFile3 layer, double left, double top, bool metric)
        {
            double inches = metric ? 1 / 25.4 : 1;
            LeftEdge = PrintOriginX + left * inches + layer.XOffset;
            TopEdge = PrintOriginY + top * inches + layer.YOffset;
        }

        public void SetCopyGaps(double horizontalGap, double verticalGap, bool metric)
        {
            double inches = metric ? 1 / 25.4 : 1;
            HorizontalCopyGap = horizontalGap * inches;
            VerticalCopyGap = verticalGap * inches;
        }

        /// <summary>
        /// The lamps' powers each way are their high powers while lit, else 0.
        /// </summary>
        public void SetBulbMode(BulbMode bulbMode, PrintLampMode lampMode)
        {
            BulbMode = bulbMode;
            LampMode = lampMode;
            LeftLampForwardPower = bulbMode.LeftBulb.LampOn ? bulbMode.LeftBulb.ForwardHighPowerPercentage : 0;
            LeftLampReversePower = bulbMode.LeftBulb.LampOn ? bulbMode.LeftBulb.ReverseHighPowerPercentage : 0;
            RightLampForwardPower = bulbMode.RightBulb.LampOn ? bulbMode.RightBulb.ForwardHighPowerPercentage : 0;
            RightLampReversePower = bulbMode.RightBulb.LampOn ? bulbMode.RightBulb.ReverseHighPowerPercentage : 0;
        }
    }

    public class PrintEventArgs : EventArgs
    {
        public PrintEventArgs(string message, DateTime time)
        {
            Message = message;
            Time = time;
        }

        public string Message { get; private set; }
        public DateTime Time { get; private set; }
    }

    public class PrintInitEventArgs : EventArgs
    {
        public PrintInitEventArgs(SinglePrintInfo currentPrint)
        {
            CurrentPrint = currentPrint;
        }

        public SinglePrintInfo CurrentPrint { get; private set; }
    }
}
