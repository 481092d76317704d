using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// A source at more bits per pixel than the one it reads: each dot's value v becomes map[v],
    /// or colorMap[v] for a colour given its own conversion.
    /// </summary>
    public abstract class UpscaleImageLineSource : ImageLineSource
    {
        private readonly byte[] map;
        private readonly Dictionary<string, byte[]> colorMaps = new Dictionary<string, byte[]>();
        private readonly int bitsPerPixel;

        protected UpscaleImageLineSource(ImageLineSource source, byte[] map, int bitsPerPixel) : base(source)
        {
            this.map = map;
            this.bitsPerPixel = bitsPerPixel;
        }

        public override int BitsPerPixel { get { return bitsPerPixel; } }

        public void AddColorConversion(string color, byte[] map)
        {
            colorMaps[color] = map;
        }

        public override void ReadLine(int line, byte[][] planes)
        {
            byte[][] narrow = source.NewLine();
            source.ReadLine(line, narrow);
            List<string> colors = GetColorMap().Colors;
            for (int p = 0; p < planes.Length; p++)
            {
                byte[] conversion;
                if (!colorMaps.TryGetValue(colors[p], out conversion))
                    conversion = map;
                for (long x = 0; x < HorizontalDots; x++)
                    SetPixel(planes[p], x, bitsPerPixel, conversion[GetPixel(narrow[p], x, source.BitsPerPixel)]);
            }
        }
    }

    /// <summary>
    /// 1 bit per pixel to 2.
    /// </summary>
    public class UpscaleImageLineSource1To2 : UpscaleImageLineSource
    {
        public UpscaleImageLineSource1To2(ImageLineSource source, byte[] map) : base(source, map, 2) { }
    }

    /// <summary>
    /// 2 bits per pixel to 4.
    /// </summary>
    public class UpscaleImageLineSource2To4 : UpscaleImageLineSource
    {
        public UpscaleImageLineSource2To4(ImageLineSource source, byte[] map) : base(source, map, 4) { }
    }
}
