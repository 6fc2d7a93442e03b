/*
 * A one-column table layout that hosts one or two PlotGraph controls keyed 0 and 1 and stacks them
 * in rows. The dual projections (separatedual and combineddual) use two 50% rows, with graph 0 and
 * graph 1 fed the same data but opposite boolean flags. Every other projection removes graph 1 and
 * gives graph 0 the whole height. IviumPoint arrays are first split into column lists, and the
 * SplitPoints overloads then do the layout and plotting. Most other public methods forward the
 * call to every hosted graph, so they do nothing until a plot call has created one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Button = System.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;
using Panel = System.Windows.Forms.Panel;
using TextBox = System.Windows.Forms.TextBox;
using RalvaBex.ToolHandling;
using System.Diagnostics;
using CyvaLix;
using static CyvaLix.Database;
using RalvaBex.DropDownHandler;
using System.Threading.Tasks;

namespace RalvaBex.Graph
{
    public class GraphPanel : DoubleBufferedTableLayoutPanel
    {
        /// <summary>
        /// Column-wise copy of a point series: the three lists have equal length, and index i
        /// across x, y and z is one point.
        /// </summary>
        public struct SplitPoints
        {
            public List<double> x;
            public List<double> y;
            public List<double> z;
        }
        /// <summary>
        /// Key 0 is the top or only graph, and key 1 exists only in dual layout. Membership here is
        /// kept in step with Controls, so every add or remove touches both.
        /// </summary>
        private readonly Dictionary<int, PlotGraph> graphs = new Dictionary<int, PlotGraph>();
        public GraphPanel()
        {
            // Starts as one row at 100%; a second row is added only when a dual projection needs
            // it.
            base.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            base.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.AutoSize = true;
            this.Dock = DockStyle.Fill;
            this.Margin = new Padding(0);
        }
        public void ClearPlot()
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.ClearPlot();
        }
        /// <summary>
        /// An id of -1 targets every hosted graph; an id that is not hosted is silently ignored.
        /// </summary>
        public void StopMouseOver(bool change, int id = -1)
        {
            if (id == -1)
                foreach (PlotGraph graph in graphs.Values)
                    graph.StopMouseover = change;
            else if (graphs.ContainsKey(id))
                graphs[id].StopMouseover = change;
        }
        internal void SetProjection(PlotTypeStyleTypes projection)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.SetProjection(projection);
        }

        internal void HandleTitle(DropdownProjection projection, int graphCount)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.HandleTitles(projection, graphCount);
        }

        /// <summary>
        /// Forces single layout: if graph 1 exists it is removed and the rows collapse to one 100%
        /// row, then graph 0 is created if needed and asked to draw an empty plot with the title.
        /// </summary>
        public void PlotEmpty(string title)
        {
            if (graphs.ContainsKey(1))
            {
                this.RowCount = 1;
                Controls.Remove(graphs[1]);
                this.graphs.Remove(1);
                this.RowStyles.Clear();
                this.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            }
            if (!graphs.ContainsKey(0))
            {
                // Row 0's style exists here either from the constructor or from the reset just
                // above.
                this.RowStyles[0].Height = 100;

                this.graphs.Add(0, new PlotGraph());
                Controls.Add(this.graphs[0]);
            }
            this.graphs[0].PlotEmpty(title);
        }
        public void SetBaseImpedanceData(GraphPanel.SplitPoints points, int impedanceNumber)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.SetBaseImpedanceData(points, impedanceNumber);
        }
        public void SetMultiBaseImpedanceData(List<GraphPanel.SplitPoints> points, List<int> impedanceNumbers)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.SetMultiBaseImpedanceData(points, impedanceNumbers);
        }

        /// <summary>
        /// Copies X, Y and Z into lists preallocated to the input length and logs the elapsed time.
        /// For example, 3 points give three lists of 3 values each.
        /// </summary>
        private SplitPoints PrepData(IviumPoint[] points)
        {
            Stopwatch stop = new Stopwatch();
            stop.Restart();
            ToolHandler.Log("Start data prep");

            var pointSplit = new SplitPoints
            {
                x = new List<double>(points.Length),
                y = new List<double>(points.Length),
                z = new List<double>(points.Length)
            };

            for (int j = 0; j < points.Length; j++)
            {
                pointSplit.x.Add(points[j].X);
                pointSplit.y.Add(points[j].Y);
                pointSplit.z.Add(points[j].Z);
            }
            stop.Stop();
            ToolHandler.Log(string.Format("Data prep {0} ms", stop.ElapsedMilliseconds));
            return pointSplit;
        }

        /// <summary>
        /// Convenience overload: converts the raw points, then leaves both legends empty.
        /// </summary>
        public void PlotPoints(Query q, IviumPoint[] points, string title, int plots, PlotMetaData metaData, string yOverrideLabel = "",string yOverrideUnit = "")
        {
            PlotPoints(q, PrepData(points), title, plots, metaData, yOverrideLabel, yOverrideUnit);
        }

        public void PlotPoints(Query q, GraphPanel.SplitPoints points, string title, int plots, PlotMetaData metaData, string yOverrideLabel = "",string yOverrideUnit = "", string legendY = "", string legendZ ="")
        {
            if (q == null)
            {
                throw new ArgumentNullException(nameof(q));
            }

            // In the dual branch both graphs are created if absent, and both plot the same points.
            if (q.DropdownProjection == DropdownProjection.separatedual || q.DropdownProjection == DropdownProjection.combineddual)
            {
                // The row count is raised only once, and the style list is padded to two entries
                // so indexing RowStyles[1] below is valid.
                if (this.RowCount < 2)
                {
                    this.RowCount = 2;
                    while (this.RowStyles.Count < 2)
                        this.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
                }


                if (!graphs.ContainsKey(0))
                {
                    this.graphs.Add(0, new PlotGraph());
                    Controls.Add(this.graphs[0]);
                }
                // The three booleans given to graph 0 (false, true, false) are the exact opposites
                // of those given to graph 1 (true, false, true).
                this.graphs[0].PlotPoints(q, points, title, plots, metaData, false, true, false, yOverrideLabel,yOverrideUnit, legendY, legendZ);
                if (!graphs.ContainsKey(1))
                {
                    this.graphs.Add(1, new PlotGraph());
                    Controls.Add(this.graphs[1]);
                }
                this.graphs[1].PlotPoints(q, points, title, plots, metaData, true, false, true, yOverrideLabel, yOverrideUnit, legendY, legendZ);
                // Both rows are reset to 50% on every call, which also overrides a 100% row left
                // over from single layout.
                this.RowStyles[0] = new RowStyle(SizeType.Percent, 50F);
                if (this.RowStyles.Count == 2)
                    this.RowStyles[1] = new RowStyle(SizeType.Percent, 50F);

            }
            else
            {
                // Leaving dual layout: graph 1 is removed from Controls before the dictionary,
                // because the indexer needs the entry. The rows are then reset to a single 100%
                // row.
                if (graphs.ContainsKey(1))
                {
                    this.RowCount = 1;
                    Controls.Remove(graphs[1]);
                    this.graphs.Remove(1);
                    this.RowStyles.Clear();
                    this.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

                }
                if (!graphs.ContainsKey(0))
                {
                    this.RowStyles[0].Height = 100;

                    this.graphs.Add(0, new PlotGraph());
                    Controls.Add(this.graphs[0]);
                }
                // In single layout the second flag comes from the query's SkipY2 rather than being
                // fixed.
                this.graphs[0].PlotPoints(q, points, title, plots, metaData, true, q.SkipY2, false, yOverrideLabel, yOverrideUnit, legendY, legendZ);
            }
        }

        /// <summary>
        /// Multi-series version of PrepData. Each Parallel.For iteration builds one series and
        /// writes only its own slot ret[i], so no locking is needed and the output order matches
        /// the input order. An empty outer array returns an empty array.
        /// </summary>
        private SplitPoints[] PrepMultiData(IviumPoint[][] points)
        {
            SplitPoints[] ret = new SplitPoints[points.Length];
            Parallel.For(0, points.Length, (i) =>
            {
                Stopwatch stop = new Stopwatch();
                stop.Restart();
                ToolHandler.Log("Start data prep");

                var pointSplit = new SplitPoints
                {
                    x = new List<double>(points[i].Length),
                    y = new List<double>(points[i].Length),
                    z = new List<double>(points[i].Length)
                };

                for (int j = 0; j < points[i].Length; j++)
                {
                    pointSplit.x.Add(points[i][j].X);
                    pointSplit.y.Add(points[i][j].Y);
                    pointSplit.z.Add(points[i][j].Z);
                }
                ret[i] = pointSplit;
                // Logs the time since this iteration's stopwatch started; the stopwatch is never
                // stopped.
                ToolHandler.Log(string.Format("Data prep {0} ms", stop.ElapsedMilliseconds));
            });
            return ret;
        }
        public void PlotMultiPoints(Query q, IviumPoint[][] points, string title, int plots, PlotMetaData metaData)
        {

            var ret = PrepMultiData(points);
            // The legends for the multi-series plot are taken from the query's Y and Z values.
            PlotMultiPoints(q, ret, title, plots, metaData, q.Y.ToString(), q.Z.ToString());
        }
        /// <summary>
        /// Unlike PlotPoints, the dual branch always sets RowCount to 2 and edits the heights of
        /// the existing row styles rather than replacing them. It creates both graphs before either
        /// one plots.
        /// </summary>
        public void PlotMultiPoints(Query q, SplitPoints[] splitPointsArray, string title, int plots, PlotMetaData metaData, string legendY = "", string legendZ = "")
        {
            if (q.DropdownProjection == DropdownProjection.separatedual || q.DropdownProjection == DropdownProjection.combineddual)
            {
                this.RowCount = 2;
                if (this.RowStyles.Count < 2)
                    this.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
                this.RowStyles[0].Height = 50;
                this.RowStyles[1].Height = 50;

                if (!graphs.ContainsKey(0))
                {
                    this.graphs.Add(0, new PlotGraph());
                    Controls.Add(this.graphs[0]);
                }
                if (!graphs.ContainsKey(1))
                {
                    this.graphs.Add(1, new PlotGraph());
                    Controls.Add(this.graphs[1]);
                }
                this.graphs[0].PlotMultiPoints(q, splitPointsArray, title, plots, metaData, false, true, false, legendY, legendZ);
                this.graphs[1].PlotMultiPoints(q, splitPointsArray, title, plots, metaData, true, false, true, legendY, legendZ);
            }
            else
            {
                if (graphs.ContainsKey(1))
                {
                    this.RowCount = 1;
                    Controls.Remove(graphs[1]);
                    this.graphs.Remove(1);
                    this.RowStyles.Clear();
                    this.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

                }
                if (!graphs.ContainsKey(0))
                {
                    this.RowStyles[0].Height = 100;

                    this.graphs.Add(0, new PlotGraph());
                    Controls.Add(this.graphs[0]);
                }
                // Single layout here passes all three flags as false, whereas single-layout
                // PlotPoints passes true and SkipY2.
                this.graphs[0].PlotMultiPoints(q, splitPointsArray, title, plots, metaData, false, false, false, legendY, legendZ);
            }
        }

        public void RefreshLayout(PlotTypeStyleTypes projectionStyle)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.SetProjection(projectionStyle);
        }

        public void SetTitle(string XLabel, string YLabel, string ZLabel, string XUnit, string YUnit, string ZUnit)
        {
            foreach (PlotGraph graph in graphs.Values)
                graph.SetTitles(XLabel, YLabel, ZLabel, XUnit, YUnit, ZUnit);

        }

        public bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Returns one GraphData per hosted graph: none before anything is plotted, and two in dual
        /// layout.
        /// </summary>
        public List<PlotGraph.GraphData> GetData()
        {
            List<PlotGraph.GraphData> graphDatas = new List<PlotGraph.GraphData>();
            foreach (PlotGraph graph in graphs.Values)
                graphDatas.Add(graph.GetData());
            return graphDatas;
        }

        /// <summary>
        /// Concatenates the polynomial results from every hosted graph into one list.
        /// </summary>
        public List<(Database.AnalysisData analysis, int pointCount, int param)> ApplyPolynomial(int order)
        {
            List<(Database.AnalysisData analysis, int pointCount, int param)> ret = new List<(Database.AnalysisData analysis, int pointCount, int param)>();
            foreach (PlotGraph graph in graphs.Values)
                ret.AddRange(graph.ApplyPolynomial(order));
            return ret;
        }
    }
}
