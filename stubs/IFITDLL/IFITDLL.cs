// A stand-in for the native equivalent-circuit fit library: the members PanelFit calls, fitting
// the impedance of a measurement part and storing the result in the measurement's calc database.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using NLog;

namespace RalvaBex
{
    public static class IFITDLL
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Opens the model editor on the analysis_FitSettings table of configDb; fitId -1 makes a
        /// new model. Returns the id of the saved model, or 0 when nothing was saved.
        /// </summary>
        public static int CreateEditor(string configDb, int fitId, bool readOnly)
        {
            using (var form = new FitEditorForm(configDb, fitId, readOnly))
            {
                form.ShowDialog();
                return form.SavedFitId;
            }
        }

        /// <summary>
        /// Fits the model analysis_FitSettings[fitSettingsIndex] of the calc database to the
        /// impedance points pointStart..pointEnd and writes an analysis of type 6 with its
        /// analysis_data and analysis_FitData rows. False when the fit could not be done.
        /// </summary>
        public static bool ProcessFitId(string measFile, int measurementId, int measurementPartId, int pointStart, int pointEnd, int fitSettingsIndex)
        {
            try
            {
                using (SQLiteConnection calc = Connect(measFile.Replace(".idf.sqlite", ".calc.sqlite")))
                using (SQLiteConnection meas = Connect(measFile))
                {
                    var model = new FitModel((byte[])Command(calc, "SELECT Data FROM analysis_FitSettings WHERE analysisfit_id=@p0", fitSettingsIndex).ExecuteScalar());
                    var circuit = new FitCircuit(model.Circuit);
                    model.Match(circuit.Names);

                    var frequencies = new List<double>();
                    var impedances = new List<Complex>();
                    using (SQLiteDataReader reader = Command(meas, "SELECT f, z1, z2 FROM pointfra WHERE point_id BETWEEN @p0 AND @p1 ORDER BY point_id", pointStart, pointEnd).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            frequencies.Add(reader.GetDouble(0));
                            impedances.Add(new Complex(reader.GetDouble(1), reader.GetDouble(2)));
                        }
                    }
                    FitOutcome outcome = CircuitFitter.Fit(circuit, model.Parameters, frequencies.ToArray(), impedances.ToArray());

                    using (SQLiteTransaction transaction = calc.BeginTransaction())
                    {
                        Command(calc, "INSERT INTO analysis (analysisfit_id, measurement_id, measurementpart_id, description, type, point_start, point_end) VALUES (@p0, @p1, @p2, @p3, 6, @p4, @p5)",
                            fitSettingsIndex, measurementId, measurementPartId, model.Circuit, pointStart, pointEnd).ExecuteNonQuery();
                        long analysisId = calc.LastInsertRowId;

                        var data = new List<KeyValuePair<string, string>>
                        {
                            Pair("Fit", model.Parameters.Count.ToString()),
                            Pair("Chisquare", Text(outcome.ChiSquare)),
                            Pair("Iterations", outcome.Iterations.ToString()),
                        };
                        for (int i = 0; i < model.Parameters.Count; i++)
                        {
                            FitModelParameter p = model.Parameters[i];
                            data.Add(Pair($"Fit.Par[{i + 1}]", p.Name));
                            data.Add(Pair($"Fit.Value[{i + 1}]", Text(outcome.Values[i])));
                            data.Add(Pair($"Fit.Unit[{i + 1}]", p.Unit));
                            data.Add(Pair($"Fit.Fixed[{i + 1}]", p.Fixed.ToString()));
                            data.Add(Pair($"Fit.Error%[{i + 1}]", Text(outcome.ErrorsPercent[i])));
                            data.Add(Pair($"Fit.Min[{i + 1}]", Text(p.Min)));
                            data.Add(Pair($"Fit.Max[{i + 1}]", Text(p.Max)));
                        }
                        foreach (var kv in data)
                        {
                            Command(calc, "INSERT INTO analysis_data (analysis_id, k, v) VALUES (@p0, @p1, @p2)", analysisId, kv.Key, kv.Value).ExecuteNonQuery();
                        }

                        // The fitted curve at the measured frequencies: Z real, Z imaginary, frequency.
                        for (int i = 0; i < frequencies.Count; i++)
                        {
                            Complex z = circuit.Impedance(outcome.Values, frequencies[i]);
                            Command(calc, "INSERT INTO analysis_FitData (analysis_id, analysis_row, fdn_1, fdn_2, fdn_3) VALUES (@p0, @p1, @p2, @p3, @p4)",
                                analysisId, i + 1, z.Real, z.Imaginary, frequencies[i]).ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in ProcessFitId");
                return false;
            }
        }

        /// <summary>
        /// Shows the fitted parameters of analysis analysisId; modal waits until it is closed.
        /// </summary>
        public static bool CreateForm(string measFile, int measId, int partId, int analysisFitId, int analysisId, int pointStart, int pointEnd, bool modal)
        {
            var form = new FitResultForm(measFile.Replace(".idf.sqlite", ".calc.sqlite"), analysisFitId, analysisId)
            {
                Text = $"Fit result {analysisId}: measurement {measId} part {partId} points {pointStart}-{pointEnd}",
            };
            if (modal)
            {
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                form.Show();
            }
            return true;
        }

        internal static SQLiteConnection Connect(string file)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { Version = 3, DataSource = file, FailIfMissing = true }.ConnectionString);
            connection.Open();
            return connection;
        }

        internal static SQLiteCommand Command(SQLiteConnection connection, string sql, params object[] values)
        {
            var command = new SQLiteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        private static KeyValuePair<string, string> Pair(string k, string v) => new KeyValuePair<string, string>(k, v);

        private static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
