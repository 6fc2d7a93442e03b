/*
 * Loads measurement point data from a measurement's SQLite file into the shared DataStorage for a
 * query, and writes derived per-point and per-cycle values into a separate calculation file.
 * GetData picks one path from the query's axes. Cycle plots first fill the calculated table with
 * power, energy and dQdE, then total charge and discharge per user cycle into cycledata and read
 * those rows back. dQdE plots load the calculated dQdE values together with the raw points, and
 * other plots load raw points, optionally with analog channels or Rs/Cs values. Most loaders read
 * incrementally: they keep the last point_id stored per measurement part in DataStorage and fetch
 * only later rows, and they skip parts already cached unless the database is active. The paired
 * DataLUT supplies WHERE clauses and decides which parts read from the reduced point_small table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using RalvaBex.Handlers;
using NLog;

using RalvaBex.QueryHandling;
using RalvaBex.DataTypes.QueryTypes;
using System.Data.SQLite;
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;

namespace RalvaBex.QueryHandling.DataHandlers
{
    /// <summary>
    /// Apart from the static logger this class declares no fields; every loader writes its results
    /// into the DataStorage half of the tuple it is given and reads filters from the DataLUT half.
    /// </summary>
    class PointDataHandler : BaseDataHandler
    {
        internal PointDataHandler(ProcessHandler processHandler) : base(processHandler)
        {
        }

        /// <summary>
        /// Builds one cycledata row per user cycle from its charge and discharge segments. For each
        /// cycle, the level range of its tasks selects measurement parts and their points are
        /// loaded. The change in q and in the E column is taken from the first point of the first
        /// part to the last point of the last part, along with the sum of the Energy column over
        /// those parts. The Energy sums read whatever GetEnergy placed in DataStorage for these
        /// parts.
        /// </summary>
        private void HandleCapacityData(SelectedDatabase db, Query query, QuerySelection selection, ValueTuple<DataStorage, Configs.DataLUT> data)
        { 
            // Charge-side maps keyed by usercycle: change in q, change in E, and summed Energy. A
            // cycle gets an entry in all three charge maps or in none.
            var qualDict = new Dictionary<int, double>();
            var energyChargeSumDict = new Dictionary<int, double>();
            var energyDischSumDict = new Dictionary<int, double>();
            var energySumsChargeDischargeErSum = new Dictionary<int, double>();

            // Discharge-side maps keyed by usercycle: QdischSumDict holds the drop in q,
            // energyDischSumDict the drop in E, and QChargeSumDict the summed Energy of the
            // discharge parts. They are always filled together.
            var QdischSumDict = new Dictionary<int, double>();
            var QChargeSumDict = new Dictionary<int, double>();

            var con = DatabaseHandler.OpenDB(db.File);
            // max_cycle stays 0 when the measurement has no parts, so empty cycles then get no
            // zero entries.
            int max_cycle = 0;
            var n = DatabaseHandler.RunQuery(con, string.Format("SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={0}", db.MeasurementID));
            if (n != null && n != DBNull.Value)
            {
                max_cycle = Convert.ToInt32(n);
            }

            // Each entry maps a usercycle to its charge task levels. First and Last give the
            // inclusive level range, so an empty level list would make First throw.
            foreach (var kvp in selection.taskDistribution.ChargeTasksPerCycle)
            {
                var cycle = kvp.Key;
                var firstLevel = kvp.Value.First();
                var lastLevel = kvp.Value.Last();

                // Selects the parts of this measurement in this cycle whose level falls in the
                // inclusive range.
                var listIds = $"SELECT measurementpart_id FROM measurementpart WHERE measurement_id = {db.MeasurementID} AND level >= {firstLevel} AND level <= {lastLevel} AND usercycle = {cycle}";

                var measurementpart_ids = new List<int>();
                DatabaseHandler.RunQueryReader(con, listIds, (reader) =>
                {
                    while (reader.Read())
                    {
                        measurementpart_ids.Add(reader.GetInt32(0));
                    }
                });

                // A cycle with no matching parts that lies below the highest recorded cycle is
                // kept with zero totals so that it still gets a row. An empty cycle at or above
                // the highest one gets no entry and therefore no row.
                if (measurementpart_ids.Count == 0)
                {
                    if(cycle < max_cycle)
                    {
                        qualDict.Add(cycle, 0);
                        energyChargeSumDict.Add(cycle, 0);
                        energySumsChargeDischargeErSum.Add(cycle, 0);
                    }
                    continue;
                }

                // Loads the raw t, x, y, z and q points of these parts into DataStorage so the
                // reads below find them.
                GetPoints(db, query, data, measurementpart_ids);

                // Remembers the last point index loaded for the cycle's final part; it is stored
                // under Qc, keyed by cycle number, at the end of the iteration.
                var time_first_point = data.Item1.GetPointIndex(DataColumn.T, measurementpart_ids.Last(), false);
                var Qchargefirst_point = data.Item1.GetPointIndex(DataColumn.Qc, measurementpart_ids.Last(), false);

                // Charged amount is the last q of the last part minus the first q of the first
                // part. For example, q going from 2.0 to 12.5 gives 10.5.
                var qLevelCharge = data.Item1.GetData(DataColumn.Q, measurementpart_ids.First(), false).First();
                var qLevelEnd = data.Item1.GetData(DataColumn.Q, measurementpart_ids.Last(), false).Last() - qLevelCharge;
                qualDict.Add(cycle, qLevelEnd);

                // Same difference for the E column that GetE picks for this DataMeaning.
                var eFirst = data.Item1.GetData(GetE(db.DataMeaning), measurementpart_ids.First(), false).First();
                var eLast = data.Item1.GetData(GetE(db.DataMeaning), measurementpart_ids.Last(), false).Last() - eFirst;

                energyChargeSumDict.Add(cycle, eLast);

                double totalPowerCharge = 0.0;

                // Adds every Energy value of every part in the cycle; this sum is later written as
                // Uc.
                foreach (var item in measurementpart_ids)
                {
                    totalPowerCharge += data.Item1.GetData(DataColumn.Energy, item, false).Sum(x => x);
                }

                energySumsChargeDischargeErSum.Add(cycle, totalPowerCharge);

                data.Item1.AddPointIndex(DataColumn.Qc, cycle, time_first_point, false);
            }

            // Mirrors the charge pass but subtracts first minus last, so a falling q or E gives a
            // positive amount. For example, q going from 12.5 down to 3.0 gives 9.5.
            foreach (var kvp in selection.taskDistribution.DisChargeTasksPerCycle)
            {
                var cycle = kvp.Key;
                var firstLevel = kvp.Value.First();
                var lastLevel = kvp.Value.Last();

                var listIds = $"SELECT measurementpart_id FROM measurementpart WHERE measurement_id = {db.MeasurementID} AND level >= {firstLevel} AND level <= {lastLevel} AND usercycle = {cycle}";

                var measurementpart_ids = new List<int>();
                DatabaseHandler.RunQueryReader(con, listIds, (reader) =>
                {
                    while (reader.Read())
                    {
                        measurementpart_ids.Add(reader.GetInt32(0));
                    }
                });

                // Empty discharge cycles follow the same zero-or-skip rule as empty charge cycles.
                if (measurementpart_ids.Count == 0)
                {
                     if (cycle < max_cycle)
                     { 
                            QdischSumDict.Add(cycle, 0);
                        energyDischSumDict.Add(cycle, 0);
                        QChargeSumDict.Add(cycle, 0);
                    }
                    continue;
                }

                GetPoints(db, query, data, measurementpart_ids);

                var timeLastPoint = data.Item1.GetPointIndex(DataColumn.T, measurementpart_ids.Last(), false);
                var QDischargeLastPoint = data.Item1.GetPointIndex(DataColumn.Qd, measurementpart_ids.Last(), false);

                var qlevelFirst = data.Item1.GetData(DataColumn.Q, measurementpart_ids.First(), false).First();
                var qlevelLast = data.Item1.GetData(DataColumn.Q, measurementpart_ids.Last(), false).Last();
                var qlevelEnd = qlevelFirst - qlevelLast;


                QdischSumDict.Add(cycle, qlevelEnd);

                var eFirst = data.Item1.GetData(GetE(db.DataMeaning), measurementpart_ids.First(), false).First();
                var eLast = data.Item1.GetData(GetE(db.DataMeaning), measurementpart_ids.Last(), false).Last();
                var eEnd = eFirst - eLast;

                energyDischSumDict.Add(cycle, eEnd);

                double totalPowerCharge = 0.0;

                // Summed Energy of the discharge parts, later written as Ud.
                foreach (var item in measurementpart_ids)
                {
                    totalPowerCharge += data.Item1.GetData(DataColumn.Energy, item, false).Sum(x => x);
                }

                QChargeSumDict.Add(cycle, totalPowerCharge);

                // Stores the last point index of the final discharge part under Qd, keyed by
                // cycle.
                data.Item1.AddPointIndex(DataColumn.Qd, cycle, timeLastPoint, false);
            }

            // Only cycles with both a discharge and a charge total get a combined total, the same
            // cycles the write below keeps.
            var QTotalSumDict = new Dictionary<int, double>();
            foreach (var item in QChargeSumDict)
            {
                // Adds the discharge Energy sum to the charge Energy sum; for example, 45 and 38
                // give 83, written as U.
                if (energySumsChargeDischargeErSum.ContainsKey(item.Key))
                    QTotalSumDict.Add(item.Key, (item.Value + energySumsChargeDischargeErSum[item.Key]));
            }

            // Results go to the calculation file, which is separate from the measurement file read
            // through con.
            var groupConn = DatabaseHandler.OpenDB(db.CalcFile);

            var sql = "CREATE TABLE IF NOT EXISTS cycledata(" +
                              "measurement_id INTEGER," +
                              "usercycle INTEGER," +
                              "Uc REAL," +
                              "Ud REAL," +
                              "Qc REAL," +
                              "Qd REAL," +
                              "U REAL," +
                              "Cc REAL," +
                              "Cd REAL," +
                              "Ec REAL," +
                              "Ed REAL," +
                              "PRIMARY KEY (measurement_id, usercycle)" +
                              ");" +
                              "CREATE INDEX IF NOT EXISTS Idx_cycledata_usercycle ON cycledata ( usercycle );" +

                              "CREATE TABLE IF NOT EXISTS batterydata(" +
                              "measurement_id INTEGER," +
                              "activemass REAL," +
                              "density REAL," +
                              "area REAL," +
                              "crate REAL," +
                              "PRIMARY KEY (measurement_id)" +
                              ");";

            // The whole batch (both tables and the index) runs only when cycledata is missing. Its
            // IF NOT EXISTS clauses leave any table that already exists untouched.
            if (!CheckTableExistance(groupConn, "cycledata"))
            {
                using (var cmd = new SQLiteCommand(sql, groupConn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            FillBatteryDataTable(db, false);

            // All rows go in one transaction. Any exception rolls back every row of this call and
            // is only logged, so the caller sees no failure.
            using (var transaction = groupConn.BeginTransaction())
            {
                try
                {
                    int d = 1;

                    // Rows are keyed by the charge cycles. A cycle lacking either its charge or
                    // its discharge totals is skipped. That check also guarantees every map
                    // indexed below holds the cycle, because each side's maps are filled together
                    // and QTotalSumDict holds exactly the cycles present on both sides.
                    foreach (var kvp in selection.taskDistribution.ChargeTasksPerCycle)
                    {
                       var cycle = kvp.Key;

                        if (!energySumsChargeDischargeErSum.ContainsKey(cycle)
                            || !QChargeSumDict.ContainsKey(cycle))
                            continue;

                        // INSERT OR REPLACE on the (measurement_id, usercycle) key overwrites a
                        // row written by an earlier run.
                        using (var cmd = new SQLiteCommand("INSERT OR REPLACE INTO cycledata (measurement_id,usercycle,Uc,Ud,Qc,Qd,U,Cc,Cd,Ec,Ed) VALUES (@mi,@us,@uc,@ud,@qc,@qd,@u,@Cc,@Cd,@Ec,@Ed)", groupConn))
                        {
                            cmd.Parameters.Add("@mi", DbType.Int32).Value = db.MeasurementID;
                            cmd.Parameters.Add("@us", DbType.Int32).Value = cycle;
                            // Uc and Ud carry the summed Energy of the charge and discharge parts,
                            // Qc and Qd the q changes, and U the combined total.
                            cmd.Parameters.Add("@uc", DbType.Double).Value = energySumsChargeDischargeErSum[cycle];
                            cmd.Parameters.Add("@ud", DbType.Double).Value = QChargeSumDict[cycle];

                            cmd.Parameters.Add("@qc", DbType.Double).Value = qualDict[cycle];
                            cmd.Parameters.Add("@qd", DbType.Double).Value = QdischSumDict[cycle];

                            cmd.Parameters.Add("@u", DbType.Double).Value = QTotalSumDict[cycle];

                            // Cc is 2·Uc/Ec²; for example, Uc = 18 and Ec = 3 give 2·18/9 = 4. A
                            // zero Ec stores NULL instead of an infinite or NaN value.
                            if(energyChargeSumDict[cycle] != 0)
                                cmd.Parameters.Add("@Cc", DbType.Double).Value = 2 * energySumsChargeDischargeErSum[cycle] / (energyChargeSumDict[cycle] * energyChargeSumDict[cycle]); 
                            else
                                cmd.Parameters.Add("@Cc", DbType.Double).Value = DBNull.Value;

                            // Cd follows the same rule, using the discharge Energy sum and the
                            // discharge E change.
                            if (energyDischSumDict[cycle] != 0)
                                cmd.Parameters.Add("@Cd", DbType.Double).Value = 2*QChargeSumDict[cycle]/ (energyDischSumDict[cycle] * energyDischSumDict[cycle]);
                            else
                                cmd.Parameters.Add("@Cd", DbType.Double).Value = DBNull.Value;
                            
                            cmd.Parameters.Add("@Ec", DbType.Double).Value = energyChargeSumDict[cycle];
                            cmd.Parameters.Add("@Ed", DbType.Double).Value = energyDischSumDict[cycle];

                            cmd.ExecuteNonQuery();

                            cmd.Parameters.Clear();
                            d++;
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    _logger.Error(ex, "Exception in FillCycleDataTable");
                }
            }
            DatabaseHandler.CloseDB(groupConn);
            DatabaseHandler.CloseDB(con);
        }
        /// <summary>
        /// Chooses the loader from the query axes in this order: X on usercycle, then Y on dQdE,
        /// then, only when the part list is non-empty, the Rs/Cs combination or plain points with
        /// optional analog channels. BigQuery is reset first and set again by any point loader that
        /// decides on the reduced set. The return value ORs together the flags of the loaders
        /// called.
        /// </summary>
        internal override bool GetData(SelectedDatabase db, Query query, QuerySelection selection, ValueTuple<DataStorage, Configs.DataLUT> data)
        {
            bool pointsOverlap = false;
            query.BigQuery = false;

            var ids = GetIDList(db, query, data);

            if (query.X == CyvaLix.Database.Column.UserCycle)
            {
                // HandleCapacityData runs only when CreateCalculatedTable, reached through
                // GetEnergy, did not find the calculated table already up to date. Otherwise the
                // cycledata already in the calc file is read as it is.
                if (GetEnergy(db, data, ids))
                {
                    HandleCapacityData(db, query, selection, data);
                }

                pointsOverlap |= CalcPointPoints(db, query, data);
            }
            else if (query.Y == CyvaLix.Database.Column.DQDE)
            {
                // The returned flag comes from CreateCalculatedTable; GetPoints then loads the raw
                // axes for the same parts.
                pointsOverlap |= GetDeltaQDeltaEPoints(db, data, ids);
                GetPoints(db, query, data, ids);
            }
            else if (ids.Count > 0)
            {
                // Rs/Cs over time replaces the plain point read entirely.
                if (query.X == CyvaLix.Database.Column.Time && query.Y == CyvaLix.Database.Column.Rs && query.Z == CyvaLix.Database.Column.Cs)
                {
                    pointsOverlap |= GetRsCsPoints(db, data, ids);
                }
                else
                {
                    pointsOverlap |= GetPoints(db, query, data, ids);
                    if (query.Z == CyvaLix.Database.Column.Analog)
                    {
                        pointsOverlap |= GetAnPoints(db, query, selection, data, ids);
                    }
                }
            }

            return pointsOverlap;
        }
        
        /// <summary>
        /// Appends power, energy and dQdE for every point of this measurement that is not yet in
        /// the calc file's calculated table, continuing after the highest point_id already stored
        /// for the measurement's part-id range. Returns false without writing when that point_id is
        /// at least db.MaxPoint. Returns true otherwise, including when the insert fails and is
        /// rolled back.
        /// </summary>
        private bool CreateCalculatedTable(SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data)
        {
            //Check the amount of tasks to find out whether OCP tasks were used. 
            var qTasks = $"SELECT v FROM method WHERE k = 'Tasks' AND measurement_id = {db.MeasurementID}";

            // The 'Tasks' entry holds the task count; a missing value leaves 0, and then no OCP
            // lookup takes place.
            var tasks = 0;
            var n = DatabaseHandler.RunQuery(db.File, qTasks);
            if (n != null && n != DBNull.Value)
            {
                tasks = Convert.ToInt32(n);
            }

            var OCPtasks = new List<int>();

            // Task modes are numbered from 1. For each OCP task, the values listed under that
            // number in the LUT's Levels are collected and later compared with each point's
            // measurementpart_id.
            for (int i = 1; i <= tasks; i++)
            {
                var qTask = $"SELECT v FROM method WHERE k = 'Tasks.Mode[{i}]' AND measurement_id = {db.MeasurementID}";

                var mode = DatabaseHandler.RunQuery(db.File, qTask);
                if (mode != null && mode != DBNull.Value)
                {
                    var modeStr = Convert.ToString(mode);
                    if (modeStr == "OCP" && data.Item2.Levels.ContainsKey(i))
                    {
                        OCPtasks.AddRange(data.Item2.Levels[i]);
                    }
                }
            }

            int selectedDataPointID = 0;

            var calcConn = DatabaseHandler.OpenDB(db.CalcFile);
            var con = DatabaseHandler.OpenDB(db.File);

            var recreateTable = true;
            try
            {
                // recreateTable is reassigned by each column check, so the dQdE check decides.
                // When it ends true, the table is dropped and rebuilt below with all five columns,
                // and every point is computed again.
                if (CheckTableExistance(calcConn, "calculated"))
                {
                    var p = DatabaseHandler.RunQuery(calcConn, "SELECT COUNT(*) FROM pragma_table_info('calculated') WHERE name='measurementpart_id'");
                    if (p != null && p != DBNull.Value)
                    {
                        recreateTable = Convert.ToInt32(p) > 0 ? false : true;
                    }

                    var q2 = DatabaseHandler.RunQuery(calcConn, "SELECT COUNT(*) FROM pragma_table_info('calculated') WHERE name='dQdE'");
                    if (q2 != null && q2 != DBNull.Value)
                    {
                        recreateTable = Convert.ToInt32(q2) > 0 ? false : true;
                    }
                    if (recreateTable)
                    {
                        DatabaseHandler.RunNonQuery(calcConn, "DROP TABLE calculated");
                    }

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get max pointID");
            }

            // The calculated table has no measurement_id column, so this measurement's rows are
            // picked by the range between its smallest and largest measurementpart_id. Both bounds
            // stay 0 when it has no parts.
            double minPartID = 0;
            double maxPartID = 0;

            using (var pointIDSQuery = new SQLiteCommand(string.Format($"SELECT MIN(measurementpart_id) FROM measurementpart WHERE measurement_id = {db.MeasurementID}"), con))
            {
                var minParID = pointIDSQuery.ExecuteScalar();
                if (minParID != null && DBNull.Value != minParID)
                {
                    minPartID = Convert.ToDouble(minParID);
                }
            }

            using (var pointIDSQuery = new SQLiteCommand(string.Format($"SELECT MAX(measurementpart_id) FROM measurementpart WHERE measurement_id = {db.MeasurementID}"), con))
            {
                var maxParID = pointIDSQuery.ExecuteScalar();
                if (maxParID != null && DBNull.Value != maxParID)
                {
                    maxPartID = Convert.ToDouble(maxParID);
                }
            }

            if (!CheckTableExistance(calcConn, "calculated"))
            {
                try
                {
                    using (var cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS calculated (point_id INTEGER, measurementpart_id INTEGER, power REAL, energy REAL, dQdE REAL)", calcConn))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // The index serves the per-part lookups that GetEnergy and GetDQDE run against
                    // this table.
                    using (var cmd = new SQLiteCommand("CREATE INDEX Idx_calculated_measurementpart_id ON calculated (measurementpart_id)", calcConn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to create calculated table");
                }
            }
            else
            {
                try
                {
                    // Highest point already computed within this measurement's range; it stays 0
                    // when there is none.
                    var t = DatabaseHandler.RunQuery(calcConn, $"SELECT max(point_id) FROM calculated WHERE measurementpart_id >= {minPartID} AND measurementpart_id <= {maxPartID}");
                    if (t != null && t != DBNull.Value)
                    {
                        selectedDataPointID = Convert.ToInt32(t);
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Failed to get max pointID");
                }

                // Nothing newer than db.MaxPoint is left to compute, so both connections are
                // closed and false keeps GetData from rebuilding cycledata.
                if (db.MaxPoint <= selectedDataPointID)
                {
                    DatabaseHandler.CloseDB(con);
                    DatabaseHandler.CloseDB(calcConn);
                    return false;
                }
            }

            double prevT = 0.0;

            // To continue differences across calls, t, E and q of the last computed point are read
            // back. When selectedDataPointID is 0 or 1 they stay 0, so the first point's time step
            // is its own t.
            if (selectedDataPointID > 1)
            {
                using (var tquery = new SQLiteCommand(string.Format("SELECT t FROM point WHERE point_id={0}", selectedDataPointID), con))
                {
                    var tr = tquery.ExecuteScalar();
                    if (tr != null && DBNull.Value != tr)
                    {
                        prevT = Convert.ToDouble(tr);
                    }
                }
            }

            double prevC = 0.0;
            double prevE = 0.0;

            if (selectedDataPointID > 1)
            {
                using (var tquery = new SQLiteCommand(string.Format("SELECT {0} FROM point WHERE point_id={1}", DataColumnToString(GetE(db.DataMeaning)), selectedDataPointID), con))
                {
                    var tr = tquery.ExecuteScalar();
                    if (tr != null && DBNull.Value != tr)
                    {
                        prevE = Convert.ToDouble(tr);
                    }
                }

                using (var tquery = new SQLiteCommand(string.Format("SELECT q FROM point WHERE point_id={0}", selectedDataPointID), con))
                {
                    var tr = tquery.ExecuteScalar();
                    if (tr != null && DBNull.Value != tr)
                    {
                        prevC = Convert.ToDouble(tr);
                    }
                }

            }

            string q = string.Format("SELECT point_id, t, {0}, {1}, q, measurementpart_id FROM point WHERE point_id > {2} AND measurementpart_id >= {3} AND measurementpart_id <= {4} ORDER BY point_id", DataColumnToString(GetE(db.DataMeaning)), DataColumnToString(GetI(db.DataMeaning)), selectedDataPointID, minPartID, maxPartID);

            // One transaction holds all inserts. On failure they are rolled back, and the method
            // still returns true.
            using (var transaction = calcConn.BeginTransaction())
            {
      
                try
                {
                    DatabaseHandler.RunQueryReader(con, q, (reader) =>
                    {
                        while (reader.Read())
                        {
                            var point_idJSON = reader.GetInt32(0);
                            var tJSON = reader.GetDouble(1);
                            var eJSON = reader.GetDouble(2);
                            var iJSON = reader.GetDouble(3);
                            var cJSON = reader.GetDouble(4);
                            var measureIDJSON = reader.GetInt32(5);

                            var msec = tJSON - prevT;
                            double power = 0;
                            double energy = 0;
                            double dQdE = 0;

                            // Points of OCP parts keep power, energy and dQdE at 0 but still get a
                            // row.
                            if (!OCPtasks.Contains(measureIDJSON))
                            {
                                // For example, E = 3.7 and I = 2.0 with t advancing by 0.5 give
                                // power 7.4 and energy 3.7. Energy is per step, not cumulative.
                                power = eJSON * iJSON;
                                energy = power * msec;
                                // dQdE is the absolute charge step divided by the signed voltage
                                // step, divided by 3600. Example: q going from 10 to 13.6 while E
                                // rises from 3.0 to 3.1 gives 3.6 / 0.1 / 3600 = 0.01. An
                                // unchanged E with a changed q gives infinity and unchanged q and
                                // E gives NaN; both are stored as 0.
                                dQdE = Math.Abs(cJSON - prevC) / (eJSON - prevE) / 3600;
                                if (Double.IsInfinity(dQdE) || Double.IsNaN(dQdE))
                                {
                                    dQdE = 0;
                                }
                            }
                            using (var cmd = new SQLiteCommand("INSERT INTO calculated (point_id,measurementpart_id,power,energy,dQdE) VALUES (@id,@measurementpart_id,@p,@u,@q)", calcConn, transaction))
                            {
                                cmd.Parameters.Add("@id", System.Data.DbType.UInt32).Value = point_idJSON;
                                cmd.Parameters.Add("@measurementpart_id", System.Data.DbType.UInt32).Value = measureIDJSON;
                                cmd.Parameters.Add("@p", System.Data.DbType.Double).Value = power;
                                cmd.Parameters.Add("@u", System.Data.DbType.Double).Value = energy;
                                cmd.Parameters.Add("@q", System.Data.DbType.Double).Value = dQdE;
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }

                            // The previous values advance on every row, OCP rows included, so the
                            // next step is measured from this point.
                            prevT = tJSON;
                            prevE = eJSON;
                            prevC = cJSON;
                        }
                    });
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error in creating calculated table");
                    transaction.Rollback();
                }
            }
            DatabaseHandler.CloseDB(con);
            DatabaseHandler.CloseDB(calcConn);
            return true;
        }

        /// <summary>
        /// Brings the calculated table up to date, then reads into DataStorage the per-part power
        /// and energy rows newer than each part's stored Energy point index. For an active database
        /// every requested part is read from its index; otherwise only parts without cached Energy
        /// are read. Returns CreateCalculatedTable's flag, not whether any rows were read.
        /// </summary>
        private bool GetEnergy(SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            bool res = CreateCalculatedTable(db, data);

            var powerJOSN = new Dictionary<int, List<double>>();
            var energyJSON = new Dictionary<int, List<double>>();

            var cachedIDs = data.Item1.GetListIds(DataColumn.Energy, false);

            var clcIDS = db.Active ? ids : ids.Except(cachedIDs).ToList();
            clcIDS.Reverse();

            var con = DatabaseHandler.OpenDB(db.CalcFile);

            foreach (var id in clcIDS)
            {
                // The stored index bounds the query. If no row follows it, lastPoint keeps that
                // value and the index is rewritten unchanged.
                var last_point_id = data.Item1.GetPointIndex(DataColumn.Energy, id, false);
                int lastPoint = last_point_id;
                var cratesStr = $"SELECT power,energy,point_id FROM calculated WHERE measurementpart_id = {id} AND point_id > {lastPoint} ORDER BY point_id";

                var powers = new List<double>();
                var energies = new List<double>();

                DatabaseHandler.RunQueryReader(con, cratesStr, (creader) =>
                {
                    while (creader.Read())
                    {
                        powers.Add(creader.GetDouble(0));
                        energies.Add(creader.GetDouble(1));
                        lastPoint = creader.GetInt32(2);
                    }
                });

                powerJOSN.Add(id, powers);
                energyJSON.Add(id, energies);
                data.Item1.AddPointIndex(DataColumn.Energy, id, lastPoint, false);
            }
            DatabaseHandler.CloseDB(con);

            // Each part's list, empty or not, is handed over in one call per column.
            data.Item1.AddData(DataColumn.Energy, energyJSON, false, false);
            data.Item1.AddData(DataColumn.Power, powerJOSN, false, false);

            return res;
        }

        /// <summary>
        /// Updates the calculated table and loads its dQdE values into DataStorage, returning
        /// CreateCalculatedTable's flag.
        /// </summary>
        private bool GetDeltaQDeltaEPoints(SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            bool res =CreateCalculatedTable(db, data);

            var dQdEJSON = GetDQDE(db, data, ids);
            data.Item1.AddData(DataColumn.DQDE, dQdEJSON, false,false);

            return res;
        }

        /// <summary>
        /// Uses the same incremental pattern as GetEnergy for the dQdE column, tracked by the DQDE
        /// point index. The index is advanced here, while the values are returned for the caller to
        /// add.
        /// </summary>
        private static Dictionary<int, List<double>> GetDQDE(SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            var dQdEJSON = new Dictionary<int, List<double>>();

            var cachedIDs = data.Item1.GetListIds(DataColumn.DQDE, false);

            var clcIDS = db.Active ? ids : ids.Except(cachedIDs).ToList();
            clcIDS.Reverse();

            var con = DatabaseHandler.OpenDB(db.CalcFile);

            foreach (var id in clcIDS)
            {
                var last_point_id = data.Item1.GetPointIndex(DataColumn.DQDE, id, false);
                int lastPoint = last_point_id;

                var dQdEStrPerId = $"SELECT dQdE,point_id FROM calculated WHERE measurementpart_id = {id} AND point_id > {lastPoint} ORDER BY point_id";

                var dqdes = new List<double>();
                DatabaseHandler.RunQueryReader(con, dQdEStrPerId, (dqreader) =>
                {
                    while (dqreader.Read())
                    {
                        dqdes.Add(dqreader.GetDouble(0));
                        lastPoint = dqreader.GetInt32(1);
                    }
                });

                dQdEJSON.Add(id, dqdes);
                data.Item1.AddPointIndex(DataColumn.DQDE, id, lastPoint, false);
            }
            DatabaseHandler.CloseDB(con);

            return dQdEJSON;
        }

        /// <summary>
        /// ActiveGetPoints reads part by part from stored indexes and is used when the database is
        /// active, or when a single data part is selected outside the combined projections.
        /// Otherwise StaticGetPoints reads all uncached parts in one query.
        /// </summary>
        private bool GetPoints(SelectedDatabase db, Query query, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            var cachedIDs = data.Item1.GetListIds(DataColumn.Y, false);
            if(!db.Active)
                ids.Except(cachedIDs).ToList();

            bool overlappingPoints = false;

            if (db.Active || (query.Dpart != CyvaLix.Database.DataPart.All && query.DropdownProjection != DropDownHandler.DropdownProjection.combineddual && query.DropdownProjection != DropDownHandler.DropdownProjection.combined))
            {
                overlappingPoints |= ActiveGetPoints(query, db, data, ids);
            }
            else
            {
                overlappingPoints |= StaticGetPoints(query, db, data, ids);
            }

            return overlappingPoints;
        }

        /// <summary>
        /// Reads t, x, y, z and q for every uncached part in one ordered query and files the rows
        /// by measurementpart_id. Returns true when at least one part was requested and false when
        /// there was nothing to read.
        /// </summary>
        private bool StaticGetPoints(Query q, SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> fullIDS)
        {
            var where = data.Item2.GetWhereStatement(fullIDS);
            var pointValues = new Dictionary<int, List<double>>();
            var xValues = new Dictionary<int, List<double>>();
            var yValues = new Dictionary<int, List<double>>();
            var zValues = new Dictionary<int, List<double>>();
            var dValues = new Dictionary<int, List<double>>();
            var mipIDS = new Dictionary<int, int>();

            var con = DatabaseHandler.OpenDB(db.File);

            var queryString = "";
            // The whole read uses point_small only when the reduced set is allowed, the query is
            // not an output query, the database is flagged big, more than 1e7 points match, and
            // point_small exists with rows. Each COUNT runs only if the conditions before it hold.
            var isBigQuery = !Properties.Settings.Default.DontUseReducedSet && !q.OutputQuery && db.BigDatabase && DatabaseHandler.RunNumberQuery(con, "SELECT COUNT(*) FROM point WHERE " + where) > 1e7 && DatabaseHandler.CheckTable(con, "point_small") && DatabaseHandler.RunNumberQuery(con, "SELECT COUNT(*) FROM point_small") > 0;
            // Cache membership is checked against the same set, full or reduced, that will be
            // read.
            var cachedIDs = data.Item1.GetListIds(DataColumn.Y, isBigQuery);
            data.Item2.SplitPointIDS(q, fullIDS, isBigQuery);

            var clcIDS = db.Active ? fullIDS : fullIDS.Except(cachedIDs).ToList();

            var clc_where = data.Item2.GetWhereStatement(clcIDS);

            clcIDS.Reverse();

            q.BigQuery = isBigQuery;
            // An empty WHERE means there are no uncached parts, so the method returns before
            // querying.
            if (clc_where == "")
            {
                DatabaseHandler.CloseDB(con);
                return false;
            }
            if (isBigQuery)
            {
                // Joining point_small keeps only the points listed there; in both forms a NULL q
                // is read as 0.
                queryString = "SELECT t, x, y, z, IFNULL(q, 0), point.point_id, measurementpart_id FROM point INNER JOIN point_small ON point_small.point_id = point.point_id WHERE " + clc_where + " ORDER BY point_small.point_id";
            }
            else
            {
                queryString = "SELECT t, x, y, z, IFNULL(q, 0), point_id, measurementpart_id FROM point WHERE " + clc_where + " ORDER BY point_id";
            }

            // Every part gets empty lists and a point index of -1 first, so a part with no rows is
            // still stored and the reader can index by measurementpart_id.
            foreach (var id in clcIDS)
            {
                pointValues.Add(id, new List<double>());
                xValues.Add(id, new List<double>());
                yValues.Add(id, new List<double>());
                zValues.Add(id, new List<double>());
                dValues.Add(id, new List<double>());
                mipIDS.Add(id, -1);
            }

            DatabaseHandler.RunQueryReader(con, queryString, (reader) =>
            {
                while (reader.Read())
                {
                    var measurementpart_id = reader.GetInt32(6);
                    pointValues[measurementpart_id].Add(reader.GetDouble(0));
                    xValues[measurementpart_id].Add(reader.GetDouble(1));
                    yValues[measurementpart_id].Add(reader.GetDouble(2));
                    zValues[measurementpart_id].Add(reader.GetDouble(3));
                    dValues[measurementpart_id].Add(reader.GetDouble(4));
                    // Rows come ordered by point_id, so the last write leaves each part's highest
                    // point_id.
                    mipIDS[measurementpart_id] = reader.GetInt32(5);
                }
            });
            DatabaseHandler.CloseDB(con);

            data.Item1.AddData(DataColumn.T, pointValues, false, isBigQuery);
            data.Item1.AddData(DataColumn.X, xValues, false, isBigQuery);
            data.Item1.AddData(DataColumn.Y, yValues, false, isBigQuery);
            data.Item1.AddData(DataColumn.Z, zValues, false, isBigQuery);
            data.Item1.AddData(DataColumn.Q, dValues, false, isBigQuery);

            // The index is stored for the set that was read, so reduced and full reads of the same
            // part are tracked separately.
            foreach (var item in mipIDS)
            {
                data.Item1.AddPointIndex(DataColumn.T, item.Key, item.Value, isBigQuery);
            }

            return clcIDS.Count > 0;
        }

        /// <summary>
        /// Reads each part separately, starting after the point index stored for it, so repeated
        /// calls on an active database fetch only new points. Returns true when any part yielded at
        /// least one new row; query.BigQuery ends true when any part read the reduced set.
        /// </summary>
        private bool ActiveGetPoints(Query query, SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> pointIDS)
        {
            bool overlappingToPrevious = false;
            int totalCnt = 0;

            var con = DatabaseHandler.OpenDB(db.File);

            var where = data.Item2.GetWhereStatement(pointIDS);

            // A true isBigQuery keeps every part on the full point table: active database,
            // setting, database not flagged big, output query, or a missing or empty point_small.
            // Only when it is false are the parts split and checked one by one.
            var isBigQuery = db.Active || Properties.Settings.Default.DontUseReducedSet || !db.BigDatabase || query.OutputQuery || !DatabaseHandler.CheckTable(con, "point_small") || DatabaseHandler.RunNumberQuery(con, "SELECT COUNT(*) FROM point_small") <= 0;

            if (!isBigQuery)
            {
                data.Item2.SplitPointIDS(con, query, pointIDS);
            }
            var small = "INNER JOIN point_small ON point_small.point_id = point.point_id";

            var anyBig = false;

            var cachedIDsNS = data.Item1.GetListIds(DataColumn.Y, false);
            var cachedIDS = data.Item1.GetListIds(DataColumn.Y, true);

            foreach (var id in pointIDS)
            {
                // small_id tells whether this part reads through point_small; the cache and the
                // point index are looked up in that same set.
                var small_id = !isBigQuery && data.Item2.GetReduced(query, id);
                anyBig |= small_id;

                //is active
                if (!db.Active && ((small_id && cachedIDS.Contains(id)) || cachedIDsNS.Contains(id)))
                    continue;

                // If no newer row exists, lastPoint stays equal to point_id and this part adds
                // nothing to the returned flag.
                int point_id = data.Item1.GetPointIndex(DataColumn.T, id, small_id);
                int lastPoint = point_id;

                var queryString = $"SELECT t, x, y, z, IFNULL(q, 0), point.point_id FROM point {(small_id ? small : "")} WHERE measurementpart_id = {id} AND point.point_id > {lastPoint} ORDER BY point.point_id";

                var pointValue = new Dictionary<int, List<double>>();
                var xValue = new Dictionary<int, List<double>>();
                var yValue = new Dictionary<int, List<double>>();
                var zValue = new Dictionary<int, List<double>>();
                var dValue = new Dictionary<int, List<double>>();

                var t = new List<double>();
                var x = new List<double>();
                var y = new List<double>();
                var z = new List<double>();
                var d = new List<double>();

                DatabaseHandler.RunQueryReader(con, queryString, (reader) =>
                {
                    while (reader.Read())
                    {
                        t.Add(reader.GetDouble(0));
                        x.Add(reader.GetDouble(1));
                        y.Add(reader.GetDouble(2));
                        z.Add(reader.GetDouble(3));
                        d.Add(reader.GetDouble(4));

                        lastPoint = reader.GetInt32(5);
                    }
                });

                totalCnt += x.Count;

                pointValue.Add(id, t);
                xValue.Add(id, x);
                yValue.Add(id, y);
                zValue.Add(id, z);
                dValue.Add(id, d);

                data.Item1.AddPointIndex(DataColumn.T, id, lastPoint, small_id);

                overlappingToPrevious |= lastPoint != point_id; 

                data.Item1.AddData(DataColumn.T, pointValue, false, small_id);
                data.Item1.AddData(DataColumn.X, xValue, false, small_id);
                data.Item1.AddData(DataColumn.Y, yValue, false, small_id);
                data.Item1.AddData(DataColumn.Z, zValue, false, small_id);
                data.Item1.AddData(DataColumn.Q, dValue, false, small_id);
            }
            query.BigQuery = anyBig;
            DatabaseHandler.CloseDB(con);

            return overlappingToPrevious;
        }

        /// <summary>
        /// Loads analog channel values for each selected channel and part, reading incrementally
        /// from each channel's own point index through the analog rows joined to their points.
        /// Returns true when any channel of any part got new rows.
        /// </summary>
        private bool GetAnPoints(SelectedDatabase db, Query query, QuerySelection selection, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            var anIDs = selection.analogChannelSelection;
            var con = DatabaseHandler.OpenDB(db.File);

            var small = "INNER JOIN point_small ON point.point_id = point_small.point_id";
            var anyOverlap = false;

            bool anyBig = false;

            var where = data.Item2.GetWhereStatement(ids);

            // Same meaning as in ActiveGetPoints: true keeps every part on the full point table.
            var isBigQuery = db.Active || Properties.Settings.Default.DontUseReducedSet || !db.BigDatabase || query.OutputQuery || !DatabaseHandler.CheckTable(con, "point_small") || DatabaseHandler.RunNumberQuery(con, "SELECT COUNT(*) FROM point_small") <= 0;

            // Matches the condition GetPoints uses to pick ActiveGetPoints: a single data part
            // outside the combined projections.
            var ArbitrairySelection = query.Dpart != CyvaLix.Database.DataPart.All && (query.DropdownProjection != DropDownHandler.DropdownProjection.combineddual && query.DropdownProjection != DropDownHandler.DropdownProjection.combined);

            // With the reduced set allowed, more than 1e7 matching points send the whole
            // non-arbitrary selection to point_small.
            var splitToBig = !isBigQuery && (DatabaseHandler.RunNumberQuery(con, "SELECT COUNT(*) FROM point WHERE " + data.Item2.GetWhereStatement(ids)) > 1e7);

            // An arbitrary selection is split part by part using the connection, as in
            // ActiveGetPoints; otherwise the split follows splitToBig for all parts.
            if (ArbitrairySelection)
            {
                if (!isBigQuery)
                {
                    data.Item2.SplitPointIDS(con, query, ids);
                }
            }
            else
            {
                data.Item2.SplitPointIDS(query, ids, splitToBig);
            }
            foreach (var analogChannel in anIDs)
            {
                var cachedIDsNS = data.Item1.GetAnalogIds(analogChannel, false);
                var cachedIDS = data.Item1.GetAnalogIds(analogChannel, true);

                int totalCnt = 0;

                foreach (var id in ids)
                {
                    var pointValue = new Dictionary<int, List<double>>();

                    var small_id = !isBigQuery && data.Item2.GetReduced(query, id);

                    // For an arbitrary selection each part's own reduced flag applies; otherwise
                    // every part follows splitToBig.
                    var analog_small_id = (ArbitrairySelection && small_id) || (!ArbitrairySelection && splitToBig);

                    anyBig |= analog_small_id;

                    int point_id = data.Item1.GetAnalogPointIndex(analogChannel, id, analog_small_id);
                    int lastPoint = point_id;

                    // A part already cached in the reduced set is skipped when it would use that
                    // set; a part cached in the full set is skipped unless the measurement is
                    // still running.
                    if (!small_id || !cachedIDS.Contains(id))
                    {
                        if(!db.Active && cachedIDsNS.Contains(id))
                        {
                            continue;
                        }

                        // When point_small is joined, it limits the analog values to points in the
                        // reduced set. The channel filter keeps each query to one channel.
                        var queryString = $"SELECT e, analog.point_id FROM analog INNER JOIN point {(analog_small_id ? small : "")} WHERE measurementpart_id = {id} AND point.point_id > {lastPoint} AND analog.point_id = point.point_id AND analog.channel = {analogChannel} ORDER BY analog.point_id";

                        var enValue = new List<double>();
                        DatabaseHandler.RunQueryReader(con, queryString, (reader) =>
                        {
                            while (reader.Read())
                            {
                                enValue.Add(reader.GetDouble(0));
                                lastPoint = reader.GetInt32(1);
                            }
                        });

                        totalCnt += enValue.Count;

                        pointValue.Add(id, enValue);
                        data.Item1.AddAnalogPointIndex(analogChannel, id, lastPoint, analog_small_id);
                        anyOverlap |= lastPoint != point_id;
                        data.Item1.AddAnalogData(analogChannel, pointValue, false, analog_small_id);
                    }
                }
            }

            DatabaseHandler.CloseDB(con);
            return anyOverlap;
        }

        /// <summary>
        /// Reads every cycledata row of this measurement as one series stored under key 1, with
        /// usercycle as X and the columns GetSQLColumn maps from Y and Z. Returns true when the
        /// last usercycle read differs from the index stored for Y under key 1. A calc file that
        /// cannot be opened is logged and gives false.
        /// </summary>
        private bool CalcPointPoints(SelectedDatabase db, Query query, ValueTuple<DataStorage, Configs.DataLUT> data)
        {
            bool pointsOverlap = false;

            SQLiteConnection con;
            try
            {
                con = DatabaseHandler.OpenDB(db.CalcFile);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in Opening Calc Database");
                return false;
            }

            //only point data
            if (CheckTableExistance(con, "cycledata"))
            {
                // The Y and Z column names depend on the database and the view. When cycledata is
                // missing, nothing is loaded.
                var queryString = string.Format("SELECT usercycle, {0}, {1} FROM cycledata WHERE measurement_id = {2}", GetSQLColumn(query.Y, db, query.View), GetSQLColumn(query.Z, db, query.View), db.MeasurementID);

                var xValues = new Dictionary<int, List<double>>();
                var yValues = new Dictionary<int, List<double>>();
                var zValues = new Dictionary<int, List<double>>();

                var values = new List<double>();
                var values2 = new List<double>();
                var values3 = new List<double>();

                int point_id = data.Item1.GetPointIndex(GetDataColumn(query.Y), 1, false);
                int lastPoint = point_id;

                DatabaseHandler.RunQueryReader(con, queryString, (reader) =>
                {
                    while (reader.Read())
                    {
                        var usercycle = reader.GetInt32(0);
                        values.Add(usercycle);
                        values2.Add(reader.GetDouble(1));
                        values3.Add(reader.GetDouble(2));
                        // The tracked index here is a usercycle, not a point_id.
                        lastPoint = usercycle;
                    }
                });

                pointsOverlap = point_id != lastPoint;

                xValues.Add(1, values);
                yValues.Add(1, values2);
                zValues.Add(1, values3);

                data.Item1.AddData(GetDataColumn(query.X), xValues, true, false);
                data.Item1.AddData(GetDataColumn(query.Y), yValues, true, false);
                data.Item1.AddData(GetDataColumn(query.Z), zValues, true, false);
            }

            DatabaseHandler.CloseDB(con);

            return pointsOverlap;
        }

        /// <summary>
        /// Loads time, Rs and Cs from the impedance rows in pointfra, per uncached part or for all
        /// requested parts when the database is active, in a single query joined through
        /// measurementpart.
        /// </summary>
        private bool GetRsCsPoints(SelectedDatabase db, ValueTuple<DataStorage, Configs.DataLUT> data, List<int> ids)
        {
            bool pointsOverlap = false;

            var pointValues = new Dictionary<int, List<double>>();

            var RsJSON = new Dictionary<int, List<double>>();
            var CsJSON = new Dictionary<int, List<double>>();

            var cachedIDs = data.Item1.GetListIds(DataColumn.RST, false);

            var clcIDS = db.Active ? ids : ids.Except(cachedIDs).ToList();

            int totalCnt = 0;

            var f_where = data.Item2.GetWhereStatement(clcIDS);
            if (f_where.Length > 0)
            {
                // The column is qualified with the part alias because point and measurementpart
                // both carry measurementpart_id. An empty filter adds no AND.
                f_where = "AND " + f_where.Replace("measurementpart_id", "part.measurementpart_id");
            }

            // With no parts left to read, the method returns before querying.
            if (clcIDS.Count == 0)
                return false;

            // Cs is computed in SQL as -1/(z2·f·2π), where 6.2831853071795862 is 2π. For example,
            // z2 = -100 and f = 1000 give about 1.59e-6.
            var queryString = "SELECT p.t,pf.Z1,-1/(pf.z2*pf.f*6.2831853071795862), part.measurementpart_id FROM point AS p\r\n" +
                              "INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id " + f_where + "\r\n" +
                              "INNER JOIN pointfra AS pf ON p.point_id = pf.point_id ORDER BY p.point_id";

            // Every part gets its lists first so that the reader can file each row by its
            // measurementpart_id.
            foreach (var id in clcIDS)
            {
                pointValues.Add(id, new List<double>());
                RsJSON.Add(id, new List<double>());
                CsJSON.Add(id, new List<double>());
            }

            List<double> values = new List<double>();

            DatabaseHandler.RunQueryReader(db.File, queryString, (reader) =>
            {
                while (reader.Read())
                {
                    int measurementpart_id = reader.GetInt32(3);
                    pointValues[measurementpart_id].Add(reader.GetDouble(0));
                    RsJSON[measurementpart_id].Add(reader.GetDouble(1));
                    CsJSON[measurementpart_id].Add(reader.GetDouble(2));
                }
            });

            totalCnt += values.Count;
            data.Item1.AddData(DataColumn.RST, pointValues, true, false);
            data.Item1.AddData(DataColumn.Rs, RsJSON, true, false);
            data.Item1.AddData(DataColumn.Cs, CsJSON, true, false);

            return pointsOverlap;
        }

        /// <summary>
        /// Shared NLog logger named after this class; the loaders use it to log the exceptions they
        /// catch instead of rethrowing them.
        /// </summary>
        internal static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
