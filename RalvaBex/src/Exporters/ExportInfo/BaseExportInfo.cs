/*
 * Holds the settings for one export: its type and mode, the target file name, which split and
 * separate options are enabled, the selected databases, formatting choices such as headers,
 * delimiter, precision and format string, and the columns and query to export.
 */
using System.Collections.Generic;
using static CyvaLix.Database;

namespace RalvaBex.Exporters.ExportInfo
{
    public class BaseExportInfo
    {
        #region Variables

        public ExportType ExportType;
        public string FileName { get; set; }
        public Dictionary<ExportSplitTypes, bool> SplitOptions;
        public Dictionary<ExportSeparateTypes, bool> SeparateOptions;
        /// <summary>
        /// List of databases that export should be enabled on and their associated options
        /// </summary>
        public List<SelectedDatabase> SelectedDBs { get; set; }
        public bool ShowHeaders { get; set; }
        public string Delimiter { get; set; }
        public int Precision { get; set; }
        public string FormattingString;
        public int View;
        public ExportMode ExportMode { get; set; }
        public Column[] Columns { get; set; }
        public Query Query { get; set; }
        #endregion Variables
    }
}
