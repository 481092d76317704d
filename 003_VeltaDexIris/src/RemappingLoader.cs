namespace VeltaDex.Iris
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using VeltaDex.Global;
    using VeltaDex.Image;

    /// <summary>
    /// How a print at one resolution and quality (QualityMapping.Index) is printed instead: the
    /// print mode each way, the mask (an .isi file, with its roll values) each way, and
    /// overrides of the overprints (negative: keep), fire frequency, bits per pixel and horizontal
    /// interlace (0: keep).
    /// </summary>
    public class RemappingEntry
    {
        public double HorizontalDpi;
        public double VerticalDpi;
        public int Index;
        public string UniPrintMode;
        public string BiPrintMode;
        public string UniMaskFile;
        public List<int> UniMaskRollValues = new List<int>();
        public string BiMaskFile;
        public List<int> BiMaskRollValues = new List<int>();
        public int Overprints = -1;
        public int FireFrequency;
        public int Bpp;
        public int HorizontalInterlace;

        [XmlIgnore]
        public Mask UniMask
        {
            get { return LoadMask(UniMaskFile, UniMaskRollValues); }
        }

        [XmlIgnore]
        public Mask BiMask
        {
            get { return LoadMask(BiMaskFile, BiMaskRollValues); }
        }

        private static Mask LoadMask(string file, List<int> rollValues)
        {
            if (string.IsNullOrEmpty(file))
                return null;
            return new Mask(new IrisISIFile3(file, FileMode.Open, FileAccess.Read), new List<int>(rollValues));
        }
    }

    /// <summary>
    /// The print remappings file (print_remappings.xml). Throws FileNotFoundException when it is
    /// absent.
    /// </summary>
    public class RemappingLoader
    {
        private readonly List<RemappingEntry> entries;

        public RemappingLoader(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("There is no print remappings file.", fileName);
            entries = XmlFileLoader.LoadFile<RemappingEntry>(fileName);
        }

        /// <summary>
        /// The entry for the resolution and quality index; null when there is none.
        /// </summary>
        public RemappingEntry GetRemappingEntry(double horizontalDpi, double verticalDpi, int index)
        {
            return entries.Find(delegate(RemappingEntry e)
            {
                return e.Index == index && System.Math.Abs(e.HorizontalDpi - horizontalDpi) < 0.01 && System.Math.Abs(e.VerticalDpi - verticalDpi) < 0.01;
            });
        }
    }
}
