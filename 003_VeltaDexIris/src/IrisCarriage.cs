namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using VeltaDex.Global;
    using VeltaDex.Image;
    using VeltaDex.Iris.Head;

    /// <summary>
    /// The order in which the three firing phases of a CE2 head fire, and their shifts, for one
    /// horizontal resolution and pass direction (sequenceMappings.xml).
    /// </summary>
    public class SequenceMapping
    {
        public double HResolution;
        public bool PrintReverse;
        public TTecCE2Sequence Sequence;
        public SequenceShifts Shifts;
    }

    /// <summary>
    /// The carriage: its heads and the data path from the image to the board. Each pass the heads
    /// are filled (from the image cache, or for a spit), their lines turned into head swaths, the
    /// head swaths laid side by side at each head's datum into a carriage swath, and the carriage
    /// swath sent to the board's image FIFO. The carriage swath has one slot per head address in
    /// the head definitions for every fire column.
    /// </summary>
    public class IrisCarriage : IDisposable
    {
        public const double LinearEncoderCountsPerInch = 25400;
        public const int CarriageSwathBufferCount = 4;
        public const string SequenceMappingFile = "sequenceMappings.xml";

        private readonly IrisTTecPrintheadCollection heads = new IrisTTecPrintheadCollection();
        private readonly Dictionary<IrisTTecPrinthead, int[]> headOffsets = new Dictionary<IrisTTecPrinthead, int[]>();
        private readonly Queue<byte[]> readySwaths = new Queue<byte[]>();
        private int headSlots;
        private int bitsPerPixel = 1;
        private int lineLengthBytes = 1;
        private double verticalDpi = IrisTTecPrinthead.FullHeadVDPI;
        private ColorMap colorMap;

        public IrisCarriage(TTecHeadElementCollection headProperties)
        {
            foreach (TTecHeadElement head in headProperties)
                headSlots = Math.Max(headSlots, head.Address + 1);
            CarriageController = new IrisCarriageController();
        }

        public static double CarriageWidthInInches
        {
            get { return 6.0; }
        }

        public IrisCarriageController CarriageController { get; private set; }

        public IrisTTecPrintheadCollection Heads
        {
            get { return heads; }
        }

        public int CarriageSwathBuffersAvailable
        {
            get { lock (readySwaths) return CarriageSwathBufferCount - readySwaths.Count; }
        }

        public int CarriageSwathsReadyToSend
        {
            get { lock (readySwaths) return readySwaths.Count; }
        }

        public void AddHead(IrisTTecPrinthead head)
        {
            heads.Add(head);
            headSlots = Math.Max(headSlots, head.Address + 1);
            head.InitLines(lineLengthBytes);
            UpdateHeadProperties();
        }

        /// <summary>
        /// Works out each head's place in the swath from its datum: the fire columns it starts at
        /// forward and in reverse, and the image lines it sits below the highest head.
        /// </summary>
        public void UpdateHeadProperties()
        {
            double top = double.MaxValue;
            foreach (IrisTTecPrinthead head in heads)
                top = Math.Min(top, head.Datum.YForward);
            foreach (IrisTTecPrinthead head in heads)
            {
                headOffsets[head] = new int[] {
                    (int)Math.Round(head.Datum.XForward * head.HorizontalDpi),
                    (int)Math.Round(head.Datum.XReverse * head.HorizontalDpi),
                    (int)Math.Round((head.Datum.YForward - top) * verticalDpi) };
            }
        }

        public void SetHeadProperties(double horizontalDpi, double verticalDpi, int bitsPerPixel)
        {
            this.bitsPerPixel = bitsPerPixel;
            this.verticalDpi = verticalDpi;
            foreach (IrisTTecPrinthead head in heads)
                head.SetHeadProperties(horizontalDpi, verticalDpi);
            UpdateHeadProperties();
        }

        /// <summary>
        /// Sends the fire sequences for the print's resolution to the board: forward passes take
        /// the forward mapping and reverse passes the reverse one, swapped for a print run
        /// backwards. Throws FileNotFoundException without sequenceMappings.xml, and
        /// ArgumentException when it has no valid mapping for the resolution.
        /// </summary>
        public void LoadWaveforms(PrintMode printMode, WaveformMap waveformMap, PrintAlignment printAlignment, bool printBackwards)
        {
            if (!File.Exists(SequenceMappingFile))
                throw new FileNotFoundException("The sequence mapping file is missing.", SequenceMappingFile);
            List<SequenceMapping> mappings = XmlFileLoader.LoadFile<SequenceMapping>(SequenceMappingFile);
            for (int reverse = 0; reverse < 2; reverse++)
            {
                bool mappingReverse = (reverse == 1) != printBackwards;
                SequenceMapping mapping = mappings.Find(delegate(SequenceMapping m)
                {
                    return m.PrintReverse == mappingReverse && Math.Abs(m.HResolution - waveformMap.HResolution) < 0.01;
                });
                if (mapping == null || !Enum.IsDefined(typeof(TTecCE2Sequence), mapping.Sequence))
                    throw new ArgumentException(string.Format("No valid sequence mapping for {0} dpi.", waveformMap.HResolution));
                CarriageController.WriteRegister((byte)(IrisCarriageController.SequenceRegister + reverse), (byte)mapping.Sequence);
                byte shifts = (byte)(IrisCarriageController.ShiftRegister + 3 * reverse);
                CarriageController.WriteRegister(shifts, (byte)mapping.Shifts.A);
                CarriageController.WriteRegister((byte)(shifts + 1), (byte)mapping.Shifts.B);
                CarriageController.WriteRegister((byte)(shifts + 2), (byte)mapping.Shifts.C);
            }
        }

        public void PrintInit(double fireFrequency)
        {
            PrintInit(fireFrequency, null);
        }

        /// <summary>
        /// Sets the fire frequency and pixel depth on the board; colorMap names the image's planes
        /// (the image cache's own map when null).
        /// </summary>
        public void PrintInit(double fireFrequency, ColorMap colorMap)
        {
            this.colorMap = colorMap;
            int frequency = (int)Math.Round(fireFrequency);
            CarriageController.WriteRegister(IrisCarriageController.FireFrequencyRegister, (byte)frequency);
            CarriageController.WriteRegister((byte)(IrisCarriageController.FireFrequencyRegister + 1), (byte)(frequency >> 8));
            CarriageController.WriteRegister(IrisCarriageController.BitsPerPixelRegister, (byte)bitsPerPixel);
        }

        public void InitHeadLines(int lineLengthBytes)
        {
            this.lineLengthBytes = lineLengthBytes;
            ClearHeads();
        }

        public void ClearHeads()
        {
            foreach (IrisTTecPrinthead head in heads)
                head.InitLines(lineLengthBytes);
        }

        public void ClearSwathBuffers()
        {
            lock (readySwaths)
                readySwaths.Clear();
        }

        public void FillHeadsForSpit(int spitCount)
        {
            FillHeadsForSpit(null, spitCount, spitCount);
        }

        /// <summary>
        /// Fills every nozzle of the heads whose colours the map holds (all heads without a map)
        /// with spitCount full-strength drops, spitCountWhite on white heads.
        /// </summary>
        public void FillHeadsForSpit(ColorMap colorMap, int spitCount, int spitCountWhite)
        {
            int fullDrop = (1 << bitsPerPixel) - 1;
            foreach (IrisTTecPrinthead head in heads)
            {
                int count = head.ColorList[0].ToLower().StartsWith("white") ? spitCountWhite : spitCount;
                head.InitLines((Math.Max(spitCount, spitCountWhite) * bitsPerPixel + 7) / 8);
                for (int c = 0; c < head.ColorList.Count; c++)
                {
                    if (colorMap != null && Plane(colorMap, head.ColorList[c]) < 0)
                        continue;
                    foreach (byte[] line in head.Lines[c])
                        for (int x = 0; x < count; x++)
                            ImageLineSource.SetPixel(line, x, bitsPerPixel, fullDrop);
                }
            }
        }

        /// <summary>
        /// Fills the heads for a pass whose dots the mask chooses (its columns repeat across the
        /// image); with horizontalInterlace only every second column, from the phase, prints.
        /// </summary>
        public void FillHeadsFromCache(ImageCache cache, PhaseMask mask, int passIndex, int topLine, int bottomLine, int topLineB, int bottomLineB, bool printReverse, bool horizontalInterlace, int horizontalInterlacePhase)
        {
            FillHeads(cache, mask, 0, 2, 1, verticalDpi, topLine, bottomLine, topLineB, bottomLineB, horizontalInterlace, horizontalInterlacePhase);
        }

        /// <summary>
        /// Fills the heads for pass passIndex of numberOfPasses without a mask: the dot in column x
        /// of cache line y prints on the pass where (x + y) mod numberOfPasses equals passIndex mod
        /// numberOfPasses, so the passes that cover a line share its dots; with
        /// horizontalInterlaceOn only the columns x mod horizontalInterlace = horizontalInterlacePhase.
        /// </summary>
        public void FillHeadsFromCache(ImageCache cache, PhaseMaskCollection phaseMask, int passIndex, int horizontalInterlace, int numberOfPasses, double imageVerticalDpi, int topLine, int bottomLine, int topLineB, int bottomLineB, bool printReverse, bool horizontalInterlaceOn, int horizontalInterlacePhase)
        {
            FillHeads(cache, null, passIndex, horizontalInterlace, numberOfPasses, imageVerticalDpi, topLine, bottomLine, topLineB, bottomLineB, horizontalInterlaceOn, horizontalInterlacePhase);
        }

        /// <summary>
        /// Nozzle n of a row-r head prints full-head element 2n + r of the block's lines (lines B
        /// for row 1 when the block has them), below by the head's line offset.
        /// </summary>
        private void FillHeads(ImageCache cache, PhaseMask mask, int passIndex, int interlace, int passes, double imageVerticalDpi, int topLine, int bottomLine, int topLineB, int bottomLineB, bool interlaceOn, int interlacePhase)
        {
            ColorMap map = colorMap ?? cache.SourceColorMap;
            double dotsPerElement = imageVerticalDpi / IrisTTecPrinthead.FullHeadVDPI;
            int pixels = lineLengthBytes * 8 / bitsPerPixel;
            passes = Math.Max(1, passes);
            foreach (IrisTTecPrinthead head in heads)
            {
                head.InitLines(lineLengthBytes);
                bool rowB = head.RowIndex == 1 && (topLineB != 0 || bottomLineB != 0);
                int first = rowB ? topLineB : topLine;
                int last = rowB ? bottomLineB : bottomLine;
                int offset = headOffsets[head][2];
                for (int n = 0; n < IrisTTecPrinthead.NozzlesPerColor; n++)
                {
                    int line = first + (int)((2 * n + head.RowIndex) * dotsPerElement);
                    if (line > last)
                        break;
                    byte[][] image = cache.GetLine(line + offset);
                    byte[] maskLine = mask == null ? null : mask.GetLine(line + offset)[0];
                    for (int c = 0; c < head.ColorList.Count; c++)
                    {
                        int plane = Plane(map, head.ColorList[c]);
                        if (plane < 0)
                            continue;
                        for (int x = 0; x < pixels; x++)
                        {
                            int value = ImageLineSource.GetPixel(image[plane], x, bitsPerPixel);
                            if (value == 0 || (interlaceOn && x % interlace != interlacePhase))
                                continue;
                            if (maskLine != null ? ImageLineSource.GetPixel(maskLine, x % (maskLine.Length * 8 / bitsPerPixel), bitsPerPixel) == 0
                                                 : (x + line) % passes != passIndex % passes)
                                continue;
                            ImageLineSource.SetPixel(head.Lines[c][n], x, bitsPerPixel, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The image plane a head colour prints: the plane of that name, or else of the name
        /// without its number (the white1 and white2 heads print the white plane).
        /// </summary>
        private static int Plane(ColorMap map, string color)
        {
            int plane = map.Colors.IndexOf(color);
            return plane >= 0 ? plane : map.Colors.IndexOf(color.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9'));
        }

        public void MakeHeadSwaths(bool printReverse, int leftPad, int rightPad)
        {
            foreach (IrisTTecPrinthead head in heads)
                head.MakeSwath(printReverse, leftPad, rightPad, bitsPerPixel);
        }

        /// <summary>
        /// Lays the head swaths into a free carriage swath buffer: fire column f holds, in head
        /// address order, each head's column f less its datum offset for the direction.
        /// </summary>
        public void MakeCarriageSwath(bool printReverse)
        {
            int slotBytes = 0, fires = 0;
            foreach (IrisTTecPrinthead head in heads)
            {
                slotBytes = Math.Max(slotBytes, head.ColumnBytes(bitsPerPixel));
                fires = Math.Max(fires, headOffsets[head][printReverse ? 1 : 0] + head.SwathColumns);
            }
            byte[] swath = new byte[fires * headSlots * slotBytes];
            foreach (IrisTTecPrinthead head in heads)
            {
                int columnBytes = head.ColumnBytes(bitsPerPixel);
                int offset = headOffsets[head][printReverse ? 1 : 0];
                for (int column = 0; column < head.SwathColumns; column++)
                    Array.Copy(head.Swath, column * columnBytes, swath, ((offset + column) * headSlots + head.Address) * slotBytes, columnBytes);
            }
            lock (readySwaths)
                readySwaths.Enqueue(swath);
        }

        public void SendCarriageSwath()
        {
            SendCarriageSwath(true, "");
        }

        /// <summary>
        /// Sends the oldest ready swath and frees its buffer; with wait, first waits (up to 10 s)
        /// for room in the board's image FIFO.
        /// </summary>
        public void SendCarriageSwath(bool wait, string name)
        {
            byte[] swath;
            lock (readySwaths)
            {
                if (readySwaths.Count == 0)
                    return;
                swath = readySwaths.Dequeue();
            }
            DateTime giveUp = DateTime.Now.AddSeconds(10);
            while (wait && CarriageController.SwathsInImageFIFO >= IrisCarriageController.ImageFIFOSwaths && DateTime.Now < giveUp)
                Thread.Sleep(5);
            CarriageController.SendSwath(swath, name);
        }

        public void SetPrintTriggerPoints(double leftTrigger, double rightTrigger)
        {
            CarriageController.SetPrintTriggerCounts((int)Math.Round(leftTrigger * LinearEncoderCountsPerInch), (int)Math.Round(rightTrigger * LinearEncoderCountsPerInch));
        }

        public double GetCarriagePositionInches()
        {
            return CarriageController.GetCarriagePositionCounts() / LinearEncoderCountsPerInch;
        }

        public void SetCarriagePositionInches(double inches)
        {
            CarriageController.SetCarriagePositionCounts((int)Math.Round(inches * LinearEncoderCountsPerInch));
        }

        /// <summary>
        /// How far apart, across the carriage, the heads' first nozzles sit printing forward.
        /// </summary>
        public double GetForwardEffectiveCarriageWidthInches()
        {
            return Span(delegate(IrisTTecPrinthead h) { return h.Datum.XForward; });
        }

        public double GetReverseEffectiveCarriageWidthInches()
        {
            return Span(delegate(IrisTTecPrinthead h) { return h.Datum.XReverse; });
        }

        /// <summary>
        /// From the highest head's first nozzle to the lowest head's last, in inches.
        /// </summary>
        public double GetFullCarriageHeight()
        {
            return Span(delegate(IrisTTecPrinthead h) { return h.Datum.YForward; }) + 2 * IrisTTecPrinthead.NozzlesPerColor / IrisTTecPrinthead.FullHeadVDPI;
        }

        private double Span(Func<IrisTTecPrinthead, double> place)
        {
            double low = double.MaxValue, high = double.MinValue;
            foreach (IrisTTecPrinthead head in heads)
            {
                low = Math.Min(low, place(head));
                high = Math.Max(high, place(head));
            }
            return high >= low ? high - low : 0;
        }

        public void Dispose()
        {
            CarriageController.Dispose();
        }
    }
}
