using RalvaBex.Panels.PanelHelperClasses;
using RalvaBex.Properties;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.Panels.StandAlonePanels
{
    /// <summary>
    /// Window to browse the measurements of the index: a filter box, the index table and buttons to
    /// open or copy the selected measurement files.
    /// </summary>
    public class BrowsePanel : Form
    {
        internal readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public BrowsePanel()
        {
            Text = "Browse";
            Size = new Size(1100, 600);
            Grid.DataSource = new DataTable();
            List();
            // PanelManager keeps this one window: each showing lists the measurement folder of now,
            // and so does a change of the folder (ProcessHandler.UpdatedSettingMeasurementPath).
            VisibleChanged += (s, e) => { if (Visible) List(); };
            var side = new Panel { Dock = DockStyle.Left, Width = 345, BackColor = Color.FromArgb(45, 45, 48) };
            var buttons = new BrowseButtonRow(Grid) { Parent = side, Dock = DockStyle.Bottom };
            new FilterBox(side, Grid).BringToFront();
            Controls.Add(Grid);
            Controls.Add(side);
        }

        internal void List()
        {
            var table = (DataTable)Grid.DataSource;
            table.Clear();
            var conn = DatabaseHandler.OpenDB(Settings.Default.MeasurementPath + "index.sqlite");
            if (conn != null)
            {
                DatabaseHandler.RunAdapterQuery(conn, "SELECT file, measurement_id, serialnumber, title, project, operator, technique, method, start_time, end_time FROM measurements").Fill(table);
                DatabaseHandler.CloseDB(conn);
            }
        }
    }
}
