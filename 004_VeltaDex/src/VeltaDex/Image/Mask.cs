using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// A print mask: a 1-bit ISI image that says which dots each pass prints, and, for a rolling
    /// mask, the lines it moves by after each pass in turn.
    /// </summary>
    public class Mask
    {
        public Mask(IrisISIFile3 maskFile, List<int> maskRollValues)
        {
            MaskFile = maskFile;
            MaskRollValues = maskRollValues;
        }

        public IrisISIFile3 MaskFile { get; private set; }
        public List<int> MaskRollValues { get; private set; }
    }

    /// <summary>
    /// The lines First to Last of a mask image that one phase repeats.
    /// </summary>
    public class MaskPhase
    {
        public MaskPhase(int first, int last)
        {
            First = first;
            Last = last;
        }

        public int First { get; private set; }
        public int Last { get; private set; }
    }

    /// <summary>
    /// One mask phase laid over the image cache: line i of the cache meets mask line
    /// First + (position + i) mod (Last - First + 1), so the mask repeats down the image and moves
    /// with it.
    /// </summary>
    public class PhaseMask
    {
        private readonly ImageLineSource source;
        private readonly MaskPhase phase;
        private int position;

        internal PhaseMask(ImageLineSource source, MaskPhase phase)
        {
            this.source = source;
            this.phase = phase;
        }

        internal void Start(int lines)
        {
            position = 0;
            Move(lines);
        }

        internal void Move(int lines)
        {
            int height = phase.Last - phase.First + 1;
            position = ((position + lines) % height + height) % height;
        }

        /// <summary>
        /// The mask line that meets line cacheLine of the image cache.
        /// </summary>
        public byte[][] GetLine(int cacheLine)
        {
            int height = phase.Last - phase.First + 1;
            byte[][] line = source.NewLine();
            source.ReadLine(phase.First + ((position + cacheLine) % height + height) % height, line);
            return line;
        }
    }

    /// <summary>
    /// The phases of a mask, moved down the image as the image cache retires lines.
    /// </summary>
    public class PhaseMaskCollection
    {
        private readonly List<PhaseMask> phases = new List<PhaseMask>();
        private ImageLineSource source;

        public int NumberOfPhases
        {
            get { return phases.Count; }
        }

        public PhaseMask this[int index]
        {
            get { return phases[index]; }
        }

        public void SetPhases(ImageLineSource source, List<MaskPhase> maskPhases)
        {
            Close();
            this.source = source;
            foreach (MaskPhase phase in maskPhases)
                phases.Add(new PhaseMask(source, phase));
        }

        /// <summary>
        /// Starts every phase at its first line, padLines above the image: the blank lines the
        /// cache puts before the image meet the last mask lines.
        /// </summary>
        public void InitPhases(int padLines)
        {
            foreach (PhaseMask phase in phases)
                phase.Start(-padLines);
        }

        public void UpdatePhases(int lines)
        {
            foreach (PhaseMask phase in phases)
                phase.Move(lines);
        }

        /// <summary>
        /// Drops the phases and closes the mask image.
        /// </summary>
        public void Close()
        {
            phases.Clear();
            if (source != null)
                source.Dispose();
            source = null;
        }
    }
}
