/*
 * Reads and writes measurement and analysis records in SQLite files, each reached through an
 * integer handle that OpenDB takes from the connection's hash code and registers in
 * DbConnectionList. A caller opens a file with one of the OpenDBHash variants and passes the
 * handle to the analog, analysis and peak methods. Those methods fetch the connection through
 * GetConnection, or GetCalcDBConnection for the companion calc database, and the caller ends with
 * CloseDBHash. Opening with initialisation runs InitDatabaseInfo, which builds a MeasurementData
 * from the method table and then adds part flags, finished state and last-calculated point ids.
 * Most query and write methods catch exceptions, log them, and report failure through a false or
 * zero return; string arguments are marshalled as BStr for an unmanaged caller.
 */
using CyvaLix.DataTransform.Class;
using CyvaLix.DataTransform.Interfaces;
using CyvaLix.DataTransform.Service;
using MathNet.Numerics.LinearAlgebra;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CyvaLix
{
    public static partial class Database
    {
        private static SQLiteConnection ConfigDBConnection;
        #region Analog data

        /// <summary>
        /// Counts analog rows whose point_id lies in the inclusive range pointid_S to pointid_E.
        /// The count goes into querySize, and the result of ExecuteScalar is returned as the
        /// success flag. For example, S=10 and E=12 builds "point_id &gt;= 10 and analog.point_id
        /// &lt;= 12", so points 10, 11 and 12 are counted.
        /// </summary>
        public static bool AnalogDataCount(int dbHash, uint pointid_S, uint pointid_E, ref uint querySize)
        {
            logger.ConditionalTrace("> Test1");
            string sqlstr = "SELECT Count(analog.point_id) from analog ";
            sqlstr += "where ";
            sqlstr += "analog.point_id >= ";
            sqlstr += pointid_S.ToString();
            sqlstr += " and ";
            sqlstr += "analog.point_id <= ";
            sqlstr += pointid_E.ToString();

            var r = ExecuteScalar(dbHash, sqlstr, ref querySize);


            logger.ConditionalTrace("< Test1 {0} size={1}", r.ToString(), querySize);
            return r;
        }
        /// <summary>
        /// Fills the caller's array with one record per analog row in the inclusive point range,
        /// taking X from point and cycle and measurementpart id from measurementpart. The array
        /// needs one element for each returned row; AnalogDataCount with the same bounds counts the
        /// analog rows. length is reset to zero on entry and only serves as the write index.
        /// </summary>
        public static bool AnalogDataRead(int dbHash, int PointS, int PointE, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] GarteniaAnalogData[] unmanagedArray, uint length)
        {
            logger.ConditionalTrace("> AnalogDataRead {0} - {1}", PointS, PointE);
            length = 0;
            var RetVal = false;
            try
            {
                var connection = GetConnection(dbHash);
                if(connection != null)
                {
                    // The LEFT OUTER JOINs keep an analog row even when no point or
                    // measurementpart matches, and that row then carries null columns. Reading
                    // such a null with GetInt32 or GetDouble throws, so the loop stops and control
                    // reaches the catch with a false result, leaving the earlier elements already
                    // filled.
                    var sql = string.Format("SELECT analog.point_id, measurementpart.cycle, measurementpart.measurementpart_id, analog.channel, analog.e, point.x FROM analog LEFT OUTER JOIN point ON analog.point_id = point.point_id LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE analog.Point_Id >= {0} and analog.Point_Id <= {1}", PointS, PointE);
                    using(var cmd = new SQLiteCommand(sql, connection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                        while(reader.Read())
                        {
                            unmanagedArray[length].pointid = reader.GetInt32(0);
                            unmanagedArray[length].cycle = reader.GetInt32(1);
                            // The level field receives measurementpart_id, not a separate level
                            // column.
                            unmanagedArray[length].level = reader.GetInt32(2);
                            unmanagedArray[length].channel = reader.GetInt32(3);
                            unmanagedArray[length].E = reader.GetDouble(4);
                            unmanagedArray[length].X = reader.GetDouble(5);
                            length++;
                        }
                    // Success does not depend on any row being found: an empty range still returns
                    // true with nothing written.
                    RetVal = true;
                }
            }
            catch(Exception ex)
            {

                logger.Fatal(ex, "Exception in AnalogDataRead");

            }
            logger.ConditionalTrace("< AnalogDataRead {0}", RetVal.ToString());
            return RetVal;
        }
        #endregion
        #region Analysis

        /// <summary>
        /// Routes to the calc database or the idf database; only the calc analysis table provides a
        /// fit id and a part id.
        /// </summary>
        public static bool AnalysisRead(int dbHash, bool CalcDb, int anaId, ref int FitId, ref int measId, ref int partId, ref int typeId, ref uint RowCount, [MarshalAs(UnmanagedType.BStr)] ref string desc)
        {
            if(CalcDb) return AnalysisReadCalc(dbHash, anaId, ref FitId, ref measId, ref partId, ref typeId, ref RowCount, ref desc);
            else return AnalysisReadIdf(dbHash, anaId, ref FitId, ref measId, ref partId, ref typeId, ref RowCount, ref desc);
        }

        /// <summary>
        /// Reads one analysis header from the idf database and counts its analysis_data rows. FitId
        /// and partId are set to 0 because this query does not select them. The result is true only
        /// when the header row exists.
        /// </summary>
        public static bool AnalysisReadIdf(int dbHash, int anaId, ref int FitId, ref int measId, ref int partId, ref int typeId, ref uint RowCount, [MarshalAs(UnmanagedType.BStr)] ref string desc)
        { 
            logger.ConditionalTrace("> AnalysisReadIdf {0}", anaId);
            var RetVal = false;
            try
            {
                var connection = GetConnection(dbHash);
                if(connection != null)
                {
                    var sql = string.Format("SELECT analysis_id, measurement_id, description, type FROM analysis WHERE analysis_id={0}", anaId);
                    using(var cmd = new SQLiteCommand(sql, connection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // When no header row exists, the ref values keep whatever the caller
                        // passed in and RetVal stays false, but the row count below is still
                        // queried.
                        if(reader.Read())
                        {
                            int id = reader.GetInt32(0);
                            FitId = 0;
                            measId = reader.GetInt32(1);
                            partId = 0;
                            desc = reader.GetString(2);
                            typeId = reader.GetInt32(3);
                            RetVal = true;
                        }
                        sql = string.Format("SELECT count(*) from analysis_data WHERE analysis_id = {0}", anaId);
                        // ExecuteScalar resolves the handle again and counts the key/value rows in
                        // the idf file. It runs even when the header is missing, in which case
                        // RowCount becomes 0.
                        ExecuteScalar(dbHash, sql, ref RowCount);
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisReadIdf");
            }
            logger.ConditionalTrace("< AnalysisReadIdf {0}", RetVal.ToString());
            return RetVal;
        }
        /// <summary>
        /// Works like AnalysisReadIdf but reads from the calc connection. It also fills FitId and
        /// partId from the analysisfit_id and measurementpart_id columns, and counts rows through
        /// ExecuteScalarCalc.
        /// </summary>
        public static bool AnalysisReadCalc(int dbHash, int anaId, ref int FitId, ref int measId, ref int partId, ref int typeId, ref uint RowCount, [MarshalAs(UnmanagedType.BStr)] ref string desc)
        {
            logger.ConditionalTrace("> AnalysisReadCalc {0}", anaId);
            var RetVal = false;
            try
            {
                var connection = GetCalcDBConnection(dbHash);
                if(connection != null)
                {
                    var sql = string.Format("SELECT analysis_id, analysisfit_id, measurement_id, measurementpart_id, description, type FROM analysis WHERE analysis_id={0}", anaId);
                    using(var cmd = new SQLiteCommand(sql, connection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            int id = reader.GetInt32(0);
                            FitId = reader.GetInt32(1);
                            measId = reader.GetInt32(2);
                            partId = reader.GetInt32(3);
                            desc = reader.GetString(4);
                            typeId = reader.GetInt32(5);
                            RetVal = true;
                        }
                        sql = string.Format("SELECT count(*) from analysis_data WHERE analysis_id = {0}", anaId);
                        ExecuteScalarCalc(dbHash, sql, ref RowCount);
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in Calc");
            }
            logger.ConditionalTrace("< AnalysisReadCalc {0}", RetVal.ToString());
            return RetVal;
        }
        /// <summary>
        /// Routes the write to the calc database or the idf database and returns the analysis id
        /// that was written, or 0 when the write failed.
        /// </summary>
        public static uint AnalysisWrite(int dbHash, bool calcDb, int anaId, int measId, int partId, int anaType, int pntS, int pntE, [MarshalAs(UnmanagedType.BStr)] string desc)
        {
            if(calcDb) return AnalysisWriteCalc(dbHash, anaId, measId, partId, anaType, pntS, pntE, desc);
            else return AnalysisWriteIdf(dbHash, anaId, measId, partId, anaType, pntS, pntE, desc);
        }
        /// <summary>
        /// With anaId equal to -1 this inserts a new idf analysis row and lets the database assign
        /// its key. Any other anaId writes through INSERT OR REPLACE, so an existing row with that
        /// id is overwritten. Only the measurement id, description and type are stored in the idf
        /// row.
        /// </summary>
        public static uint AnalysisWriteIdf(int dbHash, int anaId, int measId, int partId, int anaType, int pntS, int pntE, [MarshalAs(UnmanagedType.BStr)] string desc)
        {
            logger.ConditionalTrace("> AnalysisWriteIdf {0}", anaId);
            uint ana_id = 0;
            try
            {
                var connection = GetConnection(dbHash);
                if(connection != null)
                {
                    string sql = string.Empty;
                    if(anaId == -1)
                    {
                        sql = "INSERT INTO analysis(measurement_id,description,type) VALUES (@measurement_id,@description,@type)";
                    }
                    else
                    {
                        sql = "INSERT OR REPLACE INTO analysis(analysis_id,measurement_id,description,type) VALUES (@analysis_id,@measurement_id,@description,@type)";
                    }

                    logger.ConditionalTrace("> AnalysisWriteIdf SQL {0}", sql);

                    using(var cmd = new SQLiteCommand(sql, connection))
                    {
                        if(anaId != -1)
                            cmd.Parameters.Add("@analysis_id", DbType.Int32).Value = anaId;
                        cmd.Parameters.Add("@measurement_id", DbType.Int32).Value = measId;
                        cmd.Parameters.Add("@description", DbType.String).Value = desc;
                        cmd.Parameters.Add("@type", DbType.String).Value = anaType;
                        cmd.ExecuteNonQuery();
                    }
                    // For a new row, the id that is returned is the largest analysis_id read back
                    // right after the insert.
                    if(anaId == -1)
                        ExecuteScalar(dbHash, "SELECT MAX(analysis_id) FROM analysis", ref ana_id);
                    else
                        ana_id = Convert.ToUInt32(anaId);
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisWriteIdf");
            }
            logger.ConditionalTrace("< AnalysisWriteIdf {0}", ana_id.ToString());
            return ana_id;
        }
        /// <summary>
        /// Always inserts a new row in the calc database; anaId is stored as analysisfit_id and not
        /// used as the row key. The point range is stored along with the measurement and part ids.
        /// The returned id is the largest analysis_id after the insert, or 0 on failure.
        /// </summary>
        public static uint AnalysisWriteCalc(int dbHash, int anaId, int measId, int partId, int anaType, int pntS, int pntE, [MarshalAs(UnmanagedType.BStr)] string desc)
        {
            logger.ConditionalTrace("> AnalysisWriteCalc {0}", anaId);
            uint ana_id = 0;
            try
            {
                var connection = GetCalcDBConnection(dbHash);
                if(connection != null)
                {
                    string sql = "INSERT INTO analysis(analysisfit_id,measurement_id,measurementpart_id,description,type,point_start,point_end) VALUES (@analysisfit_id,@measurement_id,@measurementpart_id,@description,@type,@point_start,@point_end)";

                    using(var cmd = new SQLiteCommand(sql, connection))
                    {
                        cmd.Parameters.Add("@analysisfit_id", DbType.Int32).Value = anaId;
                        cmd.Parameters.Add("@measurement_id", DbType.Int32).Value = measId;
                        cmd.Parameters.Add("@measurementpart_id", DbType.Int32).Value = partId;
                        cmd.Parameters.Add("@description", DbType.String).Value = desc;
                        cmd.Parameters.Add("@type", DbType.String).Value = anaType;
                        cmd.Parameters.Add("@point_start", DbType.String).Value = pntS;
                        cmd.Parameters.Add("@point_end", DbType.String).Value = pntE;
                        cmd.ExecuteNonQuery();
                    }
                    ExecuteScalarCalc(dbHash, "SELECT MAX(analysis_id) FROM analysis", ref ana_id);
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisWriteCalc");
            }
            logger.ConditionalTrace("< AnalysisWriteCalc {0}", ana_id.ToString());
            return ana_id;
        }
        /// <summary>
        /// Joins every k and v of one analysis into two parallel semicolon-separated strings, in
        /// the order the reader returns them. For example, rows (a,1) and (b,2) give valK "a;b" and
        /// valV "1;2". The thread culture is switched to en-US and stays that way after the method
        /// returns.
        /// </summary>
        public static bool AnalysisDataRead(int dbHash, bool CalcDb, int anaId, [MarshalAs(UnmanagedType.BStr)] ref string valK, [MarshalAs(UnmanagedType.BStr)] ref string valV)
        {
            logger.ConditionalTrace("> AnalysisDataRead {0}", anaId);
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var RetVal = false;
            try
            {
                SQLiteConnection connection = null;
                if(CalcDb)
                    connection = GetCalcDBConnection(dbHash);
                else
                    connection = GetConnection(dbHash);
                if(connection != null)
                {
                    var sql = string.Format("SELECT k, v FROM analysis_data WHERE analysis_id={0}", anaId);
                    using(var cmd = new SQLiteCommand(sql, connection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Both outputs are reset here, so an analysis with no rows yields two
                        // empty strings and still returns true.
                        valK = string.Empty;
                        valV = string.Empty;
                        while(reader.Read())
                        {
                            valK += reader.GetString(0);
                            valK += ";";
                            valV += reader.GetString(1);
                            valV += ";";
                        }
                        // Removes the separator that follows the last item. A value that itself
                        // ends in ';' loses those characters as well.
                        valK = valK.TrimEnd(';');
                        valV = valV.TrimEnd(';');
                    }
                    RetVal = true;
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisDataRead");
            }
            logger.ConditionalTrace("< AnalysisDataRead {0} {1} {2}", RetVal.ToString(), valK.ToString(), valV.ToString());
            return RetVal;
        }
        /// <summary>
        /// Splits valK and valV on ';' and stores each key with the value at the same index, all in
        /// one multi-row INSERT. Keys and values go in as parameters, while AnaId is written into
        /// the SQL text. An empty valK splits into one empty key, so one row is still inserted.
        /// </summary>
        public static bool AnalysisDataWrite(int dbHash, bool CalcDb, int AnaId, [MarshalAs(UnmanagedType.BStr)] string valK, [MarshalAs(UnmanagedType.BStr)] string valV)
        {
            logger.ConditionalTrace("> AnalysisDataWrite {0}", AnaId);
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var RetVal = false;
            try
            {
                SQLiteConnection connection = null;
                if(CalcDb)
                    connection = GetCalcDBConnection(dbHash);
                else
                    connection = GetConnection(dbHash);
                if(connection != null)
                {
                    string[] k = valK.Split(new char[] { ';' });
                    string[] v = valV.Split(new char[] { ';' });

                    var sql = "INSERT INTO analysis_Data(analysis_id, k, v) VALUES ";
                    // For AnaId 5 and two keys this builds "VALUES (5,@k0,@v0), (5,@k1,@v1), ".
                    // The trims below then remove the trailing comma and space.
                    for(int i = 0; i < k.Length; i++)
                    {
                        sql += "(";
                        sql += AnaId;
                        sql += ",";
                        sql += "@k" + i;
                        sql += ",";
                        sql += "@v" + i;
                        sql += "), ";
                    }
                    // Whitespace is trimmed first so that the final comma becomes the last
                    // character, which TrimEnd(',') then removes.
                    sql = sql.TrimEnd();
                    sql = sql.TrimEnd(',');

                    logger.ConditionalTrace("> AnalysisDataWrite {0}", sql);

                    using(var cmd = new SQLiteCommand(sql, connection))
                    {
                        // If valV has fewer items than valK, v[i] throws IndexOutOfRangeException
                        // before the statement runs, so no row is written and the result is false.
                        // Extra values beyond the key count are ignored.
                        for(int i = 0; i < k.Length; i++)
                        {
                            cmd.Parameters.AddWithValue("@k" + i, k[i]);
                            cmd.Parameters.AddWithValue("@v" + i, v[i]);
                        }
                        cmd.ExecuteNonQuery();
                        RetVal = true;
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisDataWrite");
            }
            logger.ConditionalTrace("< AnalysisDataWrite {0}", RetVal.ToString());
            return RetVal;
        }

        /// <summary>
        /// Counts the joined rows for the measurement's type 5 analyses: one for each analysis_data
        /// row, plus one for each type 5 analysis that has no data. Because AnalysisPeakRead skips
        /// those empty rows, this count can be higher than the number of pairs it returns.
        /// </summary>
        public static bool AnalysisPeakCount(int dbHash, uint measId, ref uint querySize)
        {
            logger.ConditionalTrace("> AnalysisPeakCount");
            var sqlstr = string.Format("SELECT Count(analysis.analysis_id) FROM analysis LEFT OUTER JOIN analysis_data ON analysis.analysis_id = analysis_data.analysis_id WHERE analysis.measurement_id = {0} AND analysis.type = 5", measId);
            var r = ExecuteScalar(dbHash, sqlstr, ref querySize);
            logger.ConditionalTrace("< AnalysisPeakCount {0} size={1}", r.ToString(), querySize);
            return r;
        }
        /// <summary>
        /// Collects the k/v pairs of every type 5 analysis of a measurement into two parallel
        /// semicolon-separated strings. Pairs are ordered by key, so pairs from different analyses
        /// are mixed together by key. Like AnalysisDataRead, it sets the thread culture to en-US.
        /// </summary>
        public static bool AnalysisPeakRead(int dbHash, int measId, [MarshalAs(UnmanagedType.BStr)] ref string valK, [MarshalAs(UnmanagedType.BStr)] ref string valV)
        {
            logger.ConditionalTrace("> AnalysisPeakRead {0}", measId);
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var RetVal = false;
            try
            {
                var connection = GetConnection(dbHash);
                if(connection != null)
                {
                    // The LEFT OUTER JOIN returns a row for a type 5 analysis that has no data.
                    // Such rows have a null K and are skipped.
                    var sql = string.Format("SELECT analysis_data.K, analysis_data.V FROM analysis LEFT OUTER JOIN analysis_data ON analysis.analysis_id = analysis_data.analysis_id WHERE analysis.measurement_id = {0} AND analysis.type = 5 ORDER BY analysis_data.k", measId);
                    using(var cmd = new SQLiteCommand(sql, connection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        valK = string.Empty;
                        valV = string.Empty;
                        while(reader.Read())
                        {
                            if(reader.IsDBNull(0))
                                continue;
                            valK += reader.GetString(0);
                            valK += ";";
                            valV += reader.GetString(1);
                            valV += ";";
                        }
                        valK = valK.TrimEnd(';');
                        valV = valV.TrimEnd(';');
                    }
                    RetVal = true;
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in AnalysisPeakRead");
            }
            logger.ConditionalTrace("< AnalysisPeakRead {0}", RetVal.ToString());
            return RetVal;
        }
        #endregion


        /// <summary>
        /// Opens a file, or reuses it if already open, and initialises the info for all its
        /// measurements.
        /// </summary>
        public static bool OpenDBHash([MarshalAs(UnmanagedType.BStr)] string filename, out int DbHash)
        {
            return OpenDB(filename, out DbHash, true);
        }
        /// <summary>
        /// Opens a file, or reuses it if already open, without reading any measurement info.
        /// </summary>
        public static bool OpenDBHashNoInit([MarshalAs(UnmanagedType.BStr)] string filename, out int DbHash)
        {
            return OpenDB(filename, out DbHash, false);
        }
        /// <summary>
        /// Opens a file and initialises the info for the given measurement only.
        /// </summary>
        public static bool OpenDBHashSingleID([MarshalAs(UnmanagedType.BStr)] string filename, int measurementID, out int DbHash)
        {
            return OpenDB(filename, out DbHash, true, measurementID);
        }
        /// <summary>
        /// Reports only whether the handle is registered; it does not check the state of the
        /// connection.
        /// </summary>
        public static bool DatabaseConnectionCheck(int DbHash)
        {
            return DbConnectionList.ContainsKey(DbHash);
        }
        /// <summary>
        /// Returns the existing handle when exactly one registered connection has this file name,
        /// and opens a new connection when none has. Two or more matches are logged as an error and
        /// return false with DbHash -1. Initialisation runs only for a newly opened connection, not
        /// for a reused one.
        /// </summary>
        private static bool OpenDB(string filename, out int DbHash, bool InitDb, int measurementID = -1)
        {
            logger.ConditionalTrace("> OpenDB {0} {1}", filename, measurementID);
            var RetVal = false;
            DbHash = -1;
            try
            {
                // The query is lazy, so each Count() call below walks DbConnectionList again. It
                // compares the requested filename with the FileName reported by each connection.
                var duplicateCheck = DbConnectionList.Where((d) => d.Value.DBConnection.FileName == filename).Select((d) => d.Key);
                if(duplicateCheck.Count() == 1)
                {
                    logger.ConditionalTrace("Already open");
                    DbHash = duplicateCheck.Single();
                    RetVal = true;
                }
                else if(duplicateCheck.Count()==0)
                {
                    // Foreign keys are requested in the connection string. The StateChange handler
                    // is attached before Open so that it also runs for this first transition to
                    // open.
                    var connStr = new SQLiteConnectionStringBuilder() { Version = 3, DataSource = filename, ForeignKeys = true };
                    var connection = new SQLiteConnection(connStr.ConnectionString);
                    connection.StateChange += ForeignKeysOn;
                    connection.Open();
                    // The handle is the connection object's hash code, and every other method uses
                    // it as the dbHash key.
                    DbHash = connection.GetHashCode();
                    DbConnectionList.TryAdd(DbHash, new GarteniaDatabaseInfo() { DBConnection = connection });
                    if(InitDb)
                    {
                        // A measurementID above -1 restricts initialisation to that one
                        // measurement; -1, the default, selects the other overload.
                        if(measurementID > -1)
                        {
                            InitDatabaseInfo(DbHash, measurementID);
                        }
                        else
                        {
                            InitDatabaseInfo(DbHash);
                        }
                    }

                    RetVal = true;
                }
                else
                {
                    logger.Error("Found duplicate entries of {0}", filename);
                }
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in OpenDB");
            }
            logger.ConditionalTrace("< OpenDB {0}", RetVal.ToString());
            return RetVal;
        }
        /// <summary>
        /// Removes the handle from the list first and then closes its connection. An unknown handle
        /// leaves connection null, so nothing is closed and the result is still true.
        /// </summary>
        public static bool CloseDBHash(int DbHash)
        {
            logger.ConditionalTrace("> CloseDBHash");
            var RetVal = false;
            try
            {
                GarteniaDatabaseInfo connection;
                DbConnectionList.TryRemove(DbHash, out connection);
                connection?.DBConnection.Close();
                RetVal = true;
            }
            catch(Exception ex)
            {
                logger.Fatal(ex, "Exception in CloseDBHash");
            }
            logger.ConditionalTrace("< CloseDBHash {0}", RetVal.ToString());
            return RetVal;
        }
        /// <summary>
        /// Builds the MeasurementData for one measurement and then enriches it. GetDataPartsID adds
        /// flags, end_time sets Finished, then the cycliscan and mixed-mode data are loaded, and
        /// the calc file supplies the last calculated point ids. This order matters: GetDataPartsID
        /// returns early and the end_time loop indexes di.Measurement, so both depend on the entry
        /// added by the first query.
        /// </summary>
        static private void InitDatabaseInfo(int dbHash, int measurementID)
        {
            logger.ConditionalTrace("> InitDatabaseInfo with measurementID {0}", dbHash);
            try
            {
                // An unregistered handle makes this indexer throw KeyNotFoundException, which the
                // catch below logs.
                GarteniaDatabaseInfo di = DbConnectionList[dbHash];
                if(di != null && DatabaseHasTable(di.DBConnection, "method"))
                {
                    // The MAX(CASE ...) expressions turn the key/value rows into one row with
                    // Method, Technique and BiStat columns, and any missing key becomes ''. For
                    // example, rows (Method,A) and (Technique,B) give Method A, Technique B and
                    // BiStat ''. With no GROUP BY the query always returns one row, and when no
                    // method rows exist its columns are null, so GetInt32 throws into the catch.
                    var sql = string.Format(@"SELECT m.measurement_id,
                                    MAX(CASE WHEN m.k = 'Method' THEN m.v ELSE '' END) AS 'Method',
	                                MAX(CASE WHEN m.k = 'Technique' THEN m.v ELSE '' END) AS 'Technique',
                                    MAX(CASE WHEN m.k = 'BiStat' THEN m.v ELSE '' END) AS 'BiStat'
                                FROM method m
                                WHERE m.measurement_id={0}", measurementID);
                    using(var cmd = new SQLiteCommand(sql, di.DBConnection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                        while(reader.Read())
                        {
                            int measurement_id = reader.GetInt32(0);
                            string method = reader.GetString(1);
                            string technique = reader.GetString(2);
                            string BiStat = reader.GetString(3);

                            // BiStat counts as set only when it is exactly the string "true".
                            DataMeaningType dataMeaning = TranslateDataMeaning(method, technique, BiStat == "true");
                            // A value of -1 in the LastCalculated fields means nothing has been
                            // calculated yet. Finished starts as false until the end_time check
                            // below.
                            MeasurementData measurement = new MeasurementData
                            {
                                DataMeaning = dataMeaning,
                                Method = method,
                                Technique = technique,
                                Finished = false,
                                LastCalculatedPointID = -1,
                                LastCalculatedHarmonicPointID = -1,
                                LastCalculatedUserCycle = -1,
                                DataParts = ExtraDataParts.None,
                                NumberOfAnalogInputs = 0
                            };

                            // If this measurement id is already present, TryAdd keeps the existing
                            // entry.
                            di.Measurement.TryAdd(measurement_id, measurement);
                        }
                    GetDataPartsID(dbHash, measurementID);
                    sql = string.Format(@"SELECT measurement_id, end_time FROM measurement WHERE measurement_id={0}", measurementID);
                    using(var cmd = new SQLiteCommand(sql, di.DBConnection))
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                        while(reader.Read())
                        {
                            int measurement_id = reader.GetInt32(0);
                            // A measurement counts as finished once its end_time is not null.
                            bool fin = !reader.IsDBNull(1);
                            di.Measurement[measurement_id].Finished = fin;
                        }
                    // Cycliscan data is loaded only when at least one measurement was registered
                    // above.
                    if(di.Measurement.Count > 0 &&  IsCycliscanMethod(dbHash, measurementID))
                    {
                        GetCycliScanData(dbHash, measurementID);
                    }
                    GetMixedModeData(dbHash, measurementID);
                    //Check for CalcDb to contain calculated values
                    if(File.Exists(di.DBConnection.FileName.Replace(".idf", ".calc")))
                    {
                        SQLiteConnection calcCon = GetCalcDBConnection(dbHash);
                        if(ExistsTable("calculated",calcCon))
                        {
                            sql = @"SELECT MAX(point_id) FROM calculated";
                            using(var cmd = new SQLiteCommand(sql, calcCon))
                            {
                                object res = cmd.ExecuteScalar();
                                // MAX over an empty table returns DBNull. In that case the
                                // LastCalculated values keep their -1 defaults.
                                if(res != null && DBNull.Value != res)
                                {
                                    int lastpoint_id = Convert.ToInt32(res);
                                    // The calculated table is not filtered by measurement, so the
                                    // same last point id is applied to every measurement in this
                                    // entry.
                                    foreach(var item in di.Measurement)
                                    {
                                        item.Value.LastCalculatedPointID = lastpoint_id;
                                    }
                                }
                            }
                        }
                        if(ExistsTable("harmonics", calcCon))
                        {
                            sql = @"SELECT MAX(point_id) FROM harmonics";
                            using(var cmd = new SQLiteCommand(sql, calcCon))
                            {
                                object res = cmd.ExecuteScalar();
                                if(res != null && DBNull.Value != res)
                                {
                                    int lastpoint_id = Convert.ToInt32(res);
                                    // The harmonics maximum is applied only to the requested
                                    // measurement.
                                    di.Measurement[measurementID].LastCalculatedHarmonicPointID = lastpoint_id;
                                }
                            }
                        }
                        // The calc connection opened above is closed once both maxima have been
                        // read.
                        calcCon.Close();
                    }
                }
                else
                {
                    logger.ConditionalTrace("< InitDatabaseInfo NO INFO {0}", dbHash);
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex, "< InitDatabaseInfo with measurementID {0}", dbHash);
            }
            logger.ConditionalTrace("< InitDatabaseInfo {0}", dbHash);
        }


        /// <summary>
        /// Sets ExtraDataParts flags on a registered measurement with bitwise OR, and each check is
        /// independent of the others. Pretreatment and OCP data are checked for this measurement,
        /// while pointdata is checked for the whole table. The method returns early when the
        /// measurement is not in the list.
        /// </summary>
        static private void GetDataPartsID(int dbHash, int measurement_ID)
        {
            logger.ConditionalTrace("> GetDataPartsID {0}", dbHash);

            if(!DbConnectionList[dbHash].Measurement.ContainsKey(measurement_ID))
                return;

            MeasurementData measurement = DbConnectionList[dbHash].Measurement[measurement_ID];

            if(TableHasData(DbConnectionList[dbHash].DBConnection, measurement_ID, "pretreatment"))
            {
                measurement.DataParts |= ExtraDataParts.Pretreatment;
            }

            if(TableHasData(DbConnectionList[dbHash].DBConnection, measurement_ID, "ocp"))
            {
                measurement.DataParts |= ExtraDataParts.OCP;
            }

            if(TableHasData(DbConnectionList[dbHash].DBConnection, "pointdata"))
            {
                measurement.DataParts |= ExtraDataParts.OSC;
            }

            if(measurement.Technique == "Corrosion Rate Monitor")
            {
                measurement.DataParts |= ExtraDataParts.CorrosionRateMonitor;
            }

            // MulitCycle is set when either the highest cycle or the highest usercycle is above 1.
            // For example, cycles 1 to 3 give a maximum of 3 and set the flag. Maxcycle is reused
            // for both queries.
            var sql = string.Format(@"SELECT MAX(cycle) FROM measurementpart WHERE measurement_id={0}", measurement_ID);
            uint Maxcycle = 0;
            if(ExecuteScalar(dbHash, sql, ref Maxcycle))
            {
                if(Maxcycle > 1)
                {
                    measurement.DataParts |= ExtraDataParts.MulitCycle;
                }
            }

            sql = string.Format(@"SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={0}", measurement_ID);
            if(ExecuteScalar(dbHash, sql, ref Maxcycle))
            {
                if(Maxcycle > 1)
                {
                    measurement.DataParts |= ExtraDataParts.MulitCycle;
                }
            }

            var BiStat = GetMethodParam(DbConnectionList[dbHash].DBConnection, measurement_ID, "BiStat");
            if(BiStat == "true")
            {
                measurement.DataParts |= ExtraDataParts.BiPot;
            }
            // The analog input count is stored only when the parameter parses as an integer. An
            // empty value, "0" or text that is not a number leaves NumberOfAnalogInputs at 0.
            var NumberOfAnalogInput = GetMethodParam(DbConnectionList[dbHash].DBConnection, measurement_ID, "Data Options.AnalogInputData");
	
            if(NumberOfAnalogInput.Length>0 && NumberOfAnalogInput!="0")
            {
                if(int.TryParse(NumberOfAnalogInput, out int intVal))
                {
                    measurement.NumberOfAnalogInputs = intVal;
                }
            }
            // If the channel check fails, the measurement is treated as single channel.
            try
            {
                measurement.MultiChannel = GetChannelCount(dbHash, measurement, measurement_ID);
            }
            catch(Exception ex)
            {
                measurement.MultiChannel = false;
                logger.Error(ex, "No channels founc");
            }
        }
        private static bool CheckWexChannel(int dbHash, int measurementID)
        {
            var sql = @"SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='wexchannel'";
            return (RunQuery(GetConnection(dbHash), sql) != null);
        }
        /// <summary>
        /// Same test as CheckWexChannel, but for the muxchannel column.
        /// </summary>
        private static bool CheckMuxChannel(int dbHash, int measurementID)
        {
            var sql = @"SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='muxchannel'";
            return (RunQuery(GetConnection(dbHash), sql) != null);
        }
        /// <summary>
        /// Reports multichannel when measurementpart holds more than one distinct wexchannel value
        /// for the measurement, or failing that, more than one distinct muxchannel value. A column
        /// that does not exist is skipped. For example, wexchannel values 1, 1 and 2 count as 2
        /// distinct values and return true.
        /// </summary>
        private static bool GetChannelCount(int dbHash, MeasurementData measurement, int measurementID)
        {
            try
            {
                uint channelcount = 0;
                if(CheckWexChannel(dbHash, measurementID))
                {
                    string sql = string.Format(@"SELECT count(DISTINCT(wexchannel)) FROM measurementpart WHERE measurement_id={0}", measurementID);
                    ExecuteScalar(dbHash, sql, ref channelcount);
                    if(channelcount > 1)
                    {
                        return true;
                    }
                }
                if(CheckMuxChannel(dbHash, measurementID))
                {
                    string sql = string.Format(@"SELECT count(DISTINCT(muxchannel)) FROM measurementpart WHERE measurement_id={0}", measurementID);
                    ExecuteScalar(dbHash, sql, ref channelcount);
                    if(channelcount > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch(Exception ex)
            {
                logger.Error(ex, "No channels founc");
                return false;
            }
        }
        /// <summary>
        /// Looks up the name in sqlite_master using a parameter, and returns true when a row is
        /// found. Because of type='table', views and indexes do not count.
        /// </summary>
        static private bool DatabaseHasTable(SQLiteConnection connection, string tableName)
        {
            var sql = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name";
            bool RetVal = false;
            using(var cmd = new SQLiteCommand(sql, connection))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                using(SQLiteDataReader reader = cmd.ExecuteReader())
                    if(reader.Read())
                    {
                        RetVal = true;
                    }
            }

            return RetVal;
        }

        /// <summary>
        /// Each call returns a new AnalogDataTransform.
        /// </summary>
        static public IDataTransform CreateAnalogDatatransform()
        {
            return new AnalogDataTransform();
        }
        /// <summary>
        /// Each call returns a new, separate list typed for AnalogDataTransform.
        /// </summary>
        static public IDataTransformList CreateDatatransformList()
        {
            return new DataTransformList<AnalogDataTransform>();
        }
        /// <summary>
        /// Each call returns a new AnalogTransformService.
        /// </summary>
        static public IDataTransformService GetAnalogDatatransformService([MarshalAs(UnmanagedType.BStr)] string transformText)
        {
            return new AnalogTransformService();
        }
    }
}
