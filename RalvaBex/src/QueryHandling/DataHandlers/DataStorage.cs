/*
 * Caches query results in memory and turns them into plot-ready point lists. Plain columns, analog
 * channels, oscillation and harmonics cycles, and fit parameters each go into their own nested
 * dictionaries, and most have a parallel "reduced" store that is chosen by a flag. Readers ask for
 * data through Query and SelectedDatabase, and GetDataColumn turns each Column into the DataColumn
 * key that the stores use. Analog values are passed through a TransformType formula, with the Ewe
 * column as x. Impedance and fit views are converted point by point through ConversionDictionary
 * and cached until a call with overwrite replaces them. GetDataSelection intersects the id sets of
 * a DataLUT to decide which ids a query covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using static RalvaBex.Graph.GraphPanel;
using static CyvaLix.Database;
using MathNet.Numerics;

namespace RalvaBex.QueryHandling.DataHandlers
{
    internal class DataStorage
    {
        #region variable declaration
        /// <summary>
        /// Maps each ImpedancePlotType to a per-point conversion. It is filled by ProcessPoint in
        /// the constructor and must exist before any impedance or fit request, because
        /// HandleImpedanceAndFitData indexes it directly and a missing key throws.
        /// </summary>
        Dictionary<ImpedancePlotType, Func<(double z, double re, double im), (double x, double y, double A)>> ConversionDictionary;

        private readonly DataStorageHandler DataStorageHandler;
        /// <summary>
        /// Full-resolution values per column, then per id. Each id owns one list of doubles, and
        /// lists for the same id in different columns are read together by position.
        /// </summary>
        private readonly Dictionary<DataColumn, Dictionary<int, List<double>>> data = new Dictionary<DataColumn, Dictionary<int, List<double>>>();
        /// <summary>
        /// Same shape as data and filled only through AddData with isReduceData set. Readers fall
        /// back to data when a column or id is absent here.
        /// </summary>
        private readonly Dictionary<DataColumn, Dictionary<int, List<double>>> reducedData = new Dictionary<DataColumn, Dictionary<int, List<double>>>();

        /// <summary>
        /// Analog channel values keyed by channel number, then by id. They are stored raw and only
        /// transformed when read through GetAnalogData.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, List<double>>> analogData = new Dictionary<int, Dictionary<int, List<double>>>();
        private readonly Dictionary<int, Dictionary<int, List<double>>> reducedAnalogData = new Dictionary<int, Dictionary<int, List<double>>>();

        /// <summary>
        /// Oscillation points keyed by mip, then by cycle. AddOscData either replaces or extends a
        /// cycle's container.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, SplitPointsContainer>> oscData = new Dictionary<int, Dictionary<int, SplitPointsContainer>>();
        private readonly Dictionary<int, Dictionary<int, SplitPointsContainer>> harmonicsData = new Dictionary<int, Dictionary<int, SplitPointsContainer>>();

        /// <summary>
        /// Cached impedance conversions per plot type and id. Entries are built on first request
        /// and reused until a request with overwrite rebuilds them.
        /// </summary>
        private readonly Dictionary<ImpedancePlotType, Dictionary<int, SplitPoints>> impedanceData = new Dictionary<ImpedancePlotType, Dictionary<int, SplitPoints>>();
        private readonly Dictionary<ImpedancePlotType, Dictionary<int, SplitPoints>> fitData = new Dictionary<ImpedancePlotType, Dictionary<int, SplitPoints>>();

        /// <summary>
        /// Fit parameters keyed by fit id, then by parameter number. A later add for the same pair
        /// replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, FitParDataStorage>> fitParData = new Dictionary<int, Dictionary<int, FitParDataStorage>>();
        private readonly Dictionary<int, Dictionary<int, FitParDataStorage>> fitErrorParData = new Dictionary<int, Dictionary<int, FitParDataStorage>>();

        /// <summary>
        /// Frequency per mip, set by AddOscMetaData. Unknown mips read back as 0.
        /// </summary>
        private readonly Dictionary<int, double> pointToFrequencyData = new Dictionary<int, double>();

        /// <summary>
        /// One LastPointIndex per column. Its contents are only reached through AddPoint and
        /// GetPoint, and a column with no entry reads as -1.
        /// </summary>
        private readonly Dictionary<DataColumn, LastPointIndex> LastPointIndex = new Dictionary<DataColumn, LastPointIndex>();
        private readonly Dictionary<DataColumn, LastPointIndex> LastPointIndexReduced = new Dictionary<DataColumn, LastPointIndex>();

        private readonly Dictionary<int, LastPointIndex> AnalogLastPointIndex = new Dictionary<int, LastPointIndex>();
        private readonly Dictionary<int, LastPointIndex> AnalogLastPointIndexReduced = new Dictionary<int, LastPointIndex>();

        /// <summary>
        /// Formulas applied to analog values in ApplyTransform, with arguments (A, B, C, x, y).
        /// Only ABYCX uses x. For example, ABY with A=1, B=2 and y=3 gives 7, and tABY with A=0,
        /// B=1 and y=2 gives 10^2 = 100.
        /// </summary>
        private readonly Dictionary<TransformType, Func<double, double, double, double, double, double>> transformDictionary =
            new Dictionary<TransformType, Func<double, double, double, double, double, double>>{
                { TransformType.none,
                    (A, B, C, x, y) => y
                },
                { TransformType.ABY,
                    (A, B, C, x, y) => A + B * y
                },
                { TransformType.eABY,
                    (A, B, C, x, y) => Math.Exp(A + B * y)
                },
                {
                    TransformType.tABY,
                    (A, B, C, x, y) => Math.Pow(10, A + B * y)
                },
                {
                    TransformType.ABYCX,
                    (A, B, C, x, y) => A + B * y + C * x
                },
            };
        #endregion

        #region init functions


        internal DataStorage(DataStorageHandler dataStorageHandler)
        {
            // ConversionDictionary is built before anything else runs. DataStorageHandler is
            // assigned second, and GetDataColumn needs it for the Ewe, Potential and Current
            // columns.
            ProcessPoint();
            DataStorageHandler = dataStorageHandler;
        }
        #endregion
        #region getting and adding data
        #region PointIndexPart
        /// <summary>
        /// Records into the full-resolution analog index only. A call with exactly three arguments
        /// binds to this overload, because C# prefers a candidate that needs no default parameter
        /// over the overload below.
        /// </summary>
        internal void AddAnalogPointIndex(int analogChannel, int measurementpart_id, int point_id)
        {
            if (!AnalogLastPointIndex.ContainsKey(analogChannel))
            {
                AnalogLastPointIndex.Add(analogChannel, new LastPointIndex());
            }
            AnalogLastPointIndex[analogChannel].AddPoint(measurementpart_id, point_id);
        }

        /// <summary>
        /// Creates the channel's LastPointIndex on first use, in the reduced or full map as the
        /// flag picks, then records the point for that measurement part.
        /// </summary>
        internal void AddAnalogPointIndex(int analogChannel, int measurementpart_id, int point_id, bool reduced = false)
        {
            if (reduced)
            {
                if (!AnalogLastPointIndexReduced.ContainsKey(analogChannel))
                {
                    AnalogLastPointIndexReduced.Add(analogChannel, new LastPointIndex());
                }
                AnalogLastPointIndexReduced[analogChannel].AddPoint(measurementpart_id, point_id);
            }
            else
            {
                if (!AnalogLastPointIndex.ContainsKey(analogChannel))
                {
                    AnalogLastPointIndex.Add(analogChannel, new LastPointIndex());
                }
                AnalogLastPointIndex[analogChannel].AddPoint(measurementpart_id, point_id);
            }
        }

        /// <summary>
        /// Returns -1 when the channel has never been indexed in the chosen map. Otherwise the
        /// value comes from LastPointIndex.GetPoint for the measurement part.
        /// </summary>
        internal int GetAnalogPointIndex(int analogChannel, int measurementpart_id, bool reduced = false)
        {
            if (reduced)
            {
                if (!AnalogLastPointIndexReduced.ContainsKey(analogChannel))
                {
                    return -1;
                }
                return AnalogLastPointIndexReduced[analogChannel].GetPoint(measurementpart_id);
            }

            if (!AnalogLastPointIndex.ContainsKey(analogChannel))
            {
                return -1;
            }
            return AnalogLastPointIndex[analogChannel].GetPoint(measurementpart_id);
        }

        internal void AddPointIndex(DataColumn column, int measurementpart_id, int point_id, bool reduced = false)
        {
            if (reduced)
            {
                if (!LastPointIndexReduced.ContainsKey(column))
                {
                    LastPointIndexReduced.Add(column, new LastPointIndex());
                }
                LastPointIndexReduced[column].AddPoint(measurementpart_id, point_id);
            }
            else
            {
                if (!LastPointIndex.ContainsKey(column))
                {
                    LastPointIndex.Add(column, new LastPointIndex());
                }
                LastPointIndex[column].AddPoint(measurementpart_id, point_id);
            }
        }

        /// <summary>
        /// Mirrors GetAnalogPointIndex for plain columns. -1 means the column has no index yet in
        /// the chosen map.
        /// </summary>
        internal int GetPointIndex(DataColumn column, int measurementpart_id, bool reduced = false)
        {
            if (reduced)
            {
                if (!LastPointIndexReduced.ContainsKey(column))
                {
                    return -1;
                }
                return LastPointIndexReduced[column].GetPoint(measurementpart_id);
            }

            if (!LastPointIndex.ContainsKey(column))
            {
                return -1;
            }
            return LastPointIndex[column].GetPoint(measurementpart_id);
        }
        #endregion
        #region Main
        /// <summary>
        /// Never returns null. A reduced request that misses falls through to the full data, and a
        /// miss there gives a new empty list. A hit returns the stored list itself, so callers that
        /// change it change the cache.
        /// </summary>
        internal List<double> GetData(DataColumn column, int id, bool reduced = false)
        {
            if (reduced && reducedData.ContainsKey(column) && reducedData[column].ContainsKey(id))
            {
                return reducedData[column][id] ?? new List<double>();
            }
            return data.ContainsKey(column) && data[column].ContainsKey(id)
                    ? data[column][id] ?? new List<double>()
                    : new List<double>();
        }

        internal Dictionary<int, SplitPointsContainer> GetOscData(int id)
        {
            return oscData.ContainsKey(id)
                    ? oscData[id] ?? new Dictionary<int, SplitPointsContainer>()
                    : new Dictionary<int, SplitPointsContainer>();
        }

        internal Dictionary<int, SplitPointsContainer> GetHarmonicsData(int id)
        {
            return harmonicsData.ContainsKey(id)
                    ? harmonicsData[id] ?? new Dictionary<int, SplitPointsContainer>()
                    : new Dictionary<int, SplitPointsContainer>();
        }

        /// <summary>
        /// TryGetValue leaves freq at 0.0 on a miss, so an unknown point cannot be told apart from
        /// a stored 0.
        /// </summary>
        internal double GetPointFrequency(int point)
        {
            pointToFrequencyData.TryGetValue(point, out double freq);		
            return freq;
        }

        /// <summary>
        /// Analog channels are only used when the column maps to DataColumn.Analog and a channel of
        /// 0 or more is given. Otherwise the mapped column is read directly, and analogChannel is
        /// ignored.
        /// </summary>
        internal List<double> GetData(SelectedDatabase db, Query q, Column column, int id, int analogChannel = -1, bool reduced = false)
        {
            DataColumn dataColumn = GetDataColumn(column, db);

            if (analogChannel > -1 && dataColumn == DataColumn.Analog)
            {
                return GetAnalogData(db, q, analogChannel, id, reduced);
            }

            return GetData(dataColumn, id, reduced);
        }

        /// <summary>
        /// Full-resolution read of the query's X, Y and Z columns for one id. Each axis is resolved
        /// separately, so a missing axis comes back as an empty list while the others are filled.
        /// </summary>
        internal SplitPoints GetData(Query q, SelectedDatabase db, int id)
        {
            return new SplitPoints
            {
                x = GetData(db, q, q.X, id),
                y = GetData(db, q, q.Y, id),
                z = GetData(db, q, q.Z, id)
            };
        }

        /// <summary>
        /// Same as above, but passes the analog channel and reduced flag to every axis. That means
        /// an Analog axis is transformed and the other axes come from the reduced store when one
        /// exists.
        /// </summary>
        internal SplitPoints GetData(Query q, SelectedDatabase db, int id, int analogChannel = -1, bool reduced = false)
        {
            return new SplitPoints
            {
                x = GetData(db, q, q.X, id, analogChannel, reduced),
                y = GetData(db, q, q.Y, id, analogChannel, reduced),
                z = GetData(db, q, q.Z, id, analogChannel, reduced)
            };
        }

        /// <summary>
        /// The reduced path needs both the reduced channel entry and reduced Ewe data for the id,
        /// and if either is missing the full-resolution path is used. Ewe supplies the x argument
        /// of the transform.
        /// </summary>
        private List<double> GetAnalogData(SelectedDatabase db, Query q, int analogChannel, int id, bool reduced = false)
        {
            if (reduced && reducedAnalogData.ContainsKey(analogChannel) && reducedAnalogData[analogChannel].ContainsKey(id) &&
                reducedData.ContainsKey(GetDataColumn(Column.Ewe, db)) && reducedData[GetDataColumn(Column.Ewe, db)].ContainsKey(id))
            {
                return ApplyTransform(reducedData[GetDataColumn(Column.Ewe, db)][id], reducedAnalogData[analogChannel][id], q);
            }

            // A full-resolution hit pairs the channel values with the id's list from the Ewe
            // column in data. A channel or id that is not stored gives an empty list.
            return analogData.ContainsKey(analogChannel) && analogData[analogChannel].ContainsKey(id)
                ? ApplyTransform(data[GetDataColumn(Column.Ewe, db)][id], analogData[analogChannel][id], q)
                : new List<double>();
        }

        /// <summary>
        /// Builds a new list by applying the query's TransformType formula pairwise by index, with
        /// TransformA, TransformB and TransformC as A, B and C.
        /// </summary>
        private List<double> ApplyTransform(List<double> xPoints, List<double> yPoints, Query q)
        {
            var result = new List<double>();
            // With unequal lengths there are no pairs to build, so the y list is returned as
            // stored, untransformed and not copied.
            if (xPoints.Count != yPoints.Count)
            {
                return yPoints;
            }
            var transform = transformDictionary[q.TransformType];
            for (int i = 0; i < yPoints.Count; i++)
            {
                result.Add(transform(q.TransformA, q.TransformB, q.TransformC, xPoints[i], yPoints[i]));
            }
            return result;
        }

        /// <summary>
        /// The fit flag only picks which cache to use, fitData or impedanceData. The source columns
        /// and the conversion are the same for both.
        /// </summary>
        internal SplitPoints GetData(Query q, ImpedancePlotType impedanceType, SelectedDatabase db, int id, bool fit = false, bool overwrite = false)
        {
            return HandleImpedanceAndFitData(q, impedanceType, db, id, fit? fitData : impedanceData, overwrite);
        }

        /// <summary>
        /// Returns a cached entry unless overwrite is set. Otherwise it converts the X, Y and Z
        /// columns point by point and stores the result under the plot type and id. When the X
        /// column has no data for the id, it returns the raw columns instead and caches nothing.
        /// </summary>
        private SplitPoints HandleImpedanceAndFitData(Query q, ImpedancePlotType impedanceType, SelectedDatabase db, int id, Dictionary<ImpedancePlotType, Dictionary<int, SplitPoints>> dictionary, bool overwrite = false)
        {
            if (dictionary.ContainsKey(impedanceType) && dictionary[impedanceType].ContainsKey(id) && !overwrite)
            {
                return dictionary[impedanceType][id];
            }
            // The plot type's inner dictionary is created before the data check, so an empty inner
            // dictionary can exist even when nothing is cached.
            if (!dictionary.ContainsKey(impedanceType))
            {
                dictionary.Add(impedanceType, new Dictionary<int, SplitPoints>());
            }

            if (data.ContainsKey(GetDataColumn(q.X, db)) && data[GetDataColumn(q.X, db)].ContainsKey(id))
            {
                // Tuple element names are ignored when converting delegate types, and the values
                // are passed by position.
                Func<(double Z, double height, double yStart), (double X, double Y, double A)> point = ConversionDictionary[impedanceType];

                // All three lists are read from full-resolution data. Reduced data is never used
                // for impedance or fit views.
                List<double> rePoints = GetData(GetDataColumn(q.X, db), id);
                List<double> imPoints = GetData(GetDataColumn(q.Y, db), id);
                List<double> frequencies = GetData(GetDataColumn(q.Z, db), id);
                List<double> xPoints = new List<double>(rePoints.Count);
                List<double> yPoints = new List<double>(imPoints.Count);
                List<double> zPoints = new List<double>(frequencies.Count);
                // The loop runs over the X list's count, and the Y and Z lists are indexed with
                // the same i.
                for (int i = 0; i < rePoints.Count; i++)
                {
                    // By position, the q.X value fills the first slot of the conversion (named z
                    // there), the q.Y value fills the second (re), and the q.Z value fills the
                    // third (im).
                    var newPoint = point((rePoints[i], imPoints[i], frequencies[i]));
                    xPoints.Add(newPoint.X);
                    yPoints.Add(newPoint.Y);
                    zPoints.Add(newPoint.A);
                }
                SplitPoints pointArrays = new SplitPoints
                {
                    x = xPoints,
                    y = yPoints,
                    z = zPoints
                };

                // overwrite replaces an existing entry. Otherwise Add is used, which is reached
                // only when no entry existed, because the cached case returned earlier.
                if (overwrite && dictionary[impedanceType].ContainsKey(id))
                {
                    dictionary[impedanceType][id] = pointArrays;
                }
                else
                {
                    dictionary[impedanceType].Add(id, pointArrays);
                }

                return dictionary[impedanceType][id];
            }
            // No conversion and no caching happen here. Each axis is a plain column read, empty
            // where that column lacks the id.
            return new SplitPoints
            {
                x = GetData(db, q, q.X, id),
                y = GetData(db, q, q.Y, id),
                z = GetData(db, q, q.Z, id)
            };
        }

        /// <summary>
        /// With reduced set and the column present in the reduced store, only reduced ids are
        /// listed. Otherwise the full store's ids are listed, or an empty list if the column is
        /// unknown.
        /// </summary>
        internal List<int> GetListIds(DataColumn column, bool reduced = false)
        {
            if (reduced && reducedData.ContainsKey(column))
            {
                return reducedData[column].Keys.ToList();
            }
            return data.ContainsKey(column) ? data[column].Keys.ToList() : new List<int>();
        }

        /// <summary>
        /// Same fallback rule as GetListIds, applied to the analog channel stores.
        /// </summary>
        internal List<int> GetAnalogIds(int channel, bool reduced = false)
        {
            if (reduced && reducedAnalogData.ContainsKey(channel))
            {
                return reducedAnalogData[channel].Keys.ToList();
            }
            return analogData.ContainsKey(channel) ? analogData[channel].Keys.ToList() : new List<int>();
        }
        #endregion
        #region ADDING
        /// <summary>
        /// Merges one column's id lists into the target store. overrideData replaces a list that
        /// already exists for an id, while false appends the new values to the end of it. New ids
        /// are always added.
        /// </summary>
        private void AddData(DataColumn column, Dictionary<int, List<double>> points, bool overrideData, Dictionary<DataColumn, Dictionary<int, List<double>>> dictionary)
        {
            if (!dictionary.ContainsKey(column))
            {
                // A column seen for the first time keeps the caller's dictionary object itself, so
                // later merges into this column change that object.
                dictionary.Add(column, points);
            }
            else
            {
                foreach (var id in points)
                {
                    if (dictionary[column].ContainsKey(id.Key))
                    {
                        if (overrideData)
                        {
                            dictionary[column][id.Key] = id.Value;
                        }
                        else
                        {
                            dictionary[column][id.Key].AddRange(id.Value);
                        }
                    }
                    else
                    {
                        dictionary[column].Add(id.Key, id.Value);
                    }
                }
            }
        }

        /// <summary>
        /// DataColumn.Undefined is the fallback in GetDataColumn for unmapped columns, so data under
        /// it is dropped and never stored.
        /// </summary>
        internal void AddData(DataColumn column, Dictionary<int, List<double>> points, bool overrideData = true, bool isReduceData = false)
        {
            // This guard also covers columns that GetI2 maps to Undefined.
            if (column == DataColumn.Undefined)
            {
                return;
            }

            AddData(column, points, overrideData, isReduceData ? reducedData : data);
        }

        /// <summary>
        /// Follows the same merge rules as AddData, per analog channel. Channels 0 and below are
        /// ignored, so a stored analog channel number is always positive.
        /// </summary>
        internal void AddAnalogData(int channel, Dictionary<int, List<double>> points, bool overrideData = true, bool reduced = false)
        {
            if (channel <= 0)
            {
                return;
            }

            var targetDictionary = reduced ? reducedAnalogData : analogData;

            if (!targetDictionary.ContainsKey(channel))
            {
                targetDictionary.Add(channel, points);
            }
            else
            {
                foreach (var id in points)
                {
                    if (targetDictionary[channel].ContainsKey(id.Key))
                    {
                        if (overrideData)
                        {
                            targetDictionary[channel][id.Key] = id.Value;
                        }
                        else
                        {
                            targetDictionary[channel][id.Key].AddRange(id.Value);
                        }
                    }
                    else
                    {
                        targetDictionary[channel].Add(id.Key, id.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets or replaces the frequency for a mip. The last call for a mip wins.
        /// </summary>
        internal void AddOscMetaData(int mip, double freq)
        {
            if (!pointToFrequencyData.ContainsKey(mip))
            {
                pointToFrequencyData.Add(mip, freq);
                return;
            }
            
            pointToFrequencyData[mip] = freq;
        }

        /// <summary>
        /// Merges cycles under a mip. With overrideData false, an existing cycle's container is
        /// extended by AddRange instead of being replaced. A new mip stores the caller's dictionary
        /// directly.
        /// </summary>
        internal void AddOscData(int mip, Dictionary<int, SplitPointsContainer> points, bool overrideData = true)
        {
            if (!oscData.ContainsKey(mip))
            {
                oscData.Add(mip, points);
            }
            else
            {
                foreach (var cycle in points)
                {
                    if (oscData[mip].ContainsKey(cycle.Key))
                    {
                        if (overrideData)
                        {
                            oscData[mip][cycle.Key] = cycle.Value;
                        }
                        else
                        {
                            oscData[mip][cycle.Key].AddRange(cycle.Value);
                        }
                    }
                    else
                    {
                        oscData[mip].Add(cycle.Key, cycle.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same merge rules as AddOscData, applied to the harmonics store.
        /// </summary>
        internal void AddHarmonicsData(int mip, Dictionary<int, SplitPointsContainer> points, bool overrideData = true)
        {
            if (!harmonicsData.ContainsKey(mip))
            {
                harmonicsData.Add(mip, points);
            }
            else
            {
                foreach (var cycle in points)
                {
                    if (harmonicsData[mip].ContainsKey(cycle.Key))
                    {
                        if (overrideData)
                        {
                            harmonicsData[mip][cycle.Key] = cycle.Value;
                        }
                        else
                        {
                            harmonicsData[mip][cycle.Key].AddRange(cycle.Value);
                        }
                    }
                    else
                    {
                        harmonicsData[mip].Add(cycle.Key, cycle.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts or replaces, so each fit id and parameter number pair keeps only the last
        /// FitParDataStorage given.
        /// </summary>
        internal void AddFitParData(int fitID, int paramNumber, FitParDataStorage fitInfo)
        {
            if (!fitParData.ContainsKey(fitID))
            {
                fitParData.Add(fitID, new Dictionary<int, FitParDataStorage>());
            }
            if (!fitParData[fitID].ContainsKey(paramNumber))
            {
                fitParData[fitID].Add(paramNumber, fitInfo);
            }
            else
            {
                fitParData[fitID][paramNumber] = fitInfo;
            }
        }

        /// <summary>
        /// The second argument is matched against the parameter-number key that AddFitParData uses.
        /// A missing fit id or parameter gives null rather than throwing.
        /// </summary>
        internal FitParDataStorage GetFitParData(int fitID, int analysisID)
        {
            return fitParData.ContainsKey(fitID) && fitParData[fitID].ContainsKey(analysisID)
                ? fitParData[fitID][analysisID]
                : null;
        }

        /// <summary>
        /// Returns the live store rather than a copy, so changes made by the caller change this
        /// storage.
        /// </summary>
        internal Dictionary<int, Dictionary<int, FitParDataStorage>> GetAllFitParData()
        {
            return fitParData;
        }

        /// <summary>
        /// Same insert-or-replace rule as AddFitParData, applied to the error values.
        /// </summary>
        internal void AddFitErrorParData(int fitID, int paramNumber, FitParDataStorage fitInfo)
        {
            if (!fitErrorParData.ContainsKey(fitID))
            {
                fitErrorParData.Add(fitID, new Dictionary<int, FitParDataStorage>());
            }
            if (!fitErrorParData[fitID].ContainsKey(paramNumber))
            {
                fitErrorParData[fitID].Add(paramNumber, fitInfo);
            }
            else
            {
                fitErrorParData[fitID][paramNumber] = fitInfo;
            }
        }

        internal Dictionary<int, Dictionary<int, FitParDataStorage>> GetAllFitErrorParData()
        {
            return fitErrorParData;
        }
        #endregion
        #endregion

        #region dataselection

        /// <summary>
        /// Combination mode ignores the lookup table and the flags, and takes ids from the
        /// UserCycle column.
        /// </summary>
        public List<int> GetDataSelection(DataLUT DataLUT, QuerySelection selection, bool selectAll, bool cycle, bool task, bool channel, bool combination = false)
        {
            return combination ? GetCombinationSelection() : GetNormalDataSelection(DataLUT, selection, selectAll, cycle, task, channel);
        }

        /// <summary>
        /// Takes the flags from the query's DataPart and the database's multi-channel setting
        /// instead of from the caller.
        /// </summary>
        public List<int> GetDataSelection(DataLUT DataLUT, QuerySelection selection,Query q, SelectedDatabase db, bool combination) {
            return combination ? GetCombinationSelection() : GetNormalDataSelection(DataLUT, selection, q, db);
        }

        /// <summary>
        /// Ids are read from UserCycle id 1. Each double is cast to int, which truncates toward
        /// zero, so 3.9 becomes 3. Without that entry the result is empty.
        /// </summary>
        private List<int> GetCombinationSelection()
        {
            if (data.ContainsKey(DataColumn.UserCycle) && data[DataColumn.UserCycle].ContainsKey(1))
            {
                return data[DataColumn.UserCycle][1].Select(x => (int)x).ToList();
            }
            return new List<int>();
        }


        private List<int> GetNormalDataSelection(DataLUT DataLUT, QuerySelection selection, Query q, SelectedDatabase db) {
            // All selects everything. Cycle, CH, DCH and Level filter by cycle. Level and
            // OnlyLevel filter by task, so Level filters by both.
            return GetNormalDataSelection(DataLUT,selection,
                q.Dpart == DataPart.All,
                q.Dpart == DataPart.Cycle || q.Dpart == DataPart.CH || q.Dpart == DataPart.DCH || q.Dpart == DataPart.Level,
                q.Dpart == DataPart.Level || q.Dpart == DataPart.OnlyLevel,
                db.IsMultiChannel
            );
        }

        /// <summary>
        /// Each active filter builds the union of the ids for its selected keys, and the filters
        /// are combined by intersection. For example, cycles {1,2,3} and tasks {2,3,4} give {2,3}.
        /// No active filter, or a null table, gives an empty list.
        /// </summary>
        private List<int> GetNormalDataSelection(DataLUT DataLUT, QuerySelection selection, bool selectAll, bool cycle,
            bool task, bool channel)
        {
            HashSet<int> idList = null;
            if (DataLUT == null)
            {
                return new List<int>();
            }

            // A selected channel that is not in WexChannels adds nothing, so if no selected
            // channel is known the intersection becomes empty.
            if (channel)
            {
                HashSet<int> addition = new HashSet<int>();
                foreach (int id in selection.channelSelection)
                {
                    if (DataLUT.WexChannels.ContainsKey(id))
                    {
                        addition.UnionWith(DataLUT.WexChannels[id]);
                    }
                }
                UpdateIDList(addition, ref idList);
            }

            // Intersects the full id sets of every non-empty category. Channels take part only
            // when there is more than one, and then only the selected ones. Cycle and task
            // selections are skipped because this branch returns.
            if (selectAll)
            {
                if (DataLUT.ChargeCycles.Count > 0)
                {
                    UpdateIDList(DataLUT.ChargeCycles.Values.SelectMany(x => x).ToHashSet(), ref idList);
                }
                if (DataLUT.Levels.Count > 0)
                {
                    UpdateIDList(DataLUT.Levels.Values.SelectMany(x => x).ToHashSet(), ref idList);
                }
                if (DataLUT.Scans.Count > 0)
                {
                    UpdateIDList(DataLUT.Scans.Values.SelectMany(x => x).ToHashSet(), ref idList);
                }
                if (DataLUT.WexChannels.Count > 1)
                {
                    UpdateIDList(DataLUT.WexChannels.Where(x => selection.channelSelection.Contains(x.Key)).SelectMany(x => x.Value).ToHashSet(), ref idList);
                }
                if (idList == null)
                {
                    return new List<int>();
                }
                return idList.Distinct().ToList();
            }

            // Uses the same union-then-intersect pattern as the channel filter, over ChargeCycles
            // with the cycle selection.
            if (cycle)
            {
                HashSet<int> addition = new HashSet<int>();
                foreach (int id in selection.cycleSelection)
                {
                    if (DataLUT.ChargeCycles.ContainsKey(id))
                    {
                        addition.UnionWith(DataLUT.ChargeCycles[id]);
                    }
                }
                UpdateIDList(addition, ref idList);
            }

            // Also uses union-then-intersect, over Levels with the task selection.
            if (task)
            {
                var addition = new HashSet<int>();
                foreach (int id in selection.taskSelection)
                {
                    if (DataLUT.Levels.ContainsKey(id))
                    {
                        addition.UnionWith(DataLUT.Levels[id]);
                    }
                }
                UpdateIDList(addition, ref idList);
            }
            if (idList == null)
            {
                return new List<int>();
            }
            return idList.Distinct().ToList();
        }

        /// <summary>
        /// The first set passed in becomes the accumulator itself, so later intersections modify
        /// that set in place.
        /// </summary>
        private void UpdateIDList(HashSet<int> Addition, ref HashSet<int> currentIdList)
        {
            if (currentIdList == null)
            {
                currentIdList = Addition;
            }
            else
            {
                currentIdList.IntersectWith(Addition);
            }
        }
        #endregion

        #region DataHandling
        public DataColumn GetDataColumn(Column code, SelectedDatabase db)
        {
            // Only Ewe, Potential, Current and Current2 depend on the data meaning. Every other
            // column maps to a fixed key, and unknown columns fall to Undefined, which AddData
            // refuses to store.
            DataMeaningType datameaning = db.DataMeaning;
            return code switch
            {
                Column.DQDE => DataColumn.DQDE,
                Column.RST => DataColumn.RST,
                Column.Time => DataColumn.T,
                Column.Analog1 => DataColumn.An1,
                Column.Analog2 => DataColumn.An2,
                Column.Analog => DataColumn.Analog,
                Column.Charge or Column.Capacity or Column.CapacityWeight or Column.CapacityVolume => DataColumn.Q,
                Column.Rs => DataColumn.Rs,
                Column.Cs => DataColumn.Cs,
                Column.Ewe or Column.Potential => DataStorageHandler.baseDataHandler.GetE(datameaning),
                Column.Current => DataStorageHandler.baseDataHandler.GetI(datameaning),
                Column.Current2 => GetI2(datameaning),
                Column.Fdn1 => DataColumn.F1,
                Column.Fdn2 => DataColumn.F2,
                Column.Fdn3 => DataColumn.F3,
                Column.Frequency => DataColumn.F,
                Column.Z1 => DataColumn.Z1,
                Column.Z2 => DataColumn.Z2,
                Column.EnergyCharge => DataColumn.Uc,
                Column.EnergyDischarge => DataColumn.Ud,
                Column.Capacitance => DataColumn.Cd,
                Column.Capacitance2 => DataColumn.Cd2,
                Column.Qc => DataColumn.Qc,
                Column.Qd => DataColumn.Qd,
                Column.QcG => DataColumn.QcG,
                Column.QdG => DataColumn.QdG,
                Column.QcV => DataColumn.QcV,
                Column.QdV => DataColumn.QdV,
                Column.UserCycle => DataColumn.UserCycle,
                Column.EnergyEfficiency => DataColumn.EnergyEfficiency,
                Column.ChargeEfficiency => DataColumn.ChargeEfficiency,
                _ => DataColumn.Undefined
            };
        }

        /// <summary>
        /// I2 only has a stored column for Charge and EISSpectrum data. Other meanings map to
        /// Undefined, so they read back as empty.
        /// </summary>
        private DataColumn GetI2(DataMeaningType datameaning)
        {
            // Current2 is stored in the Z column only for these two data meanings.
            if (datameaning == DataMeaningType.XYZ_Ea_Im_I2m || datameaning == DataMeaningType.XYZ_T_Im_I2m)
            {
                return DataColumn.Z;
            }
            return DataColumn.Undefined;
        }
        #endregion

        #region impedance calc

        /// <summary>
        /// Each conversion first copies the input tuple by position, so any output slot a case does
        /// not set keeps the input value in that position. RsCs, for example, leaves y equal to its
        /// re input.
        /// </summary>
        private void ProcessPoint()
        {
            ConversionDictionary = new Dictionary<ImpedancePlotType, Func<(double z, double re, double im), (double x, double y, double A)>>
            {
                { ImpedancePlotType.ZPhi, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // For example, z=100, re=3 and im=4 give x=2, y=log10(5)≈0.699 and A=-53.13
                    // (the negated CalcPhase result in degrees).
                    newPoint.x = Math.Log10(Math.Abs(oldPoint.z));
                    newPoint.y = Math.Log10(Math.Sqrt(Math.Pow(oldPoint.re, 2) + Math.Pow(oldPoint.im, 2)));
                    newPoint.A = -CalcPhase(oldPoint.re, oldPoint.im);
                    return newPoint;
                } },
                { ImpedancePlotType.RsCs, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // For example, z=1 and im=-1 give x=0 and A=1/(2π)≈0.159.
                    newPoint.x = Math.Log10(oldPoint.z);
                    newPoint.A = -1/(oldPoint.z * oldPoint.im * 2 * Math.PI);
                    return newPoint;
                } },
                { ImpedancePlotType.ZZ, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // re=3 and im=4 give x=3 and y=-4. A is zeroed rather than left as the input
                    // value.
                    newPoint.x = oldPoint.re;
                    newPoint.y= -oldPoint.im;
                    newPoint.A = 0;
                    return newPoint;
                } },
                { ImpedancePlotType.YY, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // Takes the reciprocal of re + i·im and negates the imaginary part. For
                    // example, re=3 and im=4 give x=3/25=0.12 and y=-4/25=-0.16.
                    newPoint.x =  oldPoint.re / (Math.Pow(oldPoint.re, 2) + Math.Pow(oldPoint.im, 2));
                    newPoint.y = -oldPoint.im / (Math.Pow(oldPoint.re, 2) + Math.Pow(oldPoint.im, 2));
                    newPoint.A = 0;
                    return newPoint;
                } },
                { ImpedancePlotType.YFreq, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // Same reciprocal as YY, but the imaginary part keeps its sign. For example,
                    // re=3 and im=4 give y=0.12 and A=0.16.
                    newPoint.x =  Math.Log10(oldPoint.z);
                    newPoint.y = oldPoint.re / (Math.Pow(oldPoint.re, 2) + Math.Pow(oldPoint.im, 2));
                    newPoint.A = oldPoint.im / (Math.Pow(oldPoint.re, 2) + Math.Pow(oldPoint.im, 2));
                    return newPoint;
                } },
                { ImpedancePlotType.ZFreq, oldPoint => {
                    (double x, double y, double A) newPoint = oldPoint;
                    // Passes re and im through unchanged, with a log10 frequency axis.
                    newPoint.x = Math.Log10(oldPoint.z);
                    newPoint.y = oldPoint.re;
                    newPoint.A = oldPoint.im;
                    return newPoint;
                } },
            };
        }

        /// <summary>
        /// Returns the angle of the point (z1, z2) in degrees, using the later assignments to pick
        /// the quadrant. For example, (1,1) gives 45, (-1,1) gives 135, (-1,-1) gives -135, (0,2)
        /// gives 90 and (-1,0) gives -180.
        /// </summary>
        protected double CalcPhase(double z1, double z2) {
            var retVal = 0.0;
            var mainVal = 0.0;
            // retVal is the reference angle in the range [0, π/2]. It stays 0 when z1 is 0.
            if (z1 != 0.0) {
                retVal = Math.Atan(Math.Abs(z2 / z1));
            } else {
                // On the vertical axis this gives +π/2 or -π/2 from the sign of z2. When z2 is
                // also 0 it is NaN until the last check resets it.
                mainVal = Math.PI / 2.0 * (z2 / Math.Abs(z2));
            }
            if (z2 == 0) {
                if (z1 > 0) {
                    mainVal = 0;
                } else {
                    mainVal = Math.PI;
                }
            }
            // Overrides any earlier value whenever z1 is non-zero. When z2 is 0 this yields 0 for
            // a positive z1 and -π for a negative z1.
            if (z1 > 0) {
                if (z2 > 0) {
                    mainVal = retVal;
                } else {
                    mainVal = -retVal;
                }
            }
            if (z1 < 0) {
                if (z2 > 0) {
                    mainVal = Math.PI - retVal;
                } else {
                    mainVal = (retVal - Math.PI);
                }
            }
            // The origin has no defined angle and is reported as 0.
            if (z1 == 0 && z2 == 0) {
                mainVal = 0;
            }
            // Converts radians to degrees. For example, π/4 becomes 45.
            return mainVal * 180.0 / Math.PI;

        }
        #endregion
    }
}
