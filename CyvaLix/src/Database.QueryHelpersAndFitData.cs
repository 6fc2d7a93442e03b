/*
 * Turns a data-meaning value into SQL column expressions, runs scalar, reader and adapter queries
 * over SQLite connections, and moves analysis fit results, fit settings and measurement blobs
 * between callers and the database. GetI and GetI2 pick which point coordinate (p.x, p.y or p.z)
 * holds a quantity, or the literal "0" when none does. The RunQuery family shares one pattern: do
 * nothing when the connection is null, and wrap each statement in a disposed SQLiteCommand. The
 * fit and blob methods take arrays laid out for native marshalling, log entry and exit, catch
 * every exception and report success as a bool or id. Blobs are read in two calls: a size query
 * first, then a copy into an array the caller has sized from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyvaLix
{
    public static partial class Database
    {
        private static string GetI(DataMeaningType datameaning)
        {
            var result = "0";
            switch (datameaning)
            {
                case DataMeaningType.XYZ_Ea_Im_Em:
                case DataMeaningType.XYZ_Ea_Im_I2m:
                case DataMeaningType.XYZ_T_Im_Em:
                case DataMeaningType.XYZ_T_Im_I2m:
                case DataMeaningType.XYZ_Ea_Iac:
                case DataMeaningType.XYZ_Ea_Im:
                case DataMeaningType.XYZ_T_Im2_Im1:
                case DataMeaningType.XYZ_Ie_Im_T:
                    result = "p.y";
                    break;

                case DataMeaningType.XYZ_Ia_Em_Im:
                    result = "p.x";
                    break;

                case DataMeaningType.XYZ_T_Em_Im:
                    result = "p.z";
                    break;

                // XYZ_T_Crate_Rp is listed next to default so it visibly falls through to the "0"
                // result with a debug log.
                case DataMeaningType.XYZ_T_Crate_Rp:
                default:
                    logger.ConditionalDebug("No I data for {0}", datameaning);
                    break;
            }
            return result;
        }

        private static string GetI2(DataMeaningType datameaning)
        {
            var result = "0";
            switch (datameaning)
            {
                case DataMeaningType.XYZ_Ea_Im_I2m:
                case DataMeaningType.XYZ_T_Im_I2m:
                    result = "p.z";
                    break;

                default:
                    logger.ConditionalDebug("No I2 data for {0}", datameaning);
                    break;
            }
            return result;
        }
        #region SQL Helper Functions
        /// <summary>
        /// Simple wrapper on string quoting for use on SQL Strings
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static string Quoted(this String str)
        {
            // Example: "name".Quoted() returns "\"name\"". The text is placed between the quotes
            // as it is, without changing any character.
            return "\"" + str + "\"";
        }

        /// <summary>
        /// Looks up the connection registered under dbHash and asks ColumnInfo for the unit text of
        /// the column in measurement MeasID. When the entry or its connection is null it returns an
        /// empty string, so no query runs.
        /// </summary>
        public static string GetUnitString(Column column, int dbHash, int MeasID)
        {
            var ConnMe = DbConnectionList[dbHash]?.DBConnection;
            return ConnMe == null ? string.Empty : ColumnInfo.GetUnitString(column, ConnMe, MeasID);
        }

        /// <summary>
        /// Same lookup as GetUnitString, but returns the analog label that ColumnInfo derives for
        /// the column and measurement. It gives an empty string when there is no connection.
        /// </summary>
        public static string GetAnalogLabelString(Column column, int dbHash, int MeasID)
        {
            var ConnMe = DbConnectionList[dbHash]?.DBConnection;
            return ConnMe == null ? string.Empty : ColumnInfo.GetAnalogLabelFromMethod(column, ConnMe, MeasID);
        }

        /// <summary>
        /// Runs sql and returns the first column of the first row.
        /// </summary>
        private static object RunQuery(SQLiteConnection connection, string sql)
        {
            // With a null connection the caller gets this fresh non-null object, not null. A null
            // or DBNull result can therefore only come from ExecuteScalar itself.
            object result = new object();
            if (connection != null)
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    result = command.ExecuteScalar();
                }
            }
            return result;
        }

        /// <summary>
        /// Like the plain RunQuery, but the scalar passes through func before it is returned. func
        /// does not run when the connection is null, and the placeholder object is returned
        /// instead.
        /// </summary>
        private static object RunQuery(SQLiteConnection connection, string sql, Func<object, object> func)
        {
            object result = new object();
            if (connection != null)
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    result = func(command.ExecuteScalar());
                }
            }
            return result;
        }

        /// <summary>
        /// Hands the scalar to func for its side effects. Nothing happens, and func is never
        /// called, when the connection is null.
        /// </summary>
        private static void RunQuery(SQLiteConnection connection, string sql, Action<object> func)
        {
            if (connection != null)
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    func(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Runs each statement in order on the same connection and collects one scalar per
        /// statement. The result list matches sqlList index for index, or is empty when the
        /// connection is null.
        /// </summary>
        private static List<object> RunQuerySet(SQLiteConnection connection, List<string> sqlList)
        {
            List<object> list = new List<object>();
            if (connection != null)
            {
                for (int i = 0; i < sqlList.Count; i++)
                {
                    using (SQLiteCommand command = new SQLiteCommand(sqlList[i], connection))
                    {
                        list.Add(command.ExecuteScalar());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Each entry comes from the func-mapping RunQuery. The null check here returns an empty
        /// list at once, instead of one placeholder per statement.
        /// </summary>
        private static List<object> RunQuerySet(SQLiteConnection connection, List<string> sqlList, Func<object, object> func)
        {
            List<object> list = new List<object>();
            if (connection != null)
            {
                for (int i = 0; i < sqlList.Count; i++)
                {
                    list.Add(RunQuery(connection, sqlList[i], func));
                }
            }
            return list;
        }

        /// <summary>
        /// There is no null check here. Each RunQuery call skips on its own when the connection is
        /// null, so func is never called.
        /// </summary>
        private static void RunQuerySet(SQLiteConnection connection, List<string> sqlList, Action<object> func)
        {
            for (int i = 0; i < sqlList.Count; i++)
            {
                RunQuery(connection, sqlList[i], func);
            }
        }

        /// <summary>
        /// The reader is only valid inside func. It and the command are disposed as soon as func
        /// returns, so func must finish reading before it returns.
        /// </summary>
        private static void RunQueryReader(SQLiteConnection connection, string sql, Action<SQLiteDataReader> func)
        {
            if (connection != null)
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        func(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Neither the command nor the adapter is disposed here, so the caller owns both. Unlike
        /// the RunQuery methods, a null connection is not checked.
        /// </summary>
        private static SQLiteDataAdapter RunAdapterQuery(SQLiteConnection connection, string sql)
        {
            return new SQLiteDataAdapter(new SQLiteCommand(sql, connection));
        }

        #endregion SQL Helper Functions

        #region Analysis Result, FitData Time/KK

        /// <summary>
        /// Writes every time-fit record for one analysis with a single multi-row INSERT. It returns
        /// true only when the number of rows inserted equals length. For example, 3 records with
        /// length 3 gives true, and 3 records with length 4 gives false.
        /// </summary>
        public static bool FitDataTimeWrite(int dbHash, int anaId, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] GarteniaFitResultTimePackage[] garteniaFitResultTimePackage, uint length)
        {
            logger.ConditionalTrace("> FitDataTimeWrite {0}", anaId);
            // The doubles are joined into the SQL as text with the thread's current culture. en-US
            // makes them use '.' as the decimal point, for example 0.5 and not 0,5. This culture
            // stays set on the calling thread after the method returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Stays false unless the insert completes, so a missing connection or any exception
            // also reports failure.
            bool output = false;
            try
            {
                // Fit results go to the connection from GetCalcDBConnection, and this method does
                // nothing when it returns null.
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    //  This is done in a single insert, #3313 modifications
                    string sql = "INSERT INTO analysis_FitTime(analysis_id, analysis_row,  x, y, z) VALUES ";
                    // Each record adds a group such as "(7,1,0.5,1.2,3), ". The analysis id is
                    // repeated in every row.
                    foreach (var record in garteniaFitResultTimePackage)
                    {
                        sql += "(";
                        sql += anaId;
                        sql += ",";
                        sql += record.RowId;
                        sql += ",";
                        sql += record.valX;
                        sql += ",";
                        sql += record.valY;
                        sql += ",";
                        sql += record.valZ;
                        sql += "), ";
                    }
                    // The two trims remove the trailing ", " after the last group: first the
                    // space, then the comma. With an empty array the text ends in "VALUES", which
                    // SQLite rejects; the exception is logged and false is returned.
                    sql = sql.TrimEnd();
                    sql = sql.TrimEnd(',');
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                    {
                        var retval = command.ExecuteNonQuery();
                        // ExecuteNonQuery returns the number of rows the INSERT changed. For this
                        // statement that is the number of record groups.
                        output = (retval == length);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so callers across the native boundary only
                // see the false result.
                logger.Fatal(e, "Exception in FitDataTimeWrite");
            }
            logger.ConditionalTrace("< FitDataTimeWrite {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Inserts a single time-fit row with bound parameters. It returns true once the statement
        /// has run, without checking the affected-row count.
        /// </summary>
        public static bool FitDataTimeLinesWrite(int dbHash, int anaId, int rowId, double valX, double valY, double valZ)
        {
            logger.ConditionalTrace("> FitDataTimeLinesWrite {0}", anaId);
            // The values below are bound as parameters, not built into the text, so the culture
            // does not affect this statement. It is still changed for the calling thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    // Same table and columns as FitDataTimeWrite, so rows written one by one and
                    // in bulk look alike.
                    string sql = "INSERT INTO analysis_FitTime(analysis_id, analysis_row, x, y, z) VALUES (@analysis_id, @analysis_row, @x, @y, @z)";
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                    {
                        command.Parameters.Add("@analysis_id", DbType.Int32).Value = anaId;
                        command.Parameters.Add("@analysis_row", DbType.Int32).Value = rowId;
                        command.Parameters.Add("@x", DbType.String).Value = valX;
                        command.Parameters.Add("@y", DbType.String).Value = valY;
                        command.Parameters.Add("@z", DbType.String).Value = valZ;
                        command.ExecuteNonQuery();
                    }
                    // Reached only when ExecuteNonQuery did not throw.
                    output = true;
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in FitDataTimeLinesWrite");
            }
            logger.ConditionalTrace("< FitDataTimeLinesWrite {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Same bulk-insert scheme as FitDataTimeWrite, but writes into analysis_FitKK. It returns
        /// true only when the inserted row count equals length.
        /// </summary>
        public static bool FitDataKKWrite(int dbHash, int anaId, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] GarteniaFitResultKKPackage[] garteniaFitResultKKPackage, uint length)
        {
            logger.ConditionalTrace("> FitDataKKWrite {0}", anaId);
            // Sets en-US so the doubles built into the statement below use '.' as the decimal
            // point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    string sql = "INSERT INTO analysis_FitKK(analysis_id,analysis_row,  x, y, z) VALUES ";
                    // Each record adds a group "(anaId,RowId,valX,valY,valZ), ". The separator is
                    // trimmed after the loop.
                    foreach (var record in garteniaFitResultKKPackage)
                    {
                        sql += "(";
                        sql += anaId;
                        sql += ",";
                        sql += record.RowId;
                        sql += ",";
                        sql += record.valX;
                        sql += ",";
                        sql += record.valY;
                        sql += ",";
                        sql += record.valZ;
                        sql += "), ";
                    }
                    // Removes the trailing space and then the trailing comma, so the statement
                    // ends at the last ')'.
                    sql = sql.TrimEnd();
                    sql = sql.TrimEnd(',');
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                    {
                        var retval = command.ExecuteNonQuery();
                        // For example, if 5 groups were inserted and length is 5, the result is
                        // true.
                        output = (retval == length);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in FitDataKKWrite");
            }
            logger.ConditionalTrace("< FitDataKKWrite {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Single-row form of FitDataKKWrite, using bound parameters. It returns true once the
        /// insert has run.
        /// </summary>
        public static bool FitDataKKLinesWrite(int dbHash, int anaId, int rowId, double valX, double valY, double valZ)
        {
            logger.ConditionalTrace("> FitDataKKLinesWrite {0}", anaId);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    // The column list is the same as in FitDataKKWrite, so both write the same row
                    // shape.
                    string sql = "INSERT INTO analysis_FitKK(analysis_id, analysis_row, x, y, z) VALUES (@analysis_id, @analysis_row, @x, @y, @z)";
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                    {
                        command.Parameters.Add("@analysis_id", DbType.Int32).Value = anaId;
                        command.Parameters.Add("@analysis_row", DbType.Int32).Value = rowId;
                        command.Parameters.Add("@x", DbType.String).Value = valX;
                        command.Parameters.Add("@y", DbType.String).Value = valY;
                        command.Parameters.Add("@z", DbType.String).Value = valZ;
                        command.ExecuteNonQuery();
                    }
                    // Set only after ExecuteNonQuery returned without an exception.
                    output = true;
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in FitDataKKLinesWrite");
            }
            logger.ConditionalTrace("< FitDataKKLinesWrite {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Writes all full fit-data records for one analysis in one INSERT. Each row holds the
        /// analysis id, the row id and 60 values, taken as 20 groups of _1/_2/_3.
        /// </summary>
        public static bool FitDataLinesWrite(int dbHash, int anaId, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] FitResultRec[] fitResultRec, int length)
        {
            logger.ConditionalTrace("> FitDataLinesWrite {0}", anaId);
            // Sets en-US so every double built into the statement below is written with a '.'
            // decimal point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    //  This is done in a single insert, #3313 modifications

                    string sql = "INSERT INTO analysis_FitData";
                    // The column order here must match the order in which the loop below adds
                    // record fields. A field added to only one side shifts every later value into
                    // the wrong column.
                    sql += "(analysis_id, analysis_row, ";
                    sql += "Fdn_1, Fdn_2, Fdn_3,";
                    sql += "Fdh_1, Fdh_2, Fdh_3,";
                    sql += "Z2M_1, Z2M_2, Z2M_3,";
                    sql += "Z2F_1, Z2F_2, Z2F_3,";
                    sql += "Z3M_1, Z3M_2, Z3M_3,";
                    sql += "Z3F_1, Z3F_2, Z3F_3,";
                    sql += "II1_1, II1_2, II1_3,";
                    sql += "II2_1, II2_2, II2_3,";
                    sql += "II3_1, II3_2, II3_3,";
                    sql += "IO1_1, IO1_2, IO1_3,";
                    sql += "IO2_1, IO2_2, IO2_3,";
                    sql += "IO3_1, IO3_2, IO3_3,";
                    sql += "IOR_1, IOR_2, IOR_3,";
                    sql += "VI1_1, VI1_2, VI1_3,";
                    sql += "VI2_1, VI2_2, VI2_3,";
                    sql += "VI3_1, VI3_2, VI3_3,";
                    sql += "VO1_1, VO1_2, VO1_3,";
                    sql += "VO2_1, VO2_2, VO2_3,";
                    sql += "VO3_1, VO3_2, VO3_3,";
                    sql += "VOR_1, VOR_2, VOR_3";
                    sql += ") VALUES";
                    // Each record adds "(anaId,RowId,...,VOR_3), " in the column order above.
                    foreach (var record in fitResultRec)
                    {
                        sql += "(" + anaId;
                        sql += "," + record.RowId;
                        sql += "," + record.Fdn_1;
                        sql += "," + record.Fdn_2;
                        sql += "," + record.Fdn_3;
                        sql += "," + record.Fdh_1;
                        sql += "," + record.Fdh_2;
                        sql += "," + record.Fdh_3;
                        sql += "," + record.Z2M_1;
                        sql += "," + record.Z2M_2;
                        sql += "," + record.Z2M_3;
                        sql += "," + record.Z2F_1;
                        sql += "," + record.Z2F_2;
                        sql += "," + record.Z2F_3;
                        sql += "," + record.Z3M_1;
                        sql += "," + record.Z3M_2;
                        sql += "," + record.Z3M_3;
                        sql += "," + record.Z3F_1;
                        sql += "," + record.Z3F_2;
                        sql += "," + record.Z3F_3;
                        sql += "," + record.II1_1;
                        sql += "," + record.II1_2;
                        sql += "," + record.II1_3;
                        sql += "," + record.II2_1;
                        sql += "," + record.II2_2;
                        sql += "," + record.II2_3;
                        sql += "," + record.II3_1;
                        sql += "," + record.II3_2;
                        sql += "," + record.II3_3;
                        sql += "," + record.IO1_1;
                        sql += "," + record.IO1_2;
                        sql += "," + record.IO1_3;
                        sql += "," + record.IO2_1;
                        sql += "," + record.IO2_2;
                        sql += "," + record.IO2_3;
                        sql += "," + record.IO3_1;
                        sql += "," + record.IO3_2;
                        sql += "," + record.IO3_3;
                        sql += "," + record.IOR_1;
                        sql += "," + record.IOR_2;
                        sql += "," + record.IOR_3;
                        sql += "," + record.VI1_1;
                        sql += "," + record.VI1_2;
                        sql += "," + record.VI1_3;
                        sql += "," + record.VI2_1;
                        sql += "," + record.VI2_2;
                        sql += "," + record.VI2_3;
                        sql += "," + record.VI3_1;
                        sql += "," + record.VI3_2;
                        sql += "," + record.VI3_3;
                        sql += "," + record.VO1_1;
                        sql += "," + record.VO1_2;
                        sql += "," + record.VO1_3;
                        sql += "," + record.VO2_1;
                        sql += "," + record.VO2_2;
                        sql += "," + record.VO2_3;
                        sql += "," + record.VO3_1;
                        sql += "," + record.VO3_2;
                        sql += "," + record.VO3_3;
                        sql += "," + record.VOR_1;
                        sql += "," + record.VOR_2;
                        sql += "," + record.VOR_3;
                        sql += "), ";
                    }
                    // Removes the trailing space and then the last comma, so the statement ends at
                    // the final ')'.
                    sql = sql.TrimEnd();
                    sql = sql.TrimEnd(',');
                    // Logs the full statement at trace level. With many records it can be very
                    // long.
                    logger.ConditionalTrace("= FitDataLinesWrite {0}", sql.ToString());
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                    {
                        var retval = command.ExecuteNonQuery();
                        output = (retval == length);
                    }
                    output = true;
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a rejected statement, are logged and leave output false.
                logger.Fatal(e, "Exception in FitDataLinesWrite");
            }
            logger.ConditionalTrace("< FitDataLinesWrite {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Reads the description and blob size of fit setting fitId. Only the first matching row is
        /// used. When no row matches, both ref arguments keep their incoming values and false is
        /// returned.
        /// </summary>
        public static bool FitInputRead(int dbHash, int fitId, ref int fitSize, [MarshalAs(UnmanagedType.BStr)] ref string fitDesc)
        {
            logger.ConditionalTrace("> FitInputRead {0}", fitId);
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    // length(Data) gives the byte count of the stored blob. The caller can size
                    // the array it passes to FitInputDataRead from it.
                    string select = string.Format("SELECT Description, length(Data) FROM analysis_FitSettings WHERE analysisfit_id={0}", fitId);
                    using (SQLiteCommand command = new SQLiteCommand(select, sqLiteConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The description comes back through the BStr-marshalled ref
                                // string.
                                fitDesc = reader.GetString(0);
                                // For example, a 120-byte blob sets fitSize to 120.
                                fitSize = reader.GetInt32(1);
                                output = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in FitInputRead");
            }
            // Logs fitSize and fitDesc whether or not a row was found, so on failure the log shows
            // the incoming values.
            logger.ConditionalTrace("< FitInputRead {0} size={1} desc={2}", output.ToString(), fitSize, fitDesc);
            return output;
        }

        /// <summary>
        /// Copies the Data blob of fit setting fitId into the Val fields of the caller's array, one
        /// byte per element. The array must have at least as many elements as the blob has bytes,
        /// as reported by FitInputRead. A shorter array throws inside the copy, which is logged,
        /// and false is returned.
        /// </summary>
        public static bool FitInputDataRead(int dbHash, int fitId, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] GarteniaAnaPackage[] garteniaAnaPackage, int length)
        {
            logger.ConditionalTrace("> FitInputDataRead {0}", fitId);
            bool output = false;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    // Selects by analysisfit_id, the same key that FitInputWrite returns.
                    string select = string.Format("SELECT Data FROM analysis_FitSettings WHERE analysisfit_id={0}", fitId);
                    using (SQLiteCommand command = new SQLiteCommand(select, sqLiteConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // When no row matches, the loop body never runs and the array is left
                            // unchanged.
                            while (reader.Read())
                            {
                                // Byte i of the blob goes to element i. For example, a 3-byte blob
                                // fills elements 0 to 2 and leaves the rest untouched.
                                for (int i = 0; i < ((byte[])reader.GetValue(0)).Length; i++)
                                {
                                    garteniaAnaPackage[i].Val = ((byte[])reader.GetValue(0))[i];
                                }
                            }
                            // Set once the reader has been read without an exception, whether or
                            // not a row matched.
                            output = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in FitInputDataRead");
            }
            logger.ConditionalTrace("< FitInputDataRead {0}", output.ToString());
            return output;
        }

        /// <summary>
        /// Saves a fit setting and returns its id. fitId -1 inserts a new row, and any other value
        /// updates the row with that id. It returns 0 when there is no connection or an exception
        /// occurs.
        /// </summary>
        public static uint FitInputWrite(int dbHash, int fitId,
            [MarshalAs(UnmanagedType.BStr)] string fitDesc,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] GarteniaAnaPackage[] garteniaAnaPackage, int length)
        {
            logger.ConditionalTrace("> FitInputWrite {0}", fitId);
            // Stays 0 on every failure path.
            uint output = 0;
            try
            {
                SQLiteConnection sqLiteConnection = GetCalcDBConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    // -1 asks for a new row. Other ids are treated as existing rows.
                    if (fitId == -1)
                    {
                        string sql = "INSERT INTO analysis_FitSettings (description, data) VALUES (@description, @data)";
                        using (SQLiteCommand command = new SQLiteCommand(sql, sqLiteConnection))
                        {
                            command.Parameters.Add("@description", DbType.String).Value = fitDesc;
                            // The blob gets one byte per package element, taken from its Val
                            // field.
                            var bytes = new byte[garteniaAnaPackage.Length];
                            for (int i = 0; i < garteniaAnaPackage.Length; i++)
                            {
                                bytes[i] = garteniaAnaPackage[i].Val;
                            }
                            command.Parameters.Add("@data", DbType.Binary).Value = bytes;
                            command.ExecuteNonQuery();
                        }
                        // MAX(analysisfit_id) is read right after the insert and used as the id of
                        // the row just added. It is stored into output.
                        ExecuteScalarCalc(dbHash, "SELECT MAX(analysisfit_id) FROM analysis_FitSettings", ref output);
                    }
                    else
                    {
                        // When no row has this id, the UPDATE changes nothing, yet fitId is still
                        // returned.
                        string sqlUpdate = "UPDATE analysis_FitSettings SET description=@description, data=@data WHERE analysisfit_id=@analysisfit_id";
                        using (SQLiteCommand command = new SQLiteCommand(sqlUpdate, sqLiteConnection))
                        {
                            command.Parameters.Add("@description", DbType.String).Value = fitDesc;
                            var bytes = new byte[garteniaAnaPackage.Length];
                            for (int i = 0; i < garteniaAnaPackage.Length; i++)
                            {
                                bytes[i] = garteniaAnaPackage[i].Val;
                            }
                            command.Parameters.Add("@data", DbType.Binary).Value = bytes;
                            // The id is bound with DbType.String. SQLite compares it with the
                            // integer key after type conversion.
                            command.Parameters.Add("@analysisfit_id", DbType.String).Value = fitId;
                            command.ExecuteNonQuery();
                            // For example, fitId 12 returns 12. A negative id other than -1 makes
                            // Convert.ToUInt32 throw after the UPDATE has run; the exception is
                            // logged and 0 is returned.
                            output = Convert.ToUInt32(fitId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed, leaving output at 0 or at the value set before the
                // failure.
                logger.Fatal(e, "Exception in FitInputWrite");
            }
            logger.ConditionalTrace("< FitInputWrite {0}", output.ToString());
            return output;
        }

        #endregion Analysis Result, FitData Time/KK

        #region MT Blob
        /// <summary>
        /// First half of the mt blob read: it reports the byte length of the mt column for
        /// measurement measId. The caller can then size the array passed to GetMtPackageData.
        /// </summary>
        public static bool GetMtPackageSize(int dbHash, int measId, ref uint querySize)
        {
            logger.ConditionalTrace("> GetMtPackageSize {0}", measId);
            // length() counts bytes for a blob, so querySize is the element count that
            // GetMtPackageData will copy.
            string select = string.Format("SELECT length(mt) FROM measurement WHERE measurement_id={0}", measId);
            // ExecuteScalar writes the scalar into querySize, and its bool result becomes this
            // method's result.
            bool output = ExecuteScalar(dbHash, select, ref querySize);
            logger.ConditionalTrace("< GetMtPackageSize {0} size={1}", output.ToString(), querySize);
            return output;
        }

        /// <summary>
        /// Copies the mt blob of measurement measId into the Val fields of unmanagedArray, one byte
        /// per element. The array must hold at least as many elements as GetMtPackageSize reported,
        /// or the copy throws; the exception is logged and false is returned.
        /// </summary>
        public static bool GetMtPackageData(int dbHash, int measId, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] GarteniaMtDataPackage[] unmanagedArray, uint length)
        {
            logger.ConditionalTrace("> GetMtPackageData {0}", measId);
            bool output = false;
            try
            {
                // Reads from the connection returned by GetConnection, not the calc connection
                // used by the fit methods.
                SQLiteConnection sqLiteConnection = GetConnection(dbHash);
                if (sqLiteConnection != null)
                {
                    string select = string.Format("SELECT mt FROM measurement WHERE measurement_id={0}", measId);
                    using (SQLiteCommand command = new SQLiteCommand(select, sqLiteConnection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // With no matching measurement the loop does not run, the array stays
                            // unchanged, and the result is still true.
                            while (reader.Read())
                            {
                                // The blob is fetched once per row and then copied byte by byte.
                                var bytes = (byte[])reader.GetValue(0);
                                for (int i = 0; i < bytes.Length; i++)
                                {
                                    unmanagedArray[i].Val = bytes[i];
                                }
                            }
                            output = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in GetMtPackageData");
            }
            // Logs the caller's length argument, not the number of bytes copied.
            logger.ConditionalTrace("< GetMtPackageData {0} l={1}", output.ToString(), length);
            return output;
        }
        #endregion MT Blob
    }
}
