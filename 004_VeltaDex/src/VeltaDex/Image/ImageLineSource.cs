using System;
using VeltaDex.Print;

namespace VeltaDex.Image
{
    /// <summary>
    /// An image read line by line, top to bottom: each line holds one buffer per colour plane of
    /// LineLengthBytes bytes, BitsPerPixel bits a dot, the first dot in the highest bits of the
    /// first byte. A source made from another one (reversed, stitched, upscaled) reads through it;
    /// by default it takes over that source's size, colours, file, opening and disposal.
    /// </summary>
    public abstract class ImageLineSource : IDisposable
    {
        protected readonly ImageLineSource source;

        protected ImageLineSource(ImageLineSource source)
        {
            this.source = source;
        }

        public virtual long HorizontalDots { get { return source.HorizontalDots; } }
        public virtual int VerticalDots { get { return source.VerticalDots; } }
        public virtual int BitsPerPixel { get { return source.BitsPerPixel; } }
        public virtual string FilePath { get { return source.FilePath; } }
        public virtual bool IsOpen { get { return source.IsOpen; } }

        public int LineLengthBytes
        {
            get { return (int)((HorizontalDots * BitsPerPixel + 7) / 8); }
        }

        public virtual ColorMap GetColorMap()
        {
            return source.GetColorMap();
        }

        public virtual bool Open()
        {
            return source.Open();
        }

        public virtual void Dispose()
        {
            source.Dispose();
        }

        /// <summary>
        /// Fills planes with line (0 is the top); the buffers hold LineLengthBytes each.
        /// </summary>
        public abstract void ReadLine(int line, byte[][] planes);

        /// <summary>
        /// Blank buffers for one line of this source.
        /// </summary>
        public byte[][] NewLine()
        {
            byte[][] planes = new byte[GetColorMap().NumberOfColors][];
            for (int i = 0; i < planes.Length; i++)
                planes[i] = new byte[LineLengthBytes];
            return planes;
        }

        public static int GetPixel(byte[] line, long x, int bitsPerPixel)
        {
            long bit = x * bitsPerPixel;
            int shift = 8 - bitsPerPixel - (int)(bit % 8);
            return (line[bit / 8] >> shift) & ((1 << bitsPerPixel) - 1);
        }

        public static void SetPixel(byte[] line, long x, int bitsPerPixel, int value)
        {
            long bit = x * bitsPerPixel;
            int shift = 8 - bitsPerPixel - (int)(bit % 8);
            int mask = ((1 << bitsPerPixel) - 1) << shift;
            line[bit / 8] = (byte)((line[bit / 8] & ~mask) | ((value << shift) & mask));
        }
    }

    /// <summary>
    /// An image that does not fit where it is to be printed.
    /// </summary>
    public class ImageOutOfBoundsException : PrintFailException
    {
        public ImageOutOfBoundsException(string message) : base(message) { }
    }
}
