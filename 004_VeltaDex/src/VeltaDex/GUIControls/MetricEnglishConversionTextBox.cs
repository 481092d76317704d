using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// A text box for a length (or a pressure in inches or millimetres of water) shown in Units.
    /// The value is kept in inches, so switching units converts the text, and it reads back in
    /// either unit. Typed text takes effect when the box is left or Enter is pressed: a number
    /// outside Minimum..Maximum is held at the nearer limit, and text that is not a number gives
    /// back the previous value. A value set from another thread is set on the box's own thread.
    /// </summary>
    public class MetricEnglishConversionTextBox : TextBox
    {
        public enum ConversionUnits
        {
            Inches,
            Millimeters
        }

        const double MillimetersPerInch = 25.4;

        private ConversionUnits units = ConversionUnits.Inches;
        private double valueInches;
        private double minimumInches = double.MinValue;
        private double maximumInches = double.MaxValue;

        /// <summary>
        /// Raised when the value changes, typed or set.
        /// </summary>
        public event EventHandler ValueChanged;

        public MetricEnglishConversionTextBox()
        {
            ShowValue();
        }

        [DefaultValue(ConversionUnits.Inches)]
        public ConversionUnits Units
        {
            get { return units; }
            set
            {
                units = value;
                ShowValue();
            }
        }

        /// <summary>
        /// The value in Units.
        /// </summary>
        public double Value
        {
            get { return GetInUnits(units); }
            set { SetFromUnits(units, value); }
        }

        /// <summary>
        /// The lowest value, given in Units.
        /// </summary>
        public double Minimum
        {
            get { return FromInches(minimumInches, units); }
            set { minimumInches = ToInches(value, units); }
        }

        /// <summary>
        /// The highest value, given in Units.
        /// </summary>
        public double Maximum
        {
            get { return FromInches(maximumInches, units); }
            set { maximumInches = ToInches(value, units); }
        }

        public double GetInUnits(ConversionUnits units)
        {
            return FromInches(valueInches, units);
        }

        public void SetFromUnits(ConversionUnits units, double value)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate { SetFromUnits(units, value); }));
                return;
            }
            double inches = Math.Max(minimumInches, Math.Min(maximumInches, ToInches(value, units)));
            bool changed = inches != valueInches;
            valueInches = inches;
            ShowValue();
            if (changed && ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        static double ToInches(double value, ConversionUnits units)
        {
            return units == ConversionUnits.Millimeters ? value / MillimetersPerInch : value;
        }

        static double FromInches(double inches, ConversionUnits units)
        {
            return units == ConversionUnits.Millimeters ? inches * MillimetersPerInch : inches;
        }

        private void ShowValue()
        {
            Text = GetInUnits(units).ToString(units == ConversionUnits.Millimeters ? "0.##" : "0.###", CultureInfo.CurrentCulture);
        }

        private void Commit()
        {
            double typed;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
                SetFromUnits(units, typed);
            else
                ShowValue();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                Commit();
                e.Handled = true;
            }
            else
            {
                e.Handled = !GUITools.IsValidNumericKey(e.KeyChar);
            }
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Commit();
            base.OnValidating(e);
        }
    }
}
