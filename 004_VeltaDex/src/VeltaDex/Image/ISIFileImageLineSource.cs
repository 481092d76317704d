/*
 * Provides three ImageLineSource decorators that fill caller-supplied planes, one byte array per
 * colour, for a requested line: one reads a file, one flips the line order, and one merges two
 * sources side by side. The inherited source field holds the wrapped source, and the file-backed
 * source passes null for it. Open must be called before ReadLine on the file-backed source,
 * because Open allocates the buffer that reads go through.
 */
using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// The lines of an ISI file. A mask file (isMask) is read as its first plane alone, at
    /// 1 bit per pixel.
    /// </summary>
    public class ISIFileImageLineSource : ImageLineSource
    {
        private readonly IrisISIFile3 file;
        private readonly bool isMask;
        /// <summary>
        /// One buffer for each of the file's colours, allocated by Open and reused by every
        /// ReadLine. The lock in ReadLine stops concurrent reads from overwriting each other's
        /// data.
        /// </summary>
        private byte[][] fileLine;

        public ISIFileImageLineSource(IrisISIFile3 file, bool isMask) : base(null)
        {
            this.file = file;
            this.isMask = isMask;
        }

        public override long HorizontalDots { get { return file.HorizontalDots; } }
        public override int VerticalDots { get { return file.VerticalDots; } }
        public override int BitsPerPixel { get { return isMask ? 1 : file.BitsPerPixel; } }
        public override string FilePath { get { return file.FilePath; } }
        public override bool IsOpen { get { return file.IsOpen; } }

        public override ColorMap GetColorMap()
        {
            // A mask keeps only the first colour of the file's map, so callers size the planes to
            // a single plane.
            return isMask ? new ColorMap(file.ColorMap.Colors.GetRange(0, 1)) : file.ColorMap;
        }

        public override bool Open()
        {
            if (!file.Open())
                return false;
            // There is one buffer per colour in the file, each LineLengthBytes long, whether or
            // not the source is a mask.
            fileLine = new byte[file.ColorMap.NumberOfColors][];
            for (int i = 0; i < fileLine.Length; i++)
                fileLine[i] = new byte[file.LineLengthBytes];
            return true;
        }

        public override void ReadLine(int line, byte[][] planes)
        {
            lock (fileLine)
            {
                file.ReadLine(line, fileLine);
                // The loop runs over the caller's planes, so for a mask, sized from the one-colour
                // map, only plane 0 is converted.
                for (int p = 0; p < planes.Length; p++)
                {
                    // Any non-zero pixel becomes 1 and zero stays 0; at 2 bits per pixel, values
                    // 1, 2 and 3 all become 1.
                    if (isMask && file.BitsPerPixel != 1)
                    {
                        for (long x = 0; x < HorizontalDots; x++)
                            SetPixel(planes[p], x, 1, GetPixel(fileLine[p], x, file.BitsPerPixel) != 0 ? 1 : 0);
                    }
                    else
                    {
                        // The copy takes planes[p].Length bytes, so the caller's plane must not be
                        // longer than the file's line.
                        System.Array.Copy(fileLine[p], planes[p], planes[p].Length);
                    }
                }
            }
        }

        public override void Dispose()
        {
            file.Dispose();
        }
    }

    /// <summary>
    /// The lines of a source bottom first, for prints that run backwards.
    /// </summary>
    public class ReversedImageLineSource : ImageLineSource
    {
        public ReversedImageLineSource(ImageLineSource source) : base(source) { }

        public override void ReadLine(int line, byte[][] planes)
        {
            source.ReadLine(source.VerticalDots - 1 - line, planes);
        }
    }

    /// <summary>
    /// Two sources as one: the planes of the first, then those of the second, on the larger of
    /// their sizes (the rest blank). Both have the same bits per pixel.
    /// </summary>
    public class SourceMergingImageLineSource : ImageLineSource
    {
        private readonly ImageLineSource second;

        public SourceMergingImageLineSource(ImageLineSource first, ImageLineSource second) : base(first)
        {
            this.second = second;
        }

        public override long HorizontalDots { get { return System.Math.Max(source.HorizontalDots, second.HorizontalDots); } }
        public override int VerticalDots { get { return System.Math.Max(source.VerticalDots, second.VerticalDots); } }
        /// <summary>
        /// The merged source counts as open only when both parts are open.
        /// </summary>
        public override bool IsOpen { get { return source.IsOpen && second.IsOpen; } }

        public override ColorMap GetColorMap()
        {
            // The first source's colours come first, so the second source's colour c lands at
            // plane index (first colour count + c).
            List<string> colors = new List<string>(source.GetColorMap().Colors);
            colors.AddRange(second.GetColorMap().Colors);
            return new ColorMap(colors);
        }

        public override bool Open()
        {
            // The non-short-circuit & makes the second part open even if the first fails, and a
            // part already open is not opened again.
            return (source.IsOpen || source.Open()) & (second.IsOpen || second.Open());
        }

        public override void ReadLine(int line, byte[][] planes)
        {
            // The first source fills planes 0 to firstPlanes-1, and the second source fills all
            // the planes that remain.
            int firstPlanes = source.GetColorMap().NumberOfColors;
            ReadPart(source, line, planes, 0, firstPlanes);
            ReadPart(second, line, planes, firstPlanes, planes.Length - firstPlanes);
        }

        static void ReadPart(ImageLineSource part, int line, byte[][] planes, int first, int count)
        {
            // The part reads into its own line sized to itself; a line past the part's height is
            // not read, so own stays as NewLine returned it.
            byte[][] own = part.NewLine();
            if (line < part.VerticalDots)
                part.ReadLine(line, own);
            for (int p = 0; p < count; p++)
            {
                // Clearing before copying leaves the tail of the row blank when the part is
                // narrower than the merged width.
                System.Array.Clear(planes[first + p], 0, planes[first + p].Length);
                System.Array.Copy(own[p], planes[first + p], own[p].Length);
            }
        }

        public override void Dispose()
        {
            // Disposing the merged source disposes both parts.
            source.Dispose();
            second.Dispose();
        }
    }
}
