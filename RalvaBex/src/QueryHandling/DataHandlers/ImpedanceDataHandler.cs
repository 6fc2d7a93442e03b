/*
 * Reads AC impedance spectra, as frequency and two impedance components, from pointfra joined with
 * point, one measurement part at a time. It stores them as the F, Z1 and Z2 columns of the
 * measurement's DataStorage. Parts that already have cached F data are skipped unless the database
 * is Active, in which case every requested part is read again. The method returns true when any
 * part's last read point_id differs from the cached point index, which signals that new rows were
 * found. The connection is opened before the empty-list check and closed on every path.
 */
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.Handlers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;

namespace RalvaBex.QueryHandling.DataHandlers
{
    internal class ImpedanceDataHandler : BaseDataHandler
    {
        internal ImpedanceDataHandler(ProcessHandler processHandler) : base(processHandler)
        {
        }

        internal override bool GetData(SelectedDatabase db, Query query, QuerySelection selection, (DataStorage data, DataLUT lut) data)
        {
            bool update = false;
            List<int> ids = GetIDList(db, query, data);
            SQLiteConnection conn = DatabaseHandler.OpenDB(db.File);
            // F, Z1 and Z2 are read together in a single pass.
            if (ids.Count > 0)
            {
                // Because we basically already need to do the same functions three times to get all the data.
                // Only really worth it to combine from the query perspective to simplify the user experience.
                Dictionary<int, List<double>> f = new Dictionary<int, List<double>>();
                Dictionary<int, List<double>> z1 = new Dictionary<int, List<double>>();
                Dictionary<int, List<double>> z2 = new Dictionary<int, List<double>>();

                // IDs of measurement parts whose F data is already held in storage.
                List<int> dataIds = data.data.GetListIds(DataColumn.F, false);
                // For an active database every requested ID is queried again; otherwise only IDs
                // with no cached F data are queried.
                List<int> ACQuery = db.Active ? ids : ids.Except(dataIds).ToList();
                ACQuery.Reverse();
                int dataCount = 0;
                foreach (int measurementpart in ACQuery)
                {
                    // lastPoint starts equal to the cached index, so a part that returns no rows
                    // cannot set update.
                    int pointIndex = data.data.GetPointIndex(DataColumn.F, measurementpart, false);
                    int lastPoint = pointIndex;
                    string Query = $@"SELECT f, z1, z2, point.point_id FROM pointfra INNER JOIN point WHERE pointfra.point_id = point.point_id AND point.measurementpart_id = ({measurementpart})";
                    List<double> F = new List<double>();
                    List<double> Z1 = new List<double>();
                    List<double> Z2 = new List<double>();
                    DatabaseHandler.RunQueryReader(conn, Query, (reader) =>
                    {
                        while (reader.Read())
                        {
                            // Perform query on AC impedance
                            F.Add(reader.GetDouble(0));
                            Z1.Add(reader.GetDouble(1));
                            Z2.Add(reader.GetDouble(2));
                            // After the loop this holds the point_id of the last row in reader
                            // order.
                            lastPoint = reader.GetInt32(3);
                        }
                    }
                    );
                    dataCount += F.Count;
                    // Parts with no rows are left out, so f, z1 and z2 always hold the same keys
                    // with lists of equal length.
                    if (F.Count > 0)
                    {
                        f.Add(measurementpart, F);
                        z1.Add(measurementpart, Z1);
                        z2.Add(measurementpart, Z2);
                    }
                    update |= lastPoint != pointIndex;
                }
                // The three columns are written from dictionaries with matching keys, so F, Z1 and
                // Z2 line up point by point within each part.
                data.data.AddData(DataColumn.F, f, true, false);
                data.data.AddData(DataColumn.Z1, z1, true, false);
                data.data.AddData(DataColumn.Z2, z2, true, false);
            }
            DatabaseHandler.CloseDB(conn);
            return update;
        }
    }
}
