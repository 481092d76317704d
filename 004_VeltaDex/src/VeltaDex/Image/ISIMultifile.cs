using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace VeltaDex.Image
{
    /// <summary>
    /// An .ism file: several ISI version 3 images (layers) printed one over another, with a preview
    /// and placement of its own. Layout, little-endian:
    ///   4 bytes   "ISM" and the version byte 1
    ///   double    Width, Height, XOffset, YOffset (inches)
    ///   int32     HorizontalCopies, VerticalCopies
    ///   double    HorizontalCopyGap, VerticalCopyGap (inches)
    ///   byte      TestPrint (0 or 1)
    ///   int32     length of the global preview, then the preview as a PNG (length 0: none)
    ///   int32     number of layers, then an int64 each: the offset of the layer in the file
    ///   the layers, each an ISI file (IrisISIFile3) at its offset.
    /// </summary>
    public class ISIMultifile : IDisposable
    {
        public const byte Version = 1;

        private readonly string path;
        private List<long> layerOffsets;

        public ISIMultifile(string path)
        {
            this.path = path;
        }

        public bool IsOpen { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public double XOffset { get; private set; }
        public double YOffset { get; private set; }
        public int HorizontalCopies { get; private set; }
        public int VerticalCopies { get; private set; }
        public double HorizontalCopyGap { get; private set; }
        public double VerticalCopyGap { get; private set; }
        public bool TestPrint { get; private set; }
        public Bitmap GlobalPreview { get; private set; }

        /// <summary>
        /// Reads the header; IsOpen tells whether it could.
        /// </summary>
        public void Open()
        {
            IsOpen = false;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
                {
                    byte[] signature = reader.ReadBytes(4);
                    if (signature.Length < 4 || Encoding.ASCII.GetString(signature, 0, 3) != "ISM" || signature[3] != Version)
                        return;
                    Width = reader.ReadDouble();
                    Height = reader.ReadDouble();
                    XOffset = reader.ReadDouble();
                    YOffset = reader.ReadDouble();
                    HorizontalCopies = reader.ReadInt32();
                    VerticalCopies = reader.ReadInt32();
                    HorizontalCopyGap = reader.ReadDouble();
                    VerticalCopyGap = reader.ReadDouble();
                    TestPrint = reader.ReadByte() != 0;
                    GlobalPreview = IrisISIFile3.ReadPreview(reader);
                    layerOffsets = new List<long>();
                    for (int n = reader.ReadInt32(); n > 0; n--)
                        layerOffsets.Add(reader.ReadInt64());
                    IsOpen = true;
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The layers, in file order, each read (opened) and then closed again; null when one can't
        /// be read. Throws IrisISIFileBadVersionException for a layer of another version.
        /// </summary>
        public List<T> GetLayers<T>() where T : IrisISIFile3
        {
            List<T> layers = new List<T>();
            foreach (long offset in layerOffsets)
            {
                IrisISIFile3 layer = new IrisISIFile3(path, FileMode.Open, FileAccess.Read, offset);
                bool opened = layer.Open();
                layer.Dispose();
                if (!opened)
                    return null;
                layers.Add((T)layer);
            }
            return layers;
        }

        public void Dispose()
        {
            IsOpen = false;
        }
    }
}
