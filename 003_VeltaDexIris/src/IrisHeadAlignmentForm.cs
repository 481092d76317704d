/*
 * Lets the user edit per-resolution waveform and alignment settings in three grids, then copies
 * the edited values back into the caller's WaveformMap and PrintAlignment objects. Each grid row
 * stands for the list item at the same index, because rows can't be added, deleted or sorted. The
 * combo box picks which print alignment's colour adjustments fill the third grid. Switching first
 * reads the rows on screen back into their alignment, and shownAlignment remembers which alignment
 * that is. OK reads every grid, and only when all cells parse does it set CloseResult to OK and
 * close.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// Edits the waveform maps (fire frequency, default waveform) and the print alignments (left /
    /// right adjustment, and each colour's adjustments) of every resolution. OK writes the boxes
    /// into the lists given; CloseResult tells the owner which button closed the form.
    /// </summary>
    public class IrisHeadAlignmentForm : Form
    {
        private readonly DataGridView waveformMaps_DataGridView;
        private readonly DataGridView printAlignments_DataGridView;
        private readonly DataGridView colorAdjustments_DataGridView;
        private readonly ComboBox alignment_ComboBox = new ComboBox();
        /// <summary>
        /// Index into PrintAlignments of the alignment whose colour adjustments fill the third
        /// grid. It is -1 until the first selection, which tells ShowColorAdjustments and ReadBoxes
        /// there are no shown rows to read back yet.
        /// </summary>
        private int shownAlignment = -1;

        public IrisHeadAlignmentForm(List<WaveformMap> waveformMaps, List<PrintAlignment> printAlignments)
        {
            WaveformMaps = waveformMaps;
            PrintAlignments = printAlignments;
            // Cancel stays the result for the Cancel button and for closing from the title bar;
            // only an OK whose boxes all parse changes it.
            CloseResult = DialogResult.Cancel;
            Text = "Align heads";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 520);

            waveformMaps_DataGridView = Grid(12, 28, 120, "Horizontal dpi", "Vertical dpi", "Fire frequency", "Default waveform");
            foreach (WaveformMap map in waveformMaps)
                waveformMaps_DataGridView.Rows.Add(map.HResolution, map.VResolution, map.FireFrequency, map.DefaultWaveform);
            printAlignments_DataGridView = Grid(12, 178, 120, "Horizontal dpi", "Vertical dpi", "Left / right adjustment");
            foreach (PrintAlignment alignment in printAlignments)
            {
                printAlignments_DataGridView.Rows.Add(alignment.HResolution, alignment.VResolution, alignment.LeftRightAdjustment);
                // Combo entries are added in list order, so a combo index is also an index into
                // PrintAlignments.
                alignment_ComboBox.Items.Add(string.Format("{0} x {1}", alignment.HResolution, alignment.VResolution));
            }
            colorAdjustments_DataGridView = Grid(12, 338, 140, "Colour", "Half head", "Colour to colour", "Half head reverse", "Colour to colour reverse");
            alignment_ComboBox.SetBounds(160, 306, 200, 21);
            alignment_ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            alignment_ComboBox.SelectedIndexChanged += delegate { ShowColorAdjustments(); };

            Button ok = new Button();
            ok.SetBounds(472, 488, 75, 23);
            ok.Text = "OK";
            ok.Click += delegate
            {
                // A cell that failed to parse has already shown its message, so the form simply
                // stays open for correction.
                if (ReadBoxes())
                {
                    CloseResult = DialogResult.OK;
                    Close();
                }
            };
            Button cancel = new Button();
            cancel.SetBounds(553, 488, 75, 23);
            cancel.Text = "Cancel";
            cancel.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { Caption("Waveform maps", 8), Caption("Print alignments", 158), Caption("Colour adjustments of", 308),
                waveformMaps_DataGridView, printAlignments_DataGridView, colorAdjustments_DataGridView, alignment_ComboBox, ok, cancel });
            // Selecting the first entry only after the handler is attached fills the colour grid,
            // and with shownAlignment still -1 nothing is read back first. With no alignments the
            // colour grid stays empty.
            if (alignment_ComboBox.Items.Count > 0)
                alignment_ComboBox.SelectedIndex = 0;
        }

        public DialogResult CloseResult { get; private set; }
        public List<WaveformMap> WaveformMaps { get; private set; }
        public List<PrintAlignment> PrintAlignments { get; private set; }

        private Label Caption(string text, int top)
        {
            Label caption = new Label();
            caption.SetBounds(12, top + 2, 140, 18);
            caption.Text = text;
            return caption;
        }

        /// <summary>
        /// A grid of one row per item, in the items' order (it cannot be sorted); the first two
        /// columns (or the colour name) are read-only.
        /// </summary>
        private DataGridView Grid(int left, int top, int height, params string[] columns)
        {
            DataGridView grid = new DataGridView();
            grid.SetBounds(left, top, 616, height);
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (string column in columns)
                grid.Columns[grid.Columns.Add(column.Replace(" ", ""), column)].SortMode = DataGridViewColumnSortMode.NotSortable;
            grid.Columns[0].ReadOnly = true;
            // Only the five-column colour grid has a single fixed column, the colour name. The
            // three- and four-column grids also lock the vertical dpi, so the dpi pair serves as a
            // row label.
            if (columns.Length < 5)
                grid.Columns[1].ReadOnly = true;
            return grid;
        }

        private void ShowColorAdjustments()
        {
            // Before switching, the rows on screen are saved into the alignment they came from. If
            // a cell is not a number, the combo goes back to that alignment so the user can
            // correct it.
            if (shownAlignment >= 0 && !ReadColorAdjustments())
            {
                alignment_ComboBox.SelectedIndex = shownAlignment;
                return;
            }
            shownAlignment = alignment_ComboBox.SelectedIndex;
            colorAdjustments_DataGridView.Rows.Clear();
            // Rows come from the newly selected alignment, one per ColorAdjustment, in list order.
            foreach (ColorAdjustment c in PrintAlignments[shownAlignment].ColorAdjustments)
                colorAdjustments_DataGridView.Rows.Add(c.ColorName, c.HalfheadAlignmentAdjustment, c.ColorToColorAdjustment,
                    c.HalfheadAlignmentAdjustmentReverse, c.ColorToColorAdjustmentReverse);
        }

        private bool ReadColorAdjustments()
        {
            // A fresh list is built and swapped in only after every row parses, so a bad cell
            // leaves the alignment's existing adjustments as they were.
            List<ColorAdjustment> adjustments = new List<ColorAdjustment>();
            foreach (DataGridViewRow row in colorAdjustments_DataGridView.Rows)
            {
                ColorAdjustment c = new ColorAdjustment();
                c.ColorName = (string)row.Cells[0].Value;
                if (!Number(row, 1, out c.HalfheadAlignmentAdjustment) || !Number(row, 2, out c.ColorToColorAdjustment)
                    || !Number(row, 3, out c.HalfheadAlignmentAdjustmentReverse) || !Number(row, 4, out c.ColorToColorAdjustmentReverse))
                    return false;
                adjustments.Add(c);
            }
            PrintAlignments[shownAlignment].ColorAdjustments = adjustments;
            return true;
        }

        /// <summary>
        /// Copies the boxes into the lists; false, with a message, when a box does not hold a
        /// number.
        /// </summary>
        private bool ReadBoxes()
        {
            double value;
            for (int i = 0; i < WaveformMaps.Count; i++)
            {
                if (!Number(waveformMaps_DataGridView.Rows[i], 2, out value))
                    return false;
                // The cast drops the fraction, e.g. 12.7 is stored as 12.
                WaveformMaps[i].FireFrequency = (int)value;
                WaveformMaps[i].DefaultWaveform = Convert.ToString(waveformMaps_DataGridView.Rows[i].Cells[3].Value);
            }
            for (int i = 0; i < PrintAlignments.Count; i++)
            {
                if (!Number(printAlignments_DataGridView.Rows[i], 2, out value))
                    return false;
                PrintAlignments[i].LeftRightAdjustment = (int)value;
            }
            // The colour rows on screen are read last. If no alignment was ever shown there is
            // nothing to read, and the result is true.
            return shownAlignment < 0 || ReadColorAdjustments();
        }

        private static bool Number(DataGridViewRow row, int column, out double value)
        {
            // The cell is turned into text and parsed, both with the current culture, so that
            // culture's decimal separator is expected. An empty cell becomes an empty string and
            // fails.
            if (double.TryParse(Convert.ToString(row.Cells[column].Value, CultureInfo.CurrentCulture), out value))
                return true;
            MessageBox.Show(string.Format("\"{0}\" is not a number.", row.Cells[column].Value), "Align heads");
            return false;
        }
    }
}
