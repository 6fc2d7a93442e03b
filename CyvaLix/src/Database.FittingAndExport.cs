/*
 * Reads measurement method values and impedance part ranges from a measurement database, manages
 * fitting-analysis tables in a separate calculation database, keeps a config database of fit
 * settings that can be copied into that calculation database, and exports chosen columns to a
 * delimited text file. The methods share static state of the partial class: DbConnectionList keyed
 * by the database hash, the connections returned by GetConnection and GetCalcDBConnection, and the
 * single ConfigDBConnection. CreateConfigDB has to run first, or CopyFitSettingsToCalcDB finds no
 * config connection and returns id 0. Several methods catch and log exceptions and report a false,
 * zero or empty result instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization;
using NLog;
using System.Numerics;

using CyvaLix.DataTransform.Interfaces;

namespace CyvaLix {
    public static partial class Database {

        /// <summary>
        /// Looks up the value stored under key in the method table for one measurement, comparing
        /// keys without regard to case, and passes the string to the callback.
        /// </summary>
        public static bool GetMethodInfo(Int32 DbHash, Int32 MeasurementID, [MarshalAs(UnmanagedType.BStr)] string key, StringCallBack value)
        {
            logger.ConditionalTrace("> GetMethodInfo ID={0} Key={1} ", MeasurementID, key);

            // Single quotes in key are doubled so the key stays one SQL string literal. A null key
            // formats as nothing between the quotes, so it matches only an empty k.
            string Query = string.Format("SELECT v FROM method where measurement_id = {0} and UPPER(k) = UPPER('{1}')", MeasurementID, key?.Replace("'", "''"));
            string sValue;
            bool bRes = ExecuteScalar(DbHash, Query, out sValue);

            // The callback runs only when ExecuteScalar reports success, so on failure the
            // caller's callback is never invoked and the method returns false.
            if (bRes) {
                value(sValue);
            }

            logger.ConditionalTrace("< GetMethodInfo {0} value={1}", bRes.ToString(), value);
            return bRes;
        }

        /// <summary>
        /// Counts the EIS parts of a measurement. The Method check comes first, so a measurement
        /// whose Method is "Impedance" gets 1 whatever its Technique. CycliScan and Mixed Mode
        /// techniques count measurementpart rows at their EIS levels, and any other measurement
        /// leaves count at 0 and returns true.
        /// </summary>
        public static bool GetNumberOfImpedanceParts(Int32 dbHash, Int32 measurementId, out int count)
        {
            logger.ConditionalTrace("> GetNumberOfImpedanceParts");
            bool res = true; //Not a single measurement is also true!!
            count = 0;

            if (DbConnectionList[dbHash].Measurement[measurementId].Method == "Impedance")
            {
                count = 1; //pstat can have more than 1 part
            }
            else if (IsCycliscanMethod(dbHash, measurementId))
            {
                // The keys of the CycliScan tasks whose Tech is "EIS" serve as measurementpart
                // levels. For keys 2 and 5 the join gives "2,5" and the query filters on "level IN
                // (2,5)".
                List<int> cycliscan_EIS_method_parts = DbConnectionList[dbHash].CycliScanTasks.Where(c => c.Value.Tech.Equals("EIS")).Select(c => c.Key).ToList();
                string cycliscan_method_parts_string = String.Join<Int32>(",", cycliscan_EIS_method_parts);

                UInt32 res1 = 0;
                // res is overwritten with the query result, so a failed count returns false with
                // count still 0.
                res = ExecuteScalar(dbHash, "SELECT count(*) FROM measurementpart WHERE level IN (" + cycliscan_method_parts_string + ")", ref res1);
                if(res)
                {
                    count = (int)res1;
                }
            }
            else if (IsMixedModeMethod(dbHash, measurementId))
            {
                // Mixed mode takes the stage keys whose EISScan flag is set and uses them as
                // levels, the same way as the CycliScan branch.
                List<int> mixedmode_EIS_method_parts = DbConnectionList[dbHash].Measurement[measurementId].MixedModeStages.Where(c => c.Value.EISScan).Select(c => c.Key).ToList();
                string cycliscan_method_parts_string = String.Join<Int32>(",", mixedmode_EIS_method_parts);

                UInt32 res1 = 0;
                res = ExecuteScalar(dbHash, "SELECT count(*) FROM measurementpart WHERE level IN (" + cycliscan_method_parts_string + ")", ref res1);
                if (res)
                {
                    count = (int)res1;
                }
            }

            logger.ConditionalTrace("< GetNumberOfImpedanceParts {0} count={1}", res.ToString(), count);
            return res;
        }

        /// <summary>
        /// Compares Technique, not Method, so it can be true for a measurement that the Method test
        /// in the callers has already sent to the impedance branch.
        /// </summary>
        private static bool IsCycliscanMethod(Int32 dbHash, Int32 measurementId)
        {
            return DbConnectionList[dbHash].Measurement[measurementId].Technique == "CycliScan";
        }

        private static bool IsMixedModeMethod(Int32 dbHash, Int32 measurementId)
        {
            return DbConnectionList[dbHash].Measurement[measurementId].Technique == "Mixed Mode";
        }

        /// <summary>
        /// The parts array is filled in place and must hold at least length entries; the CycliScan
        /// and mixed-mode branches write one entry per part found without checking bounds. They
        /// return true only when the number found equals length. The plain impedance branch fills
        /// only entry 0 and returns true once it has read it.
        /// </summary>
        public static bool GetImpedanceParts(Int32 dbHash, Int32 measurementId, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] ImpedancePart[] parts, int length)
        {
            logger.ConditionalTrace("> GetImpedanceParts");
            bool res = false;

            try
            {
                // Plain impedance has no GROUP BY, so the aggregate returns one row: the part id
                // with the lowest and highest point_id over all points of the measurement's parts.
                // Only parts[0] is filled.
                if (DbConnectionList[dbHash].Measurement[measurementId].Method == "Impedance")
                {
                    SQLiteConnection connection = GetConnection(dbHash);

                    string Query = string.Format(@"SELECT p.measurementpart_id, MIN(point_id) AS start, MAX(point_id) AS end FROM point AS p INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id 
WHERE part.measurement_id = {0}
  ", measurementId);

                    using (SQLiteCommand cmd = new SQLiteCommand(Query, connection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                parts[0].MeasurementPartId = reader.GetInt32(0);
                                parts[0].PointIdStart = reader.GetInt32(1);
                                parts[0].PointIdEnd = reader.GetInt32(2);
                                res = true;
                            }
                        }
                    }
                }
                else if (IsCycliscanMethod(dbHash, measurementId))
                {
                    // Uses the same EIS level selection as GetNumberOfImpedanceParts. A caller
                    // that sizes parts from that count therefore gets a length that matches here
                    // when both see the same data.
                    List<int> cycliscan_EIS_method_parts = DbConnectionList[dbHash].CycliScanTasks.Where(c => c.Value.Tech.Equals("EIS")).Select(c => c.Key).ToList();

                    SQLiteConnection connection = GetConnection(dbHash);
                    int cnt = 0;
                    foreach (var eis_level in cycliscan_EIS_method_parts)
                    {
                        // Each level gets its own query, grouped by part, so each measurementpart
                        // at that level yields one row with its first and last point id.
                        string Query = string.Format(@"SELECT p.measurementpart_id, MIN(point_id) AS start, MAX(point_id) AS end FROM point AS p
INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id AND part.level = {0}
GROUP BY p.measurementpart_id", eis_level);

                        using (SQLiteCommand cmd = new SQLiteCommand(Query, connection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Entries are written in the order of the level list, then in
                                    // the order the reader returns rows within a level. cnt keeps
                                    // running across levels.
                                    parts[cnt].MeasurementPartId = reader.GetInt32(0);
                                    parts[cnt].PointIdStart = reader.GetInt32(1);
                                    parts[cnt].PointIdEnd = reader.GetInt32(2);
                                    cnt++;
                                }
                            }
                        }
                    }
                    // For example, with length 3 and only two parts found, entries 0 and 1 are
                    // filled but the result is false.
                    res = cnt == length;
                }
                else if (IsMixedModeMethod(dbHash, measurementId))
                {
                    // The mixed-mode branch differs from the CycliScan one only in where the level
                    // list comes from: stages with EISScan set.
                    List<int> mixedmode_EIS_method_parts = DbConnectionList[dbHash].Measurement[measurementId].MixedModeStages.Where(c => c.Value.EISScan).Select(c => c.Key).ToList();

                    SQLiteConnection connection = GetConnection(dbHash);
                    int cnt = 0;
                    foreach (var eis_level in mixedmode_EIS_method_parts)
                    {
                        string Query = string.Format(@"SELECT p.measurementpart_id, MIN(point_id) AS start, MAX(point_id) AS end FROM point AS p
INNER JOIN measurementpart AS part ON p.measurementpart_id = part.measurementpart_id AND part.level = {0}
GROUP BY p.measurementpart_id", eis_level);

                        using (SQLiteCommand cmd = new SQLiteCommand(Query, connection))
                        {
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    parts[cnt].MeasurementPartId = reader.GetInt32(0);
                                    parts[cnt].PointIdStart = reader.GetInt32(1);
                                    parts[cnt].PointIdEnd = reader.GetInt32(2);
                                    cnt++;
                                }
                            }
                        }
                    }
                    res = cnt == length;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised after some entries were written, is logged
                // and leaves res false. parts may then be partly filled.
                logger.Error(ex, "Exception in GetImpedanceParts");
            }
            logger.ConditionalTrace("< GetImpedanceParts {0}", res.ToString(), length);
            return res;

        }

        /// <summary>
        /// Deletes the type-6 analysis rows of one measurement from the calculation database. It
        /// returns true even when no row matched and false only when the command throws.
        /// </summary>
        public static bool ClearFittingAnalysis(Int32 dbHash, Int32 measurementId)
        {
            bool res = true;

            try {
                // The child tables declare ON DELETE CASCADE, but SQLite applies that only when
                // foreign-key enforcement is turned on for the connection.
                string Query = string.Format("DELETE FROM analysis WHERE measurement_id={0} AND type=6", measurementId);

                SQLiteConnection connection = GetCalcDBConnection(dbHash);
                using (SQLiteCommand cmd = new SQLiteCommand(Query, connection)) {
                    cmd.ExecuteNonQuery();
                }
            }
            catch(Exception ex) {
                res = false;
                logger.Error(ex, "Exception in ClearFittingAnalysis");
            }
            return res;
        }

        /// <summary>
        /// Returns the ids of this measurement's analyses that have at least one analysis_FitData
        /// row, found through the inner join. DISTINCT collapses the many fit-data rows of one
        /// analysis to a single id.
        /// </summary>
        public static bool GetAnalasysIDS(Int32 dbHash, Int32 measurementId, ref int[] id_array) {
            bool res;
            try {
                string query = @"SELECT DISTINCT(a.analysis_id) FROM analysis_FitData AS af INNER JOIN analysis AS a ON a.analysis_id = af.analysis_id "
                    + string.Format("WHERE a.measurement_id={0}", measurementId);

                List<int> IDS = new List<int>();

                // The reader callback only collects ids into IDS. id_array is replaced after the
                // query completes, so on an exception the caller's array is left as it was.
                RunQueryReader(GetCalcDBConnection(dbHash), query, (SQLiteDataReader reader) =>
                {
                    while (reader.Read()) {
                        IDS.Add(reader.GetInt32(0));
                    }
                });

                id_array = IDS.ToArray();
                res = true;
            }
            catch (Exception ex){
                logger.Error(ex, "Exception in GetAnalasysIDS");
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Get the fit types and analysis id's per fit
        /// </summary>
        public static FitBreakdown GetFitBreakdown(Int32 dbHash, Int32 measurementId) {
            // Both dictionaries are returned even when a query throws, so a failure gives empty or
            // partly filled maps rather than an error.
            Dictionary<int, string> fitInfo = new Dictionary<int, string>();
            Dictionary<int, List<int>> idsPerFitID = new Dictionary<int, List<int>>();
            try{
                var connection = GetCalcDBConnection(dbHash);

                // Reads every fit setting in the calculation database, not only those used by this
                // measurement, mapping analysisfit_id to its description.
                string query = "SELECT analysisfit_id, description FROM analysis_FitSettings";
                RunQueryReader(connection, query, (SQLiteDataReader reader) => {
                    while(reader.Read()) {
                        fitInfo.Add(reader.GetInt32(0), reader.GetString(1));
                    }
                });

                // Groups analysis ids by fit id. For example, rows (4,10), (4,11) and (7,12) give
                // {4: [10, 11], 7: [12]}.
                query = string.Format("SELECT analysisfit_id, analysis_id  FROM analysis WHERE  measurement_id={0}", measurementId);
                RunQueryReader(connection, query, (SQLiteDataReader reader) => {
                    while(reader.Read()) {
                        int id = reader.GetInt32(0);
                        if(!idsPerFitID.ContainsKey(id))
                            idsPerFitID.Add(id, new List<int>());
                        idsPerFitID[id].Add(reader.GetInt32(1));
                    }
                });
            }
            catch (Exception ex) {
                logger.Error(ex, "Exception in GetAnalasysIDS");
            }

            return new FitBreakdown() { fitInfo = fitInfo, idsPerFitID = idsPerFitID };
        }


        /// <summary>
        /// Forwards unchanged to HasFittingAnalysisInner.
        /// </summary>
        public static bool HasFittingAnalysis(Int32 dbHash, Int32 measurementId)
        {
            return HasFittingAnalysisInner(dbHash, measurementId);
        }

        /// <summary>
        /// Reports whether the measurement has at least one type-6 analysis in the calculation
        /// database.
        /// </summary>
        public static bool HasFittingAnalysisInner(Int32 dbHash, Int32 measurementId)
        {
            bool res = false;

            try
            {
                // SELECT 1 returns the value 1 for the first matching row and no row at all when
                // nothing matches, so only the presence of a row matters.
                string Query = string.Format("SELECT 1 FROM analysis WHERE measurement_id={0} AND type=6", measurementId);

                SQLiteConnection connection = GetCalcDBConnection(dbHash);
                using (SQLiteCommand cmd = new SQLiteCommand(Query, connection))
                {
                    object o = cmd.ExecuteScalar();
                    // ExecuteScalar yields null when there is no row. The DBNull check and the
                    // conversion to Int64 then accept only a positive value.
                    if (null != o)
                    {
                        if (DBNull.Value != o)
                        {
                            Int64 longresult = Convert.ToInt64(o);
                            if (longresult > 0)
                            {
                                res = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
                logger.Error(ex, "Exception in HasFittingAnalysis");
            }
            return res;
        }

        /// <summary>
        /// Creates the analysis tables of the calculation database. IF NOT EXISTS makes repeated
        /// calls harmless, but it also leaves an existing table's columns as they are, so a changed
        /// definition here does not reach databases that already have the table.
        /// </summary>
        public static void CreateFittingTables(Int32 dbHash)
        {
            logger.ConditionalTrace("> CreateFittingTables");

            try
            {
                SQLiteConnection connection = GetCalcDBConnection(dbHash);


                // analysis is the parent table. analysis_data holds key/value pairs, and
                // analysis_FitData, analysis_FitTime and analysis_FitKk hold rows numbered by
                // analysis_row. Each child row is keyed by (analysis_id, analysis_row) or
                // (analysis_id, k) and refers back to analysis.
                string query = @"
CREATE TABLE IF NOT EXISTS analysis (
    analysis_id          integer NOT NULL  ,
    analysisfit_id       integer NOT NULL  ,
	measurement_id       integer NOT NULL  ,
	measurementpart_id   integer NOT NULL  ,
    description          varchar(255),
    type                 integer NOT NULL  ,
    point_start          integer, 
    point_end            integer,
    PRIMARY KEY (analysis_id) 
);

CREATE TABLE IF NOT EXISTS analysis_data (
    analysis_id          integer NOT NULL  ,
    k                    varchar(255) NOT NULL  ,
    v                    varchar(255) ,
    CONSTRAINT pk_analysis_data PRIMARY KEY ( analysis_id, k ),
    FOREIGN KEY ( analysis_id ) REFERENCES analysis( analysis_id ) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS analysis_FitSettings(
    analysisfit_id      integer NOT NULL,
    Description         varchar(255) NOT NULL,
    Data                blob,
    PRIMARY KEY(analysisfit_id)
);

CREATE TABLE IF NOT EXISTS analysis_FitData(
    analysis_id   integer NOT NULL,
    analysis_row  integer NOT NULL,

    fdn_1   real, fdn_2   real, fdn_3   real,
    fdh_1   real, fdh_2   real, fdh_3   real,
    z2m_1   real, z2m_2   real, z2m_3   real,
    z2f_1   real, z2f_2   real, z2f_3   real,
    z3m_1   real, z3m_2   real, z3m_3   real,
    z3f_1   real, z3f_2   real, z3f_3   real,

    ii1_1   real, ii1_2   real, ii1_3   real,
    ii2_1   real, ii2_2   real, ii2_3   real,
    ii3_1   real, ii3_2   real, ii3_3   real,
    io1_1   real, io1_2   real, io1_3   real,
    io2_1   real, io2_2   real, io2_3   real,
    io3_1   real, io3_2   real, io3_3   real,

    ior_1   real, ior_2   real, ior_3   real,

    vi1_1   real, vi1_2   real, vi1_3   real,
    vi2_1   real, vi2_2   real, vi2_3   real,
    vi3_1   real, vi3_2   real, vi3_3   real,
    vo1_1   real, vo1_2   real, vo1_3   real,
    vo2_1   real, vo2_2   real, vo2_3   real,
    vo3_1   real, vo3_2   real, vo3_3   real,

    vor_1   real, vor_2   real, vor_3   real,

    CONSTRAINT pk_analysis_fitdata PRIMARY KEY(analysis_id, analysis_row),
    FOREIGN KEY(analysis_id) REFERENCES analysis(analysis_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS analysis_FitTime(
    analysis_id     integer NOT NULL,
    analysis_row    integer NOT NULL,
    x   real,
    y   real,
    z   real,

    CONSTRAINT pk_analysis_fittime PRIMARY KEY(analysis_id, analysis_row),
    FOREIGN KEY(analysis_id) REFERENCES analysis(analysis_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS analysis_FitKk(
    analysis_id     integer NOT NULL,
    analysis_row    integer NOT NULL,
    x   real,
    y   real,
    z   real,

    CONSTRAINT pk_analysis_fitKk PRIMARY KEY(analysis_id, analysis_row),
    FOREIGN KEY(analysis_id) REFERENCES analysis(analysis_id) ON DELETE CASCADE
);";

                // The whole multi-statement script runs through one command. Errors are only
                // logged, so the caller cannot tell whether the tables exist.
                SQLiteCommand cmd = new SQLiteCommand(query, connection);

                cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateFittingTables");
            }

            logger.ConditionalTrace("< CreateFittingTables");
        }

        //Config DB
        public static void CreateConfigDB(string path)
        {
            logger.ConditionalTrace("> CreateConfigDB in {0}", path);

            string db = path + "config.sqlite";

            try
            {
                // The first call creates the connection. Later calls reuse it unless the current
                // file name no longer starts with path, in which case a new connection is made for
                // the new location.
                if (null == ConfigDBConnection)
                {
                    InitConfigDB(db);
                }
                else
                {
                    if (!ConfigDBConnection.FileName.StartsWith(path))
                    {
                        logger.ConditionalDebug("Path changed form {0} to {1}", ConfigDBConnection.FileName.Replace("config.sqlite", ""), path);
                        InitConfigDB(db);
                    }

                    // An existing connection that was closed is reopened, so callers can rely on
                    // an open connection after this returns without an exception.
                    if (ConfigDBConnection.State == ConnectionState.Closed)
                    {
                        ConfigDBConnection.Open();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateConfigDB");
            }

            logger.ConditionalTrace("< CreateConfigDB");
        }

        /// <summary>
        /// Opens the config database and makes sure analysis_FitSettings exists. A default fit
        /// setting is added only when the file was new.
        /// </summary>
        private static void InitConfigDB(string db)
        {
            // File existence is checked before Open, because opening creates the file and would
            // make every database look old.
            bool create_db = !File.Exists(db);
            SQLiteConnectionStringBuilder conn = new SQLiteConnectionStringBuilder
            {
                Version = 3,
                DataSource = db
            };

            ConfigDBConnection = new SQLiteConnection(conn.ConnectionString);
            ConfigDBConnection.Open();

            string query = @"
CREATE TABLE IF NOT EXISTS analysis_FitSettings(
    analysisfit_id      integer NOT NULL,
    Description         varchar(255) NOT NULL,
    Data                blob,
    PRIMARY KEY(analysisfit_id)
);";

            SQLiteCommand cmd = new SQLiteCommand(query, ConfigDBConnection);
            cmd.ExecuteScalar();

            // Seeds a new file with one default entry, described as 'R1(C1R2)'. analysisfit_id is
            // left out so SQLite assigns it through the integer primary key, which gives 1 in the
            // new table.
            if (create_db)
            {
                query = @"INSERT INTO analysis_FitSettings ('Description', 'Data') VALUES ('R1(C1R2)',
X'52312b43312a5232000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000003130303b3130303b31452d36000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000302e303030313b302e303030313b31452d3133000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000031303030303030303030303030303b31303030303030303030303030303b313000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000303b303b300000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000050000007b14ae47e17a843f0000000000408f40000000000000f03f0000000001000000000000000100000000303b323b303b303b303b303b303b303b313b313b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b303b302020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020202020');";

                cmd = new SQLiteCommand(query, ConfigDBConnection);
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Copies one fit setting from the config database into the calculation database as a new
        /// row and returns its id in destinationId. destinationId stays 0 when there is no config
        /// connection, no row has sourceId, or an exception occurs.
        /// </summary>
        public static void CopyFitSettingsToCalcDB(Int32 sourceId, Int32 dbHash, ref uint destinationId)
        {
            logger.ConditionalTrace("> CopyFitSettingsToCalcDB {0}", sourceId);

            destinationId = 0;

            try
            {
                if (null != ConfigDBConnection)
                {
                    if (ConfigDBConnection.State == ConnectionState.Closed)
                    {
                        ConfigDBConnection.Open();
                    }

                    // length(Data) is selected next to the blob so the buffer can be sized exactly
                    // before GetBytes copies the bytes.
                    string query = string.Format("SELECT Description, length(Data), Data FROM analysis_FitSettings WHERE analysisfit_id={0}", sourceId);
                    using (SQLiteCommand cmd = new SQLiteCommand(query, ConfigDBConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string description = reader.GetString(0);

                                int length = reader.GetInt32(1);
                                byte[] data = new byte[length];
                                reader.GetBytes(2, 0, data, 0, length);

                                SQLiteConnection storageConnection = GetCalcDBConnection(dbHash);

                                // The description and blob go in as parameters. The id is not
                                // copied, so the destination assigns its own id, which can differ
                                // from sourceId.
                                query = "INSERT INTO analysis_FitSettings (description,data) VALUES (@description,@data)";

                                using (SQLiteCommand storageCmd = new SQLiteCommand(query, storageConnection))
                                {
                                    storageCmd.Parameters.Add("@description", DbType.String).Value = description;
                                    storageCmd.Parameters.Add("@data", DbType.Binary).Value = data;

                                    storageCmd.ExecuteNonQuery();
                                }

                                // destinationId is set from the largest analysisfit_id read
                                // through ExecuteScalar on dbHash. For a row just inserted with an
                                // auto-assigned key, that is the new row's id.
                                ExecuteScalar(dbHash, "SELECT MAX(analysisfit_id) FROM analysis_FitSettings", ref destinationId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CopyFitSettingsToCalcDB");
            }

            logger.ConditionalTrace("< CopyFitSettingsToCalcDB {0}", destinationId);
        }

        /// <summary>
        /// V2 version of exportColumns
        /// </summary>
        public static bool ExportColumns(int dBHash, int measurementId, Column[] columns, string filename, bool header, string delimeter, int precision,IDataTransformList transformlist = default(IDataTransformList), int cycle = default(int), int task = default(int))
        {
            logger.ConditionalTrace("> ExportColumns {0} {1} {2}", filename, header, delimeter);
            bool success = true;

           

            // A new analog transform service is created for each export. It checks and applies the
            // transforms below.
            IDataTransformService dataTransformService = new DataTransform.Service.AnalogTransformService();

            // The requested columns are expanded into the columns the query must fetch. A
            // calculation column adds its source columns and then its destination column, and a
            // plain column adds itself. ColumnBounds records how many fetched values feed each
            // requested column.
            List<Column> syncedColumns = new List<Column>();
            int[] ColumnBounds = new int[columns.Length];

            List<Func<double[],double>> calculations = new List<Func<double[],double>>();

            int syncedColumnsIndex = 0;
            int originalColumnIndex = 0;
            int originalColumnCount = 0;

            // For example, with requested columns [A, C], where C is calculated from S1 and S2
            // into D: the query columns become [A, S1, S2, D], ColumnBounds becomes [1, 2],
            // originalColumnIndex ends at 2 (the number of requested columns) and
            // originalColumnCount at 3 (the number of values read per row).
            foreach(var column in columns) {
                if(ColumnInfo.CalculationColumnTable.ContainsKey(column)) {
                    calculations.Add(ColumnInfo.CalculationColumnTable[column].Calculation);
                    ColumnBounds[originalColumnIndex] = ColumnInfo.CalculationColumnTable[column].SourceColums.Count();
                    foreach(var sourceColumn in ColumnInfo.CalculationColumnTable[column].SourceColums) {
                        syncedColumns.Add(sourceColumn);
                        syncedColumnsIndex++;
                        originalColumnCount++;
                    }
                    syncedColumns.Add(ColumnInfo.CalculationColumnTable[column].DesitnationColumn);
                    syncedColumnsIndex++;
                    originalColumnIndex++;
                } else {
                    ColumnBounds[originalColumnIndex] = 1;
                    syncedColumns.Add(column);
                    syncedColumnsIndex++;
                    originalColumnCount++;
                    originalColumnIndex++;
                }
            }

            // outputColumns keeps the requested list for the header, the merge and the transforms.
            // columns now holds the expanded list that the query is built from.
            Column[] outputColumns = columns;
            columns = syncedColumns.ToArray();


            

            // CreateOutputSQL builds the query for the expanded columns, limited by cycle and
            // task. An empty query skips the export entirely and still returns true.
            string dbQuerystring = CreateOutputSQL(dBHash,measurementId,columns,cycle,task);


            if(dbQuerystring.Length > 0) {

                try {

                    // A null entry or a null connection also skips writing and returns true.
                    SQLiteConnection dbConnection = DbConnectionList[dBHash]?.DBConnection;
                    if(dbConnection != null) {
                        // The file is opened in append mode, so repeated exports add to it, and
                        // each export ends with a blank line.
                        using(StreamWriter file = new StreamWriter(filename,true)) {

                            using(SQLiteCommand dbCommand = new SQLiteCommand(dbQuerystring,dbConnection)) {

                                using(SQLiteDataReader reader = dbCommand.ExecuteReader()) {

                                    // The header has one title per requested column, with "
                                    // [unit]" added when the unit string is not empty, such as "E
                                    // [V]", joined by the delimiter.
                                    if(header) {
                                        string titel = "";
                                        for(var i = 0; i < outputColumns.Length; i++) {
                                            string unitsString = "";
                                            string unitValue = ColumnInfo.GetUnitString(outputColumns[i],dbConnection,measurementId);
                                            if(unitValue != "") {
                                                unitsString = " [" + unitValue + "]";
                                            }
                                            titel += string.Format("{0}{1}",outputColumns[i],unitsString);
                                            if(i < outputColumns.Length - 1) { titel += delimeter; }
                                        }
                                        file.WriteLine(titel);
                                    }

                                    // This runs once, before any row is read, so the applied flags
                                    // checked for each row are already settled.
                                    dataTransformService.CheckTransformListApplicable(transformlist,outputColumns);

                                    // The format is scientific with at least one decimal. A
                                    // precision of 0 gives "E1", and a precision of 3 prints
                                    // 0.00123 as 1.230E-003 with the current culture's decimal
                                    // separator.
                                    string rule = string.Format("E{0}",Math.Max(precision,1));

                                    while(reader.Read()) {
                                        // for each column in the database query
                                        string[] parsedTuples = new string[originalColumnIndex];
                                        // Only the first originalColumnCount query values are
                                        // read. In the [A, C] example these are A, S1 and S2, so D
                                        // is fetched but never read.
                                        double[] vals = new double[originalColumnCount];
                                        for(var j = 0; j < originalColumnCount; j++) {
                                            // create a double of the row
                                            double val = reader.GetDouble(j);
                                            vals[j] = val;
                                        }

                                        int sourceIndex = 0;
                                        int calculationIndex = 0;
                                        double[] mergedVals = new double[originalColumnIndex];
                                        // i walks the fetched values while sourceIndex walks the
                                        // requested columns. In the example, i=0 copies A. At i=1,
                                        // C takes S1 and S2 through its calculation, i jumps by
                                        // one to 2, and the loop ends at 3.
                                        for(int i = 0; i < originalColumnCount; ++i) {
                                            // Columns found in the calculation table are treated
                                            // as calculations, whatever their number of source
                                            // columns.
                                            if(ColumnInfo.CalculationColumnTable.ContainsKey(outputColumns[sourceIndex])) {
                                                var items = vals.Skip(i).Take(ColumnBounds[sourceIndex]).ToArray();
                                                mergedVals[sourceIndex] = calculations[calculationIndex](items);
                                                calculationIndex++;
                                                i += ColumnBounds[sourceIndex] - 1;
                                                sourceIndex++;
                                            } else {
                                                mergedVals[sourceIndex] = vals[i];
                                                sourceIndex++;
                                            }
                                        }

                                        // Transforms run in list order. Each writes its result
                                        // into mergedVals, which the next transform receives, so a
                                        // later transform sees the output of earlier ones.
                                        if(transformlist != null && transformlist.Count() > 0) {
                                            for(int i = 0; i < transformlist.Count(); i++) {
                                                IDataTransform appliedTransform = transformlist.Item(i);
                                                if(appliedTransform.applied) {
                                                    // The index is looked up in the requested column list,
                                                    // which is how mergedVals is indexed; only targets in
                                                    // that list are marked applied.
                                                    int index = Array.IndexOf(outputColumns,appliedTransform.targetColumn);
                                                    mergedVals[index] = dataTransformService.ApplyTransForm(appliedTransform,mergedVals,outputColumns);
                                                } 
                                            }
                                        }


                                        // Each merged value becomes one field. The row is written
                                        // as the fields joined by the delimiter.
                                        for(var j = 0; j < originalColumnIndex; ++j) {
                                            parsedTuples[j] = mergedVals[j].ToString(rule,CultureInfo.CurrentCulture);
                                        }
                                        file.WriteLine(string.Join(delimeter,parsedTuples));
                                    }

                                    // The blank line separates this export from anything appended
                                    // to the same file later.
                                    file.WriteLine(string.Empty);
                                    reader.Close();
                                    file.Close();
                                }
                            }
                        }
                    }
                } catch(Exception ex) {
                    // Any exception makes the method return false and is logged as fatal. Rows
                    // written before the failure stay in the file.
                    success = false;
                    logger.Fatal(ex,"Exception in ExportColumns");
                }
            }

            logger.ConditionalTrace("< ExportColumns");
            return success;
        }
    }




}
