/*
 * Reduces the stored points of one measurement in an SQLite file to a smaller set of point ids
 * kept in point_small, while the point rows themselves stay untouched. ReduceMeasurement drives a
 * run: it opens the file, validates the request, decides from SkipIfReduced and the stored
 * reduction version whether to work, loads per-level point counts and Y/Z spans into LevelRanges,
 * then lets a subclass's DoReduceData write chosen ids into point_small_temp. On success
 * SwapTables merges the other measurements' rows into the temp table and renames it to
 * point_small, and the metadata version is written. Subclasses read RangeY and RangeZ through
 * SetRanges and report progress through Step.
 */
namespace RalvaBex.DataReducer
{
    using RalvaBex.ToolHandling;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using RalvaBex.DataReducer.ProgressHandlers;
    using RalvaBex.DataReducer.Validators;


    /// <summary>
    /// Provides a base implementation of a DataReducer that can be extended by concrete classes.
    /// </summary>
    internal class BaseDataReducer
    {
        #region SQLString
        /// <summary>
        /// Because point_id is the primary key, a point can be listed only once across all
        /// measurements, and a second insert of the same id fails.
        /// </summary>
        private const string createTableQuery = @"CREATE TABLE IF NOT EXISTS point_small ( 
                                                                                point_id integer NOT NULL,
                                                                                measurement_id NOT NULL,
                                                                                PRIMARY KEY ( point_id ),
                                                                                FOREIGN KEY ( point_id ) REFERENCES point( point_id ) ON DELETE CASCADE 
                                                                            );";
        /// <summary>
        /// Same shape as point_small, so SwapTables can rename this table into its place without
        /// copying columns.
        /// </summary>
        private const string createTempTableQuery = @"CREATE TABLE IF NOT EXISTS point_small_temp ( 
                                                                                point_id integer NOT NULL,
                                                                                measurement_id NOT NULL,
                                                                                PRIMARY KEY ( point_id ),
                                                                                FOREIGN KEY ( point_id ) REFERENCES point( point_id ) ON DELETE CASCADE 
                                                                            );";
        /// <summary>
        /// Removes only the given measurement's rows, so rows of other measurements left in the
        /// temp table survive.
        /// </summary>
        private const string deleteQuery = @"DELETE from point_small_temp WHERE measurement_id = :measurement_id";

        /// <summary>
        /// Per-level statistics cache keyed by measurement, cycle, usercycle and level; it is
        /// filled once per measurement and reused by later runs.
        /// </summary>
        private const string createRangeTableQuery = @"CREATE TABLE IF NOT EXISTS level_ranges ( 
                                                                                measurement_id integer NOT NULL,
                                                                                cycle integer NOT NULL,
                                                                                usercycle integer NOT NULL,
                                                                                level integer NOT NULL,
                                                                                point_count integer NOT NULL,
                                                                                range_y double NOT NULL,
                                                                                range_z double NOT NULL,
                                                                                CONSTRAINT pk_level_ranges PRIMARY KEY ( measurement_id, cycle, usercycle, level ) 
                                                                            );";



        /// <summary>
        /// Column order here matches the index reads in PopulateRangeList, so reordering one
        /// requires reordering the other.
        /// </summary>
        private const string selectRangeQuery = @"SELECT 
                                                measurement_id, 
                                                cycle, 
                                                usercycle, 
                                                level, 
                                                point_count, 
                                                range_y, 
                                                range_z 
                                            FROM
                                                level_ranges l
                                            WHERE
                                                l.measurement_id = :measurement_id";

        /// <summary>
        /// The LEFT JOIN keeps levels that have no points; they get a count of zero and zero
        /// ranges.
        /// </summary>
        private const string OptimizedRangeQuery = @"INSERT INTO level_ranges(measurement_id, cycle, usercycle, level, point_count, range_y, range_z) 
