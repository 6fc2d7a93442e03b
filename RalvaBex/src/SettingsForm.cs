/*
 * Lets the user edit the measurement folder, the number of plot views and four option flags, and
 * writes them to Settings.Default when OK is pressed. The controls are built once in the
 * constructor. Each time the form becomes visible, they are reloaded from the saved settings, and
 * only OK copies them back through SaveSettings. The same instance can be shown modally or
 * modeless; when modeless, OK, Cancel and the close box hide it instead of disposing it. After
 * saving, a changed folder or view count is passed on to ProcessHandler.
 */
using RalvaBex.Handlers;
using RalvaBex.Properties;
using System;
using System.IO;
using System.Windows.Forms;

namespace RalvaBex
{
    /// <summary>
    /// Edits the measurement folder, the number of plot views and the options, and saves them.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// May stay null; SaveSettings then still saves, but reruns nothing, as both follow-up
        /// calls use the null-conditional operator.
        /// </summary>
        public ProcessHandler ProcessHandler { get; set; }

        private readonly TextBox MeasurementPathBox = new TextBox { Width = 320 };
        /// <summary>
        /// Range 1 to 8. The reload on each showing clamps the saved count into this range, because
        /// NumericUpDown.Value throws for a value outside Minimum and Maximum.
        /// </summary>
        private readonly NumericUpDown NrOfViewsBox = new NumericUpDown { Minimum = 1, Maximum = 8 };
        private readonly CheckBox CapacitanceBox = new CheckBox { Text = "Optional capacitance calculation", AutoSize = true };
        private readonly CheckBox MaxSizeBox = new CheckBox { Text = "Use max size", AutoSize = true };
        private readonly CheckBox ReducedSetBox = new CheckBox { Text = "Don't use reduced set", AutoSize = true };
        private readonly CheckBox DarkModeBox = new CheckBox { Text = "Dark mode", AutoSize = true };

        public SettingsForm()
        {
            Text = "Settings";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var browse = new Button { Text = "Browse..." };
            browse.Click += (s, e) =>
            {
                // The dialog opens at the folder typed so far and is disposed when the using block
                // ends. A cancelled dialog leaves the text unchanged.
                using (var dialog = new FolderBrowserDialog { SelectedPath = MeasurementPathBox.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        MeasurementPathBox.Text = dialog.SelectedPath;
                }
            };
            // When the form is shown with ShowDialog, this DialogResult ends the dialog, and the
            // Click handler below saves the settings.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            // ProcessHandler.SettingsMenu shows this one form again without a dialog: OK and
            // Cancel close it then too, and closing it only hides it.
            ok.Click += (s, e) => { SaveSettings(); if (!Modal) Close(); };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.Click += (s, e) => { if (!Modal) Close(); };
            // Only a user close of a modeless showing is turned into Hide, so the instance and its
            // controls stay usable. A modal showing, or a close for another reason such as
            // application exit, closes normally.
            FormClosing += (s, e) =>
            {
                if (!Modal && e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
            // Enter presses OK, which saves, and Escape presses Cancel, which discards the edits.
            AcceptButton = ok;
            CancelButton = cancel;

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            var pathRow = new FlowLayoutPanel { WrapContents = false, AutoSize = true };
            pathRow.Controls.AddRange(new Control[] { MeasurementPathBox, browse });
            var viewsRow = new FlowLayoutPanel { AutoSize = true };
            viewsRow.Controls.AddRange(new Control[] { new Label { Text = "Number of views", AutoSize = true }, NrOfViewsBox });
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            layout.Controls.AddRange(new Control[] { new Label { Text = "Measurement folder", AutoSize = true }, pathRow, viewsRow, CapacitanceBox, MaxSizeBox, ReducedSetBox, DarkModeBox, buttons });
            Controls.Add(layout);

            // Each showing starts from the saved settings, so what a cancelled showing typed is gone.
            VisibleChanged += (s, e) =>
            {
                if (!Visible)
                    return;
                MeasurementPathBox.Text = Settings.Default.MeasurementPath;
                // Clamps the saved count into the box range: a saved 0 shows as 1 and a saved 12
                // shows as 8.
                NrOfViewsBox.Value = Math.Max(1, Math.Min(8, Settings.Default.NrOfViews));
                CapacitanceBox.Checked = Settings.Default.OptionalCapacitanceCalculation;
                MaxSizeBox.Checked = Settings.Default.UseMaxSize;
                ReducedSetBox.Checked = Settings.Default.DontUseReducedSet;
                DarkModeBox.Checked = Settings.Default.DarkMode;
            };
        }

        /// <summary>
        /// Saves the settings and reruns what depends on a changed measurement folder or number of
        /// views. The folder is kept with a trailing separator, as the code joins file names to it.
        /// </summary>
        private void SaveSettings()
        {
            // An empty box stays empty with no separator added. On Windows, "C:\Data " becomes
            // "C:\Data\" after the trim and the append.
            var path = MeasurementPathBox.Text.Trim();
            if (path.Length > 0 && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;
            // Both change flags are taken before the settings are overwritten, since the old
            // values are gone afterwards. A folder typed without its separator still counts as
            // unchanged once the separator has been added.
            var pathChanged = path != Settings.Default.MeasurementPath;
            var viewsChanged = (int)NrOfViewsBox.Value != Settings.Default.NrOfViews;

            Settings.Default.MeasurementPath = path;
            Settings.Default.NrOfViews = (int)NrOfViewsBox.Value;
            Settings.Default.OptionalCapacitanceCalculation = CapacitanceBox.Checked;
            Settings.Default.UseMaxSize = MaxSizeBox.Checked;
            Settings.Default.DontUseReducedSet = ReducedSetBox.Checked;
            Settings.Default.DarkMode = DarkModeBox.Checked;
            // The reruns below come after Save, so they read the new values.
            Settings.Default.Save();

            if (pathChanged)
                ProcessHandler?.UpdatedSettingMeasurementPath();
            if (viewsChanged)
                ProcessHandler?.PlotWindowHandler.HandlePanel();
        }
    }
}
