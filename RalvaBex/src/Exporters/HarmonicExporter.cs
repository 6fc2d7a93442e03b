using static CyvaLix.Database;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using System.Collections.Generic;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the harmonics (harmonic, frequency, |E|, |I|) of each selected measurement; the
    /// data layer builds the harmonics table when it is missing.
    /// </summary>
    public class HarmonicExporter : BaseExporter
    {
        public HarmonicExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        public void ExportData(BaseExportInfo exportInfo, List<SelectedDatabase> databases)
        {
            WriteColumns(exportInfo, databases, new[] { Column.HarmonicsHarmonic, Column.HarmonicsFrequency, Column.HarmonicsEabs, Column.HarmonicsIabs });
        }
    }
}
