/*
 * Handles per-row data lookups and the prototype views. One path fills a DataTable row's x, y and
 * z with one point read through Database.GetDataXYZNew. Another fills a row's descriptive columns
 * from the SQLite measurement and method tables. Writes to x, y and z are made while holding
 * ToolHandler.TableLock. DropdownStatus gives value equality over four dropdown selections.
 */
using RalvaBex.DataHandling;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using RalvaBex.Panels;
using RalvaBex.ToolHandling;
using CyvaLix;
using static CyvaLix.Database;
using NLog;
using System;
using System.Data;
using System.Data.SQLite;
using RalvaBex.Configs;

namespace RalvaBex.Handlers
{
    public class QueryProcessHandling
    {
        #region init
        internal QueryProcessHandling() { }
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region foreachrow
        public void GetLastPointsForRowIfSelected(System.Data.DataRow row)
        {
        }

        #endregion



        #region control_interaction

        public void CheckBoxReduceData()
        {
        }

        /// <summary>
        /// Shows and raises both standalone views. Channel data is loaded only when at least one
        /// database is selected, and then from the first selection alone.
        /// </summary>
        public void ViewPrototypes()
        {
            CurrentRecordView cView = PanelManager.GetStandAlonePanel(StandAlonePanelEnum.CurrentRecordView) as CurrentRecordView;
            cView.Show();
            cView.BringToFront();
            ChannelDataView dView = PanelManager.GetStandAlonePanel(StandAlonePanelEnum.ChannelDataView) as ChannelDataView;
            dView.Show();
            dView.BringToFront();

            if (DataHandler.SelectedDBs.Count > 0)
            {
                dView.LoadData(DataHandler.SelectedDBs[0].File, DataHandler.SelectedDBs[0].MeasurementID);
            }
        }


        #endregion

        #region DatabaseHandlers
        public void GetLastPointsForRow(System.Data.DataRow row)
        {

            // The point columns are cleared first, so any failed lookup below leaves DBNull rather
            // than the previous values.
            lock (ToolHandler.TableLock)
            {
                row.SetField("x", DBNull.Value);
                row.SetField("y", DBNull.Value);
                row.SetField("z", DBNull.Value);
            }

            if (row["file"].ToString() != "")
            {
                // An empty path column falls back to the MeasurementPath setting. The path is
                // joined to the file name by plain concatenation, so it must already end with a
                // separator. A handle of 0 is treated as failure.
                int db = DatabaseHandler.Open((row["path"].ToString() == "" ? Properties.Settings.Default.MeasurementPath : row["path"]?.ToString()) + row["file"].ToString(), false);
                if (db != 0)
                {
                    bool ok;

                    IviumPoint[] xyz = new IviumPoint[1];
                    int returned = 0;
                    // A measurement_id that does not parse as an int sets ok to false, and the row
                    // keeps DBNull.
                    if (Int32.TryParse(row["measurement_id"].ToString(), out int measurement_id))
                        ok = Database.GetDataXYZNew(db, measurement_id, Column.Potential, Column.Current, Column.Time, DataPart.All, 1, 0,
                         out xyz, out returned, out _);
                    else ok = false;
                    // The point is stored only when the call succeeded and exactly one point came
                    // back.
                    if (ok && returned == 1)
                    {
                        lock (ToolHandler.TableLock)
                        {
                            row["x"] = xyz[0].X;
                            row["y"] = xyz[0].Y;
                            row["z"] = xyz[0].Z;
                        }
                    }
                }
            }
        }



        public void GetMeasurementDataForRow(SQLiteConnection db, System.Data.DataRow row)
        {
            try
            {
                // The cast requires measurement_id to hold a boxed long. Any other type throws,
                // and the catch below logs the exception.
                int x = (int)(long)row["measurement_id"];

                // Each method key is joined separately with LEFT OUTER JOIN, so a missing key
                // yields NULL. Start time, end time, project and operator are wrapped in
                // ifnull(…,''), but technique, method and title are not.
                string query = @"SELECT ifnull(a.start_time,''), ifnull(a.end_time,''), b.v, c.v, d.v, ifnull(e.v,''), ifnull(f.v,'')
FROM measurement a
LEFT OUTER JOIN method b ON a.measurement_id = b.measurement_id AND b.k = 'Technique'
LEFT OUTER JOIN method c ON a.measurement_id = c.measurement_id AND c.k = 'Method'
LEFT OUTER JOIN method d ON a.measurement_id = d.measurement_id AND d.k = 'Title'
LEFT OUTER JOIN method e ON a.measurement_id = e.measurement_id AND e.k = '_Project'
LEFT OUTER JOIN method f ON a.measurement_id = f.measurement_id AND f.k = '_Operator'
WHERE a.measurement_id = " + x.ToString();
                DatabaseHandler.RunQueryReader(db, query, (reader) =>
                {
                    // Only the first result row is used; when there is none, the row's fields are
                    // left unchanged.
                    if (reader.Read())
                    {
                        // Removes the ".0000" fraction from the timestamps; for example
                        // "12:00:00.0000" becomes "12:00:00".
                        row["start_time"] = reader.GetString(0).Replace(".0000", "");
                        row["end_time"] = reader.GetString(1).Replace(".0000", "");
                        row["technique"] = reader.GetString(2);
                        row["method"] = reader.GetString(3);
                        row["title"] = reader.GetString(4);
                        row["project"] = reader.GetString(5);
                        row["operator"] = reader.GetString(6);
                    }
                });
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Exception db={0}:", db.FileName);
            }
        }
        #endregion

        #region XYZ
        /// <summary>
        /// Values count up from General = 0 to line = 4.
        /// </summary>
        enum QueryProcess
        {
            General = 0,
            Oscil,
            gEis,
            gPoint,
            line
        }

        /// <summary>
        /// Value type compared field by field over its four ints; the hash uses the same tuple, so
        /// equal statuses hash equally.
        /// </summary>
        struct DropdownStatus
        {
            public int mode;
            public int show;
            public int part;
            public int projection;
            public override bool Equals(object obj) => obj is DropdownStatus status && Equals(status);

            public bool Equals(DropdownStatus p) =>
                mode == p.mode &&
                show == p.show &&
                part == p.part &&
                projection == p.projection;

            public override int GetHashCode() => (mode, show, part, projection).GetHashCode();

            public static bool operator ==(DropdownStatus lhs, DropdownStatus rhs) => lhs.Equals(rhs);

            public static bool operator !=(DropdownStatus lhs, DropdownStatus rhs) => !(lhs == rhs);
        }
        #endregion
    }
}
