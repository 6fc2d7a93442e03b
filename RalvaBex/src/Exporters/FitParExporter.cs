using static CyvaLix.Database;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using System.Collections.Generic;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the fitted parameters (name, fixed, value, error, min, max, unit) of every fit of
    /// the selected measurements, one file per fit: "data.csv" gives "data_cv_Fit1.csv".
    /// </summary>
    public class FitParExporter : BaseExporter
    {
        public FitParExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        public void ExportData(BaseExportInfo exportInfo, List<SelectedDatabase> databases)
        {
            ForEachDatabase(databases, (db, hash) =>
            {
                foreach (int id in AnalysisIds(hash, db.MeasurementID))
                {
                    OutputFitData(db.File, id, PartFile(exportInfo.FileName, MeasurementName(db), "Fit" + id), exportInfo.ShowHeaders, Delimiter(exportInfo), exportInfo.Precision);
                }
            });
        }
    }
}
