/*
 * Derives per-point electrical values and per-cycle sums in a companion calculation database, and
 * builds the SQL and readers that pull plotted points out. CreateCalculatedTable opens or creates
 * the calc file through GetCalcDBConnection, which also attaches it to the main connection. It
 * then has FillCalculatedTable copy new points into the calculated table with power and energy per
 * step, and stores the last point id so later calls only process newer points. FillCycleDataTable
 * sums that energy over each cycle's point ranges into cycledata, while GetChargeParts and
 * GetDischargeParts turn task levels into measurementpart subqueries. The Query methods read X, Y,
 * Z rows into point arrays, and all of them share per-database state in DbConnectionList keyed by
 * dbHash.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Data.SQLite;
using CyvaLix.DataTransform.Interfaces;
using System.Numerics;

namespace CyvaLix
{
 public static partial class Database
    {
        #region "Implementation"

        /// <summary>
        /// For each cycle in ascending key order, inserts a cycledata row, then fills in its energy
        /// sums and its Cc/Cd values with two updates that read the calculated table. Any exception
        /// is logged and stops the remaining cycles. It uses the calc connection, so
        /// GetCalcDBConnection must already have run for this dbHash.
        /// </summary>
        private static void FillCycleDataTable(int dbHash, Dictionary<int, CycleData> cycledata, int measurementId)
        {
            try
            {
                SQLiteConnection conn = DbConnectionList[dbHash]?.DBConnectionCalc;

                int i = 1;
                foreach (KeyValuePair<int, CycleData> kvp in cycledata.OrderBy(k => k.Key))
                {
                    // INSERT OR IGNORE skips a row that would break a table constraint, and result
                    // is then 0. The two updates below still run and recompute the existing row
                    // for this cycle and measurement.
                    using (SQLiteCommand command = new SQLiteCommand("INSERT OR IGNORE INTO cycledata " +
                                                 "(measurement_id,usercycle,Uc,Ud,Qc,Qd,U,Cc,Cd,PointIdC0,PointIdC1,Qc0,Qc1,PointIdD0,PointIdD1,Qd0,Qd1,Ec,Ed) " +
                                                 "VALUES (@mi,@us,@uc,@ud,@qc,@qd,@u,@Cc,@Cd,@PointIdC0,@PointIdC1,@Qc0,@Qc1,@PointIdD0,@PointIdD1,@Qd0,@Qd1,@Ec,@Ed)", conn))
                    {
                        command.Parameters.Add("@mi", System.Data.DbType.Int32).Value = measurementId;
                        command.Parameters.Add("@us", System.Data.DbType.Int32).Value = kvp.Key;
                        // Uc, Ud, Cc and Cd start at zero here and are filled by the two updates
                        // after the insert.
                        command.Parameters.Add("@uc", System.Data.DbType.Double).Value = 0;
                        command.Parameters.Add("@ud", System.Data.DbType.Double).Value = 0;
                        // Charge is end minus start and discharge is start minus end, so Qc0=1,
                        // Qc1=4 gives Qc=3 and Qd0=5, Qd1=2 gives Qd=3; Ec and Ed below follow the
                        // same pattern.
                        command.Parameters.Add("@qc", System.Data.DbType.Double).Value = kvp.Value.Qc1 - kvp.Value.Qc0;
                        command.Parameters.Add("@qd", System.Data.DbType.Double).Value = kvp.Value.Qd0 - kvp.Value.Qd1;
                        command.Parameters.Add("@u", System.Data.DbType.Double).Value = kvp.Value.U;
                        command.Parameters.Add("@Cc", System.Data.DbType.Double).Value = 0;
                        command.Parameters.Add("@Cd", System.Data.DbType.Double).Value = 0;
                        command.Parameters.Add("@Ec", System.Data.DbType.Double).Value = kvp.Value.Ec1 - kvp.Value.Ec0;
                        command.Parameters.Add("@Ed", System.Data.DbType.Double).Value = kvp.Value.Ed0 - kvp.Value.Ed1;
                        // These four point ids bound the charge and discharge ranges that the next
                        // update uses to sum energy from the calculated table.
                        command.Parameters.Add("@PointIdC0", System.Data.DbType.Int32).Value = kvp.Value.Pointid_c0;
                        command.Parameters.Add("@PointIdC1", System.Data.DbType.Int32).Value = kvp.Value.Pointid_c1;
                        command.Parameters.Add("@PointIdD0", System.Data.DbType.Int32).Value = kvp.Value.Pointid_d0;
                        command.Parameters.Add("@PointIdD1", System.Data.DbType.Int32).Value = kvp.Value.Pointid_d1;
                        command.Parameters.Add("@Qc0", System.Data.DbType.Double).Value = kvp.Value.Qc0;
                        command.Parameters.Add("@Qc1", System.Data.DbType.Double).Value = kvp.Value.Qc1;
                        command.Parameters.Add("@Qd0", System.Data.DbType.Double).Value = kvp.Value.Qd0;
                        command.Parameters.Add("@Qd1", System.Data.DbType.Double).Value = kvp.Value.Qd1;

                        int result = command.ExecuteNonQuery();
                        logger.ConditionalDebug("Inserted {0} ({1}-{2})", result, measurementId, kvp.Key);

                        command.Parameters.Clear();

                        // Sums the energy column of calculated between the row's own point id
                        // bounds, inclusive, and IFNULL turns an empty range into 0 instead of
                        // NULL. Example: with PointIdC0=10, PointIdC1=12 and energies 1.0, 2.0 and
                        // 0.5, Uc becomes 3.5. The cycle and measurement ids are formatted into
                        // the text as integers.
                        string sql = String.Format("UPDATE cycledata\r\n" +
                                        "                                        SET Uc=(SELECT IFNULL(SUM(energy),0) FROM calculated WHERE point_id>=PointIdC0 AND point_id<=PointIdC1),\r\n" +
                                            "                                            Ud=(SELECT IFNULL(SUM(energy),0) FROM calculated WHERE point_id>=PointIdD0 AND point_id<=PointIdD1)\r\n" +
                                        "                                        WHERE usercycle={0} AND measurement_id={1}", kvp.Key, measurementId);

                        using (SQLiteCommand sqliteCommand = new SQLiteCommand(sql, conn))
                        {
                            result = sqliteCommand.ExecuteNonQuery();
                            logger.ConditionalDebug("Updated {0} ({1}-{2})", result, measurementId, kvp.Key);
                        }

                        // Runs after the Uc/Ud update because it reads those values back from the
                        // same row: Cc = 2*Uc/(Ec*Ec), so Uc=10 and Ec=2 give 5. In SQLite a
                        // division by zero yields NULL, so a zero Ec or Ed leaves Cc or Cd NULL.
                        sql = String.Format("UPDATE cycledata\r\n" +
                                        "                                    SET Cc=(SELECT 2*Uc/(Ec*Ec) FROM cycledata WHERE usercycle={0} AND measurement_id={1}),\r\n" +
                                            "                                        Cd=(SELECT 2*Ud/(Ed*Ed) FROM cycledata WHERE usercycle={2} AND measurement_id={3})\r\n" +
                                        "                                        WHERE usercycle={4} AND measurement_id={5}", kvp.Key, measurementId, kvp.Key, measurementId, kvp.Key, measurementId);

                        using (SQLiteCommand sqliteCommand = new SQLiteCommand(sql, conn))
                        {
                            result = sqliteCommand.ExecuteNonQuery();
                            logger.ConditionalDebug("Updated {0} ({1}-{2})", result, measurementId, kvp.Key);
                        }
                    }
                    ++i;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in FillCycleDataTable");
            }
        }

        /// <summary>
        /// Brings the calculated table in the calc database up to date with the point table. On
        /// first use it creates the table and fills it from point 0; later calls fill only the
        /// points past the stored LastCalculatedPointID. Nothing happens when the main connection
        /// is missing, and exceptions are logged, not thrown.
        /// </summary>
        private static void CreateCalculatedTable(int dbHash, int measurementId, DataMeaningType dataMeaning)
        {
            logger.ConditionalTrace("> CreateCalculatedTable");

            try
            {
                // Opens connection to measurements database
                SQLiteConnection connMainDB = DbConnectionList[dbHash]?.DBConnection;
                if (connMainDB != null)
                {
                    // Measurement is indexed by measurementId below, so an unknown id first
                    // triggers InitDatabaseInfo for this database.
                    if (!DbConnectionList[dbHash].Measurement.ContainsKey(measurementId))
                    {
                        InitDatabaseInfo(dbHash);
                    }

                    // Opens the connection to the *.calc-database. in case it does not exist, it will be created
                    SQLiteConnection connCalcDB = GetCalcDBConnection(dbHash);


                    String sql = "";

                    // The existence check runs on the calc connection. A calc file that already
                    // holds the table therefore takes the incremental branch.
                    if (!ExistsTable("calculated", connCalcDB)) // No calculated table in *.calc-database, create + fill
                    {

                        sql = "CREATE TABLE IF NOT EXISTS calculated (point_id INTEGER, dt REAL, e REAL, i REAL, power REAL, energy REAL)";
                        using (SQLiteCommand createCalculatedCommand = new SQLiteCommand(sql, connCalcDB))
                        {
                            createCalculatedCommand.ExecuteNonQuery();
                        }

                        // Fill calculated data
                        DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedPointID = FillCalculatedTable(dbHash, connMainDB, connCalcDB, dataMeaning, 0);

                    }
                    else // Calculated exists, check if need update
                    {
                        // Comparing uint with int promotes both to long, so the test holds for any
                        // non-negative stored id. Example: with stored 120 and current 150, the
                        // fill reads points above 120 and stores the new last id.
                        uint currentLastMainPoint = GetLastPointOfMeasurement(dbHash, measurementId);
                        int storedLastCalcPoint = DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedPointID;
                        if (currentLastMainPoint > storedLastCalcPoint) // calculate again
                        {
                            DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedPointID = FillCalculatedTable(dbHash, connMainDB, connCalcDB, dataMeaning, storedLastCalcPoint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateCalculatedTable");
            }
            logger.ConditionalTrace("< CreateCalculatedTable");
        }


        /// <summary>
        /// System.Data.SQLite sends no pragma for "Foreign Keys=True", taking it for the SQLite
        /// library's default; the system's library defaults to off, so every open switches it on.
        /// </summary>
        public static void ForeignKeysOn(object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState == ConnectionState.Open)
                using (var command = new SQLiteCommand("PRAGMA foreign_keys = ON", (SQLiteConnection)sender))
                    command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the calc connection for dbHash, creating it on first use and reopening it when
        /// it is closed. The calc file sits next to the main file with ".idf" replaced by ".calc",
        /// so "run.idf" becomes "run.calc"; Replace changes every occurrence in the path.
        /// </summary>
        private static SQLiteConnection GetCalcDBConnection(int dbHash)
        {
            logger.ConditionalTrace("> GetCalcDBConnection");
            if (DbConnectionList[dbHash].DBConnectionCalc == null)
            {
                SQLiteConnection connMainDB = DbConnectionList[dbHash].DBConnection;

                SQLiteConnectionStringBuilder csbCalcDB = new SQLiteConnectionStringBuilder
                {
                    Version = 3,
                    DataSource = connMainDB.FileName.Replace(".idf", ".calc"),
                    ForeignKeys = true
                };

                DbConnectionList[dbHash].DBConnectionCalc = new SQLiteConnection(csbCalcDB.ConnectionString);
                DbConnectionList[dbHash].DBConnectionCalc.StateChange += ForeignKeysOn;
                DbConnectionList[dbHash].DBConnectionCalc.Open();

                logger.ConditionalDebug("Attach calc db");
                // The attach goes onto the main connection, which lets statements run there reach
                // tables in the calc file, as the OCP update in FillCalculatedTable does with
                // calculated. It happens only when the calc connection is first created.
                string sql = "ATTACH @calcFile AS calcdb";

                using (SQLiteCommand command = new SQLiteCommand(sql, DbConnectionList[dbHash].DBConnection))
                {
                    command.Parameters.AddWithValue("@calcFile", DbConnectionList[dbHash].DBConnectionCalc.FileName);
                    command.ExecuteNonQuery();
                }

            }
            else
            {
                // A connection that is open, or in any state other than Closed, is returned as it
                // is.
                if (DbConnectionList[dbHash].DBConnectionCalc.State == ConnectionState.Closed)
                {
                    DbConnectionList[dbHash].DBConnectionCalc.Open();
                }

                logger.ConditionalDebug("DBConnectionCalc.State = {0}", DbConnectionList[dbHash].DBConnectionCalc.State.ToString());
            }

            logger.ConditionalTrace("< GetCalcDBConnection");
            return DbConnectionList[dbHash].DBConnectionCalc;
        }

        /// <summary>
        /// Reads every point with an id above startPointId from the main database in ascending
        /// order and inserts one calculated row per point, all inside one transaction on the calc
        /// connection. Returns the last point id read, or 0 when no point was read.
        /// </summary>
        private static int FillCalculatedTable(int dbHash, SQLiteConnection connMainDB, SQLiteConnection connCalcDB, DataMeaningType dataMeaning, int startPointId)
        {
            logger.ConditionalTrace("> FillCalculatedTable start at pointid {0}", startPointId);

            int id = 0;

            string sql = "";

            // GetE and GetI give the column expressions for potential and current that match this
            // data meaning.
            string eString = GetE(dataMeaning);
            string iString = GetI(dataMeaning);
            // Removes the "p." prefix, a bit of a hack, but this way we don't have to set different fieldinfo for meas and mpart.
            eString = eString.Replace("p.", "");
            // Replace drops every "p." in the expression, not only a leading one.
            iString = iString.Replace("p.", "");
            // Holds the time of the previous point; each row's dt is measured from it.
            double time0 = 0.0;

            // Get the time for the first point, or just set it to zero when reading from the beginning.
            if (startPointId > 1)
            {
                // When resuming, the time of the last calculated point becomes the base, so the
                // first new point's dt continues from it rather than from zero. A missing or NULL
                // t leaves the base at 0, and so does a start id of 1 or less.
                sql = string.Format("SELECT t FROM point WHERE point_id={0}", startPointId);
                using (SQLiteCommand command = new SQLiteCommand(sql, connMainDB))
                {
                    var t = command.ExecuteScalar();
                    if (t != null && DBNull.Value != t)
                    {
                        time0 = Convert.ToDouble(t);
                    }

                }
            }

            // get the new points
            sql = string.Format("SELECT point_id, t, {0}, {1} FROM point WHERE point_id>{2} ORDER BY point_id asc", eString, iString, startPointId);

            // use a transaction to insert the calculated points
            using (SQLiteTransaction transaction = connCalcDB.BeginTransaction())
            {
                // The reader runs on the main connection while the inserts go through the calc
                // connection's transaction, so the two connections are used side by side.
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(sql, connMainDB))
                {
                    using (SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        while (sqliteDataReader.Read())
                        {
                            id = sqliteDataReader.GetInt32(0); // Point ID
                            double t = sqliteDataReader.GetDouble(1); // time
                            double e = sqliteDataReader.GetDouble(2); // potential
                            double i = sqliteDataReader.GetDouble(3); // current

                            // Power is e*i, and energy is power times the time step since the
                            // previous point. Example from the start: points at t=0.5 and t=1.5
                            // with e=2 and i=3 give p=6, dt of 0.5 and 1.0, and energy of 3 and 6.
                            double p = e * i; // power..
                            double dt = t - time0;
                            double energy = p * dt; // energy
                            time0 = t;

                            // A new command is built for each row. Commit below runs only after
                            // the whole reader has been consumed; an exception before it leaves
                            // the transaction uncommitted when it is disposed, so none of this
                            // batch's rows are kept.
                            using (SQLiteCommand command = new SQLiteCommand("INSERT INTO calculated (point_id,dt,e,i,power,energy) VALUES (@id,@dt,@e,@i,@p,@u)", connCalcDB, transaction))
                            {
                                command.Parameters.Add("@id", DbType.UInt32).Value = id;
                                command.Parameters.Add("@dt", DbType.Double).Value = dt;
                                command.Parameters.Add("@e", DbType.Double).Value = e;
                                command.Parameters.Add("@i", DbType.Double).Value = i;
                                command.Parameters.Add("@p", DbType.Double).Value = p;
                                command.Parameters.Add("@u", DbType.Double).Value = energy;

                                command.ExecuteNonQuery();

                                command.Parameters.Clear();
                            }

                        }

                        transaction.Commit();
                    }
                }
            }

            //update levels with task type "OCP" don't count in charge / discharge calculation.
            List<int> ocpLevelList = DbConnectionList[dbHash].CycliScanTasks.Where((c) => c.Value.Mode.Equals("OCP")).Select(c => c.Key).ToList<int>();

            if (ocpLevelList.Count > 0)
            {
                string levelString = string.Join(",", ocpLevelList);
                // Limits the reset to points after startPointId, so rows from earlier fills are
                // not touched again. The statement runs on the main connection and reaches the
                // calculated table through the attached calc file. Example: OCP levels 3 and 7
                // give "level IN (3,7)".
                sql = string.Format( "UPDATE calculated\r\n" +
                              "SET power=0, energy=0 WHERE point_id IN \r\n" +
                                "(SELECT point_id FROM point WHERE measurementpart_id IN \r\n" +
                                    "    (SELECT measurementpart_id FROM measurementpart WHERE level IN ({0}))\r\n" +
                                    "    AND point_id > {1})", levelString, startPointId);

                using (SQLiteCommand command = new SQLiteCommand(sql, connMainDB))
                {
                    int result = command.ExecuteNonQuery();
                    logger.ConditionalDebug("Updated {0} OCP points", result);
                }

            }


            logger.ConditionalTrace("< FillCalculatedTable finished at pointid {0}",id);
            return id;
        }

        /// <summary>
        /// Builds the text of a subquery that selects the measurementpart ids of charge steps, for
        /// use inside another query. Charge tasks are keys whose Action starts with "CH" and
        /// discharge tasks those starting with "DCH". Each charge level is paired with the first
        /// larger discharge key in list order, or with 0 when there is none. dCycle picks the mode:
        /// 0 or more selects that usercycle, -1 all charge levels, -2 the trailing parts, -3 the
        /// highest usercycle. Returns "" when either task list is empty or dCycle is below -3.
        /// </summary>
        private static string GetChargeParts(int dbHash, int dCycle)
        {
            logger.ConditionalTrace("> GetChargeParts {0}", dCycle);

            string PointIdsC = "";

            List<int> charge = DbConnectionList[dbHash].CycliScanTasks.Where((c) => c.Value.Action.StartsWith("CH")).Select(c => c.Key).ToList<int>();
            List<int> discharge = DbConnectionList[dbHash].CycliScanTasks.Where((c) => c.Value.Action.StartsWith("DCH")).Select(c => c.Key).ToList<int>();

            if (charge.Count > 0 && discharge.Count > 0)
            {

                // Example: charge levels 2 and 6 with discharge levels 4 and 8 give the pairs
                // (2,4) and (6,8); a charge level 9 with no larger discharge gives (9,0).
                List<Tuple<int, int>> firstLastTasks = new List<Tuple<int, int>>();
                foreach (int value in charge)
                {
                    int firstTask = value;
                    int lastTask = 0;
                    for (int i = 0; i < discharge.Count; i++)
                    {
                        if (discharge[i] > firstTask)
                        {
                            lastTask = discharge[i];
                            break;
                        }
                    }
                    logger.ConditionalDebug("firstTask={0} lastTask={1}", firstTask, lastTask);

                    firstLastTasks.Add(new Tuple<int, int>(firstTask, lastTask));
                }


                // A pair with an end becomes a half-open level range, a pair without one becomes
                // an open-ended range, and the terms are joined with OR. The example above gives
                // "(level>=2 AND level<4) OR (level>=6 AND level<8)".
                if (dCycle >= 0 || dCycle == -3)
                {
                    PointIdsC = "SELECT measurementpart_id FROM measurementpart WHERE (";
                    foreach (Tuple<int, int> firstLast in firstLastTasks)
                    {
                        if (firstLast.Item2 > firstLast.Item1) // interval
                        {
                            PointIdsC += string.Format("(level>={0} AND level<{1}) OR ", firstLast.Item1, firstLast.Item2);
                        }
                        else // no trailing discharge task
                        {
                            PointIdsC += string.Format("(level>={0}) OR ", firstLast.Item1);
                        }
                    }
                    // Cuts the "OR " after the last term, which leaves one space before the
                    // closing parenthesis.
                    PointIdsC = PointIdsC.Substring(0, PointIdsC.Length - 3);
                    PointIdsC += ")";

                    // The latest cycle is MAX(usercycle) of measurementpart. If that query fails,
                    // no cycle filter is added and every cycle matches.
                    if (dCycle == -3) // latest cycle
                    {
                        uint maxUsercycle = 0;
                        bool ok = ExecuteScalar(dbHash, "SELECT MAX(usercycle) FROM measurementpart", ref maxUsercycle);
                        if (ok)
                        {
                            PointIdsC += string.Format(" AND usercycle={0}", maxUsercycle);
                        }
                        else
                        {
                            logger.ConditionalDebug("Failed to get last usercycle");
                        }
                    }
                    else if (dCycle >= 0) // specific cycle.
                    {
                        PointIdsC += string.Format(" AND usercycle={0}", dCycle);
                    }
                }
                else if (dCycle == -1) // sum of all
                {
                    string charge_levels = string.Join(",", charge);
                    // Only the charge levels themselves match here, with no range up to the next
                    // discharge. Example: "level IN (2,6)".
                    PointIdsC = "SELECT measurementpart_id FROM measurementpart WHERE level IN (" + charge_levels + ")";
                }
                else if (dCycle == -2) // last (unfinished)
                {

                    // A pair without a later discharge means that charge is still running, so only
                    // the highest level in measurementpart is taken, or 0 if that lookup fails. A
                    // pair with a gap larger than one matches only the levels strictly between its
                    // ends, and a gap of exactly one matches the charge level alone. Example:
                    // (2,4) gives "(level>2 AND level<4)" and (2,3) gives "level=2".
                    PointIdsC = "SELECT measurementpart_id FROM measurementpart WHERE (";
                    foreach (Tuple<int, int> firstLast in firstLastTasks)
                    {
                        if (firstLast.Item2 < firstLast.Item1) // no trailing discharge task, last one is in progress
                        {
                            uint maxLevel = 0;
                            bool ok = ExecuteScalar(dbHash, "SELECT MAX(level) FROM measurementpart", ref maxLevel);
                            if (!ok)
                            {
                                logger.ConditionalDebug("Failed to get last level");
                            }
                            PointIdsC += string.Format("level={0} OR ", maxLevel);
                        }
                        else if (firstLast.Item2 - firstLast.Item1 > 1) // interval
                        {
                            PointIdsC += string.Format("(level>{0} AND level<{1}) OR ", firstLast.Item1, firstLast.Item2);
                        }
                        else if (firstLast.Item2 - firstLast.Item1 == 1) // interval
                        {
                            PointIdsC += string.Format("level={0} OR ", firstLast.Item1);
                        }
                    }
                    PointIdsC = PointIdsC.Substring(0, PointIdsC.Length - 3);
                    PointIdsC += ")";
                }
            }
            else
            {
                logger.ConditionalDebug("There are no charge and or discharge tasks ({0},{1})", charge.Count, discharge.Count);
            }

            logger.ConditionalTrace("< GetChargeParts {0}", PointIdsC);
            return PointIdsC;
        }

        /// <summary>
        /// Mirrors GetChargeParts with the roles swapped: each discharge level, whose Action starts
        /// with "DCH", is paired with the first larger charge key, and the same dCycle modes build
        /// the subquery. Mode -2 differs: a pair with an end matches every level below that end,
        /// with no lower bound.
        /// </summary>
        private static string GetDischargeParts(int dbHash, int dCycle)
        {
            logger.ConditionalTrace("> GetDischargeParts {0}", dCycle);
            string PointIdsD = "";

            List<int> charge = DbConnectionList[dbHash].CycliScanTasks.Where((c) => c.Value.Action.StartsWith("CH")).Select(c => c.Key).ToList<int>();
            List<int> discharge = DbConnectionList[dbHash].CycliScanTasks.Where((c) => c.Value.Action.StartsWith("DCH")).Select(c => c.Key).ToList<int>();

            if (charge.Count > 0 && discharge.Count > 0)
            {
                List<Tuple<int, int>> firstLastTasks = new List<Tuple<int, int>>();

                foreach (int value in discharge)
                {
                    int firstTask = value;
                    int lastTask = 0;
                    for (int i = 0; i < charge.Count; i++)
                    {
                        if (charge[i] > firstTask)
                        {
                            lastTask = charge[i];
                            break;
                        }
                    }
                    logger.ConditionalDebug("firstTask={0} lastTask={1}", firstTask, lastTask);
                    firstLastTasks.Add(new Tuple<int, int>(firstTask, lastTask));
                }

                if (dCycle >= 0 || dCycle == -3)
                {
                    PointIdsD = "SELECT measurementpart_id FROM measurementpart WHERE (";
                    // Example: discharge levels 4 and 8 with charge levels 2 and 6 give the pairs
                    // (4,6) and (8,0), so the text is "(level>=4 AND level<6) OR (level>=8)".
                    foreach (Tuple<int, int> firstLast in firstLastTasks)
                    {
                        if (firstLast.Item2 > firstLast.Item1) // interval
                        {
                            PointIdsD += string.Format("(level>={0} AND level<{1}) OR ", firstLast.Item1, firstLast.Item2);
                        }
                        else // no trailing charge task, last one is in progress
                        {
                            PointIdsD += string.Format("(level>={0}) OR ", firstLast.Item1); 
                        }
                    }
                    PointIdsD = PointIdsD.Substring(0, PointIdsD.Length - 3);
                    PointIdsD += ")";

                    // As on the charge side, a failed MAX(usercycle) lookup only logs and adds no
                    // cycle filter.
                    if (dCycle == -3) // latest cycle
                    {
                        uint maxUsercycle = 0;
                        bool ok = ExecuteScalar(dbHash, "SELECT MAX(usercycle) FROM measurementpart", ref maxUsercycle);
                        if (ok)
                        {
                            PointIdsD += string.Format(" AND usercycle={0}", maxUsercycle);
                        }
                        else
                        {
                            logger.ConditionalDebug("Failed to get last usercycle");
                        }
                    }
                    else if (dCycle >= 0) // specific cycle.
                    {
                        PointIdsD += string.Format(" AND usercycle={0}", dCycle);
                    }


                }
                else if (dCycle == -1) // sum of all
                {
                    string discharge_levels = string.Join(",", discharge);
                    // Example: discharge levels 4 and 8 give "level IN (4,8)".
                    PointIdsD = "SELECT measurementpart_id FROM measurementpart WHERE level IN (" + discharge_levels + ")";
                }
                else if (dCycle == -2) // last
                {
                    PointIdsD = "SELECT measurementpart_id FROM measurementpart WHERE (";
                    foreach (Tuple<int, int> firstLast in firstLastTasks)
                    {
                        if (firstLast.Item2 > firstLast.Item1) // interval
                        {
                            // Example: the pair (4,6) adds "level<6 OR ", so every level below 6
                            // matches.
                            PointIdsD += string.Format("level<{0} OR ", firstLast.Item2); 
                        }
                        else // no trailing charge task, last one is in progress
                        {
                            // A failed lookup only logs, and level=0 is still appended.
                            uint maxLevel = 0;
                            bool ok = ExecuteScalar(dbHash, "SELECT MAX(level) FROM measurementpart", ref maxLevel);
                            if (!ok)
                            {
                                logger.ConditionalDebug("Failed to get last level");
                            }
                            PointIdsD += string.Format("level={0} OR ", maxLevel);
                        }
                    }
                    PointIdsD = PointIdsD.Substring(0, PointIdsD.Length - 3);
                    PointIdsD += ")";
                }
            }
            else
            {
                logger.ConditionalDebug("There are no charge and or discharge tasks ({0},{1})", charge.Count, discharge.Count);
            }
            logger.ConditionalTrace("< GetDischargeParts {0}", PointIdsD);
            return PointIdsD;
        }



        /// <summary>
        /// Returns true when any of the three columns belongs to the given table according to
        /// ColumnInfo.GetTable. An exception from that lookup is logged and gives false.
        /// </summary>
        private static bool RequiresTable(string table, Column x, Column y, Column z)
        {
            bool bRes = false;
            try
            {
                bRes = (ColumnInfo.GetTable(x) == table) || (ColumnInfo.GetTable(y)  == table) || (ColumnInfo.GetTable(z)  == table);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "RequiresTable exception");
            }
            return bRes;
        }

        /// <summary>
        /// Starts from the field name that ColumnInfo gives for the column. Analog and charge
        /// columns are wrapped in IFNULL so a missing value reads as 0. Potential and current
        /// columns are replaced by the GetE, GetI or GetI2 expression for the data meaning, and any
        /// other column keeps its plain field.
        /// </summary>
        private static string GetColumnName(Column code, DataMeaningType dataMeaning)
        {
            string ret = ColumnInfo.GetField(code);

            switch (code)
            {
                case Column.Analog1:
                case Column.Analog2:
                case Column.Charge:
                    ret = "IFNULL(" + ret + ",0)";
                    break;
                case Column.Potential:
                case Column.Ewe:
                    ret = GetE(dataMeaning);
                    break;
                case Column.Current:
                    ret = GetI(dataMeaning);
                    break;
                case Column.Current2:
                    ret = GetI2(dataMeaning);
                    break;
            }

            return  ret;
        }


        /// <summary>
        /// Runs the query and copies rows into the caller's pointlist, up to arraySize rows, with
        /// length reporting how many were filled. A NULL in column 1 ends the read and gives false,
        /// while NULLs in columns 0, 2 and 3 become 0. An empty sql or a missing connection returns
        /// true with length 0. An exception is logged as fatal and returns false, with length
        /// holding the rows copied so far.
        /// </summary>
        private static bool QueryXYZ_(int DbHash, string sql, GarteniaPointId[] pointlist, int arraySize, out int length)
        {
            logger.ConditionalTrace("> QueryXYZ_");
            logger.ConditionalDebug(sql);

            bool bRes = true;
            length = 0;

            if (sql.Length > 0)
            {
                try
                {
                    SQLiteConnection conn = GetConnection(DbHash);
                    if (conn != null)
                    {
                        using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                        {
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                // Read runs before the length check, so once the array is full one
                                // more row is read and dropped.
                                while ((reader.Read()) && (length < arraySize))
                                {
                                    // This check comes before any field of the row is written, so
                                    // the row with a NULL X is neither stored nor counted in
                                    // length.
                                    if (reader.IsDBNull(1))
                                    {
                                        bRes = false;
                                        break;
                                    }

                                    // Comparision with DBNull always returns false, IsDBNull(i) does.

                                    pointlist[length].ID = (reader.IsDBNull(0)) ? 0 : reader.GetDouble(0);
                                    pointlist[length].X = (reader.IsDBNull(1)) ? 0 : reader.GetDouble(1);
                                    pointlist[length].Y = (reader.IsDBNull(2)) ? 0 : reader.GetDouble(2);
                                    pointlist[length].Z = (reader.IsDBNull(3)) ? 0 : reader.GetDouble(3);

                                    length++;
                                }

                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    bRes = false;
                    logger.Fatal(ex, "Exception in QueryXYZ_");
                }
            }

            logger.ConditionalTrace("< QueryXYZ_ {0} {1}", bRes.ToString(), length);
            return bRes;
        }

        /// <summary>
        /// Fills the caller's arrays in place. X, Y and Z from columns 0 to 2 pass through
        /// ApplyTransforms, and the integer point id from column 3 goes into the parallel id array
        /// at the same index. The loop is not bounded by length, so more rows than the arrays hold
        /// throw; the exception is caught, logged as fatal and returns false, with recordcount at
        /// the rows already stored.
        /// </summary>
        private static bool QueryXYZI(int DbHash, string sql, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), In, Out]GarteniaPoint[] unmanagedArray, int length, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In, Out]int[] unmanagedArrayPointIDs, out int recordcount, IDataTransformList transformList = null, Column[] columns = null)
        {
            logger.ConditionalTrace("> QueryXYZI");

            logger.ConditionalDebug(sql);
            bool bRes = false;
            recordcount = 0;

            try
            {
                SQLiteConnection conn = GetConnection(DbHash);
                // A null connection returns false with nothing read.
                if (conn != null)
                {

                    using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                unmanagedArray[recordcount].X = reader.GetDouble(0);
                                unmanagedArray[recordcount].Y = reader.GetDouble(1);
                                unmanagedArray[recordcount].Z = reader.GetDouble(2);

                                // The value returned by ApplyTransforms is stored back into the
                                // array, as QueryXYZINew also stores the returned point.
                                unmanagedArray[recordcount] = ApplyTransforms(unmanagedArray[recordcount], transformList, columns);

                                unmanagedArrayPointIDs[recordcount] = reader.GetInt32(3);

                                recordcount= recordcount + 1;
                            }
                            bRes = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "Exception in QueryXYZI");
            }

            logger.ConditionalTrace("< QueryXYZI {0}", bRes.ToString());
            return bRes;
        }

        /// <summary>
        /// Reads like QueryXYZI but collects the rows into lists, so no array size is needed and
        /// the out arrays match the rows read. The arrays start empty and stay empty when the
        /// connection is missing or an exception occurs, because copying from the lists is the last
        /// step of the try; recordcount may still count rows read before an exception. Returns true
        /// only when the reader ran to the end.
        /// </summary>
        private static bool QueryXYZINew(int DbHash, string sql,  out GarteniaPoint[] unmanagedArray,  out int[] unmanagedArrayPointIDs, out int recordcount, IDataTransformList transformList = null, Column[] columns = null)
        {
            logger.ConditionalTrace("> QueryXYZI");

            logger.ConditionalDebug(sql);
            bool bRes = false;
            recordcount = 0;
            unmanagedArray = new GarteniaPoint[0];
            unmanagedArrayPointIDs = new int[0];

            List<GarteniaPoint> list = new List<GarteniaPoint>();
            List<int> pointids = new List<int>();

            try
            {
                SQLiteConnection conn = GetConnection(DbHash);
                if (conn != null)
                {

                    using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                GarteniaPoint p = new GarteniaPoint();
                                p.X = reader.GetDouble(0);
                                p.Y = reader.GetDouble(1);
                                p.Z = reader.GetDouble(2);

                                // Only the transformed point is kept; the raw values read from the
                                // row are not stored.
                                list.Add(ApplyTransforms(p, transformList, columns));

                                pointids.Add(reader.GetInt32(3));

                                recordcount = recordcount + 1;
                            }
                            bRes = true;
                        }
                    }
                }
                unmanagedArray = list.ToArray();
                unmanagedArrayPointIDs = pointids.ToArray();
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "Exception in QueryXYZI");
            }

            logger.ConditionalTrace("< QueryXYZI {0}", bRes.ToString());
            return bRes;
        }
        #endregion
    }
}
