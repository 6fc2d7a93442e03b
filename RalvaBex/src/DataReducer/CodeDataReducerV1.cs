/*
 * Reduces a measurement's points by walking them in query order and keeping a point only when its
 * Y or Z value has moved far enough, measured as a fraction of its level's Y and Z span.
 * DoReduceData repeats the walk, doubling the fraction each pass, until the kept count is at or
 * below the request's Target or the fraction reaches 1.0. Each pass writes kept ids into
 * point_small_temp through SavePoint, and BaseDataReducer later swaps that table into point_small.
 * Two reusable PointInfo buffers, current and next, carry the sliding pair of points through the
 * walk.
 */
namespace RalvaBex.DataReducer
{
    using RalvaBex.ToolHandling;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;


    internal class CodeDataReducerV1 : BaseDataReducer
    {
        /// <summary>
        /// The WHERE on mp drops points without a matching part. Column order matches
        /// PopulatePoint's index reads, and with no ORDER BY the walk follows the order SQLite
        /// returns.
        /// </summary>
        protected const string sql = @"Select p.point_id, 
                                mp.measurement_id,
                                mp.Level,
                                mp.Cycle,
                                mp.UserCycle,
                                p.y,
	                            p.z
                            from point p
                            left join 
                                measurementpart mp 
                            on 
                                p.measurementpart_id = mp.measurementpart_id
                            WHERE
                                mp.measurement_id = :measurement_id";



        /// <summary>
        /// Mutable buffer reused for each row, so the walk allocates only two of them.
        /// </summary>
        class PointInfo
        {
            public int MeasID;
            public int PointID;
            public int Level;
            public int Cycle;
            public int UserCycle;
            public Double Y;
            public Double Z;
            /// <summary>
            /// Set once the point is inserted, so SavePoint never inserts the same buffer contents
            /// twice.
            /// </summary>
            public Boolean Saved;
        }
        /// <summary>
        /// Saved is copied too, so a point already kept as next is not inserted again when it
        /// becomes current.
        /// </summary>
        private void CopyPoint(PointInfo source, PointInfo target)
        {
            target.MeasID = source.MeasID;
            target.PointID = source.PointID;
            target.Level = source.Level;
            target.Cycle = source.Cycle;
            target.UserCycle = source.UserCycle;
            target.Y = source.Y;
            target.Z = source.Z;
            target.Saved = source.Saved;
        }
        private void PopulatePoint(SQLiteDataReader reader, PointInfo target)
        {
            target.PointID = reader.GetInt32(0);
            target.MeasID = reader.GetInt32(1);
            target.Level = reader.GetInt32(2);
            target.Cycle = reader.GetInt32(3);
            target.UserCycle = reader.GetInt32(4);
            target.Y = reader.GetDouble(5);
            target.Z = reader.GetDouble(6);
            // A newly read row always starts unsaved.
            target.Saved = false;
        }
        /// <summary>
        /// Writes each point at most once per PointInfo. A PointID of 0 marks a placeholder that
        /// was never filled.
        /// </summary>
        /// <summary>
        /// Returns whether the point was written, so callers can count it.
        /// </summary>
        private bool SavePoint(SQLiteConnection conn, PointInfo point)
        {
            if (!point.Saved && point.PointID > 0)
            {
                using (var command = new SQLiteCommand($"INSERT INTO point_small_temp(point_id, measurement_id) VALUES({point.PointID}, {point.MeasID});", conn)) command.ExecuteNonQuery();
                point.Saved = true;
                return true;
            }
            return false;
        }

        public override DataReducerType DataReducerID()
        {
            return DataReducerType.drCodeDataReducer;
        }

        /// <summary>
        /// For example, with RangePerc 0.1 and Target 500, a pass at 0.1 keeping 800 points is
        /// retried at 0.2; keeping 450 there stops the loop.
        /// </summary>
        protected override int DoReduceData(DataReducerRequest request)
        {
            DateTime startT = DateTime.Now;
            int recordCount;
            bool rangeMax;
            double RangePerc = request.RangePerc;
            // Opens its own connection to the file, separate from the one ReduceMeasurement holds.
            SQLiteConnection conn = DatabaseHandler.OpenDB(request.FileName);
            try
            {
                do
                {
                    // Each pass starts from an empty set of this measurement's temp rows, so only
                    // the last pass's points remain.
                    ClearTempTable(conn, request.MeasurementID);
                    SetProgressRecordCount(request);
                    recordCount = DoReduceDataIntern(request, conn);
                    // Captured before doubling, so a pass that already ran at 1.0 is the last one.
                    rangeMax = request.RangePerc == 1.0d;
                    request.RangePerc = Math.Min(1.0d, request.RangePerc * 2.0);
                } while (request.Target > 0 && recordCount > request.Target && !rangeMax);
            }
            finally
            {
                DatabaseHandler.CloseDB(conn);
            }
            // Halving undoes the last doubling; in the example above RangePerc ends at 0.4, giving
            // 0.2.
            request.Result.FinalVariance = request.RangePerc / 2.0;
            // Restores the caller's starting percentage, which the loop changed.
            request.RangePerc = RangePerc;

            DateTime endT = DateTime.Now;
            var duration = endT.Subtract(startT);
            request.Result.Duration = duration.TotalSeconds;

            return recordCount;
        }

