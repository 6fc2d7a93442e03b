/*
 * Plots impedance spectra for one selected database. It walks the chosen record ids channel by
 * channel and groups them into numbered curves. Each group collects measured points, a second
 * point set passed as base impedance data, an optional fit curve and a base impedance value; one
 * running counter keys the split, fits and baseImpedances dictionaries alike. A combined
 * projection or multi-selection sends all non-empty groups to one plot with a single legend.
 * Otherwise each non-empty group gets its own numbered plot, paired with its fit for fit data
 * types. GetImpedanceText builds the legend text for both paths.
 */
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.DataHandlers;
using RalvaBex.QueryProcessors;
using CyvaLix;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using static RalvaBex.Graph.GraphPanel;
using static CyvaLix.Database;
using ImpedanceBreakdown = RalvaBex.Handlers.ImpedanceBreakdown;

namespace RalvaBex.QueryHandling.QueryProcessors
{
    internal class EISProcessor : BaseQueryProcessor
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public EISProcessor(ProcessHandler ProcessHandler)
            : base(ProcessHandler)
        {

        }

        protected override void AfterProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.AfterProcessQuery(db, q, selection);
        }

        protected override void BeforeProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.BeforeProcessQuery(db, q, selection);
        }

        internal override void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.DoProcessQuery(db, q, selection);

            // Any exception from loading, grouping or plotting is logged and not rethrown.
            try
            {
                PlotSpecial(db, q, selection);
            }
            catch (Exception e)
            {
                logger.Error(e, $"Exception in DoProcessQuery");
            }
        }

        /// <summary>
        /// Grouping finishes before any plotting, because the combined path needs all groups and
        /// the full level range for its single legend.
        /// </summary>
        private void PlotSpecial(SelectedDatabase db, Query q, QuerySelection selection)
        {
            (DataStorage dataStorage, DataLUT dataLUT) = ProcessHandler.MQPHandler.DataStorageHandler.GetData(db.File, db.MeasurementID);
            if (dataStorage == null || dataLUT == null)
                return;

            List<int> idsToPlot = dataStorage.GetDataSelection(dataLUT, selection, q, db, (q.X == Database.Column.UserCycle));

            int plotCounter = 1;

            // Records are filtered by channel only when the lookup table lists more than one
            // channel. With a single channel, every id is taken in one pass.
            bool multiChannel = dataLUT.WexChannels != null && dataLUT.WexChannels.Count > 1;

            // Multi-selection counts as combined even with a separate projection, so it always
            // takes the single-plot path.
            bool combinedMode = q.DropdownProjection == DropDownHandler.DropdownProjection.combineddual || q.DropdownProjection == DropDownHandler.DropdownProjection.combined || selection.MultiSelect;

            // Q fixes the axes to frequency and the two impedance columns, and QFit fixes them to
            // the three fit columns with the fit data type. Both copy the remaining selection
            // fields from q and use a separate projection, so group legends built from them never
            // enter the combined branch of GetImpedanceText.
            Query Q = new Query(Column.Frequency, Column.Z1, Column.Z2, q.Dpart, q.Dselect, q.Dcycle, q.CycleSelection, q.TaskSelection, q.ChannelSelection, q.View, "", DropDownHandler.DropdownProjection.separate);

            Query QFit = new Query(Column.Fdn1, Column.Fdn2, Column.Fdn3, q.Dpart, q.Dselect, q.Dcycle, q.CycleSelection, q.TaskSelection, q.ChannelSelection, q.View, "", DropDownHandler.DropdownProjection.separate)
            {
                DataType = DataType.gEISFit
            };

            // Item2 holds the plotted points and Item3 the points passed on as base impedance
            // data.
            Dictionary<int, (string legend, SplitPointsContainer, SplitPointsContainer, PlotMetaData metadata)> split = new Dictionary<int, (string, SplitPointsContainer, SplitPointsContainer, PlotMetaData)>();
            Dictionary<int, (string legend, SplitPointsContainer)> fits = new Dictionary<int, (string, SplitPointsContainer)>();
            Dictionary<int, int> baseImpedances = new Dictionary<int, int>();

            HashSet<int> allLevels = new HashSet<int>();

            // counter only grows across channels, so groups from different channels never share a
            // key.
            int counter = 0;
            int lastLevel = -1;
            int lastChargeCycle = -1;
            bool foundOne = false;
            foreach ( KeyValuePair<int, HashSet<int>> ch in dataLUT.WexChannels)
            {
                string append = "";
                if (multiChannel)
                    append = $"Ch {ch.Key} ";
                lastLevel = -1;

                foreach (int id in idsToPlot)
                {
                    // A record's channel is the larger of its mux and wex channel numbers, e.g.
                    // mux 0 and wex 3 give channel 3.
                    int targetChannel = Math.Max(dataLUT.ReverseLookup[id].MuxChannel, dataLUT.ReverseLookup[id].WexChannel);

                    if (!multiChannel || (targetChannel == ch.Key))
                    {
                        int chargeCycle = dataLUT.ReverseLookup[id].ChargeCycle;
                        List<SplitPoints> row = new List<SplitPoints>();

                        // A new group starts on the first record, on a level change for
                        // non-impedance methods, or on a cycle change for impedance current or
                        // potential scans. lastLevel is reset for each channel, so each
                        // channel's first record starts a new group.
                        if (lastLevel == -1 ||
                            ((db.Method != "Impedance" && lastLevel != dataLUT.ReverseLookup[id].Level) ||
                                (db.Method == "Impedance" && (db.Technique == "CurrentScan" || db.Technique == "PotentialScan") && lastChargeCycle != dataLUT.ReverseLookup[id].Cycle)))
                        {
                            lastLevel = dataLUT.ReverseLookup[id].Level;
                            lastChargeCycle = dataLUT.ReverseLookup[id].Cycle;
                            counter++;
                            split.Add(counter, (append + GetImpedanceText(Q, db, selection, dataLUT, idsToPlot, id, dataLUT.ReverseLookup[id].Level), new SplitPointsContainer(), new SplitPointsContainer(), new PlotMetaData()));
                            fits.Add(counter, (append + GetImpedanceText(QFit, db, selection, dataLUT, idsToPlot, id, dataLUT.ReverseLookup[id].Level), new SplitPointsContainer()));

                            // The base value comes from this charge cycle's breakdown entry whose
                            // level matches the group's level, or 0 when none matches. Without
                            // breakdown entries for the cycle, potential scans use the record's
                            // cycle and everything else uses 1.
                            int breakDown = 0;
                            if (selection.taskDistribution.ImpedanceBreakdown.Count > 0 && selection.taskDistribution.ImpedanceBreakdown.ContainsKey(dataLUT.ReverseLookup[id].ChargeCycle))
                            {
                                foreach (ImpedanceBreakdown impBreakdown in selection.taskDistribution.ImpedanceBreakdown[dataLUT.ReverseLookup[id].ChargeCycle])
                                {
                                    if (impBreakdown.Level == lastLevel)
                                    {
                                        breakDown = impBreakdown.ImpedancePart;
                                        break;
                                    }
                                }

                                // In combined mode a zero breakdown is not stored, and the
                                // combined path later reads missing keys as 0. In separate mode
                                // every group gets a value, so the direct lookup when plotting
                                // finds its key.
                                if (!combinedMode || (combinedMode && breakDown > 0))
                                    baseImpedances.Add(counter, breakDown);
                            }
                            else if (db.Technique == "PotentialScan")
                            {
                                baseImpedances.Add(counter, dataLUT.ReverseLookup[id].Cycle);
                            }
                            else
                            {
                                baseImpedances.Add(counter, 1);
                            }

                        }

                        // point uses the query's impedance plot type and the database's active
                        // flag, and metaPoint is the plain fetch. Both join the group only when
                        // point has data on some axis.
                        SplitPoints point = dataStorage.GetData(Q, q.ImpedancePlotType, db, id, false, db.Active);
                        SplitPoints metaPoint = dataStorage.GetData(Q, db, id);

                        if (point.x != null && (point.x.Count > 0 || point.y.Count > 0 || point.z.Count > 0))
                        {
                            split[counter].Item2.AddRange(point);
                            split[counter].Item3.AddRange(metaPoint);
                            UpdatePlotMetaData(split[counter].metadata, dataLUT, id);

                            foundOne = true;
                        }

                        // Fit points are fetched only for the fit data type, using QFit with the
                        // flag set to true, and go to the group's fit container.
                        if (q.DataType == DataType.gEISFit)
                        {
                            SplitPoints pointFit = dataStorage.GetData(QFit, q.ImpedancePlotType, db, id, true, db.Active);
                            if (pointFit.x != null && (pointFit.x.Count > 0 || pointFit.y.Count > 0 || pointFit.z.Count > 0))
                            {
                                fits[counter].Item2.AddRange(pointFit);
                            }
                        }

                        // allLevels takes the level of every record that passed the channel
                        // filter. When foundOne is set in combined mode it is therefore not empty,
                        // so its Min and Max below are defined.
                        if (combinedMode)
                            allLevels.Add(dataLUT.ReverseLookup[id].Level);
                    }
                }
            }

            // No record produced points, so the plot is marked empty and nothing else is drawn.
            if (!foundOne)
            { ProcessHandler.PlotWindowHandler.SetEmpty(q, db.Number, 1, ""); return; }

            if (combinedMode)
            {
                // Multi-selection with a combined projection shares plot 1, which database 1
                // creates; otherwise each database plots under its own number.
                bool myMS = selection.MultiSelect && (q.DropdownProjection == DropDownHandler.DropdownProjection.combined || q.DropdownProjection == DropDownHandler.DropdownProjection.combineddual);

                List<SplitPoints> combined = new List<SplitPoints>();
                List<SplitPoints> combinedBaseImpedances = new List<SplitPoints>();
                List<int> combinedBaseValues = new List<int>();

                PlotMetaData meta = new PlotMetaData();

                // Only groups with points on some axis are plotted. Base impedance points and
                // values are appended in the same order as the curves.
                foreach (KeyValuePair<int, (string legend, SplitPointsContainer, SplitPointsContainer, PlotMetaData metadata)> kv in split)
                {
                    if (kv.Value.Item2.splitPoints.x.Count > 0 || kv.Value.Item2.splitPoints.y.Count > 0 || kv.Value.Item2.splitPoints.z.Count > 0)
                    {
                        combined.Add(kv.Value.Item2.splitPoints);
                        combinedBaseImpedances.Add(kv.Value.Item3.splitPoints);
                        combinedBaseValues.Add(baseImpedances.TryGetValue(kv.Key, out int baseValue) ? baseValue : 0);
                        meta.UpdateMetaData(kv.Value.metadata, false);
                    }
                }

                // The original query keeps its projection here, so the legend can take the
                // combined branch. Index -1 selects no record, and the level range from allLevels
                // becomes the task bounds.
                ProcessHandler.PlotWindowHandler.SetMultiDataSet(q, myMS ? 1 : db.Number, 1, combined.ToArray(), GetImpedanceText(q, db, selection, dataLUT, idsToPlot, -1, allLevels.Min(), allLevels.Max()), meta, (myMS && db.Number == 1) || (!myMS), $"{q.Y} ({db.SerialNumber})", $"{q.Z} ({db.SerialNumber})");
                // The base impedance values are collected per plotted group, so they pair
                // one-to-one with the curves.
                ProcessHandler.PlotWindowHandler.SetMultiBaseImpedanceData(q, myMS ? 1 : db.Number, 1, combinedBaseImpedances, combinedBaseValues);

                SetTitles(q, q.View, db.Number, 1);
            }
            else
            {
                foreach (KeyValuePair<int, (string legend, SplitPointsContainer, SplitPointsContainer, PlotMetaData metadata)> kv in split)
                {
                    if (kv.Value.Item2.splitPoints.x.Count > 0 || kv.Value.Item2.splitPoints.y.Count > 0 || kv.Value.Item2.splitPoints.z.Count > 0)
                    {
                        // For fit data, each group's measured and fit curves share one plot drawn
                        // with QFit's axes. Otherwise the measured curve is plotted with its base
                        // impedance points and the group's base value. plotCounter advances only
                        // for plotted groups, so plot numbers stay consecutive.
                        if (q.DataType == DataType.gEISFit)
                        {
                            ProcessHandler.PlotWindowHandler.SetMultiDataSet(QFit, db.Number, plotCounter, new SplitPoints[1] { kv.Value.Item2.splitPoints }.Concat(new[] { fits[kv.Key].Item2.splitPoints }).ToArray(), kv.Value.Item1, kv.Value.Item4, true, $"{QFit.Y} ({db.SerialNumber})", $"{QFit.Z} ({db.SerialNumber})");
                            SetTitles(QFit, q.View, db.Number, plotCounter++);
                        }
                        else
                        {
                            ProcessHandler.PlotWindowHandler.SetDataSet(q, db.Number, plotCounter, kv.Value.Item2.splitPoints, kv.Value.Item1, kv.Value.Item4, "", "", $"{q.Y}", $"{q.Z}");
                            ProcessHandler.PlotWindowHandler.SetBaseImpedanceData(q, db.Number, plotCounter, kv.Value.Item3.splitPoints, baseImpedances[kv.Key]);
                            SetTitles(q, q.View, db.Number, plotCounter++);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds legend text for a group from its record id, or with index -1 and a task range for
        /// a combined plot. The checks run in order: no breakdown and no multi-selection; combined
        /// projection without multi-selection; multi-selection; and finally the record's own cycle,
        /// task and channel.
        /// </summary>
        protected string GetImpedanceText(Query q, SelectedDatabase db, QuerySelection selection, DataLUT dataLUT, List<int> idsToPlot, int index, int task = 0, int maxTask = 0)
        {
            // Only q, db and idsToPlot are checked for null; selection and dataLUT are used as
            // passed.
            if (q == null)
                throw new ArgumentNullException(nameof(q));

            if (db == null)
                throw new ArgumentNullException(nameof(db));

            if (idsToPlot == null)
                throw new ArgumentNullException(nameof(idsToPlot));

            string legend = "";

            if (selection.taskDistribution.ImpedanceBreakdown.Count == 0 && !selection.MultiSelect)
            {
                // An index missing from the lookup, such as -1, leaves the legend empty.
                if (dataLUT.ReverseLookup.ContainsKey(index))
                    legend += $"Impedance {dataLUT.ReverseLookup[index].Cycle}";

                return legend;
            }

            // A combined projection reaches this branch only through the combined plot call, since
            // group legends are built from queries with a separate projection.
            if (((q.DropdownProjection == DropDownHandler.DropdownProjection.combineddual || q.DropdownProjection == DropDownHandler.DropdownProjection.combined)))
            {
                if (selection.MultiSelect == false)
                {

                    // E.g. cycle selection "1-3", a part other than Level and tasks 2 to 4 give
                    // "Cycle [1-3] Task [2-4] ".
                    if (dataLUT.ChargeCycles.Count > 0) legend += $"Cycle [{q.CycleSelection}]";

                    if (selection.taskDistribution.ImpedanceDistribution.Count() > 0)
                    {
                        if (q.Dpart == Database.DataPart.Level)
                            legend += $" Task [{q.TaskSelection}] ";
                        else if (maxTask > 0)
                            legend += $" Task [{task}-{maxTask}] ";
                        else
                            legend += $" Task {task} ";
                    }

                    // The channel range comes only from the first and last selected ids, not from
                    // every channel in between.
                    if (db.IsMultiChannel)
                    {
                        var beginChannel = Math.Max(dataLUT.ReverseLookup[idsToPlot.FirstOrDefault()].MuxChannel, dataLUT.ReverseLookup[idsToPlot.FirstOrDefault()].WexChannel);
                        var lastChannel = Math.Max(dataLUT.ReverseLookup[idsToPlot.LastOrDefault()].MuxChannel, dataLUT.ReverseLookup[idsToPlot.LastOrDefault()].WexChannel);

                        legend = MinMaxString("Ch", beginChannel, lastChannel) + legend;
                    }

                    return legend;
                }
            }

            if (selection.MultiSelect)
            {
                // Multi-selection labels the curve with the database number and title only, e.g.
                // "#2 Cell A".
                return $"#{db.Number} {db.Title}";
            }


            // From here on, index is a record id, as in every group legend call from PlotSpecial.
            int chargeCycle = dataLUT.ReverseLookup[index].ChargeCycle;

            // The cycle part appears only when the record with the highest id has a charge cycle
            // above 0.
            if (dataLUT.ReverseLookup[dataLUT.ReverseLookup.Keys.Max()].ChargeCycle > 0) legend += $"Cycle {chargeCycle} ";


            // A task range is written when maxTask is set, e.g. "Task [2-4] "; otherwise the
            // single task is written.
            if (selection.taskDistribution.ImpedanceDistribution.Count > 0)
                if (maxTask > 0)
                    legend += $"Task [{task}-{maxTask}] ";
                else
                    legend += $"Task {task} ";

            // The channel goes in front, e.g. wex 2 and mux 0 give "Ch 2 Cycle 1 Task 3 ".
            if (db.IsMultiChannel)
            {
                legend = $"Ch {Math.Max(dataLUT.ReverseLookup[index].WexChannel, dataLUT.ReverseLookup[index].MuxChannel)} " + legend;
            }

            return legend;
        }
    }
}
