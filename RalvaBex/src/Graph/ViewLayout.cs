/*
 * Builds a view made of a dropdown strip above a grid of graph panels, and keeps that grid in step
 * with query results. Panels are stored by database number and plot number. SetEmpty, SetDataSet
 * and SetMultiDataSet create or redraw a panel and mark it as renewed, and the data-setting calls
 * also add to graphCount. RefreshGraphs then sizes a near-square grid from graphCount. It shows
 * the renewed panels and the panels of databases kept by Clear(List), and discards every other
 * panel. The code expects this order: Clear, then the Set methods, then RefreshGraphs.
 */
using RalvaBex.DropDownHandler;
using RalvaBex.Handlers;
using RalvaBex.Configs;
using static CyvaLix.Database;
using static RalvaBex.Graph.PlotGraph;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static RalvaBex.Configs.ColourConfig;
using static RalvaBex.Configs.MeasurementQueryPlottingData;
using static RalvaBex.Properties.Settings;

namespace RalvaBex.Graph
{
    internal class ViewLayout : Control
    {
        /// <summary>
        /// Upper bound on counted panels for the Set methods. RefreshGraphs also compares the
        /// query's X column with the Column value of this number.
        /// </summary>
        private const int MAX_PLOTS = 36;
        private readonly DropdownHandler dropdown;
        private readonly TableLayoutPanel graphTableLayoutPanel;
        private readonly TableLayoutPanel dropdownTableLayoutPanel;
        private readonly TableLayoutPanel totalTableLayoutPanel;
        /// <summary>
        /// Database number, then plot number, then panel. Entries persist across refreshes until
        /// RefreshGraphs drops any that were not renewed.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, GraphPanel>> Graphs = new Dictionary<int, Dictionary<int, GraphPanel>>();
        /// <summary>
        /// Plots set since the last RefreshGraphs, per database. RefreshGraphs empties it, so each
        /// pass must set its panels again or they are removed.
        /// </summary>
        private readonly Dictionary<int, List<int>> renewedGraphs = new Dictionary<int, List<int>>();
        /// <summary>
        /// Number of panels counted for the next grid. Set methods raise it, and Clear resets it.
        /// </summary>
        private int graphCount = 0;
        /// <summary>
        /// Fixed pixel height of the dropdown strip. DoFormat gives the graph grid whatever height
        /// remains.
        /// </summary>
        private readonly int dropdownHeight = 40;
        /// <summary>
        /// The two background colours alternate across grid cells, and dark mode is read once when
        /// the view is constructed.
        /// </summary>
        private readonly Color UnevenColour = Default.DarkMode ? Color.FromArgb(141, 141, 148) : Color.FromArgb(242, 242, 255);
        private readonly Color EvenColour = Default.DarkMode ? Color.FromArgb(117, 117, 128) : Color.FromArgb(234, 234, 255);
        /// <summary>
        /// Set to false by WndProc between the size/move start and end messages, so that the
        /// parent's SizeChanged handler skips resizing while a move or resize is in progress.
        /// </summary>
        private bool allowSizeChanges = true;
        /// <summary>
        /// Databases whose panels survive the next RefreshGraphs even if they were not renewed. Set
        /// by Clear(List) and emptied at the end of RefreshGraphs.
        /// </summary>
        private List<int> DBsToAvoidClearing = new List<int>();
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        internal ViewLayout(int view, ProcessHandler ProcessHandler)
        {
            totalTableLayoutPanel = new TableLayoutPanel();
            graphTableLayoutPanel = new DoubleBufferedTableLayoutPanel();
            dropdownTableLayoutPanel = new DoubleBufferedTableLayoutPanel();
            totalTableLayoutPanel.RowCount = 2;
            totalTableLayoutPanel.ColumnCount = 1;
            // The dropdown panel is added first and the graph panel second, which places the
            // dropdown above the graphs in the two-row layout.
            totalTableLayoutPanel.Controls.Add(dropdownTableLayoutPanel);
            totalTableLayoutPanel.Controls.Add(graphTableLayoutPanel);
            totalTableLayoutPanel.Margin = new Padding(0);
            totalTableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            graphTableLayoutPanel.Margin = new Padding(0);
            graphTableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            dropdownTableLayoutPanel.Margin = new Padding(0);
            dropdownTableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
            dropdownTableLayoutPanel.RowCount = 2;
            dropdownTableLayoutPanel.RowStyles.Add(new RowStyle());
            dropdownTableLayoutPanel.RowStyles.Add(new RowStyle());

            dropdown = new DropdownHandler(dropdownTableLayoutPanel);

            Controls.Add(totalTableLayoutPanel);

            ParentChanged += (s, e) =>
            {
                // The view takes its parent's size when attached. It then follows the parent's
                // resizes, unless allowSizeChanges is false during a size/move.
                if (Parent != null)
                {
                    Width = Parent.Width;
                    Height = Parent.Height;

                    Parent.SizeChanged += (ps, pe) =>
                    {
                        if (Parent != null && allowSizeChanges)
                        {
                            Width = Parent.Width;
                            Height = Parent.Height;
                            DoFormat();
                        }
                    };

                    DoFormat();
                }
            };

            // A dropdown selection change and a text change both send the same re-query for this
            // view number.
            dropdown.DropDownChange += (s, e) =>
            {
                ProcessHandler.MQPHandler.HandleQuery(true, false, false, view);
            };

            dropdown.ProjectionChange += (s, e) =>
            {
                SetProjection((PlotTypeStyleTypes)e.DropDownChangeValue);
            };

            dropdown.TextChanged += (s, e) =>
            {
                ProcessHandler.MQPHandler.HandleQuery(true, false, false, view);
            };

            // Setting Width or Height from the parent handler also raises this event, so DoFormat
            // runs again with the final size.
            SizeChanged += (s, e) =>
            {
                DoFormat();
            };

            // Runs after the child panels are added to Controls so that they receive the dark-mode
            // colours as well.
            if (Default.DarkMode)
            {
                BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                RecursiveColouring(Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeTextColour], ColourType.ForeColour, false);
                RecursiveColouring(Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour], ColourType.BackColour, false);
            }
        }

        /// <summary>
        /// Tracks the Windows size/move loop. The enter message blocks parent-driven resizing and
        /// the exit message allows it again. Every message is still passed on to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_ENTERSIZEMOVE:
                    allowSizeChanges = false;
                    break;
                case WM_EXITSIZEMOVE:
                    allowSizeChanges = true;
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Example: a view 600 pixels high gives the dropdown panel 40 pixels and the graph panel
        /// 560 pixels, with all three panels matching the view's width.
        /// </summary>
        private void DoFormat()
        {
            totalTableLayoutPanel.Width = Width;
            totalTableLayoutPanel.Height = Height;

            dropdownTableLayoutPanel.Width = Width;
            dropdownTableLayoutPanel.Height = dropdownHeight;

            graphTableLayoutPanel.Width = Width;
            graphTableLayoutPanel.Height = Height - dropdownHeight;
        }

        public void SetImpedanceDropwdownState()
        {
            dropdown.SetImpedanceDropwdownState();
        }

        public void SetBaseDropdownState()
        {
            dropdown.SetBaseDropdownState();
        }

        public void SetOscSet(List<int> pointIDs)
        {
            dropdown.SetOscSet(pointIDs);
        }

        public void SetMassSet(double pointIDs)
        {
            dropdown.SetMassSet(pointIDs);
        }

        public bool MassEnabled()
        {
            return dropdown.MassEnabled();
        }

        public bool VolEnabled()
        {
            return dropdown.VolEnabled();
        }

        public void SetVolSet(double pointIDs)
        {
            dropdown.SetVolSet(pointIDs);
        }

        public void SetAnalogTransform((double, double, double) transformValues)
        {
            dropdown.SetAnalogTransform(transformValues);
        }

        public void SetAnalogTransform(TransformType transformValues)
        {
            dropdown.SetAnalogTransform(transformValues);
        }

        /// <summary>
        /// Returns 1 instead of the dropdown value when the volume option is disabled.
        /// </summary>
        public double GetVol()
        {
            if (!dropdown.VolEnabled())
            {
                return 1;
            }

            return dropdown.GetVol();
        }

        /// <summary>
        /// Returns 1 instead of the dropdown value when the mass option is disabled.
        /// </summary>
        public double GetMass()
        {
            if (!dropdown.MassEnabled())
            {
                return 1;
            }

            return dropdown.GetMass();
        }

        /// <summary>
        /// Only resets the count. Existing panels stay in Graphs until RefreshGraphs removes the
        /// ones that were not renewed.
        /// </summary>
        internal void Clear()
        {
            graphCount = 0;
        }

        /// <summary>
        /// Counts the panels of kept databases toward graphCount, so the grid leaves room for them.
        /// </summary>
        internal void Clear(List<int> dbsToNotClear)
        {
            Clear();
            // Example: if database 2 is kept and holds 3 panels, graphCount starts at 3. The grid
            // then reserves cells for them beside the newly set panels.
            foreach (int dbNum in dbsToNotClear)
            {
                if (Graphs.ContainsKey(dbNum))
                {
                    graphCount += Graphs[dbNum].Count;
                }
            }
            // Stores the caller's list itself, so the DBsToAvoidClearing.Clear() at the end of
            // RefreshGraphs also empties that list.
            DBsToAvoidClearing = dbsToNotClear;
        }

        internal void RefreshGraphs(QueryState state)
        {
            // With no counted panels, one cell is still laid out, so the grid never has zero rows
            // or columns.
            int gc = graphCount == 0 ? 1 : graphCount;
            PlotTypeStyleTypes projection = dropdown.GetProjection();

            // When the query's X column equals the Column value numbered MAX_PLOTS, the Harmonics
            // projection replaces the dropdown's projection for this refresh.
            if (state.Query.X == (Column)MAX_PLOTS)
            {
                projection = PlotTypeStyleTypes.Harmonics;
            }

            graphTableLayoutPanel.SuspendLayout();

            // The grid is as square as possible. Example: 5 panels give ceil(sqrt 5) = 3 columns
            // and ceil(5 / 3) = 2 rows.
            int columnCount = (int)(Math.Ceiling(Math.Sqrt(gc)));
            int rowCount = (int)(Math.Ceiling((double)gc / (double)columnCount));

            graphTableLayoutPanel.ColumnCount = columnCount;
            graphTableLayoutPanel.RowCount = rowCount;
            graphTableLayoutPanel.ColumnStyles.Clear();
            graphTableLayoutPanel.RowStyles.Clear();
            for (int x = 0; x < columnCount; x++)
            {
                // The integer division happens before the cast, so 3 columns get 33 percent each
                // rather than 33.33.
                graphTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, (float)(100 / columnCount)));
            }
            for (int y = 0; y < rowCount; y++)
            {
                graphTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, (float)(100 / rowCount)));
            }

            int colIndex = 0;
            int count = 0;

            // Database numbers are scanned up to the plot count or the highest database number,
            // whichever is larger.
            int lastDb = Graphs.Count == 0 ? gc : Math.Max(gc, Graphs.Keys.Max());
            // Only database numbers from 1 upward are visited, so panels stored under 0 or a
            // negative key are never shown or removed here.
            for (int dbNum = 1; dbNum <= lastDb; dbNum++)
            {
                if (Graphs.ContainsKey(dbNum))
                {
                    // Plot numbers are visited in ascending order from a copy of the keys, so
                    // removing an entry in this loop is safe.
                    foreach (int j in Graphs[dbNum].Keys.OrderBy(x => x).ToList())
                    {
                        if (Graphs[dbNum].ContainsKey(j))
                        {
                            var graph = Graphs[dbNum][j];
                            // A panel is kept if it was renewed in this pass or its database was
                            // kept by Clear(List). Otherwise it is taken off the grid and
                            // forgotten.
                            if (renewedGraphs.ContainsKey(dbNum) && renewedGraphs[dbNum].Contains(j) || DBsToAvoidClearing.Contains(dbNum))
                            {
                                if (!graphTableLayoutPanel.Controls.Contains(graph))
                                {
                                    graphTableLayoutPanel.Controls.Add(graph);
                                }
                                // Empty panels made by SetEmpty still occupy a cell but skip
                                // docking, title and layout handling.
                                if (!graph.IsEmpty())
                                {
                                    graph.Dock = DockStyle.Fill;
                                    graph.HandleTitle(state.Query.DropdownProjection, gc);
                                    graph.RefreshLayout(projection);
                                }
                                // Backgrounds alternate per placed panel. A panel's colour depends
                                // on the running index, not on its plot number.
                                graph.BackColor = colIndex++ % 2 == 0 ? EvenColour : UnevenColour;
                                count++;

                                // With an even column count, plain alternation would repeat the
                                // same colour pattern on every row. The extra step at each row end
                                // gives a checkerboard instead. Example with 2 columns: even,
                                // uneven, then uneven, even.
                                if (count % columnCount == 0 && columnCount % 2 == 0)
                                {
                                    colIndex++;
                                }
                            }
                            else
                            {
                                graphTableLayoutPanel.Controls.Remove(Graphs[dbNum][j]);
                                Graphs[dbNum].Remove(j);
                            }
                        }
                    }
                }
            }

            // Clearing these at the end means the next pass keeps only what is set again, or what
            // a new Clear(List) protects.
            renewedGraphs.Clear();

            graphTableLayoutPanel.ResumeLayout();

            DBsToAvoidClearing.Clear();
        }

        /// <summary>
        /// Ensures both per-database maps exist before a Set method indexes into them.
        /// </summary>
        private void AddEntries(int dbNumber)
        {
            if (!Graphs.ContainsKey(dbNumber))
            {
                Graphs.Add(dbNumber, new Dictionary<int, GraphPanel>());
            }
            if (!renewedGraphs.ContainsKey(dbNumber))
            {
                renewedGraphs.Add(dbNumber, new List<int>());
            }
        }

        internal void SetEmpty(int dbNumber, int plot, string title)
        {
            AddEntries(dbNumber);

            // Empty panels are created only while graphCount is at most 29 (MAX_PLOTS - 7). They
            // do not add to graphCount, so they take no reserved cell in the grid size.
            if (graphCount <= MAX_PLOTS - 7)
            {
                if (Graphs[dbNumber].ContainsKey(plot))
                {
                    Graphs[dbNumber][plot].ClearPlot();
                    Graphs[dbNumber][plot].PlotEmpty(title);
                }
                else
                {
                    GraphPanel graph = new GraphPanel();
                    graph.PlotEmpty(title);
                    Graphs[dbNumber].Add(plot, graph);
                }
                renewedGraphs[dbNumber].Add(plot);
            }
        }

        /// <summary>
        /// Does nothing when the panel does not exist yet, unlike SetMultiBaseImpedanceData, which
        /// indexes the maps directly.
        /// </summary>
        internal void SetBaseImpedanceData(int dbNumber, int plot, GraphPanel.SplitPoints points, int impedanceNumber)
        {
            if (Graphs.ContainsKey(dbNumber) && Graphs[dbNumber].ContainsKey(plot))
            {
                Graphs[dbNumber][plot].SetBaseImpedanceData(points, impedanceNumber);
            }
        }

        /// <summary>
        /// Requires the database and plot entries to exist already. A missing key throws
        /// KeyNotFoundException.
        /// </summary>
        internal void SetMultiBaseImpedanceData(int dbNumber, int plot, List<GraphPanel.SplitPoints> points, List<int> impedanceNumbers)
        {
            Graphs[dbNumber][plot].SetMultiBaseImpedanceData(points, impedanceNumbers);
        }

        internal void SetDataSet(Query q, int dbNumber, int plot, GarteniaPoint[] points, PlotMetaData metaData, string title, string yOverrideLabel = "", string yOverrideUnit = "")
        {
            AddEntries(dbNumber);

            // The check runs before the increment, so a pass accepts panels while the count is 0
            // through 36, which is 37 panels. Later calls are ignored without error, though
            // AddEntries has already created the database's map entries.
            if (graphCount <= MAX_PLOTS)
            {
                // An existing panel is cleared and redrawn in place, so the same control object
                // stays in the grid.
                if (Graphs[dbNumber].ContainsKey(plot))
                {
                    Graphs[dbNumber][plot].ClearPlot();
                    Graphs[dbNumber][plot].PlotPoints(q, points, title, plot, metaData, yOverrideLabel, yOverrideUnit);
                }
                else
                {
                    GraphPanel graph = new GraphPanel();
                    graph.PlotPoints(q, points, title, plot, metaData, yOverrideLabel, yOverrideUnit);
                    Graphs[dbNumber].Add(plot, graph);
                }
                graphCount++;
                renewedGraphs[dbNumber].Add(plot);
            }
        }

        /// <summary>
        /// Same flow as the array overload, but it plots split points and passes the Y and Z legend
        /// texts through.
        /// </summary>
        internal void SetDataSet(Query q, int dbNumber, int plot, GraphPanel.SplitPoints points, PlotMetaData metaData, string title, string yOverrideLabel = "", string yOverrideUnit = "", string legendY = "", string legendZ = "")
        {
            AddEntries(dbNumber);

            if (graphCount <= MAX_PLOTS)
            {
                if (Graphs[dbNumber].ContainsKey(plot))
                {
                    Graphs[dbNumber][plot].ClearPlot();
                    Graphs[dbNumber][plot].PlotPoints(q, points, title, plot, metaData, yOverrideLabel, yOverrideUnit, legendY, legendZ);
                }
                else
                {
                    GraphPanel graph = new GraphPanel();
                    graph.PlotPoints(q, points, title, plot, metaData, yOverrideLabel, yOverrideUnit, legendY, legendZ);
                    Graphs[dbNumber].Add(plot, graph);
                }
                graphCount++;
                renewedGraphs[dbNumber].Add(plot);
            }
        }

        internal void SetMultiDataSet(Query q, int dbNumber, int plot, GarteniaPoint[][] points, string title, PlotMetaData metaData)
        {
            if (!Graphs.ContainsKey(dbNumber))
            {
                Graphs.Add(dbNumber, new Dictionary<int, GraphPanel>());
            }

            if (!renewedGraphs.ContainsKey(dbNumber))
            {
                renewedGraphs.Add(dbNumber, new List<int>());
            }

            if (graphCount <= MAX_PLOTS)
            {
                if (Graphs[dbNumber].ContainsKey(plot))
                {
                    Graphs[dbNumber][plot].ClearPlot();
                    Graphs[dbNumber][plot].PlotMultiPoints(q, points, title, plot, metaData);
                }
                else
                {
                    GraphPanel graph = new GraphPanel();
                    graph.PlotMultiPoints(q, points, title, plot, metaData);
                    Graphs[dbNumber].Add(plot, graph);
                }
                graphCount++;
                renewedGraphs[dbNumber].Add(plot);
            }
        }

        /// <summary>
        /// With clear set to false, an existing panel keeps its current plot and the new series are
        /// drawn over it. No further grid cell is counted for it, because graphCount rises only
        /// when clear is true.
        /// </summary>
        internal void SetMultiDataSet(Query q, int dbNumber, int plot, GraphPanel.SplitPoints[] points, string title, PlotMetaData metaData, bool clear = true, string legendY = "", string legendZ = "")
        {
            if (!Graphs.ContainsKey(dbNumber))
            {
                Graphs.Add(dbNumber, new Dictionary<int, GraphPanel>());
            }
            if (!renewedGraphs.ContainsKey(dbNumber))
            {
                renewedGraphs.Add(dbNumber, new List<int>());
            }

            if (graphCount <= MAX_PLOTS)
            {
                if (Graphs[dbNumber].ContainsKey(plot))
                {
                    if (clear)
                    {
                        Graphs[dbNumber][plot].ClearPlot();
                    }
                    Graphs[dbNumber][plot].PlotMultiPoints(q, points, title, plot, metaData, legendY, legendZ);
                }
                else
                {
                    GraphPanel graph = new GraphPanel();
                    graph.PlotMultiPoints(q, points, title, plot, metaData, legendY, legendZ);
                    Graphs[dbNumber].Add(plot, graph);
                }
                if (clear)
                {
                    graphCount++;
                }
                renewedGraphs[dbNumber].Add(plot);
            }
        }

        /// <summary>
        /// Changes one panel's axis labels and units, and silently does nothing if that panel is
        /// absent.
        /// </summary>
        internal void SetTitles(int dbNumber, int plot, string XLabel, string YLabel, string ZLabel, string XUnit, string YUnit, string ZUnit)
        {
            if (Graphs.ContainsKey(dbNumber) && Graphs[dbNumber].ContainsKey(plot))
            {
                Graphs[dbNumber][plot].SetTitle(XLabel, YLabel, ZLabel, XUnit, YUnit, ZUnit);
            }
        }

        /// <summary>
        /// Applies the same labels and units to every panel of the database.
        /// </summary>
        internal void OverridePlotText(int dbNumber, string XLabel, string YLabel, string ZLabel, string XUnit, string YUnit, string ZUnit)
        {
            if (Graphs.ContainsKey(dbNumber))
            {
                foreach (var val in Graphs[dbNumber].Values)
                {
                    val.SetTitle(XLabel, YLabel, ZLabel, XUnit, YUnit, ZUnit);
                }
            }
        }

        internal Query GetDataDefinition(int view)
        {
            return dropdown.GetDataDefinition(view);
        }

        internal bool GetDropdownQueryState(ref QueryState queryState)
        {
            return dropdown.GetDropdownQueryState(ref queryState);
        }

        /// <summary>
        /// Applies to every stored panel, including ones that RefreshGraphs will later remove. The
        /// dropdown's ProjectionChange event calls this.
        /// </summary>
        internal void SetProjection(PlotTypeStyleTypes projection)
        {
            foreach (var val1 in Graphs.Values)
            {
                foreach (var val2 in val1.Values)
                {
                    val2.SetProjection(projection);
                }
            }
        }

        internal void SetChannelBox(bool show)
        {
            dropdown.SetChannelBox(show);
        }

        /// <summary>
        /// Collects data sorted by database number and then by plot number, so the output order is
        /// stable between calls.
        /// </summary>
        internal List<GraphData> GetData()
        {
            List<GraphData> allData = new List<GraphData>();
            foreach (var a in Graphs.Keys.OrderBy(x => x))
            {
                foreach (var entry in Graphs[a].OrderBy(x => x.Key))
                {
                    allData.AddRange(entry.Value.GetData());
                }
            }
            return allData;
        }

        /// <summary>
        /// Gathers each panel's polynomial results as (data, database index, task) tuples. Unlike
        /// GetData, it does not sort, so the order follows the dictionaries' enumeration.
        /// </summary>
        public List<(AnalysisData, int, int)> ApplyPolynomial(int order)
        {
            List<(AnalysisData aData, int dbIndex, int task)> polyData = new List<(AnalysisData aData, int dbIndex, int task)>();

            foreach (var graphDict in Graphs.Values)
            {
                foreach (var graph in graphDict.Values)
                {
                    polyData.AddRange(graph.ApplyPolynomial(order));
                }
            }

            return polyData;
        }
    }
}
