/*
 * Loads fit results for a measurement from its .calc database into DataStorage, reading only when
 * both the analysis and analysis_data tables exist. QueryFitParData groups analysis rows per fit
 * set into instances, each a run of rising measurement-part ids. For each numbered fit parameter
 * it then stores one value series and one error-percent series per fit set, paired with user
 * cycles read from the .idf file. QueryFitData reads three fit data columns per measurement part
 * into the F1, F2 and F3 storage columns. The two public entry points return false on every path.
 */
using RalvaBex.Configs;
using RalvaBex.Handlers;
using static CyvaLix.Database;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using static RalvaBex.DatabaseHandler;

namespace RalvaBex.QueryHandling.DataHandlers
{
    /// <summary>
    /// Inherits OpenDB usage, CheckTableExistance and logging from BaseDataHandler.
    /// </summary>
    internal class CalcDataHandler : BaseDataHandler
    {
        internal CalcDataHandler(ProcessHandler processHandler) : base(processHandler) { }

        /// <summary>
        /// Opens db.CalcFile directly rather than deriving the path from db.File. retVal is never
        /// set to true, so the result does not report whether data was loaded.
        /// </summary>
        internal bool GetFitParData(SelectedDatabase db, (DataStorage storage, DataLUT lut) data)
        {
            bool retVal = false;
            SQLiteConnection conn;

            try
            {
                conn = OpenDB(db.CalcFile);
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Opening Calc Database");
                return retVal;
            }

            if (CheckTableExistance(conn, "analysis_data") && CheckTableExistance(conn, "analysis"))
            {
                QueryFitParData(conn, data, db);
            }

            CloseDB(conn);

            return retVal;
        }

