/*
 * Builds SQLite SELECT text for reading a measurement's points, and maintains the derived
 * cycledata and batterydata summary tables in the calculation database. QueryBuilder picks joins
 * from the tables the requested x, y and z columns need, then narrows rows by a DataPart and the
 * dSelect/dCycle codes. Some of those tables are created or refreshed on demand before the text is
 * built. CreateCycledataTable works incrementally: CalculateCycleData fills only the user cycles
 * after the one stored as LastCalculatedUserCycle, and that value is kept per measurement in the
 * shared DbConnectionList entry for the dBHash. The remaining methods are scalar helpers for
 * maxima, used channels and fit sizes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using NLog;

namespace CyvaLix
{
    public static partial class Database
    {
        /// <summary>
        /// Returns the query text and does not run it. dSelect and dCycle act differently by
        /// branch: they can be a point count, a point id, a level, an analysis id, or a user cycle
        /// where negative values select "last" or "one per part" modes.
        /// </summary>
        private static string QueryBuilder(int dBHash, int measurementId, int channelno, Column x, Column y, Column z,
            DataPart dPart, int dSelect, int dCycle, bool pointid, out string xyz, bool reducedset = false)
        {
            var dataMeaning = GetDataMeaning(dBHash, measurementId);
            var version = GetDatabaseVersion(dBHash);

            // Callers always get a value in xyz; it is replaced only when all three columns are
            // Default and GetDefaultColumns fills it.
            xyz = "  "; // column titles for the output, the original column name is used if not otherwise overridden
            if (x == Column.Default && y == Column.Default && z == Column.Default)
                GetDefaultColumns(dBHash, measurementId, ref x, ref y, ref z, ref xyz); //set the defaults
            // Names are resolved after the defaults step, so a Default column has already been
            // replaced by a concrete one here.
            var xfield = GetColumnName(x, dataMeaning);
            var yfield = GetColumnName(y, dataMeaning);
            var zfield = GetColumnName(z, dataMeaning);

            // When requested, point_id sits right after the three value columns, which shifts
            // every later column by one.
            var point_id = pointid ? ",p.point_id" : "";
            // The part columns are always emitted in this order; a literal 1 stands in for a
            // missing mux or wex column, so the column count and positions stay the same on either
            // schema.
            var parts = ", part.cycle, part.level, part.usercycle, part.sequenceindex, part.sequencedepth ";
            parts += CheckMuxChannel(dBHash, measurementId) ? ", part.muxchannel" : ", 1";
            parts += CheckWexChannel(dBHash, measurementId) ? ", part.wexchannel" : ", 1";
            // Each flag tells whether any of x, y or z needs that table; the flags decide the
            // joins and the branch taken below.
            var pointfra = RequiresTable("pointfra", x, y, z);
            var analog = RequiresTable("analog", x, y, z);
            var expstatus = RequiresTable("point_expanded_status", x, y, z);
            var calc = RequiresTable("calculated", x, y, z); // this table contains current,energy
            var cdt = RequiresTable("cycledata", x, y, z); // this contains aggregated data on cycles
            var pdt = RequiresTable("pointdata", x, y, z);
            var harm = RequiresTable("harmonics", x, y, z);
            var fitdata = RequiresTable("analysis_FitData", x, y, z);
            var analysisdata = RequiresTable("analysis_data", x, y, z);

            // The calculated table is built before cycledata because CalculateCycleData sums
            // calc.energy per cycle and needs it to exist.
            if (calc)
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
            if (cdt)
            {
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
                CreateCycledataTable(dBHash, measurementId, dataMeaning);
            }

            if (harm)
                CreateHarmonicsTable(dBHash, measurementId);

            // When any column needs the expanded status, that table replaces point as the p
            // source; every later join still uses the p alias.
            var pointtable = expstatus ? "point_expanded_status" : "point";
            // For a reduced set, only points that also have a point_small row are kept.
            var smalljoin = reducedset ? "INNER JOIN point_small ON point_small.point_id = p.point_id" : "";
            // The channel filter is applied only for database version 7 or later and a positive
            // channel; for example, channelno 2 on version 6 adds no filter.
            var mux = channelno > 0 && version >= 7 ? $"AND part.wexchannel={channelno}" : string.Empty;
            // pf.point_id is appended after the part columns, so it is last in the select list.
            var pf = pointfra ? ", pf.point_id " : "";
            var querystart =
                $@"SELECT {xfield},{yfield},{zfield}{point_id}{parts}{pf} FROM {pointtable} AS p
INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id AND part.measurement_id={measurementId} {mux}
{smalljoin}";
            if (pointfra)
                querystart += " INNER JOIN pointfra AS pf ON p.point_id = pf.point_id";


            // batterydata is joined on the measurement id, which gives one row per measurement, so
            // each point keeps a single match there.
            if (calc)
            {
                querystart += " INNER JOIN batterydata AS bd ON part.measurement_id = bd.measurement_id";
                querystart += " INNER JOIN calculated AS calc ON p.point_id = calc.point_id";
            }

            // For OSC only the single point dSelect is read; any other part joins every harmonics
            // row of the selected points.
            if (harm) // xfield, yfield, zfield MUST refer to h.frequency h.zreal and -h.zim
            {
                //this query works on the raw (interpolated) harmonics data
                if (dPart == DataPart.OSC)
                    querystart += $" INNER JOIN harmonics AS har ON p.point_id = har.point_id WHERE p.point_id={dSelect}";
                else
                    querystart += " INNER JOIN harmonics AS har ON p.point_id = har.point_id";
            }

            // Pivots the analog rows into two columns, An1 from channel 1 and An2 from channel 2;
            // LEFT JOIN keeps points that lack either channel, with NULL in its place.
            if (analog)
                // ch1, ch2 and possibly ch3 is saved in the analog table
                querystart +=
                    @" LEFT JOIN --only ch1
                            (SELECT point_id, e AS An1 FROM analog WHERE channel = 1) AS c1
                          ON c1.point_id = p.point_id
                          LEFT JOIN --only ch2
                            (SELECT point_id, e AS An2 FROM analog WHERE channel = 2) AS c2
                          ON c1.point_id = c2.point_id ";

            //xfield, yfield, zfield MUST refer to cdt.usercycle cdt.Ucyc cdt.Ccyc
            if (cdt)
            {
                // The cycledata branch groups by user cycle, so it returns one row per cycle
                // instead of per point. With DataPart.Cycle the row is pinned to cycle dCycle.
                querystart += " INNER JOIN batterydata AS bd ON part.measurement_id = bd.measurement_id";
                if (dPart == DataPart.Cycle)
                    querystart +=
                        $" INNER JOIN cycledata AS cd ON cd.usercycle = {dCycle} GROUP BY cd.usercycle";
                else
                    querystart +=
                        " INNER JOIN cycledata AS cd ON cd.usercycle = part.usercycle AND cd.usercycle > 0 GROUP BY cd.usercycle"; // usercycle = 0 removed, forming is unusable
            }
            else if (pdt)
            {
                // dCycle -3 keeps only the newest pointdata row, -4 keeps all of them, and any
                // other value reads just point dSelect.
                if (dCycle == -3)
                    querystart +=
                        " INNER JOIN pointdata AS pd ON p.point_id = pd.point_id WHERE pd.point_id = (SELECT MAX(point_id) FROM pointdata)";
                else if (dCycle == -4)
                    querystart += " INNER JOIN pointdata AS pd ON p.point_id = pd.point_id";
                else
                    querystart += $" INNER JOIN pointdata AS pd ON p.point_id = pd.point_id WHERE p.point_id={dSelect}";
            }
            else if (fitdata)
            {
                // A literal 0 stands in for point_id, so the column layout matches a point query
                // that asked for it.
                var point_id_fit = pointid ? ",0" : "";
                // A frequency axis on a fit is the fit's own frequency column.
                if (x == Column.Frequency)
                    xfield = GetColumnName(Column.Fdn3, dataMeaning);
                // Replaces the whole point query built so far, because fit rows come from the
                // attached calcdb schema and have no point alias.
                querystart = $@"SELECT {xfield},{yfield},{zfield}{point_id_fit} FROM calcdb.analysis_FitData AS af
INNER JOIN calcdb.analysis AS a ON a.analysis_id = af.analysis_id
WHERE a.measurement_id = {measurementId}";
                // With DataPart.Level, dSelect is an analysis id that picks a single fit.
                if (dPart == DataPart.Level)
                    querystart += $" AND af.analysis_id={dSelect}";
                // Called after the text is built; the text itself only refers to calcdb.
                GetCalcDBConnection(dBHash); // this is needed if analysis.db should be loaded
            }
            else if (analysisdata)
            {
                var point_id_val = pointid ? ",0" : "";
                // Returns a running row number as x, the value cast to double as y and 0 as z. For
                // example, dCycle 2 matches only the key 'Fit.Value[2]'.
                querystart =
                    $@"SELECT ROW_NUMBER() OVER () as row_num,CAST(v as double),0{point_id_val} FROM calcdb.analysis_data ad
INNER JOIN calcdb.analysis AS a ON a.analysis_id = ad.analysis_id
WHERE a.measurement_id = {measurementId} AND k = 'Fit.Value[{dCycle}]'";
                GetCalcDBConnection(dBHash); // this is needed if analysis.db should be loaded
            }
            else //main table
            {
                // Only point queries reach this switch. Any DataPart not listed here adds no
                // filter.
                switch (dPart)
                {
                    case DataPart.All:
                    case DataPart.ByChannel:
                        // Keeps the last dSelect points by building a rowid window; zero or a
                        // negative dSelect leaves every point of the measurement.
                        if (dSelect > 0) // and not last dSelect points
                        {
                            uint fromPointNumber = 0;
                            uint toPointNumber = 0;
                            uint smallpointid = 0;
                            var dbinfo = DbConnectionList[dBHash];
                            // In batch databases the window is bounded by the measurement's own
                            // first and last row ids, so it cannot reach rows that belong to
                            // another measurement.
                            if (dbinfo.IsBatch)
                            {
                                GetFirstAndLastRowIdInternal(dBHash, measurementId, ref fromPointNumber,
                                    ref toPointNumber, reducedset);

                                // The start comes from the point_small row that lies dSelect rows
                                // before its last row for this measurement.
                                if (reducedset)
                                {
                                    ExecuteScalar(dBHash,
                                        $"SELECT rowid FROM point_small where measurement_id = {measurementId} order by point_small.rowid DESC LIMIT 1 OFFSET {dSelect}",
                                        ref smallpointid);
                                    // Keeps the reduced start at rowid 1 or higher in batch mode.
                                    smallpointid = Math.Max(1, smallpointid);
                                }
                            }
                            else
                            {
                                // For FRA data the upper bound is the highest FRA point, and the
                                // window is applied to pf.rowid below.
                                if (pointfra)
                                    toPointNumber = (uint)GetHighestFraPointInner(dBHash, measurementId);
                                else
                                {
                                    ExecuteScalar(dBHash, "SELECT MAX(rowid) FROM point;", ref toPointNumber);

                                    if (reducedset)
                                        ExecuteScalar(dBHash,
                                            $"SELECT rowid FROM point_small order by point_small.rowid DESC LIMIT 1 OFFSET {dSelect}",
                                            ref smallpointid);
                                }
                            }

                            // Full set example: toPointNumber 1000 and dSelect 100 give offset
                            // 901, so rows 901..1000, the last 100, are kept. A reduced set uses
                            // the point_small rowid instead.
                            var offset = reducedset ? (int)smallpointid : (int)toPointNumber - dSelect + 1;
                            // The larger of the two starts wins. If dSelect exceeds the row count,
                            // the offset goes negative and the batch first row, or 0, is used.
                            fromPointNumber = (uint)Math.Max(offset, fromPointNumber);

                            if (pointfra)
                                querystart += $" WHERE pf.rowid>={fromPointNumber} AND pf.rowid<={toPointNumber}";
                            else
                                querystart += $" WHERE p.rowid>={fromPointNumber} AND p.rowid<={toPointNumber}";
                        }

                        break;
                    case DataPart.Level:
                        // -4 takes the highest user cycle, and only level dSelect within it when
                        // dSelect is positive.
                        if (dCycle == -4) // last level
                        {
                            var addLevel = "";
                            if (dSelect > 0)
                                addLevel = $" AND level={dSelect}";
                            var lastUserCycle = GetMax(dBHash, "usercycle");
                            querystart += $" WHERE usercycle={lastUserCycle}{addLevel}";
                        }
                        else if (dCycle == -3) // last selected
                        {
                            // Both maxima are taken over the whole measurementpart table,
                            // separately, so the level found may not occur in that cycle.
                            var lastUserCycle = GetMax(dBHash, "usercycle");
                            var lastLevel = GetMax(dBHash, "level"); // this could lead to overshoot but an application error
                            querystart += $" WHERE usercycle={lastUserCycle} AND level={lastLevel}";
                        }
                        else if (dCycle == -2) // max only one line per part, the last one
                        {
                            querystart += $" WHERE level={dSelect}";
                            // measurementpart_id and point_id are added to the inner select so the
                            // outer query can group on the part and take its highest point. The
                            // replacement depends on the text "{parts}{pf} FROM" appearing in the
                            // query exactly as written.
                            querystart = querystart.Replace($"{parts}{pf} FROM",
                                $"{parts}{pf},p.measurementpart_id,p.point_id AS last_point_id FROM");
                            // The inner query is wrapped, so the outer GROUP BY returns one row
                            // per measurement part: the one MAX(last_point_id) picks.
                            querystart = $"SELECT *, MAX(last_point_id) FROM ({querystart} ORDER BY p.point_id DESC) GROUP BY measurementpart_id";
                        }
                        else if (dCycle == -1) // max only one line per part, the max value of measurement
                        {
                            // Groups the points so that one row comes back per measurement part at
                            // level dSelect.
                            querystart += $" WHERE level={dSelect} GROUP BY p.measurementpart_id";
                        }
                        else if (dCycle >= 0)
                        {
                            // A dCycle of 0 or more is a user cycle; a dSelect of 0 or more
                            // further restricts the level, so level 0 can be chosen here but not
                            // in the -4 case.
                            var addLevel = "";
                            if (dSelect >= 0)
                                addLevel = $" AND level={dSelect}";
                            querystart += $" WHERE usercycle={dCycle}{addLevel}";
                        }

                        break;
                    case DataPart.Cycle:
                        // A dCycle of 0 or more picks that user cycle and -3 picks the highest
                        // one. Any other negative value adds no WHERE of its own.
                        if (dCycle >= 0)
                            querystart += $" WHERE usercycle={dCycle}";
                        else if (dCycle == -3) //last selected
                        {
                            var lastUserCycle = GetMax(dBHash, "usercycle");
                            querystart += $" WHERE usercycle={lastUserCycle}";
                        }

                        // A positive dSelect narrows to one level and is appended with AND, after
                        // whatever clause came before it.
                        if (dSelect > 0) querystart += $" AND level={dSelect}";
                        break;
                    case DataPart.CH:
                        // The charge part ids, as returned for dCycle, are spliced into an IN
                        // list; -1 and -2 then reduce the result to one row per part, in the same
                        // way as the Level branch.
                        var chargeparts = GetChargeParts(dBHash, dCycle);
                        querystart += " WHERE p.measurementpart_id IN (" + chargeparts + ")";
                        if (dCycle == -1)
                            querystart += " GROUP BY p.measurementpart_id";
                        else if (dCycle == -2)
                        {
                            querystart = querystart.Replace($"{parts}{pf} FROM",
                                $"{parts}{pf},p.measurementpart_id,p.point_id AS last_point_id FROM");
                            querystart = $"SELECT *, MAX(last_point_id) FROM ({querystart} ORDER BY p.point_id DESC) GROUP BY measurementpart_id";
                        }

                        break;
                    case DataPart.DCH:
                        // Same as the charge case, but over the discharge part ids.
                        var dischargeparts = GetDischargeParts(dBHash, dCycle);
                        querystart += " WHERE p.measurementpart_id IN (" + dischargeparts + ")";
                        if (dCycle == -1)
                            querystart += " GROUP BY p.measurementpart_id";
                        else if (dCycle == -2)
                        {
                            querystart = querystart.Replace($"{parts}{pf} FROM",
                                $"{parts}{pf},p.measurementpart_id,p.point_id AS last_point_id FROM");
                            querystart = $"SELECT *, MAX(last_point_id) FROM ({querystart} ORDER BY p.point_id DESC) GROUP BY measurementpart_id";
                        }

                        break;
                }
            }

            // Fit and analysis queries have no p alias, so only point queries get the ordering;
            // a query wrapped for one row per part (dCycle -2) is ordered by its part.
            if (!fitdata && !analysisdata)
                querystart += querystart.EndsWith("GROUP BY measurementpart_id") ? " ORDER BY measurementpart_id" : " ORDER BY p.point_id";

            // The text carries the values spliced in directly; the caller runs it.
            return querystart;
        }

        /// <summary>
        /// The maximum of column v is taken over every measurementpart row, not filtered by
        /// measurement; value starts at 0 before ExecuteScalar.
        /// </summary>
        private static uint GetMax(int dBHash, string v)
        {
            uint value = 0;
            ExecuteScalar(dBHash, "SELECT MAX(" + v + ") FROM measurementpart", ref value);
            return value;
        }

        /// <summary>
        /// Gives the highest point id inside the highest measurementpart_id of the measurement,
        /// that is, the newest point of its last part.
        /// </summary>
        private static uint GetLastPointOfMeasurement(int dBHash, int measurement_id)
        {
            uint value = 0;
            ExecuteScalar(dBHash,
                $"SELECT MAX(point_id) FROM point WHERE measurementpart_id=(SELECT MAX(measurementpart_id) FROM measurementpart WHERE measurement_id={measurement_id})",
                ref value);
            return value;
        }

        /// <summary>
        /// Returns the highest user cycle of this measurement; CreateCycledataTable compares it
        /// with the last calculated cycle.
        /// </summary>
        private static uint GetLastUsercycleOfMeasurement(int dBHash, int measurement_id)
        {
            uint value = 0;
            ExecuteScalar(dBHash,
                $"SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={measurement_id}",
                ref value);
            return value;
        }

        /// <summary>
        /// Gets the maximum cycle from the given measurement.
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="measurement_id">The measurement_id</param>
        /// <returns>maximum value of cycle column in measurementpart table</returns> 
        public static uint GetMaxCycle(int dbHash, int measurement_id)
        {
            uint value = 0;
            // Unlike GetMax, this maximum is limited to one measurement.
            ExecuteScalar(dbHash, $"SELECT MAX(cycle) FROM measurementpart WHERE measurement_id={measurement_id}",
                ref value);
            return value;
        }

        /// <summary>
        /// Gets the used wex channels from the given measurement 
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="measurement_id">The measurement_id</param>        
        /// <returns>channel data with used and mask</returns>
        public static ChannelData GetUsedChannels(int dbHash, int measurement_id)
        {
            // This single channel 0 with ChannelType.None is returned on an exception or when no
            // channel column is found.
            List<int> all = new List<int>(new[] { 0 });

            try
            {
                { // first try the wex
                    var queryForWex = "SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='wexchannel'";
                    var res = RunQuery(GetConnection(dbHash), queryForWex);
                    if (res != null)
                    {
                        var wexChannels = new List<int>();
                        string q1 = $"SELECT DISTINCT wexchannel FROM measurementpart WHERE measurement_id={measurement_id}";
                        RunQueryReader(GetConnection(dbHash), q1, reader =>
                        {
                            while (reader.Read())
                            {
                                {
                                    wexChannels.Add(reader.GetInt32(0));
                                }
                            }
                        });

                        // Wex is reported only when more than one distinct channel is used; a
                        // single wex channel falls through to the mux check.
                        if (wexChannels.Count > 1)
                        {
                            return new ChannelData() { UsedChannel = wexChannels.ToArray(), ChannelType = ChannelType.Wex };
                        }
                    }
                }

                { // finally try the mux
                    var queryForMux = "SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='muxchannel'";
                    var res = RunQuery(GetConnection(dbHash), queryForMux);
                    if (res != null)
                    {
                        var muxChannels = new List<int>();
                        string q1 = $"SELECT DISTINCT muxchannel FROM measurementpart WHERE measurement_id={measurement_id}";
                        RunQueryReader(GetConnection(dbHash), q1, reader =>
                        {
                            while (reader.Read())
                            {
                                {
                                    muxChannels.Add(reader.GetInt32(0));
                                }
                            }
                        });
                        // Mux is returned whatever the count, even for one or zero channels, once
                        // the column exists.
                        return new ChannelData() { UsedChannel = muxChannels.ToArray(), ChannelType = ChannelType.Mux };
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends in the default channel data below.
                logger.Error(e, "Exception in GetUsedWexChannels");
            }

            return new ChannelData() { UsedChannel = all.ToArray(), ChannelType = ChannelType.None };
        }


        public static uint GetPointsPerFit(int dbHash, int measurement_id)
        {
            uint value = 0;
            try
            {
                // Without a fitting analysis the result is 0 and the calc database is not queried.
                if (!HasFittingAnalysisInner(dbHash, measurement_id))
                {
                    return 0;
                }

                var q1 = $"SELECT max(analysis_row) FROM analysis_FitData AS af INNER JOIN analysis AS a ON a.analysis_id = af.analysis_id " +
                         $"WHERE a.measurement_id={measurement_id}";
                var res = RunQuery(GetCalcDBConnection(dbHash), q1);
                // MAX over no rows gives NULL, which comes back as DBNull; value then stays 0.
                if (res != null && res != DBNull.Value)
                {
                    value = Convert.ToUInt32(res);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetPointsPerFit");
            }

            return value;
        }

        public static uint GetFitDataLength(int dbHash, int measurement_id)
        {
            uint value = 0;
            var q1 =
                $"SELECT COUNT(*) FROM analysis_FitData AS af INNER JOIN analysis AS a ON a.analysis_id = af.analysis_id " +
                $"WHERE a.measurement_id={measurement_id}";
            // There is no try/catch here, so query errors reach the caller, unlike in
            // GetPointsPerFit.
            var res = RunQuery(GetCalcDBConnection(dbHash), q1);
            if (res != null)
            {
                value = Convert.ToUInt32(res);
            }
            

            return value;
        }

        /// <summary>
        /// it will create the table if it is not exist and will calculate the cycle data for each cycle from the last processed point
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="measurementId"></param>
        /// <param name="dataMeaning"></param>
        private static void CreateCycledataTable(int dbHash, int measurementId, DataMeaningType dataMeaning)
        {
            logger.ConditionalTrace("> CreateCycledataTable");
            try
            {
                // Both the main and the calc connection must be open; otherwise nothing is
                // calculated and no error is logged.
                var conn = DbConnectionList[dbHash]?.DBConnection;
                var connCalc = DbConnectionList[dbHash]?.DBConnectionCalc;
                if (conn != null && connCalc != null)
                {
                    //check if a new point was added and measurement not finished, finish the measurement
                    CheckIfFinshed(dbHash, measurementId);

                    // CheckIfFinshed runs first, so the Finished flag that CalculateCycleData
                    // reads is current for this measurement.
                    var lastUserCycle = GetLastUsercycleOfMeasurement(dbHash, measurementId);
                    // If either summary table is missing, both are created and every cycle is
                    // calculated from user cycle 0.
                    if (!ExistsTable("cycledata", connCalc) || !ExistsTable("batterydata", connCalc))
                    {
                        // this is the easy way, we calculate everything
                        CreateNewCycleDataTable(connCalc);
                        // The returned value is the last cycle actually stored; the next call
                        // resumes from it.
                        DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedUserCycle =
                            CalculateCycleData(dbHash, measurementId, 0, lastUserCycle, dataMeaning);
                    }
                    else
                    {
                        var lastCalculatedUserCycle =
                            (int)DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedUserCycle;
                        // Example: last calculated 5 and last user cycle 8 recalculate from 6. No
                        // new cycle means no work.
                        if (lastUserCycle > lastCalculatedUserCycle)
                        {
                            DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedUserCycle =
                                CalculateCycleData(dbHash, measurementId, lastCalculatedUserCycle + 1,
                                    lastUserCycle, dataMeaning);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in CreateCycledataTable");
            }

            logger.ConditionalTrace("< CreateCycledataTable");
        }


        /// <summary>
        /// IF NOT EXISTS leaves an existing table untouched, so a call made because only one of the
        /// two was missing does not wipe the other.
        /// </summary>
        private static void CreateNewCycleDataTable(SQLiteConnection conn)
        {
            logger.ConditionalTrace("> CreateNewCycleDataTable");

            // The (measurement_id, usercycle) key gives one summary row per cycle of each
            // measurement.
            string mycommand = @"CREATE TABLE IF NOT EXISTS cycledata(
measurement_id INTEGER,
usercycle INTEGER,
Uc REAL,
Ud REAL,
Qc REAL,
Qd REAL,
U REAL,
Cc REAL,
Cd REAL,
PointIdC0 INTEGER,
PointIdC1 INTEGER,
Qc0 REAL,
Qc1 REAL,
PointIdD0 INTEGER,
PointIdD1 INTEGER,
Qd0 REAL,
Qd1 REAL,
Ec REAL,
Ed REAL,
PRIMARY KEY (measurement_id, usercycle)
);
CREATE INDEX IF NOT EXISTS Idx_cycledata_usercycle ON cycledata ( usercycle );

CREATE TABLE IF NOT EXISTS batterydata(
measurement_id INTEGER,
activemass REAL,
density REAL,
area REAL,
crate REAL,
PRIMARY KEY (measurement_id)
);
";

            using (var c = new SQLiteCommand(mycommand, conn))
            {
                c.ExecuteNonQuery();
            }

            logger.ConditionalTrace("< CreateNewCycleDataTable");
        }

        /// <summary>
        /// This will fill up the cycledata table. It Processes the data by the given cycles. 
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="measurementId"></param>
        /// <param name="startUserCycle">the first Cycle</param>
        /// <param name="lastUserCycle">the last Cycle</param>
        /// <param name="dataMeaning">Specifying if b parameter is current or charge</param>
        private static int CalculateCycleData(int dbHash, int measurementId, int startUserCycle, uint lastUserCycle,
            DataMeaningType dataMeaning)
        {
            logger.ConditionalTrace("> CalculateCycleData start at usercycle {0} till {1}", startUserCycle,
                lastUserCycle);

            // Battery data is written with reset false here, so a row already present for the
            // measurement is kept.
            if (startUserCycle == 0)
            {
                // this needs only to run per measurment
                FillBatteryDataTable(dbHash, measurementId, false);
            }

            var isfinished = DbConnectionList[dbHash].Measurement[measurementId].Finished;
            // Example: a running measurement with start 8 and last 8 returns 7. That is stored,
            // and the next call starts at 8 again once a later cycle appears.
            if (!isfinished && startUserCycle == lastUserCycle)
            {
                //we are half way by this cycle, it might be uncompleted, therefore it is not calculated at all
                logger.ConditionalTrace("< CalculateCycleData {0}", startUserCycle - 1);
                return startUserCycle - 1;
            }

            // For a running measurement the newest cycle is excluded. For example, start 6 and
            // last 8 give usercycle >= 6 AND usercycle < 8.
            var cyclefilter = $"AND part.usercycle >= {startUserCycle}";
            if (!isfinished && startUserCycle < lastUserCycle) // in case of running measurments
            {
                cyclefilter += $" AND part.usercycle < {lastUserCycle}";
            }


            var conn = DbConnectionList[dbHash]?.DBConnection;

            // The expression for the potential column depends on whether the stored data is
            // current or charge.
            var e = GetE(dataMeaning);

            // Keyed by user cycle; each query below fills only its own fields and creates the
            // entry if an earlier query left no row for that cycle.
            var cycledatalist = new Dictionary<int, CycleData>();
            // With -1, the charge parts give one row per user cycle for the "0" fields (Qc0, Ec0,
            // Pointid_c0); an empty list skips the query.
            var chargeparts = GetChargeParts(dbHash, -1);
            if (chargeparts.Length > 0)
            {
                var q1 = $@"SELECT usercycle, q, p.point_id, {e} FROM point AS p
                                INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id
                                WHERE p.measurementpart_id IN (" +
                         chargeparts + ") " + cyclefilter + " GROUP BY part.usercycle";
                using (var command1 = new SQLiteCommand(q1, conn))
                using (var reader1 = command1.ExecuteReader())
                {
                    while (reader1.Read())
                    {
                        var usercycle = reader1.GetInt32(0);
                        var px_sum = reader1.GetDouble(1);
                        var pointId = reader1.GetInt32(2);
                        var Ecycle = reader1.GetDouble(3);
                        if (cycledatalist.ContainsKey(usercycle))
                        {
                            cycledatalist[usercycle].Qc0 = px_sum;
                            cycledatalist[usercycle].Ec0 = Ecycle;
                            cycledatalist[usercycle].Pointid_c0 = pointId;
                        }
                        else
                        {
                            cycledatalist[usercycle] = new CycleData()
                            {
                                Qc0 = px_sum, Pointid_c0 = pointId, Ec0 = Ecycle
                            };
                        }
                    }
                }
            }

            // The -2 parts are read with points ordered newest first inside the subquery and
            // grouped per user cycle; the result goes to the "1" fields.
            var lastchargeparts = GetChargeParts(dbHash, -2);
            if (lastchargeparts.Length > 0)
            {
                var q1 = $@"SELECT usercycle, q, point_id, potential FROM (SELECT usercycle, q, p.measurementpart_id, p.point_id, {e} AS potential FROM point AS p
                                INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id
                                WHERE p.measurementpart_id IN (" +
                         lastchargeparts + ") " + cyclefilter + @" ORDER BY p.point_id DESC)
                                GROUP BY usercycle";
                using (var command1 = new SQLiteCommand(q1, conn))
                using (var reader1 = command1.ExecuteReader())
                {
                    while (reader1.Read())
                    {
                        var usercycle = reader1.GetInt32(0);
                        var Qcycle = reader1.GetDouble(1);
                        var pointId = reader1.GetInt32(2);
                        var Ecycle = reader1.GetDouble(3);

                        if (cycledatalist.ContainsKey(usercycle))
                        {
                            cycledatalist[usercycle].Qc1 = Qcycle;
                            cycledatalist[usercycle].Ec1 = Ecycle;
                            cycledatalist[usercycle].Pointid_c1 = pointId;
                        }
                        else
                        {
                            cycledatalist[usercycle] = new CycleData()
                            {
                                Qc1 = Qcycle, Pointid_c1 = pointId, Ec1 = Ecycle
                            };
                        }
                    }
                }
            }

            // Same as the charge query, but the discharge parts fill Qd0, Ed0 and Pointid_d0.
            var dischargeparts = GetDischargeParts(dbHash, -1);
            if (dischargeparts.Length > 0)
            {
                var q1 = $@"SELECT usercycle, q, p.point_id, {e} FROM point AS p
                                INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id
                                WHERE p.measurementpart_id IN (" +
                         dischargeparts + ") " + cyclefilter + " GROUP BY usercycle";
                using (var command1 = new SQLiteCommand(q1, conn))
                using (var reader1 = command1.ExecuteReader())
                {
                    while (reader1.Read())
                    {
                        var usercycle = reader1.GetInt32(0);
                        var px_sum = reader1.GetDouble(1);
                        var pointId = reader1.GetInt32(2);
                        var Ecycle = reader1.GetDouble(3);

                        if (cycledatalist.ContainsKey(usercycle))
                        {
                            cycledatalist[usercycle].Qd0 = px_sum;
                            cycledatalist[usercycle].Ed0 = Ecycle;
                            cycledatalist[usercycle].Pointid_d0 = pointId;
                        }
                        else
                        {
                            cycledatalist[usercycle] = new CycleData()
                            {
                                Qd0 = px_sum, Pointid_d0 = pointId, Ed0 = Ecycle
                            };
                        }
                    }
                }
            }

            // Same as the last-charge query; here the discharge rows fill Qd1, Ed1 and Pointid_d1.
            var lastdischargeparts = GetDischargeParts(dbHash, -2);
            if (lastdischargeparts.Length > 0)
            {
                var q1 = $@"SELECT usercycle, q, point_id, potential FROM (SELECT usercycle, q, p.measurementpart_id, p.point_id, {e} AS potential FROM point AS p
                                INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id
                                WHERE p.measurementpart_id IN (" +
                         lastdischargeparts + ") " + cyclefilter + @" ORDER BY p.point_id DESC)
                                GROUP BY usercycle";
                using (var command1 = new SQLiteCommand(q1, conn))
                using (var reader1 = command1.ExecuteReader())
                {
                    while (reader1.Read())
                    {
                        var usercycle = reader1.GetInt32(0);
                        var Qcycle = reader1.GetDouble(1);
                        var pointId = reader1.GetInt32(2);
                        var Ecycle = reader1.GetDouble(3);

                        if (cycledatalist.ContainsKey(usercycle))
                        {
                            cycledatalist[usercycle].Qd1 = Qcycle;
                            cycledatalist[usercycle].Ed1 = Ecycle;
                            cycledatalist[usercycle].Pointid_d1 = pointId;
                        }
                        else
                        {
                            cycledatalist[usercycle] = new CycleData()
                            {
                                Qd1 = Qcycle, Pointid_d1 = pointId, Ed1 = Ecycle
                            };
                        }
                    }
                }
            }


            // Sums calc.energy over all points of each user cycle within the same cycle filter;
            // the sum is stored as U.
            var q3 =
                $@"SELECT usercycle, SUM(U) as energy FROM (
                            SELECT part.usercycle as usercycle, calc.energy as U FROM point p
                            INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id AND part.measurement_id={measurementId} {cyclefilter}
                            INNER JOIN calculated AS calc ON p.point_id = calc.point_id
                            ORDER BY p.point_id DESC)
                            GROUP BY usercycle";
            using (var command = new SQLiteCommand(q3, conn))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var usercycle = reader.GetInt32(0);
                    var cell_U = reader.GetDouble(1);

                    if (cycledatalist.ContainsKey(usercycle))
                    {
                        cycledatalist[usercycle].U = cell_U;
                    }
                    else
                    {
                        cycledatalist[usercycle] = new CycleData()
                        {
                            U = cell_U
                        };
                    }
                }
            }

            //update cycledata table with this result
            FillCycleDataTable(dbHash, cycledatalist, measurementId);

            // The highest cycle collected becomes the new LastCalculatedUserCycle. With no rows at
            // all, Max throws on the empty key set, and the caller's catch logs it without
            // updating that value.
            var ret = cycledatalist.Keys.Max();
            logger.ConditionalTrace("< CalculateCycleData {0}", ret);
            return ret;
        }


        /// <summary>
        /// This update batterydata table with the measurement data. If reset is true, it forces the data to reset, otherwise if it already filled up, it will do nothing itgnore the actual verision
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="measurementId"></param>
        /// <param name="reset">force the calculation and reset the data in the dicitonary</param>
        /// <returns></returns>
        private static bool FillBatteryDataTable(int dbHash, int measurementId, bool reset)
        {
            logger.ConditionalTrace("> FillBatteryDataTable reset={0}", reset);
            bool success = false;
            try
            {
                bool shouldUpdate = false;
                // Without reset, an existing row for the measurement sets shouldUpdate and skips
                // the whole write; with reset, the count is not read.
                if (!reset)
                {
                    uint counted = 0;
                    var q3 = $"SELECT count(*) FROM batterydata WHERE measurement_id={measurementId}";
                    if (ExecuteScalar(dbHash, q3, ref counted))
                    {
                        if (counted != 0)
                        {
                            shouldUpdate = true;
                        }
                    }
                }

                // Reached on reset or when no row exists yet. Without a BCcontrol method entry,
                // all four values stay 0 and are still written.
                if (!shouldUpdate)
                {
                    double activemass = 0;
                    double density = 0;
                    double area = 0;
                    double crate = 0;
                    bool methodFound = false;
                    uint counted = 0;
                    var q3 =
                        $"SELECT count(*) FROM method WHERE k='BCcontrol' AND measurement_id={measurementId}";
                    if (ExecuteScalar(dbHash, q3, ref counted))
                    {
                        if (counted != 0)
                        {
                            methodFound = true;
                        }
                    }

                    if (methodFound)
                    {
                        // Each value is parsed with the invariant culture, so a decimal point is
                        // expected. A parse error lands in the catch and nothing is written.
                        var conn = DbConnectionList[dbHash]?.DBConnection;
                        var am_unit = GetMethodParam(conn, measurementId, "BCcontrol.ActiveMassUnit");
                        var am = GetMethodParam(conn, measurementId, "BCcontrol.ActiveMass");
                        activemass = Convert.ToDouble(am, System.Globalization.CultureInfo.InvariantCulture);
                        // The unit code rescales the mass: "2" divides by 1000 and "0" multiplies
                        // by 1000. For example, 5 with code "2" gives 0.005. An unknown code
                        // leaves the value unchanged.
                        switch (am_unit)
                        {
                            case "2":
                                activemass /= 1000.0;
                                break;
                            case "0":
                                activemass *= 1000.0;
                                break;
                            case "1":
                                break; // kg is ok
                        }

                        var d_unit = GetMethodParam(conn, measurementId, "BCcontrol.DensityUnit");
                        var d = GetMethodParam(conn, measurementId, "BCcontrol.Density");
                        density = Convert.ToDouble(d, System.Globalization.CultureInfo.InvariantCulture);
                        // Code "2" divides density by 1000 and "0" multiplies it by 1,000,000;
                        // other codes keep it as it is.
                        switch (d_unit)
                        {
                            case "2":
                                density /= 1000.0;
                                break;
                            case "0":
                                density *= 1000000.0;
                                break;
                            case "1":
                                break; // kg/m^3 is ok
                        }

                        var a_unit = GetMethodParam(conn, measurementId, "BCcontrol.AreaUnit");
                        var a = GetMethodParam(conn, measurementId, "BCcontrol.Area");
                        area = Convert.ToDouble(a, System.Globalization.CultureInfo.InvariantCulture);
                        // Code "2" divides the area by 100 and "0" multiplies it by 10,000; other
                        // codes keep it as it is.
                        switch (a_unit)
                        {
                            case "2":
                                area /= 100.0;
                                break;
                            case "0":
                                area *= 10000.0;
                                break;
                            case "1":
                                break; // ok
                        }

                        var cr_unit = GetMethodParam(conn, measurementId, "BCcontrol.CrateUnit");
                        var cr = GetMethodParam(conn, measurementId, "BCcontrol.Crate");
                        crate = Convert.ToDouble(cr, System.Globalization.CultureInfo.InvariantCulture);
                        // Codes "3" and "0" divide the rate by 3600, "2" divides it by 1000, and
                        // other codes keep it as it is.
                        switch (cr_unit)
                        {
                            case "3":
                                crate /= 3600.0; // h to s
                                break;
                            case "2":
                                crate /= 1000.0;
                                break; // mA/kg to A/kg
                            case "0":
                                crate /= 3600.0;
                                break; // 1/h to 1/s
                            case "1":
                                break; // ok
                        }
                    }

                    var connCalc = DbConnectionList[dbHash]?.DBConnectionCalc;
                    var mycommand = "";
                    // A reset updates the existing row, while a first fill inserts one. INSERT OR
                    // IGNORE skips a duplicate measurement_id, and that affects no rows.
                    if (reset)
                    {
                        mycommand =
                            "UPDATE batterydata SET activemass=@m,density=@d,area=@a,crate=@c WHERE measurement_id=@mi";
                    }
                    else
                    {
                        mycommand =
                            "INSERT OR IGNORE INTO batterydata (measurement_id,activemass,density,area,crate) VALUES (@mi,@m,@d,@a,@c)";
                    }

                    using (var command3 = new SQLiteCommand(mycommand, connCalc))
                    {
                        command3.Parameters.Add("@mi", DbType.Int32).Value = measurementId;
                        command3.Parameters.Add("@m", DbType.Double).Value = activemass;
                        command3.Parameters.Add("@d", DbType.Double).Value = density;
                        command3.Parameters.Add("@a", DbType.Double).Value = area;
                        command3.Parameters.Add("@c", DbType.Double).Value = crate;
                        var rows = command3.ExecuteNonQuery();
                        // Success means exactly one row was written; an ignored insert or an
                        // update that finds no row returns false.
                        if (rows == 1)
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in FillBatteryDataTable");
            }

            logger.ConditionalTrace("< FillBatteryDataTable {0}", success);
            return success;
        }
    }
}
