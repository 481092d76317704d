using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace VeltaDex.Image
{
    /// <summary>
    /// One image in ISI format version 3, a file of its own or a layer of an .ism at FileOffset.
    /// Layout, little-endian, from FileOffset (strings as BinaryWriter writes them: a 7-bit
    /// encoded length, then UTF-8):
    ///   4 bytes   "ISI" and the version byte 3
    ///   int32     HorizontalDots           int32   VerticalDots
    ///   double    HorizontalDotsPerInch    double  VerticalDotsPerInch
    ///   int32     BitsPerPixel (1, 2 or 4)
    ///   int32     number of colour planes, then that many strings: the colours, in plane order
    ///   string    PrintModeName ("" for none)
    ///   int32     PrintModePasses          double  PrintModeHorizontalDpi   double PrintModeVerticalDpi
    ///   int32     PrintModeInterleave      int32   PrintModeDirection (0 uni-, 1 bidirectional)
    ///   int32     Overprints               byte    TestPrint (0 or 1)
    ///   double    XOffset                  double  YOffset (inches)
    ///   int32     HorizontalCopies         int32   VerticalCopies
    ///   double    HorizontalCopyGap        double  VerticalCopyGap (inches)
    ///   int32     length of the preview, then the preview as a PNG (length 0: none)
    ///   then VerticalDots lines, top first: each line is every plane in turn, each plane
    ///   ceil(HorizontalDots * BitsPerPixel / 8) bytes, the first dot in the highest bits.
    /// </summary>
    public class IrisISIFile3 : IDisposable
    {
        public const byte Version = 3;
        static readonly byte[] Signature = Encoding.ASCII.GetBytes("ISI");

        private readonly string path;
        private readonly FileMode mode;
        private readonly FileAccess access;
        private readonly long fileOffset;
        private FileStream stream;
        private long dataOffset;

        public IrisISIFile3(string path, FileMode mode, FileAccess access) : this(path, mode, access, 0) { }

        public IrisISIFile3(string path, FileMode mode, FileAccess access, long fileOffset)
        {
            this.path = path;
            this.mode = mode;
            this.access = access;
            this.fileOffset = fileOffset;
        }

        public string FilePath { get { return path; } }
        public long FileOffset { get { return fileOffset; } }
        public bool IsOpen { get { return stream != null; } }

        public int HorizontalDots { get; private set; }
        public int VerticalDots { get; private set; }
        public double HorizontalDotsPerInch { get; private set; }
        public double VerticalDotsPerInch { get; private set; }
        public int BitsPerPixel { get; private set; }
        public ColorMap ColorMap { get; private set; }
        public string PrintModeName { get; private set; }
        public int PrintModePasses { get; private set; }
        public double PrintModeHorizontalDpi { get; private set; }
        public double PrintModeVerticalDpi { get; private set; }
        public int PrintModeInterleave { get; private set; }
        public PrintDirection PrintModeDirection { get; private set; }
        public int Overprints { get; private set; }
        public bool TestPrint { get; private set; }
        public double XOffset { get; private set; }
        public double YOffset { get; private set; }
        public int HorizontalCopies { get; private set; }
        public int VerticalCopies { get; private set; }
        public double HorizontalCopyGap { get; private set; }
        public double VerticalCopyGap { get; private set; }
        public Bitmap Preview { get; private set; }

        public int LineLengthBytes
        {
            get { return (HorizontalDots * BitsPerPixel + 7) / 8; }
        }

        /// <summary>
        /// Opens the file and reads the header; it may be called again. False when the file can't
        /// be read or is not an ISI file; throws IrisISIFileBadVersionException for an ISI file of
        /// another version.
        /// </summary>
        public bool Open()
        {
            try
            {
                if (stream == null)
                    stream = new FileStream(path, mode, access, FileShare.Read);
                stream.Position = fileOffset;
                BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
                byte[] signature = reader.ReadBytes(4);
                if (signature.Length < 4 || signature[0] != Signature[0] || signature[1] != Signature[1] || signature[2] != Signature[2])
                {
                    Dispose();
                    return false;
                }
                if (signature[3] != Version)
                {
                    Dispose();
                    throw new IrisISIFileBadVersionException(string.Format("{0} is an ISI file of version {1}; version {2} is needed.", path, signature[3], Version));
                }

                HorizontalDots = reader.ReadInt32();
                VerticalDots = reader.ReadInt32();
                HorizontalDotsPerInch = reader.ReadDouble();
                VerticalDotsPerInch = reader.ReadDouble();
                BitsPerPixel = reader.ReadInt32();
                List<string> colors = new List<string>();
                for (int n = reader.ReadInt32(); n > 0; n--)
                    colors.Add(reader.ReadString());
                ColorMap = new ColorMap(colors);
                string name = reader.ReadString();
                PrintModeName = name.Length > 0 ? name : null;
                PrintModePasses = reader.ReadInt32();
                PrintModeHorizontalDpi = reader.ReadDouble();
                PrintModeVerticalDpi = reader.ReadDouble();
                PrintModeInterleave = reader.ReadInt32();
                PrintModeDirection = (PrintDirection)reader.ReadInt32();
                Overprints = reader.ReadInt32();
                TestPrint = reader.ReadByte() != 0;
                XOffset = reader.ReadDouble();
                YOffset = reader.ReadDouble();
                HorizontalCopies = reader.ReadInt32();
                VerticalCopies = reader.ReadInt32();
                HorizontalCopyGap = reader.ReadDouble();
                VerticalCopyGap = reader.ReadDouble();
                Preview = ReadPreview(reader);
                dataOffset = stream.Position;
                return true;
            }
            catch (IOException)
            {
                Dispose();
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                Dispose();
                return false;
            }
        }

        /// <summary>
        /// A preview as both formats store it: its length, then a PNG (length 0: none).
        /// </summary>
        internal static Bitmap ReadPreview(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length == 0)
                return null;
            using (Bitmap png = new Bitmap(new MemoryStream(reader.ReadBytes(length))))
                return new Bitmap(png);
        }

        /// <summary>
        /// Reads line (0 is the top) into one buffer of LineLengthBytes per colour plane.
        /// </summary>
        public void ReadLine(int line, byte[][] planes)
        {
            lock (stream)
            {
                stream.Position = dataOffset + (long)line * planes.Length * LineLengthBytes;
                foreach (byte[] plane in planes)
                {
                    int read = 0;
                    while (read < plane.Length)
                    {
                        int n = stream.Read(plane, read, plane.Length - read);
                        if (n == 0)
                            throw new EndOfStreamException(path + " ends before line " + line);
                        read += n;
                    }
                }
            }
        }

        public void Dispose()
        {
            if (stream != null)
                stream.Dispose();
            stream = null;
        }
    }

    public class IrisISIFileBadVersionException : Exception
    {
        public IrisISIFileBadVersionException(string message) : base(message) { }
    }
}
