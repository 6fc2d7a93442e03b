/*
 * Plots impedance data for the selected scans of one measurement. DoProcessQuery fetches the data
 * and its dataLUT, then fills a list of (points, plot id, title, metadata) entries.
 * GetCycleBasedSelection fills it when the task distribution has an impedance breakdown; otherwise
 * GetPotentialScanSelection fills it from the scans listed in the dataLUT. The entries are then
 * merged into one multi-dataset or sent one by one, with SetEmpty when none were found. Harmonics
 * queries also switch the view's projection afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using static CyvaLix.Database;
using NLog;
using RalvaBex.Configs;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using static RalvaBex.Graph.GraphPanel;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.DataHandlers;
using RalvaBex.QueryHandling.QueryProcessors;

namespace RalvaBex.QueryProcessors
{
    class OscQueryProcessor : BaseQueryProcessor
    {        
        public OscQueryProcessor(ProcessHandler ProcessHandler) : base(ProcessHandler)
        {
        }

        /// <summary>
        /// This processor has no multi-DB check and no exception handling, so errors from the data
        /// calls reach the caller.
        /// </summary>
        internal override void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.DoProcessQuery(db, q, selection);
            var dataStorage = ProcessHandler.MQPHandler.DataStorageHandler.GetData(db.File, db.MeasurementID);
            // Missing data ends the query without a SetEmpty call.
            if (dataStorage.data == null || dataStorage.dataLUT == null) return;

            // Harmonics mode makes both selectors read harmonics data instead of osc data, and it
            // forces the projection at the end.
            var harmonics = q.X == Column.HarmonicsFrequency;

            var plotData = new List<(SplitPointsContainer data, int plotID, string title, PlotMetaData metaData)>();

            if (selection.taskDistribution.ImpedanceBreakdown.Count > 0)
            {
                GetCycleBasedSelection(selection, dataStorage, harmonics, plotData);
            }
            else
            {
                GetPotentialScanSelection(selection, dataStorage, harmonics, plotData);
            }

            if (plotData.Count > 0)
            {
                // When merged, only the entries' point sets are used; their own plot ids, titles
                // and metadata objects give way to slot 1 or the database number, an OscSelection
                // title and combined metadata.
                if (q.DropdownProjection == DropdownProjection.combined || q.DropdownProjection == DropdownProjection.combineddual || selection.MultiSelect)
                {
                    var multiSelect = selection.MultiSelect && (q.DropdownProjection == DropdownProjection.combined || q.DropdownProjection == DropdownProjection.combineddual);
                    var combinedMetaData = new PlotMetaData();
                    foreach (var item in plotData)
                        combinedMetaData.UpdateMetaData(item.metaData, false);

                    ProcessHandler.PlotWindowHandler.SetMultiDataSet(
                        q,
                        multiSelect ? 1 : db.Number,
                        1,
                        plotData.Select(x => x.data.splitPoints).ToArray(),
                        $"Impedances [{q.OscSelection}]", combinedMetaData,
                        multiSelect && db.Number == 1 || !multiSelect,
                        q.Y + " (" + db.SerialNumber + ")",
                        q.Z + " (" + db.SerialNumber + ")"
                        );
                }
                else
                {
                    // Each entry is sent under its own plot id and title.
                    foreach (var set in plotData)
                    {
                        ProcessHandler.PlotWindowHandler.SetDataSet(q, db.Number, set.plotID, set.data.splitPoints, set.title, set.metaData, "", "", q.Y.ToString(), q.Z.ToString());
                    }
                }
            }
            else
            {
                ProcessHandler.PlotWindowHandler.SetEmpty(q, db.Number, 1);
            }

            // The projection is set even when no data was found and the view was cleared.
            if (harmonics) // force change
            {
                ProcessHandler.PlotWindowHandler.SetProjection(q.View, PlotTypeStyleTypes.Harmonics);
            }
        }

        /// <summary>
        /// Walks the dataLUT scans in order, keeps those in the osc selection and skips series with
        /// no x values. Plot ids count from 1 across all scans. For example, scan 3 at 1234.5678 Hz
        /// is titled "Impedance 3 1234.568Hz", and because of the #.### format a frequency of 0.5
        /// prints as ".5".
        /// </summary>
        private void GetPotentialScanSelection(QuerySelection selection, (DataStorage data, DataLUT dataLUT) ds, bool harmonics, List<(SplitPointsContainer data, int plotID, string title, PlotMetaData metaData)> plottingData)
        {
            var plotID = 1;

            foreach (var oscKVP in ds.dataLUT.Scans)
            {
                if (selection.oscSelection.Contains(oscKVP.Key))
                {
                    var oscspData = harmonics ? ds.data.GetHarmonicsData(oscKVP.Key) : ds.data.GetOscData(oscKVP.Key);
                    if (oscspData == null || oscspData.Count == 0) continue;

                    foreach (var osckvp in oscspData)
                    {
                        if (osckvp.Value.splitPoints.x.Count > 0)
                        {
                            plottingData.Add((osckvp.Value, plotID++, $"Impedance {oscKVP.Key} {ds.data.GetPointFrequency(osckvp.Key):#.###}Hz", new PlotMetaData()));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Walks the ImpedanceDistribution keys instead of the scans. Unlike the scan-based path,
        /// it also adds series that have no points.
        /// </summary>
        private void GetCycleBasedSelection(QuerySelection selection, (DataStorage data, DataLUT dataLUT) ds, bool harmonics, List<(SplitPointsContainer data, int plotID, string title, PlotMetaData metaData)> plottingData)
        {
            var plotID = 1;

            foreach (var impedance in selection.taskDistribution.ImpedanceDistribution)
            {
                if (selection.oscSelection.Contains(impedance.Key))
                {
                    var oscspData = harmonics ? ds.data.GetHarmonicsData(impedance.Key) : ds.data.GetOscData(impedance.Key);
                    if (oscspData == null || oscspData.Count == 0) continue;

                    foreach (var osckvp in oscspData)
                    {
                        plottingData.Add((osckvp.Value, plotID++, $"Impedance {impedance.Key} {ds.data.GetPointFrequency(osckvp.Key):#.###}Hz", new PlotMetaData()));
                    }
                }
            }
        }
    }
}
