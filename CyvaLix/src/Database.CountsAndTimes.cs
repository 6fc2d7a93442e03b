/*
 * Reads counts, ids, time stamps and method settings of measurements from a SQLite database picked
 * by a hash key. Most methods build one SQL statement with the ids placed in the text, run it
 * through the shared ExecuteScalar or RunQuery helpers, trace entry and exit, and hand the value
 * back through a ref or out parameter while returning a success flag; the int-returning point-id
 * readers return -1 instead. Several public methods are thin wrappers that either resolve the
 * connection from the hash or take an SQLiteConnection directly and then share one Internal body.
 * The duration reader builds on the start and end time readers, and the cycle total combines
 * several method keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.InteropServices;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Complex;

using NLog;

namespace CyvaLix
{
    public static partial class Database
    {
        /// <summary>
        ///     Get the level of the latest measurement part
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measurementId"></param>
        /// <returns></returns>
        public static int GetLatestTask(int DbHash, int measurementId)
        {
            // Stays 0 when the query fails, so callers cannot tell a failure from a level of 0.
            int task = 0;
            try
            {
                // Descending order on measurementpart_id with LIMIT 1 picks the newest part of the
                // measurement, and only its level column is read.
                object dbData = RunQuery(GetConnection(DbHash), string.Format(@"SELECT level 
                        FROM measurementpart
                        WHERE measurement_id={0}
                        ORDER BY measurementpart_id DESC
                        LIMIT 1", measurementId));
                // A null result converts to 0; a DBNull or other unconvertible value throws, is
                // caught below, logs, and leaves task at 0.
                task = Convert.ToInt32(dbData);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetLatestTask");
            }
            return task;
        }

        /// <summary>
        /// Get version number
        /// </summary>
        public static Version GetVersionNumber()
        {
            // Version of the assembly that holds this code, not of the calling program.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Starts from the method key 'Cycles' and, unless skipTasks is set, multiplies it by the
        /// summed loop counts of the task list; the return value reflects only the first 'Cycles'
        /// lookup, not the task queries.
        /// </summary>
        private static bool GetNumberOfTotalCyclesInternal(int DbHash, int measuremenId, ref uint cycles, bool skipTasks = false)
        {
            logger.ConditionalTrace($"> GetNumberOfTotalUserCyclesInternal {measuremenId}");
            string query = $"SELECT v FROM method WHERE measurement_id={measuremenId} AND k='Cycles'";

            bool dbResult = ExecuteScalar(DbHash, query, ref cycles);
            // With skipTasks true, cycles is just the stored 'Cycles' value.
            if (!skipTasks)
            {
                uint tasks = 0;
                uint loopCycles = 0;
                bool noTaskIssues = true;
                // The result of this lookup is ignored; if it fails, tasks stays 0 and the loop
                // below is skipped.
                ExecuteScalar(DbHash, $"SELECT v FROM method WHERE measurement_id={measuremenId} AND k='Tasks'", ref tasks);
                // Tasks are numbered from 1, so the loop runs over keys such as 'Tasks.Loop[1]' up
                // to and including 'Tasks.Loop[tasks]'.
                if (tasks != 0)
                {
                    // Loop over the steps to determine the real number of cycles.

                    for (int task = 1; task <= tasks; task++)
                    {
                        // Goes straight to the DbConnectionList entry rather than through
                        // GetConnection, so DbHash must already be a key in that list.
                        object taskValue = RunQuery(DbConnectionList[DbHash].DBConnection,
                            $"SELECT v FROM method WHERE measurement_id={measuremenId} AND k='Tasks.Loop[{task}]'");
                        if (taskValue != null)
                        {
                            // Valid task, check for issues or update cycles

                            if ((string)taskValue == "LoopStart")
                            {
                                // Loop task, add number of loops
                                uint ci = 0;
                                ExecuteScalar(DbHash, $"SELECT v FROM method WHERE measurement_id={measuremenId} AND k='Tasks.Cycles[{task}]'", ref ci);
                                // Example: Cycles=3, four tasks where tasks 1 and 3 are LoopStart
                                // with Tasks.Cycles of 2 and 5, gives loopCycles=7 and, below,
                                // cycles=21.
                                loopCycles += ci;
                            }
                            else if ((string)taskValue == "MultiCycle" || (string)taskValue == "onLimit")
                            {
                                // One MultiCycle or onLimit task anywhere in the list cancels the
                                // multiplication, so in the example above cycles would stay 3.
                                noTaskIssues = false;
                            }
                        }
                    }

                    // With no LoopStart tasks, or loop counts summing to 0, cycles keeps the plain
                    // 'Cycles' value instead of being zeroed.
                    if (loopCycles != 0)
                    {
                        if (noTaskIssues)
                        {
                            cycles = (uint)(cycles * loopCycles);
                        }
                    }
                }
            }
            logger.ConditionalTrace($"< GetNumberOfTotalUserCyclesInternal {dbResult} cycles={cycles}");
            return dbResult;
        }

        /// <summary>
        ///     Get the number of cycles in a certain level
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measuremenId">measurement</param>
        /// <param name="level">level</param>
        /// <param name="cyclecount">Number of cycles</param>
        /// <param name="maxcycle">Highest cycle number</param>
        /// <returns></returns>
        public static bool GetNumberOfUserCyclesInLevel(int DbHash, int measuremenId, int level, ref uint cyclecount, ref uint maxcycle)
        {
            logger.ConditionalTrace($"> GetNumberOfUserCyclesInLevel {measuremenId} {level}");
            // maxcycle gets the highest usercycle number in the level, while cyclecount below gets
            // the number of measurementpart rows in that level; the two differ when numbering does
            // not start at 1 or has gaps.
            string query = $"SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={measuremenId} AND level={level}";
            bool dbResult = ExecuteScalar(DbHash, query, ref maxcycle);
            query = $"SELECT COUNT(*) FROM measurementpart WHERE measurement_id={measuremenId} AND level={level}";
            // The &= operator evaluates its right side whatever dbResult already is, so the count
            // query runs even after the first one fails, and the result is true only when both
            // succeed.
            dbResult &= ExecuteScalar(DbHash, query, ref cyclecount);
            logger.ConditionalTrace($"< GetNumberOfUserCyclesInLevel {dbResult} cyclecount={cyclecount}, maxcycle={maxcycle}");
            return dbResult;
        }

        public static bool GetNumberOfCycles(int DbHash, int measuremenId, ref uint cycles)
        {
            logger.ConditionalTrace($"> GetNumberOfUserCycles {measuremenId}");
            // Returns the highest cycle number stored for the measurement, which equals a count
            // only when cycles are numbered from 1 without gaps.
            string query = $"SELECT MAX(cycle) FROM measurementpart WHERE measurement_id={measuremenId}";
            bool dbResult = ExecuteScalar(DbHash, query, ref cycles);
            logger.ConditionalTrace($"< GetNumberOfUserCycles {dbResult} cycles={cycles}");
            return dbResult;
        }

        public static bool GetNumberOfMethodCycles(int DbHash, ref uint cycles)
        {
            return GetNumberOfMethodCyclesInternal(DbHash, ref cycles);
        }

        private static bool GetNumberOfMethodCyclesInternal(int DbHash, ref uint cycles)
        {
            logger.ConditionalTrace("> GetNumberOfUserCycles");
            // No measurement_id condition is applied here, unlike the per-measurement 'Cycles'
            // lookup above.
            string query = "SELECT v FROM method WHERE k='Cycles'";
            bool dbResult = ExecuteScalar(DbHash, query, ref cycles);
            logger.ConditionalTrace($"< GetNumberOfUserCycles {dbResult} cycles={cycles}");
            return dbResult;
        }

        /// <summary>
        ///     Get the number of levels and the highest level number
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measuremenId">measurement</param>
        /// <param name="levelcount">Number of levels</param>
        /// <param name="maxlevel">Highest level number</param>
        /// <returns></returns>
        public static bool GetNumberOfLevels(int DbHash, int measuremenId, ref uint levelcount, ref uint maxlevel)
        {
            logger.ConditionalTrace($"> GetNumberOfLevels {measuremenId}");
            // maxlevel gets the highest level number, for example 2 for parts at levels 1, 1 and
            // 2.
            string query = $"SELECT MAX(level) FROM measurementpart WHERE measurement_id={measuremenId}";
            bool dbResult = ExecuteScalar(DbHash, query, ref maxlevel);
            // levelcount receives the number of measurementpart rows of the measurement, not
            // distinct levels; for parts at levels 1, 1 and 2 it becomes 3.
            query = $"SELECT COUNT(*) FROM measurementpart WHERE measurement_id={measuremenId}";
            dbResult &= ExecuteScalar(DbHash, query, ref levelcount);
            logger.ConditionalTrace($"< GetNumberOfLevels {dbResult} cyclecount={levelcount}, maxcycle={maxlevel}");
            return dbResult;
        }

        public static bool GetNumberOfMeasurementParts(int DbHash, int measuremenId, ref uint measurementparts)
        {
            logger.ConditionalTrace($"> GetNumberOfMeasurementParts {measuremenId}");
            string query = $"SELECT count(*) FROM measurementpart WHERE measurement_id={measuremenId}";
            bool dbResult = ExecuteScalar(DbHash, query, ref measurementparts);
            logger.ConditionalTrace($"< GetNumberOfMeasurementParts {dbResult} measurementparts={measurementparts}");
            return dbResult;
        }

        public static bool GetNumberOfTasks(int DbHash, int measuremenId, ref uint tasks)
        {
            logger.ConditionalTrace($"> GetNumberOfTasks {measuremenId}");
            string query = $"SELECT v FROM method WHERE measurement_id={measuremenId} AND k='Tasks'";
            bool dbResult = ExecuteScalar(DbHash, query, ref tasks);
            logger.ConditionalTrace($"< GetNumberOfTasks {dbResult} tasks={tasks}");
            return dbResult;
        }

        /// <summary>
        ///     Get the start time of the measurement with the specified id
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measuremenId">measurement number</param>
        /// <param name="startTime">measurement start time</param>
        public static bool GetStartTime(int DbHash, int measuremenId, ref DateTime startTime)
        {
            // Resolves the connection from the hash; GetStartTimeConnection below skips that step
            // for callers that already hold a connection.
            return GetStartTimeInternal(GetConnection(DbHash), measuremenId, ref startTime);
        }

        public static bool GetStartTimeConnection(SQLiteConnection connection, int measuremenId, ref DateTime startTime)
        {
            return GetStartTimeInternal(connection, measuremenId, ref startTime);
        }

        /// <summary>
        /// Prefers measurement.start_time and, when that column is NULL, rebuilds the time from the
        /// database metadata; on any exception startTime is left as passed in and false is
        /// returned.
        /// </summary>
        private static bool GetStartTimeInternal(SQLiteConnection connection, int measuremenId, ref DateTime startTime)
        {
            logger.ConditionalTrace($"> GetStartTimeInternal {measuremenId}");
            bool success = true;
            string queryStarttimes = $@"SELECT start_time FROM measurement WHERE measurement_id={measuremenId}";

            try
            {
                object dbData = RunQuery(connection, queryStarttimes);
                // DBNull marks a row whose start_time column is empty.
                if (dbData == System.DBNull.Value)
                {
                    // No start time filled in, use date and creation time
                    string queryMddate = (string)RunQuery(connection, "SELECT value FROM metadata WHERE key='CreationDate'");
                    string queryTime = (string)RunQuery(connection, "SELECT value FROM metadata WHERE key='CreationTime'");
                    // The creation time keeps its first eight characters after dashes become
                    // colons, so a value like "12-30-45.500" turns into "12:30:45" and is parsed
                    // together with the creation date after a space.
                    startTime = DateTime.Parse(queryMddate + " " + queryTime.Replace("-", ":").Substring(0, 8));
                }
                else
                {
                    // The stored start time must be a string DateTime.Parse accepts under the
                    // current culture, or the exception path returns false.
                    startTime = DateTime.Parse((string)dbData);
                }
                logger.ConditionalTrace($"< GetStartTimeInternal {startTime.ToString()} tasks={startTime}");
            }
            catch (Exception ex)
            {
                // Parse and cast errors land here; startTime is assigned only after a successful
                // parse, so it keeps its previous value.
                success = false;
                logger.Error(ex, "Exception in GetStartTimeInternal");
            }

            return success;
        }

        /// <summary>
        ///     Get the end time, the end time in the measurement table
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measuremenId">measurement number</param>
        /// <param name="endTime">measurement end time</param>
        public static bool GetEndTime(int DbHash, int measuremenId, ref DateTime endTime)
        {
            return GetEndTimeInternal(GetConnection(DbHash), measuremenId, ref endTime);
        }

        public static bool GetEndTimeConnection(SQLiteConnection connection, int measuremenId, ref DateTime endTime)
        {
            return GetEndTimeInternal(connection, measuremenId, ref endTime);
        }

        /// <summary>
        /// Unlike the start time there is no fallback: an empty end_time gives false and leaves
        /// endTime untouched.
        /// </summary>
        private static bool GetEndTimeInternal(SQLiteConnection connection, int measuremenId, ref DateTime endTime)
        {
            logger.ConditionalTrace($"> GetEndTimeInternal {measuremenId}");
            bool success = true;
            string queryEndtimes = $@"SELECT end_time FROM measurement WHERE measurement_id={measuremenId}";

            try
            {
                // Only the end_time column of the measurement row is read.
                object dbData = RunQuery(connection, queryEndtimes);
                // Returns early, so the success flag below is never used on this path.
                if (dbData == System.DBNull.Value)
                {
                    logger.ConditionalTrace($"< GetEndTimeInternal failed to get time");
                    return false;
                }
                // Parsed with the current culture, the same way as the start time.
                endTime = DateTime.Parse((string)dbData);
                success = true;
                logger.ConditionalTrace($"< GetEndTimeInternal {endTime.ToString()} tasks={endTime}");
            }
            catch (Exception ex)
            {
                success = false;
                logger.Error(ex, "Exception in GetEndTimeInternal");
            }
            return success;
        }

        /// <summary>
        ///     Get the duration of the specified measurement
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measuremenId">measurement id</param>
        /// <param name="duration">measurement time</param>
        public static bool GetDuration(int DbHash, int measuremenId, ref TimeSpan duration)
        {
            return GetDurationInternal(GetConnection(DbHash), measuremenId, ref duration);
        }

        public static bool GetDurationConnection(SQLiteConnection connection, int measuremenId, ref TimeSpan duration)
        {
            return GetDurationInternal(connection, measuremenId, ref duration);
        }

        /// <summary>
        /// Subtracts the start time from the end time and, when either is unavailable, uses the
        /// highest point time of the last measurement part as the duration in seconds.
        /// </summary>
        public static bool GetDurationInternal(SQLiteConnection connection, int measuremenId, ref TimeSpan duration)
        {
            logger.ConditionalTrace($"> GetDuration {measuremenId}");
            bool success = true;

            try
            {
                // Both start at DateTime.MinValue; the helpers below leave them unchanged on
                // failure, so MinValue afterwards is the failure signal and their return values
                // are not checked.
                DateTime startTime = new DateTime();
                DateTime endTime = new DateTime();

                // Order does not matter here; the two reads are independent queries on the same
                // connection.
                GetStartTimeInternal(connection, measuremenId, ref startTime);
                GetEndTimeInternal(connection, measuremenId, ref endTime);

                // If either time is missing, end minus start is not computed at all and the point
                // table decides.
                if ((endTime == DateTime.MinValue) || (startTime == DateTime.MinValue))
                {
                    // Endtime not available or corrupt... use time of last point as endtime (seconds)
                    string query = $@"SELECT max(t) FROM point AS p INNER JOIN measurementpart AS mp ON p.measurementpart_id = mp.measurementpart_id WHERE p.measurementpart_id = (SELECT max(measurementpart_id) FROM measurementpart WHERE measurement_id={measuremenId})";
                    // Takes max(t) of points in the part with the highest measurementpart_id of
                    // this measurement, so only the last part counts.
                    object dbData = RunQuery(connection, query);

                    if (dbData == System.DBNull.Value)
                    {
                        return false;
                    }

                    // Example: a largest t of 125.5 gives a duration of 2 minutes 5.5 seconds;
                    // this path returns before the exit trace.
                    double result = Convert.ToDouble(dbData);
                    duration = TimeSpan.FromSeconds(result);
                    return true;
                }

                // A parsed end earlier than the start gives a negative TimeSpan, which is passed
                // through as is.
                duration = endTime - startTime;
                logger.ConditionalTrace($"< GetDuration {duration} start={startTime} end={endTime}");
            }
            catch (Exception ex)
            {
                success = false;
                logger.Error(ex, "Exception in GetDuration");
            }
            return success;
        }

        public static bool GetHighestMeasurementid(int DbHash, ref uint measuremenId)
        {
            logger.ConditionalTrace($"> GetHighestMeasurementid");
            // Looks over every row of the measurement table, independent of any current
            // measurement.
            string query = $"SELECT Max(measurement_id) FROM measurement";
            bool dbResult = ExecuteScalar(DbHash, query, ref measuremenId);
            logger.ConditionalTrace($"< GetHighestMeasurementid {dbResult} measurementid={measuremenId}");
            return dbResult;
        }

        public static bool GetLastRowId(int DbHash, ref uint lastRow)
        {
            logger.ConditionalTrace($"> GetLastRowId");
            // Covers the whole point table across all measurements.
            string query = "SELECT MAX(rowid) FROM point;";
            bool dbResult = ExecuteScalar(DbHash, query, ref lastRow);
            logger.ConditionalTrace($"< GetLastRowId {dbResult} last={lastRow}");
            return dbResult;
        }

        public static bool GetFirstAndLastRowId(int dbHash, int measurementId, ref uint firstRow, ref uint lastRow)
        {
            logger.ConditionalTrace($"> GetFirstAndLastRowId {measurementId}");
            bool dbResult = GetFirstAndLastRowIdInternal(dbHash, measurementId, ref firstRow, ref lastRow, false);
            logger.ConditionalTrace($"< GetFirstAndLastRowId {dbResult} first={firstRow} last={lastRow}");
            return dbResult;
        }

        /// <summary>
        /// Reads the smallest and largest rowid of the measurement's points, either from point or,
        /// when reducedset is true, from point_small matched to point by point_id; the only caller
        /// shown passes false.
        /// </summary>
        private static bool GetFirstAndLastRowIdInternal(int dbHash, int measurementId, ref uint firstRow, ref uint lastRow, bool reducedset)
        {
            bool result;
            // The reduced branch filters by the measurement through the joined point row, so
            // point_small rows without a matching point drop out of the range through the WHERE
            // clause.
            if (reducedset)
            {
                string query = $"SELECT MIN(ps.ROWID) FROM point_small ps LEFT JOIN point p ON p.point_id = ps.point_id WHERE p.measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurementId})";
                result = ExecuteScalar(dbHash, query, ref firstRow);
                query = $"SELECT MAX(ps.ROWID) FROM point_small ps LEFT JOIN point p ON p.point_id = ps.point_id WHERE p.measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurementId})";
                result &= ExecuteScalar(dbHash, query, ref lastRow);
            }
            else
            {
                // The subquery limits points to parts of this measurement; rowids between the two
                // bounds may still include other rows if points were not inserted contiguously.
                string query = $"SELECT MIN(rowid) FROM point WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurementId})";
                result = ExecuteScalar(dbHash, query, ref firstRow);
                // Both bounds are always queried; the result is true only when both succeed.
                query = $"SELECT MAX(rowid) FROM point WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurementId})";
                result &= ExecuteScalar(dbHash, query, ref lastRow);
            }
            return result;
        }

        /// <summary>
        /// Returns the number of points in the specified measurement part
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="part">Id of the measurementpart</param>
        /// <param name="points">Number of points in the measurementpart</param>
        /// <returns></returns>
        public static bool GetNumberOfPointsInPart(int DbHash, uint part, ref uint points)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInPart {part}");
            // part is a measurementpart_id, not a position within the measurement.
            string query = $"SELECT count(*) FROM point AS np WHERE measurementpart_id={part}";
            bool dbResult = ExecuteScalar(DbHash, query, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInPart {dbResult} np={points}");
            return dbResult;
        }

        public static bool GetNumberOfPointsInCycle(int DbHash, uint cycle, ref uint points)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInCycle {cycle}");
            // The filter is only on usercycle, so parts of any measurement that share that user
            // cycle number are counted together.
            string query = $"SELECT count(*) FROM point AS np WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE usercycle={cycle})";
            bool dbResult = ExecuteScalar(DbHash, query, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInCycle {dbResult} np={points}");
            return dbResult;
        }

        public static bool GetNumberOfPointsInLevel(int DbHash, uint level, ref uint points)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInLevel {level}");
            // As with the cycle count, only the level is matched, with no measurement filter.
            string query = $"SELECT count(*) FROM point AS np WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE level={level})";
            bool dbResult = ExecuteScalar(DbHash, query, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInLevel {dbResult} np={points}");
            return dbResult;
        }

        public static bool GetNumberOfPointsInMeasurement(int DbHash, uint measurement, ref uint points)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInMeasurement {measurement}");
            // Counts points of every measurementpart whose measurement_id matches.
            string query = $"SELECT count(*) FROM point AS np WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurement})";
            bool dbResult = ExecuteScalar(DbHash, query, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInMeasurement {dbResult} np={points}");
            return dbResult;
        }

        /// <summary>
        /// Returns the largest point_id in the measurement's last part, or -1 when the query throws
        /// or ExecuteScalar reports failure.
        /// </summary>
        public static int GetMaxPointId(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace($"> GetMaxPointId {measurement_id}");
            // The inner max(measurementpart_id) selects the newest part, so points of earlier
            // parts are not considered.
            string query = $"SELECT max(point_id) FROM point WHERE measurementpart_id=(SELECT max(measurementpart_id) FROM measurementpart WHERE measurement_id={measurement_id})";
            uint tmp = 0;
            bool dbResult = false;

            try
            {
                dbResult = ExecuteScalar(DbHash, query, ref tmp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxPointId");
                return -1;
            }

            logger.ConditionalTrace($"< GetMaxPointId {dbResult} np={tmp}");
            // The uint result is cast to int; -1 is reserved to signal failure to the caller.
            return dbResult == false ? -1 : (int)tmp;
        }

        public static int GetFraPointCount(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace($"> GetMaxPointId {measurement_id}");

            // Counts pointfra rows reached through point and measurementpart, so only points of
            // this measurement that have an entry in pointfra are counted.
            string query = "SELECT count(*) FROM pointfra as pf INNER JOIN point ON point.point_id = pf.point_id " +
                    $"INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {measurement_id}";
            uint tmp = 0;
            bool dbResult = false;

            try
            {
                dbResult = ExecuteScalar(DbHash, query, ref tmp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxPointId");
                return -1;
            }

            logger.ConditionalTrace($"< GetMaxPointId {dbResult} np={tmp}");
            // -1 on failure, otherwise the count.
            return dbResult == false ? -1 : (int)tmp;
        }

        public static int GetHighestFraPoint(int DbHash, int measurement_id)
        {
            return GetHighestFraPointInner(DbHash, measurement_id);
        }

        private static int GetHighestFraPointInner(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace($"> GetHighestFraPointInner {measurement_id}");
            // Takes the largest rowid of the pointfra table itself, not a point_id, for points
            // belonging to this measurement.
            string query = "SELECT max(pf.ROWID) FROM pointfra as pf INNER JOIN point ON point.point_id = pf.point_id " +
                           $"INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {measurement_id}";
            uint tmp = 0;
            bool dbResult = false;

            try
            {
                dbResult = ExecuteScalar(DbHash, query, ref tmp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxPointId");
                return -1;
            }

            logger.ConditionalTrace($"< GetHighestFraPointInner {dbResult} np={tmp}");
            return dbResult == false ? -1 : (int)tmp;
        }

        public static int GetHighestFraPointID(int DbHash, int measurement_id)
        {
            return GetHighestFraPointIDInner(DbHash, measurement_id);
        }

        private static int GetHighestFraPointIDInner(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace($"> GetHighestFraPointIDInner {measurement_id}");
            // Same joins as above but returns the largest point_id referenced from pointfra, so
            // the value can be compared with point ids from GetMaxPointId.
            string query = "SELECT max(pf.point_id) FROM pointfra as pf INNER JOIN point ON point.point_id = pf.point_id " +
                           $"INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {measurement_id}";
            uint tmp = 0;
            bool dbResult = false;

            try
            {
                dbResult = ExecuteScalar(DbHash, query, ref tmp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxPointId");
                return -1;
            }

            logger.ConditionalTrace($"< GetHighestFraPointIDInner {dbResult} np={tmp}");
            return dbResult == false ? -1 : (int)tmp;
        }

        public static int GetMaxFraPointId(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace($"> GetMaxPointId {measurement_id}");

            // Same statement as GetHighestFraPointIDInner, so both return the same value for the
            // same measurement.
            string query = "SELECT max(pf.point_id) FROM pointfra as pf INNER JOIN point ON point.point_id = pf.point_id " +
                           $"INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {measurement_id}";
            uint tmp = 0;
            bool dbResult = false;

            try
            {
                dbResult = ExecuteScalar(DbHash, query, ref tmp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxPointId");
                return -1;
            }

            logger.ConditionalTrace($"< GetMaxPointId {dbResult} np={tmp}");
            return dbResult == false ? -1 : (int)tmp;
        }

        /// <summary>
        /// Returns the number of points in the specified measurement
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="measurement">Id of the measurement</param>
        /// <param name="reducedSet">Reduced set of points</param>
        /// <param name="points">Number of points in the measurement</param>
        public static bool GetNumberOfPointsInMeasurementReduced(int DbHash, uint measurement, ref uint points, bool reducedSet = false)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInMeasurement {measurement}");
            string query = "";
            // The reduced table is used only when asked for and when point_small exists; otherwise
            // the full point table is counted, so the flag is a preference rather than a
            // guarantee.
            if (reducedSet && ExistsTable("point_small", DbHash))
            {
                // point_small is filtered by its own measurement_id column, with no join to
                // measurementpart.
                query = $"SELECT count(*) FROM point_small WHERE measurement_id={measurement}";
            }
            else
            {
                query = $"SELECT count(*) FROM point AS np WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurement})";
            }
            bool dbResult = ExecuteScalar(DbHash, query, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInMeasurement {dbResult} np={points}");
            return dbResult;
        }

        public static bool GetNumberOfPointsInMeasurementPart(int DbHash, uint measurement, ref uint points)
        {
            logger.ConditionalTrace($"> GetNumberOfPointsInMeasurementPart {measurement}");
            // Counts the points of every part of this measurement.
            bool dbResult = GetNumberOfPointsInMeasurement(DbHash, measurement, ref points);
            logger.ConditionalTrace($"< GetNumberOfPointsInMeasurementPart {dbResult} np={points}");
            return dbResult;
        }

        public static bool GetNumberOfChannelsInMeasurement(int DbHash, uint measurement, ref uint channels)
        {
            logger.ConditionalTrace($"> GetNumberOfChannelsInMeasurement {measurement}");
            bool dbResult = false;
            // Set before anything else so callers see one channel even when no connection is
            // found, the query fails or the schema is older.
            channels = 1;
            SQLiteConnection connection = GetConnection(DbHash);
            if (connection != null)
            {
                // Databases below version 7 are treated as single-channel and report success with
                // channels=1.
                int dbVersion = GetDatabaseVersion(connection);
                if (dbVersion >= 7)
                { 
                    string query =
                        $"SELECT max(wexchannel) FROM measurementpart AS np WHERE measurementpart_id IN (SELECT measurementpart_id FROM measurementpart WHERE measurement_id={measurement})";
                    dbResult = ExecuteScalar(DbHash, query, ref channels);
                    // A stored maximum of 0 is raised to 1, while for example 4 stays 4.
                    channels = Math.Max(channels, 1);
                }
                else
                {
                    // Success here means the one-channel default applies, not that a query ran.
                    dbResult = true;
                }
                // With a null connection this trace is skipped and false is returned with channels
                // left at 1.
                logger.ConditionalTrace($"< GetNumberOfChannelsInMeasurement {dbResult} np={channels}");
            }
            return dbResult;
        }

        /// <summary>
        /// Returns the method parameters
        /// </summary>
        /// <param name="dBHash">ID/hash of the database</param>
        /// <param name="measurementId">Measurement ID</param>
        /// <returns></returns>
        public static bool GetMethodParameters(int dBHash, int measurementId, [In, Out, MarshalAs(UnmanagedType.LPArray)] MethodParameter[] parameters)
        {
            logger.ConditionalTrace("> GetMethodParameters");
            bool success = true;
            try
            {
                var connection = GetConnection(dBHash);

                // Checks sqlite_master first so a database without a method table returns false
                // instead of throwing on the next query.
                string query = @"SELECT name FROM sqlite_master WHERE type='table' AND name='method'";
                object dbData = RunQuery(connection, query);

                if (Convert.ToString(dbData) != "method")
                    return false;

                // Rows come back in the order SQLite returns them, and each fills the next array
                // slot.
                query = $"SELECT k, v FROM method WHERE measurement_id = {measurementId}";

                using (SQLiteCommand sql_cmd = new SQLiteCommand(query, connection))
                {
                    int index = 0;
                    SQLiteDataReader sqlite_datareader = sql_cmd.ExecuteReader();
                    while (sqlite_datareader.Read())
                    {
                        // The caller must pass an array with at least as many slots as rows, for
                        // example sized from GetMethodParameterCount; a shorter array throws here,
                        // is caught, and the slots already written stay filled.
                        parameters[index] = new MethodParameter
                        {
                            Key = sqlite_datareader.GetString(0),
                            Value = sqlite_datareader.GetString(1)
                        };

                        index += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMethodParameters");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// count is set to 0 up front so it holds a defined value even when the query throws and
        /// false is returned.
        /// </summary>
        public static bool GetMethodParameterCount(int dBHash, int measurementId, out int count)
        {
            logger.ConditionalTrace("> GetMethodParameters");
            count = 0;
            bool success = true;
            try
            {
                var connection = GetConnection(dBHash);

                string query = $"SELECT count(*) FROM method WHERE measurement_id = {measurementId}";

                using (SQLiteCommand sql_cmd = new SQLiteCommand(query, connection))
                {
                    // Counts the same rows GetMethodParameters would read for this measurement.
                    count = Convert.ToInt32(sql_cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMethodParameters");
                success = false;
            }

            return success;
        }

        public static string GetInfoMethodParametersForTask(int dBHash, int measurementId, int task, string[] parameters)
        {
            logger.ConditionalTrace("> GetInfoMethodParametersForTask");
            string result = string.Format("{0}", task);
            try
            {
                var connection = GetConnection(dBHash);

                // Each name becomes a key of the form name[task], with single quotes doubled so
                // the name stays inside the SQL string literal; for task 2 and names E and t the
                // keys are E[2] and t[2].
                var queries = parameters.Select(x => string.Format("SELECT v FROM method WHERE measurement_id={0} AND k='{1}[{2}]'", measurementId, x?.Replace("'", "''"), task)).ToList();
                RunQuerySet(connection, queries, x =>
                {
                    // Missing or NULL values are skipped without a placeholder, so later values
                    // shift left; with values 0.5 and 10 the line reads "2", tab, "0.5", tab,
                    // "10".
                    if ((x != null) && (x != DBNull.Value))
                    {
                        result += "\t" + Convert.ToString(x);
                    }
                });

                // The newline is added only when every query succeeded; after an exception the
                // partial line is returned without it.
                result += Environment.NewLine;
            }
            catch (Exception ex)
            {
                // Logged at trace level only, so failures here do not show as errors.
                logger.ConditionalTrace(ex, "Exception in GetInfoMethodParametersForTask");
            }

            logger.ConditionalTrace("< GetInfoMethodParametersForTask");
            return result;
        }

        /// <summary>
        /// Get method key parameters
        /// </summary>
        /// <param name="dBHash">ID/hash of the database</param>
        /// <param name="measurementId">Measurement ID</param>
        /// <returns></returns>
        public static bool GetKeyMethodParameters(int dBHash, int measurementId, [In, Out, MarshalAs(UnmanagedType.LPArray)] MethodParameter[] parameters, uint decimalPlaces)
        {
            logger.ConditionalTrace("> GetKeyMethodParameters");

            bool success = false;
            try
            {
                SQLiteConnection connection = GetConnection(dBHash);

                if (connection != null)
                {
                    // Measurement details are loaded into the cached list on first use, and the
                    // lookup on the next line relies on that having succeeded.
                    if (!DbConnectionList[dBHash].Measurement.ContainsKey(measurementId))
                    {
                        InitDatabaseInfo(dBHash, measurementId);
                    }
                    MeasurementData mdata = DbConnectionList[dBHash].Measurement[measurementId];

                    // The key names and their formatting come from the method and technique ids of
                    // the cached measurement, and each name fills the array slot with the same
                    // index.
                    List<MethodParameterUnit> l = GetKeyMethodParameterNames(mdata.MethodId, mdata.TechniqueId);
                    for (int i = 0; i < l.Count; i++)
                    {
                        //special cases
                        if (l[i].Name == "Frequencies.freq[N]")
                        {
                            // The [N] placeholder is replaced with whatever sits in parameters[1];
                            // if this name comes after index 1, that slot has already been
                            // overwritten by this loop, so the value written there is used rather
                            // than the caller's.
                            l[i].Name = "Frequencies.freq[" + parameters[1].Value + "]";
                        }
                        else if (l[i].Name == "I_Frequencies.freq[N]")
                        {
                            l[i].Name = "I_Frequencies.freq[" + parameters[1].Value + "]";
                        }
                        string value = GetMethodParam(connection, measurementId, l[i].Name);
                        // The caller's array needs at least as many slots as there are key names;
                        // an overflow throws, is caught below and returns false.
                        parameters[i] = new MethodParameter
                        {
                            Key = l[i].Name,
                            Value = l[i].FormatValue(value, decimalPlaces)
                        };
                    }
                    // Reached only with a live connection and after every key name was written.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetKeyMethodParameters");
            }

            logger.ConditionalTrace($"< GetKeyMethodParameters {success.ToString()}");
            return success;
        }

        /// <summary>
        /// Returns the cycles, level and usercycle of the last measurement part
        /// </summary>
        /// <param name="dbHash"></param>
        /// <param name="cycle">Cycle for the current point</param>
        /// <param name="level">Level for the current point</param>
        /// <param name="usercycle">User cycle</param>
        /// <returns></returns>
        public static bool GetMaxMethodSet(int dbHash, int measurementID, ref int cycle, ref int level, ref int usercycle)
        {
            logger.ConditionalTrace("> GetMaxMethodSet");
            bool success = false;
            try
            {
                // Reads the row of the part with the highest measurementpart_id of this
                // measurement, that is the newest part.
                string query = $"SELECT cycle, level, usercycle FROM measurementpart WHERE measurement_id ={measurementID} AND measurementpart_id=(SELECT max(measurementpart_id) FROM measurementpart WHERE measurement_id={measurementID})";
                int queryCycle = 0;
                int queryLevel = 0;
                int queryUserCycle = 0;
                RunQueryReader(GetConnection(dbHash), query, reader =>
                {
                    // With no parts the locals stay 0, so cycle, level and usercycle are all set
                    // to 0 and success is still true.
                    if (reader.Read())
                    {
                        queryCycle = reader.GetInt32(0);
                        queryLevel = reader.GetInt32(1);
                        queryUserCycle = reader.GetInt32(2);
                    }
                });
                // The ref arguments are assigned only after the query finishes, so on an exception
                // the caller's values are kept.
                cycle = queryCycle;
                level = queryLevel;
                usercycle = queryUserCycle;
                success = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetMaxMethodSet");
                // A NULL in any of the three columns makes GetInt32 throw, which ends here with
                // false.
                return false;
            }

            string sLogmessage = $"< GetMaxMethodSet cycle={cycle}, level={level}, charge cycle={usercycle}";
            logger.ConditionalTrace(sLogmessage);
            return success;
        }

    }
}
