/*
 * Three setup dialogs. BulbModeSetupDialog loads the bulb modes from a file and lists them. Every
 * change in its edit boxes goes straight into the selected BulbMode object, which the list box
 * shares with the list that Save writes back. MiscellaneousSetupDialog copies three configuration
 * values into bounded boxes and writes them back only on OK. AboutDialog shows the executing
 * assembly's version and the build time.
 */
namespace VeltaDex.Iris.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using VeltaDex.Global;

    /// <summary>
    /// Edits the bulb modes of the bulb mode file: each mode's name, print direction and, for each
    /// lamp, whether it is lit, its high power each way and whether its shutter opens each way.
    /// Save writes the file; Cancel leaves it.
    /// </summary>
    public class BulbModeSetupDialog : Form
    {
        /// <summary>
        /// The five boxes of one lamp's group, so that ShowLamp and StoreLamp can treat the left
        /// and right lamps alike.
        /// </summary>
        private class LampBoxes
        {
            public CheckBox LampOn, ForwardOpen, ReverseOpen;
            public NumericUpDown ForwardPower, ReversePower;
        }

        private readonly string bulbModeFile;
        /// <summary>
        /// Loaded once in the constructor. Every edit changes these objects in place, and nothing
        /// reaches the file until Save.
        /// </summary>
        private readonly List<BulbMode> modes;
        private readonly ListBox modes_ListBox = new ListBox();
        private readonly TextBox name_TextBox = new TextBox();
        private readonly ComboBox direction_ComboBox = new ComboBox();
        private readonly LampBoxes left, right;
        /// <summary>
        /// True while ShowMode fills the boxes, so the change events it causes don't write a
        /// half-shown mode back.
        /// </summary>
        private bool showing;

        public BulbModeSetupDialog(string bulbModeFile)
        {
            this.bulbModeFile = bulbModeFile;
            // A missing file starts the dialog with no modes, and Save then writes the list to
            // that path.
            modes = File.Exists(bulbModeFile) ? BulbMode.LoadBulbModes(bulbModeFile) : new List<BulbMode>();
            Text = "Bulb modes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 300);

            modes_ListBox.SetBounds(12, 12, 160, 240);
            modes_ListBox.SelectedIndexChanged += delegate { ShowMode(); };
            name_TextBox.SetBounds(260, 12, 248, 20);
            name_TextBox.TextChanged += delegate { StoreMode(); };
            direction_ComboBox.SetBounds(260, 40, 248, 21);
            direction_ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            direction_ComboBox.Items.AddRange(new object[] { PrintDirection.Unidirectional, PrintDirection.Bidirectional });
            direction_ComboBox.SelectedIndexChanged += delegate { StoreMode(); };
            left = Lamp("Left lamp", 184, 70);
            right = Lamp("Right lamp", 352, 70);

            Button add = AddButton("New", 12, 262);
            add.Click += delegate
            {
                BulbMode mode = new BulbMode();
                mode.Name = "New mode";
                modes.Add(mode);
                modes_ListBox.Items.Add(mode);
                // Selecting the new mode shows it through ShowMode, so the boxes can edit it at
                // once.
                modes_ListBox.SelectedItem = mode;
            };
            Button remove = AddButton("Remove", 97, 262);
            remove.Click += delegate
            {
                BulbMode mode = modes_ListBox.SelectedItem as BulbMode;
                if (mode != null)
                {
                    // The mode leaves both the saved list and the list box. Once nothing is
                    // selected, StoreMode ignores further box changes.
                    modes.Remove(mode);
                    modes_ListBox.Items.Remove(mode);
                }
            };
            AddButton("Save", 352, 262).Click += delegate
            {
                // Modes are written in list order, including those edited in place through the
                // list box, and the dialog closes. Cancel closes without writing, so the file
                // stays as it was.
                XmlFileSaver.SaveFile(modes, bulbModeFile);
                Close();
            };
            AddButton("Cancel", 433, 262).Click += delegate { Close(); };
            Controls.AddRange(new Control[] { modes_ListBox, Caption("Name", 184, 14), name_TextBox, Caption("Direction", 184, 42), direction_ComboBox });
            // The list box holds the same BulbMode objects as modes, so edits to the selected item
            // change what Save writes.
            foreach (BulbMode mode in modes)
                modes_ListBox.Items.Add(mode);
            if (modes.Count > 0)
                modes_ListBox.SelectedIndex = 0;
        }

        private Button AddButton(string text, int left, int top)
        {
            Button button = new Button();
            button.SetBounds(left, top, 75, 23);
            button.Text = text;
            Controls.Add(button);
            return button;
        }

        private Label Caption(string text, int left, int top)
        {
            Label caption = new Label();
            caption.SetBounds(left, top, 72, 18);
            caption.Text = text;
            return caption;
        }

        private LampBoxes Lamp(string title, int left, int top)
        {
            GroupBox group = new GroupBox();
            group.SetBounds(left, top, 156, 180);
            group.Text = title;
            LampBoxes lamp = new LampBoxes();
            lamp.LampOn = Check(group, "Lamp on", 20);
            lamp.ForwardPower = Power(group, "Forward %", 50);
            lamp.ReversePower = Power(group, "Reverse %", 80);
            lamp.ForwardOpen = Check(group, "Forward shutter open", 110);
            lamp.ReverseOpen = Check(group, "Reverse shutter open", 140);
            Controls.Add(group);
            return lamp;
        }

        private CheckBox Check(GroupBox group, string text, int top)
        {
            CheckBox box = new CheckBox();
            box.SetBounds(8, top, 144, 22);
            box.Text = text;
            box.CheckedChanged += delegate { StoreMode(); };
            group.Controls.Add(box);
            return box;
        }

        private NumericUpDown Power(GroupBox group, string text, int top)
        {
            Label caption = new Label();
            caption.SetBounds(8, top + 2, 70, 18);
            caption.Text = text;
            NumericUpDown box = new NumericUpDown();
            box.SetBounds(80, top, 68, 20);
            // The minimum stays at the default 0, so the box holds 0 to 100.
            box.Maximum = 100;
            box.ValueChanged += delegate { StoreMode(); };
            group.Controls.Add(caption);
            group.Controls.Add(box);
            return box;
        }

        private void ShowMode()
        {
            BulbMode mode = modes_ListBox.SelectedItem as BulbMode;
            if (mode == null)
                return;
            showing = true;
            // Each assignment below raises a change event that calls StoreMode, and the showing
            // flag makes those calls return. Without it, setting the name would store the previous
            // mode's direction and lamp boxes into this mode.
            name_TextBox.Text = mode.Name;
            direction_ComboBox.SelectedItem = mode.Direction;
            ShowLamp(left, mode.LeftBulb);
            ShowLamp(right, mode.RightBulb);
            showing = false;
        }

        private static void ShowLamp(LampBoxes boxes, BulbSetting lamp)
        {
            boxes.LampOn.Checked = lamp.LampOn;
            // NumericUpDown throws when Value is set outside its range, so a stored percentage is
            // clamped first, e.g. 120 shows as 100. The clamped value is stored only once the user
            // changes a box while this mode is selected.
            boxes.ForwardPower.Value = Math.Max(0, Math.Min(100, lamp.ForwardHighPowerPercentage));
            boxes.ReversePower.Value = Math.Max(0, Math.Min(100, lamp.ReverseHighPowerPercentage));
            boxes.ForwardOpen.Checked = lamp.ForwardShutterState == ShutterState.Open;
            boxes.ReverseOpen.Checked = lamp.ReverseShutterState == ShutterState.Open;
        }

        /// <summary>
        /// Writes the boxes into the selected mode as they change.
        /// </summary>
        private void StoreMode()
        {
            BulbMode mode = modes_ListBox.SelectedItem as BulbMode;
            if (showing || mode == null)
                return;
            mode.Name = name_TextBox.Text;
            // With no direction selected, the mode keeps its stored direction.
            if (direction_ComboBox.SelectedItem != null)
                mode.Direction = (PrintDirection)direction_ComboBox.SelectedItem;
            StoreLamp(left, mode.LeftBulb);
            StoreLamp(right, mode.RightBulb);
            // Reassigning the item at its own index makes the list box redraw that entry's text
            // from the changed mode.
            modes_ListBox.Items[modes_ListBox.SelectedIndex] = mode;
        }

        private static void StoreLamp(LampBoxes boxes, BulbSetting lamp)
        {
            lamp.LampOn = boxes.LampOn.Checked;
            lamp.ForwardHighPowerPercentage = (int)boxes.ForwardPower.Value;
            lamp.ReverseHighPowerPercentage = (int)boxes.ReversePower.Value;
            // A cleared shutter box stores Closed, so this dialog only ever stores Open or Closed.
            lamp.ForwardShutterState = boxes.ForwardOpen.Checked ? ShutterState.Open : ShutterState.Closed;
            lamp.ReverseShutterState = boxes.ReverseOpen.Checked ? ShutterState.Open : ShutterState.Closed;
        }
    }

    /// <summary>
    /// The machine options: metric or English units, the gantry orthogonality correction in
    /// microns, and how long a lit lamp stays on unused. OK writes them into the configuration;
    /// the owner saves it when the dialog closes.
    /// </summary>
    public class MiscellaneousSetupDialog : Form
    {
        public MiscellaneousSetupDialog(IrisGlobalConfigObject configObject)
        {
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(330, 140);
            CheckBox metric = new CheckBox();
            metric.SetBounds(12, 12, 300, 22);
            metric.Text = "Metric units (millimetres)";
            metric.Checked = configObject.GuiSettings.MetricMachine;
            NumericUpDown orthogonality = Number("Gantry orthogonality (microns)", 44, -10000, 10000, configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons);
            // The stored timeout is converted to minutes and clamped by Number, e.g. a zero
            // timeout is shown as 1.
            NumericUpDown bulbOn = Number("Lamp on timeout (minutes)", 72, 1, 1440, (decimal)configObject.GuiSettings.BulbOnTimeout.TotalMinutes);
            Button ok = new Button();
            ok.SetBounds(156, 105, 75, 23);
            ok.Text = "OK";
            ok.Click += delegate
            {
                // Values reach configObject only here; Cancel or the title bar leave the
                // configuration unchanged.
                configObject.GuiSettings.MetricMachine = metric.Checked;
                configObject.MotionSettings.GantryOrthagonalityMeasurementMicrons = (int)orthogonality.Value;
                configObject.GuiSettings.BulbOnTimeout = TimeSpan.FromMinutes((double)bulbOn.Value);
                Close();
            };
            Button cancel = new Button();
            cancel.SetBounds(237, 105, 75, 23);
            cancel.Text = "Cancel";
            cancel.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { metric, ok, cancel });
        }

        private NumericUpDown Number(string text, int top, decimal minimum, decimal maximum, decimal value)
        {
            Label caption = new Label();
            caption.SetBounds(12, top + 2, 200, 18);
            caption.Text = text;
            NumericUpDown box = new NumericUpDown();
            box.SetBounds(220, top, 92, 20);
            box.Minimum = minimum;
            box.Maximum = maximum;
            // Clamping comes before assignment because an out-of-range Value throws, e.g. an
            // orthogonality of 12000 is shown as 10000.
            box.Value = Math.Max(minimum, Math.Min(maximum, value));
            Controls.Add(caption);
            Controls.Add(box);
            return box;
        }
    }

    /// <summary>
    /// The program's name, version and build date.
    /// </summary>
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            Text = "About";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 110);
            Label about = new Label();
            about.SetBounds(12, 12, 276, 60);
            about.Text = string.Format("T1000 Control Program\nVersion {0}\nBuilt {1}",
                Assembly.GetExecutingAssembly().GetName().Version, BuildInformation.BUILD_DATETIME);
            Button ok = new Button();
            ok.SetBounds(213, 78, 75, 23);
            ok.Text = "OK";
            ok.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { about, ok });
            // Enter presses OK, which closes the dialog.
            AcceptButton = ok;
        }
    }
}
