/*
 * Loads oscilloscope samples, current and potential per point from pointdata, and can turn them
 * into harmonic magnitude spectra before storing them in DataStorage. GetData does work only when
 * the query yields IDs and pointfra has at least one row. If the selection has an impedance
 * breakdown it takes the cycle path, which groups results by ImpedancePart. Otherwise it takes the
 * scan path, which groups results by the scan keys in the LUT. Harmonics mode is chosen when the
 * query's X column is HarmonicsFrequency. GetData returns false on every path, since update is
 * never set.
 */
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.Handlers;
using CyvaLix;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;

namespace RalvaBex.QueryHandling.DataHandlers
{
    internal class OscDataHandler : BaseDataHandler
    {
        internal OscDataHandler(ProcessHandler processHandler) : base(processHandler)
        {
        }

        internal override bool GetData(SelectedDatabase db, Query query, QuerySelection selection, (DataStorage data, DataLUT lut) data)
        {
            bool update = false;
            List<int> ids = GetIDList(db, query, data);
            bool harmonics = query.X == Database.Column.HarmonicsFrequency;
            if (ids.Count > 0)
            {
                // Fundamental frequencies come from pointfra, so a file with no pointfra rows is
                // skipped.
                if (DatabaseHandler.RunNumberQuery(db.File, $"SELECT COUNT(*) FROM pointfra") > 0)
                {
                    if (selection.taskDistribution.ImpedanceBreakdown.Count > 0)
                    {
                        //Code assumes that the selected range is consecutive and that the ID list is sorted in increasing order.
                        GetCycleOscData(db, selection, data, ids, harmonics);
                    }
                    else
                    {
                        // This path ignores ids and loads every scan listed in the LUT.
                        GetPotentialScanOscData(db, data, harmonics);
                    }
                }
            }
            return update;
        }

        private void GetPotentialScanOscData(SelectedDatabase db, (DataStorage data, DataLUT lut) data, bool harmonics)
        {
            HashSet<double> oscIds = new HashSet<double>();
            SQLiteConnection conn = DatabaseHandler.OpenDB(db.File);
            foreach (KeyValuePair<int, HashSet<int>> scan in data.lut.Scans)
            {
                // Selects every point whose measurement part has cycle equal to the scan key.
                string oscQuery = $"SELECT point.point_id FROM point INNER JOIN measurementpart WHERE measurementpart.measurementpart_id = point.measurementpart_id AND measurementpart.cycle = {scan.Key}";
                Dictionary<int, SplitPointsContainer> oscData = new Dictionary<int, SplitPointsContainer>();
                DatabaseHandler.RunQueryReader(conn, oscQuery, (reader) =>
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        oscIds.Add(id);
                        oscData.Add(id, new SplitPointsContainer());
                        // The frequency is read through the connection that is already open.
                        data.data.AddOscMetaData(id, GetFrequency(conn, id));
                        // Each row's x is its position in a block of 32 rowids scaled to 0..1. For
                        // example, ROWID 1 gives 0.0, ROWID 32 gives 31/31 = 1.0, and ROWID 33
                        // wraps back to 0.0. Column i becomes y and e becomes z.
                        string oscData2 = $"SELECT ((ROWID-1)%32)/31.0,i,e FROM pointdata WHERE point_id={id} ORDER BY point_id"; // 0.0 ... 0.33 ... 0.66 ... 1.0
                        DatabaseHandler.RunQueryReader(conn, oscData2, (reader2) =>
                        {
                            while (reader2.Read())
                            {
                                oscData[id].Add((reader2.GetDouble(0), reader2.GetDouble(1), reader2.GetDouble(2)));
                            }
                        });
                        // Harmonics are computed only when the point has at least one sample. The
                        // stored waveform is then replaced by its spectrum.
                        if (harmonics && oscData[id].splitPoints.x.Count > 0)
                        {
                            oscData[id] = CalculateHarmonics(db, oscData[id], id);
                        }
                    }
                }
                );

