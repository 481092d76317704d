/*
 * Helpers for WinForms tests. Capture runs an action while a 50 ms timer closes any message box it
 * shows and keeps the box's text, read through reflection from the private msgbox_text field. Find
 * fetches a named control anywhere below a parent. The assembly attribute turns off parallel xUnit
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs an action that may show message boxes, closing each one and keeping its text.
    /// </summary>
    static class Dialogs
    {
        public static List<string> Capture(Action action)
        {
            List<string> texts = new List<string>();
            // A Forms timer ticks on this thread's message loop, and a modal message box runs its
            // own loop, so the timer still ticks while the action is blocked inside
            // MessageBox.Show.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
                        continue;
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    texts.Add((string)text.GetValue(form));
                    form.Close();
                    // Only one box is closed per tick, so nested or queued boxes are taken up on
                    // later ticks in turn.
                    return;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped in finally, so a throwing action leaves no timer behind to
                // close later dialogs.
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // With no match, [0] throws IndexOutOfRangeException, and a control of another type
            // makes the cast throw.
            return (T)parent.Controls.Find(name, true)[0];
        }
    }
}