        protected int DoReduceDataIntern(DataReducerRequest request, SQLiteConnection conn)
        {
            // PointID 0 marks an unfilled buffer, which SavePoint ignores.
            PointInfo current = new PointInfo() { PointID = 0 };
            PointInfo next = new PointInfo() { PointID = 0 };
            int reducCount = 0;
            double accY = 0;
            double accZ = 0;

            int measId = request.MeasurementID;
            request.Result.ProcessedRecords = 0;

            Dictionary<int, bool> fraPoints = new Dictionary<int, bool>();
            // Points listed in pointfra are always kept; Dictionary.Add throws on a duplicate
            // point_id.
            bool hasFra = CyvaLix.Database.ExistTableConnection("pointfra", conn);
            if (hasFra)
            {
                DatabaseHandler.RunQueryReader(conn, "SELECT point_id FROM pointfra", (reader) =>
                {
                    while (reader.Read())
                    {
                        fraPoints.Add(reader.GetInt32(0), true);
                    }
                });
            }

            using (var command = new SQLiteCommand(sql, conn))
            {
                command.Parameters.AddWithValue("measurement_id", measId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // With no rows the pass keeps nothing and returns 0.
                    if (reader.Read())
                    {
                        PopulatePoint(reader, current);
                        // The first point is always kept.
                        SavePoint(conn, current);
                        SetRanges(conn, current.MeasID, current.UserCycle, current.Cycle, current.Level);
                        // For example, RangePerc 0.05 and a level Y span of 200 give a Y threshold
                        // of 10; a zero span gives a threshold of 0, so every point is kept.
                        double rangeY = request.RangePerc * RangeY;
                        double rangeZ = request.RangePerc * RangeZ;
                        reducCount++;
                        request.Result.ProcessedRecords++;
                        Step(request, 1);
                        while (reader.Read())
                        {
                            PopulatePoint(reader, next);
                            double deltaY = next.Y - current.Y;
                            double deltaZ = next.Z - current.Z;

                            bool levelChanged = current.Level != next.Level;
                            if (levelChanged)
                            {
                                // Keeps the last point of the old level before the thresholds
                                // switch to the new level.
                                if (SavePoint(conn, current)) reducCount++;
                                SetRanges(conn, measId, next.UserCycle, next.Cycle, next.Level);
                                rangeY = request.RangePerc * RangeY;
                                rangeZ = request.RangePerc * RangeZ;
                            }

                            // Accumulated drift catches slow movement: Y steps of 3, 4 and 4
                            // against a threshold of 10 give 3, 7 and then 11, so the third point
                            // is kept.
                            accY += deltaY;
                            accZ += deltaZ;

                            Boolean saveCurrent = Math.Abs(deltaY) >= rangeY || Math.Abs(accY) >= rangeY;
                            Boolean saveCurrentZ = Math.Abs(deltaZ) >= rangeZ || Math.Abs(accZ) >= rangeZ;
                            if (saveCurrent || saveCurrentZ || levelChanged || (hasFra && fraPoints.ContainsKey(next.PointID)))
                            {
                                SavePoint(conn, next);

                                // A single large jump also keeps the point just before it, so both
                                // ends of the step survive.
                                if (Math.Abs(deltaY) >= rangeY || Math.Abs(deltaZ) >= rangeZ)
                                {
                                    if (SavePoint(conn, current)) reducCount++;
                                }

                                // Drift restarts from the newly kept point.
                                accY = 0d;
                                accZ = 0d;
                                reducCount++;
                            }

                            // The next point becomes the reference for the following comparison,
                            // keeping its Saved flag.
                            CopyPoint(next, current);
                            Step(request, 1);
                            request.Result.ProcessedRecords++;
                        }
                        // Keeps the last point read, unless it was already kept.
                        if (SavePoint(conn, next)) reducCount++;
                    }
                    reader.Close();
                }
            }
            return reducCount;
        }

    }
}
