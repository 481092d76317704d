using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// The ink of each colour plane of an image, in plane order, lower case ("cyan", "white", ...).
    /// </summary>
    public class ColorMap
    {
        private readonly List<string> colors;

        public ColorMap(IEnumerable<string> colors)
        {
            this.colors = new List<string>(colors);
        }

        public List<string> Colors
        {
            get { return colors; }
        }

        public int NumberOfColors
        {
            get { return colors.Count; }
        }
    }
}