                if (oscData.Count > 0)
                {
                    if (harmonics)
                    {
                        // Results are stored under the scan key, either as harmonics or as raw
                        // waveforms.
                        data.data.AddHarmonicsData(scan.Key, oscData, true);
                    }
                    else
                    {
                        data.data.AddOscData(scan.Key, oscData, true);
                    }
                }
            }
            DatabaseHandler.CloseDB(conn);
        }

        private void GetCycleOscData(SelectedDatabase db, QuerySelection selection, (DataStorage data, DataLUT lut) data, List<int> ids, bool harmonics)
        {
            HashSet<double> oscIds = new HashSet<double>();
            HashSet<double> scanTypes = new HashSet<double>();
            SQLiteConnection conn = DatabaseHandler.OpenDB(db.File);
            foreach (int id in ids)
            {
                // Charge cycle modulo the number of breakdown entries, or -1 for an ID missing
                // from ReverseLookup. For example, ChargeCycle 5 with 2 entries gives 1.
                int scanType = data.lut.ReverseLookup.ContainsKey(id) ? data.lut.ReverseLookup[id].ChargeCycle % selection.taskDistribution.ImpedanceBreakdown.Count : -1;
                // Only IDs whose charge cycle has breakdown entries are processed.
                if (data.lut.ReverseLookup.ContainsKey(id) && selection.taskDistribution.ImpedanceBreakdown.ContainsKey(data.lut.ReverseLookup[id].ChargeCycle))
                {
                    scanTypes.Add(scanType);
                    foreach (ImpedanceBreakdown breakdown in selection.taskDistribution.ImpedanceBreakdown[data.lut.ReverseLookup[id].ChargeCycle])
                    {
                        // Only impedance parts chosen in the oscilloscope selection are loaded.
                        if (selection.oscSelection.Contains(breakdown.ImpedancePart))
                        {
                            // Points are matched on usercycle equal to the charge cycle and on the
                            // breakdown's level.
                            string oscQuery = $"SELECT point.point_id FROM point INNER JOIN measurementpart WHERE measurementpart.measurementpart_id = point.measurementpart_id AND measurementpart.usercycle = {data.lut.ReverseLookup[id].ChargeCycle} AND measurementpart.level = {breakdown.Level}";
                            Dictionary<int, SplitPointsContainer> oscData = new Dictionary<int, SplitPointsContainer>();
                            DatabaseHandler.RunQueryReader(conn, oscQuery, (reader) =>
                            {
                                while (reader.Read())
                                {
                                    int idd = reader.GetInt32(0);
                                    oscIds.Add(idd);
                                    oscData.Add(idd, new SplitPointsContainer());
                                    // This overload and the sample query below go through db.File
                                    // rather than through conn.
                                    data.data.AddOscMetaData(idd, GetFrequency(db, idd));
                                    string oscData2 = $"SELECT ((ROWID-1)%32)/31.0,i,e FROM pointdata WHERE point_id={idd} ORDER BY point_id"; // 0.0 ... 0.33 ... 0.66 ... 1.0
                                    DatabaseHandler.RunQueryReader(db.File, oscData2, (reader2) =>
                                    {
                                        while (reader2.Read())
                                        {
                                            oscData[idd].Add((reader2.GetDouble(0), reader2.GetDouble(1), reader2.GetDouble(2)));
                                        }
                                    });
                                    if (harmonics)
                                    {
                                        oscData[idd] = CalculateHarmonics(db, oscData[idd], idd);
                                    }
                                }
                            });

                            if (oscData.Count > 0)
                            {
                                if (harmonics)
                                {
                                    // Results are keyed by ImpedancePart, so several charge cycles
                                    // can write under the same key.
                                    data.data.AddHarmonicsData(breakdown.ImpedancePart, oscData, true);
                                }
                                else
                                {
                                    data.data.AddOscData(breakdown.ImpedancePart, oscData, true);
                                }
                            }
                        }
                    }
                }
            }
            DatabaseHandler.CloseDB(conn);
        }

        /// <summary>
        /// Opens its own connection for the transform and closes it afterwards.
        /// </summary>
        private SplitPointsContainer CalculateHarmonics(SelectedDatabase db, SplitPointsContainer oscData, int point_ID)
        {
            SQLiteConnection conn = DatabaseHandler.OpenDB(db.File);
            SplitPointsContainer harmonics = CalculateHarmonics(conn, oscData, point_ID);
            DatabaseHandler.CloseDB(conn);
            return harmonics;
        }

        private SplitPointsContainer CalculateHarmonics(SQLiteConnection conn, SplitPointsContainer oscData, int point_ID)
        {
            // Fixed 32-point buffers; entries past the sample count stay zero.
            Complex[] vComplex = new Complex[32];
            Complex[] iComplex = new Complex[32];

            for (int i = 0; i < oscData.Count(); i++)
            {
                // Potential (z) fills vComplex and current (y) fills iComplex, both divided by 16.
                vComplex[i] = new Complex(oscData.splitPoints.z[i] / 16, 0);
                iComplex[i] = new Complex(oscData.splitPoints.y[i] / 16, 0);
            }

            // MathNet's AsymmetricScaling leaves the forward transform unscaled and applies 1/N
            // only on the inverse.
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(vComplex, MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling); // forward uses negative exponent
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(iComplex, MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling);

            double[] Zre = new double[16];
            double[] Zim = new double[16];
            // Takes the magnitudes of bins 1 to 16 and skips the DC bin. Zre holds the potential
            // magnitudes and Zim the current magnitudes.
            for (int n = 0; n < 16; n++)
            {
                double a = vComplex[n + 1].Real;
                double b = vComplex[n + 1].Imaginary;
                double c = iComplex[n + 1].Real;
                double d = iComplex[n + 1].Imaginary;

                Zre[n] = Math.Sqrt(a * a + b * b);
                Zim[n] = Math.Sqrt(c * c + d * d);
            }

            // This is 0 when pointfra has no frequency for the point, which puts every harmonic at
            // x = 0.
            double fundFreq = GetFrequency(conn, point_ID);
            var harmonics = new SplitPointsContainer();
            // Only the first 15 of the 16 magnitudes are emitted, at multiples of the fundamental;
            // a 10 Hz fundamental gives 10, 20, …, 150. The current magnitude goes to y and the
            // potential magnitude to z, the same layout as the raw samples.
            for (int o = 0; o < 15; o++)
            {
                harmonics.Add(((o + 1) * fundFreq, Zim[o], Zre[o]));
            }

            return harmonics;
        }

        /// <summary>
        /// Returns 0 when there is no row or the value is NULL, and converts with the invariant
        /// culture. This overload opens the database by file path, while the next one reuses an
        /// open connection.
        /// </summary>
        private double GetFrequency(SelectedDatabase db, int point_ID)
        {
            double f = 0;
            string hfreQuery = $@"SELECT f FROM pointfra WHERE point_id = {point_ID}";
            object element = DatabaseHandler.RunQuery(db.File, hfreQuery);
            if (element != null && element != DBNull.Value)
            {
                f = Convert.ToDouble(element, CultureInfo.InvariantCulture);
            }
            return f;
        }

        private double GetFrequency(SQLiteConnection conn, int point_ID)
        {
            double f = 0;
            string hfreQuery = $@"SELECT f FROM pointfra WHERE point_id = {point_ID}";
            object element = DatabaseHandler.RunQuery(conn, hfreQuery);
            if (element != null && element != DBNull.Value)
            {
                f = Convert.ToDouble(element, CultureInfo.InvariantCulture);
            }
            return f;
        }
    }
}
