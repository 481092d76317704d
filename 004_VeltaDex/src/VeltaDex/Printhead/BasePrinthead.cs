using VeltaDex.Head;

namespace VeltaDex.Printhead
{
    /// <summary>
    /// A printhead on the carriage: its saber angle and its datum.
    /// </summary>
    public class BasePrinthead
    {
        protected DatumLocation datum = new DatumLocation();

        public double SaberAngle { get; set; }

        public void ResetDatum(DatumLocation datum)
        {
            this.datum = datum;
        }
    }
}
