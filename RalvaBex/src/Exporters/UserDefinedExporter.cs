using static CyvaLix.Database;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the columns the user ticked, in the ticked order, of each selected measurement.
    /// </summary>
    public class UserDefinedExporter : BaseExporter
    {
        public UserDefinedExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        public void ExportUserData(BaseExportInfo exportInfo, Column[] columns)
        {
            WriteColumns(exportInfo, exportInfo.SelectedDBs, columns);
        }
    }
}
