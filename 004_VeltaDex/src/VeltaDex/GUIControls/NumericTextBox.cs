using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// A text box for a decimal number: it takes only the keys of one, and its Value is the number
    /// typed (0 while the text is not one). Typed text takes effect when the box is left or Enter
    /// is pressed. A Value set from another thread is set on the box's own thread.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        private bool edited;

        /// <summary>
        /// Raised when a changed text is committed, typed or set through Value.
        /// </summary>
        public event EventHandler ValueChanged;

        public double Value
        {
            get
            {
                double value;
                return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? value : 0;
            }
            set
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate { Value = value; }));
                    return;
                }
                Text = value.ToString(CultureInfo.CurrentCulture);
                Commit();
            }
        }

        private void Commit()
        {
            if (edited && ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
            edited = false;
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

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            edited = true;
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Commit();
            base.OnValidating(e);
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
