/*
 * Runs each exporter the way the Export panel calls it, on a fresh copy of the sample folder, and
 * checks the files it writes. Info assembles the export settings and the selected measurement; the
 * DataExporter, UserDefinedExporter, HarmonicExporter and FitParExporter are created with a null
 * argument. The expected numbers are in "E3" format with ";" between columns. FitEis prepares a
 * config database and a stored fit for the tests that need fitted data.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using RalvaBex.DropDownHandler;
using RalvaBex.Exporters;
using RalvaBex.Exporters.ExportInfo;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>The exporters, called as the Export panel calls them, on the sample measurement folder.</summary>
    public class ExportTests
    {
        private readonly string folder = SampleFolder.Create();

        /// <summary>
        /// Only the file name and the folder locate the measurement; the other row fields are blank
        /// strings, zeros or the current time.
        /// </summary>
        private SelectedDatabase Sample(string file) => new SelectedDatabase
        {
            Row = new MeasurementGridItem(DateTime.Now, DateTime.Now, "", file, 0, 1, "", "", "", "", "", "", "", folder)
        };

        /// <summary>
        /// What ExportForm gathers for a view plotting potential, current and time of all points:
        /// ";" as delimiter, 3 figures, headers, the given split options.
        /// </summary>
        private BaseExportInfo Info(string file, string measurement, params ExportSplitTypes[] splitOn)
        {
            // X, Y and Z are potential, current and time over all data parts; the same three
            // become the export columns below.
            var query = new Query(Column.Potential, Column.Current, Column.Time, DataPart.All, 0, 0, "All", "All", "All", 1, "", DropdownProjection.separate) { OutputQuery = true };
            return new BaseExportInfo
            {
                Columns = new[] { query.X, query.Y, query.Z },
                Query = query,
                View = 1,
                FileName = folder + file,
                Delimiter = ";",
                ShowHeaders = true,
                Precision = 3,
                FormattingString = "E3",
                ExportMode = ExportMode.HORIZONTAL,
                SplitOptions = Enum.GetValues(typeof(ExportSplitTypes)).Cast<ExportSplitTypes>().ToDictionary(t => t, t => splitOn.Contains(t)),
                SeparateOptions = Enum.GetValues(typeof(ExportSeparateTypes)).Cast<ExportSeparateTypes>().ToDictionary(t => t, t => false),
                SelectedDBs = new List<SelectedDatabase> { Sample(measurement) }
            };
        }

        [Fact]
        public void SelectedMeasurementIsWrittenWithHeaderAndItsPoints()
        {
            var info = Info("out.csv", "cv.idf.sqlite");
            new DataExporter(null).ExportData(info, info.SelectedDBs);

            var lines = File.ReadAllLines(info.FileName);
            Assert.Equal($"{Column.Potential} [V];{Column.Current} [A];{Column.Time} [s]", lines[0]);
            // One header line plus the sample's 12 points gives 13 lines; lines[2] is the second
            // point, at time 2 s.
            Assert.Equal(13, lines.Length);
            Assert.Equal("2.000E-001;3.000E-006;2.000E+000", lines[2]);
        }

        [Fact]
        public void SplitOnCycleWritesOneFilePerCycle()
        {
            var info = Info("out.csv", "cv.idf.sqlite", ExportSplitTypes.Cycle);
            new DataExporter(null).ExportData(info, info.SelectedDBs);

            // Each file name is the output stem, the measurement file's stem "cv" and the cycle
            // number, joined with underscores.
            Assert.Equal(new[] { "out_cv_Cycle1.csv", "out_cv_Cycle2.csv" }, Directory.GetFiles(folder, "out*").Select(Path.GetFileName).OrderBy(f => f));
            var cycle2 = File.ReadAllLines(folder + "out_cv_Cycle2.csv");
            // One header plus six points: cycle 2 holds times 7 to 12 s, so its first row is at 7
            // s.
            Assert.Equal(7, cycle2.Length);
            Assert.Equal("0.000E+000;2.000E-006;7.000E+000", cycle2[1]);
        }

        [Fact]
        public void UserDefinedColumnsComeInTheTickedOrder()
        {
            var info = Info("out.csv", "cv.idf.sqlite");
            // The header and values follow the order of this array, current before potential, not
            // the query's X, Y and Z.
            new UserDefinedExporter(null).ExportUserData(info, new[] { Column.Current, Column.Potential });

            var lines = File.ReadAllLines(info.FileName);
            Assert.Equal($"{Column.Current} [A];{Column.Potential} [V]", lines[0]);
            Assert.Equal("3.000E-006;2.000E-001", lines[2]);
        }

        [Fact]
        public void UserDefinedCalculatedColumnWritesOneValueInItsPlace()
        {
            var info = Info("out.csv", "eis.idf.sqlite");
            new UserDefinedExporter(null).ExportUserData(info, new[] { Column.ZAbs, Column.Frequency, Column.Phase });

            var lines = File.ReadAllLines(info.FileName);
            // The calculated ZAbs and Phase columns have no unit in the header and stay in the
            // places they were ticked, around the stored Frequency column.
            Assert.Equal("ZAbs;Frequency [Hz];Phase", lines[0]);
            Assert.Equal(new[] { "1.015E+002", "1.000E+004", "-9.018E+000" }, lines[1].Split(';'));
        }

        [Fact]
        public void NoTickedColumnWritesNothing()
        {
            var info = Info("out.csv", "cv.idf.sqlite");
            // With no ticked column, no file is created at all.
            new UserDefinedExporter(null).ExportUserData(info, new Column[0]);

            Assert.False(File.Exists(info.FileName));
        }

        [Fact]
        public void HarmonicsExportWritesTheCalcTablesHarmonics()
        {
            // Builds eis_osc.idf.sqlite from the schema script and its data script.
            SampleFolder.Make(folder + "eis_osc.idf.sqlite", "measurement_schema.sql", "eis_osc.sql");
            var info = Info("har.csv", "eis_osc.idf.sqlite");
            new HarmonicExporter(null).ExportData(info, info.SelectedDBs);

            var lines = File.ReadAllLines(info.FileName);
            // Blank lines are left out of the count.
            Assert.Equal(121, lines.Length - lines.Count(l => l.Length == 0));
            using (var calc = new SQLiteConnection("Data Source=" + folder + "eis_osc.calc.sqlite"))
            using (var reader = new SQLiteCommand("SELECT harmonic, frequency, Eabs, Iabs FROM harmonics LIMIT 3", calc.OpenAndReturn()).ExecuteReader())
                for (int row = 1; reader.Read(); row++)
                    Assert.Equal(string.Join(";", Enumerable.Range(0, 4).Select(c => reader.GetDouble(c).ToString("E3", CultureInfo.InvariantCulture))), lines[row]);
            // Pins the first row literally too, so the check above cannot pass by looping over an
            // empty harmonics table.
            Assert.Equal("1.000E+000;1.000E+004;8.000E+002;1.000E+003", lines[1]);
        }

        /// <summary>Fits the first model of a new config.sqlite to the points of eis.idf.sqlite.</summary>
        private void FitEis()
        {
            // The order matters: create the config database, open the measurement for its hash,
            // create the fitting tables for that hash, then copy model 1, which sets index for
            // ProcessFitId.
            CreateConfigDB(folder);
            OpenDBHashNoInit(folder + "eis.idf.sqlite", out int hash);
            CreateFittingTables(hash);
            uint index = 0;
            CopyFitSettingsToCalcDB(1, hash, ref index);
            Assert.True(IFITDLL.ProcessFitId(folder + "eis.idf.sqlite", 1, 1, 1, 8, (int)index));
        }

        [Fact]
        public void UserDefinedExportOfPointAndFitColumnsTellsItsFailure()
        {
            FitEis();
            var info = Info("out.csv", "eis.idf.sqlite");
            // The data layer can't join the fit table with the point columns.
            Assert.Throws<IOException>(() => new UserDefinedExporter(null).ExportUserData(info, new[] { Column.Frequency, Column.Fdn1 }));
        }

        [Fact]
        public void FitParameterExportWritesTheFittedParameters()
        {
            var info = Info("fit.csv", "eis.idf.sqlite");
            FitEis();

            new FitParExporter(null).ExportData(info, info.SelectedDBs);

            // The file name joins the output stem, the measurement stem "eis" and the fit number.
            var lines = File.ReadAllLines(folder + "fit_eis_Fit1.csv");
            Assert.Equal("Par;Fixed;Value;Error;Min;Max;Unit", lines[0]);
            Assert.Equal(new[] { "R1", "R2", "C1" }, lines.Skip(1).Take(3).Select(l => l.Split(';')[0]));
            // R1 is fitted to 100, which shows as 1.000E+002 with three figures; C1 is only
            // required to be nonzero.
            Assert.Equal("1.000E+002", lines[1].Split(';')[2]);
            Assert.NotEqual("0.000E+000", lines[3].Split(';')[2]);
        }
    }
}
