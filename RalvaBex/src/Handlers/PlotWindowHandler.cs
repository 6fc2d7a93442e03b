/*
 * Owns one ViewLayout per view inside the main TableLayoutPanel and routes per-view calls to it.
 * Assigning MainPanelTableLayoutPanel styles the panel and calls HandlePanel. HandlePanel removes
 * layouts for views beyond Settings.Default.NrOfViews and adds any missing ones, so no view exists
 * until the panel is set. Nearly every other method looks up the view number in LayoutPerView and
 * forwards to that ViewLayout. An unknown view is ignored, or yields a default such as false, 1,
 * null or an empty list.
 */
using System.Windows.Forms;

using RalvaBex.Graph;
using RalvaBex.Panels;
using RalvaBex.Properties;

using System.Collections.Generic;

using static RalvaBex.Graph.GraphPanel;
using static CyvaLix.Database;
using RalvaBex.DropDownHandler;
using NLog;
using RalvaBex.Configs;

namespace RalvaBex.Handlers
{
    internal class PlotWindowHandler
    {
        // references
        private TableLayoutPanel layout;
        /// <summary>
        /// Handed to every ViewLayout this class creates.
        /// </summary>
        private readonly ProcessHandler ProcessHandler;

        // local variables
        private int views = -1;
        /// <summary>
        /// Keyed by view number starting at 1; only HandlePanel adds or removes entries.
        /// </summary>
        private readonly Dictionary<int, ViewLayout> LayoutPerView = new Dictionary<int, ViewLayout>();

        // functions //
        public PlotWindowHandler(ProcessHandler ProcessHandler)
        {
            this.ProcessHandler = ProcessHandler;
        }

        /// <summary>
        /// The setter applies margin, border and dark-mode colours and then builds the views.
        /// Assigning a panel therefore always runs HandlePanel.
        /// </summary>
        public TableLayoutPanel MainPanelTableLayoutPanel
        {
            get { return layout; }
            set
            {
                layout = value;
                layout.Margin = new Padding(0);
                layout.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;

                if (Settings.Default.DarkMode)
                {
                    // Sets this handler's own BackColor property alongside the panel's colour.
                    this.BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                    layout.BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                }

                HandlePanel();
            }
        }

        /// <summary>
        /// Holds the dark-mode colour once a panel is set in dark mode; otherwise it stays null.
        /// </summary>
        public object BackColor { get; private set; }

        /// <summary>
        /// Forwards to every existing view, not to a single one.
        /// </summary>
        public void SetImpedanceDropwdownState()
        {
            foreach (var v in this.LayoutPerView.Values)
            {
                v.SetImpedanceDropwdownState();
            }
        }

        /// <summary>
        /// Like SetImpedanceDropwdownState, this applies to all views at once.
        /// </summary>
        public void SetBaseDropdownState()
        {
            foreach (var v in this.LayoutPerView.Values)
            {
                v.SetBaseDropdownState();
            }
        }

