namespace VeltaDex.Head
{
    /// <summary>
    /// Where a head's first nozzle sits, in inches, printing forward and in reverse. A value: a
    /// copy changed does not change the one it came from.
    /// </summary>
    public struct DatumLocation
    {
        public double XForward { get; set; }
        public double XReverse { get; set; }
        public double YForward { get; set; }
        public double YReverse { get; set; }
    }
}
