using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the data of a view as it is plotted (PlotWindowHandler.GetViewData): one block per
    /// plot, named by its title.
    /// </summary>
    public class ExactInViewExporter : BaseExporter
    {
        public ExactInViewExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        /// <summary>
        /// Z is written only when the plot has a Z value for every point.
        /// </summary>
        public void ExportData(BaseExportInfo exportInfo, List<PlotGraph.GraphData> viewData)
        {
            Write(exportInfo, exportInfo.FileName, viewData.Select(d =>
            {
                bool z = d.Z.Length == d.X.Length;
                return new Block
                {
                    Name = d.Title ?? "",
                    Header = z ? new[] { d.XTitle, d.YTitle, d.ZTitle } : new[] { d.XTitle, d.YTitle },
                    Rows = d.X.Select((x, i) => z ? new[] { x, d.Y[i], d.Z[i] } : new[] { x, d.Y[i] }).ToList()
                };
            }).ToList());
        }
    }
}
