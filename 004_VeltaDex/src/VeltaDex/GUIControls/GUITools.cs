/*
 * Lets code on any thread read and change WinForms controls. Each public method wraps its single
 * property access or call in a lambda and passes it to Run or Get. When called off form's thread,
 * these use form.Invoke to run the lambda on that thread; otherwise they run it directly. Two key
 * filters for numeric text entry are also included.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// Reads and changes controls from any thread: each call runs on the thread of form.
    /// </summary>
    public static class GUITools
    {
        /// <summary>
        /// Invoke blocks the caller until the UI thread has run the action, so the UI thread must
        /// not be waiting on the calling thread. An exception raised inside the action reaches the
        /// caller.
        /// </summary>
        static void Run(System.Windows.Forms.Control form, Action action)
        {
            if (form.InvokeRequired)
                form.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Invoke returns object, so the result is cast back to T; value-type results such as bool
        /// or int come back boxed and are unboxed here.
        /// </summary>
        static T Get<T>(System.Windows.Forms.Control form, Func<T> value)
        {
            if (form.InvokeRequired)
                return (T)form.Invoke(value);
            return value();
        }

        public static void ControlSetEnabled(System.Windows.Forms.Control form, System.Windows.Forms.Control control, bool enabled)
        {
            Run(form, () => control.Enabled = enabled);
        }

        public static void ControlSetText(System.Windows.Forms.Control form, System.Windows.Forms.Control control, string text)
        {
            Run(form, () => control.Text = text);
        }

        public static string ControlGetText(System.Windows.Forms.Control form, System.Windows.Forms.Control control)
        {
            return Get(form, () => control.Text);
        }

        public static void ControlRefresh(System.Windows.Forms.Control form, System.Windows.Forms.Control control)
        {
            // Refresh is passed as a method group, which converts directly to Action.
            Run(form, control.Refresh);
        }

        public static void ControlSetBackColor(System.Windows.Forms.Control form, System.Windows.Forms.Control control, Color color)
        {
            Run(form, () => control.BackColor = color);
        }

        public static bool CheckBoxGetChecked(System.Windows.Forms.Control form, CheckBox checkBox)
        {
            return Get(form, () => checkBox.Checked);
        }

        public static void CheckBoxSetChecked(System.Windows.Forms.Control form, CheckBox checkBox, bool value)
        {
            Run(form, () => checkBox.Checked = value);
        }

        public static int ComboBoxGetSelectedIndex(System.Windows.Forms.Control form, ComboBox comboBox)
        {
            return Get(form, () => comboBox.SelectedIndex);
        }

        public static object ComboBoxGetSelectedItem(System.Windows.Forms.Control form, ComboBox comboBox)
        {
            return Get(form, () => comboBox.SelectedItem);
        }

        public static void ProgressBarPerformStep(System.Windows.Forms.Control form, ProgressBar bar)
        {
            // PerformStep adds Step to Value and stops at Maximum.
            Run(form, bar.PerformStep);
        }

        public static void ProgressBarSetMaximum(System.Windows.Forms.Control form, ProgressBar bar, int value)
        {
            Run(form, () => bar.Maximum = value);
        }

        public static void ProgressBarSetStep(System.Windows.Forms.Control form, ProgressBar bar, int value)
        {
            Run(form, () => bar.Step = value);
        }

        public static void ProgressBarSetValue(System.Windows.Forms.Control form, ProgressBar bar, int value)
        {
            // A value outside the bar's Minimum..Maximum range throws on the UI thread, and the
            // exception reaches the caller through Invoke.
            Run(form, () => bar.Value = value);
        }

        public static void RichTextBoxSetSelectionColor(System.Windows.Forms.Control form, RichTextBox box, Color color)
        {
            Run(form, () => box.SelectionColor = color);
        }

        /// <summary>
        /// Digits, the decimal point, the minus sign and backspace.
        /// </summary>
        public static bool IsValidNumericKey(char c)
        {
            // Only single keystrokes are checked, so a minus sign anywhere in the text, or more
            // than one, still passes.
            return c == '-' || IsValidPositiveNumericKey(c);
        }

        /// <summary>
        /// Digits, the decimal point and backspace.
        /// </summary>
        public static bool IsValidPositiveNumericKey(char c)
        {
            // char.IsDigit also accepts Unicode decimal digits outside 0–9, more than one decimal
            // point can be typed, and '\b' lets backspace through so editing is not blocked.
            return char.IsDigit(c) || c == '.' || c == '\b';
        }
    }
}
