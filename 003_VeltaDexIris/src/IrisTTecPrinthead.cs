[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace VeltaDex.Iris
{
    using System.Collections;
    using System.Collections.Generic;
    using VeltaDex.Head;
    using VeltaDex.Image;
    using VeltaDex.Printhead;

    /// <summary>
    /// One row (A or B) of a CE2 head: for each of its colours, NozzlesPerColor nozzles at half the
    /// full head's vertical pitch. Row B's nozzles sit between row A's, so a full head's element e
    /// is nozzle e / 2 of row e % 2.
    /// </summary>
    public class IrisTTecPrinthead : BasePrinthead
    {
        public const int NozzlesPerColor = 160;

        public static double HalfHeadHDPI { get { return 302.380952; } }
        public static double HalfHeadVDPI { get { return FullHeadVDPI / 2; } }
        public static double FullHeadVDPI { get { return 601.183432; } }

        public IrisTTecPrinthead(int address, string name, string[] colors, DatumLocation datum, double angle, int drivingVoltage, int rowIndex)
        {
            Address = address;
            Name = name;
            ColorList = new List<string>(colors);
            ResetDatum(datum);
            SaberAngle = angle;
            DrivingVoltage = drivingVoltage;
            RowIndex = rowIndex;
            Lines = new byte[ColorList.Count][][];
        }

        public int Address { get; private set; }
        public string Name { get; private set; }
        public List<string> ColorList { get; private set; }
        public int DrivingVoltage { get; private set; }
        public int RowIndex { get; private set; }
        public double HorizontalDpi { get; private set; }
        public double VerticalDpi { get; private set; }
        public DatumLocation Datum { get { return datum; } }

        /// <summary>
        /// The head's image: one line per colour and nozzle, filled for the next pass.
        /// </summary>
        internal byte[][][] Lines { get; private set; }

        /// <summary>
        /// The lines turned into firing order: per column, per colour and nozzle, the pixel bits.
        /// Only MakeSwath sets it, so the lines of the next pass may be filled while it is laid
        /// into a carriage swath.
        /// </summary>
        internal byte[] Swath { get; set; }
        internal int SwathColumns { get; set; }

        public void SetHeadProperties(double horizontalDpi, double verticalDpi)
        {
            HorizontalDpi = horizontalDpi;
            VerticalDpi = verticalDpi;
        }

        internal int ColumnBytes(int bitsPerPixel)
        {
            return (ColorList.Count * NozzlesPerColor * bitsPerPixel + 7) / 8;
        }

        internal void InitLines(int lineLengthBytes)
        {
            for (int c = 0; c < Lines.Length; c++)
            {
                Lines[c] = new byte[NozzlesPerColor][];
                for (int n = 0; n < NozzlesPerColor; n++)
                    Lines[c][n] = new byte[lineLengthBytes];
            }
        }

        /// <summary>
        /// Builds the swath: columns leftPad blank, the lines' columns (last first when reversed),
        /// then rightPad blank.
        /// </summary>
        internal void MakeSwath(bool printReverse, int leftPad, int rightPad, int bitsPerPixel)
        {
            int width = Lines.Length == 0 || Lines[0] == null ? 0 : Lines[0][0].Length * 8 / bitsPerPixel;
            int columnBytes = ColumnBytes(bitsPerPixel);
            SwathColumns = leftPad + width + rightPad;
            Swath = new byte[SwathColumns * columnBytes];
            for (int x = 0; x < width; x++)
            {
                int column = leftPad + (printReverse ? width - 1 - x : x);
                long bit = 0;
                for (int c = 0; c < Lines.Length; c++)
                    for (int n = 0; n < NozzlesPerColor; n++, bit++)
                    {
                        int value = ImageLineSource.GetPixel(Lines[c][n], x, bitsPerPixel);
                        if (value != 0)
                            ImageLineSource.SetPixel(Swath, (long)column * columnBytes * 8 / bitsPerPixel + bit, bitsPerPixel, value);
                    }
            }
        }
    }

    /// <summary>
    /// The heads on the carriage, in the order they were added, found by name (null when absent).
    /// </summary>
    public class IrisTTecPrintheadCollection : IEnumerable<IrisTTecPrinthead>
    {
        private readonly List<IrisTTecPrinthead> heads = new List<IrisTTecPrinthead>();

        public IrisTTecPrinthead this[string name]
        {
            get { return heads.Find(delegate(IrisTTecPrinthead h) { return h.Name == name; }); }
        }

        internal void Add(IrisTTecPrinthead head)
        {
            heads.Add(head);
        }

        public IEnumerator<IrisTTecPrinthead> GetEnumerator()
        {
            return heads.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
