using static CyvaLix.Database;
using NLog;
using RalvaBex.Configs;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RalvaBex.Exporters
{
    /// <summary>
    /// What the exporters share: the per-measurement loop, the part file names and one writer
    /// for blocks of rows. ExportMode.HORIZONTAL puts the blocks of a file side by side; any
    /// other mode puts them one under the other with a blank line between.
    /// </summary>
    public abstract class BaseExporter
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        protected readonly ProcessHandler ProcessHandler;

        protected BaseExporter(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
        }

        /// <summary>
        /// One table of an export file. Name (may be empty) is put before each header field.
        /// </summary>
        protected class Block
        {
            public string Name;
            public string[] Header;
            public List<double[]> Rows = new List<double[]>();
        }

        /// <summary>
        /// The delimiter text: the special delimiters come by their display name ("Tab", "Space").
        /// </summary>
        protected static string Delimiter(BaseExportInfo exportInfo)
        {
            return SpecialDelimiterConfig.SpecialDelimiterList.Find(d => d.DisplayText == exportInfo.Delimiter).DelimiterText ?? exportInfo.Delimiter;
        }

        /// <summary>
        /// The file for one part: "data.csv" with parts "cv" and "Cycle1" gives "data_cv_Cycle1.csv".
        /// </summary>
        protected static string PartFile(string fileName, params string[] parts)
        {
            string part = string.Join("_", parts.Where(p => p.Length > 0));
            int dot = fileName.LastIndexOf('.');
            if (dot <= fileName.LastIndexOfAny(new[] { '\\', '/' }))
            {
                dot = fileName.Length;
            }
            return part.Length == 0 ? fileName : fileName.Insert(dot, "_" + part);
        }

        /// <summary>
        /// The measurement file name without its folder and ".idf.sqlite".
        /// </summary>
        protected static string MeasurementName(SelectedDatabase db)
        {
            return db.FileWithoutPath.Replace(".idf.sqlite", "");
        }

        /// <summary>
        /// Runs action with a CyvaLix hash of each measurement file that opens.
        /// </summary>
        protected static void ForEachDatabase(List<SelectedDatabase> databases, Action<SelectedDatabase, int> action)
        {
            foreach (SelectedDatabase db in databases)
            {
                int hash = DatabaseHandler.Open(db.File, false);
                if (hash == 0)
                {
                    logger.Error("Export: could not open {0}", db.File);
                    continue;
                }
                action(db, hash);
                DatabaseHandler.Close(hash, false, false);
            }
        }

        /// <summary>
        /// The analysis ids of the fits of one measurement, in the calc database beside it.
        /// </summary>
        protected static IEnumerable<int> AnalysisIds(int hash, int measurementId)
        {
            return GetFitBreakdown(hash, measurementId).idsPerFitID.Values.SelectMany(ids => ids).OrderBy(id => id);
        }

        /// <summary>
        /// Column name and unit as the data layer's own exports write them, e.g. "Potential [V]".
        /// </summary>
        protected static string[] Header(Column[] columns, int hash, int measurementId)
        {
            return columns.Select(c =>
            {
                string unit = GetUnitString(c, hash, measurementId);
                return unit == "" ? c.ToString() : $"{c} [{unit}]";
            }).ToArray();
        }

        /// <summary>
        /// Writes the blocks to file in the layout of exportInfo.ExportMode; values in
        /// exportInfo.FormattingString, a shorter block leaves its fields empty.
        /// </summary>
        protected static void Write(BaseExportInfo exportInfo, string file, List<Block> blocks)
        {
            if (blocks.Count == 0)
            {
                return;
            }
            string delimiter = Delimiter(exportInfo);
            var tables = exportInfo.ExportMode == ExportMode.HORIZONTAL
                ? new List<List<Block>> { blocks }
                : blocks.Select(b => new List<Block> { b }).ToList();

            using (StreamWriter writer = new StreamWriter(file))
            {
                for (int t = 0; t < tables.Count; t++)
                {
                    if (t > 0)
                    {
                        writer.WriteLine();
                    }
                    if (exportInfo.ShowHeaders)
                    {
                        writer.WriteLine(string.Join(delimiter, tables[t].SelectMany(b => b.Header.Select(h => b.Name.Length > 0 ? $"{b.Name} {h}" : h))));
                    }
                    int rows = tables[t].Max(b => b.Rows.Count);
                    for (int i = 0; i < rows; i++)
                    {
                        writer.WriteLine(string.Join(delimiter, tables[t].SelectMany(b => i < b.Rows.Count
                            ? b.Rows[i].Select(v => v.ToString(exportInfo.FormattingString, CultureInfo.InvariantCulture))
                            : b.Header.Select(h => ""))));
                    }
                }
            }
        }

        /// <summary>
        /// Hands the columns of each measurement to the data layer's column export, which appends
        /// one block per measurement to the file. Nothing is written without a column. A
        /// measurement whose export failed is told to the caller (ExportForm shows it) by an
        /// exception once every measurement had its turn.
        /// </summary>
        protected static void WriteColumns(BaseExportInfo exportInfo, List<SelectedDatabase> databases, Column[] columns)
        {
            if (columns.Length == 0)
            {
                return;
            }
            var failed = new List<string>();
            ForEachDatabase(databases, (db, hash) =>
            {
                // ExportColumnsExist builds the derived tables it can and tells whether every
                // table a column needs is there, so a measurement without them leaves no file.
                if (!columns.All(c => ExportColumnsExist(hash, db.MeasurementID, c))
                    || !ExportColumns(hash, db.MeasurementID, columns, exportInfo.FileName, exportInfo.ShowHeaders, Delimiter(exportInfo), exportInfo.Precision))
                {
                    failed.Add(db.File);
                }
            });
            if (failed.Count > 0)
            {
                throw new IOException("Export of columns failed: " + string.Join(", ", failed));
            }
        }
    }
}
