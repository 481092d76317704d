using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// A window of up to size lines of a source, that the print moves down the image: CacheLines
    /// starts it with blank lines before the image, RetireLines drops lines from the top and reads
    /// on. The window shrinks once the image has been read to its end, and is empty when every
    /// line has been retired; GetLine past the window is blank.
    /// </summary>
    public class ImageCache
    {
        private readonly int size;
        private readonly List<byte[][]> lines = new List<byte[][]>();
        private ImageLineSource source;
        private int nextSourceLine;

        public ImageCache(int size)
        {
            this.size = size;
        }

        public int LinesInCache
        {
            get { lock (lines) return lines.Count; }
        }

        public ColorMap SourceColorMap
        {
            get { return source.GetColorMap(); }
        }

        /// <summary>
        /// Reads from source (opened if it is not), from its first line.
        /// </summary>
        public void SetDataSource(ImageLineSource source)
        {
            if (!source.IsOpen)
                source.Open();
            lock (lines)
            {
                this.source = source;
                nextSourceLine = 0;
            }
        }

        /// <summary>
        /// Closes the source.
        /// </summary>
        public void ClearDataSource()
        {
            if (source != null)
                source.Dispose();
        }

        /// <summary>
        /// Forgets the source.
        /// </summary>
        public void RemoveDataSource()
        {
            lock (lines)
                source = null;
        }

        public void ClearCache()
        {
            lock (lines)
            {
                lines.Clear();
                nextSourceLine = 0;
            }
        }

        /// <summary>
        /// Fills the window: padLines blank lines, then the image from its first line.
        /// </summary>
        public void CacheLines(int padLines)
        {
            lock (lines)
            {
                lines.Clear();
                nextSourceLine = 0;
                for (int i = 0; i < padLines && lines.Count < size; i++)
                    lines.Add(source.NewLine());
                Fill();
            }
        }

        public void RetireLines(int count)
        {
            lock (lines)
            {
                lines.RemoveRange(0, System.Math.Min(count, lines.Count));
                Fill();
            }
        }

        /// <summary>
        /// Line index of the window (0 is its top), one buffer per colour plane.
        /// </summary>
        public byte[][] GetLine(int index)
        {
            lock (lines)
            {
                if (index >= 0 && index < lines.Count)
                    return lines[index];
            }
            return source.NewLine();
        }

        private void Fill()
        {
            while (lines.Count < size && nextSourceLine < source.VerticalDots)
            {
                byte[][] line = source.NewLine();
                source.ReadLine(nextSourceLine++, line);
                lines.Add(line);
            }
        }
    }
}
