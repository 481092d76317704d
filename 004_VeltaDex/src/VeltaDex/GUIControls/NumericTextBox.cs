using System;
using System.Globalization;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// A text box for a decimal number: it takes only the keys of one, and its Value is the number
    /// typed (0 while the text is not one).
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Raised on every change of the text, typed or set through Value.
        /// </summary>
        public event EventHandler ValueChanged;

        public double Value
        {
            get
            {
                double value;
                return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? value : 0;
            }
            set { Text = value.ToString(CultureInfo.CurrentCulture); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = !GUITools.IsValidNumericKey(e.KeyChar);
            base.OnKeyPress(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (ValueChanged != null)
                ValueChanged(this, e);
        }
    }

    /// <summary>
    /// A text box for a whole number of zero or more: it takes only digits, and its Value is the
    /// number typed (0 while the text is not one).
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public int Value
        {
            get
            {
                int value;
                return int.TryParse(Text, NumberStyles.None, CultureInfo.CurrentCulture, out value) ? value : 0;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = !(char.IsDigit(e.KeyChar) || e.KeyChar == '\b');
            base.OnKeyPress(e);
        }
    }
}
