/*
 * Checks what GetDataXYZNew returns for the column and part combinations the program's dropdowns
 * use, on the sample voltammetry and impedance files. Query opens a file, reads measurement 1 into
 * three columns, closes the handle and keeps only the first count points. Run executes raw SQL on
 * a file in the folder, so a test can add tables or rows before it queries. Column.Zero fills an
 * unused axis with zeros.
 */
using System.Data.SQLite;
using System.Linq;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>
    /// The axis names DropdownHandler picks by default for each data type, queried through
    /// CyvaLix as RalvaBex names them (DropdownHandler itself needs the GUI classes).
    /// </summary>
    public class EnumColumnTests
    {
        private readonly string folder = SampleFolder.Create();

        /// <summary>
        /// The third out value is discarded; select and cycle pass straight through, and their
        /// meaning depends on part.
        /// </summary>
        private GarteniaPoint[] Query(string file, Column x, Column y, Column z, DataPart part, int select, int cycle)
        {
            Assert.True(OpenDBHash(folder + file, out var hash));
            Assert.True(GetDataXYZNew(hash, 1, x, y, z, part, select, cycle, out var points, out var count, out _));
            CloseDBHash(hash);
            return points.Take(count).ToArray();
        }

        /// <summary>
        /// Opens and disposes a connection on each call; ExecuteNonQuery runs every statement in
        /// sql, so one call can create tables and insert rows.
        /// </summary>
        private void Run(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + folder + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void PointDefaultOfAVoltammogramIsPotentialAgainstCurrent()
        {
            var points = Query("cv.idf.sqlite", Column.Potential, Column.Current, Column.Zero, DataPart.All, 0, 0);
            // DataPart.All returns both cycles in order: the second repeats the first's potentials
            // with each current 1e-6 higher.
            Assert.Equal(new[] { 0.0, 0.2, 0.4, 0.5, 0.3, 0.1, 0.0, 0.2, 0.4, 0.5, 0.3, 0.1 }, points.Select(p => p.X));
            Assert.Equal(new[] { 1e-6, 3e-6, 5e-6, 6e-6, 4e-6, 2e-6, 2e-6, 4e-6, 6e-6, 7e-6, 5e-6, 3e-6 }, points.Select(p => p.Y));
            Assert.All(points, p => Assert.Equal(0.0, p.Z));
        }

        [Fact]
        public void LastPointOfEachPartIsOneRowPerPart()
        {
            // Level part, level 1, dCycle -2: the last point of each part
            var points = Query("cv.idf.sqlite", Column.Potential, Column.Current, Column.Zero, DataPart.Level, 1, -2);
            // Both parts end at potential 0.1, carrying the last currents of the two cycles listed
            // above, 2e-6 and 3e-6.
            Assert.Equal(new[] { (0.1, 2e-6), (0.1, 3e-6) }, points.Select(p => (p.X, p.Y)));
        }

        [Fact]
        public void CycleDataIsOneRowPerUserCycle()
        {
            // Show "Energy efficiency": the CV has no charge or discharge part, so its efficiency is 0
            var points = Query("cv.idf.sqlite", Column.UserCycle, Column.EnergyEfficiency, Column.Zero, DataPart.All, 0, 0);
            // X is the user cycle number, giving one row for each of the two cycles.
            Assert.Equal(new[] { (1.0, 0.0), (2.0, 0.0) }, points.Select(p => (p.X, p.Y)));
        }

        [Fact]
        public void ImpedanceDefaultIsFrequencyAgainstZ1AndZ2()
        {
            var points = Query("eis.idf.sqlite", Column.Frequency, Column.Z1, Column.Z2, DataPart.All, 0, 0);
            Assert.Equal(8, points.Length);
            // Doubles are compared exactly, so the stored values must match to the last bit.
            Assert.Equal((10000.0, 100.25323881296517, -15.91146388830292), (points[0].X, points[0].Y, points[0].Z));
            Assert.Equal((1.0, 1099.9605231408796, -6.2829372667583865), (points[7].X, points[7].Y, points[7].Z));
        }

        [Fact]
        public void ImpedanceFitIsTheFitsFrequencyAgainstItsZ1AndZ2()
        {
            // The analysis row ties analysis 1 to measurement 1, the one Query reads; its two fit
            // rows come back as two points in analysis_row order.
            Run("eis.calc.sqlite", @"CREATE TABLE analysis (analysis_id INTEGER PRIMARY KEY, measurement_id INTEGER);
CREATE TABLE analysis_FitData (analysis_id INTEGER, analysis_row INTEGER, fdn_1 REAL, fdn_2 REAL, fdn_3 REAL);
INSERT INTO analysis VALUES (1,1);
INSERT INTO analysis_FitData VALUES (1,1,100.1,-15.8,10000),(1,2,1099.5,-6.3,1)");
            var points = Query("eis.idf.sqlite", Column.Frequency, Column.Fdn1, Column.Fdn2, DataPart.All, 0, 0);
            Assert.Equal(new[] { (10000.0, 100.1, -15.8), (1.0, 1099.5, -6.3) }, points.Select(p => (p.X, p.Y, p.Z)));
        }

        [Fact]
        public void OscillationIsIndexAgainstCurrentAndPotentialOfThePoint()
        {
            // The insert names no columns, so the values follow pointdata's column order: point 3,
            // then the value read back as current, then the one read back as potential.
            Run("eis.idf.sqlite", "INSERT INTO pointdata VALUES (3,0.001,0.01),(3,0.002,0.02),(3,0.003,0.03)");
            var points = Query("eis.idf.sqlite", Column.OscilIndex, Column.OscilCurrent, Column.OscilPotential, DataPart.All, 3, 0);
            Assert.Equal(new[] { 0.001, 0.002, 0.003 }, points.Select(p => p.Y));
            Assert.Equal(new[] { 0.01, 0.02, 0.03 }, points.Select(p => p.Z));
            // X is the sample index divided by 31: 0, 1/31 and 2/31 for the three samples.
            Assert.Equal(new[] { 0.0, 1 / 31.0, 2 / 31.0 }, points.Select(p => p.X));
        }
    }
}
