/*
 * Runs the CyvaLix data layer against the sample measurement files. Most tests open a file with
 * OpenDBHash, pass the returned handle to every later call, and release it with CloseDBHash. Reads
 * that fill an array follow a count-then-fill order: one call sizes the array and the next writes
 * into it. The remaining tests cover the config database written by CreateConfigDB and the false
 * result for unreadable or absent files.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CyvaLix;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>The data layer, called as RalvaBex calls it, on the sample measurement folder.</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so SampleFolder.Create runs once per test;
        /// the folder string is joined straight to file names, so it ends in a directory separator.
        /// </summary>
        private readonly string folder = SampleFolder.Create();

        [Fact]
        public void OpenFileAndReadItsMethodParameters()
        {
            Assert.True(OpenDBHash(folder + "cv.idf.sqlite", out var hash));
            // The second argument, 1, is the measurement id that every call in these tests uses.
            Assert.True(GetMethodParameterCount(hash, 1, out var count));
            var parameters = new MethodParameter[count];
            Assert.True(GetMethodParameters(hash, 1, parameters));
            Assert.Contains(parameters, p => p.Key == "Method" && p.Value == "CyclicVoltammetry");
            Assert.Contains(parameters, p => p.Key == "Scanrate" && p.Value == "0.1");
            CloseDBHash(hash);
        }

        [Fact]
        public void PotentialAndCurrentOfOneCycleAreThatCyclesPoints()
        {
            Assert.True(OpenDBHash(folder + "cv.idf.sqlite", out var hash));
            // "Select part" item 2 (Cycle), cast to DataPart as DropdownHandler does
            Assert.True(GetDataXYZNew(hash, 1, Column.Potential, Column.Current, Column.Time, (DataPart)2, 0, 2,
                out var points, out var count, out _));
            // Only the first count entries of points are read, so count, not the array length, is
            // the number of rows returned.
            Assert.Equal(6, count);
            Assert.Equal(new[] { 0.0, 0.2, 0.4, 0.5, 0.3, 0.1 }, points.Take(count).Select(p => p.X));
            Assert.Equal(new[] { 2e-6, 4e-6, 6e-6, 7e-6, 5e-6, 3e-6 }, points.Take(count).Select(p => p.Y));
            // Times 7 to 12 place cycle 2 after cycle 1's six points, within the twelve counted by
            // the next test.
            Assert.Equal(Enumerable.Range(7, 6).Select(t => (double)t), points.Take(count).Select(p => p.Z));
            CloseDBHash(hash);
        }

        [Fact]
        public void PointsInTheMeasurementsPartsAreAllItsPoints()
        {
            Assert.True(OpenDBHash(folder + "cv.idf.sqlite", out var hash));
            // Passed by ref, so it must be initialised; the call sets it to 12, two cycles of six.
            uint points = 0;
            Assert.True(GetNumberOfPointsInMeasurementPart(hash, 1, ref points));
            Assert.Equal(12u, points);
            CloseDBHash(hash);
        }

        [Fact]
        public void ImpedanceMeasurementHasOnePartOverAllItsPoints()
        {
            Assert.True(OpenDBHash(folder + "eis.idf.sqlite", out var hash));
            Assert.True(GetNumberOfImpedanceParts(hash, 1, out var count));
            Assert.Equal(1, count);
            var parts = new ImpedancePart[count];
            GetImpedanceParts(hash, 1, parts, count);
            Assert.Equal(1, parts[0].MeasurementPartId);
            Assert.Equal(1, parts[0].PointIdStart);
            Assert.Equal(8, parts[0].PointIdEnd);
            CloseDBHash(hash);
        }

        [Fact]
        public void ConfigDatabaseGetsTheDefaultFitModel()
        {
            CreateConfigDB(folder);
            using (var connection = new SQLiteConnection("Data Source=" + folder + "config.sqlite"))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, so only the first fit
                // setting is checked.
                using (var command = new SQLiteCommand("SELECT Description FROM analysis_FitSettings", connection))
                    Assert.Equal("R1(C1R2)", command.ExecuteScalar());
            }
        }

        [Fact]
        public void MissingOrBrokenFileGivesTheErrorResult()
        {
            // An ordinary text file under the database extension; opening it must return false
            // rather than throw.
            File.WriteAllText(folder + "broken.idf.sqlite", "not a database");
            Assert.False(OpenDBHash(folder + "broken.idf.sqlite", out _));
            // Nothing creates the sub folder, so this open cannot create the file either and must
            // fail too.
            Assert.False(OpenDBHash(folder + "sub" + Path.DirectorySeparatorChar + "missing.idf.sqlite", out _));
        }
    }
}
