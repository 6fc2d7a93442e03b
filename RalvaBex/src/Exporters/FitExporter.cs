using static CyvaLix.Database;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using System.Collections.Generic;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the modeled fit result (frequency, Z', Z'' of the fitted model) of every fit of
    /// the selected measurements to one file, one block per fit.
    /// </summary>
    public class FitExporter : BaseExporter
    {
        public FitExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        public void ExportData(BaseExportInfo exportInfo, List<SelectedDatabase> databases)
        {
            ExportMode mode = ExportMode.emOverride;
            ForEachDatabase(databases, (db, hash) =>
            {
                foreach (int id in AnalysisIds(hash, db.MeasurementID))
                {
                    // With DataPart.Level the data layer takes dSelect as the analysis id.
                    ExportDataXYZ(hash, db.MeasurementID, Column.Fdn3, Column.Fdn1, Column.Fdn2, DataPart.Level, id, 0,
                        exportInfo.FileName, exportInfo.ShowHeaders, Delimiter(exportInfo), exportInfo.Precision, mode);
                    mode = ExportMode.emAppend;
                }
            });
        }
    }
}
