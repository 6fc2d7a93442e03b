using static CyvaLix.Database;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// Exports the selected measurements with the view query's columns and data part. Each
    /// measurement is read once with its cycle indices; the split options cut the points into
    /// files (one per measurement and part), the separate options into blocks of a file.
    /// </summary>
    public class DataExporter : BaseExporter
    {
        public DataExporter(ProcessHandler processHandler) : base(processHandler)
        {
        }

        public void ExportData(BaseExportInfo exportInfo, List<SelectedDatabase> databases)
        {
            Query query = exportInfo.Query;
            Column[] columns = exportInfo.Columns;
            List<string> split = exportInfo.SplitOptions.Where(o => o.Value).Select(o => o.Key.ToString()).ToList();
            List<string> separate = exportInfo.SeparateOptions.Where(o => o.Value).Select(o => o.Key.ToString()).ToList();
            var files = new Dictionary<string, List<Block>>();

            ForEachDatabase(databases, (db, hash) =>
            {
                // An export query never reads the reduced point set.
                if (!GetDataXYZC(hash, db.MeasurementID, 0, columns[0], columns[1], columns[2], query.Dpart, query.Dselect, query.Dcycle,
                    out GarteniaPoint[] points, out CycleIndices[] indices, out int count, out _, !query.OutputQuery))
                {
                    logger.Error("Export: could not read {0}", db.File);
                    return;
                }
                string[] header = Header(columns, hash, db.MeasurementID);
                string name = databases.Count > 1 ? MeasurementName(db) : "";
                for (int i = 0; i < count; i++)
                {
                    string file = split.Count > 0 ? PartFile(exportInfo.FileName, MeasurementName(db), PartName(split, indices[i])) : exportInfo.FileName;
                    string blockName = string.Join(" ", new[] { name, PartName(separate, indices[i]) }.Where(n => n.Length > 0));
                    if (!files.ContainsKey(file))
                    {
                        files.Add(file, new List<Block>());
                    }
                    Block block = files[file].Find(b => b.Name == blockName);
                    if (block == null)
                    {
                        block = new Block { Name = blockName, Header = header };
                        files[file].Add(block);
                    }
                    block.Rows.Add(new[] { points[i].X, points[i].Y, points[i].Z });
                }
            });

            foreach (var file in files)
            {
                Write(exportInfo, file.Key, file.Value);
            }
        }

        /// <summary>
        /// "Cycle2_Task1" for the types Cycle and Task of a point: Cycle is its user cycle, Task
        /// its level, Channel its WE channel and ScanCycle its part's cycle.
        /// </summary>
        private static string PartName(List<string> types, CycleIndices index)
        {
            return string.Join("_", types.Select(t => t + (t == "Cycle" ? index.ChargeCycle : t == "Task" ? index.Level : t == "Channel" ? index.WexChannel : index.Cycle)));
        }
    }
}
