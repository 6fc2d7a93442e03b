using System;
using System.Data.SQLite;
using System.IO;

namespace RalvaBex.Tests
{
    /// <summary>
    /// Makes a measurement folder in a temporary directory from the SQL kept in Data/:
    /// index.sqlite, cv.idf.sqlite (a cyclic voltammetry measurement with two cycles) and
    /// eis.idf.sqlite (an impedance measurement); Make adds one more, e.g. eis_osc.sql (impedance
    /// with oscillation samples), left unlisted. Path ends with a directory separator, as the
    /// program's MeasurementPath does.
    /// </summary>
    public static class SampleFolder
    {
        public static string DataDir => Path.Combine(Path.GetDirectoryName(typeof(SampleFolder).Assembly.Location), "Data");

        public static string Create()
        {
            var path = Path.Combine(Path.GetTempPath(), "ralvabex-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            Make(path + "index.sqlite", "index_schema.sql", "index.sql");
            Make(path + "cv.idf.sqlite", "measurement_schema.sql", "cv.sql");
            Make(path + "eis.idf.sqlite", "measurement_schema.sql", "eis.sql");
            return path;
        }

        public static void Make(string file, params string[] scripts)
        {
            foreach (var script in scripts)
                Execute(file, File.ReadAllText(Path.Combine(DataDir, script)));
        }

        public static void Execute(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            using (var command = new SQLiteCommand(sql, connection.OpenAndReturn()))
                command.ExecuteNonQuery();
        }
    }
}
