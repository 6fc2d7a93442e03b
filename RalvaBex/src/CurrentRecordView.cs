/*
 * Shows one row per selected measurement in a read-only grid. The index fields come from the
 * SelectedDatabase, the measurement data from QueryProcessHandler on a connection opened for that
 * row, and the last points from QueryProcessHandler as well. The table is rebuilt by the timer
 * while the window is visible, when it becomes visible, and when the measurements table changes
 * while it is visible.
 */
using RalvaBex.DataHandling;
using RalvaBex.Handlers;
using System;
using System.Data;
using System.Windows.Forms;

namespace RalvaBex
{
    /// <summary>
    /// Window with the current record of each selected measurement: its index columns, the method
    /// data and the last point (x, y, z), read again every two seconds while shown.
    /// </summary>
    public class CurrentRecordView : Form
    {
        internal readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
        internal DataTable Table = new DataTable();
        private readonly Timer RefreshTimer = new Timer { Interval = 2000 };
        private readonly ProcessHandler ProcessHandler;

        public CurrentRecordView(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            Text = "Current Record";
            Size = new System.Drawing.Size(900, 250);
            // AddColumns gets the table by reference before the grid is bound, so the grid shows
            // whatever table it leaves there.
            processHandler.AddColumns(ref Table);
            Grid.DataSource = Table;
            Controls.Add(Grid);
            RefreshTimer.Tick += (s, e) => FillTable();
            VisibleChanged += (s, e) => { RefreshTimer.Enabled = Visible; if (Visible) FillTable(); };
            processHandler.EventHandler.OnDatagridMeasurementsChanged += () => { if (Visible) FillTable(); };
        }

        public void FillTable()
        {
            Table.Rows.Clear();
            foreach (var db in DataHandler.SelectedDBs)
            {
                var row = Table.NewRow();
                row["#"] = db.Number;
                row["file"] = db.FileWithoutPath;
                // The folder is the full path less the file name: "C:\data\m1.idf.sqlite" with
                // "m1.idf.sqlite" gives "C:\data\".
                row["path"] = db.File.Substring(0, db.File.Length - db.FileWithoutPath.Length);
                row["measurement_id"] = (long)db.MeasurementID;
                row["serialnumber"] = db.SerialNumber;
                var conn = DatabaseHandler.OpenDB(db.File);
                // When the file does not open, the row still gets its index fields and last
                // points, but no measurement data.
                if (conn != null)
                {
                    ProcessHandler.QueryProcessHandler.GetMeasurementDataForRow(conn, row);
                    DatabaseHandler.CloseDB(conn);
                }
                ProcessHandler.QueryProcessHandler.GetLastPointsForRow(row);
                Table.Rows.Add(row);
            }
        }
    }
}
