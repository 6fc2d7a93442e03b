/*
 * Builds and exports measurement data from the SQLite measurement file and its calculated
 * companion tables. Export requests are first mapped to the tables their columns live in. Derived
 * tables (calculated, cycledata, harmonics) are created or topped up on demand, and then either
 * their presence is checked or a joined SELECT is produced. The harmonics path reads raw samples
 * per point, runs a forward FFT and stores per-harmonic magnitudes. It remembers the last
 * processed point id in the cached measurement info so later calls only process newer points. The
 * export methods run QueryBuilder's query and write delimited text, battery parameters or fit
 * results to a file, or fill point arrays for callers, sharing the per-file entry in
 * DbConnectionList keyed by the database hash.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using CyvaLix.DataTransform;
using CyvaLix.DataTransform.Interfaces;
using CyvaLix.DataTransform.Service;
using MathNet.Numerics.IntegralTransforms;
using NLog;

namespace CyvaLix
{
    public static partial class Database
    {
        #region Export Data
        /// <summary>
        /// Prepares both derived tables for one measurement: the data meaning is resolved once and
        /// passed to both builders, and calculated is built before cycledata. Any exception from
        /// these steps is logged as fatal and reported as false instead of being thrown.
        /// </summary>
        public static bool CreateCalcData(int dbHash, int measurementId)
        {
            try
            {
                DataMeaningType dataMeaning = GetDataMeaning(dbHash, measurementId);
                CreateCalculatedTable(dbHash, measurementId, dataMeaning);
                CreateCycledataTable(dbHash, measurementId, dataMeaning);
                return true;
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "Exception in CreateCalcData");
            }
            return false;
        }
        /// <summary>
        /// Reports whether every table needed to read one export column is present. Derived tables
        /// for that column are created or refreshed first, so the check runs against their current
        /// state. If the main connection is null nothing is queried and true is returned.
        /// </summary>
        public static bool ExportColumnsExist(int dBHash, int measurementId, Column column)
        {
            // The switch below ORs this constant into exactly one flag, the one matching the
            // column's table; a table name not listed leaves all flags false.
            var check = true;
            bool result = true;

            bool needPointFra = false;
            bool needAnalog = false;
            bool needPointStatus = false;
            bool needCalculated = false;
            bool needCycledata = false;
            bool needPointData = false;
            bool needHarmonics = false;
            bool needAnalysisData = false;

            
            switch (ColumnInfo.GetTable(column))
            {
                case "pointfra":
                    needPointFra |= check;
                    break;
                case "analog":
                    needAnalog |= check;
                    break;
                case "point_expanded_status":
                    needPointStatus |= check;
                    break;
                case "calculated":
                    needCalculated |= check;
                    break;
                case "cycledata":
                    needCycledata |= check;
                    break;
                case "pointdata":
                    needPointData |= check;
                    break;
                case "harmonics":
                    needHarmonics |= check;
                    break;
                case "analysis_FitData":
                    needAnalysisData |= check;
                    break;
            }

            // Harmonics are built from point data rather than from the data meaning, which is why
            // only the calculated and cycledata builders take it.
            DataMeaningType dataMeaning = GetDataMeaning(dBHash, measurementId);
            if (needCalculated)
            {
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
            }
            // Cycledata is produced from calculated values, so the calculated table is built first
            // here too, even when the column itself does not need it.
            if (needCycledata)
            {
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
                CreateCycledataTable(dBHash, measurementId, dataMeaning);
            }
            if (needHarmonics)
            {
                CreateHarmonicsTable(dBHash, measurementId);
            }
            if (needAnalysisData)
            {
                // For analysis fit columns nothing is generated; the call only makes sure the calc
                // database connection exists before its schema is queried below.
                GetCalcDBConnection(dBHash);
            }
            try
            {
                var conn = DbConnectionList[dBHash]?.DBConnection;
                if (conn != null)
                {
                    List<string> querylist = new List<string>();

                    // The point table and measurementpart are always required, because every
                    // export query selects from points joined to their measurement part.
                    string namePoints = needPointStatus ? "point_expanded_status" : "point";
                    querylist.Add("SELECT name FROM sqlite_master WHERE type='table' AND name='" + namePoints + "'");
                    querylist.Add("SELECT name FROM sqlite_master WHERE type='table' AND name='measurementpart'");
                    if (needPointFra)
                    {
                        querylist.Add("SELECT name FROM sqlite_master WHERE type='table' AND name='pointfra'");
                    }
                    if (needCalculated)
                    {
                        // The calcdb prefix looks the table up in the schema of the database
                        // attached under that name, not in the main file.
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='calculated'");
                    }
                    if (needHarmonics)
                    {
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='harmonics'");
                    }
                    if (needAnalog)
                    {
                        querylist.Add("SELECT name FROM sqlite_master WHERE type='table' AND name='analog'");
                    }
                    if (needCycledata)
                    {
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='batterydata'");
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='cycledata'");
                    }
                    else if (needPointData)
                    {
                        querylist.Add("SELECT name FROM sqlite_master WHERE type='table' AND name='pointdata'");
                    }
                    if (needAnalysisData)
                    {
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='analysis_FitData'");
                        querylist.Add("SELECT name FROM calcdb.sqlite_master WHERE type='table' AND name='analysis'");
                    }

                    // Each query returns a row only when the named table exists. One empty result
                    // turns the whole answer to false, but the remaining checks still run.
                    SQLiteCommand commands = new SQLiteCommand(conn);
                    foreach (string querytodo in querylist)
                    {
                        commands.CommandText = querytodo;
                        using (SQLiteDataReader reader = commands.ExecuteReader())
                        {
                            if (!reader.HasRows)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                logger.Fatal(ex, "Exception in ExportColumnsExist");
            }
            return result;
        }
        /// <summary>
        /// Produces the SELECT that reads the given columns for one measurement. It uses the same
        /// column-to-table mapping and on-demand table creation as ExportColumnsExist, then adds
        /// only the joins the selected tables need.
        /// </summary>
        private static string CreateOutputSQL(int dBHash, int measurementId, Column[] columns, int cycle = -1, int task = -1)
        {
            var check = true;
            bool needPointFra = false;
            bool needAnalog = false;
            bool needPointStatus = false;
            bool needCalculated = false;
            bool needCycledata = false;
            bool needPointData = false;
            bool needHarmonics = false;
            bool needAnalysisData = false;
            
            foreach (Column column in columns)
            {
                switch (ColumnInfo.GetTable(column))
                {
                    case "pointfra":
                        needPointFra |= check;
                        break;
                    case "analog":
                        needAnalog |= check;
                        break;
                    case "point_expanded_status":
                        needPointStatus |= check;
                        break;
                    case "calculated":
                        needCalculated |= check;
                        break;
                    case "cycledata":
                        needCycledata |= check;
                        break;
                    case "pointdata":
                        needPointData |= check;
                        break;
                    case "harmonics":
                        needHarmonics |= check;
                        break;
                    case "analysis_FitData":
                        needAnalysisData |= check;
                        break;
                }
            }
            DataMeaningType dataMeaning = GetDataMeaning(dBHash, measurementId);
            if (needCalculated)
            {
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
            }
            if (needCycledata)
            {
                CreateCalculatedTable(dBHash, measurementId, dataMeaning);
                CreateCycledataTable(dBHash, measurementId, dataMeaning);
            }
            if (needHarmonics)
            {
                CreateHarmonicsTable(dBHash, measurementId);
            }
            if (needAnalysisData)
            {
                GetCalcDBConnection(dBHash);
            }

            string nameofTable = needPointStatus ? "point_expanded_status" : "point";
            string s = "";
            // Columns whose resolved name is empty are skipped. For columns A, B, C where C
            // resolves to "", the loop yields "a,b," and the trim below drops the trailing comma.
            for (int j = 0; j < columns.Length; j++)
            {
                string cs = GetColumnName(columns[j], dataMeaning);
                if (cs.Length > 0)
                {
                    s += cs;
                    if (j < columns.Length - 1)
                    {
                        s += ",";
                    }
                }
            }
            if (s.EndsWith(","))
            {
                s = s.Remove(s.Length - 1);
            }

            // Cycle and level filters are appended to this INNER JOIN condition, so they restrict
            // which measurement parts join rather than acting as a WHERE clause.
            string sql = string.Format("SELECT {0} FROM {1} AS p\r\n" +
                                       "INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id AND part.measurement_id={2} ",
                s, nameofTable, measurementId);
            // Only positive values filter, so the default -1 (and 0) return every cycle or level.
            if (cycle > 0)
            {
                sql += string.Format(" AND cycle={0}", cycle);
            }
            if (task > 0)
            {
                sql += string.Format(" AND level={0}", task);
            }
            if (needPointFra)
            {
                sql += " INNER JOIN pointfra AS pf ON p.point_id = pf.point_id";
            }
            if (needCalculated)
            {
                sql += " INNER JOIN calculated AS calc ON p.point_id = calc.point_id";
            }
            if (needHarmonics)
            {
                sql += " INNER JOIN harmonics AS har ON p.point_id = har.point_id";
            }
            // Both analog channels are LEFT JOINed, so points without analog rows still appear,
            // with null An1/An2.
            if (needAnalog)
            {
                sql +=
                    " LEFT JOIN --only ch1\r\n" +
                    "                            (SELECT point_id, e AS An1 FROM analog WHERE channel = 1) AS c1\r\n" +
                    "                          ON c1.point_id = p.point_id\r\n" +
                    "                          LEFT JOIN --only ch2\r\n" +
                    "                            (SELECT point_id, e AS An2 FROM analog WHERE channel = 2) AS c2\r\n" +
                    "                          ON c1.point_id = c2.point_id ";
            }
            // The cycledata join groups by usercycle, giving one row per user cycle above zero.
            // The pointdata join is used only when cycledata is not requested.
            if (needCycledata)
            {
                sql +=
                    " INNER JOIN batterydata AS bd ON part.measurement_id = bd.measurement_id\r\n" +
                    "                          INNER JOIN cycledata AS cd ON cd.usercycle = part.usercycle AND cd.usercycle > 0 GROUP BY cd.usercycle";
            }
            else if (needPointData)
            {
                sql +=
                    " INNER JOIN pointdata AS pd ON p.point_id = pd.point_id";
            }
            // Fit-data columns replace the whole statement: the point joins, filters and other
            // columns built above are discarded, and rows come from the analysis tables in calcdb.
            if (needAnalysisData)
            {
                sql = "SELECT " + s +
                      " FROM calcdb.analysis_FitData AS af\r\n" +
                      "                         INNER JOIN calcdb.analysis AS a ON a.analysis_id = af.analysis_id";
            }

            return sql;
        }

        /// <summary>
        /// Reads technique details from the cached measurement info without querying the database.
        /// When the hash or measurement is not cached, it returns false with method and technique
        /// -1 and both counts 0.
        /// </summary>
        public static bool GetTechniqueInfo(int dbHash, int measurementId, out int methodId, out int techniqueId, out int analagChannels, out int extraparts)
        {
            logger.ConditionalTrace("> GetTechniqueInfo");
            bool result = false;
            methodId = -1;
            techniqueId = -1;
            analagChannels = 0;
            extraparts = 0;

            if (DbConnectionList.ContainsKey(dbHash))
            {
                var mt = DbConnectionList[dbHash].Measurement;
                if (mt.ContainsKey(measurementId))
                {
                    methodId = mt[measurementId].MethodId;
                    techniqueId = mt[measurementId].TechniqueId;
                    // Multi-channel measurements report one extra data part, all others none; the
                    // trace below prints this value as an ExtraDataParts name.
                    extraparts = mt[measurementId].MultiChannel ? 1 : 0;

                    analagChannels = mt[measurementId].NumberOfAnalogInputs;
                    result = true;
                }
            }
            logger.ConditionalTrace("< GetTechniqueInfo mid={0} tid={1} nanalog={2} extraparts={3}={4}", 
                methodId, 
                techniqueId, 
                analagChannels, 
                extraparts, ((ExtraDataParts)extraparts).ToString());
            return result;
        }

        /// <summary>
        /// Answers from the cached measurement info only; an unknown hash or measurement, or any
        /// exception, gives false.
        /// </summary>
        public static bool IsDBMultiChannel(int dbHash, int measurementID)
        {
            try
            {
                if (DbConnectionList.ContainsKey(dbHash))
                {
                    var mt = DbConnectionList[dbHash].Measurement;
                    if (mt.ContainsKey(measurementID))
                    {
                        return mt[measurementID].MultiChannel;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in IsDBMultiChannel");
                return false;
            }
            return false;
        }

        #endregion

        #region Batterydata

        /// <summary>
        /// Delegates to FillBatteryDataTable with its flag set to true and returns that call's
        /// result.
        /// </summary>
        public static bool RevertBatteryData(int dbHash, int measurementId)
        {
            logger.ConditionalTrace("> RevertBatteryData");
            var retval = FillBatteryDataTable(dbHash, measurementId, true);
            logger.ConditionalTrace("< RevertBatteryData {0}", retval);
            return retval;
        }
        /// <summary>
        /// Reads the four battery parameters of one measurement from the calc database. They stay 0
        /// and the result false when the connection or the batterydata table is missing, or no row
        /// matches.
        /// </summary>
        public static bool GetBatteryData(int dbHash, int measurementId, out double activemass, out double density, out double area, out double crate)
        {
            logger.ConditionalTrace("> GetBatteryData");
            bool result = false;
            activemass = 0;
            density = 0;
            area = 0;
            crate = 0;
            try
            {
                var connCalc = DbConnectionList[dbHash]?.DBConnectionCalc;
                if (connCalc != null)
                {
                    if (ExistsTable("batterydata", connCalc))
                    {
                        string query = string.Format("SELECT activemass,density,area,crate FROM batterydata WHERE measurement_id={0}", measurementId);
                        using (SQLiteCommand command = new SQLiteCommand(query, connCalc))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                // If several rows share the measurement id, each read overwrites
                                // the outputs, so the last row returned wins.
                                while (reader.Read())
                                {
                                    activemass = reader.GetDouble(0);
                                    density = reader.GetDouble(1);
                                    area = reader.GetDouble(2);
                                    crate = reader.GetDouble(3);
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetBatteryData");
            }
            logger.ConditionalTrace("< GetBatteryData {0}", result);
            return result;
        }

        /// <summary>
        /// Updates the battery parameters of an existing batterydata row; no row is inserted when
        /// none matches.
        /// </summary>
        public static bool SetBatteryData(int dbHash, int measurementId, double activemass, double density, double area, double crate)
        {
            logger.ConditionalTrace("> SetBatteryData");
            bool result = false;
            try
            {
                var connCalc = DbConnectionList[dbHash]?.DBConnectionCalc;
                if (connCalc != null)
                {
                    if (ExistsTable("batterydata", connCalc))
                    {
                        string query = @"UPDATE batterydata
                                        SET activemass=@activemass,
                                        density=@density,
                                        area=@area,
                                        crate=@crate
                                        WHERE measurement_id=@measurementId";
                        using (SQLiteCommand command = new SQLiteCommand(query, connCalc))
                        {
                            command.Parameters.AddWithValue("@activemass", activemass);
                            command.Parameters.AddWithValue("@density", density);
                            command.Parameters.AddWithValue("@area", area);
                            command.Parameters.AddWithValue("@crate", crate);
                            command.Parameters.AddWithValue("@measurementId", measurementId);
                            // The count of updated rows is only logged: true is returned even when
                            // it is zero, as long as the table exists and the statement ran.
                            int changeCount = command.ExecuteNonQuery();
                            logger.ConditionalDebug("Updated batterydata rows: {0}", changeCount);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in SetBatteryData");
            }
            logger.ConditionalTrace("< SetBatteryData {0}", result);
            return result;
        }

        /// <summary>
        /// Makes sure the harmonics table holds results for the points of this measurement. It only
        /// acts for cycliscan or Impedance measurements and processes just the points added since
        /// the last run.
        /// </summary>
        private static void CreateHarmonicsTable(int dbHash, int measurementId)
        {
            logger.ConditionalTrace("> CreateHarmonicsTable");
            try
            {
                var connMain = DbConnectionList[dbHash]?.DBConnection;
                if (connMain != null)
                {
                    // The measurement cache is reloaded when this id is missing, because the
                    // method and the harmonic progress counter below are read from it.
                    if (!DbConnectionList[dbHash].Measurement.ContainsKey(measurementId))
                    {
                        InitDatabaseInfo(dbHash);
                    }

                    if (IsCycliscanMethod(dbHash, measurementId) || DbConnectionList[dbHash].Measurement[measurementId].Method == "Impedance")
                    {
                        var connCalc = GetCalcDBConnection(dbHash);
                        string query = "";

                        // On first use the table is created and every point is processed from
                        // point id 0; the id of the last processed point is kept in the
                        // measurement cache.
                        if (!ExistsTable("harmonics", connCalc))
                        {
                            query = "CREATE TABLE IF NOT EXISTS harmonics (point_id INTEGER, harmonic INTEGER, frequency REAL, Eabs REAL, Iabs REAL)";
                            using (SQLiteCommand command = new SQLiteCommand(query, connCalc))
                            {
                                command.ExecuteNonQuery();
                            }

                            DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedHarmonicPointID = FillHarmonicTable(connMain, connCalc, 0);
                        }
                        else
                        {
                            // Later calls compare the newest point of the measurement with the
                            // stored progress counter. For example, with points up to 120 stored
                            // and 150 now present, only points 121 to 150 are transformed and
                            // appended.
                            uint lastGarteniaId = GetLastPointOfMeasurement(dbHash, measurementId);
                            int lastCalcPointId = DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedHarmonicPointID;

                            if (lastGarteniaId > lastCalcPointId)
                            {
                                DbConnectionList[dbHash].Measurement[measurementId].LastCalculatedHarmonicPointID = FillHarmonicTable(connMain, connCalc, lastCalcPointId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateHarmonicsTable");
            }
            logger.ConditionalTrace("< CreateHarmonicsTable");
        }

        /// <summary>
        /// Transforms the samples of each pointfra row after startPointId into harmonic magnitudes.
        /// It writes them to the calc database and returns the id of the last point read, or
        /// startPointId when no row follows it or the main connection is null.
        /// </summary>
        private static int FillHarmonicTable(SQLiteConnection connMainDB, SQLiteConnection connCalcDB, int startPointId)
        {
            logger.ConditionalTrace("> FillHarmonicTable start at pointid {0}", startPointId);
            int lastPointID = startPointId;
            // The query has no measurement filter, so every pointfra row in the file with a higher
            // id is processed.
            string query = string.Format("SELECT point_id,f FROM pointfra WHERE point_id > {0}", startPointId);

            if (connMainDB != null)
            {
                // All inserts go through one transaction on the calc connection and are committed
                // once after the last point; an exception before Commit leaves the transaction
                // uncommitted when it is disposed.
                using (SQLiteTransaction sqlt = connCalcDB.BeginTransaction())
                using (SQLiteCommand command = new SQLiteCommand(query, connMainDB))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    int lastID = startPointId;
                    while (reader.Read())
                    {
                        lastID = reader.GetInt32(0);
                        double freq = reader.GetDouble(1);
                        // The transform runs over 32 samples; a point with fewer pointdata rows
                        // leaves the remaining slots zero.
                        Complex[] cE = new Complex[32];
                        Complex[] cI = new Complex[32];
                        
                        string querydata = string.Format("SELECT i,e FROM pointdata WHERE point_id={0}", lastID);
                        using (SQLiteCommand cmddata = new SQLiteCommand(querydata, connMainDB))
                        using (SQLiteDataReader readerdata = cmddata.ExecuteReader())
                        {
                            int i = 0;
                            while (readerdata.Read())
                            {
                                cE[i] = new Complex(readerdata.GetDouble(1)/16, 0);
                                cI[i] = new Complex(readerdata.GetDouble(0)/16, 0);
                                i++;
                            }
                        }

                        // AsymmetricScaling applies no scaling in the forward direction, so bin
                        // values are plain sums over the 32 input samples.
                        Fourier.Forward(cE, FourierOptions.AsymmetricScaling);
                        Fourier.Forward(cI, FourierOptions.AsymmetricScaling);

                        double[] Eabs = new double[16];
                        double[] Iabs = new double[16];
                        // Bin 0 holds the mean and is skipped, so entry i holds bin i+1, the
                        // (i+1)-th harmonic of the point's base frequency.
                        for (int i = 0; i < 16; i++)
                        {
                            double real = cE[i + 1].Real;
                            double img = cE[i + 1].Imaginary;
                            double real2 = cI[i + 1].Real;
                            double img2 = cI[i + 1].Imaginary;
                            Eabs[i] = Math.Sqrt(real*real + img*img);
                            Iabs[i] = Math.Sqrt(real2*real2 + img2*img2);
                        }

                        // Harmonics 1 to 15 are written, each with frequency freq·k; for a base
                        // frequency of 10 Hz, harmonic 3 is stored at 30 Hz.
                        for (int i = 0; i < 15; i++)
                        {
                            string queryWriteEIZF = "INSERT INTO harmonics (point_id,harmonic,frequency,Eabs,Iabs) VALUES (@id,@har,@f,@eabs,@iabs)";
                            using (SQLiteCommand cmdWriteEIZF = new SQLiteCommand(queryWriteEIZF, connCalcDB, sqlt))
                            {
                                cmdWriteEIZF.Parameters.Add("@id", System.Data.DbType.UInt32).Value = lastID;
                                cmdWriteEIZF.Parameters.Add("@har", System.Data.DbType.UInt32).Value = (i + 1);
                                cmdWriteEIZF.Parameters.Add("@f", System.Data.DbType.Double).Value = (freq * (i + 1));
                                cmdWriteEIZF.Parameters.Add("@eabs", System.Data.DbType.Double).Value = Eabs[i];
                                cmdWriteEIZF.Parameters.Add("@iabs", System.Data.DbType.Double).Value = Iabs[i];
                                cmdWriteEIZF.ExecuteNonQuery();
                                cmdWriteEIZF.Parameters.Clear();
                            }
                        }
                        
                    }

                    sqlt.Commit();
                    lastPointID = lastID;
                }
            }
            logger.ConditionalTrace("< FillHarmonicTable finished at pointid {0}", lastPointID);
            return lastPointID;
        }


        #endregion

        #region Database Export
        /// <summary>
        /// Writes the x, y and z values of the rows selected by QueryBuilder to a delimited text
        /// file, optionally with a header and with data transforms applied per row. An empty query
        /// writes nothing and still returns true; any exception while exporting returns false.
        /// </summary>
        public static bool ExportDataXYZ(int dBHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, string filename, bool header, string delimeter, int precision, ExportMode exportMode, IDataTransformList transformList = null)
        {
            logger.ConditionalTrace("> ExportDataXYZ {0} {1} {2} {3} {4} {5} {6} {7} {8}", x, y, z, dPart, dSelect, dCycle, filename, header, delimeter);
            bool result = true;
            IDataTransformService transformService = null;
            string query;
            string axisdef;
            query = QueryBuilder(dBHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, false, out axisdef);
            int exportCount = 0;
            if (query.Length > 0)
            {
                try
                {
                    var conn = DbConnectionList[dBHash]?.DBConnection;
                    if (conn != null)
                    {
                        bool isCycliscanMethod = IsCycliscanMethod(dBHash, measurementId);
                        // ExportMode.emAppend appends to an existing file; every other mode
                        // overwrites it.
                        using (StreamWriter sw = new StreamWriter(filename, exportMode==ExportMode.emAppend))
                        using (SQLiteCommand command = new SQLiteCommand(query, conn))
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // The transform service is created only for a non-empty list.
                            // CheckTransformListApplicable gets the three export columns before
                            // any row is read, and only transforms flagged as applied are run
                            // later.
                            if (transformList != null && transformList.Count() > 0)
                            {
                                transformService = new AnalogTransformService();
                                var columnlist = new[] {x, y, z};
                                transformService.CheckTransformListApplicable(transformList, columnlist);
                            }
                            if (header)
                            {
                                string c = isCycliscanMethod ? "Cycle,Task," : string.Empty;
                                // When all three axes are Default, the real default columns are
                                // looked up so the header shows actual names and units; this only
                                // happens when a header is written.
                                if (x == Column.Default && y == Column.Default && z == Column.Default)
                                {
                                    GetDefaultColumns(dBHash, measurementId, ref x, ref y, ref z, ref axisdef);
                                }
                                string xUnit = ColumnInfo.GetUnitString(x, conn, measurementId);
                                string yUnit = ColumnInfo.GetUnitString(y, conn, measurementId);
                                string zUnit = ColumnInfo.GetUnitString(z, conn, measurementId);
                                // Headers read "Name [unit]", or just the column name when the
                                // unit string is empty.
                                string strX = (xUnit == "") ? string.Format("{0}", x) : string.Format("{0} [{1}]", x, xUnit);
                                string strY = (yUnit == "") ? string.Format("{0}", y) : string.Format("{0} [{1}]", y, yUnit);
                                string strZ = (zUnit == "") ? string.Format("{0}", z) : string.Format("{0} [{1}]", z, zUnit);
                                sw.WriteLine(c + strX + delimeter + strY + delimeter + strZ);
                            }
                            string cyctask = string.Empty;
                            var axisvalues = new double[3];
                            while (reader.Read())
                            {
                                exportCount++;
                                if (isCycliscanMethod)
                                {
                                    // For cycliscan measurements each line starts with the cycle
                                    // (reader column 5) and then the task (reader column 4), each
                                    // followed by the delimiter.
                                    cyctask = string.Format("{0}{1}{2}{3}", reader.GetInt32(5), delimeter, reader.GetInt32(4), delimeter);
                                }

                                
                                axisvalues[0] = reader.GetDouble(0);
                                axisvalues[1] = reader.GetDouble(1);
                                axisvalues[2] = reader.GetDouble(2);
                                // Transforms run in list order, each overwriting the axis named by
                                // its targetColumn, so a later transform sees earlier results. A
                                // transform column that is not one of x, y, z gives index -1,
                                // which throws and is caught below, returning false.
                                if (transformList != null && transformList.Count() > 0)
                                {
                                    var axislist = new[] {x,y,z};
                                    for (int t = 0; t < transformList.Count(); t++)
                                    {
                                        var transform = transformList.Item(t);
                                        if (transform.applied)
                                        {
                                            int ix = Array.IndexOf(axislist, transform.x);
                                            int iy = Array.IndexOf(axislist, transform.y);
                                            int iz = Array.IndexOf(axislist, transform.z);
                                            int it = Array.IndexOf(axislist, transform.targetColumn);
                                            axisvalues[it] = transformService.ApplyTransForm(transform, axisvalues[ix], axisvalues[iy], axisvalues[iz]);
                                        }
                                    }
                                }
                                // E format in the invariant culture: with precision 3, 1234.5 is
                                // written as 1.235E+003.
                                string format = string.Format("E{0}", precision);
                                sw.WriteLine(cyctask +
                                             axisvalues[0].ToString(format, CultureInfo.InvariantCulture) + delimeter +
                                             axisvalues[1].ToString(format, CultureInfo.InvariantCulture) + delimeter +
                                             axisvalues[2].ToString(format, CultureInfo.InvariantCulture));
                            }
                            reader.Close();
                            // A blank line ends each non-empty block, which keeps blocks separated
                            // when several exports are appended to one file.
                            if (exportCount > 0) sw.WriteLine(string.Empty);
                            sw.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    logger.Fatal(ex, "Exception in ExportDataXYZ");
                }
            }
            logger.ConditionalTrace("< ExportDataXYZ");


            return result;
        }

        /// <summary>
        /// Writes the fit parameters of one analysis as delimited lines. The file is only created
        /// when at least one parameter is found, and true is returned even when none is.
        /// </summary>
        public static bool OutputFitData(string db, int analysisID, string filename, bool header, string delimeter, int precision)
        {
            try
            {
                var results = QueryFitData(db, analysisID, precision);
                string format = string.Format("E{0}", precision);
                if (results.Count > 0)
                {
                    using (StreamWriter sw = new StreamWriter(filename))
                    {
                        if (header)
                        {
                            sw.WriteLine("Par" + delimeter +
                                         "Fixed" + delimeter +
                                         "Value" + delimeter +
                                         "Error" + delimeter +
                                         "Min" + delimeter +
                                         "Max" + delimeter +
                                         "Unit");
                        }
                        for (int i = 0; i < results.Count; i++)
                        {
                            // Fixed is written as the bool's text; Value, Error, Min and Max use
                            // the same invariant E format as the XYZ export.
                            sw.WriteLine(string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}",
                                results[i].Par, delimeter,
                                results[i].Fixed, delimeter,
                                results[i].Value.ToString(format, CultureInfo.InvariantCulture), delimeter,
                                results[i].Error.ToString(format, CultureInfo.InvariantCulture), delimeter,
                                results[i].Min.ToString(format, CultureInfo.InvariantCulture), delimeter,
                                results[i].Max.ToString(format, CultureInfo.InvariantCulture), delimeter,
                                results[i].Unit));
                        }
                        sw.WriteLine(string.Empty);
                        sw.Close();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "Exception in OutputFitData");
                return false;
            }
        }
        
        /// <summary>
        /// Returns one FitDataResult per fit parameter stored as key/value text in analysis_data of
        /// the calc file.
        /// </summary>
        private static List<FitDataResult> QueryFitData(string db, int analysisID, int precision)
        {
            List<FitDataResult> result = new List<FitDataResult>();
            int hash;
            // Fit data is read from the companion calc file next to the measurement file. If it
            // cannot be opened, an empty list is returned.
            if (OpenDB(db.Replace(".idf.sqlite", ".calc.sqlite"), out hash, true))
            {
                var conn = GetConnection(hash);

                // The 'Fit' key holds the parameter count; a missing or null value gives 0 and an
                // empty list.
                var x = RunQuery(conn, string.Format("SELECT v FROM analysis_data WHERE k='Fit' AND analysis_id={0}", analysisID));
                uint amount = (x != null && x != DBNull.Value) ? Convert.ToUInt32(x) : 0;
                // Parameter indices in the keys run from 1 to the count. Each index is read
                // through a cross join of seven single-value subqueries, so a parameter missing
                // any of its seven keys yields no row and is left out.
                for (int i = 1; i <= amount; i++)
                {
                    string query = string.Format(@"SELECT * FROM
(SELECT v AS Par FROM analysis_data WHERE k = 'Fit.Par[{0}]' AND analysis_id={1}),
(SELECT v AS Fixed FROM analysis_data WHERE k = 'Fit.Fixed[{2}]' AND analysis_id={3}),
(SELECT v AS Value FROM analysis_data WHERE k = 'Fit.Value[{4}]' AND analysis_id={5}),
(SELECT v AS Error FROM analysis_data WHERE k = 'Fit.Error%[{6}]' AND analysis_id={7}),
(SELECT v AS Min FROM analysis_data WHERE k = 'Fit.Min[{8}]' AND analysis_id={9}),
(SELECT v AS Max FROM analysis_data WHERE k = 'Fit.Max[{10}]' AND analysis_id={11}),
(SELECT v AS Unit FROM analysis_data WHERE k = 'Fit.Unit[{12}]' AND analysis_id={13})", i, analysisID, i, analysisID, i, analysisID, i, analysisID, i, analysisID, i, analysisID, i, analysisID);
                    RunQueryReader(conn, query, reader => {
                                              while (reader.Read())
                                              {
                                                  // All values are stored as text: Fixed is parsed as
                                                  // a bool, the four numbers as doubles. A value that
                                                  // fails to parse throws out of this method, and
                                                  // OutputFitData catches it and returns false.
                                                  result.Add(new FitDataResult
                                                  {
                                                      Par = reader.GetString(0),
                                                      Fixed = bool.Parse(reader.GetString(1)),
                                                      Value = Double.Parse(reader.GetString(2)),
                                                      Error = Double.Parse(reader.GetString(3)), 
                                                      Min = Double.Parse(reader.GetString(4)),
                                                      Max = Double.Parse(reader.GetString(5)),
                                                      Unit = reader.GetString(6)
                                                  });
                                                }
                                          });
                }
            }
            return result;
        }
        /// <summary>
        /// Managed variant: the result array is created by QueryXYZNew rather than supplied by the
        /// caller.
        /// </summary>
        public static bool GetDataXYZNew(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int recordcount, out string xyz)
        {
            return GetDataXYZInternalNew(dbHash, measurementId, x, y, z, dPart, dSelect, dCycle, out pointlist, out recordcount, out xyz);
        }

        /// <summary>
        /// Builds the query with QueryBuilder, which also returns the axis description in xyz, and
        /// runs it with QueryXYZNew.
        /// </summary>
        public static bool GetDataXYZInternalNew(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, out GarteniaPoint[] pointlist, out int recordcount, out string xyz)
        {
            logger.ConditionalTrace("> GetDataXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
            string query = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, false, out xyz);
            bool result = QueryXYZNew(dbHash, query, out pointlist, out recordcount);
            logger.ConditionalTrace("< GetDataXYZ {0} l={1}", result.ToString());
            return result;
        }

        /// <summary>
        /// Interop variant: the caller supplies pointlist, and SizeParamIndex 9 tells the
        /// marshaller to take the array length from arraySize. In/Out copies the filled elements
        /// back to an unmanaged caller.
        /// </summary>
        public static bool GetDataXYZ(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] GarteniaPoint[] pointlist, int arraySize, out int recordcount, out string xyz)
        {
            return GetDataXYZInternal(dbHash, measurementId, x, y, z, dPart, dSelect, dCycle, pointlist, arraySize, out recordcount, out xyz);
        }
        /// <summary>
        /// Same query path as GetDataXYZInternalNew, but results go into the caller's array, which
        /// holds at most arraySize elements; recordcount reports how many rows were read.
        /// </summary>
        public static bool GetDataXYZInternal(int dbHash, int measurementId, Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] GarteniaPoint[] pointlist, int arraySize, out int recordcount, out string xyz)
        {
            logger.ConditionalTrace("> GetDataXYZ {0} {1} {2} {3} {4} {5}", x, y, z, dPart, dSelect, dCycle);
            string query = QueryBuilder(dbHash, measurementId, 0, x, y, z, dPart, dSelect, dCycle, false, out xyz);
            bool result = QueryXYZ(dbHash, query, pointlist, arraySize, out recordcount);
            logger.ConditionalTrace("< GetDataXYZ {0} l={1}", result.ToString(), arraySize);
            return result;
        }

        #endregion
    }
}
