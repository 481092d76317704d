/*
 * Builds image files byte by byte for the tests. Isi lays out one image as a header, a small PNG
 * preview and its packed dot lines, and Write saves it. WriteMultifile puts several such images
 * behind a multifile header and an offset table. Everything goes through BinaryWriter, so numbers
 * are little-endian and strings carry its length prefix.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Tests.VeltaDex
{
    /// <summary>
    /// Writes .isi and .ism files in the layout IrisISIFile3 and ISIMultifile document.
    /// </summary>
    static class IsiFiles
    {
        public class Image
        {
            /// <summary>
            /// The defaults describe a 20 by 6, one-bit, version 3 image, so tests set only the
            /// fields they check.
            /// </summary>
            public int Width = 20, Height = 6, BitsPerPixel = 1, Version = 3;
            public double HorizontalDpi = 604.761905, VerticalDpi = 601.183432;
            public string[] Colors = { "cyan", "black" };
            public string ModeName = "";
            public int Passes = 4, Interleave = 1, Direction, Overprints, HorizontalCopies = 1, VerticalCopies = 1;
            public bool TestPrint;
            public double XOffset, YOffset, HorizontalCopyGap, VerticalCopyGap;
            /// <summary>Dot value of (plane, x, y).</summary>
            public Func<int, int, int, int> Dot = (p, x, y) => (x + y + p) % 2;
        }

        public static byte[] Png(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream png = new MemoryStream())
            {
                // One red pixel at (1, 1) gives the preview some content, so width and height must
                // both be at least 2.
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        public static byte[] Isi(Image image)
        {
            MemoryStream bytes = new MemoryStream();
            BinaryWriter w = new BinaryWriter(bytes, Encoding.UTF8);
            w.Write(Encoding.ASCII.GetBytes("ISI"));
            w.Write((byte)image.Version);
            w.Write(image.Width); w.Write(image.Height);
            w.Write(image.HorizontalDpi); w.Write(image.VerticalDpi);
            w.Write(image.BitsPerPixel);
            w.Write(image.Colors.Length);
            foreach (string color in image.Colors) w.Write(color);
            w.Write(image.ModeName);
            // The print-mode dpi repeats the image dpi, so both read back equal.
            w.Write(image.Passes); w.Write(image.HorizontalDpi); w.Write(image.VerticalDpi);
            w.Write(image.Interleave); w.Write(image.Direction); w.Write(image.Overprints);
            w.Write((byte)(image.TestPrint ? 1 : 0));
            w.Write(image.XOffset); w.Write(image.YOffset);
            w.Write(image.HorizontalCopies); w.Write(image.VerticalCopies);
            w.Write(image.HorizontalCopyGap); w.Write(image.VerticalCopyGap);
            byte[] preview = Png(8, 4);
            w.Write(preview.Length); w.Write(preview);
            int lineBytes = (image.Width * image.BitsPerPixel + 7) / 8;
            // Lines are written in image order and, within each line, one packed row per colour
            // plane, so plane p of line y starts (y × planes + p) × lineBytes after the preview.
            for (int y = 0; y < image.Height; y++)
                for (int p = 0; p < image.Colors.Length; p++)
                {
                    byte[] line = new byte[lineBytes];
                    for (int x = 0; x < image.Width; x++)
                    {
                        int bit = x * image.BitsPerPixel;
                        // Bits are placed high end first: at 2 bits per pixel, dot x 3 starts at
                        // bit 6, so a value of 2 lands in byte 0 with shift 0; dot values must fit
                        // in BitsPerPixel bits.
                        line[bit / 8] |= (byte)(image.Dot(p, x, y) << (8 - image.BitsPerPixel - bit % 8));
                    }
                    w.Write(line);
                }
            w.Flush();
            return bytes.ToArray();
        }

        public static string Write(string path, Image image)
        {
            File.WriteAllBytes(path, Isi(image));
            return path;
        }

        public static string WriteMultifile(string path, params Image[] layers)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                w.Write(Encoding.ASCII.GetBytes("ISM"));
                w.Write((byte)1);
                // Width, height and X and Y offsets in inches come first, then the copy counts,
                // the gaps and a zero test-print byte.
                foreach (double inches in new[] { 4.0, 2.5, 1.0, 0.5 }) w.Write(inches);
                w.Write(2); w.Write(3);
                w.Write(0.25); w.Write(0.125);
                w.Write((byte)0);
                byte[] preview = Png(16, 10);
                w.Write(preview.Length); w.Write(preview);
                byte[][] files = Array.ConvertAll(layers, Isi);
                w.Write(files.Length);
                // Offsets are absolute file positions: with the table starting at P and two layers
                // of A and B bytes, they are P + 16 and P + 16 + A.
                long offset = w.BaseStream.Position + 8 * files.Length;
                foreach (byte[] file in files) { w.Write(offset); offset += file.Length; }
                foreach (byte[] file in files) w.Write(file);
            }
            return path;
        }
    }
}
