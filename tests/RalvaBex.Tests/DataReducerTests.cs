/*
 * Reduces measurement 1 of a sample copy with CodeDataReducerV1, as the Reduce data menu item
 * does. The test first adds a measurement part whose level has no points, then checks that the
 * reported ReducedRecords equals the rows actually written to point_small. Exec opens a new
 * connection for each statement.
 */
using System;
using System.Data.SQLite;
using RalvaBex.DataReducer;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>The point reduction of the sample CV measurement, as the Reduce data menu item runs it.</summary>
    public class DataReducerTests
    {
        private readonly string folder = SampleFolder.Create();

        private long Exec(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + folder + "cv.idf.sqlite"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
            }
        }

        [Fact]
        public void AMeasurementWithAnEmptyLevelIsReducedAndEveryWrittenPointIsCounted()
        {
            // Part 3 has cycle 3 and level 2, and no point refers to it, which produces the empty
            // level.
            Exec("INSERT INTO measurementpart (measurementpart_id, measurement_id, cycle, level, usercycle) VALUES (3, 1, 3, 2, 3)");
            Exec("UPDATE point SET z = y; UPDATE point SET y = 5e-6, z = 5e-6 WHERE point_id = 12");
            var request = new DataReducerRequest { FileName = folder + "cv.idf.sqlite", MeasurementID = 1, RangePerc = 0.1 };

            // On failure, the reducer's error message becomes the assertion message.
            Assert.True(new CodeDataReducerV1().ReduceMeasurement(request), request.Result.errMsg);
            Assert.Equal(Exec("SELECT COUNT(*) FROM point_small WHERE measurement_id = 1"), request.Result.ReducedRecords);
        }
    }
}