select mp.measurement_id, mp.cycle, mp.usercycle, mp.level, count(point_id), ifnull(max(y) - min(y), 0), ifnull(max(z) - min(z), 0)
                                                    FROM
	                                                    measurementpart mp
                                                    LEFT JOIN
	                                                    point p
                                                    ON
	                                                    mp.measurementpart_id = p.measurementpart_id
					WHERE
						mp.measurement_id = :measurement_id
					GROUP BY
	                                                    mp.measurement_id, mp.cycle, mp.usercycle, mp.level";
        #endregion

        #region VariablesAndProperties
        /// <summary>
        /// Advances the caller's progress object; Step uses it only when the request carries one.
        /// </summary>
        internal ProgressHandler ProgressHandler { get; set; } = new ProgressHandler();

        /// <summary>
        /// MinY, MaxY, MinZ and MaxZ are reset to zero on every SetRanges call and stay zero on its
        /// cached path.
        /// </summary>
        protected Double MinY;
        protected Double MaxY;
        /// <summary>
        /// Level span that subclasses multiply by RangePerc to get a movement threshold.
        /// </summary>
        protected Double RangeY;
        protected Double MinZ;
        protected Double MaxZ;
        protected Double RangeZ;
        /// <summary>
        /// Holds the level_ranges rows of the measurement being reduced; PopulateRangeList clears
        /// and refills it at the start of each run.
        /// </summary>
        private readonly List<LevelRange> LevelRanges = new List<LevelRange>();
        private LevelRange LevelRangeDefault = new LevelRange() { MeasurementID = -1, Cycle = -1, UserCycle = -1, Level = -1, RangeY = 0, RangeZ = 0 };
        #endregion
        #region DataReducerMemberFunctions

        /// <summary>
        /// The returned type is the key DRValidatorFactory uses to choose a validator, so each
        /// subclass must return its own value.
        /// </summary>
        public virtual DataReducerType DataReducerID()
        {
            return DataReducerType.drBaseDataReducer;
        }

        #endregion

        #region ComonMemberFunctions

        #region SQLMemberFunctions
        /// <summary>
        /// IF NOT EXISTS keeps rows of earlier reduced measurements when the table is already
        /// there.
        /// </summary>
        private void CreateTable(SQLiteConnection conn)
        {
            using (var command = new SQLiteCommand(createTableQuery, conn)) command.ExecuteNonQuery();
        }

        private void CreateTempTable(SQLiteConnection conn)
        {
            using (var command = new SQLiteCommand(createTempTableQuery, conn)) command.ExecuteNonQuery();
        }

        /// <summary>
        /// Builds the new point_small from the freshly reduced rows plus every other measurement's
        /// old rows; for example, reducing measurement 7 keeps point_small's rows of measurements 3
        /// and 5 and replaces those of 7.
        /// </summary>
        private void SwapTables(SQLiteConnection conn, int MeasId)
        {
            using (var command = new SQLiteCommand($"INSERT INTO point_small_temp(point_id, measurement_id) SELECT point_id, measurement_id FROM point_small WHERE point_small.measurement_id <> {MeasId}", conn)) command.ExecuteNonQuery();
            // The old table is renamed out of the way first, since the temp table cannot take the
            // name point_small while it is still used, and it is dropped only after the rename
            // succeeds.
            using (var command = new SQLiteCommand("ALTER TABLE point_small RENAME TO point_small_back", conn)) command.ExecuteNonQuery();
            using (var command = new SQLiteCommand("ALTER TABLE point_small_temp RENAME TO point_small", conn)) command.ExecuteNonQuery();
            using (var command = new SQLiteCommand("DROP TABLE point_small_back", conn)) command.ExecuteNonQuery();
        }
        /// <summary>
        /// Creates the cache table when absent and fills it for this measurement only when it has
        /// no rows yet, so the aggregate query runs once per measurement.
        /// </summary>
        private void CreateRangeTable(SQLiteConnection conn, int MeasurementID)
        {
            if (!ExistsTable("level_ranges", conn))
                using (var command = new SQLiteCommand(createRangeTableQuery, conn)) command.ExecuteNonQuery();

            if (!HasRangeData(conn, MeasurementID))
                using (var command = new SQLiteCommand(OptimizedRangeQuery, conn))
                {
                    command.Parameters.AddWithValue("measurement_id", MeasurementID);
                    command.ExecuteNonQuery();
                }

        }
        /// <summary>
        /// Called before reduction so leftover rows of this measurement from an earlier pass do not
        /// collide with new inserts on the point_id key.
        /// </summary>
        protected void ClearTempTable(SQLiteConnection conn, int MeasurementID)
        {
            using (var command = new SQLiteCommand(deleteQuery, conn))
            {
                command.Parameters.AddWithValue("measurement_id", MeasurementID);
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Reading all levels into memory lets SetRanges and GetRecordCount answer without further
        /// queries during the point walk.
        /// </summary>
        private void PopulateRangeList(SQLiteConnection conn, int MeasurementID)
        {
            // Clearing first keeps a reused instance from mixing levels of two measurements.
            LevelRanges.Clear();

            CreateRangeTable(conn, MeasurementID);

            using (var command = new SQLiteCommand(selectRangeQuery, conn))
            {
                command.Parameters.AddWithValue("measurement_id", MeasurementID);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        LevelRanges.Add(new LevelRange() { MeasurementID = reader.GetInt32(0), Cycle = reader.GetInt32(1), UserCycle = reader.GetInt32(2), Level = reader.GetInt32(3), PointCount = reader.GetInt32(4), RangeY = reader.GetDouble(5), RangeZ = reader.GetDouble(6) });
                    }
                }
            }

        }

        /// <summary>
        /// Sets RangeY and RangeZ for one level; subclasses call it whenever the walk enters a new
        /// level.
        /// </summary>
        protected void SetRanges(SQLiteConnection conn, int MeasurementID, int UserCycle, int Cycle, int Level)
        {
            MinY = 0;
            MaxY = 0;
            MinZ = 0;
            MaxZ = 0;

            if (LevelRanges.Count > 0)
            {
                // The cache holds one measurement, so matching cycle, usercycle and level is
                // enough; First throws InvalidOperationException when no cached level matches.
                var lRange = LevelRanges.DefaultIfEmpty(LevelRangeDefault).First(x => x.UserCycle == UserCycle && x.Cycle == Cycle && x.Level == Level);
                this.RangeY = lRange.RangeY;
                this.RangeZ = lRange.RangeZ;
                return;
            }

            using (var command = new SQLiteCommand(selectRangeQuery, conn))
            {

                command.Parameters.AddWithValue("usercycle", UserCycle);
                command.Parameters.AddWithValue("cycle", Cycle);
                command.Parameters.AddWithValue("level", Level);
                command.Parameters.AddWithValue("measurement_id", MeasurementID);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        MinY = reader.GetDouble(0);
                        MaxY = reader.GetDouble(1);
                        MinZ = reader.GetDouble(2);
                        MaxZ = reader.GetDouble(3);
                    }
                }
            }
            // Math.Abs keeps the spans non-negative whichever of the two values is larger.
            this.RangeY = Math.Abs(MaxY - MinY);
            this.RangeZ = Math.Abs(MaxZ - MinZ);
        }

        /// <summary>
        /// Matches the name case-insensitively through upper(), so "Point_Small" finds point_small.
        /// </summary>
        private static bool ExistsTable(string table, SQLiteConnection connection)
        {
            bool result = false;
            using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND upper(name) = upper(:name)", connection))
            {
                command.Parameters.AddWithValue("name", table);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    result = reader.HasRows;
                }
            }
            return result;
        }

        /// <summary>
        /// A presence check: LIMIT 1 stops at the first row, and only HasRows is read.
        /// </summary>
        private static bool HasRangeData(SQLiteConnection connection, int MeasID)
        {
            bool result = false;
            using (var command = new SQLiteCommand($"SELECT * FROM level_ranges WHERE measurement_id = {MeasID} LIMIT 1", connection))
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    result = reader.HasRows;
                }
            }
            return result;
        }
        #endregion


        /// <summary>
        /// Subclasses override this to write kept ids into point_small_temp and return how many
        /// they kept; the base returns -1, which ReduceMeasurement stores as ReducedRecords.
        /// </summary>
        protected virtual int DoReduceData(DataReducerRequest request)
        {
            return -1;
        }

        /// <summary>
        /// Returns true when no version is stored or the stored one is older than the running
        /// product; for example stored 1.2.0 against product 1.3.0 gives true, and equal versions
        /// give false. A malformed stored string makes new Version throw, which ReduceMeasurement
        /// catches.
        /// </summary>
        public Boolean OldReduction(SQLiteConnection conn)
        {
            string version = GetRalvabexDataReductionVersion(conn);
            if (version != null)
            {
                var dataReductionVersion = new Version(version);
                if (ToolHandler.ProductVersion > dataReductionVersion)
                    return true;
            }
            else if (version == null)
                return true;

            return false;
        }

        /// <summary>
        /// An empty query result is mapped to null, which callers treat as no version stored.
        /// </summary>
        private string GetRalvabexDataReductionVersion(SQLiteConnection conn)
        {
            var sql = $"SELECT value FROM metadata WHERE key = 'RalvabexDatareductionVersion'";
            string value = Convert.ToString(DatabaseHandler.RunQuery(conn, sql));
            if (value != "")
                return value;
            return null;
        }

        /// <summary>
        /// Returns true when result.errCode is zero; every outcome, including skipped work and
        /// exceptions, is reported through request.Result.
        /// </summary>
        public bool ReduceMeasurement(DataReducerRequest request)
        {
            DataReducerResult result = request.Result;

            try
            {
                SQLiteConnection conn = DatabaseHandler.OpenDB(request.FileName);
                try
                {
                    if (ValidateRequest(request, conn, result))
                    {

                        // An older stored reduction version forces a rerun even when SkipIfReduced
                        // finds rows already reduced.
                        if (Continue(request, conn)    || OldReduction(conn))
                        {
                            PopulateRangeList(conn, request.MeasurementID);
                            int recordCount = GetRecordCount();
                            // Reduction is skipped only when both Minimum and the point count are
                            // positive and the count does not exceed Minimum; for example Minimum
                            // 1000 with 800 points skips, while 1200 points reduces.
                            if (request.Minimum <= 0 || recordCount <= 0 || recordCount > request.Minimum)
                            {
                                CreateTable(conn);
                                CreateTempTable(conn);
                                // Tables must exist before the subclass inserts into
                                // point_small_temp, and the clear removes this measurement's
                                // leftovers.
                                ClearTempTable(conn, request.MeasurementID);
                                result.ReducedRecords = DoReduceData(request);
                                if (result.errCode == 0)
                                {
                                    // The swap and version update happen only when no error code
                                    // was set, so a failed reduction leaves point_small as it was.
                                    SwapTables(conn, request.MeasurementID);
                                    // The metadata row is inserted the first time and updated
                                    // afterwards.
                                    if (GetRalvabexDataReductionVersion(conn) == null)
                                    {
                                        string sql = $"INSERT INTO metadata (key, value) VALUES ('RalvabexDatareductionVersion','{ToolHandler.ProductVersion}')";
                                        DatabaseHandler.RunNonQuery(conn, sql);
                                    }
                                    else
                                    {
                                        string sql = $"UPDATE metadata SET value = '{ToolHandler.ProductVersion}' WHERE key='RalvabexDatareductionVersion'";
                                        DatabaseHandler.RunNonQuery(conn, sql);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The connection is closed even on an exception, and the error is returned
                    // through result.
                    DatabaseHandler.CloseDB(conn);
                }
            }
            catch (Exception e)
            {
                // -100 marks an exception from anywhere in the run, including opening the file.
                result.errCode = -100;
                result.errMsg = "UNHANDLED EXCEPTION: " + e.Message;
            }
            return result.errCode == 0;
        }





        /// <summary>
        /// Returns false only when SkipIfReduced is set and point_small already has rows for this
        /// measurement; without the table there is nothing to skip.
        /// </summary>
        private bool Continue(DataReducerRequest request, SQLiteConnection conn)
        {
            bool result = true;
            if (request.SkipIfReduced)
                if (ExistsTable("point_small", conn))
                    result = !CheckReducedDataExists(conn, request.MeasurementID);
            return result;
        }



        /// <summary>
        /// A presence check limited to one row of the given measurement.
        /// </summary>
        private bool CheckReducedDataExists(SQLiteConnection connection, int MeasID)
        {
            bool result = false;
            using (var command = new SQLiteCommand($"SELECT * FROM point_small WHERE measurement_id = {MeasID} LIMIT 1", connection))
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    result = reader.HasRows;
                }
            }
            return result;
        }

        #endregion ComonMemberFunctions

        #region ProgressHandlingMemberFunctions

        /// <summary>
        /// The total is the sum of PointCount over all levels; with no levels loaded the progress
        /// total is left unchanged.
        /// </summary>
        protected void SetProgressRecordCount(DataReducerRequest request)
        {
            if (request.DataReducerProgress != null & LevelRanges.Count > 0)
                request.DataReducerProgress.TotalRecords = LevelRanges.Sum(x => x.PointCount);
        }

        /// <summary>
        /// Returns 0 when no levels are loaded, which ReduceMeasurement treats as a reason to
        /// reduce.
        /// </summary>
        protected int GetRecordCount()
        {
            int result = 0;
            if (LevelRanges.Count > 0)
                result = LevelRanges.Sum(x => x.PointCount);
            return result;
        }

        /// <summary>
        /// Returns false when the factory has no validator for this reducer type, so the reduction
        /// does not run.
        /// </summary>
        protected virtual bool ValidateRequest(DataReducerRequest request, SQLiteConnection conn, DataReducerResult result)
        {
            var result2 = false;
            var validator = DRValidatorFactory.GetValidator(this.DataReducerID());
            if (validator != null)
            {
                result2 = validator.ValidateRequest(request, conn, result);
            }
            return result2;
        }

        /// <summary>
        /// Progress is advanced only when the request carries a progress object.
        /// </summary>
        protected virtual void Step(DataReducerRequest request, int Step)
        {
            if (request.DataReducerProgress != null)
            {
                ProgressHandler.Step(request.DataReducerProgress, Step);
            }
        }
        
        #endregion ProgressHandlingMemberFunctions
    }
}
