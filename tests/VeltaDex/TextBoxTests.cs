/*
 * Exercises the inch/millimetre conversion box, the numeric box and the integer box. A helper
 * raises the protected validation step through reflection, so typed text is handled as it is when
 * the user leaves the box. The tests cover unit conversion, range limits, fallback on text that is
 * no number, ValueChanged counts, and cross-thread setting.
 */
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using Xunit;
using Units = VeltaDex.GUIControls.MetricEnglishConversionTextBox.ConversionUnits;

namespace Tests.VeltaDex
{
    /// <summary>
    /// The number text boxes the printer's window uses.
    /// </summary>
    public class TextBoxTests
    {
        /// <summary>
        /// Sets the text, then calls Control's protected OnValidating through reflection, which
        /// raises Validating as leaving the box would; the box then parses, clamps or restores the
        /// typed text.
        /// </summary>
        static void Leave(TextBox box, string typed)
        {
            box.Text = typed;
            typeof(Control).GetMethod("OnValidating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new CancelEventArgs() });
        }

        [Fact]
        public void InchesReadBackInMillimetresAndTheReverse()
        {
            var box = new MetricEnglishConversionTextBox();
            int changes = 0;
            box.ValueChanged += (s, e) => changes++;
            box.Value = 2;
            // Value is taken in inches here: 2 × 25.4 = 50.8 mm.
            Assert.Equal(50.8, box.GetInUnits(Units.Millimeters), 9);

            box.Units = Units.Millimeters;
            Assert.Equal("50.8", box.Text);
            Leave(box, "127");
            // 127 mm ÷ 25.4 = 5 inches.
            Assert.Equal(5, box.GetInUnits(Units.Inches), 9);
            box.SetFromUnits(Units.Inches, 1);
            Assert.Equal("25.4", box.Text);
            // Setting Value, leaving with 127 and SetFromUnits count once each; switching Units
            // raises no ValueChanged.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void OutOfRangeIsHeldAtTheLimitAndTextThatIsNoNumberGivesBackTheValue()
        {
            var box = new MetricEnglishConversionTextBox();
            box.Minimum = 0.5;
            box.Maximum = 10;
            Leave(box, "12");
            // 12 is above Maximum and is held at 10; the limits are in inches, as the next step
            // shows.
            Assert.Equal(10, box.GetInUnits(Units.Inches));
            box.Units = Units.Millimeters;
            Leave(box, "1");
            // 1 mm is below the 0.5 inch minimum, so the value is held at 0.5 × 25.4 = 12.7 mm.
            Assert.Equal(12.7, box.GetInUnits(Units.Millimeters), 9);
            Leave(box, "abc");
            // Text that is no number is replaced by the text of the value the box already holds.
            Assert.Equal("12.7", box.Text);
        }

        [Fact]
        public void NumericAndIntegerBoxesReadTheirText()
        {
            var numeric = new NumericTextBox();
            int changes = 0;
            numeric.ValueChanged += (s, e) => changes++;
            numeric.Value = 3.5;
            Assert.Equal(3.5, numeric.Value);
            numeric.Text = "x";
            // Setting Text directly reads as 0 for text that is no number and raises no
            // ValueChanged; only leaving the box raises it.
            Assert.Equal(0, numeric.Value);
            Assert.Equal(1, changes);
            Leave(numeric, "x");
            Assert.Equal(2, changes);

            var integer = new IntegerTextBox { Text = "42" };
            Assert.Equal(42, integer.Value);
            integer.Text = "-1";
            // A negative entry reads as 0.
            Assert.Equal(0, integer.Value);
        }

        /// <summary>
        /// The window's tending thread sets its reading boxes: each box changes its text on its own thread.
        /// </summary>
        [Fact]
        public void AValueSetFromAnotherThreadIsSetOnTheBoxsThread()
        {
            using (var numeric = new NumericTextBox())
            using (var metric = new MetricEnglishConversionTextBox())
            {
                // Handles are created so the boxes belong to this thread and a call from another
                // thread can be told apart.
                numeric.CreateControl();
                metric.CreateControl();
                var textThreads = new System.Collections.Generic.List<Thread>();
                numeric.TextChanged += (s, e) => textThreads.Add(Thread.CurrentThread);
                metric.TextChanged += (s, e) => textThreads.Add(Thread.CurrentThread);
                var tending = new Thread(() =>
                {
                    numeric.Value = 2.5;
                    metric.SetFromUnits(Units.Millimeters, 25.4);
                });
                tending.Start();
                // Pumps this thread's messages while the other thread runs, so calls it hands over
                // to the boxes' thread can complete instead of waiting forever.
                while (tending.IsAlive)
                    Application.DoEvents();
                Assert.Equal("2.5", numeric.Text);
                // 25.4 mm is shown as 1 in the box's default inches.
                Assert.Equal("1", metric.Text);
                Assert.Equal(new[] { Thread.CurrentThread, Thread.CurrentThread }, textThreads);
            }
        }
    }
}
