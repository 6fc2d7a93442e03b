using System;
using System.Linq;
using static CyvaLix.Database;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using NLog;

namespace RalvaBex.QueryProcessors
{
    class EISFitParProcessor : BaseQueryProcessor
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public EISFitParProcessor(ProcessHandler ProcessHandler) : base(ProcessHandler)
        {
        }

        internal override void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            base.DoProcessQuery(db, q, selection);
            try
            {
                var (data, dataLUT) = ProcessHandler.MQPHandler.DataStorageHandler.GetData(db.File, db.MeasurementID);
                if (data == null || dataLUT == null) return;
                // Only the selected fit parameters are plotted, for every analysis.
                var parSelected = selection.parSelection.ToList<int>();
                var plotIndex = 1;

                var allFitData = data.GetAllFitParData();

                if (allFitData != null)
                {
                    foreach (var analysis in allFitData)
                    {
                        var analysisID = analysis.Key;
                        foreach (var fitgroup in analysis.Value)
                        {
                            if (!parSelected.Contains(fitgroup.Key)) continue;
                            // The fit number restarts at 1 for each fit group and counts the plots
                            // within it.
                            int fitGroupID = 1;

                            var parData = fitgroup.Value;
                            if (parData.SplitPoints.Count > 0)
                            {
                                foreach (var plot in parData.SplitPoints)
                                {
                                    // Every plot gets the next plotIndex across all analyses and
                                    // groups, so indices are unique per database.
                                    ProcessHandler.PlotWindowHandler.SetDataSet(q, db.Number, plotIndex, plot.Value.splitPoints, FitParTitle(parData.Par, selection, db, analysisID, fitGroupID++), new PlotMetaData(), parData.Par, parData.Unit, q.Y.ToString(), q.Z.ToString());
                                    plotIndex++;
                                }
                            }
                        }
                    }
                }

                // Nothing drawn marks plot 1 empty, clearing any earlier content.
                if (plotIndex == 1)
                {
                    ProcessHandler.PlotWindowHandler.SetEmpty(q, db.Number, 1);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in EISFitPar plotting");
            }
        }

        private string FitParTitle(string par, QuerySelection selection, SelectedDatabase db, int analysisID, int fitID)
        {
            var newTitle = $"Analysis {analysisID} Parameter {par} Fit {fitID}";
            if (selection.MultiSelect) newTitle = $"#{db.Number} {newTitle}";
            return newTitle;
        }
    }
}
