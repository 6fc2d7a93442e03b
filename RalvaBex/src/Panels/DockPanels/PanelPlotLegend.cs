/*
 * Lists, for every view, each graph with data together with its axis titles and point count, then
 * each line held by ToolHandler.lineInfoManager. A timer runs only while the panel is visible and
 * rebuilds the grid once a second, but only when the rows have changed.
 */
using RalvaBex.Handlers;
using RalvaBex.Properties;
using RalvaBex.ToolHandling;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex.Panels.DockPanels
{
    /// <summary>
    /// Dock panel listing what the views plot: one row per graph (its title and axes and number of
    /// points) and one per line the line info manager holds. Refreshed once a second while shown.
    /// </summary>
    public class PanelPlotLegend : DockContent
    {
        internal readonly PlotLegendDoubleBufferedDataGridView Grid = new PlotLegendDoubleBufferedDataGridView { Dock = DockStyle.Fill };
        private readonly Timer RefreshTimer = new Timer { Interval = 1000 };
        private readonly ProcessHandler ProcessHandler;
        private string shown = "";

        public PanelPlotLegend(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            Text = "Plot Legend";
            HideOnClose = true;
            Grid.Columns.Add("View", "View");
            Grid.Columns.Add("Line", "Line");
            Grid.Columns.Add("Axes", "Axes");
            Grid.Columns.Add("Points", "Points");
            Controls.Add(Grid);
            RefreshTimer.Tick += (s, e) => RefreshLegend();
            // Hiding the panel stops the timer, so no polling happens while it is hidden.
            VisibleChanged += (s, e) => RefreshTimer.Enabled = Visible;
        }

        public void RefreshLegend()
        {
            // Graphs with no X data are skipped. The Z title is added only for a graph with a Z
            // axis, and a line without point ids counts 0 points.
            var rows = Enumerable.Range(1, Settings.Default.NrOfViews)
                .SelectMany(view => ProcessHandler.PlotWindowHandler.GetViewData(view)
                    .Where(d => d.X != null && d.X.Length > 0)
                    .Select(d => new object[] { view, d.Title, d.XTitle + " / " + d.YTitle + (d.ZGraph ? " / " + d.ZTitle : ""), d.X.Length }))
                .Concat(ToolHandler.lineInfoManager.LineInfos.ToList()
                    .Select(l => new object[] { l.View, $"#{l.DataSet} line {l.LineNo} {l.selectedDatabase?.Title}", "", l.pointids?.Length ?? 0 }))
                .ToList();
            // All cell values are joined into one string. When it equals the string already shown,
            // the grid is not cleared, which keeps its scroll position and selection.
            var key = string.Join("|", rows.Select(r => string.Join(";", r)));
            if (key == shown) return;
            shown = key;
            Grid.Rows.Clear();
            foreach (var row in rows) Grid.Rows.Add(row);
        }
    }
}
