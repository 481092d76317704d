using System;

namespace VeltaDex.Image
{
    /// <summary>
    /// Copies of an image tiled across and down, with gaps between them, after LeftEdge blank dots
    /// and VerticalImageOffset blank lines.
    /// </summary>
    public class StitchingImageLineSource : ImageLineSource
    {
        public class StitchingInfo
        {
            public string ImagePath { get; set; }
            public ImageLineSource ImageSource { get; set; }
            /// <summary>Copies across beyond the first: 0 is one copy.</summary>
            public int HorizontalCopies { get; set; }
            /// <summary>Inches between copies across.</summary>
            public double HorizontalCopyGap { get; set; }
            /// <summary>Copies down beyond the first: 0 is one copy.</summary>
            public int VerticalCopies { get; set; }
            /// <summary>Inches between copies down, at VerticalGapDPI lines an inch.</summary>
            public double VerticalCopyGap { get; set; }
            public double VerticalGapDPI { get; set; }
            /// <summary>Blank dots before the first copy.</summary>
            public int LeftEdge { get; set; }
            /// <summary>Blank lines above the first copy.</summary>
            public int VerticalImageOffset { get; set; }
        }

        private readonly StitchingInfo info;
        private readonly int bitsPerPixel;
        private readonly int horizontalCopies;
        private readonly int verticalCopies;
        private readonly long gapDots;
        private readonly int gapLines;

        public StitchingImageLineSource(StitchingInfo info, double horizontalDotsPerInch, int bitsPerPixel) : base(info.ImageSource)
        {
            this.info = info;
            this.bitsPerPixel = bitsPerPixel;
            horizontalCopies = info.HorizontalCopies + 1;
            verticalCopies = info.VerticalCopies + 1;
            gapDots = (long)Math.Round(info.HorizontalCopyGap * horizontalDotsPerInch);
            gapLines = (int)Math.Round(info.VerticalCopyGap * info.VerticalGapDPI);
        }

        public override long HorizontalDots
        {
            get { return info.LeftEdge + horizontalCopies * source.HorizontalDots + (horizontalCopies - 1) * gapDots; }
        }

        public override int VerticalDots
        {
            get { return info.VerticalImageOffset + verticalCopies * source.VerticalDots + (verticalCopies - 1) * gapLines; }
        }

        public override int BitsPerPixel { get { return bitsPerPixel; } }
        public override string FilePath { get { return info.ImagePath; } }

        public override void ReadLine(int line, byte[][] planes)
        {
            foreach (byte[] plane in planes)
                Array.Clear(plane, 0, plane.Length);

            int y = line - info.VerticalImageOffset;
            int period = source.VerticalDots + gapLines;
            if (y < 0 || y / period >= verticalCopies || y % period >= source.VerticalDots)
                return;

            byte[][] image = source.NewLine();
            source.ReadLine(y % period, image);
            long width = source.HorizontalDots;
            for (int copy = 0; copy < horizontalCopies; copy++)
            {
                long left = info.LeftEdge + copy * (width + gapDots);
                for (int p = 0; p < planes.Length; p++)
                {
                    if (left * bitsPerPixel % 8 == 0)
                        Array.Copy(image[p], 0, planes[p], left * bitsPerPixel / 8, image[p].Length);
                    else
                        for (long x = 0; x < width; x++)
                            SetPixel(planes[p], left + x, bitsPerPixel, GetPixel(image[p], x, bitsPerPixel));
                }
            }
        }
    }

    /// <summary>
    /// The stitching the T1000 prints through when the image keeps its own bits per pixel.
    /// </summary>
    public class T1000StitchingImageLineSource : StitchingImageLineSource
    {
        public T1000StitchingImageLineSource(StitchingInfo info, double horizontalDotsPerInch, int bitsPerPixel)
            : base(info, horizontalDotsPerInch, bitsPerPixel) { }
    }
}
