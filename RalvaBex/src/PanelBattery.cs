/*
 * Shows, for each selected measurement, the active mass and density from its .calc file, and
 * derives the volume as mass divided by density. The grid is rebuilt from DataHandler.SelectedDBs
 * every time OnDatagridMeasurementsChanged is raised. Only the mass and density cells can be
 * edited, and the volume is recalculated after each edit. ApplyToViews reads the first row and
 * sends its values to every view through PlotWindowHandler.
 */
using RalvaBex.DataHandling;
using RalvaBex.Handlers;
using RalvaBex.Properties;
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel with the battery values of the selected measurements (active mass and density
    /// from the batterydata table of their .calc file, and the volume mass/density), the values the
    /// data handlers use for capacity per mass or volume. "Apply to views" puts the first row's
    /// mass and density into every view's mass and volume boxes.
    /// </summary>
    public class PanelBattery : DockContent
    {
        internal readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        internal readonly Button ApplyButton = new Button { Text = "Apply to views", Dock = DockStyle.Bottom };
        private readonly ProcessHandler ProcessHandler;

        public PanelBattery(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            Text = "Battery";
            HideOnClose = true;
            Grid.Columns.Add("Number", "#");
            Grid.Columns.Add("File", "File");
            Grid.Columns.Add("ActiveMass", "Active mass");
            Grid.Columns.Add("Density", "Density");
            Grid.Columns.Add("Volume", "Volume");
            // The chained assignment makes all three columns read-only, so only Active mass and
            // Density accept edits.
            Grid.Columns["Number"].ReadOnly = Grid.Columns["File"].ReadOnly = Grid.Columns["Volume"].ReadOnly = true;
            // Runs after an edit is committed, so the volume follows the typed values.
            Grid.CellEndEdit += (s, e) => UpdateVolume(Grid.Rows[e.RowIndex]);
            ApplyButton.Click += (s, e) => ApplyToViews();
            Controls.Add(Grid);
            Controls.Add(ApplyButton);
            processHandler.EventHandler.OnDatagridMeasurementsChanged += ShowSelected;
            ShowSelected();
        }

        /// <summary>
        /// Follows the measurement table: one row per selected measurement.
        /// </summary>
        public void ShowSelected()
        {
            Grid.Rows.Clear();
            foreach (var db in DataHandler.SelectedDBs)
            {
                double mass = 0, density = 0;
                // When the file or its batterydata table is missing, the row shows 0 for mass and
                // density.
                if (System.IO.File.Exists(db.CalcFile) && DatabaseHandler.CheckTable(db.CalcFile, "batterydata"))
                {
                    var conn = DatabaseHandler.OpenDB(db.CalcFile);
                    using (var command = new System.Data.SQLite.SQLiteCommand("SELECT activemass, density FROM batterydata WHERE measurement_id = @id", conn))
                    {
                        command.Parameters.AddWithValue("@id", db.MeasurementID);
                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first matching record is read; if there is none, the values
                            // stay 0.
                            if (reader.Read())
                            {
                                mass = reader.GetDouble(0);
                                density = reader.GetDouble(1);
                            }
                        }
                    }
                    DatabaseHandler.CloseDB(conn);
                }
                // Rows.Add returns the new row's index, which is used to fill in its volume at
                // once.
                UpdateVolume(Grid.Rows[Grid.Rows.Add(db.Number, db.FileWithoutPath, mass, density)]);
            }
        }

        private void UpdateVolume(DataGridViewRow row)
        {
            // Text that does not parse leaves the value at 0 because TryParse fails.
            double.TryParse(Convert.ToString(row.Cells["ActiveMass"].Value), out double mass);
            double.TryParse(Convert.ToString(row.Cells["Density"].Value), out double density);
            // For example, mass 2 and density 4 give volume 0.5. A density of 0 gives 0 instead of
            // the Infinity or NaN that double division would give.
            row.Cells["Volume"].Value = density != 0 ? mass / density : 0;
        }

        public void ApplyToViews()
        {
            // An empty grid has no first row to read, so nothing is sent to the views.
            if (Grid.Rows.Count == 0) return;
            double.TryParse(Convert.ToString(Grid.Rows[0].Cells["ActiveMass"].Value), out double mass);
            double.TryParse(Convert.ToString(Grid.Rows[0].Cells["Density"].Value), out double density);
            // Views are numbered from 1 to NrOfViews, inclusive.
            for (int view = 1; view <= Settings.Default.NrOfViews; view++)
            {
                ProcessHandler.PlotWindowHandler.SetMassSet(view, mass);
                ProcessHandler.PlotWindowHandler.SetVolSet(view, density);
            }
        }
    }
}
