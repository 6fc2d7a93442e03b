/*
 * Reads measurement data out of SQLite databases registered in DbConnectionList under an integer
 * hash, and builds a cached description of each measurement in them. The query helpers look up the
 * connection with GetConnection and run caller-built SQL text. They read rows as points, which can
 * be passed through ApplyTransforms, or read a single scalar. They catch and log every exception
 * and report the outcome as a bool, leaving outputs at empty or zero defaults. InitDatabaseInfo
 * fills each database's Measurement map from the method, measurement and .calc tables, then calls
 * GetDataParts to add flag bits. GetDataMeaning and CheckIfFinshed call InitDatabaseInfo again
 * when a measurement id is not yet known, so an entry for the hash must exist in DbConnectionList
 * before any of this runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CyvaLix.DataTransform;
using CyvaLix.DataTransform.Interfaces;
using CyvaLix.DataTransform.Service;
using NLog;

namespace CyvaLix
{
    public static partial class Database
    {
        /// <summary>
        /// Query the database for (X, Y, Z, id, c, l, i, s, sd, mc, wc)
        /// </summary>
        /// <param name="DbHash">the standard</param>
        /// <param name="sql">the query with the query command</param>
        /// <param name="unmanagedArray">the standard</param>
        /// <param name="unmanagedArrayPointIDs">the standard</param>
        /// <param name="cycleIndices">the</param>
        /// <param name="recordcount">the standard</param>
        /// <returns></returns>
        private static bool QueryXYZID(int DbHash, string sql, out GarteniaPoint[] unmanagedArray, out int[] unmanagedArrayPointIDs,
            out CycleIndices[] cycleIndices, out int recordcount, IDataTransformList transformList = null, Column[] columns = null)
        {
            logger.ConditionalTrace("> QueryXYZI");
            logger.ConditionalDebug(sql);

            // success turns true only after the reader loop has run to its end, so it stays false
            // when there is no connection or when a row fails to read.
            var success = false;
            recordcount = 0;
            var cyclelist = new List<CycleIndices>();
            var pointIdList = new List<int>();
            var pointlist = new List<GarteniaPoint>();

            // Both point outputs start as empty arrays, so a caller gets non-null arrays even when
            // an exception is thrown before they are assigned below.
            unmanagedArray = new GarteniaPoint[0];
            unmanagedArrayPointIDs = new int[0];

            try
            {
                // A null here means the hash is not registered, or its entry or connection is
                // null. No rows are read, the method returns false, and all three outputs end up
                // as empty arrays.
                var connection = GetConnection(DbHash);
                if (connection != null)
                {
                    using (var cmd = new SQLiteCommand(sql, connection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            // Columns are read by position: 0 to 2 are X, Y, Z as doubles, 3 is
                            // the point id, and 4 to 10 are cycle, level, charge cycle, sequence
                            // index, sequence depth, mux channel and wex channel as ints. A value
                            // the reader cannot convert makes the Get call throw, which ends the
                            // whole query in the catch.
                            while (reader.Read())
                            {
                                //points
                                pointlist.Add(
                                    ApplyTransforms(
                                        new GarteniaPoint {X = reader.GetDouble(0), Y = reader.GetDouble(1), Z = reader.GetDouble(2)},
                                        transformList, columns));
                                //pointID
                                pointIdList.Add(reader.GetInt32(3));

                                //cycleIndices
                                var indices = new int[3];
                                indices[0] = reader.GetInt32(4); //cycle
                                indices[1] = reader.GetInt32(5); //level
                                indices[2] = reader.GetInt32(6); //chargecycle
                                // Exactly one point, one id and one CycleIndices are added per
                                // row, so element n of each of the three outputs belongs to the
                                // same row n.
                                cyclelist.Add(new CycleIndices
                                {
                                    Cycle = reader.GetInt32(4),
                                    Level = reader.GetInt32(5),
                                    ChargeCycle = reader.GetInt32(6),
                                    SequenceIndex = reader.GetInt32(7),
                                    SequenceDepth = reader.GetInt32(8),
                                    MuxChannel = reader.GetInt32(9),
                                    WexChannel = reader.GetInt32(10)
                                });
                                recordcount++;
                            }
                            success = true;
                        }
                    }
                }

                // The point arrays are built only after the loop completes. If a row throws
                // partway, both point outputs stay empty, while cycleIndices below still receives
                // the rows read before the failure.
                unmanagedArray = pointlist.ToArray();
                unmanagedArrayPointIDs = pointIdList.ToArray();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the caller learns of it only through
                // the false return and recordcount.
                logger.Fatal(e, "Exception in QueryXYZI");
            }

            cycleIndices = cyclelist.ToArray();
            logger.ConditionalTrace("< QueryXYZI {0}", success.ToString());
            return success;
        }

        /// <summary>
        /// Execute a query which returns one value (float)
        /// </summary>
        /// <param name="DbHash">Database identifier</param>
        /// <param name="sql">Query</param>
        /// <param name="queryresult">result</param>
        /// <returns></returns>
        private static bool ExecuteScalar(int DbHash, string sql, ref uint queryresult)
        {
            logger.ConditionalTrace("> ExecuteScalar");
            logger.ConditionalDebug(sql);

            var success = false;
            queryresult = 0;

            try
            {
                var connection = GetConnection(DbHash);
                if (connection != null)
                {
                    using (var cmd = new SQLiteCommand(sql, connection))
                    {
                        // ExecuteScalar gives the first column of the first row. It returns null
                        // when there are no rows and DBNull when the value is SQL NULL, for
                        // example MAX over no matching rows; either case leaves queryresult at 0
                        // and returns false.
                        var res = cmd.ExecuteScalar();
                        if ((res != null) && (DBNull.Value != res))
                        {
                            // Convert.ToUInt32 throws for negative values, values above the uint
                            // range and non-numeric text. Those cases are caught, so the result is
                            // false with queryresult 0. Example: MAX(cycle) yielding 3 gives
                            // queryresult 3 and true.
                            queryresult = Convert.ToUInt32(res);
                            success = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in ExecuteScalar");
            }
            logger.ConditionalTrace("< ExecuteScalar {0} {1}", success.ToString(), queryresult);
            return success;
        }
        /// <summary>
        /// Behaves like the uint ExecuteScalar overload, with the same null, DBNull and conversion
        /// rules, but runs the SQL on the connection returned by GetCalcDBConnection for this hash
        /// instead of on the main connection.
        /// </summary>
        private static bool ExecuteScalarCalc(int DbHash, string sql, ref uint queryresult)
        {
            logger.ConditionalTrace("> ExecuteScalarCalc");
            logger.ConditionalDebug(sql);

            var success = false;
            queryresult = 0;

            try
            {
                var connection = GetCalcDBConnection(DbHash);
                if (connection != null)
                {
                    using (var cmd = new SQLiteCommand(sql, connection))
                    {
                        var res = cmd.ExecuteScalar();
                        if ((res != null) && (DBNull.Value != res))
                        {
                            queryresult = Convert.ToUInt32(res);
                            success = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in ExecuteScalarCalc");
            }
            logger.ConditionalTrace("< ExecuteScalarCalc {0} {1}", success.ToString(), queryresult);
            return success;
        }

        /// <summary>
        /// Execute a query which returns one value (string)
        /// </summary>
        /// <param name="DbHash">Database identifier</param>
        /// <param name="sql">Query</param>
        /// <param name="queryresult">result</param>
        /// <returns></returns>
        private static bool ExecuteScalar(int DbHash, string sql, out string queryresult)
        {
            logger.ConditionalTrace("> ExecuteScalar");
            logger.ConditionalDebug(sql);

            var success = false;
            // The result starts as an empty string, so a failed or empty query hands back ""
            // rather than null. Callers can therefore compare it with strings directly.
            queryresult = "";

            try
            {
                var connection = GetConnection(DbHash);
                if (connection != null)
                {
                    using (var cmd = new SQLiteCommand(sql, connection))
                    {
                        var res = cmd.ExecuteScalar();
                        if ((res != null) && (DBNull.Value != res))
                        {
                            // Any non-null scalar is turned into text, so a numeric column comes
                            // back in its string form, for example 4 becomes "4".
                            queryresult = Convert.ToString(res);
                            success = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in ExecuteScalar");
            }
            logger.ConditionalTrace("< ExecuteScalar {0} {1}", success.ToString(), queryresult);
            return success;
        }

        /// <summary>
        /// Query the database
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="sql"></param>
        /// <param name="pointlist"></param>
        /// <param name="arraySize"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static bool QueryXYZ(int DbHash, string sql, GarteniaPoint[] pointlist, int arraySize, out int length, IDataTransformList transformList = null, Column[] columns = null)
        {
            logger.ConditionalTrace("> QueryXYZ");
            logger.ConditionalDebug(sql);

            // success starts true. An empty sql string or a missing connection therefore returns
            // true with length 0, and only an exception yields false.
            var success = true;
            length = 0;

            // sql must not be null, because this length check runs before the try block and would
            // throw outside it.
            if (sql.Length > 0)
            {
                try
                {
                    var connection = GetConnection(DbHash);
                    if (connection != null)
                    {
                        // ReSharper disable once UseObjectOrCollectionInitializer
                        using (var cmd = new SQLiteCommand(sql, connection))
                        {
                            using (var reader = cmd.ExecuteReader())
                            {
                                // Reading stops once arraySize points are filled, and any further
                                // rows are left unread. Example: arraySize 2 with 5 result rows
                                // gives length 2. pointlist must hold at least arraySize elements;
                                // otherwise indexing throws, the catch returns false, and length
                                // shows how many points were filled.
                                while (reader.Read() && (length < arraySize))
                                {
                                    pointlist[length].X = reader.GetDouble(0);
                                    pointlist[length].Y = reader.GetDouble(1);
                                    pointlist[length].Z = reader.GetDouble(2);

                                    // GarteniaPoint is returned by value from ApplyTransforms and
                                    // the result is stored back into pointlist[length].
                                    pointlist[length] = ApplyTransforms(pointlist[length], transformList, columns);
                                    length++;
                                }
                                // Close is called explicitly before the using block disposes the
                                // reader as well.
                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    logger.Fatal(e, "Exception in QueryXYZ");
                }
            }
            logger.ConditionalTrace("< QueryXYZ {0} {1}", success.ToString(), length);
            return success;
        }

        /// <summary>
        /// Query the database
        /// </summary>
        /// <param name="DbHash"></param>
        /// <param name="sql"></param>
        /// <param name="pointlist"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static bool QueryXYZNew(int DbHash, string sql, out GarteniaPoint[] pointlist, out int length, IDataTransformList transformList = null, Column[] columns = null)
        {
            logger.ConditionalTrace("> QueryXYZ");
            logger.ConditionalDebug(sql);

            // Unlike QueryXYZ, the caller does not supply a buffer. Rows are collected in a list
            // without a size limit and copied into a right-sized array at the end.
            var pointsList = new List<GarteniaPoint>();
            pointlist = new GarteniaPoint[0];

            var success = true;
            length = 0;

            if (sql.Length > 0)
            {
                try
                {
                    var connection = GetConnection(DbHash);
                    if (connection != null)
                    {
                        // ReSharper disable once UseObjectOrCollectionInitializer
                        using (var cmd = new SQLiteCommand(sql, connection))
                        {
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    pointsList.Add(
                                        ApplyTransforms(
                                            new GarteniaPoint
                                            {
                                                X = reader.GetDouble(0),
                                                Y = reader.GetDouble(1),
                                                Z = reader.GetDouble(2)
                                            }, transformList, columns));

                                    // When the query succeeds, length equals pointlist.Length.
                                    // After an exception, pointlist stays empty but length still
                                    // counts the rows read before the failure.
                                    length++;
                                }
                                reader.Close();
                            }
                        }
                    }
                    // This is reached with an empty list when the connection is null, so the
                    // result is an empty array, a length of 0 and a true return.
                    pointlist = pointsList.ToArray();
                }
                catch (Exception e)
                {
                    success = false;
                    logger.Fatal(e, "Exception in QueryXYZ");
                }
            }
            logger.ConditionalTrace("< QueryXYZ {0} {1}", success.ToString(), length);
            return success;
        }

        /// <summary>
        /// Returns the point with each applied transform's output written into the X, Y or Z slot
        /// of that transform's target column. With no list, no columns or an empty list, the point
        /// comes back unchanged.
        /// </summary>
        private static GarteniaPoint ApplyTransforms(GarteniaPoint point, IDataTransformList transformList, Column[] columns)
        {
            if (transformList != null && columns != null && transformList.Count() > 0)
            {
                // A new service is created and the applicability check is run on every call, which
                // means once per row in the query methods above.
                IDataTransformService transformService = new AnalogTransformService();
                //Input matching
                transformService.CheckTransformListApplicable(transformList, columns);

                // values is indexed in X, Y, Z order, and the position of a transform's target
                // column in columns selects the slot. So columns[0] must describe X, columns[1] Y
                // and columns[2] Z.
                var values = new[] {point.X, point.Y, point.Z};

                for (var i = 0; i < transformList.Count(); i++)
                {
                    var transform = transformList.Item(i);
                    if (transform.applied)
                    {
                        // If the target column is missing from columns, IndexOf returns -1, or a
                        // position of 3 or more comes back, and the array access throws. Inside
                        // the query methods that ends the whole query in their catch.
                        int index = Array.IndexOf(columns, transform.targetColumn);
                        // All transforms share the same values array, so a later transform sees
                        // the results of earlier ones. Example: if two transforms both target Y,
                        // the second one works on the Y already changed by the first.
                        values[index] = transformService.ApplyTransForm(transform, values, columns);
                    }
                }

                point.X = values[0];
                point.Y = values[1];
                point.Z = values[2];
                return point;
            }
            return point;
        }

        #region Supporting functions
        /// <summary>
        /// RetrieveDatabaseConnection
        /// </summary>
        /// <param name="DbHash">the</param>
        /// <returns>SQLiteConnection: SQLiteConnection</returns>
        private static SQLiteConnection GetConnection(int DbHash)
        {
            // Returns null both when the hash is not a key and when the stored entry is null;
            // otherwise it returns the entry's DBConnection, which may itself be null.
            return !DbConnectionList.ContainsKey(DbHash) ? null : DbConnectionList[DbHash]?.DBConnection;
        }

        private static DataMeaningType GetDataMeaning(int DbHash, int measurement_id)
        {
            logger.ConditionalTrace("> GetDataMeaning {0} {1}", DbHash, measurement_id);
            // This default is what callers receive whenever the lookup below fails for any reason,
            // because the exception is only logged.
            var dataMeaning = DataMeaningType.XYZ_Ea_Im_Em;

            try
            {
                // An unregistered hash makes this indexer throw, so an unknown database also
                // yields the default data meaning.
                var garteniaDB = DbConnectionList[DbHash];
                if (!garteniaDB.Measurement.ContainsKey(measurement_id))
                {
                    // The database info is reloaded on a miss. Existing entries are kept because
                    // InitDatabaseInfo adds with TryAdd. If the id is still absent afterwards, the
                    // indexer on the next line throws and the default is returned.
                    InitDatabaseInfo(DbHash);
                }
                dataMeaning = garteniaDB.Measurement[measurement_id].DataMeaning;
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception getting data meaning");
            }

            logger.ConditionalTrace("< GetDataMeaning {0}", dataMeaning.ToString());
            return dataMeaning;
        }

        private static DataMeaningType TranslateDataMeaning(string method, string technique, bool bistat)
        {
            // This is the fallback for any technique not listed below: the enum member with
            // numeric value 1 for a bistat measurement and 0 otherwise.
            var dataMeaning = (DataMeaningType)(bistat ? 1 : 0);

            // Techniques are matched as exact, case-sensitive strings, so a value that differs
            // only in case falls through to the fallback above.
            switch (technique)
            {
                case "Mixed Mode":
                case "CycliScan":
                    dataMeaning = DataMeaningType.XYZ_T_Im_Em;
                    break;
                case "Galvanostatic":
                    dataMeaning = DataMeaningType.XYZ_Ia_Em_Im;
                    break;
                case "Electrochemical Noise":
                case "Amperometric Detection":
                case "ChronoAmperometry":
                    // This group is the only place where the bistat flag changes the result of a
                    // listed technique.
                    dataMeaning = bistat ? DataMeaningType.XYZ_T_Im2_Im1 : DataMeaningType.XYZ_Ie_Im_T; 
                    break;
                case "ChronoPotentiometry":
                    dataMeaning = DataMeaningType.XYZ_T_Em_Im;
                    break;
                case "Differential Pulse":
                    dataMeaning = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;
                case "AC Detection":
                    dataMeaning = DataMeaningType.XYZ_T_Rs_Cs;
                    break;
                case "AC Voltammetry":
                    dataMeaning = DataMeaningType.XYZ_Ea_Iac;
                    break;
                case "Potentiometric Stripping":
                    dataMeaning = DataMeaningType.XYZ_Ea_DtDe;
                    break;
                case "Normal Pulse Voltammetry":
                    dataMeaning = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;
                case "Voltammetric Pulse Builder":
                    dataMeaning = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;
                case "Eoc monitor":
                case "Galvanic Corrosion":
                case "Corrosion Rate Monitor":
                    dataMeaning = DataMeaningType.XYZ_T_Em;
                    break;
                case "Polarization Resistance":
                case "Tafel Plot":
                case "Potentiodynamic":
                case "Cyclic Polarization":
                    dataMeaning = DataMeaningType.XYZ_Ea_Im;
                    break;
            }

            // The method overrides the technique. Example: method "Impedance" with technique
            // "Potentiodynamic" gives XYZ_Z1_Z2_F rather than XYZ_Ea_Im.
            if (method.Equals("Impedance"))
            {
                dataMeaning = DataMeaningType.XYZ_Z1_Z2_F;
            }

            return dataMeaning;
        }

        private static void InitDatabaseInfo(int dbHash)
        {
            logger.ConditionalTrace("> InitDatabaseInfo {0}", dbHash);
            // An unregistered hash throws here, and this method does not catch it; GetDataMeaning
            // and CheckIfFinshed, which call it, do catch it.
            var garteniaDB = DbConnectionList[dbHash];
            if (garteniaDB != null)
            {

                // there are databases that lack the method table

                if (RunQuery(garteniaDB.DBConnection, "SELECT name FROM sqlite_master WHERE type='table' AND name='method'") != null)
                {
                    //Get data meaning for all measurements
                    const string str = @"SELECT m.measurement_id,
                                    MAX(CASE WHEN m.k = 'Method' THEN m.v ELSE '' END) AS 'Method',
	                                MAX(CASE WHEN m.k = 'Technique' THEN m.v ELSE '' END) AS 'Technique',
                                    MAX(CASE WHEN m.k = 'BiStat' THEN m.v ELSE '' END) AS 'BiStat'
                                FROM method m
                                GROUP BY m.measurement_id";

                    using (var commandDm = new SQLiteCommand(str, garteniaDB.DBConnection))
                    {
                        using (var readerDm = commandDm.ExecuteReader())
                        {
                            while (readerDm.Read())
                            {
                                var measurementId = readerDm.GetInt32(0);
                                var method = readerDm.GetString(1);
                                var technique = readerDm.GetString(2);
                                var biStat = readerDm.GetString(3);

                                // Only the exact lowercase text "true" counts as bistat; "True" or
                                // "1" do not.
                                var dataMeaning = TranslateDataMeaning(method, technique, biStat == "true");
                                // The -1 values mark that nothing has been calculated yet. The
                                // calc-database steps below overwrite them when the calc tables
                                // hold data.
                                var measurementInfo = new MeasurementData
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
                                // TryAdd keeps an existing entry for the id, so on a repeated call
                                // the old object, with its mixed-mode stages and accumulated
                                // DataParts, survives. Only the fields assigned in the later steps
                                // are refreshed.
                                garteniaDB.Measurement.TryAdd(measurementId, measurementInfo);
                            }
                        }
                    }

                    //Set finished status
                    if (RunQuery(garteniaDB.DBConnection, "SELECT name FROM sqlite_master WHERE type='table' AND name='measurement'") != null)
                    {
                        const string strFin = @"SELECT measurement_id, end_time FROM measurement";
                        using (var commandFin = new SQLiteCommand(strFin, garteniaDB.DBConnection))
                        {
                            using (var readerFin = commandFin.ExecuteReader())
                            {
                                while (readerFin.Read())
                                {
                                    var measurementId = readerFin.GetInt32(0);
                                    // Any non-NULL end_time counts as finished. Rows for
                                    // measurement ids that were not loaded from the method table
                                    // are ignored.
                                    var finished = !readerFin.IsDBNull(1);
                                    if (garteniaDB.Measurement.ContainsKey(measurementId))
                                        garteniaDB.Measurement[measurementId].Finished = finished;
                                }
                            }
                        }
                    }

                    //Get cycliscan data
                    if (garteniaDB.Measurement.Count > 0 && IsCycliscanMethod(dbHash, 1))
                    {
                        GetCycliScanData(dbHash, 1);
                    }

                    //Get mixed mode data
                    for (var id = 1; id <= garteniaDB.Measurement.Count; id++)
                    {
                        if (IsMixedModeMethod(dbHash, id))
                        {
                            GetMixedModeData(dbHash, id);
                        }
                    }


                    //Get last calculatedPointID
                    if (File.Exists(garteniaDB.DBConnection.FileName.Replace(".idf", ".calc")))
                    {
                        var calcDb = GetCalcDBConnection(dbHash);
                        // while a calculation is going on, a DB can have a .calc file but no calculated table
                        if (ExistsTable("calculated", calcDb))
                        {
                            // A single MAX(point_id) over the whole calculated table is copied to
                            // every measurement; it is not computed per measurement.
                            const string strCalc = "SELECT MAX(point_id) FROM calculated";
                            using (var commandCalc = new SQLiteCommand(strCalc, calcDb))
                            {
                                var result = commandCalc.ExecuteScalar();
                                if (result != null && (result != DBNull.Value))
                                {
                                    var lastCalculatedPointId = Convert.ToInt32(result);
                                    foreach (var kvp in garteniaDB.Measurement)
                                    {
                                        kvp.Value.LastCalculatedPointID = lastCalculatedPointId;
                                    }
                                }
                            }
                        }
                        if (ExistsTable("harmonics", calcDb))
                        {
                            // Like the calculated table above, one maximum over all harmonics rows
                            // is assigned to every measurement.
                            const string strHarm = "SELECT MAX(point_id) FROM harmonics";
                            using (var commandHarm = new SQLiteCommand(strHarm, calcDb))
                            {
                                var result = commandHarm.ExecuteScalar();
                                if (result != null && (result != DBNull.Value))
                                {
                                    var lastHarmonicPointId = Convert.ToInt32(result);
                                    foreach (var kvp in garteniaDB.Measurement)
                                    {
                                        kvp.Value.LastCalculatedHarmonicPointID = lastHarmonicPointId;
                                    }
                                }
                            }
                        }
                        if (ExistsTable("cycledata", calcDb))
                        {
                            // Unlike the two queries above, user cycles are grouped by
                            // measurement_id, so each measurement gets its own last calculated
                            // user cycle.
                            const string strCycle = "SELECT measurement_id, MAX(usercycle) FROM cycledata GROUP BY measurement_id";
                            using (var commandCycle = new SQLiteCommand(strCycle, calcDb))
                            {
                                using (var readerCycle = commandCycle.ExecuteReader())
                                {
                                    while (readerCycle.Read())
                                    {
                                        var measurementId = readerCycle.GetInt32(0);
                                        var lastUserCycle = readerCycle.GetInt32(1);
                                        if (garteniaDB.Measurement.ContainsKey(measurementId))
                                            garteniaDB.Measurement[measurementId].LastCalculatedUserCycle = lastUserCycle;
                                    }
                                }
                            }
                        }
                        // The calc connection is closed once all three optional tables have been
                        // read.
                        calcDb.Close();
                    }
                }

                // Runs whether or not the method table exists, and works on whatever the
                // Measurement map holds at this point.
                GetDataParts(dbHash);
            }
            else
            {
                // A null entry under the hash is only logged; nothing is loaded for it.
                logger.ConditionalTrace("< AAAAAAAAAAAAAAAAA {0}", dbHash);
            }
            logger.ConditionalTrace("< InitDatabaseInfo {0}", dbHash);
        }

        /// <summary>
        /// For each known measurement, ORs ExtraDataParts bits into DataParts. Bits are only ever
        /// added, never cleared, so a repeated call can only grow the set.
        /// </summary>
        private static void GetDataParts(int dbHash)
        {
            //Check data parts
            foreach (var kvp in DbConnectionList[dbHash].Measurement)
            {
                // A missing pretreatment or ocp table makes TableHasData return false, so the flag
                // is simply not set.
                if (TableHasData(DbConnectionList[dbHash].DBConnection, kvp.Key, "pretreatment"))
                {
                    kvp.Value.DataParts |= ExtraDataParts.Pretreatment;
                }

                if (TableHasData(DbConnectionList[dbHash].DBConnection, kvp.Key, "ocp"))
                {
                    kvp.Value.DataParts |= ExtraDataParts.OCP;
                }

                // This check does not filter by measurement, so if pointdata holds any row at all,
                // every measurement gets the OSC bit.
                if (TableHasData(DbConnectionList[dbHash].DBConnection,  "pointdata"))
                {
                    kvp.Value.DataParts |= ExtraDataParts.OSC;
                }
                if (kvp.Value.Technique == "Corrosion Rate Monitor")
                {
                    kvp.Value.DataParts |= ExtraDataParts.CorrosionRateMonitor;
                }

                // The measurement id is an int, so placing it straight into the SQL text yields a
                // plain number.
                var sqlQuery = $"SELECT MAX(cycle) FROM measurementpart WHERE measurement_id={kvp.Key}";
                uint maxCycle = 0;
                // ExecuteScalar resets maxCycle to 0 before each query. If the measurementpart
                // table is missing, the query throws inside ExecuteScalar, returns false and no
                // bit is set.
                if (ExecuteScalar(dbHash, sqlQuery, ref maxCycle))
                {
                    if (maxCycle > 1)
                    {
                        kvp.Value.DataParts |= ExtraDataParts.MulitCycle;
                    }
                }

                sqlQuery = $"SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={kvp.Key}";
                // The same bit is set when either the cycle maximum or the user-cycle maximum
                // exceeds 1. Example: MAX(cycle)=1 and MAX(usercycle)=4 set it through this second
                // check.
                if (ExecuteScalar(dbHash, sqlQuery, ref maxCycle))
                {
                    if (maxCycle > 1)
                    {
                        kvp.Value.DataParts |= ExtraDataParts.MulitCycle;
                    }
                }

                //Bistat
                var bistatParam = GetMethodParam(DbConnectionList[dbHash].DBConnection, kvp.Key, "BiStat");
                // Again only the exact text "true" counts.
                if (bistatParam == "true")
                {
                    kvp.Value.DataParts |= ExtraDataParts.BiPot;
                }

                //Analog inputs
                var analogCount = GetMethodParam(DbConnectionList[dbHash].DBConnection, kvp.Key, "Data Options.AnalogInputData");
                // A blank value or "0" leaves the count untouched, and text that is not an integer
                // fails TryParse, so NumberOfAnalogInputs keeps its previous value, 0 for a new
                // entry.
                if (!String.IsNullOrWhiteSpace(analogCount) &&  analogCount != "0")
                {
                    if (int.TryParse(analogCount, out var output))
                        kvp.Value.NumberOfAnalogInputs = output;
                }

                // A failure in the channel count is caught per measurement, so the loop goes on to
                // the next measurement with MultiChannel false.
                try
                {
                    kvp.Value.MultiChannel = GetChannelCount(dbHash, kvp.Value, kvp.Key);
                }
                catch (Exception e)
                {
                    kvp.Value.MultiChannel = false;
                    logger.Error(e, "No channels founc");
                }
            }
        }

        // when reading a DB without calcs an exception is raised
        private static bool ExistsTable(string table, SQLiteConnection connection)
        {
            bool success = false;
            try
            {
                // Both sides are upper-cased, so the table name matches regardless of case, and
                // the name is passed as a bound parameter.
                var getTableSql = "SELECT name FROM sqlite_master WHERE type = 'table' AND upper(name) = upper(@table)";

                using (var command = new SQLiteCommand(getTableSql, connection))
                {
                    command.Parameters.AddWithValue("@table", table);
                    using (var reader = command.ExecuteReader())
                    {
                        // HasRows is true as soon as one table matches. A null or closed
                        // connection makes the command throw, which is logged and yields false.
                        success = reader.HasRows;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in ExistsTable");
            }

            return success;
        }

        public static bool ExistTable(string table, int DbHash)
        {
            // An unregistered hash gives a null connection, so the result is false rather than an
            // exception.
            return ExistTableInternal(table, GetConnection(DbHash));  
        }

        public static bool ExistTableConnection(string table, SQLiteConnection connection)
        {
            // Same check as ExistTable, but for a connection the caller already holds.
            return ExistTableInternal(table, connection); 
        }

        public static string GetTechnique(int dbHash)
        {
            // Takes the technique of whichever row the query returns first. If the query gives
            // null, an empty string is returned.
            return RunQuery(GetConnection(dbHash), "SELECT v FROM method WHERE k='Technique'")?.ToString() ?? "";
        }

        /// <summary>
        /// Performs the case-insensitive lookup on sqlite_master for both public ExistTable
        /// variants and returns false on any exception.
        /// </summary>
        private static bool ExistTableInternal(string table, SQLiteConnection connection)
        {
            bool success = false;
            try
            {
                var getTableSql = "SELECT name FROM sqlite_master WHERE type = 'table' AND upper(name) = upper(@table)";

                using (var command = new SQLiteCommand(getTableSql, connection))
                {
                    command.Parameters.AddWithValue("@table", table);
                    using (var reader = command.ExecuteReader())
                    {
                        success = reader.HasRows;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in ExistsTable");
            }

            return success;
        }

        private static bool ExistsTable(string table, int DbHash)
        {
            // The connection is looked up by hash here; an unknown hash gives null, which ends in
            // the catch with a false result.
            var connection = GetConnection(DbHash);

            bool success = false;
            try
            {
                var getTableSql = "SELECT name FROM sqlite_master WHERE type = 'table' AND upper(name) = upper(@table)";

                using (var command = new SQLiteCommand(getTableSql, connection))
                {
                    command.Parameters.AddWithValue("@table", table);
                    using (var reader = command.ExecuteReader())
                    {
                        success = reader.HasRows;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in ExistsTable");
            }

            return success;
        }

        /// <summary>
        /// Sets x, y, z and xyz from TechniqueTable for the measurement's technique. For an unknown
        /// technique only x, y and z become Column.Zero, and xyz keeps the value the caller passed
        /// in.
        /// </summary>
        private static void GetDefaultColumns(int dBHash, int measurementId, ref Column x, ref Column y, ref Column z, ref string xyz)
        {
            logger.ConditionalTrace("> GetDefaultColumns");
            try
            {
                // An unknown hash or measurement id throws here, and all four ref values are left
                // exactly as the caller passed them.
                var garteniaDB = DbConnectionList[dBHash];
                var technique = garteniaDB.Measurement[measurementId].Technique;
                
                if (TechniqueTable.ContainsKey(technique))
                {
                    var t = TechniqueTable[technique];
                    x = t.X;
                    y = t.Y;
                    z = t.Z;
                    xyz = t.XYZ;
                }
                else
                {
                    logger.Error("technique {0} does not have default columns", technique);
                    x = Column.Zero;
                    y = Column.Zero;
                    z = Column.Zero;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception GetDefaultColumns");
            }
            logger.ConditionalTrace("< GetDefaultColumns {0} {1} {2}", x, y, z);
        }

        /// <summary>
        /// Refreshes a measurement's Finished flag from the end_time in the measurement table, or
        /// reloads the database info when the id is not yet known.
        /// </summary>
        private static void CheckIfFinshed(int dbHash, int measurementId)
        {
            logger.ConditionalTrace("> CheckIfFinshed {0} {1}", dbHash, measurementId);

            try
            {
                var garteniaDB = DbConnectionList[dbHash];
                if (garteniaDB != null)
                {
                    if (garteniaDB.Measurement.ContainsKey(measurementId))
                    {
                        var sql = $"SELECT end_time FROM measurement WHERE measurement_id={measurementId}";

                        using (var command = new SQLiteCommand(sql, garteniaDB.DBConnection))
                        {
                            var result = command.ExecuteScalar();
                            // ExecuteScalar returns null when the measurement row is missing, and
                            // null is not DBNull.Value, so that case also sets Finished to true;
                            // only a NULL end_time leaves it false.
                            garteniaDB.Measurement[measurementId].Finished = (result != DBNull.Value);
                        }
                    }
                    else
                    {
                        // For an unknown id the info is reloaded instead. InitDatabaseInfo sets
                        // Finished from end_time for each id it loads, so no separate read is made
                        // here.
                        InitDatabaseInfo(dbHash);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in CheckIfFinished");
            }
            logger.ConditionalTrace("< CheckIfFinshed {0}", dbHash);
        }

        /// <summary>
        /// Builds CycliScanTasks, numbered from 1, using the Tasks count and the per-task Label,
        /// Mode and Tech keys in the method table for one measurement.
        /// </summary>
        private static void GetCycliScanData(int dbHash, int measurementId)
        {
            logger.ConditionalTrace("> GetCycliScanData");
            try
            {
                var garteniaDB = DbConnectionList[dbHash];
                if (garteniaDB != null)
                {
                    uint numTasks = 0;
                    var sql = $"SELECT v FROM method WHERE k='Tasks' AND measurement_id={measurementId}";
                    // If the Tasks value is missing or not numeric, numTasks stays 0 and no task
                    // is added.
                    ExecuteScalar(dbHash, sql, ref numTasks);

                    for (var i = 1; i <= numTasks; i++)
                    {
                        // Tasks are stored per database, not per measurement, and TryAdd keeps any
                        // task number that was already present.
                        garteniaDB.CycliScanTasks.TryAdd(i, new CycliScanData
                        {
                            Action = GetMethodParam(garteniaDB.DBConnection, measurementId, i, "Tasks.Label"),
                            Mode = GetMethodParam(garteniaDB.DBConnection, measurementId, i, "Tasks.Mode"),
                            Tech = GetMethodParam(garteniaDB.DBConnection, measurementId, i, "Tasks.Tech"),
                        });
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "GetCycliScanData exception");
            }
            logger.ConditionalTrace("< GetCycliScanData");
        }

        /// <summary>
        /// Reads the Stages count and, for each stage, two EIS flags from the method table into
        /// that measurement's MixedModeStages map.
        /// </summary>
        private static void GetMixedModeData(int dbHash, int measurementId)
        {
            logger.ConditionalTrace("> GetMixedModeData");
            try
            {
                var garteniaDB = DbConnectionList[dbHash];
                if (garteniaDB != null)
                {
                    uint numStages = 0;
                    var sql = $"SELECT v FROM method WHERE k='Stages' AND measurement_id={measurementId}";
                    // A missing or non-numeric Stages value leaves numStages at 0, so no stage is
                    // added.
                    ExecuteScalar(dbHash, sql, ref numStages);

                    for (var i = 1; i <= numStages; i++)
                    {
                        // An id that is not in the Measurement map makes this indexer throw, which
                        // is caught below and loads no stages.
                        garteniaDB.Measurement[measurementId].MixedModeStages.TryAdd(i, new MixedModeStage
                        {
                            // ReSharper disable once StringLiteralTypo
                            EISScanE = GetMethodParam(garteniaDB.DBConnection, measurementId, i, "Stages.Properties", "EISscanE") == "true",
                            EISScanI = GetMethodParam(garteniaDB.DBConnection, measurementId, i, "Stages.Properties", "EISscanI") == "true"
                        });
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "GetMixedModeData exception");
            }
            logger.ConditionalTrace("< GetMixedModeData");
        }

        private static string GetMethodParam(SQLiteConnection connection, int measurementId, int task, string param)
        {
            // Builds an indexed key. Example: param "Tasks.Label" with task 2 looks up
            // "Tasks.Label[2]".
            return GetMethodParam(connection, measurementId, $"{param}[{task}]");
        }
        private static string GetMethodParam(SQLiteConnection connection, int measurementId, int task, string param, string subparam)
        {
            // Example: param "Stages.Properties", task 3 and subparam "EISscanE" look up
            // "Stages.Properties[3].EISscanE".
            return GetMethodParam(connection, measurementId, $"{param}[{task}].{subparam}");
        }

        /// <summary>
        /// Returns the v column of the first method row matching the key and measurement id. A
        /// missing row, a NULL value or any exception gives "".
        /// </summary>
        internal static string GetMethodParam(SQLiteConnection connection, int measurementId, string param)
        {
            var result = ""; //can not be null because its used in string comparisons

            try
            {
                // The key is bound as a parameter, while the int measurement id is placed straight
                // into the text.
                var sql = $"SELECT v FROM method WHERE k=@param AND measurement_id={measurementId}";
                using (var command = new SQLiteCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@param", param);
                    var res = command.ExecuteScalar();
                    if ((res != null) && (DBNull.Value != res))
                    {
                        result = Convert.ToString(res);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "GetMethodParam exception");
            }
            return result;
        }

        /// <summary>
        /// Returns true when the table holds at least one row for the measurement. The table name
        /// is placed into the SQL text directly, because table names cannot be bound as parameters.
        /// </summary>
        private static bool TableHasData(SQLiteConnection connection, int measurementId, string table)
        {
            var result = false;
            
            try
            {
                var sql = $"SELECT 1 FROM {table} WHERE measurement_id={measurementId}";
                using (var command = new SQLiteCommand(sql, connection))
                {
                    // SELECT 1 returns 1 for the first matching row and null when none match. A
                    // missing table throws, which is logged and yields false.
                    var res = command.ExecuteScalar();
                    if ((res != null) && (DBNull.Value != res))
                    {
                        var count = Convert.ToInt64(res);
                        if (count > 0)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "TableHasData exception");
            }
            return result;
        }

        /// <summary>
        /// Same check as above without the measurement filter, so any row in the table gives true.
        /// </summary>
        private static bool TableHasData(SQLiteConnection connection, string table)
        {
            var result = false;
           
            try
            {
                var sql = $"SELECT 1 FROM {table}";
                using (var command = new SQLiteCommand(sql, connection))
                {
                    var res = command.ExecuteScalar();
                    if ((res != null) && (DBNull.Value != res))
                    {
                        var count = Convert.ToInt64(res);
                        if (count > 0)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "TableHasData exception");
            }
            return result;
        }

        /// <summary>
        /// Maps a data meaning to SQL text that refers to a column of the alias p, giving "p.x",
        /// "p.y" or "p.z". For meanings not listed it returns the literal "0". Example: XYZ_T_Em
        /// gives "p.y".
        /// </summary>
        private static string GetE(DataMeaningType datameaning)
        {
            var E = "0";
            switch (datameaning)
            {
                case DataMeaningType.XYZ_T_Im_Em:
                    E = "p.z";
                    break;
                case DataMeaningType.XYZ_Ia_Em_Im:
                case DataMeaningType.XYZ_T_Em_Im:
                case DataMeaningType.XYZ_T_Em:
                    E = "p.y";
                    break;
                case DataMeaningType.XYZ_Ea_Im_Em:
                case DataMeaningType.XYZ_Ea_Im_I2m:
                case DataMeaningType.XYZ_Ea_Iac:
                case DataMeaningType.XYZ_Ea_DtDe:
                case DataMeaningType.XYZ_Ea_Im:
                    E = "p.x";
                    break;
                default:
                    // The "0" fallback is only logged at debug level, so callers get a constant
                    // expression rather than an error.
                    logger.ConditionalDebug("No E data for {0}", datameaning);
                    break;
            }
            return E;
        }

        #endregion
    }
}