        private void QueryFitParData(SQLiteConnection conn, (DataStorage storage, DataLUT lut) data, SelectedDatabase db)
        {
            // Part ids and user cycles come from the .idf file (db.File), not from the calc
            // connection. A duplicate part id throws on Add and is only logged, which leaves the
            // map partly filled.
            string getmpQ = $"SELECT measurementpart_id, usercycle FROM measurementpart WHERE measurement_id = {db.MeasurementID}";
            Dictionary<int, int> mipLUT = new Dictionary<int, int>();
            try
            {
                RunQueryReader(db.File, getmpQ, delegate (SQLiteDataReader reader)
                {
                    while (reader.Read())
                    {
                        var mpID = reader.GetInt32(0);
                        var uCycle = reader.GetInt32(1);

                        mipLUT.Add(mpID, uCycle);
                    }
                });
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Retrieving measurementpart id List");
            }

            string idQuery = $"SELECT analysis_id, measurementpart_id, analysisfit_id FROM analysis WHERE measurement_id = {db.MeasurementID}";
            // Both maps go fit set, then instance number, then a list. Each row appends to both
            // lists together, so position k in one list matches position k in the other.
            Dictionary<int, Dictionary<int, List<int>>> dataDictionary = new Dictionary<int, Dictionary<int, List<int>>>();
            Dictionary<int, Dictionary<int, List<int>>> analysisDictionary = new Dictionary<int, Dictionary<int, List<int>>>();
            try
            {
                // These counters are shared across fit sets and reset only the first time a fit
                // set appears. Rows of different fit sets that interleave therefore compare part
                // ids across sets.
                int currentmpID = -1;
                int fitInstance = 1;
                RunQueryReader(conn, idQuery, delegate (SQLiteDataReader reader)
                {
                    while (reader.Read())
                    {
                        var anID = reader.GetInt32(0);
                        var mpID = reader.GetInt32(1);
                        var fitSet = reader.GetInt32(2);
                        // A part id missing from mipLUT throws KeyNotFoundException. The catch
                        // below then stops reading further rows, and the dictionaries keep what
                        // was already built.
                        var uCycle = mipLUT[mpID];

                        if (!dataDictionary.ContainsKey(fitSet))
                        {
                            dataDictionary.Add(fitSet, new Dictionary<int, List<int>>());
                            analysisDictionary.Add(fitSet, new Dictionary<int, List<int>>());
                            fitInstance = 1;
                            currentmpID = -1;
                        }
                        
                        if (!dataDictionary[fitSet].ContainsKey(fitInstance))
                        {
                            dataDictionary[fitSet].Add(fitInstance, new List<int>());
                        }

                        if(!analysisDictionary[fitSet].ContainsKey(fitInstance))
                        {
                            analysisDictionary[fitSet].Add(fitInstance, new List<int>());
                        }

                        // While part ids rise, rows stay in the same instance; an equal or lower
                        // id starts a new one. For example, ids 10, 11, 12, 10, 11 in one fit set
                        // give instance 1 with three cycles and instance 2 with two.
                        if (currentmpID < mpID)
                        {
                            dataDictionary[fitSet][fitInstance].Add(uCycle);
                            analysisDictionary[fitSet][fitInstance].Add(anID);
                        }
                        else
                        {
                            fitInstance++;

                            dataDictionary[fitSet].Add(fitInstance, new List<int>());
                            dataDictionary[fitSet][fitInstance].Add(uCycle);

                            analysisDictionary[fitSet].Add(fitInstance, new List<int>());
                            analysisDictionary[fitSet][fitInstance].Add(anID);
                        }
                        currentmpID = mpID;
                    }
                });
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Retrieving ID List");
            }

            // The 'Fit' value is read as the parameter count. A null result converts to 0, so no
            // parameter is read, and a failed conversion keeps -1, which skips the loop.
            var varCountObject = RunQuery(conn, "SELECT v FROM analysis_data WHERE k = 'Fit'");
            int varCount = -1;
            try
            {
                varCount = Convert.ToInt32(varCountObject);
            }
            catch(Exception exception)
            {
                logger.Error(exception, $"Exception in Retrieving variable count");
            }

            if (varCount > -1)
            {
                for (int i = 1; i<= varCount; i++)
                {
                    // UNION ALL returns the distinct name rows followed by the distinct unit rows.
                    // Exactly one of each gives the two results needed below; more or fewer
                    // variants make the parameter be logged and skipped.
                    string dataQuery = $"SELECT DISTINCT v FROM analysis_data WHERE k = 'Fit.Par[{i}]' UNION ALL SELECT DISTINCT v FROM analysis_data WHERE k = 'Fit.Unit[{i}]'";
                    List<object> parResults = new List<object>();
                    try
                    {
                        RunQueryReader(conn, dataQuery, delegate (SQLiteDataReader reader)
                        {
                            while (reader.Read())
                            {
                                parResults.Add(reader.GetValue(0));
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        logger.Error(exception, $"Exception in Retrieving variable data for par {i}");
                    }

                    if(parResults.Count == 2)
                    {
                        try
                        {
                            // An exception anywhere in this loop aborts parameter i for every fit
                            // set not yet stored.
                            foreach (var element in dataDictionary)
                            {
                                FitParDataStorage storage = new FitParDataStorage
                                {
                                    Par = Convert.ToString(parResults[0]),
                                    Unit = Convert.ToString(parResults[1])
                                };

                                // The error series reuses the parameter name with " Error%"
                                // appended and always uses "%" as its unit.
                                FitParDataStorage storageError = new FitParDataStorage
                                {
                                    Par = Convert.ToString(parResults[0] + " Error%"),
                                    Unit = Convert.ToString("%")
                                };
                                foreach (var analysis in element.Value)
                                {
                                    // Only the analysis ids of this instance are read. Each row is
                                    // paired with the cycle at the position of its analysis id.
                                    string idList = string.Join(",", analysisDictionary[element.Key][analysis.Key]);

                                    string dataGetQuery = $"SELECT analysis_id, v FROM analysis_data WHERE k = 'Fit.Value[{i}]' AND analysis_id IN ({idList})";
                                    string dataGetQueryError = $"SELECT analysis_id, v FROM analysis_data WHERE k = 'Fit.Error%[{i}]' AND analysis_id IN ({idList})";

                                    int an_id = 0;
                                    RunQueryReader(conn, dataGetQuery, delegate (SQLiteDataReader reader)
                                    {
                                        while (reader.Read())
                                        {
                                            // The analysis id and cycle lists were appended in
                                            // lockstep, so the same index finds the cycle. For
                                            // example, ids [40, 41, 42] with cycles [1, 2, 3] send
                                            // the row for 41 to index 1 and cycle 2.
                                            an_id = analysisDictionary[element.Key][analysis.Key].IndexOf(reader.GetInt32(0));
                                            // Values are parsed with the invariant culture, so a
                                            // decimal point is expected. A parse failure throws
                                            // into the catch below.
                                            storage.AddPoint(analysis.Key, analysis.Value[an_id], Convert.ToDouble(reader.GetValue(1), CultureInfo.InvariantCulture));
                                        }
                                    });

                                    an_id = 0;
                                    RunQueryReader(conn, dataGetQueryError, delegate (SQLiteDataReader reader)
                                    {
                                        while (reader.Read())
                                        {
                                            an_id = analysisDictionary[element.Key][analysis.Key].IndexOf(reader.GetInt32(0));
                                            storageError.AddPoint(analysis.Key, analysis.Value[an_id], Convert.ToDouble(reader.GetValue(1), CultureInfo.InvariantCulture));
                                        }
                                    });
                                }

                                // Stored under the fit set and the 1-based parameter index, once
                                // per fit set after all its instances are read.
                                data.storage.AddFitParData(element.Key, i, storage);
                                data.storage.AddFitErrorParData(element.Key, i, storageError);
                            }
                        }
                        catch (Exception exception)
                        {
                            logger.Error(exception, $"Exception in converting variable data for par {i}");
                        }
                    }
                    else
                    {
                        logger.Error($"Exception in Retrieving, not all data could be retrieved {i}");
                    }
                }
            }
        }

        /// <summary>
        /// Like GetFitParData, but the calc path is derived from db.File by replacing ".idf", and
        /// it also returns false on every path.
        /// </summary>
        internal bool GetFitData(SelectedDatabase db, (DataStorage storage, DataLUT lut) data)
        {
            bool retVal = false;
            SQLiteConnection conn;

            try
            {
                conn = OpenDB(db.File.Replace(".idf", ".calc"));
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Opening Calc Database");
                return retVal;
            }

            if (CheckTableExistance(conn, "analysis_data") && CheckTableExistance(conn, "analysis"))
            {
                QueryFitData(conn, data, db);
            }

            CloseDB(conn);

            return retVal;
        }

        internal void QueryFitData(SQLiteConnection conn, (DataStorage storage, DataLUT lut) data, SelectedDatabase db)
        {
            // The join keeps only fit data whose analysis belongs to this measurement. The columns
            // come back as fdn_3, fdn_1, fdn_2, so F1 holds fdn_3, F2 holds fdn_1 and F3 holds
            // fdn_2.
            string dataQuery = $"SELECT a.measurementpart_id, af.fdn_3, af.fdn_1, af.fdn_2 FROM analysis_FitData AS af INNER JOIN analysis AS a ON a.analysis_id = af.analysis_id WHERE a.measurement_id = {db.MeasurementID}";

            Dictionary<int, List<double>> F1 = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> F2 = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> F3 = new Dictionary<int, List<double>>();

            try
            {
                RunQueryReader(conn, dataQuery, delegate (SQLiteDataReader reader)
                {
                    while (reader.Read())
                    {
                        var partID = reader.GetInt32(0);
                        // GetDouble on a NULL value throws; since AddData runs only after every
                        // row is read, any such failure stores none of the three columns.
                        var datapoint_f1 = reader.GetDouble(1);
                        var datapoint_f2 = reader.GetDouble(2);
                        var datapoint_f3 = reader.GetDouble(3);

                        // The three maps are always created together for a part id, so they share
                        // the same keys and list lengths.
                        if (!F1.ContainsKey(partID))
                        {
                            F1.Add(partID, new List<double>());
                            F2.Add(partID, new List<double>());
                            F3.Add(partID, new List<double>());
                        }

                        F1[partID].Add(datapoint_f1);
                        F2[partID].Add(datapoint_f2);
                        F3[partID].Add(datapoint_f3);
                    }
                });

                data.storage.AddData(DataColumn.F1, F1, overrideData: false);
                data.storage.AddData(DataColumn.F2, F2, overrideData: false);
                data.storage.AddData(DataColumn.F3, F3, overrideData: false);
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Retrieving measurementpart id List");
            }
        }
    }
}
