/*
 * Builds a dockable panel that stacks two checkboxes, a graph and a two-column key/value grid, and
 * redraws the graph for one measurement point on request. UpdateSignalView is the entry point:
 * when tracking is on and the panel is visible, it compares its arguments with the Current*
 * fields. Only on a change does it fetch waveform or harmonics data through the ProcessHandler,
 * plot it, and fill the grid through AddMetadata. The grid is bound to DataTableMeta, so each
 * AddMetadata overload only rewrites the table's rows. GraphFormat ties the layout and graph
 * widths to the panel width at construction and on every resize.
 */
using RalvaBex.Configs;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using static CyvaLix.Database;
using NLog;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// This is the Signalview panel, which shows the metadata and signalview plot of a selected point.
    /// Harmonics can be shown as well.
    /// </summary>
    public partial class PanelSigView : DockContent
    {

        /// <summary>
        /// Graph that UpdateSignalView clears and redraws; it sits in layout row 2 and GraphFormat
        /// sets its width.
        /// </summary>
        private readonly GraphPanel plotGraph;

        //These variables can be used to check if any changes happened since last drawing. The graph only updates on a change
        private int CurrentPoint;
        private int CurrentLine;
        private int CurrentSet;
        private int CurrentImpedance;
        private bool CurrentHarmonics;
        /// <summary>
        /// All cache fields start at their defaults (0, false, default measurement).
        /// UpdateSignalView rejects point 0, so the first accepted call always differs from the
        /// cache and fetches.
        /// </summary>
        private SelectedDatabase CurrentMeasurement;

        private readonly bool InitFloatSize;
        /// <summary>
        /// Supplies both the oscillation data and the first selected measurement that
        /// UpdateSignalView compares against its cache.
        /// </summary>
        private readonly ProcessHandler ProcessHandler;

        /// <summary>
        /// Panel that displays the Metadata of the current point
        /// </summary>
        public DataGridView Metadata;
        /// <summary>
        /// Textbox that shows information about the current impedance channel, such as GainX, GainY, frequency and other parameters
        /// </summary>
        public TextBox Info;
        /// <summary>
        /// Outer layout: row 0 is the tracking box, row 1 the harmonics box, row 2 the graph and
        /// row 3 the metadata grid.
        /// </summary>
        private readonly TableLayoutPanel panel;
        /// <summary>
        /// Checkbox to toggle between signalview tracking
        /// </summary>
        public CheckBox BtnSigView { get; private set; }
        /// <summary>
        /// Checkbox to enable displaying higher and third harmonics
        /// </summary>
        public CheckBox BtnHarmonics { get; private set; }

        /// <summary>
        /// Shared by both AddMetadata overloads to record failures while filling the table.
        /// </summary>
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds key and value string columns. The Metadata grid shows its default view, so rows
        /// added or cleared here appear in the grid without touching the grid itself.
        /// </summary>
        private DataTable DataTableMeta { get; set; }

        /// <summary>
        /// Constructor of the Signalview panel
        /// </summary>
        /// <param name="processHandler">Processhandler object that is used to retrieve signal data</param>
        public PanelSigView(ProcessHandler processHandler)
        {


            #region Initialization


            //START OF INITIALIZATION ------------------------------------------------------------------------------------------------
            InitializeComponent();
            this.ProcessHandler = processHandler;
            // Hides the caption close button, so the user cannot close the panel from there.
            CloseButtonVisible = false;
            InitFloatSize = true;

            #region panelCreation

            // Fills the panel; AutoScroll lets the stacked rows scroll when they are taller than
            // the panel.
            this.panel = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                AutoScroll = true
            };



                this.Controls.Add(this.panel);


                this.plotGraph = new GraphPanel()
                {
                    BackColor = Color.FromArgb(242, 242, 255),
                };


            // The single column takes 80 percent of the width, and every control is placed in
            // column 0.
            this.panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80));
            this.panel.Controls.Add(this.plotGraph, 0, 2);

           


            #region Checkboxes

            // UpdateSignalView draws nothing while this box is unchecked.
            this.BtnSigView = new CheckBox()
            {
                AutoSize = true,
                Text = "Signal view tracking",
                CheckAlign = ContentAlignment.MiddleLeft
            };

            this.panel.Controls.Add(this.BtnSigView,0,0);

            // Read on each UpdateSignalView call and cached in CurrentHarmonics, so toggling it
            // makes the next call refetch and switch between waveform and harmonics plots.
            this.BtnHarmonics = new CheckBox()
            {
                
                AutoSize = true,
                Text = "Harmonics",
                CheckAlign = ContentAlignment.MiddleLeft
            };

            this.panel.Controls.Add(this.BtnHarmonics, 0, 1);
            #endregion




            #endregion



            #region MetatData Table components
            //META TABLE AND ITS COMPONENTSs
            DataTableMeta = new DataTable();
            DataTableMeta.Columns.Add("key", typeof(string));
            DataTableMeta.Columns.Add("value", typeof(string));

            // Nested single-cell layout with no margin that hosts the metadata grid in row 3.
            TableLayoutPanel metaTableLayOut = new TableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 1,
                ColumnCount = 1,
                AutoScroll = true,
                Margin = new Padding(0)
            };
            this.panel.Controls.Add(metaTableLayOut, 0, 3);

            // Row and column headers are hidden and the add-row is off, so the grid shows only the
            // key/value pairs. Fill mode splits the width between the two columns.
            this.Metadata = new DataGridView()
            {
                BackgroundColor = Color.White,
                Dock = DockStyle.Fill,
                RowHeadersVisible = false,
                ColumnHeadersVisible = false,
                AllowUserToResizeRows = false,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Height = 246,
                DataSource = DataTableMeta.DefaultView
            };
            metaTableLayOut.Controls.Add(this.Metadata, 0, 0);
            #endregion

            // Colouring runs after every child control has been added, so the recursive pass
            // reaches the checkboxes, graph and grid. A control added after this point would keep
            // its default colours.
            if (Properties.Settings.Default.DarkMode)
            {
                BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                ColourConfig.RecursiveColouring(Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeTextColour], ColourType.ForeColour, true);
            }
            // Sizes the layout once now; the handler below repeats this on every resize, apart
            // from the empty designer SizeChanged handler.
            GraphFormat();

            this.SizeChanged += (object s, EventArgs e) =>
            {

                GraphFormat();
            };

                #endregion
            }

        private void PanelSigView_Load(object sender, EventArgs e)
        {

        }



        private void GraphFormat()
        {
            // Keeps a 50-pixel margin: at the designer width of 284 both the layout and the graph
            // become 234 wide.
            this.panel.Width = Width - 50;
            this.plotGraph.Width = Width - 50;
            // The graph cannot shrink below the panel's own minimum size.
            this.plotGraph.MinimumSize = this.MinimumSize;
        }




        private void PanelSigView_SizeChanged(object sender, EventArgs e)
        {

        }

        private void PanelSigView_DockStateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Replaces the table contents with eleven rows describing a signal view point. Numbers use
        /// the current culture. For example, a Frequency of 1000 gives "1000.0000 Hz", and a Zabs
        /// of 1234.5 gives "1.235E+003 ohm". The Corr row shows FraQuality and the Nonlin row shows
        /// Ohr. If an exception occurs it is logged, and the rows added before it remain.
        /// </summary>
        internal void AddMetadata(SignalViewData signalViewData)
        {

            try
            {
                // Clearing first keeps rows from the previous point out of the grid.
                DataTableMeta.Rows.Clear();
                DataRow newRow = DataTableMeta.NewRow();
                newRow[0] = "PointID";
                newRow[1] = string.Format("{0}", signalViewData.PointID);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Frequency";
                newRow[1] = string.Format("{0:F4} Hz", signalViewData.Frequency);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Cr";
                newRow[1] = signalViewData.CrString;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Corr";
                newRow[1] = string.Format("{0:E3}", signalViewData.FraQuality);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Nonlin";
                newRow[1] = string.Format("{0:F4}", signalViewData.Ohr);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Zabs";
                newRow[1] = string.Format("{0:E3} ohm", signalViewData.Zabs);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Status";
                newRow[1] = signalViewData.StatusString;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Phase";
                newRow[1] = string.Format("{0:F4} deg", signalViewData.Phase);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Date";
                // A null date is shown as an empty cell.
                newRow[1] = signalViewData.Date ?? "";
                DataTableMeta.Rows.Add(newRow);
                newRow = DataTableMeta.NewRow();
                newRow[0] = "GainX";
                newRow[1] = string.Format("{0}", signalViewData.GainX);
                DataTableMeta.Rows.Add(newRow);
                newRow = DataTableMeta.NewRow();
                newRow[0] = "GainY";
                newRow[1] = string.Format("{0}", signalViewData.GainY);
                DataTableMeta.Rows.Add(newRow);


            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in AddMetadata");
            }
        }

        /// <summary>
        /// Replaces the table contents with eight rows of point metadata. Unlike the other
        /// overload, it adds no frequency, impedance or gain rows. Exceptions are logged, and any
        /// rows already added stay.
        /// </summary>
        internal void AddMetadata(PointMetaData pointMetaData)
        {

            try
            {
                DataTableMeta.Rows.Clear();
                DataRow newRow = DataTableMeta.NewRow();
                newRow[0] = "PointID";
                newRow[1] = string.Format("{0}", pointMetaData.PointID);
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Cr";
                newRow[1] = pointMetaData.CrString;
                DataTableMeta.Rows.Add(newRow);
                newRow = DataTableMeta.NewRow();
                newRow[0] = "EOvl";
                // Only a flag value of exactly 1 shows as true; 0 or any other value shows as
                // false. The same rule applies to IOvl and Ext.
                newRow[1] = pointMetaData.EOvl == 1;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "IOvl";
                newRow[1] = pointMetaData.IOvl == 1;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Ext";
                newRow[1] = pointMetaData.Ext == 1;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Time (s)";
                // Time, current and potential are stored without the unit or precision formatting
                // used in the other overload.
                newRow[1] = pointMetaData.Time;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Current (A)";
                newRow[1] = pointMetaData.Current;
                DataTableMeta.Rows.Add(newRow);

                newRow = DataTableMeta.NewRow();
                newRow[0] = "Potential (V)";
                newRow[1] = pointMetaData.Potential;
                DataTableMeta.Rows.Add(newRow);


            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in AddMetadata");
            }
        }

        /// <summary>
        /// Empties the grid; any exception is ignored without logging.
        /// </summary>
        internal void ClearMetadata()
        {
            try
            {
                DataTableMeta.Rows.Clear();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// This method is used to update the signalview panel.
        /// </summary>
        /// <param name="view">The channel from which to retrieve the signal</param>
        /// <param name="line">The line in which the point is situated</param>
        /// <param name="point">The pointid of the point</param>
        /// <param name="set">The set</param>
        /// <param name="impedanceNumber">Impedance channel</param>
        public void UpdateSignalView(int view, int line, int point, int set, int impedanceNumber)
        {

            // While tracking is off or the panel is hidden, the cache is left unchanged. The first
            // call after re-enabling is therefore compared with the last drawn point.
            if (BtnSigView.Checked && Visible)
            {//If check box is checked check if there is any reason to update the graph

                // The point < 1 test also rejects negative points; set and impedanceNumber are not
                // range-checked.
                if (view == 0 || point == 0 || line == 0 || point < 1)// Stops the graph in the first point (point is 0) and when you have selected to visualize view 0, 
                //which must be the case when you dont have impedance data.  
                {
                    return;
                }



                // A change of point, line, set, impedance channel, the Harmonics box or the
                // measurement read (a new selection) triggers a fetch. The view itself is not
                // compared; callers pass it as set.
                if (CurrentPoint != point || CurrentLine != line || CurrentSet != set || CurrentImpedance != impedanceNumber || CurrentHarmonics != BtnHarmonics.Checked || CurrentMeasurement != ProcessHandler.MQPHandler.FirstSelectedMeasurement)
                {
                    // The harmonics flag decides whether harmonic magnitudes or the raw waveform
                    // come back, together with the metadata for the grid.
                    var (pointplotswave, sigData) = ProcessHandler.MQPHandler.GetOscData(point, impedanceNumber, set, BtnHarmonics.Checked);//If graph is different, get new data

                    // The cache is updated before the null check, so a point that returns no data
                    // is not fetched again until the point, line, set, channel, mode or measurement
                    // changes.
                    CurrentPoint = point;
                    CurrentLine = line;
                    CurrentSet = set;
                    CurrentImpedance = impedanceNumber;
                    CurrentHarmonics = BtnHarmonics.Checked;
                    CurrentMeasurement = ProcessHandler.MQPHandler.FirstSelectedMeasurement;

                    // The graph is cleared before the null check, so a point with no data leaves
                    // an empty graph. The grid keeps the previous point's metadata because
                    // AddMetadata is only reached with data.
                    plotGraph.ClearPlot();


                    if (pointplotswave != null)
                    {

                        // Copies Count() entries, matching x, y and z by index, into a new
                        // container for plotting. Each of the three arrays must hold at least that
                        // many values.
                        SplitPointsContainer wavePoints = new SplitPointsContainer();
                        for (int i = 0; i < pointplotswave.Count(); i++)
                        {
                            wavePoints.Add((pointplotswave.splitPoints.x[i], pointplotswave.splitPoints.y[i], pointplotswave.splitPoints.z[i]));
                        }

                        if (BtnHarmonics.Checked)
                        {

                            // The object initializer runs after the constructor, so the separate
                            // projection passed in is replaced by separatedual. Frequency goes on
                            // x, with current and potential harmonic magnitudes as two series.
                            Query queryObject = new Query(Column.Frequency, Column.HarmonicsIabs, Column.HarmonicsEabs, DataPart.None, 0, 0, "", "", "", 1, "", DropdownProjection.separate)
                            { DropdownProjection = DropdownProjection.separatedual };
                            // Title example: view 2, impedanceNumber 1 and point 5 give "V2 L1
                            // P5". The L part here is the impedance channel, not the line.
                            plotGraph.PlotPoints(queryObject, wavePoints.splitPoints,string.Format("V{0} L{1} P{2}", view, impedanceNumber, point), 1, new PlotMetaData(), "", "", "Harmonics |I|", "Harmonics |E|");
                            plotGraph.Dock = DockStyle.Fill;
                            //PLOT OPTIONS
                            plotGraph.HandleTitle(DropdownProjection.separatedual, 8);
                            plotGraph.SetProjection(PlotTypeStyleTypes.Harmonics);
                        }
                        else
                        {

                            // Waveform mode plots oscillation index against current and potential,
                            // with the projection set to combined by the initializer.
                            Query queryObject = new Query(Column.OscilIndex, Column.OscilCurrent, Column.OscilPotential, DataPart.None, 0, 0, "", "", "", 1, "", DropdownProjection.separate)
                            { DropdownProjection = DropdownProjection.combined };

                            plotGraph.PlotPoints(queryObject, wavePoints.splitPoints, string.Format("V{0} L{1} P{2}", view, impedanceNumber, point), 1, new PlotMetaData(), "", "", "Current", "Potential");
                            plotGraph.Dock = DockStyle.Fill;
                            //PLOT OPTIONS
                            plotGraph.HandleTitle(DropdownProjection.combined, 8);
                            plotGraph.SetProjection(PlotTypeStyleTypes.Sig);

                        }

                        plotGraph.StopMouseOver(true, -1);


                        AddMetadata(sigData);

                    }
                }
            }
        }


        /// <summary>
        /// Converts a 1-based point position on a line into its stored point ID. With pointids {10,
        /// 11, 12}, point 2 gives 11 and point 4 gives 0. Only the upper bound is checked, so point
        /// must be at least 1.
        /// </summary>
        internal int PointToPointID(LineInfo lineInfo, int point)
        {
            int pointID = 0;

            if (point <= lineInfo.pointids.Length)
            {
                pointID = lineInfo.pointids[point - 1];
            }
            return pointID;
        }
    }
}
