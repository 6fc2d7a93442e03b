/*
 * Turns one stored measurement into plot series and hands them to the plot window. DoProcessQuery
 * runs the base processing, stops for data types not marked multi-DB, then fetches the data and
 * its dataLUT from the data storage handler. GetSelectedPoints2 groups the selected points into
 * DrawInfo series by Wex channel, analog channel, cycle and task. PlotPoints then either merges
 * those series into one multi-dataset or sends each non-empty series as its own dataset.
 * GetSimpleText supplies the title for the merged case, and each call builds its own series list,
 * so nothing is carried between queries here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NLog;
using RalvaBex.Configs;
using RalvaBex.Configs.DataTypeConfigs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using static RalvaBex.Graph.GraphPanel;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.DataHandlers;
using static CyvaLix.Database;

namespace RalvaBex.QueryProcessors
{
    /// <summary>
    /// QueryProcessorFactory maps both qpDatabaseLine and qpDatabaseSet to this class and caches a
    /// separate instance for each of the two ids.
    /// </summary>
    class DatabaseSetQueryProcessor : BaseQueryProcessor
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public DatabaseSetQueryProcessor(ProcessHandler ProcessHandler) : base(ProcessHandler)
        {
        }

        protected override void BeforeProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.BeforeProcessQuery(db, q, selection);
        }

        protected override void AfterProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.AfterProcessQuery(db, q, selection);
        }

        /// <summary>
        /// Exceptions from fetching, grouping or plotting are logged and not rethrown, so the
        /// caller never sees them. A failure inside PlotPoints can leave some datasets already sent
        /// to the plot window.
        /// </summary>
        internal override void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.DoProcessQuery(db, q, selection);

            if (!DataTypeInfoManager.GetIsMultiDB(q.DataType)) return;

            try
            {
                // If either part of the returned pair is null, the query ends without any plot
                // call, not even SetEmpty.
                var (data, dataLUT) = ProcessHandler.MQPHandler.DataStorageHandler.GetData(db.File, db.MeasurementID);
                if (data == null || dataLUT == null) return;

                var plottingData = GetSelectedPoints2(db, data, dataLUT, selection, q);

                PlotPoints(plottingData, q, db, selection);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in DoProcessQuery");
            }
        }

        /// <summary>
        /// Two paths build the series list. When X is UserCycle, a single series receives
        /// data.GetData(q, db, 1), with capacitance rescaled by mass and/or volume. Otherwise the
        /// method walks each Wex channel and each analog pass over the point ids from
        /// GetDataSelection. It opens a new DrawInfo when the grouping key changes and appends each
        /// point's data, reduced flag and metadata to the last series. The order of uniqueData
        /// therefore decides how points are grouped.
        /// </summary>
        private List<DrawInfo> GetSelectedPoints2(SelectedDatabase db, DataStorage data, DataLUT dataLUT, QuerySelection selection, Query q)
        {
            // Under multi-select the "#n " prefix tells apart legend entries that come from
            // different databases.
            var multiText = selection.MultiSelect ? $"#{db.Number} " : "";
            // This gives "Charge" for CH, "DisCharge" for DCH and an empty string for every other
            // data part.
            var chargeText = q.Dpart == DataPart.CH || q.Dpart == DataPart.DCH ? (q.Dpart == DataPart.DCH ? "Dis" : "")+ "Charge" : "";

            // These hold the cycle and task of the series now being filled, and they are reset for
            // each analog channel pass.
            var currentCycle = 0;
            var currentLevel = 0;


            var multiChannel = dataLUT != null && dataLUT.WexChannels.Count > 1; // hack for Wex+Ocp multiplexor combination

            var plottingData = new List<DrawInfo>();
            var uniqueData = data.GetDataSelection(dataLUT, selection, q, db, q.X == Column.UserCycle);

            // This is the UserCycle overview; a titled series is created here only when Dpart is
            // All.
            if (q.X == Column.UserCycle)
            {
                if (q.Dpart == DataPart.All)
                {
                    var title = db.Title ?? "";
                    if (selection.MultiSelect) title = $"#{db.Number} {title}";
                    plottingData.Add(new DrawInfo(title));
                }

                var SP = data.GetData(q, db, 1);

                if (q.Y == Column.Capacitance)
                {
                    // When neither mass nor volume is enabled, factor stays 0 and the data is left
                    // unscaled. With mass 2 and volume 0.5 both enabled, factor = 2 / 0.5 = 4, so
                    // every y and z value is divided by 4. A positive mass with a zero volume
                    // gives positive infinity, which the check below also skips.
                    var factor = 0.0;
                    if (ProcessHandler.MQPHandler.DataStorageHandler.MassEnabled(q.View))
                    {
                        factor = ProcessHandler.PlotWindowHandler.GetMass(q.View);
                        if (ProcessHandler.MQPHandler.DataStorageHandler.VolEnabled(q.View)) factor = factor / ProcessHandler.PlotWindowHandler.GetVol(q.View);
                    }
                    else
                    {
                        if (ProcessHandler.MQPHandler.DataStorageHandler.VolEnabled(q.View)) factor = ProcessHandler.PlotWindowHandler.GetVol(q.View);
                    }
                    if (factor != 0 && factor != double.PositiveInfinity)
                    {
                        // Both y and z are replaced with new lists of scaled values.
                        SP.y = SP.y.Select(x => x / factor).ToList();
                        SP.z = SP.z.Select(x => x / factor).ToList();
                    }
                }
                plottingData[plottingData.Count - 1].Data.AddRange(SP);
            }
            else
            {
                foreach (var wexKVP in dataLUT.WexChannels)
                {
                    var wexText = "";
                    if (multiChannel) wexText = $"Ch {wexKVP.Key} ";


                    // With Z set to Analog and a non-empty analog selection, each selected analog
                    // channel gets its own pass. Otherwise a single pass runs with -1, and the
                    // AnCh prefix then stays empty because it only appears for channels above 0.
                    var channelSelection = (q.Z == Column.Analog && selection.analogChannelSelection.Count() > 0) ? selection.analogChannelSelection : (new List<int> { -1 });
                    foreach (var analogChannel in channelSelection)
                    {
                        currentCycle = 0;
                        currentLevel = 0;
                        var analogText = (q.Z == Column.Analog && analogChannel > 0) ? $"AnCh{analogChannel} " : "";

                        // In All mode each channel pass opens one titled series that collects
                        // points outside the task selection.
                        if (q.Dpart == DataPart.All)
                        {
                            var title = wexText + analogText + db.Title;
                            if (selection.MultiSelect) title = $"#{db.Number} {title}";
                            plottingData.Add(new DrawInfo(title));
                        }

                        foreach (var pointID in uniqueData)
                        {
                            // The cycle is cast to int for comparisons, while the series titles
                            // below use the raw ChargeCycle value.
                            var cycle = (int)dataLUT.ReverseLookup[pointID].ChargeCycle;
                            var level = dataLUT.ReverseLookup[pointID].Level;
                            var reduced = dataLUT.GetReduced(q, pointID);

                            // With several Wex channels, a point is kept in this pass only when
                            // the larger of its MuxChannel and WexChannel equals the channel key.
                            if (multiChannel && Math.Max(dataLUT.ReverseLookup[pointID].MuxChannel, dataLUT.ReverseLookup[pointID].WexChannel) != wexKVP.Key) continue;

                            // For points whose task is selected, every change of cycle or task
                            // opens a series. For example, (cycle, task) pairs (1,2), (1,2),
                            // (1,3), (2,3) give three series: Cycle 1 Task 2, Cycle 1 Task 3 and
                            // Cycle 2 Task 3.
                            if (selection.taskSelection.Contains(level)) // in task
                            {
                                // currentCycle and currentLevel start at 0 for each channel, so
                                // each channel's first point starts a new series.
                                if (currentCycle != cycle || currentLevel != level)
                                {
                                    currentCycle = cycle;
                                    currentLevel = level;
                                    plottingData.Add(new DrawInfo($"{wexText}{analogText}{multiText}Cycle {dataLUT.ReverseLookup[pointID].ChargeCycle} Task {dataLUT.ReverseLookup[pointID].Level}"));
                                }
                                plottingData[plottingData.Count - 1].Data.AddRange(data.GetData(q, db, pointID, analogChannel, reduced));
                                plottingData[plottingData.Count - 1].Reduced = reduced;
                                UpdatePlotMetaData(plottingData[plottingData.Count - 1].MetaData, dataLUT, pointID);

                            }
                            else
                            {
                                // Non-empty point data goes to the last series. That is the
                                // channel's titled series unless a task-selected point has opened
                                // a newer one.
                                if (q.Dpart == DataPart.All)
                                {
                                    var SP = data.GetData(q, db, pointID, analogChannel, reduced);
                                    if (SP.y.Count > 0)
                                    {
                                        plottingData[plottingData.Count - 1].Data.AddRange(SP);
                                        plottingData[plottingData.Count - 1].Reduced = reduced;
                                        UpdatePlotMetaData(plottingData[plottingData.Count - 1].MetaData, dataLUT, pointID);

                                    }
                                }
                                else
                                {
                                    // In Cycle, CH and DCH modes series are split by cycle only.
                                    // Other Dpart values, such as OnlyLevel, add nothing for
                                    // points outside the task selection.
                                    if (q.Dpart == DataPart.Cycle || q.Dpart == DataPart.CH || q.Dpart == DataPart.DCH)
                                    {
                                        // Maps the running cycle number onto the repeating task
                                        // pattern, 1-based. Example: with 3 cycles per pattern,
                                        // cycle 5 becomes (4 % 3) + 1 = 2. A zero Cycles count
                                        // (no charge tasks, as in a CV) gives 0.
                                        var chargeCycle = selection.taskDistribution.Cycles == 0 ? 0 : (cycle - 1) % selection.taskDistribution.Cycles + 1;
                                        // A cycle change opens a series before the task filter
                                        // below runs, so CH and DCH can produce empty series;
                                        // PlotPoints drops those.
                                        if (currentCycle != cycle)
                                        {
                                            currentCycle = cycle;
                                            plottingData.Add(new DrawInfo($"{wexText}{analogText}{multiText}{chargeText}Cycle {dataLUT.ReverseLookup[pointID].ChargeCycle}"));
                                        }
                                        if (q.Dpart == DataPart.CH)
                                        {
                                            // In charge mode a point is kept only if the pattern
                                            // cycle has an entry in ChargeTasksPerCycle that lists
                                            // this task.
                                            if (selection.taskDistribution.ChargeTasksPerCycle.ContainsKey(chargeCycle) && selection.taskDistribution.ChargeTasksPerCycle[chargeCycle].Contains(level))
                                            {
                                                plottingData[plottingData.Count - 1].Data.AddRange(data.GetData(q, db, pointID, analogChannel, reduced));
                                                plottingData[plottingData.Count - 1].Reduced = reduced;
                                                UpdatePlotMetaData(plottingData[plottingData.Count - 1].MetaData, dataLUT, pointID);

                                            }

                                        }
                                        else if (q.Dpart == DataPart.DCH)
                                        {
                                            // In discharge mode the same test runs against
                                            // DisChargeTasksPerCycle.
                                            if (selection.taskDistribution.DisChargeTasksPerCycle.ContainsKey(chargeCycle) && selection.taskDistribution.DisChargeTasksPerCycle[chargeCycle].Contains(level))
                                            {
                                                plottingData[plottingData.Count - 1].Data.AddRange(data.GetData(q, db, pointID, analogChannel, reduced));
                                                plottingData[plottingData.Count - 1].Reduced = reduced;
                                                UpdatePlotMetaData(plottingData[plottingData.Count - 1].MetaData, dataLUT, pointID);

                                            }

                                        }
                                        else
                                        {
                                            // In Cycle mode every point of the cycle is kept,
                                            // whatever its task.
                                            plottingData[plottingData.Count - 1].Data.AddRange(data.GetData(q, db, pointID, analogChannel, reduced));
                                            plottingData[plottingData.Count - 1].Reduced = reduced;
                                            UpdatePlotMetaData(plottingData[plottingData.Count - 1].MetaData, dataLUT, pointID);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }

            return plottingData;
        }
        /// <summary>
        /// For capacitance, Y becomes CapacityWeight or CapacityVolume, and Z becomes Zero, to
        /// match the scaling done in GetSelectedPoints2. Volume wins when both are enabled because
        /// it is checked second. Combined projections, and multi-select outside the UserCycle
        /// overview, merge the non-empty series into one multi-dataset. Otherwise each non-empty
        /// series becomes its own dataset, numbered from 1.
        /// </summary>
        private void PlotPoints(List<DrawInfo> splitPoints, Query q, SelectedDatabase db, QuerySelection selection)
        {
            var setSizes = new Dictionary<int, int>();

            // The Y and Z changes are made on the new Query Q, not on q.
            var Q = new Query(q);
            if (q.Y == Column.Capacitance)
            {
                if (ProcessHandler.MQPHandler.DataStorageHandler.MassEnabled(q.View))
                {
                    Q.Y = Column.CapacityWeight;
                    Q.Z = Column.Zero;
                }
                if (ProcessHandler.MQPHandler.DataStorageHandler.VolEnabled(q.View))
                {
                    Q.Y = Column.CapacityVolume;
                    Q.Z = Column.Zero;
                }
            }
            var plotIndex = 1;


            // When there are no series at all, the view is cleared at slot 1 and nothing else is
            // sent.
            if (splitPoints.Count == 0)
            {
                ProcessHandler.PlotWindowHandler.SetEmpty(Q, db.Number, 1);
                return;
            }

            if (Q.X != Column.UserCycle && (Q.DropdownProjection == DropdownProjection.combined || Q.DropdownProjection == DropdownProjection.combineddual || selection.MultiSelect)) // not overview
            {
                // All databases share slot 1 only for combined projections under multi-select;
                // plain multi-select without a combined projection keeps each database at its own
                // number.
                var multiSelect = selection.MultiSelect && (Q.DropdownProjection == DropdownProjection.combined || Q.DropdownProjection == DropdownProjection.combineddual);
                // combine
                var combPoints = splitPoints
                    .Select(x => x.Data.splitPoints)
                    .Where(x => x.x.Count > 0)
                    .ToArray();
                // Empty series are dropped first, and the legend loop adds a title only for the
                // series that are kept.
                if (combPoints.Length > 0 && combPoints[0].x.Count > 0)
                {
                    // Metadata from every series, empty or not, is merged into one PlotMetaData.
                    var plotMetaData = new PlotMetaData();
                    string title;
                    foreach (var point in splitPoints)
                    {
                        plotMetaData.UpdateMetaData(point.MetaData,false);
                        if (point.Data.splitPoints.x.Count > 0)
                            plotMetaData.legends.Add(point.PlotTitle);
                    }
                    // The "[R] " mark depends only on whether the first series was reduced.
                    title = (splitPoints.FirstOrDefault()?.Reduced == true ? "[R] " : "")+GetSimpleText(Q, db, selection);
                    ProcessHandler.PlotWindowHandler.SetMultiDataSet(
                        Q,
                        multiSelect ? 1 : db.Number,
                        plotIndex,
                        combPoints,
                        title,
                        plotMetaData,
                        multiSelect && db.Number == 1 || !multiSelect,
                        Q.Y + " (" + db.SerialNumber + ")",
                        Q.Z + " (" + db.SerialNumber + ")");
                    // Advancing plotIndex records that a dataset was sent, which the final check
                    // reads.
                    plotIndex++;
                }
            }
            else
            {
                // Series with no x values are skipped and do not use up a plot index.
                foreach (var point in splitPoints)
                {
                    if (point.Data.splitPoints.x.Count > 0)
                    {
                        ProcessHandler.PlotWindowHandler.SetDataSet(
                            Q,
                            db.Number,
                            plotIndex,
                            point.Data.splitPoints,
                            (point.Reduced ? "[R] " : "") + point.PlotTitle,
                            point.MetaData,
                            "",
                            "",
                            Q.Y.ToString(),
                            Q.Z.ToString()
                            );
                        if (!setSizes.ContainsKey(plotIndex))
                            setSizes.Add(plotIndex, point.Data.Count());
                        else
                            setSizes[plotIndex] = point.Data.Count();
                        plotIndex++;
                    }
                }
            }

            // A plotIndex still at 1 means no dataset was sent, for example when every series was
            // empty, so the view is cleared.
            if (plotIndex == 1)
            {
                ProcessHandler.PlotWindowHandler.SetEmpty(Q, db.Number, 1);
            }
        }

        /// <summary>
        /// This builds the merged-plot title, with task text only for OnlyLevel. For example,
        /// multi-select on database 2 with Dpart DCH and a CycleSelection that prints as 1-3 gives
        /// "#2 DisChargeCycle [1-3]".
        /// </summary>
        protected override string GetSimpleText(Query q, SelectedDatabase db, QuerySelection selection)
        {
            var multiText = selection.MultiSelect ? $"#{db.Number} " : "";
            var taskText = "";
            if (q.Dpart == DataPart.OnlyLevel)
            {
                taskText = " Task [" + q.TaskSelection + "] ";
            }
            var cycleText = "Cycle [" + q.CycleSelection + "]";
            var chargeText = q.Dpart == DataPart.CH || q.Dpart == DataPart.DCH ? (q.Dpart == DataPart.DCH ? "Dis" : "") + "Charge" : "";

            return multiText + chargeText + cycleText + taskText;
        }
    }
}
