/*
 * Builds capacity curves for data types flagged as multi-database. It loads the stored records and
 * lookup table for one selected database and groups the chosen record ids by charge cycle into
 * parallel charge and discharge lists. It then rescales each curve's x values by a mass or volume
 * factor and passes the results to the plot window handler. A copy of the query carries the weight
 * or volume capacity column so the axis matches the scaling, while the original query is still
 * used to fetch data. A combined projection or multi-selection gives one shared plot; otherwise
 * each cycle gets its own plot, and exceptions are logged.
 */
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.DataHandlers;
using RalvaBex.QueryProcessors;
using CyvaLix;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using static RalvaBex.Graph.GraphPanel;
using static CyvaLix.Database;

namespace RalvaBex.QueryHandling.QueryProcessors
{
    internal class CapacityProcessor : BaseQueryProcessor
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public CapacityProcessor(ProcessHandler ProcessHandler)
            : base(ProcessHandler)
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

        internal override void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.DoProcessQuery(db, q, selection);

            // Nothing is plotted when the query's data type is not multi-database, or when no
            // storage or lookup table exists for this database's file and measurement.
            if (!Configs.DataTypeConfigs.DataTypeInfoManager.GetIsMultiDB(q.DataType))
                return;

            try
            {
                (DataStorage dataStorage, DataLUT dataLUT) = ProcessHandler.MQPHandler.DataStorageHandler.GetData(db.File, db.MeasurementID);
                if (dataStorage == null || dataLUT == null)
                    return;
                List<int> idsToPlot = dataStorage.GetDataSelection(dataLUT, selection, q, db, (q.X == Database.Column.UserCycle));

                // In multi-selection the database number prefixes every legend, e.g. database 2
                // gives "#2 Cycle 5", so curves from several databases can be told apart.
                string multiText = selection.MultiSelect ? $"#{db.Number} " : "";

                HashSet<int> usedCycles = new HashSet<int>();

                // The prefix is "Charge" for the charge part, "DisCharge" for discharge and empty
                // for any other part, so a discharge query labels cycle 4 as "DisChargeCycle 4".
                string dischargeText = q.Dpart == Database.DataPart.CH || q.Dpart == Database.DataPart.DCH ? (q.Dpart == Database.DataPart.DCH ? "Dis" : "") + "Charge" : "";

                // prevCycle starts at 0, so the first id with a nonzero charge cycle opens the
                // first pair of entries.
                int prevCycle = 0;

                bool foundOne = false; //check if there was some data plotted

                bool combinedMode = q.DropdownProjection == DropdownProjection.combined || q.DropdownProjection == DropdownProjection.combineddual;

                // Mass alone selects the weight column and divides by mass. Mass and volume
                // together select the volume column and divide by mass/volume. Volume alone
                // divides by volume. With neither, factor stays 0 and becomes 1 below, so x is
                // only shifted and converted.
                double factor = 0;
                Query Q = new Query(q);
                if (ProcessHandler.MQPHandler.DataStorageHandler.MassEnabled(q.View))
                {
                    Q.X = Column.CapacityWeight;
                    factor = ProcessHandler.PlotWindowHandler.GetMass(q.View);
                    if (ProcessHandler.MQPHandler.DataStorageHandler.VolEnabled(q.View))
                    {
                        Q.X = Column.CapacityVolume;
                        factor = ProcessHandler.PlotWindowHandler.GetMass(q.View) / ProcessHandler.PlotWindowHandler.GetVol(q.View);
                    }
                }
                else if (ProcessHandler.MQPHandler.DataStorageHandler.VolEnabled(q.View))
                {
                    Q.X = Column.CapacityVolume;
                    factor = ProcessHandler.PlotWindowHandler.GetVol(q.View);
                }

                // A zero factor and positive infinity (e.g. a nonzero mass divided by a zero
                // volume) both fall back to 1, so the division below neither divides by zero nor
                // turns every value into 0.
                if (factor == 0 || factor == double.PositiveInfinity)
                    factor = 1;

                // split and splitD grow in step, one entry each per cycle change, so index i names
                // the same cycle in both; the separate-plot branch relies on this to pair them.
                List<(SplitPointsContainer splitpoints, string legend, PlotMetaData metadata)> split = new List<(SplitPointsContainer, string, PlotMetaData)>();
                List<(SplitPointsContainer splitpoints, string legend, PlotMetaData metadata)> splitD = new List<(SplitPointsContainer, string, PlotMetaData)>();

                foreach (int id in idsToPlot)
                {
                    int cycle = dataLUT.ReverseLookup[id].ChargeCycle;

                    // Maps the charge cycle onto the repeating task pattern. With 3 cycles per
                    // pattern, cycle 5 gives ((5 - 1) % 3) + 1 = 2. A pattern length of 0 gives
                    // task 0.
                    int task = selection.taskDistribution.Cycles == 0 ? 0 : ((cycle - 1) % selection.taskDistribution.Cycles) + 1;
                    int level = dataLUT.ReverseLookup[id].Level;

                    // Ids of one cycle share an entry only if they arrive consecutively. Points
                    // always go to the last entry, so a cycle that reappears later gets a second
                    // pair of entries.
                    if (prevCycle != cycle)
                    {
                        prevCycle = cycle;

                        split.Add((new SplitPointsContainer(), $"{multiText}{dischargeText}Cycle {cycle}", new PlotMetaData()));
                        splitD.Add((new SplitPointsContainer(), $"{multiText}{dischargeText}Cycle {cycle}", new PlotMetaData()));
                    }

                    // Charge points are taken for every part except discharge, and only when this
                    // record's level is a charge task of the cycle's task. Only charge entries
                    // update their metadata.
                    if (q.Dpart != Database.DataPart.DCH)
                    {
                        if (selection.taskDistribution.ChargeTasksPerCycle.ContainsKey(task) && selection.taskDistribution.ChargeTasksPerCycle[task].Contains(level))
                        {
                            foundOne = true;
                            SplitPoints spRaw = dataStorage.GetData(q, db, id, reduced: dataLUT.GetReduced(q, id));

                            split[split.Count - 1].splitpoints.AddRange(spRaw);
                            UpdatePlotMetaData(split[split.Count - 1].metadata, dataLUT, id);
                            // usedCycles keeps only cycles that contributed at least one point;
                            // its min and max form the cycle range in the label for the All part.
                            if (spRaw.x.Count > 0)
                                usedCycles.Add(cycle);
                        }
                    }
                    // Discharge points follow the same rule with the discharge task lists, for
                    // every part except charge.
                    if (q.Dpart != Database.DataPart.CH)
                    {
                        if (selection.taskDistribution.DisChargeTasksPerCycle.ContainsKey(task) && selection.taskDistribution.DisChargeTasksPerCycle[task].Contains(level))
                        {
                            foundOne = true;
                            SplitPoints spRaw = dataStorage.GetData(q, db, id, reduced: dataLUT.GetReduced(q, id));

                            splitD[splitD.Count - 1].splitpoints.AddRange(spRaw);
                            if (spRaw.x.Count > 0)
                                usedCycles.Add(cycle);
                        }
                    }
                }

                // Each charge curve is shifted so its smallest x becomes 0, then divided by the
                // factor and by 3600; e.g. x from 3600 to 10800 with factor 1 becomes 0 to 2.
                for (int i = 0; i < split.Count; i++)
                {
                    if (split[i].splitpoints.Count() > 0)
                    {
                        double min = split[i].splitpoints.splitPoints.x.Min();

                        split[i].splitpoints.splitPoints.x = split[i].splitpoints.splitPoints.x.Select(x => (x - min) / factor / 3600).ToList();
                    }
                }

                // Discharge curves are measured down from their largest x and negated: with max
                // 7200 and factor 1, x = 7200 maps to 0 and x = 0 maps to 2.
                for (int i = 0; i < splitD.Count; i++)
                {
                    if (splitD[i].splitpoints.Count() > 0)
                    {
                        double max = splitD[i].splitpoints.splitPoints.x.Max();

                        splitD[i].splitpoints.splitPoints.x = splitD[i].splitpoints.splitPoints.x.Select(x => (x - max) / factor / 3600 * -1).ToList();
                    }
                }


                int plotCounter = 1;

                // When no record matched a charge or discharge task, the plot is marked empty
                // instead of drawn.
                if (!foundOne)
                    ProcessHandler.PlotWindowHandler.SetEmpty(q, db.Number, 1, "");
                else if (combinedMode || selection.MultiSelect)
                {
                    // myMS means several databases share plot 1. Database 1 starts that plot with
                    // newPlot set, and the others add to it. Otherwise each database draws a fresh
                    // plot under its own number.
                    bool myMS = selection.MultiSelect && (q.DropdownProjection == DropdownProjection.combined || q.DropdownProjection == DropdownProjection.combineddual);
                    int plot = myMS ? 1 : db.Number;
                    bool newPlot = (myMS && db.Number == 1) || (!myMS);

                    string nr = "";
                    // The label shows the real contributing cycle range for All, the user's cycle
                    // and task selections for Level, and only the cycle selection otherwise.
                    if (q.Dpart == Database.DataPart.All)
                        nr = $"{multiText} Cycles [{usedCycles.Min()} - {usedCycles.Max()}]";
                    else if (q.Dpart == Database.DataPart.Level)
                        nr = $"{multiText} Cycles [{q.CycleSelection}] Tasks [{q.TaskSelection}]";
                    else
                        nr = $"{multiText} Cycles [{q.CycleSelection}]";

                    PlotMetaData meta = new PlotMetaData();

                    List<SplitPoints> combined = new List<SplitPoints>();
                    List<SplitPoints> combinedLegend = new List<SplitPoints>();

                    // Charge curves come before discharge curves in the combined array.
                    if (q.Dpart != Database.DataPart.DCH)
                    {
                        foreach ((SplitPointsContainer splitpoints, string legend, PlotMetaData metadata) in split)
                        {
                            if (splitpoints.Count() > 0)
                            {
                                combined.Add(splitpoints.splitPoints);
                            }
                        }
                        // Legends are added only for non-empty cycles, matching the curves that
                        // go into the combined list.
                        foreach ((SplitPointsContainer splitpoints, string legend, PlotMetaData metadata) in split)
                        {
                            // Metadata is merged from every cycle entry, including empty ones.
                            meta.UpdateMetaData(metadata, false);
                            if (splitpoints.Count() > 0)
                                meta.legends.Add(legend);
                        }

                    }

                    if (q.Dpart != Database.DataPart.CH)
                    {
                        foreach ((SplitPointsContainer splitpoints, string legend, PlotMetaData metadata) in splitD)
                        {
                            if (splitpoints.Count() > 0)
                            {
                                combined.Add(splitpoints.splitPoints);
                            }
                        }
                        foreach ((SplitPointsContainer splitpoints, string legend, PlotMetaData metadata) in splitD)
                        {
                            meta.UpdateMetaData(metadata, false);
                            if (splitpoints.Count() > 0)
                                meta.legends.Add(legend);
                        }

                    }

                    // One call hands all curves to the plot, with axis titles suffixed by the
                    // serial number.
                    ProcessHandler.PlotWindowHandler.SetMultiDataSet(Q, plot, plotCounter++, combined.ToArray(), nr, meta, newPlot, $"{Q.Y} ({db.SerialNumber})", $"{Q.Z} ({db.SerialNumber})");

                }
                else
                {
                    // Separate mode draws one plot per cycle index, and plotCounter numbers them
                    // from 1 within this database.
                    for (int i = 0; i < split.Count; i++)
                    {
                        if (selection.MultiSelect && plotCounter == 1)
                            GetSimpleText(q, db, selection);

                        // Charge-only and discharge-only queries plot just their list. For other
                        // parts, a cycle with one empty side plots the other side. A cycle with
                        // both sides draws them together, using the charge entry's legend and
                        // metadata.
                        if (q.Dpart == Database.DataPart.CH)
                            ProcessHandler.PlotWindowHandler.SetDataSet(Q, db.Number, plotCounter++, split[i].splitpoints.splitPoints, split[i].legend ?? "", split[i].metadata, "", "", "Charge (y)", "Charge (z)");
                        else if (q.Dpart == Database.DataPart.DCH)
                            ProcessHandler.PlotWindowHandler.SetDataSet(Q, db.Number, plotCounter++, splitD[i].splitpoints.splitPoints, splitD[i].legend ?? "", splitD[i].metadata, "", "", "Discharge (y)", "Discharge(z)");
                        else if (split[i].splitpoints.Count() == 0)
                            ProcessHandler.PlotWindowHandler.SetDataSet(Q, db.Number, plotCounter++, splitD[i].splitpoints.splitPoints, splitD[i].legend ?? "", splitD[i].metadata, "", "", $"{Q.Y}", $"{Q.Z}");
                        else if (splitD[i].splitpoints.Count() == 0)
                            ProcessHandler.PlotWindowHandler.SetDataSet(Q, db.Number, plotCounter++, split[i].splitpoints.splitPoints, split[i].legend ?? "", split[i].metadata, "", "", $"{Q.Y}", $"{Q.Z}");
                        else
                            ProcessHandler.PlotWindowHandler.SetMultiDataSet(Q, db.Number, plotCounter++, new SplitPoints[] { split[i].splitpoints.splitPoints, splitD[i].splitpoints.splitPoints }, split[i].legend ?? "", split[i].metadata, true, $"{Q.Y} ({db.SerialNumber})", $"{Q.Z} ({db.SerialNumber})");
                    }
                }
            }
            catch (Exception e)
            {
                // Failures in loading, grouping or plotting are logged and not rethrown.
                logger.Error(e, $"Exception in DoProcessQuery");
            }
        }
    }
}
