/*
 * Checks that every DatabaseHandler entry point taking a path to a missing measurement file
 * returns its failure value and leaves no file behind, while a missing calc file is created on
 * open and works as a normal database.
 */
using System.IO;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>DatabaseHandler's answers for files that are not there.</summary>
    public class DatabaseHandlerTests
    {
        private readonly string folder = SampleFolder.Create();

        [Fact]
        public void MissingFileGivesTheFailureResultsAndIsNotCreated()
        {
            var missing = folder + "missing.idf.sqlite";
            // 0 is Open's failure value; the last assertion shows that a real file gives a nonzero
            // result.
            Assert.Equal(0, DatabaseHandler.Open(missing, false));
            Assert.Null(DatabaseHandler.OpenDB(missing));
            Assert.False(DatabaseHandler.CheckTable(missing, "measurements"));
            Assert.Null(DatabaseHandler.RunQuery(missing, "SELECT 1"));
            Assert.False(File.Exists(missing));
            Assert.NotEqual(0, DatabaseHandler.Open(folder + "cv.idf.sqlite"));
        }

        [Fact]
        public void MissingCalcFileIsCreated()
        {
            var connection = DatabaseHandler.OpenDB(folder + "cv.calc.sqlite");
            DatabaseHandler.RunNonQuery(connection, "CREATE TABLE calculated (point_id INTEGER)");
            Assert.True(DatabaseHandler.CheckTable(connection, "calculated"));
            DatabaseHandler.CloseDB(connection);
            // The count is read through the path after the connection is closed, so the table must
            // have been written to disk.
            Assert.Equal(0, DatabaseHandler.RunNumberQuery(folder + "cv.calc.sqlite", "SELECT COUNT(*) FROM calculated"));
        }
    }
}