        public void SetOscSet(int view, List<int> pointIDs)
        {

        }
        public void SetMassSet(int view, double pointIDs)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetMassSet(pointIDs);
            }
        }

        public bool MassEnabled(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].MassEnabled();
            }
            return false;
        }

        public void SetVolSet(int view, double pointIDs)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetVolSet(pointIDs);
            }
        }

        /// <summary>
        /// Returns 1, not 0, when the view has no layout.
        /// </summary>
        public double GetMass(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].GetMass();
            }
            return 1;
        }

        /// <summary>
        /// Like GetMass, this falls back to 1 for a view without a layout.
        /// </summary>
        public double GetVol(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].GetVol();
            }
            return 1;
        }

        public bool VolEnabled(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].VolEnabled();
            }
            return false;
        }

        /// <summary>
        /// This overload passes a tuple of three values; the next passes a TransformType. Both are
        /// forwarded unchanged.
        /// </summary>
        public void SetAnalogTransform(int view, (double,double,double) transformValues)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetAnalogTransform(transformValues);
            }
        }

        public void SetAnalogTransform(int view, TransformType transformValues)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetAnalogTransform(transformValues);
            }
        }

        /// <summary>
        /// Brings the layouts in line with Settings.Default.NrOfViews. For example, if views was 4
        /// and NrOfViews is now 2, layouts 3 and 4 are removed from the panel and the map. Rows are
        /// then rebuilt for 2 views, and the existing layouts 1 and 2 are kept.
        /// </summary>
        public void HandlePanel()
        {
            if (layout != null)
            {
                // views is -1 before the first call, so nothing is removed then.
                if (views >= 1 && views > Settings.Default.NrOfViews)
                {
                    for (int i = Settings.Default.NrOfViews + 1; i <= views; i++)
                    {
                        if (LayoutPerView.ContainsKey(i))
                        {
                            layout.Controls.Remove(LayoutPerView[i]);
                            LayoutPerView.Remove(i);
                        }
                    }
                }

                // Remembered so the next call knows which higher views to remove.
                views = Settings.Default.NrOfViews;

                // Row styles are rebuilt on every call so the row count always matches NrOfViews.
                layout.RowStyles.Clear();
                layout.RowCount = Settings.Default.NrOfViews;
                for (int i = 1; i <= Settings.Default.NrOfViews; i++)
                {
                    // Uses integer division, e.g. height 600 with 3 views gives 200 per row. Every
                    // row gets the same value, so the percent rows share the height equally.
                    layout.RowStyles.Add(new RowStyle(SizeType.Percent, layout.Height / Settings.Default.NrOfViews));

                    if (!LayoutPerView.ContainsKey(i))
                    {
                        // A new layout gets its view number and the shared ProcessHandler. Parent
                        // and Controls.Add both attach it to the panel.
                        ViewLayout viewLayout = new ViewLayout(i, ProcessHandler)
                        {
                            Parent = layout
                        };
                        layout.Controls.Add(viewLayout);
                        LayoutPerView.Add(i, viewLayout);
                    }
                }
            }
        }

        /// <summary>
        /// The view is taken from the query rather than passed separately.
        /// </summary>
        internal void SetDataSet(Query q, int dbNumber, int plot, IviumPoint[] points, string title, PlotMetaData metaData, string yOverrideLabel = "", string yOverrideUnit = "")
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetDataSet(q, dbNumber, plot, points, metaData, title, yOverrideLabel, yOverrideUnit);
            }
        }

        /// <summary>
        /// This overload takes split points and also passes legend texts for the Y and Z series.
        /// </summary>
        internal void SetDataSet(Query q, int dbNumber, int plot, SplitPoints points, string title, PlotMetaData metaData, string yOverrideLabel = "", string yOverrideUnit = "", string legendY ="", string legendZ = "")
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetDataSet(q, dbNumber, plot, points, metaData, title, yOverrideLabel, yOverrideUnit, legendY,legendZ);
            }
        }

        /// <summary>
        /// Passes a single impedance number; SetMultiBaseImpedanceData passes lists of points and
        /// numbers.
        /// </summary>
        internal void SetBaseImpedanceData(Query q, int dbNumber, int plot, SplitPoints points, int impedanceNumber)
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetBaseImpedanceData(dbNumber, plot, points, impedanceNumber);
            }
        }

        internal void SetMultiBaseImpedanceData(Query q, int dbNumber, int plot, List<SplitPoints> points, List<int> impedanceNumbers)
        {
            if (LayoutPerView.ContainsKey(q.View)) 
            {
                LayoutPerView[q.View].SetMultiBaseImpedanceData(dbNumber, plot, points, impedanceNumbers);
            }
        }

        /// <summary>
        /// The title defaults to empty when none is given.
        /// </summary>
        internal void SetEmpty(Query q, int dbNumber, int plot, string title = "" )
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetEmpty(dbNumber, plot,title);
            }
        }

        internal void SetMultiDataSet(Query q, int dbNumber, int plot, IviumPoint[][] points, string title, PlotMetaData metaData)
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetMultiDataSet(q, dbNumber, plot, points, title, metaData);
            }
        }
        /// <summary>
        /// The split-point overload can keep existing data when clear is false and also passes
        /// legend texts.
        /// </summary>
        internal void SetMultiDataSet(Query q, int dbNumber, int plot, SplitPoints[] points, string title, PlotMetaData metaData,bool clear = true, string legendY = "", string legendZ = "")
        {
            if (LayoutPerView.ContainsKey(q.View))
            {
                LayoutPerView[q.View].SetMultiDataSet(q, dbNumber, plot, points, title, metaData, clear,legendY,legendZ);
            }
        }

        /// <summary>
        /// Passes the query state through unchanged to the view's layout.
        /// </summary>
        internal void RefreshGraphs(int view, MeasurementQueryPlottingData.QueryState state)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].RefreshGraphs(state);
            }
        }

        internal void SetTitles(int view, int dbNumber, int plot, string XLabel, string YLabel, string ZLabel, string XUnit, string YUnit, string ZUnit)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetTitles(dbNumber, plot, XLabel, YLabel, ZLabel, XUnit, YUnit, ZUnit);
            }
        }

        internal void Clear(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].Clear();
            }
        }

        internal void Clear(int view, List<int> unalteredViews)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].Clear(unalteredViews);
            }
        }

        /// <summary>
        /// Hands the view number on to the layout again; returns null when the view has no layout.
        /// </summary>
        internal Query GetDataDefinition(int view)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].GetDataDefinition(view);
            }
            return null;
        }

        /// <summary>
        /// zUnit comes before zLabel here, and they are forwarded in that same order.
        /// </summary>
        internal void OverridePlotText(int view, int number, string xLabel, string xUnit, string yLabel, string yUnit, string zUnit, string zLabel)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].OverridePlotText(number, xLabel, xUnit, yLabel, yUnit, zUnit, zLabel);
            }
        }

        /// <summary>
        /// queryState is passed by ref to the layout only when the view exists; otherwise it is
        /// left as given and false is returned.
        /// </summary>
        internal bool GetDropdownQueryState(int view, ref MeasurementQueryPlottingData.QueryState queryState)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                return LayoutPerView[view].GetDropdownQueryState(ref queryState);
            }
            return false;
        }

        internal void SetProjection(int view,PlotTypeStyleTypes projection)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetProjection(projection);
            }
        }

        internal void SetChannelBox(int view,bool show)
        {
            if (LayoutPerView.ContainsKey(view))
            {
                LayoutPerView[view].SetChannelBox(show);
            }
        }

        /// <summary>
        /// Returns a new list each time, empty for an unknown view.
        /// </summary>
        internal List<PlotGraph.GraphData> GetViewData(int view)
        {
            List<PlotGraph.GraphData> retval = new List<PlotGraph.GraphData>();
            if (LayoutPerView.ContainsKey(view))
            {
                retval.AddRange(LayoutPerView[view].GetData());
            }
            return retval;
        }

        /// <summary>
        /// Like GetViewData, this returns a new list, empty when the view has no layout.
        /// </summary>
        internal List<(AnalysisData, int, int)> ApplyPolynomial(int view, int order)
        {
            List<(AnalysisData, int, int)> retval = new List<(AnalysisData, int, int)>();
            if (LayoutPerView.ContainsKey(view))
            {
             retval.AddRange( LayoutPerView[view].ApplyPolynomial(order));
            }
            return retval;
        }
    }
}
