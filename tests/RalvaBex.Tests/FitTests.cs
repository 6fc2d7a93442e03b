/*
 * Fits impedance points generated from a known circuit with IFITDLL.ProcessFitId, then reads the
 * results back from the analysis_data key and value rows of the calc database. Prepare builds a
 * fresh temporary folder holding a measurement file with only a pointfra table, plus a config
 * database, and copies the default model into the calc database, returning its fit index. One test
 * checks the recovered parameters; the other corrupts the stored model text and expects a failure.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    public class FitTests
    {
        /// <summary>
        /// A measurement file holding only the given impedance points, with the config database's
        /// default model copied into its calc database the way PanelFit does before fitting.
        /// </summary>
        private static string Prepare(double[] frequencies, Func<double, (double re, double im)> impedance, out uint fitIndex)
        {
            // A GUID gives each call its own folder; the trailing separator is needed because file
            // names are appended by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            string file = dir + "eis.idf.sqlite";
            using (var connection = new SQLiteConnection($"Data Source={file}"))
            {
                connection.Open();
                // z1 receives the real part and z2 the imaginary part of the returned tuple.
                new SQLiteCommand("CREATE TABLE pointfra (point_id INTEGER, f REAL, z1 REAL, z2 REAL)", connection).ExecuteNonQuery();
                for (int i = 0; i < frequencies.Length; i++)
                {
                    var command = new SQLiteCommand("INSERT INTO pointfra VALUES (@id, @f, @z1, @z2)", connection);
                    var z = impedance(frequencies[i]);
                    command.Parameters.AddWithValue("@id", i + 1);
                    command.Parameters.AddWithValue("@f", frequencies[i]);
                    command.Parameters.AddWithValue("@z1", z.re);
                    command.Parameters.AddWithValue("@z2", z.im);
                    command.ExecuteNonQuery();
                }
            }
            CreateConfigDB(dir);
            OpenDBHashNoInit(file, out int dbHash);
            CreateFittingTables(dbHash);
            fitIndex = 0;
            // A nonzero index afterwards means the copy produced a fit entry.
            CopyFitSettingsToCalcDB(1, dbHash, ref fitIndex);
            return file;
        }

        private static string AnalysisValue(string file, string key)
        {
            // The calc database sits beside the measurement: eis.idf.sqlite becomes
            // eis.calc.sqlite.
            using (var connection = new SQLiteConnection($"Data Source={file.Replace(".idf.sqlite", ".calc.sqlite")}"))
            {
                connection.Open();
                var command = new SQLiteCommand("SELECT v FROM analysis_data WHERE k=@k", connection);
                command.Parameters.AddWithValue("@k", key);
                // A missing key gives a null scalar, which Convert.ToString turns into "".
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        [Fact]
        public void DefaultModelFitRecoversR1C1R2()
        {
            var frequencies = new double[20];
            for (int i = 0; i < 20; i++)
            {
                // Frequencies fall 0.4 decade per step: i = 0 gives 1e5 Hz, and i = 19 gives
                // 10^-2.6, about 2.5e-3 Hz.
                frequencies[i] = Math.Pow(10, 5 - 0.4 * i);
            }
            // R1 + (C1 parallel R2): with x = 2 pi f R2 C1, Z = R1 + R2 (1 - jx) / (1 + x^2).
            string file = Prepare(frequencies, f =>
            {
                // With R2 = 1000 and C1 = 1e-6, x = 1 at f of about 159 Hz, where Z = 100 + 500 -
                // j500.
                double x = 2 * Math.PI * f * 1000 * 1e-6;
                return (100 + 1000 / (1 + x * x), -1000 * x / (1 + x * x));
            }, out uint index);

            Assert.NotEqual(0u, index);
            Assert.True(IFITDLL.ProcessFitId(file, 1, 1, 1, 20, (int)index));
            // Parameters come R before C: R1, R2, C1.
            Assert.Equal("R1", AnalysisValue(file, "Fit.Par[1]"));
            // Each parameter must come back within 1% of its true value: 1 for R1, 10 for R2 and
            // 1e-8 for C1.
            Assert.Equal(100, double.Parse(AnalysisValue(file, "Fit.Value[1]"), CultureInfo.InvariantCulture), 1.0);
            Assert.Equal(1000, double.Parse(AnalysisValue(file, "Fit.Value[2]"), CultureInfo.InvariantCulture), 10.0);
            Assert.Equal(1e-6, double.Parse(AnalysisValue(file, "Fit.Value[3]"), CultureInfo.InvariantCulture), 1e-8);
            // The third parameter, the capacitor C1, is reported in farads.
            Assert.Equal("F", AnalysisValue(file, "Fit.Unit[3]"));
        }

        [Fact]
        public void UnreadableModelTextGivesErrorResult()
        {
            string file = Prepare(new[] { 1000.0 }, f => (100, 0), out uint index);
            using (var connection = new SQLiteConnection($"Data Source={file.Replace(".idf.sqlite", ".calc.sqlite")}"))
            {
                connection.Open();
                var command = new SQLiteCommand("UPDATE analysis_FitSettings SET Data=@d", connection);
                // The model text has an unclosed parenthesis and is written to every settings row,
                // because the UPDATE has no WHERE.
                command.Parameters.AddWithValue("@d", System.Text.Encoding.ASCII.GetBytes("R1+(C1*R2"));
                command.ExecuteNonQuery();
            }

            Assert.False(IFITDLL.ProcessFitId(file, 1, 1, 1, 1, (int)index));
            // "" means the Fit key is missing or empty, so a failed fit leaves no result.
            Assert.Equal("", AnalysisValue(file, "Fit"));
        }
    }
}
