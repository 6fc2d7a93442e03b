using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using RalvaBex.Panels;
using RalvaBex.ToolHandling;
using static CyvaLix.Database;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using NLog;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static RalvaBex.Graph.GraphPanel;

namespace RalvaBex.Graph
{
    /// <summary>
    /// PlotGraph object ScottPlot wrapper used for handling plotting for PlotGraph, including axis handling, tooling and custom functions/styling
    /// </summary>
    public class PlotGraph : CustomFormsPlot
    {
        //ScottPlot Plots

        //Scatter plots (lines)
        private List<ScatterPlot> sPlotY = null;
        private List<ScatterPlot> sPlotZ = null;

        //Signal plots (faster lines)
        private List<SignalPlotXY> signalPlotY = null;
        private List<SignalPlotXY> signalPlotZ = null;

        //Analysis tooling data
        private List<SplitPoints> baseData = null;              //Base data used for analysis, when empty the first data in the plot will automatically be the base data
        private int view;                                       //Query view information
        private int plot;                                       //Query plot information
        private int ImpedanceNumber = 0;                        //Impedance base analysis data number
        private List<int> ImpedanceNumbers = new List<int>();

        //graph drawing thresholds
        private const int SignalThreshold = 1;                  //Threshold at which we switch to signal plot
        private const int DISABLE_MOUSOVER_POINT_THRESHOLD = 1; //Threshold at which mouseover is disabled (more performant)

        //Transform factors for projected data
        private double xPrefixPower = 0;
        private double yPrefixPower = 0;
        private double zPrefixPower = 0;

        //Prefixes related to last transform (used to return data)
        private string xPrefix = "";
        private string yPrefix = "";
        private string zPrefix = "";

        //Plot metadata
        private string PlotTitle = "";
        private string XTitle = "";
        private string YTitle = "";
        private string Y2Title = "";
        private string XUnit = "";
        private string YUnit = "";
        private string ZUnit = "";
        private string XLabel = "";
        private string YLabel = "";
        private string ZLabel = "";

        //Plot state flags
        public bool Empty;
        public bool StopMouseover;
        private bool impedance;
        private bool showFit;
        private bool combined;
        private bool PlotIsEmpty;
        private bool Fitting;
        private bool ContainsMouse;
        private bool multiPlot;
        private bool ShowX;
        private bool OnlyY;
        private bool OnlyZ;
        private bool noZData;
        private bool SetProjectionStyle;
        private bool timeColumnX;
        private bool shiftPoints;
        private bool disableMouseOver;
        private bool processingMouseOver;
        private bool pointsTransformed;
        private readonly bool ChangeCrosshairLabelColours;

        //Mouse tooling objects
        private Annotation topleftField;
        private Tooltip tooltip;
        private MarkerPlot HighlightedPoint;
        private Crosshair crossHair;

        //Cached minimum and maximum X per plot line
        private Dictionary<int, double> MinPoints = new Dictionary<int, double>();
        private Dictionary<int, double> MaxPoints = new Dictionary<int, double>();

        //Last highlighted point information
        private int savedPlotIndex = -1;
        private int LastHighlightedIndex = -1;
        private int LastHighlightedLine = -1;

        //Mouseover settings
        private readonly int minimumMouseoverMSDelta = 30;
        private readonly bool MouseOverEnabled = true;
        private DateTime lastMouseoverTime = DateTime.MinValue;

        public PlotMetaData MetaData = new PlotMetaData();

        //Colours
        private readonly Color YColour = Color.Black;               //Colour of Y data
        private readonly Color ZColour = Color.Green;               //Colour of Z data
        private readonly Color AxisColour = Color.Black;            //Colour of (tickers on) axis
        private readonly Color[] ColourArray = new Color[] {        //Set colour array used in combined plotting, emulates LabView colours
            Color.Black, Color.Green, Color.Red, Color.Blue,Color.Gray,Color.Black, Color.Navy, Color.Purple, Color.Teal, Color.Maroon, Color.Silver,Color.LimeGreen, Color.FromArgb(0,128,128),Color.Fuchsia,Color.Aqua,Color.LightGray
        };

        /// <summary>
        /// Plot styling object, holding ScottPlot 'MarkerShape' and 'LineStyle'
        /// </summary>
        private struct PlotStyleObject
        {
            public MarkerShape markerShape;
            public float markerWidth;
            public LineStyle lineStyle;
            public float lineWidth;
        };
        private const float LineWidth = 1f;
        private const float MarkerWidth = 2f;

        //Nearest point result object, used internally for finding nearest point in multiple plots
        private struct NearestPointResult {
            public Coordinate Coordinate;
            public bool Y;
            public int PlotIndex;
            public bool Signal;
            public int PointIndex;
        }

        /// <summary>
        /// Plot type - Scatter (lines) or Signal (faster, can improve performance significantly with large datasets, though limited X plottings)
        /// </summary>
        private enum PlotType : int
        {
            Scatter = 0,
            Signal = 1,
        }
        private PlotType plotType = PlotType.Scatter;

        private PlotStyleObject FitStyle = new PlotStyleObject() { lineStyle = LineStyle.None, lineWidth = 0, markerShape = MarkerShape.openCircle, markerWidth = MarkerWidth };
        private PlotTypeStyleTypes plotTypeStyle = PlotTypeStyleTypes.Lines;
        //Graph projection mode - Lines, Lines&Dots, Dots, Special(1), Special(2); Scatter and Signal described as well
        private readonly Dictionary<PlotTypeStyleTypes, PlotStyleObject> ProjectionToStyle
            = new Dictionary<PlotTypeStyleTypes, PlotStyleObject>
            {
                {
                    PlotTypeStyleTypes.Lines,
                    new PlotStyleObject{ lineStyle = LineStyle.Solid, lineWidth=LineWidth, markerShape =  MarkerShape.none, markerWidth = 0}
                },
                {
                    PlotTypeStyleTypes.LinesDots,
                    new PlotStyleObject{ lineStyle = LineStyle.Solid, lineWidth=LineWidth, markerShape =  MarkerShape.filledCircle, markerWidth = MarkerWidth }
                },
                {
                    PlotTypeStyleTypes.Dots,
                    new PlotStyleObject{ lineStyle = LineStyle.None, lineWidth=LineWidth, markerShape =  MarkerShape.filledCircle, markerWidth = MarkerWidth}
                },
                {
                    PlotTypeStyleTypes.Special,
                    new PlotStyleObject{ lineStyle = LineStyle.DashDot, lineWidth=LineWidth, markerShape =  MarkerShape.filledDiamond, markerWidth = MarkerWidth}
                },
                {
                    PlotTypeStyleTypes.Special2,
                    new PlotStyleObject{ lineStyle = LineStyle.DashDotDot, lineWidth=LineWidth, markerShape =  MarkerShape.eks, markerWidth = MarkerWidth }
                },
                {
                    PlotTypeStyleTypes.Sig,
                    new PlotStyleObject{ lineStyle = LineStyle.Solid, lineWidth=LineWidth, markerShape =  MarkerShape.none, markerWidth = MarkerWidth }
                },
                {
                    PlotTypeStyleTypes.Harmonics,
                    new PlotStyleObject{ lineStyle = LineStyle.None, lineWidth=LineWidth, markerShape =  MarkerShape.openSquare, markerWidth = MarkerWidth }
                },
            };

        /// <summary>
        /// Create PlotGraph object
        /// </summary>
        internal PlotGraph() {
            Setup();
        }

        /// <summary>
        /// Setup function, splitten for ease of use/readability
        /// </summary>
        private void Setup() {
            AxisConfig();       //Configure axis
            CreateMouseObjects(); //Create mouse tooling objects (highlight)
            SetConfig();    //Create plot configuration, mainly performance settings
            SetMouseFunctions(); //Link mouse functions (custom handling for crosshair results)
        }

        /// <summary>
        /// Axis configuration
        /// </summary>
        private void AxisConfig() {
            //Create grid and edit styling of axis ticks
            Plot.YAxis2.MajorGrid
                (color: Color.FromArgb(20, 0, 0, 0), lineStyle: LineStyle.None);
            Plot.YAxis.MajorGrid
                (color: Color.FromArgb(40, 0, 0, 0), lineStyle: LineStyle.Dot);
            Plot.XAxis.MajorGrid
                (color: Color.FromArgb(40, 0, 0, 0), lineStyle: LineStyle.Solid);
            Plot.XAxis.Color(AxisColour);
            Plot.YAxis.Color(AxisColour);

            Plot.RightAxis.Color(AxisColour);

            Plot.XAxis.TickLabelFormat(FormatTimeFormal);
            Plot.RightAxis.IsVisible = true;
            Plot.RightAxis.Ticks(true);
        }

        /// <summary>
        /// Create mouse tooling objects (highlight)
        /// </summary>
        private void CreateMouseObjects() {
            //Add highlighted point (red point besides the crosshair)
            HighlightedPoint = Plot.AddPoint(0, 0);
            HighlightedPoint.Color = Color.Red;
            HighlightedPoint.MarkerSize = 10;
            HighlightedPoint.MarkerShape = MarkerShape.openCircle;
            HighlightedPoint.IsVisible = false;
        }

        /// <summary>
        /// Specify plot configurations
        /// </summary>
        private void SetConfig() {
            Configuration.UseRenderQueue = true;                            //Better performance for certain types of plotting, i.e. signal plots
            Configuration.AllowDroppedFramesWhileDragging = true;           //Allow dropped frames while dragging (performance)
            Configuration.AltLeftClickDragZoom = true;                      //Allow alt + left mouse click to zoom
            Configuration.QualityConfiguration.MouseInteractiveDragged  = RenderType.LowQualityThenHighQualityDelayed; //better performance when using the mouse
            Configuration.QualityConfiguration.MouseWheelScrolled       = RenderType.LowQualityThenHighQualityDelayed; //better performance on zoom
            Configuration.QualityConfiguration.AutoAxis                 = RenderType.LowQualityThenHighQualityDelayed; //Minor performance improvement for zoom/refresh
        }

        /// <summary>
        /// Create new mouse tooling (crosshair and tooltip)
        /// </summary>
        private void CreateCrosshair()
        {
            //Create custom crosshair object
            crossHair = Plot.AddCrosshair(0, 0);
            crossHair.HorizontalLine.PositionFormatter = CrosshairPositionFormatter;  //formatter for crosshair
            crossHair.LineColor = AxisColour;                                           //colour of the crosshair
            crossHair.HorizontalLine.PositionLabelFont.Family = FontFamily.GenericMonospace; //monospace just looks better
            crossHair.VerticalLine.PositionLabelFont.Family = FontFamily.GenericMonospace;

            if (ChangeCrosshairLabelColours)
            {
                //Provide NEW colour to the axis label of the crosshair
                crossHair.HorizontalLine.PositionLabelBackground = AxisColour;
                crossHair.VerticalLine.PositionLabelBackground = AxisColour;
            }
            else
            {
                //Provide Y COLOUR to the axis label of the crosshair
                crossHair.HorizontalLine.PositionLabelBackground = Color.White;
                crossHair.VerticalLine.PositionLabelBackground = Color.White;

                crossHair.HorizontalLine.PositionLabelFont.Color = Color.Black;
                crossHair.VerticalLine.PositionLabelFont.Color = Color.Black;
            }
        }

        /// <summary>
        /// Create new tooltip object (with custom styling)
        /// </summary>
        private void CreateTextField()
        {
            topleftField = Plot.AddAnnotation("", Alignment.UpperLeft);
            topleftField.Font.Color = Color.Black;
            topleftField.BackgroundColor = Color.LightSteelBlue;
            topleftField.BorderColor = Color.Black;
        }

        /// <summary>
        /// Struct containing X,Y,Z data and graph type + some extra metadata
        /// </summary>
        public struct GraphData
        {
            public double[] X;
            public double[] Y;
            public double[] Z;

            public string XTitle;
            public string YTitle;
            public string ZTitle;
            public string Title;

            public bool ZGraph;
        }

        /// <summary>
        /// Return X,Y,Z,(title,unit) data from Plot
        /// </summary>
        /// <returns>X,Y,Z,(title,unit) data</returns>
        public GraphData GetData()
        {
            List<double> X = new List<double>();
            List<double> Y = new List<double>();
            List<double> Z = new List<double>();

            //Return data based on plot types
            if (plotType == PlotType.Scatter)
            {
                if (sPlotY != null)
                {
                    for (int i = 0; i < sPlotY.Count; i++)
                    {
                        var plot = sPlotY[i];

                        // The stored points were divided by 10^power when plotted; multiplying by
                        // the same power gives back the original values, e.g. 2.5 with power 3
                        // returns 2500.
                        X.AddRange(plot.Xs.Select((x) => x * Math.Pow(10, xPrefixPower)));
                        Y.AddRange(plot.Ys.Select((x) => x * Math.Pow(10, yPrefixPower)));

                        // Z is only filled for lines that have a matching Z line at the same
                        // index, so Z may end up shorter than X and Y.
                        if (sPlotZ != null && sPlotZ.Count > i)
                        {
                            Z.AddRange(sPlotZ[i].Ys.Select((x) => x * Math.Pow(10, zPrefixPower)));
                        }
                    }
                }
            }
            else
            {
                if (signalPlotY != null)
                {
                    for (int i = 0; i < signalPlotY.Count; i++)
                    {
                        var plot = signalPlotY[i];

                        X.AddRange(plot.Xs.Select((x) => x * Math.Pow(10, xPrefixPower)));
                        Y.AddRange(plot.Ys.Select((x) => x * Math.Pow(10, yPrefixPower)));

                        if (signalPlotZ != null && signalPlotZ.Count > i)
                        {
                            Z.AddRange(signalPlotZ[i].Ys.Select((x) => x * Math.Pow(10, zPrefixPower)));
                        }
                    }
                }
            }

            // The titles carry the base units without prefix because the returned data has been
            // scaled back.
            return new GraphData()
            {
                Title = PlotTitle,
                XTitle = XLabel + " (" + XUnit + ")",
                YTitle = YLabel + " (" + YUnit + ")",
                ZTitle = ZLabel + " (" + ZUnit + ")",
                X = X.ToArray(),
                Y = Y.ToArray(),
                Z = Z.ToArray(),
                ZGraph = OnlyZ
            };
        }

        /// <summary>
        /// (Internal) Return X and Y,(Z) data from Plot
        /// </summary>
        /// <returns>X,Y,(Z) data from Plot</returns>
        private List<(List<double> X, List<double> Y, List<double> Z)> GetCorrectData()
        {
            // Each entry holds one line in original units; Z is an empty list when the line has no
            // Z partner.
            List<(List<double> X, List<double> Y, List<double> Z)> retVal
                = new List<(List<double> X, List<double> Y, List<double> Z)>();

            //Return data for plot based on plot type
            if (plotType == PlotType.Scatter)
            {
                if (sPlotY != null)
                {
                    for (int i = 0; i < sPlotY.Count; i++)
                    {

                        // Fit lines added by ApplyPolynomial are listed in AnalysisPlots and are
                        // left out, so a new fit never runs on an earlier fit.
                        if (!AnalysisPlots.Contains(i))
                        {
                            List<double> Xs = new List<double>();
                            List<double> Ys = new List<double>();
                            List<double> Zs = new List<double>();
                            var plot = sPlotY[i];

                            Xs.AddRange(plot.Xs.Select((x) => x * Math.Pow(10, xPrefixPower)));
                            Ys.AddRange(plot.Ys.Select((x) => x * Math.Pow(10, yPrefixPower)));

                            if (sPlotZ != null && sPlotZ.Count > i)
                            {
                                Zs.AddRange(sPlotZ[i].Ys.Select((x) => x * Math.Pow(10, zPrefixPower)));
                            }
                            retVal.Add((Xs, Ys, Zs));
                        }
                    }
                }
            }
            else
            {
                if (signalPlotY != null)
                {
                    for (int i = 0; i < signalPlotY.Count; i++)
                    {
                        if (!AnalysisPlots.Contains(i))
                        {

                            List<double> Xs = new List<double>();
                            List<double> Ys = new List<double>();
                            List<double> Zs = new List<double>();
                            var plot = signalPlotY[i];

                            Xs.AddRange(plot.Xs.Select((x) => x * Math.Pow(10, xPrefixPower)));
                            Ys.AddRange(plot.Ys.Select((x) => x * Math.Pow(10, yPrefixPower)));

                            if (signalPlotZ != null && signalPlotZ.Count > i)
                            {
                                Zs.AddRange(signalPlotZ[i].Ys.Select((x) => x * Math.Pow(10, zPrefixPower)));
                            }
                            retVal.Add((Xs, Ys, Zs));
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Refresh graph, i.e. refresh ScottPlot (reapply projection styling when needed)
        /// </summary>
        public void RefreshGraph()
        {
            // The projection is applied on the first refresh after a clear; later refreshes keep
            // the styles already set.
            if (!SetProjectionStyle)
            {
                SetProjection(this.plotTypeStyle);
            }

            Refresh(false, false);
        }

        /// <summary>
        /// Helper function to format timespans (hours/mins) neatly
        /// </summary>
        /// <param name="seconds">Seconds (time)</param>
        /// <returns>Time in hh:mm:ss layout</returns>
        private static string FormatTimeFormal(double seconds)
        {
            // Days are shown only from one day on and hours only from one hour on, e.g. 3725 s
            // gives 01:02:05 and 59 s gives 00:59.
            TimeSpan t = TimeSpan.FromSeconds(seconds);

            StringBuilder result = new StringBuilder();
            if (t.TotalDays >= 1)
                result.Append($"{t.Days:D1}d:");
            if (t.TotalHours >= 1)
                result.Append($"{t.Hours:D2}:");
            result.Append($"{t.Minutes:D2}:{t.Seconds:D2}");

            return result.ToString();
        }

        //Related to transformations we need custom position formatters for our axis, crosshair and values handled by label axis
        /// <summary>
        /// Formatting a value with 3 decimals
        /// </summary>
        /// <param name="number">Decimal to format</param>
        /// <returns>String of number with 3 decimals</returns>
        public static string PositionFormatterCrosshair(double number)
        {
            return number.ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatting a value with 1 decimal
        /// </summary>
        /// <param name="number">Decimal to format</param>
        /// <returns>String of number with 1 decimal</returns>
        public static string PositionFormatterAxis(double number)
        {
            return number.ToString("N1", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatting a value with 3 decimals
        /// </summary>
        /// <param name="number">Decimal to format</param>
        /// <returns>String of number with 3 decimals</returns>
		public static string CrosshairPositionFormatter(double number)
		{
            return number.ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formatting a value with 1 decimal
        /// </summary>
        /// <param name="number">Decimal to format</param>
        /// <returns>String of number with 1 decimal</returns>
        public static string TimePositionFormatter(double number)
        {
            return number.ToString("N1", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Helper function for scatter plots, get tooltip values of points at designated line, plot and point
        /// </summary>
        /// <param name="lineIndex">Line index in plot</param>
        /// <param name="plotIndex">Plot index of plots</param>
        /// <param name="pointIndex">Point index of point in line</param>
        /// <returns>String with point data for tooltip</returns>
        private string GetScatterHoverText(int lineIndex,int plotIndex, int pointIndex)
        {
            string Xtext = null, Ytext = null;
            // Impedance plots with frequency X take the X text from the base data, which holds the
            // unscaled values.
            if (impedance && XUnit == "Hz")
            {
                //Base data / plot
                int plotValid = multiPlot ? ImpedanceNumbers[plotIndex] : 0;

                //Handle base impedance values (on X / Y axis)
                if (baseData.Count >= plotValid)
                {
                    if(baseData[plotValid].x.Count >= pointIndex)
                    {
                        Xtext = (baseData[plotValid].x[pointIndex]).ToString("F3");
                        Xtext += " (" + (Fitting ? XTitle : XUnit) + ")";
                    }
                }
            }
            else if (timeColumnX)
            {
                // Time X is shown as hh:mm:ss without prefix, matching the axis ticks.
                Xtext = FormatTimeFormal(sPlotY[plotIndex].Xs[pointIndex]) ?? "";
                    Xtext += " (" + (Fitting ? XTitle : XUnit )+ ")";
            }
            else
            {
                // The offset is added back so shifted lines show their real X value.
                Xtext = PositionFormatterCrosshair(sPlotY[plotIndex].Xs[pointIndex] + sPlotY[plotIndex].OffsetX) ?? "";
                Xtext += " (" + (Fitting ? XTitle : xPrefix + XUnit) + ")";
            }

            if (impedance && YUnit == "Degrees")
            {
                //Base data / plot
                int plotValid = multiPlot ? ImpedanceNumbers[plotIndex] : 0;

                //Handle base impedance values (on X / Y axis)
                if (baseData.Count >= plotValid)
                {
                    if(baseData[plotValid].x.Count >= pointIndex)
                    {
                        Ytext = (baseData[plotValid].y[pointIndex]).ToString("F3");
                        // The phase text is read from baseData y, while the check above tests x,
                        // so both lists must have the same length.
                        Ytext += " (" + (!OnlyZ ? (Fitting ? YTitle : yPrefix + YUnit) : (zPrefix + ZUnit)) + ")";
                    }
                }
            }
            else if (lineIndex == 1)
            {
                // lineIndex 1 selects the left axis line; any other value reads the Z line at the
                // same index.
                Ytext = PositionFormatterCrosshair(sPlotY[plotIndex].Ys[pointIndex]) ?? "";
                Ytext += " (" + (!OnlyZ ? (Fitting ? YTitle : yPrefix + YUnit) : (zPrefix + ZUnit)) + ")";
            }
            else
            {
                Ytext = PositionFormatterCrosshair(sPlotZ[plotIndex].Ys[pointIndex]) + "  (" + zPrefix + ZUnit + ")";
            }

            return Xtext + "\n" + Ytext;
        }

        /// <summary>
        /// Helper function for signal plots, get tooltip values of points at designated line, plot and point
        /// </summary>
        /// <param name="lineIndex">Line index in plot</param>
        /// <param name="plotIndex">Plot index of plots</param>
        /// <param name="pointIndex">Point index of point in line</param>
        /// <returns>String with point data for tooltip</returns>
        private string GetSignalHoverText(int lineIndex, int plotIndex, int pointIndex)
        {
            string Xtext;
            if (timeColumnX)
            {
                Xtext = FormatTimeFormal(signalPlotY[plotIndex].Xs[pointIndex]) ?? "";
                Xtext += " (" + (Fitting ? XTitle : XUnit) + ")";
            }
            else
            {
                Xtext = PositionFormatterCrosshair(signalPlotY[plotIndex].Xs[pointIndex] + signalPlotY[plotIndex].OffsetX) ?? "";
                Xtext += " (" + (Fitting ? XTitle : xPrefix + XUnit) + ")";
            }

            string Ytext;
            if (lineIndex == 1)
            {
                Ytext = PositionFormatterCrosshair(signalPlotY[plotIndex].Ys[pointIndex]) ?? "";
                Ytext += " (" + (!OnlyZ ? (Fitting ? YTitle : yPrefix + YUnit) : (zPrefix + ZUnit)) + ")";
            }
            else
            {
                Ytext = PositionFormatterCrosshair(signalPlotZ[plotIndex].Ys[pointIndex]) + "  (" + zPrefix + ZUnit + ")";
            }

            return Xtext + "\n" + Ytext;
        }

        /// <summary>
        /// Set fit projection, optimized for analysis graphs (colours as well)
        /// </summary>
        /// <param name="projection">Graph projection mode - Lines, Lines&Dots, Dots, Special(1), Special(2)</param>
        internal void SetFitProjection(PlotTypeStyleTypes projection)
        {
            PlotStyleObject projectionStyle = ProjectionToStyle[projection];

            if (sPlotY != null)
            {
                for (int i = 0; i < sPlotY.Count; i++)
                {
                    var plot = sPlotY[i];
                    if (plot != null)
                    {
                        // Under showFit, lines at even indices get the open circle fit style and
                        // odd ones the chosen projection.
                        if (i % 2 == 0)
                        {
                            plot.MarkerShape = FitStyle.markerShape;
                            plot.MarkerLineWidth = FitStyle.markerWidth;
                            plot.LineStyle = FitStyle.lineStyle;
                            plot.LineWidth = (double)FitStyle.lineWidth;
                        }
                        else
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;
                        }

                        if (combined)
                        {
                            plot.LineColor = this.ColourArray[(i) % this.ColourArray.Length];
                            plot.MarkerColor = this.ColourArray[(i) % this.ColourArray.Length];
                        }
                    }
                }
            }

            if (sPlotZ != null)
            {
                for (int i = 0; i < sPlotZ.Count; i++)
                {
                    var plot = sPlotZ[i];
                    if (plot != null)
                    {
                        if (i % 2 == 0)
                        {
                            plot.MarkerShape = FitStyle.markerShape;
                            plot.MarkerLineWidth = FitStyle.markerWidth;
                            plot.LineStyle = FitStyle.lineStyle;
                            plot.LineWidth = (double)FitStyle.lineWidth;
                        }
                        else
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;
                        }

                        if (combined)
                        {
                            // In combined single plots the Z colour is shifted by one so a Z line
                            // does not take the colour of its Y line.
                            plot.LineColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                            plot.MarkerColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper function to easily change plot projection style (lines, dots, etc.)
        /// </summary>
        /// <param name="projection">Graph projection mode - Lines, Lines&Dots, Dots, Special(L2)</param>
        internal void SetProjection(PlotTypeStyleTypes projection)
        {
            PlotStyleObject projectionStyle = ProjectionToStyle[projection];

            this.plotTypeStyle = projection;
            this.SetProjectionStyle = true;

            if (showFit)
            {
                SetFitProjection(projection);
            }
            else
            {
                if (sPlotY != null)
                {
                    for (int i = 0; i < sPlotY.Count; i++)
                    {
                        var plot = sPlotY[i];
                        if (plot != null)
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;

                            if (combined)
                            {
                                plot.LineColor = this.ColourArray[(i) % this.ColourArray.Length];
                                plot.MarkerColor = this.ColourArray[(i) % this.ColourArray.Length];
                            }
                        }
                    }
                }

                if (sPlotZ != null)
                {
                    for (int i = 0; i < sPlotZ.Count; i++)
                    {
                        var plot = sPlotZ[i];
                        if (plot != null)
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;

                            if (combined)
                            {
                                plot.LineColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                                plot.MarkerColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                            }
                        }
                    }
                }


                if (signalPlotY != null)
                {
                    for (int i = 0; i < signalPlotY.Count; i++)
                    {
                        var plot = signalPlotY[i];
                        if (plot != null)
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;

                            if (combined)
                            {
                                plot.LineColor = this.ColourArray[(i) % this.ColourArray.Length];
                                plot.MarkerColor = this.ColourArray[(i) % this.ColourArray.Length];
                            }
                        }
                    }
                }

                if (signalPlotZ != null)
                {
                    for (int i = 0; i < signalPlotZ.Count; i++)
                    {
                        var plot = signalPlotZ[i];
                        if (plot != null)
                        {
                            plot.MarkerShape = projectionStyle.markerShape;
                            plot.MarkerLineWidth = projectionStyle.markerWidth;
                            plot.LineStyle = projectionStyle.lineStyle;
                            plot.LineWidth = (double)projectionStyle.lineWidth;

                            if (combined)
                            {
                                plot.LineColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                                plot.MarkerColor = this.ColourArray[(multiPlot ? (i) : (i + 1)) % this.ColourArray.Length];
                            }
                        }
                    }
                }
            }

            //Do not repaint when EMPTY
            if (!Empty)
            {
                Dock = DockStyle.Fill;
                this.RefreshGraph();
            }
        }

        /// <summary>
        /// Handle graph titles, used to restore titles when needed (amount of rows in GraphPanel)
        /// </summary>
        /// <param name="dropdownProjection">Dropdown projection mode (combined, all graphs, etc.)</param>
        /// <param name="graphCount">Amount of graphs (rows)</param>
        public void HandleTitles(DropdownProjection dropdownProjection, int graphCount)
        {
            // The font shrinks as rows grow, e.g. 1 row gives (29/29)*16 = 16 and 20 rows give
            // (10/29)*16 = 5.5, which is raised to the minimum 10.
            int thisFont = Math.Max(10, (int)(((30 - graphCount) / 29d) * 16));
            switch (dropdownProjection)
            {
                case DropdownProjection.separate:
                case DropdownProjection.separatedual:
                    Plot.XAxis.IsVisible = true;
                    Plot.YAxis.IsVisible = true;
                    Plot.YAxis2.AxisLabel.IsVisible = !this.noZData;
                    Plot.YAxis2.AxisTicks.IsVisible = !this.noZData;

                    Plot.XAxis.Label(XTitle, size: thisFont);
                    Plot.LeftAxis.Label(YTitle, size: thisFont);

                    Plot.LeftAxis.Color(Color.Black);
                    Plot.RightAxis.Label(Y2Title, size: thisFont);
                    Plot.RightAxis.Color(Color.Green);
                    Plot.RightAxis.AxisLabel.IsVisible = !this.noZData;

                    Plot.XAxis2.Label
                        (PlotTitle, Color.Black, size: thisFont, bold: true);

                    break;
                case DropdownProjection.combined:

                    // Combined plots show one left axis label, Y or Z, because lines from several
                    // sources share the graph.
                    Plot.XAxis.IsVisible = true;
                    Plot.YAxis2.AxisLabel.IsVisible = false;
                    Plot.YAxis2.AxisTicks.IsVisible = false;
                    Plot.LeftAxis.Label(
                        OnlyY ? YTitle :
                        (OnlyZ ? Y2Title : ""),
                        size: thisFont);
                    Plot.RightAxis.Label("");

                    //Restore X axis and remove title from XAxis2
                    if (ShowX)
                    {
                        Plot.XAxis.Label
                        (XTitle, size: thisFont);
                    }
                    else
                    {
                        Plot.XAxis.Label
                        ("");
                        Plot.XAxis2.Label
                        (PlotTitle, Color.Black, size: thisFont, bold: true);
                    }
                    break;
                case DropdownProjection.combineddual:
                default:
                    break;
            }

            // Above 16 rows the axes are hidden because there is no room for them.
            if (graphCount > 16)
            {
                
                Plot.XAxis.IsVisible = false;
                Plot.LeftAxis.IsVisible = false;
                Plot.RightAxis.IsVisible = false;
                
            }
            else
            {
                Plot.XAxis.IsVisible = true;
                Plot.LeftAxis.IsVisible = true;
                // The right axis is shown again only when both Y and Z are drawn.
                if (!OnlyY && !OnlyZ)
                {
                    Plot.RightAxis.IsVisible = true;
                }
                Plot.XAxis.RecalculateAxisSize();
                Plot.YAxis.RecalculateAxisSize();
                Plot.YAxis2.RecalculateAxisSize();
            }
        }

        /// <summary>
        /// Set titles (incl. unit) for X,Y,Z
        /// </summary>
        /// <param name="XLabel">Label of X</param>
        /// <param name="XUnit">Unit of X</param>
        /// <param name="YLabel">Label of Y</param>
        /// <param name="YUnit">Unit of Y</param>
        /// <param name="ZLabel">Label of Z</param>
        /// <param name="ZUnit">Unit of Z</param>
        public void SetTitles(string XLabel, string XUnit, string YLabel, string YUnit, string ZLabel, string ZUnit)
        {
            if (XLabel != null)
            {
                if (XUnit != "")
                {
                    this.XUnit = XUnit;
                    this.XLabel = XLabel;
                    if (timeColumnX)
                    {
                        XTitle = XLabel + " (" + XUnit + ")";
                    }
                    else
                    {
                        // The title includes the prefix chosen by TransformPoints, so that must
                        // run first, as SetPlotSettings does.
                        XTitle = XLabel + " (" + xPrefix + XUnit + ")";
                    }
                }
                else if (XLabel != "")
                {
                    XTitle = XLabel;
                    this.XUnit = XUnit;
                    this.XLabel = XLabel;
                }
                else
                {
                    this.XUnit = "";
                    this.XLabel = "";
                    XTitle = "";
                }
            }
            if (YLabel != null)
            {
                if (YUnit != "")
                {
                    this.YUnit = YUnit;
                    this.YLabel = YLabel;
                    this.YTitle = YLabel + " (" + yPrefix + YUnit + ")";
                }
                else if (YLabel != "")
                {
                    // An empty unit keeps the previous YUnit and YLabel values and only changes
                    // the title.
                    YTitle = YLabel;
                }
                else
                {
                    this.YUnit = "";
                    this.YLabel = "";
                    YTitle = "";
                }
            }
            if (ZLabel != null)
            {
                Y2Title = ZLabel;
                if (ZUnit != "")
                {
                    this.ZUnit = ZUnit;
                    this.ZLabel = ZLabel;
                    Y2Title = ZLabel + " (" + zPrefix + ZUnit + ")";
                }
                else if (ZLabel != "")
                {
                    Y2Title = ZLabel;
                }
                else
                {
                    this.ZUnit = "";
                    this.ZLabel = "";
                    Y2Title = "";
                }
            }
        }

        //helper classes for handling mouseover

        /// <summary>
        /// Helper function for finding minimum X of a line in a (scatter) plot wherein the plot has been translated (prefix)
        /// </summary>
        /// <param name="plotNumber">Plot number</param>
        /// <returns>Minimum X of a line in scatter plot (translated if needed)</returns>
        private double GetMinPoint(int plotNumber)
        {
            // MinPoints caches the first computed X minimum per line index; ClearPlot resets the
            // cache, and a line replaced at the same index keeps the old value.
            if (plotType == PlotType.Scatter)
            {
                if (sPlotY != null && sPlotY.Count > plotNumber)
                {
                    if(!MinPoints.ContainsKey(plotNumber))
                    {
                        MinPoints.Add(plotNumber, sPlotY[plotNumber].Xs.Min());
                    }
                    return MinPoints[plotNumber];
                }
            }

            return 0;
        }

        /// <summary>
        /// Helper function for finding the minimum X of a multi (or single) (scatter) plot wherein the plot has been translated (prefix)
        /// </summary>
        /// <returns>Minimum X of a line in scatter plot (translated if needed)</returns>
        private double GetMinPointMin()
        {
            if(shiftPoints)
            {
                if(MinPoints.Count == 0)
                {
                    return 0;
                }
                // When lines are shifted, the largest shifted minimum is used, so out of range
                // means left of the line that starts latest.
                var last = MinPoints.OrderBy(kvp => kvp.Value + sPlotY[kvp.Key].OffsetX).LastOrDefault();
                return last.Value + sPlotY[last.Key].OffsetX;
            }
            else
            {
                if (MinPoints.Values.Count > 0)
                {
                    return MinPoints.Values.Min();
                }
            }

            return 0;
        }

        /// <summary>
        /// Helper function for finding maximum X of a line in a (scatter) plot wherein the plot has been translated (prefix)
        /// </summary>
        /// <param name="plotNumber">Plot number</param>
        /// <returns>Maximum X of a line in scatter plot (translated if needed)</returns>
        private double GetMaxPoint(int plotNumber)
        {
            if (plotType == PlotType.Scatter)
            {
                if (sPlotY != null && sPlotY.Count > plotNumber)
                {
                    if (!MaxPoints.ContainsKey(plotNumber))
                    {
                        MaxPoints.Add(plotNumber, sPlotY[plotNumber].Xs.Max());
                    }
                    return MaxPoints[plotNumber];
                }
            }
            else
            {
                if (plotType == PlotType.Signal)
                {
                    if (signalPlotY != null && signalPlotY.Count > plotNumber)
                    {
                        if (!MaxPoints.ContainsKey(plotNumber))
                        {
                            // For signal lines the cached maximum is the point count, not an X
                            // value.
                            MaxPoints.Add(plotNumber, signalPlotY[plotNumber].Ys.Length);
                        }
                        return MaxPoints[plotNumber];
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Helper function for finding maximum X of a multi (or single) (scatter) plot wherein the plot has been translated (prefix)
        /// </summary>
        /// <returns>Maximum X of a line in scatter plot (translated if needed)</returns>
        private double GetMaxPointMax()
        {
            if (shiftPoints)
            {
                // This checks MinPoints rather than MaxPoints; an empty MaxPoints with a non empty
                // MinPoints makes LastOrDefault return key 0.
                if (MinPoints.Count == 0)
                {
                    return 0;
                }
                var last = MaxPoints.OrderBy(kvp => kvp.Value + sPlotY[kvp.Key].OffsetX).LastOrDefault();
                return last.Value + sPlotY[last.Key].OffsetX;
            }
            else
            {
                if (MaxPoints.Values.Count > 0)
                {
                    return MaxPoints.Values.Max();
                }
            }

            return 0;
        }

        /// <summary>
        /// Detirmine best translation power to reach factor closest to 10^0
        /// </summary>
        /// <param name="pointList">List of coordinates to evaluate</param>
        /// <returns>Best translation power/letter combination</returns>
        private (double power, string letter) GetTransformFactor(List<double> pointList)
        {
            // Returns power 0 and no prefix for null, empty or all-zero data, so the data stays
            // unscaled.
            if (pointList == null || pointList.Count == 0)
            {
                return (0, "");
            }

            //We should know which number has the largest impact on intensity
            double minValue = pointList.Min();
            double maxValue = pointList.Max();
            // The value with the largest absolute size picks the prefix, e.g. min -0.004 and max
            // 0.002 give target -0.004, log10 about -2.4, so power -3 and "m".
            double target = Math.Abs(minValue) > Math.Abs(maxValue) ? minValue : maxValue;

            if (target == 0)
            {
                return (0, "");
            }

            //Calculate the magnitude using logarithm base 10
            double magnitude = Math.Log10(Math.Abs(target));

            //Determine the appropriate power and letter based on the magnitude
            if (magnitude >= 12)
            {
                return (12, "T");
            }
            else if (magnitude >= 9)
            {
                return (9, "G");
            }
            else if (magnitude >= 6)
            {
                return (6, "M");
            }
            else if (magnitude >= 3)
            {
                return (3, "k");
            }
            else if (magnitude >= 0)
            {
                return (0, "");
            }
            else if (magnitude >= -3)
            {
                return (-3, "m");
            }
            else if (magnitude >= -6)
            {
                return (-6, "µ");
            }
            else if (magnitude >= -9)
            {
                return (-9, "n");
            }
            return (-12, "p");
        }

        /// <summary>
        /// Transform points from point list in function by power (10^x)
        /// </summary>
        /// <param name="points">List of points to transform.</param>
        /// <param name="factor">Power of factor to transform points (10^x)</param>
        private void TransformData(List<double> points, double factor)
        {
            // factor is a power of ten here, e.g. -3 turns into 0.001, so passing the negated
            // prefix power divides by the prefix.
            factor = Math.Pow(10, factor);
            
            for (int i = 0; i < (points.Count); i++)
            {
                points[i] *= factor;
            }
            return;
        }

        //Set mouse functions

        /// <summary>
        /// Set base mouse movement functions (mainly for moving mouse)
        /// </summary>
        private void SetMouseFunctions() {
            //On mouse move (after mouse start moving and 'entering' graph)
            MouseMove += new MouseEventHandler((object sender, MouseEventArgs e) => {
                HandleMouseOver(sender, e);
            });

            //On mouse leave graph
            MouseLeave += new EventHandler((object s, EventArgs e) =>
            {
                MouseLeaveFunction();
            });

            //On mouse enter graph
            MouseEnter += new EventHandler((object s, EventArgs e) =>
            {
                MouseEnterFunction();
            });
        }

        /// <summary>
        /// On mouse enters graph
        /// </summary>
        private void MouseEnterFunction()
        {
            ContainsMouse = true;
            ShowMouseOverFunctionality();

            //Refresh to show 'hidden' objects
            RefreshGraph();
        }

        /// <summary>
        /// On mouse leaves graph
        /// </summary>
        private void MouseLeaveFunction()
        {
            ContainsMouse = false;
            HideMouseOverFunctionality();

            //Refresh to hide objects
            RefreshGraph();
        }

        /// <summary>
        /// Show mouse tooling when refreshing graph '(un)pausing while ContainsMouse' or entering graph
        /// </summary>
        private void ShowMouseOverFunctionality()
        {
            // The tooling is added to the plot again because leaving the graph removed it.
            if(crossHair != null)
            {
                //Re-Add crosshair without triggering mouse tracking
                crossHair.IsVisible = true;
                Plot.Add(crossHair);
            }

            if(topleftField != null)
            {
                //Re-Add topleftField without triggering mouse tracking
                topleftField.IsVisible = true;
                Plot.Add(topleftField);
            }

            if (tooltip != null)
            {
                tooltip.IsVisible = true;
                Plot.Add(tooltip);
            }
        }

        /// <summary>
        /// Hide mouse tooling when refreshing graph or leaving graph
        /// </summary>
        private void HideMouseOverFunctionality()
        {
            // The plottables are removed rather than only hidden, so that autoscaling ignores
            // them.
            if (crossHair != null)
            {
                //Disable highlight point and crosshair
                Plot.Remove(crossHair);
                crossHair.IsVisible = false;
                HighlightedPoint.IsVisible = false;
            }

            if (topleftField != null)
            {
                //Remove top left field
                Plot.Remove(topleftField);
                topleftField.IsVisible = false;
            }

            if(tooltip != null)
            {
                Plot.Remove(tooltip);
                tooltip.IsVisible = false;
            }
        }

        /// <summary>
        /// Handle mouse over
        /// </summary>
        private void HandleMouseOver()
        {
            // This overload is not connected to the mouse events set up here; those call the
            // overload that takes event arguments.
            if (!MouseOverEnabled || StopMouseover || PlotIsEmpty || disableMouseOver)
            {
                return;
            }
            if (!ContainsMouse)
            {
                MouseEnterFunction();
            }

            //Raise boolean to avoid 'mouseleave'
            if (processingMouseOver)
            {
                return;
            }
            processingMouseOver = true;

            //Initial mouse values
            (double mouseX, double mouseY) = GetMouseCoordinates();
            double xValue = 0, yValue = 0;
            int pointIndex = 0;
            double newY = 0, newZ = 0;

            int point2Index = 0;
            int lineIndex = -1;
            int line2Index = -1;
            int plotIndex = 0;
            double translatedZ = 0;

            //Clamp to axis for display
            double clampedMouseX = RalvaBex.ToolHandling.ToolHandler.Clamp(mouseX, Plot.XAxis.Dims.Min, Plot.XAxis.Dims.Max);
            double clampedMouseY = RalvaBex.ToolHandling.ToolHandler.Clamp(mouseY, Plot.YAxis.Dims.Min, Plot.YAxis.Dims.Max);

            //Clamp Y range using min max range, example: (-10n+10k)/20k = 0.5
            double mouseRange = ((-Plot.YAxis.Dims.Min) + clampedMouseY) / Plot.YAxis.Dims.Span;

            //Best Y distance value, default 10 to ensure signalPlot(s) can still register
            double bestYDistance = 10d;

            //Check if mouse is out of range
            bool outOfRange = mouseX < GetMinPointMin();
            bool outOfRangeFurther = mouseX > GetMaxPointMax();

            //Use the Z plot data for the tooltip text
            bool useZ = false;

            //Axis of the selected line (1: Y axis, 2: Z axis)
            int axisLine;

            //Translate point when multiplots are added
            HashSet<(int, int)> keyPair = new HashSet<(int, int)>();
            int count = -1;

            //---------------------------------------------------
            //Scatter plot handling (Y and Z axis)
            if (plotType == PlotType.Scatter &&
                sPlotY?.Count > 0 && sPlotY[0] != null &&
                sPlotZ?.Count > 0 && sPlotZ[0] != null)
            {
                //In range (default)
                if (outOfRange)
                {
                    //Hover at the start
                    (xValue, yValue, pointIndex) = sPlotY[0].GetPointNearestX(clampedMouseX - sPlotY[0].OffsetX);
                    keyPair.Add((0, pointIndex));
                }
                else if (outOfRangeFurther)
                {
                    //Hover at the end
                    (xValue, yValue, pointIndex) = sPlotY[sPlotY.Count - 1].GetPointNearestX(clampedMouseX - sPlotY[sPlotY.Count - 1].OffsetX);
                    plotIndex = sPlotY.Count - 1;

                    keyPair.Add((sPlotY.Count - 1, pointIndex));
                }
                else
                {
                    for (int i = 0; i < sPlotY.Count; i++)
                    {
                        // A line is a candidate only when the mouse X, after removing the line's
                        // offset, lies inside its cached X range; lines that do not cover the
                        // mouse X are skipped.
                        if (GetMinPoint(i) <= (clampedMouseX - sPlotY[i].OffsetX) && (clampedMouseX - sPlotY[i].OffsetX) <= GetMaxPoint(i))
                        {
                            (xValue, yValue, pointIndex) = sPlotY[i].GetPointNearestX(clampedMouseX - sPlotY[i].OffsetX);
                            plotIndex = i;
                            count = sPlotY[i].Xs.Length;
                            keyPair.Add((i, pointIndex));
                        }
                    }
                }

                //Loop through all pointPairs to find nearest Y point-distance
                foreach ((int lineId, int pointId) in keyPair)
                {
                    if (sPlotY[lineId].Ys.Length > pointIndex)
                    {
                        double possibleXDistance = (-Plot.YAxis.Dims.Min + sPlotY[lineId].Ys[pointId]) / Plot.YAxis.Dims.Span;
                        double yDistance = Math.Abs(mouseRange - possibleXDistance);
                        // Using >= lets later lines win ties, and the Z loop runs second, so on
                        // equal distance the Z line is chosen.
                        if (bestYDistance >= yDistance)
                        {
                            bestYDistance = yDistance;
                            line2Index = -1;
                            lineIndex = (int) lineId;
                            xValue = sPlotY[lineId].Xs[pointId];
                            yValue = sPlotY[lineId].Ys[pointId];
                        }
                    }
                }

                foreach ((int lineId, int pointId) in keyPair)
                {
                    if ((sPlotZ[lineId].Ys.Length > pointIndex))
                    {
                        // Z values are measured against the right axis, so Y and Z lines compare
                        // on screen height rather than raw value.
                        double possibleXDistance = (-Plot.YAxis2.Dims.Min + sPlotZ[lineId].Ys[pointId]) / Plot.YAxis2.Dims.Span;
                        double yDistance = Math.Abs(mouseRange - possibleXDistance);
                        if (bestYDistance >= yDistance)
                        {
                            bestYDistance = yDistance;
                            lineIndex = -1;
                            line2Index = (int) lineId;
                            xValue = sPlotZ[lineId].Xs[pointId];
                            yValue = sPlotZ[lineId].Ys[pointId];
                        }
                    }
                }

                //Handle if Y has been used
                if (lineIndex > -1)
                {
                    plotIndex = lineIndex;
                    yValue = sPlotY[lineIndex].Ys[pointIndex];
                    axisLine = 1;
                }
                else if (line2Index > -1)
                {
                    //Handle if Z has been used
                    plotIndex = line2Index;
                    yValue = sPlotZ[line2Index].Ys[pointIndex];
                    axisLine = 2;
                }
                else
                {
                    //Invalid case
                    axisLine = 1;
                }

                //Translate Z value range back to this yValue
                translatedZ = (-Plot.YAxis2.Dims.Min + yValue) / Plot.YAxis2.Dims.Span * Plot.YAxis.Dims.Span + Plot.YAxis.Dims.Min;
            }
            else if (plotType == PlotType.Signal &&
                signalPlotY?.Count > 0 && signalPlotY[0] != null &&
                signalPlotZ?.Count > 0 && signalPlotZ[0] != null)
            {
                //---------------------------------------------------
                //Signal plot handling (Y and Z axis)

                //Base point
                (xValue, yValue, pointIndex) = signalPlotY[0].GetPointNearestX(clampedMouseX);
                if (outOfRange)
                {
                    //Hover at the start
                    (xValue, yValue, pointIndex) = signalPlotY[0].GetPointNearestX(clampedMouseX);
                    keyPair.Add((0, pointIndex));
                }
                else if (outOfRangeFurther)
                {
                    //Hover at the end
                    (xValue, yValue, pointIndex) = signalPlotY[signalPlotY.Count - 1].GetPointNearestX(clampedMouseX);
                    plotIndex = signalPlotY.Count - 1;

                    keyPair.Add((signalPlotY.Count - 1, pointIndex));
                }
                else
                {
                    for (int i = 0; i < signalPlotY.Count; i++)
                    {
                        if(count < signalPlotY[i].Ys.Length)
                        {
                            (xValue, yValue, pointIndex) = signalPlotY[i].GetPointNearestX(clampedMouseX);
                            plotIndex = i;
                            count = signalPlotY[i].Ys.Length;
                        }
                        keyPair.Add((i, pointIndex));
                    }
                }

                //Loop through all pointPairs to find nearest Y point-distance
                foreach ((int lineId, int pointId) in keyPair)
                {
                    if (signalPlotY[lineId].Ys.Length > pointIndex)
                    {
                        double possibleXDistance = (-Plot.YAxis.Dims.Min + signalPlotY[lineId].Ys[pointId]) / Plot.YAxis.Dims.Span;
                        double yDistance = Math.Abs(mouseRange - possibleXDistance);
                        if (bestYDistance >= yDistance)
                        {
                            bestYDistance = yDistance;
                            line2Index = -1;
                            lineIndex = (int) lineId;
                            yValue = signalPlotY[lineId].Ys[pointId];
                        }
                    }
                }

                foreach ((int lineId, int pointId) in keyPair)
                {
                    if (signalPlotZ[lineId].Ys.Length > pointIndex)
                    {
                        double possibleXDistance = (-Plot.YAxis2.Dims.Min + signalPlotZ[lineId].Ys[pointId]) / Plot.YAxis2.Dims.Span;
                        double yDistance = Math.Abs(mouseRange - possibleXDistance);
                        if (bestYDistance >= yDistance)
                        {
                            bestYDistance = yDistance;
                            lineIndex = -1;
                            line2Index = (int) lineId;
                            yValue = signalPlotZ[lineId].Ys[pointId];
                        }
                    }
                }

                //Handle if Y has been used
                if (lineIndex > -1)
                {
                    plotIndex = lineIndex;
                    yValue = signalPlotY[lineIndex].Ys[pointIndex];
                    axisLine = 1;
                }
                else if (line2Index > -1)
                {
                    //Handle if Z has been used
                    plotIndex = line2Index;
                    yValue = signalPlotZ[line2Index].Ys[pointIndex];
                    axisLine = 2;
                }
                else
                {
                    //Revert to first plotted graph to allow mousehover anyway
                    axisLine = 1;
                    plotIndex = 0;
                }

                //Translate Z value range back to this yValue
                translatedZ = (-Plot.YAxis2.Dims.Min + yValue) / Plot.YAxis2.Dims.Span * Plot.YAxis.Dims.Span + Plot.YAxis.Dims.Min;
            }
            else
            {
                //---------------------------------------------------
                //Single axis plot handling

                if (plotType == PlotType.Scatter)
                {
                    if (sPlotY != null && sPlotY.Count > 0)
                    {
                        if (outOfRange)
                        {
                            //Hover at the start
                            (xValue, yValue, pointIndex) = sPlotY[0].GetPointNearestX(clampedMouseX - sPlotY[0].OffsetX);
                            keyPair.Add((0, pointIndex));
                        }
                        else if (outOfRangeFurther)
                        {
                            //Hover at the end
                            (xValue, yValue, pointIndex) = sPlotY[sPlotY.Count-1].GetPointNearestX(clampedMouseX - sPlotY[sPlotY.Count-1].OffsetX);
                            plotIndex = sPlotY.Count - 1;
                            keyPair.Add((sPlotY.Count-1, pointIndex));
                        }
                        else
                        {
                            for (int i = 0; i < sPlotY.Count; i++)
                            {
                                if(GetMinPoint(i) <= (clampedMouseX - sPlotY[i].OffsetX) && (clampedMouseX - sPlotY[i].OffsetX) <= GetMaxPoint(i))
                                {
                                    (xValue, yValue, pointIndex) = sPlotY[i].GetPointNearestX(clampedMouseX - sPlotY[i].OffsetX);
                                    plotIndex = i;
                                    count = sPlotY[i].Xs.Length;
                                    keyPair.Add((i, pointIndex));
                                }
                            }
                        }

                        foreach ((int lineId, int pointId) in keyPair)
                        {
                            double possibleXDistance = (-Plot.YAxis.Dims.Min + sPlotY[lineId].Ys[pointId]) / Plot.YAxis.Dims.Span;
                            double yDistance = Math.Abs(mouseRange - possibleXDistance);
                            if (bestYDistance >= yDistance)
                            {
                                bestYDistance = yDistance;
                                lineIndex = (int)lineId;
                                pointIndex = pointId;
                                xValue = sPlotY[lineId].Xs[pointId];
                                yValue = sPlotY[lineId].Ys[pointId];
                            }
                        }
                        //Handle if Y has been used
                        if (lineIndex > -1)
                        {
                            plotIndex = lineIndex;
                            yValue = sPlotY[lineIndex].Ys[pointIndex];
                        }
                        else
                        {
                            //Invalid case
                            plotIndex = 0;
                        }
                    }
                    else if (sPlotZ != null)
                    {
                        useZ = true;
                        if (outOfRange)
                        {
                            //Hover at the start
                            (xValue, yValue, pointIndex) = sPlotZ[0].GetPointNearestX(clampedMouseX - sPlotZ[0].OffsetX);
                            keyPair.Add((0, pointIndex));
                        }
                        else if (outOfRangeFurther)
                        {
                            //Hover at the end
                            (xValue, yValue, pointIndex) = sPlotZ[sPlotZ.Count-1].GetPointNearestX(clampedMouseX - sPlotZ[sPlotZ.Count -1].OffsetX);
                            plotIndex = sPlotZ.Count - 1;
                            keyPair.Add((sPlotZ.Count-1, pointIndex));
                        }
                        else
                        {
                            for (int i = 0; i < sPlotY.Count; i++)
                            {
                                if (GetMinPoint(i) <= (clampedMouseX - sPlotZ[0].OffsetX) && (clampedMouseX - sPlotZ[0].OffsetX) <= GetMaxPoint(i))
                                {
                                    if (count < sPlotZ[i].Xs.Length)
                                    {
                                        (xValue, yValue, pointIndex) = sPlotZ[i].GetPointNearestX(clampedMouseX - sPlotZ[0].OffsetX);
                                        plotIndex = i;
                                        count = sPlotZ[i].Xs.Length;
                                    }
                                    keyPair.Add((i, pointIndex));
                                }

                            }
                        }

                        foreach ((int lineId, int pointId) in keyPair)
                        {
                            if (sPlotZ[lineId].Ys.Length > point2Index)
                            {
                                double possibleXDistance = (-Plot.YAxis2.Dims.Min + sPlotZ[lineId].Ys[pointId]) / Plot.YAxis2.Dims.Span;
                                double yDistance = Math.Abs(mouseRange - possibleXDistance);
                                if (bestYDistance >= yDistance)
                                {
                                    bestYDistance = yDistance;
                                    line2Index = (int)lineId;
                                    xValue = sPlotZ[lineId].Xs[pointId];
                                    yValue = sPlotZ[lineId].Ys[pointId];
                                }
                            }
                        }
                        //Handle if Z has been used
                        if (line2Index > -1)
                        {
                            plotIndex = line2Index;
                            (xValue, yValue) = (newY, sPlotZ[line2Index].Ys[pointIndex]);
                        }
                        else
                        {
                            //Invalid case
                            (xValue, yValue) = (newY, newZ);
                            plotIndex = 0;
                        }
                    }

                }
                else if (plotType == PlotType.Signal)
                {
                    //Base point
                    if (signalPlotY != null)
                    {
                        (xValue, yValue, pointIndex) = signalPlotY[0].GetPointNearestX(mouseX);
                    }
                    else if (signalPlotZ != null)
                    {
                        (xValue, yValue, pointIndex) = signalPlotZ[0].GetPointNearestX(mouseX);
                    }
                }

                axisLine = 1;
            }

            //Update crosshair metadata when analysis panel is open
            if (impedance)
            {
                // ImpedanceNumbers is indexed by plotIndex in multi plots, so the update runs only
                // when that index exists.
                if ((multiPlot && ImpedanceNumbers.Count > plotIndex)
                   || !multiPlot)
                {
                    PanelSigView sigView = PanelManager.GetDockPanel<PanelSigView>(Configs.DockPanelEnum.SigView);
                    // Plot and point numbers are passed one based.
                    sigView.UpdateSignalView(view, (multiPlot ? plotIndex + 1 : plot), pointIndex + 1, view, multiPlot ? ImpedanceNumbers[plotIndex] : ImpedanceNumber);
                }
            }

            //Handle crosshair (xValue) shift while in combined plot
            if (combined)
            {
                if (lineIndex != -1 || line2Index != -1)
                {
                    if (plotType != PlotType.Signal)
                    {
                        xValue = axisLine == 1 ?
                            (sPlotY[lineIndex].Xs[pointIndex] + sPlotY[lineIndex].OffsetX) :
                            (sPlotZ[line2Index].Xs[pointIndex] + sPlotZ[line2Index].OffsetX);
                    }
                }
            }

            HandleTooltips(pointIndex, axisLine, plotIndex, xValue, yValue, translatedZ, useZ);
            processingMouseOver = false;

        }

        /// <summary>
        /// Handle maintenance of tooltips (move/highlight etc.)
        /// </summary>
        /// <param name="pointIndex">The point index in plot</param>
        /// <param name="lineIndex">The axis of the line (1: Y axis, 2: Z axis)</param>
        /// <param name="plotIndex">The plot index in plot</param>
        /// <param name="pointX">The point X cluster coordinate, in graph</param>
        /// <param name="pointY">The point Y cluster coordinate, in graph</param>
        /// <param name="translatedZ">The point Z, but in Y coordinates, in graph</param>
        /// <param name="useZ">Shall we use the Z plot data for the text</param>
        private void HandleTooltips(int pointIndex, int lineIndex, int plotIndex, double pointX, double pointY, double translatedZ, bool useZ)
        {
            HighlightedPoint.X = pointX;
            HighlightedPoint.Y = lineIndex == 1 ? pointY : translatedZ;
            HighlightedPoint.IsVisible = true;

            //Set crosshair, tooltip, metadata when crosshair contains different point
            //also covers the case where the line changes to another unique plot
            if (LastHighlightedIndex != pointIndex || LastHighlightedLine != lineIndex || plotIndex != savedPlotIndex)
            {
                //Update saved parameters to avoid removal/adding unset ScottPlotUI objects
                savedPlotIndex = plotIndex;
                LastHighlightedIndex = pointIndex;
                LastHighlightedLine = lineIndex;

                //No mouse hover object? Recreate
                if(crossHair == null)
                {
                    CreateCrosshair();
                }
                crossHair.X = pointX;
                crossHair.Y = pointY;
                // The label is drawn on the right axis only for axis 2, the Z axis.
                crossHair.HorizontalLine.PositionLabelOppositeAxis = lineIndex - 1 > 0;

                //No mouse hover annotation? Recreate
                if(topleftField == null)
                {
                    CreateTextField();
                }

                //Set tooltip
                if(tooltip == null)
                {
                    tooltip = Plot.AddTooltip(" - ", pointX, lineIndex == 1 ? pointY : translatedZ);
                }

                tooltip.X = pointX;
                tooltip.Y = lineIndex == 1 ? pointY : translatedZ;

                //Set crosshair labels, format (move to axis when needed)

                //Set matching color
                SetCrosshairStyle(lineIndex, plotIndex);
                if (lineIndex > 1)
                {
                    crossHair.XAxisIndex = sPlotZ[plotIndex].XAxisIndex;
                    crossHair.YAxisIndex = sPlotZ[plotIndex].YAxisIndex;
                }
                else
                {
                    crossHair.XAxisIndex = sPlotY[plotIndex].XAxisIndex;
                    crossHair.YAxisIndex = sPlotY[plotIndex].YAxisIndex;
                }

                //Set big visibility box to show value
                topleftField.IsVisible = true;
                // The tooltip is hidden on plots up to 100 pixels high, where it would cover most
                // of the graph.
                tooltip.IsVisible = this.Size.Height > 100;

                //Set big visibility box text, format
                //Obtain point information
                string text = " - ";
                if (useZ)
                {
                    text = PositionFormatterCrosshair(sPlotZ[plotIndex].Xs[pointIndex] + sPlotZ[plotIndex].OffsetX) + " (" + XUnit + ")\n" +
                            PositionFormatterCrosshair(sPlotZ[plotIndex].Ys[pointIndex]) + " (" + (lineIndex == 1 ? YUnit : ZUnit) + ")";
                }
                else
                {
                    if (sPlotY != null && sPlotY.Count > plotIndex && sPlotY[plotIndex].Xs.Length > pointIndex)
                    {
                        //Text for scatter graphs
                        text = GetScatterHoverText(lineIndex, plotIndex, pointIndex);
                    }
                    else if (signalPlotY != null && signalPlotY.Count > plotIndex && signalPlotY[plotIndex].Ys.Length > pointIndex)
                    {
                        //Text for signal graphs
                        text = PositionFormatterCrosshair(signalPlotY[plotIndex].Ys[pointIndex] + signalPlotY[plotIndex].OffsetX) + " ("
                            + (lineIndex == 1 && !OnlyZ ? (Fitting ? YTitle : YUnit) : ZUnit) + ")";
                    }
                    else
                    {
                        //fixes null value
                        topleftField.IsVisible = false;
                        tooltip.IsVisible = false;
                    }
                }

                topleftField.Label = text;
                tooltip.Label = text;

                //Force refresh to allow mouseover, while cursor is in plot but not moving
                this.RefreshGraph();
            }
        }

        /// <summary>
        /// Set crosshair styling (colour)
        /// </summary>
        /// <param name="lineIndex">The axis of the line (1: Y axis, 2: Z axis)</param>
        /// <param name="plotIndex">The plot index in plot</param>
        private void SetCrosshairStyle(int lineIndex, int plotIndex)
        {
            if (lineIndex == 1)
            {
                if (plotType == PlotType.Signal)
                {
                    if (signalPlotY != null && signalPlotY.Count > plotIndex)
                    {
                        HighlightedPoint.Color = signalPlotY[plotIndex].LineColor;
                        crossHair.HorizontalLine.Color = signalPlotY[plotIndex].LineColor;
                        crossHair.VerticalLine.Color = signalPlotY[plotIndex].LineColor;

                        if (ChangeCrosshairLabelColours)
                        {
                            //Provide NEW colour to the axis label of the crosshair
                            crossHair.HorizontalLine.PositionLabelBackground = signalPlotY[plotIndex].LineColor;
                            crossHair.VerticalLine.PositionLabelBackground = signalPlotY[plotIndex].LineColor;
                        }
                    }
                }
                else if (plotType == PlotType.Scatter)
                {
                    if (sPlotY != null && sPlotY.Count > plotIndex)
                    {
                        HighlightedPoint.Color = sPlotY[plotIndex].LineColor;
                        crossHair.HorizontalLine.Color = sPlotY[plotIndex].LineColor;
                        crossHair.VerticalLine.Color = sPlotY[plotIndex].LineColor;

                        if (ChangeCrosshairLabelColours)
                        {
                            //Provide NEW colour to the axis label of the crosshair
                            crossHair.HorizontalLine.PositionLabelBackground = sPlotY[plotIndex].LineColor;
                            crossHair.VerticalLine.PositionLabelBackground = sPlotY[plotIndex].LineColor;
                        }
                    }
                }
            }
            else
            {
                if (plotType == PlotType.Signal)
                {
                    if (signalPlotZ != null && signalPlotZ.Count > plotIndex)
                    {
                        HighlightedPoint.Color = signalPlotZ[plotIndex].LineColor;
                        crossHair.HorizontalLine.Color = signalPlotZ[plotIndex].LineColor;
                        crossHair.VerticalLine.Color = signalPlotZ[plotIndex].LineColor;

                        if (ChangeCrosshairLabelColours)
                        {
                            //Provide NEW colour to the axis label of the crosshair
                            crossHair.HorizontalLine.PositionLabelBackground = signalPlotZ[plotIndex].LineColor;
                            crossHair.VerticalLine.PositionLabelBackground = signalPlotZ[plotIndex].LineColor;
                        }
                    }
                }
                else if (plotType == PlotType.Scatter)
                {
                    if (sPlotZ != null && sPlotZ.Count > plotIndex)
                    {
                        HighlightedPoint.Color = sPlotZ[plotIndex].LineColor;
                        crossHair.HorizontalLine.Color = sPlotZ[plotIndex].LineColor;
                        crossHair.VerticalLine.Color = sPlotZ[plotIndex].LineColor;

                        if (ChangeCrosshairLabelColours)
                        {
                            //Provide NEW colour to the axis label of the crosshair
                            crossHair.HorizontalLine.PositionLabelBackground = sPlotZ[plotIndex].LineColor;
                            crossHair.VerticalLine.PositionLabelBackground = sPlotZ[plotIndex].LineColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the point of a scatter plot nearest to the mouse on the X axis
        /// </summary>
        /// <param name="scatter">Scatter plot to search</param>
        /// <param name="mouseLocation">Mouse location in plot coordinates</param>
        /// <param name="maxDistance">Maximum X distance accepted</param>
        /// <returns>X, Y and index of the nearest point, zeros when out of reach</returns>
        private (double x, double y, int index) GetNearest(ScatterPlot scatter, Coordinate mouseLocation, float maxDistance = 15f)
        {
            logger.Debug($"> GetNearest X: {mouseLocation.X} Y: {mouseLocation.Y} MD: {maxDistance}");
            double maxDistanceSquared = maxDistance * maxDistance;
            double closestDistanceSquared = double.PositiveInfinity;
            int closestIndex = 0;

            //Only the X distance counts
            for (int i = 0; i < scatter.Xs.Length; i++)
            {
                double dx = scatter.Xs[i] - mouseLocation.X;
                double distanceSquared = dx * dx;
                if (distanceSquared <= closestDistanceSquared)
                {
                    closestDistanceSquared = distanceSquared;
                    closestIndex = i;
                }
            }
            logger.Debug($"< GetNearest I: {closestIndex} X: {scatter.Xs[closestIndex]} Y: {scatter.Ys[closestIndex]}");

            // Beyond maxDistance the result is (0, 0, 0), which cannot be told apart from a real
            // point at index 0 with value zero.
            if (closestDistanceSquared <= maxDistanceSquared)
            {
                return (scatter.Xs[closestIndex], scatter.Ys[closestIndex], closestIndex);
            }
            return (0, 0, 0);
        }

        /// <summary>
        /// Get the nearest point of every plot line, Z points are translated to the Y axis coordinates
        /// </summary>
        /// <param name="x">Mouse X pixel</param>
        /// <param name="y">Mouse Y pixel</param>
        /// <param name="baseImplementation">Use the ScottPlot nearest point search instead of the X distance search</param>
        /// <returns>List of nearest points</returns>
        private List<NearestPointResult> GetNearestPoints(float x, float y, bool baseImplementation = false)
        {
            //Mouse coordinates on the Y and on the Z axis
            (double mouseX, double mouseY) = Plot.GetCoordinate(x, y, 0, 0);
            (double mouseX2, double mouseY2) = Plot.GetCoordinate(x, y, 0, 1);

            List<NearestPointResult> results = new List<NearestPointResult>();

            if (sPlotY != null && sPlotY.Count > 0)
            {
                for (int i = 0; i < sPlotY.Count; i++)
                {
                    double pointX, pointY;
                    int pointIndex;
                    if (!baseImplementation)
                    {
                        (pointX, pointY, pointIndex) = GetNearest(sPlotY[i], new Coordinate(mouseX - sPlotY[i].OffsetX, mouseY), float.MaxValue);
                    }
                    else
                    {
                        (pointX, pointY, pointIndex) = sPlotY[i].GetPointNearest(mouseX - sPlotY[i].OffsetX, mouseY, 1d);
                    }
                    results.Add(new NearestPointResult() { Coordinate = new Coordinate(pointX + sPlotY[i].OffsetX, pointY), Y = true, PlotIndex = i, Signal = false, PointIndex = pointIndex });
                }
            }

            if (sPlotZ != null && sPlotZ.Count > 0)
            {
                for (int i = 0; i < sPlotZ.Count; i++)
                {
                    double pointX, pointY;
                    int pointIndex;
                    if (!baseImplementation)
                    {
                        (pointX, pointY, pointIndex) = GetNearest(sPlotZ[i], new Coordinate(mouseX2 - sPlotZ[i].OffsetX, mouseY2), float.MaxValue);
                    }
                    else
                    {
                        (pointX, pointY, pointIndex) = sPlotZ[i].GetPointNearest(mouseX2 - sPlotZ[i].OffsetX, mouseY2, 1d);
                    }

                    //Translate Z point to Y axis coordinates
                    (float pixelX, float pixelY) = Plot.GetPixel(pointX + sPlotZ[i].OffsetX, pointY, 0, 1);
                    (double translatedX, double translatedY) = Plot.GetCoordinate(pixelX, pixelY, 0, 0);
                    results.Add(new NearestPointResult() { Coordinate = new Coordinate(translatedX, translatedY), Y = false, PlotIndex = i, Signal = false, PointIndex = pointIndex });
                }
            }

            if (signalPlotY != null && signalPlotY.Count > 0)
            {
                for (int i = 0; i < signalPlotY.Count; i++)
                {
                    (double pointX, double pointY, int pointIndex) = signalPlotY[i].GetPointNearestX(mouseX - signalPlotY[i].OffsetX);
                    results.Add(new NearestPointResult() { Coordinate = new Coordinate(pointX + signalPlotY[i].OffsetX, pointY), Y = true, PlotIndex = i, Signal = true, PointIndex = pointIndex });
                }
            }

            if (signalPlotZ != null && signalPlotZ.Count > 0)
            {
                for (int i = 0; i < signalPlotZ.Count; i++)
                {
                    (double pointX, double pointY, int pointIndex) = signalPlotZ[i].GetPointNearestX(mouseX2 - signalPlotZ[i].OffsetX);

                    //Translate Z point to Y axis coordinates
                    (float pixelX, float pixelY) = Plot.GetPixel(pointX + signalPlotZ[i].OffsetX, pointY, 0, 1);
                    (double translatedX, double translatedY) = Plot.GetCoordinate(pixelX, pixelY, 0, 0);
                    results.Add(new NearestPointResult() { Coordinate = new Coordinate(translatedX, translatedY), Y = false, PlotIndex = i, Signal = true, PointIndex = pointIndex });
                }
            }

            return results;
        }

        /// <summary>
        /// Perform all mouse tooling updates during mouse movement
        /// </summary>
        /// <param name="sender">Sender (handled by the mouse movement action)</param>
        /// <param name="e">Mouse movement event (includes new mouse coordinates)</param>
        private void HandleMouseOver(object sender, MouseEventArgs e)
        {
            logger.Debug("> HandleMouseOver");

            //Handle moving while ContainsMouse is false
            //(while GraphPanel is hidden or mouseover enabled after mouse entered graph)
            if (!ContainsMouse)
            {
                this.MouseEnterFunction();
            }

            //Raise boolean to avoid 'mouseleave'
            if (processingMouseOver)
            {
                return;
            }

            //Limit Mouseover update interval
            if (lastMouseoverTime + TimeSpan.FromMilliseconds(minimumMouseoverMSDelta) > DateTime.Now)
            {
                return;
            }
            lastMouseoverTime = new DateTime(DateTime.Now.Ticks);

            // The flag is cleared in the catch and after it, so an exception never leaves the
            // mouseover blocked.
            processingMouseOver = true;

            try
            {
                float x = e.Location.X;
                float y = e.Location.Y;

                processingMouseOver = true;

                //Get nearest points
                List<NearestPointResult> nearestPoints = GetNearestPoints(x, y, false);

                //Calculate 'used' coordinates
                (double mouseX, double mouseY) = Plot.GetCoordinate(x, y, this.Plot.BottomAxis.AxisIndex, this.Plot.LeftAxis.AxisIndex);

                //Distance between mouse and point
                bool valid = false;
                double Radius = double.MaxValue;
                NearestPointResult BestResult = new NearestPointResult();

                //Loop through points and handle events
                for (int i = 0; i < nearestPoints.Count; i++)
                {
                    // Non finite coordinates come from lines with NaN points and are skipped.
                    if (nearestPoints[i].Coordinate.IsFinite())
                    {
                        // Distance is measured in left axis coordinates; Z points were moved to
                        // this scale in GetNearestPoints so they compete with Y points.
                        double pointRadius = nearestPoints[i].Coordinate.Distance(new Coordinate(mouseX, mouseY));
                        if (pointRadius < Radius)
                        {
                            valid = true;
                            Radius = pointRadius;
                            //Found new minimum, save structure
                            BestResult = nearestPoints[i];
                        }
                    }
                }

                //Motion did not apply to any point
                if (valid)
                {
                    UpdateMouseOverObjects(BestResult);

                    //Update crosshair metadata when analysis panel is open
                    if (impedance)
                    {
                        if ((multiPlot && ImpedanceNumbers.Count > BestResult.PlotIndex)
                            || !multiPlot)
                        {
                            PanelSigView sigView = PanelManager.GetDockPanel<PanelSigView>(Configs.DockPanelEnum.SigView);
                            sigView.UpdateSignalView(view, (multiPlot ? BestResult.PlotIndex + 1 : plot), BestResult.PointIndex + 1, view, multiPlot ? ImpedanceNumbers[BestResult.PlotIndex] : ImpedanceNumber);
                        }
                    }
                }
            }
            catch (Exception)
            {
                processingMouseOver = false;
            }

            processingMouseOver = false;
            logger.Debug("< HandleMouseOver Handeled");
        }

        /// <summary>
        /// Update all mouse tooling elements
        /// </summary>
        /// <param name="nearestPoint">Point of interest</param>
        private void UpdateMouseOverObjects(NearestPointResult nearestPoint)
        {
            logger.Debug("> UpdateMouseOverObjects");
            //Temporary fix to adjust y2 axis position
            var movedCoord = nearestPoint.Coordinate;
            if (!nearestPoint.Y)
            {
                (float pixelX, float pixelY) = this.Plot.GetPixel(
                    nearestPoint.Coordinate.X, nearestPoint.Coordinate.Y
                    , xAxisIndex: this.Plot.BottomAxis.AxisIndex,
                    yAxisIndex: this.Plot.LeftAxis.AxisIndex);
                (var newX, var newY) = this.Plot.GetCoordinate(pixelX, pixelY
                    , xAxisIndex: this.Plot.BottomAxis.AxisIndex,
                    yAxisIndex: this.Plot.RightAxis.AxisIndex);
                movedCoord = new Coordinate(newX, newY);
            }

            //Recreate crosshair if missing
            if (crossHair == null)
            {
                CreateCrosshair();
            }

            //Recreate highlight if missing
            if (!Plot.GetPlottables().Contains(crossHair))
            {
                Plot.Add(crossHair);
            }

            crossHair.IsVisible = true;

            //Set x coordinate formatter depending on timeXcolumn
            if (timeColumnX)
            {
                crossHair.VerticalLine.PositionFormatter = FormatTimeFormal;
            }
            else
            {
                crossHair.VerticalLine.PositionFormatter = CrosshairPositionFormatter;
            }

            //Recreate tooltip field if missing
            if (topleftField == null)
            {
                CreateTextField();
            }
            topleftField.IsVisible = true;

            //Set highlight styling
            crossHair.XAxisIndex = Plot.BottomAxis.AxisIndex;
            // The crosshair and highlight follow the axis of the chosen line so their positions
            // match the converted coordinate.
            crossHair.YAxisIndex = (nearestPoint.Y ? Plot.LeftAxis.AxisIndex : Plot.RightAxis.AxisIndex);
            HighlightedPoint.IsVisible = true;
            HighlightedPoint.XAxisIndex = Plot.BottomAxis.AxisIndex;
            HighlightedPoint.YAxisIndex = (nearestPoint.Y ? Plot.LeftAxis.AxisIndex : Plot.RightAxis.AxisIndex);

            crossHair.IsVisible = true;
            // For Z points the horizontal label moves to the right axis.
            crossHair.HorizontalLine.PositionLabelOppositeAxis = !nearestPoint.Y;

            if (nearestPoint.Signal)
            {
                //Apply different colour code accordingle to signalPlotting used
                crossHair.VerticalLine.LineColor = (
                    nearestPoint.Y ? signalPlotY[nearestPoint.PlotIndex].LineColor : signalPlotZ[nearestPoint.PlotIndex].LineColor);
                crossHair.HorizontalLine.LineColor = (
                    nearestPoint.Y ? signalPlotY[nearestPoint.PlotIndex].LineColor : signalPlotZ[nearestPoint.PlotIndex].LineColor);

                if (ChangeCrosshairLabelColours)
                {
                    //Provide NEW colour to the axis label of the crosshair
                    crossHair.HorizontalLine.PositionLabelBackground = (
                        nearestPoint.Y ? signalPlotY[nearestPoint.PlotIndex].LineColor : signalPlotZ[nearestPoint.PlotIndex].LineColor);
                    crossHair.VerticalLine.PositionLabelBackground = (
                        nearestPoint.Y ? signalPlotY[nearestPoint.PlotIndex].LineColor : signalPlotZ[nearestPoint.PlotIndex].LineColor);
                }

                HighlightedPoint.Color = (
                        nearestPoint.Y ? signalPlotY[nearestPoint.PlotIndex].LineColor : signalPlotZ[nearestPoint.PlotIndex].LineColor);
            }
            else
            {
                //Apply different colour code accordingle to signalPlotting used
                crossHair.VerticalLine.LineColor = (
                    nearestPoint.Y ? sPlotY[nearestPoint.PlotIndex].LineColor : sPlotZ[nearestPoint.PlotIndex].LineColor);
                crossHair.HorizontalLine.LineColor = (
                    nearestPoint.Y ? sPlotY[nearestPoint.PlotIndex].LineColor : sPlotZ[nearestPoint.PlotIndex].LineColor);
                if (ChangeCrosshairLabelColours)
                {
                    //Provide NEW colour to the axis label of the crosshair
                    crossHair.HorizontalLine.PositionLabelBackground = (
                        nearestPoint.Y ? sPlotY[nearestPoint.PlotIndex].LineColor : sPlotZ[nearestPoint.PlotIndex].LineColor);
                    crossHair.VerticalLine.PositionLabelBackground = (
                        nearestPoint.Y ? sPlotY[nearestPoint.PlotIndex].LineColor : sPlotZ[nearestPoint.PlotIndex].LineColor);
                }

                HighlightedPoint.Color = (
                    nearestPoint.Y ? sPlotY[nearestPoint.PlotIndex].LineColor : sPlotZ[nearestPoint.PlotIndex].LineColor);
            }

            double offset = nearestPoint.Signal ? signalPlotY[nearestPoint.PlotIndex].OffsetX : sPlotY[nearestPoint.PlotIndex].OffsetX;
            // The offset is cleared because the nearest point coordinate already includes the
            // line's OffsetX.
            offset = 0;

            //Move highlight and crosshair to point
            HighlightedPoint.X = movedCoord.X + offset;
            HighlightedPoint.Y = movedCoord.Y;

            crossHair.X = movedCoord.X + offset;
            crossHair.Y = movedCoord.Y;

            //Update text field with point coordinates
            string text = " - ";
            if (!nearestPoint.Y)
            {
                if (sPlotZ != null && sPlotZ.Count > nearestPoint.PlotIndex && sPlotZ[nearestPoint.PlotIndex].Xs.Length > nearestPoint.PointIndex)
                {
                    //Text for scatter graphs
                    text = GetScatterHoverText(2, nearestPoint.PlotIndex, nearestPoint.PointIndex);
                }
                else if (signalPlotZ != null && signalPlotZ.Count > nearestPoint.PlotIndex && signalPlotZ[nearestPoint.PlotIndex].Ys.Length > nearestPoint.PointIndex)
                {
                    //Text for signal graphs
                    text = GetSignalHoverText(2, nearestPoint.PlotIndex, nearestPoint.PointIndex);
                }
                else
                {
                    topleftField.IsVisible = false;
                }
            }
            else
            {
                if (sPlotY != null && sPlotY.Count > nearestPoint.PlotIndex && sPlotY[nearestPoint.PlotIndex].Xs.Length > nearestPoint.PointIndex)
                {
                    //Text for scatter graphs
                    text = GetScatterHoverText(nearestPoint.Y ? 1 : 2, nearestPoint.PlotIndex, nearestPoint.PointIndex);
                }
                else if (signalPlotY != null && signalPlotY.Count > nearestPoint.PlotIndex && signalPlotY[nearestPoint.PlotIndex].Ys.Length > nearestPoint.PointIndex)
                {
                    //Text for signal graphs
                    text = GetSignalHoverText(nearestPoint.Y ? 1 : 2, nearestPoint.PlotIndex, nearestPoint.PointIndex);
                }
                else
                {
                    topleftField.IsVisible = false;
                }
            }

            topleftField.Label = text;

            logger.Debug("> UpdateMouseOverObjects Refresh");
            this.RefreshGraph();
            logger.Debug("< UpdateMouseOverObjects");
        }

        /// <summary>
        /// Plot point data (no plot be found/provided))
        /// </summary>
        /// <param name="title">Plot title</param>
        public void PlotEmpty(string title)
        {
            this.PlotTitle = title.Length > 0 ? title : "No data";
            this.XTitle = "";
            this.YTitle = "";
            this.Y2Title = "";
            this.PlotIsEmpty = true;
        }

        /// <summary>
        /// Set basic plot settings (title, isempty etc.)
        /// </summary>
        /// <param name="q">Query with point information</param>
        /// <param name="plots">Number of plots</param>
        private void SetBasePlotSettings(Query q, int plots)
        {
            //This is used in internals and externals, 'empty' plot tells if we shall (not) update the plot with new data
            this.PlotIsEmpty = false;

            //Set plot info within query
            this.plot = plots;

            //Set plot indicator flags (resets for this plot)
            impedance = false;
            multiPlot = false;

            this.view = q.View;
        }

        /// <summary>
        /// Set display plot settings
        /// </summary>
        /// <param name="q">Query with point information</param>
        /// <param name="showX">Show X value on all graphs (axis and masking ON/OFF)</param>
        /// <param name="onlyY">Only plot Y axis</param>
        private void SetDisplayPlotSettings(Query q, bool showX = false, bool onlyY = false, bool onlyZ = false)
        {
            this.ShowX = showX;
            // OnlyY is forced on when Z is the units parameter, or for YY/ZZ impedance plots of
            // frequency against magnitude and phase, so such queries never get a right axis even
            // if the caller passed onlyY false.
            this.OnlyY = onlyY || q.Z == Column.Zero || ((q.ImpedancePlotType == ImpedancePlotType.YY || q.ImpedancePlotType == ImpedancePlotType.ZZ) && (q.X == Column.Frequency && q.Y == Column.ZAbs &&  q.Z == Column.Phase));
            this.OnlyZ = onlyZ;
            // noZData hides the right axis labels and ticks in HandleTitles and stops
            // PlotMultiPoints from creating Z lines; it must be computed after OnlyY, which it
            // reads.
            this.noZData = q.SkipY2 || q.Z == Column.Zero || OnlyY;

            combined = (
                q.DropdownProjection == DropdownProjection.combineddual ||
                q.DropdownProjection == DropdownProjection.combined
                );

            //Set minor log to allow Axis2 for EIS visualization
            if (q.X == Column.Frequency)
            {
                // Frequency data uses minor log ticks; the data itself is not changed to
                // logarithms here.
                Plot.XAxis.MinorLogScale(true, true, 10);

                //ScottPlot _guesses_ whether we plot log10 axis
                //When phase or magnitude is included, this must be true
                //Since the minor mode has been set, the plot shall not guess this value (and thus ignore this property)
                if (q.Y == Column.ZAbs || q.Z == Column.Phase ||
                    q.Y == Column.Z1 || q.Z == Column.Z2)
                {
                    impedance = true;
                }
            }
        }

        /// <summary>
        /// Set transform plot settings (translation), used to handle translations in Y when adding new plots (combined mode)
        /// </summary>
        /// <param name="q">Query with point information</param>
        private void SetTransformPlotSettings(Query q)
        {
            //shift points
            shiftPoints = combined && q.X != Column.Frequency && (q.X != Column.Time || q.Z != Column.Zero) && q.Y != Column.ac_timestamp;
        }

        /// <summary>
        /// Set graph titles (XYZ, labels and unit)
        /// </summary>
        /// <param name="q">Query with point information</param>
        /// <param name="title">Title of plot</param>
        private void SetTitlePlotSettings(Query q, string title, string yOverrideLabel = "", string yOverrideUnit = "")
        {
            //set plot title and titles
            this.PlotTitle = title;

            //Set bool for time data (used for crosshair and axis formatting)
            this.timeColumnX = (q.X == Column.Time);
            if (q.X == Column.Time)
            {
                Plot.XAxis.TickLabelFormat(FormatTimeFormal);
            }
            else
            {
                Plot.XAxis.TickLabelFormat(PositionFormatterAxis);
            }

            //Set graph titles (label and unit)
            string xLabel = ColumnConfig.columnLabels[q.X];
            // Missing units turn into empty strings, so the titles have no empty brackets.
            string xUnit = string.IsNullOrEmpty(ColumnConfig.columnToUnitLabelDictionary[q.X]) ? "" : ColumnConfig.columnToUnitLabelDictionary[q.X];
            string yLabel = (yOverrideLabel != "" ? yOverrideLabel : (ColumnConfig.columnLabels[q.Y] ?? ""));

            string yUnit = (yOverrideUnit != "" ? yOverrideUnit : string.IsNullOrEmpty(ColumnConfig.columnToUnitLabelDictionary[q.Y]) ? "" : ColumnConfig.columnToUnitLabelDictionary[q.Y]);
            string zLabel = ColumnConfig.columnLabels[q.Z];
            string zUnit = string.IsNullOrEmpty(ColumnConfig.columnToUnitLabelDictionary[q.Z]) ? "" : ColumnConfig.columnToUnitLabelDictionary[q.Z];

            SetTitles(xLabel, xUnit, yLabel, yUnit, zLabel, zUnit);
        }

        /// <summary>
        /// Set plot type settings, fit specific
        /// </summary>
        /// <param name="q">Query with point information</param>
        private void SetFitPlotSettings(Query q)
        {
            Fitting = (
                q.Y == Column.Fdn1
                );

            showFit = (q.DataType == DataType.gEISFit);
        }

        /// <summary>
        /// Set plot type settings, based on query
        /// </summary>
        /// <param name="q">Query with point information</param>
        /// <param name="title">Title of plot</param>
        /// <param name="plots">Number of plots</param>
        private void SetPlotSettings(Query q, string title, int plots, SplitPoints points,
            bool showX = false, bool onlyY = false, bool onlyZ = false,
            string yOverrideLabel = "", string yOverrideUnit = "")
        {
            //Set library-wide meta settings
            SetBasePlotSettings(q, plots);

            //Set display settings
            SetDisplayPlotSettings(q, showX, onlyY, onlyZ);

            //Set transform settings
            TransformPoints(q, points);
            SetTransformPlotSettings(q);

            //Set title settings
            SetTitlePlotSettings(q, title, yOverrideLabel, yOverrideUnit);

            //Set special fit settings
            SetFitPlotSettings(q);
        }

        /// <summary>
        /// Set plot type settings, based on query
        /// </summary>
        /// <param name="q">Query with point information</param>
        /// <param name="title">Title of plot</param>
        /// <param name="plots">Number of plots</param>
        private void SetPlotSettings(Query q, string title, int plots, SplitPoints[] points,
            bool showX = false, bool onlyY = false, bool onlyZ = false,
            string yOverrideLabel = "", string yOverrideUnit = "")
        {
            //Set library-wide meta settings
            SetBasePlotSettings(q, plots);

            //Set display settings
            SetDisplayPlotSettings(q, showX, onlyY, onlyZ);

            //Set transform settings
            TransformPoints(q, points);
            SetTransformPlotSettings(q);

            //Set title settings
            SetTitlePlotSettings(q, title, yOverrideLabel, yOverrideUnit);

            //Set special fit settings
            SetFitPlotSettings(q);
        }
        /// <summary>
        /// Set point plot settings
        /// </summary>
        /// <param name="q">Query with plotting settings</param>
        /// <param name="points">Plotting points (array)</param>
        private void SetPointSettings(Query q, SplitPoints points)
        {
            //  Set (scatter or signal) plot type
            //  (faster drawing for signal under certain conditions,
            //  i.e. large point amount / certain gains missing between points on X axis)
            if (q.X == Column.Time && points.x.Count() > SignalThreshold)
            {
                plotType = PlotType.Signal;
            }
            else
            {
                plotType = PlotType.Scatter;
            }

            // With the threshold at 1, mouseover is off for every plot with more than one point.
            disableMouseOver = points.x.Count > DISABLE_MOUSOVER_POINT_THRESHOLD;
        }

        /// <summary>
        /// Set point plot settings
        /// </summary>
        /// <param name="q">Query with plotting settings</param>
        /// <param name="points">Plotting points (array)</param>
        private void SetPointSettings(Query q, SplitPoints[] points)
        {
            disableMouseOver = points.Sum((x) => x.x.Count()) > DISABLE_MOUSOVER_POINT_THRESHOLD;
            //  Set (scatter or signal) plot type
            //  (faster drawing for signal under certain conditions,
            //  i.e. large point amount / certain gains missing between points on X axis)
            if (q.X == Column.Time && points.Sum((x) => x.x.Count()) > SignalThreshold)
            {
                plotType = PlotType.Signal;
            }
            else
            {
                plotType = PlotType.Scatter;
            }
        }

        /// <summary>
        /// Points error handling
        /// </summary>
        /// <param name="q">Query with plotting settings</param>
        /// <param name="points">Plotting points</param>
        /// <param name="plots">Amount of plots</param>
        /// <returns>True when invalid (abort plotting)</returns>
        private bool PlotErrorHandling(Query q, SplitPoints points, int plots)
        {
            //Points should be a valid structure
            if (points.x == null || (points.y == null && points.z == null))
            {
                this.PlotEmpty("No Data");
                logger.Error($"[PlotGraphPlotting] Trying to plot null points X:{points.x == null} Y:{points.y == null} Z:{points.z == null} P:{plots}");
                return true;
            }

            //Points should not be empty
            if ((points.x.Count() == 0 || ((points.y?.Count() ?? 0) == 0 && (points.z?.Count() ?? 0) == 0)))
            {
                this.PlotEmpty("No Data");
                logger.Error($"[PlotGraphPlotting] Trying to plot 0 points X:{points.x.Count()} Y:{points.y?.Count()} Z:{points.z?.Count()} P:{plots}");
                return true;
            }

            //Points should be equal length and not empty
            if ((points.y != null && points.x.Count != points.y.Count) || (q.Z != Column.Zero && points.z != null && points.x.Count != points.z.Count))
            {
                this.PlotEmpty("Insufficient Data");
                logger.Error($"[PlotGraphPlotting] Unequal points X:{points.x.Count()} Y:{points.y?.Count()} Z:{points.z?.Count()} P:{plots}");
                return true;
            }

            //Do not return true, return false (checked all and unequal / incomplete)
            return false;
        }

        /// <summary>
        /// Points error handling
        /// </summary>
        /// <param name="q">Query with plotting settings</param>
        /// <param name="points">Plotting points</param>
        /// <param name="plots">Amount of plots</param>
        /// <returns>True when invalid (abort plotting)</returns>
        private bool PlotErrorHandling(Query q, SplitPoints[] points, int plots)
        {
            int i = 0;
            foreach (SplitPoints splitpoint in points)
            {
                //Points should be a valid structure
                i++;
                if (splitpoint.x == null || (splitpoint.y == null && splitpoint.z == null))
                {
                    this.PlotEmpty("No Data");
                    logger.Error($"[PlotGraphPlotting] Trying to plot null points I:{i} X:{splitpoint.x == null} Y:{splitpoint.y == null} Z:{splitpoint.z == null} P:{plots}");
                    return true;
                }

                //Points should not be empty
                if ((splitpoint.x.Count() == 0 || ((splitpoint.y?.Count() ?? 0) == 0 && (splitpoint.z?.Count() ?? 0) == 0)))
                {
                    this.PlotEmpty("No Data");
                    // This logs the plot field rather than the plots argument.
                    logger.Error($"[PlotGraphPlotting] Trying to plot 0 points I:{i} X:{splitpoint.x.Count()} Y:{splitpoint.y?.Count()} Z:{splitpoint.z?.Count()} P:{plot}");
                    return true;
                }

                //Points should be equal length and not empty
                if ((splitpoint.y != null && splitpoint.x.Count != splitpoint.y.Count) || (q.Z != Column.Zero && splitpoint.z != null && splitpoint.x.Count != splitpoint.z.Count))
                {
                    this.PlotEmpty("Insufficient Data");
                    logger.Error($"[PlotGraphPlotting] Unequal points I:{i} X:{splitpoint.x.Count()} Y:{splitpoint.y?.Count()} Z:{splitpoint.z?.Count()} P:{plots}");
                    return true;
                }
            }
            //Do not return true, return false (checked all and unequal / incomplete)
            return false;
        }

        /// <summary>
        /// Transform points to visually-convenient factor (i.e. power of ten transformation)
        /// </summary>
        /// <param name="q">Query</param>
        /// <param name="points">Point-data collection</param>
        private void TransformPoints(Query q, SplitPoints points)
        {
            // Prefix powers are chosen only once per cleared plot, so every later call rescales
            // its points with the first call's factor and all lines share one axis unit; ClearPlot
            // resets pointsTransformed.
            if (!pointsTransformed)
            {
                (double, string) x = GetTransformFactor(points.x);
                xPrefixPower = x.Item1;
                xPrefix = x.Item2;
            }

            //Have a default for time data
            if (q.X != Column.Time && xPrefixPower != 0)
            {
                // The data is divided by the prefix factor, e.g. X up to 2500 Hz gives power 3 and
                // prefix "k", so 2500 is stored as 2.5 and labelled kHz; this modifies the
                // caller's lists in place.
                TransformData(points.x, xPrefixPower * -1);
            }
            else
            {
                xPrefixPower = 0;
                xPrefix = "";
            }

            // With OnlyZ the Y values are neither scanned nor rescaled, and yPrefixPower keeps
            // whatever value it had before.
            if (!OnlyZ)
            {
                if (!pointsTransformed)
                {
                    (double, string) y = GetTransformFactor(points.y);
                    yPrefixPower = y.Item1;
                    yPrefix = y.Item2;
                }

                if (yPrefixPower != 0)
                {
                    TransformData(points.y, yPrefixPower * -1);
                }
            }

            if (!OnlyY)
            {
                if (!pointsTransformed)
                {
                    (double, string) z = GetTransformFactor(points.z);
                    zPrefixPower = z.Item1;
                    zPrefix = z.Item2;
                }

                if (zPrefixPower != 0)
                {
                    TransformData(points.z, zPrefixPower * -1);
                }
            }

            pointsTransformed = true;
        }
        /// <summary>
        /// Transform points to visually-convenient factor (i.e. power of ten transformation)
        /// </summary>
        /// <param name="q">Query</param>
        /// <param name="points">Point-data collection</param>
        private void TransformPoints(Query q, SplitPoints[] points)
        {
            // For arrays the prefix is chosen from the first element only; later elements with a
            // very different magnitude get the same factor.
            if (!pointsTransformed)
            {
                (double, string) x = GetTransformFactor(points[0].x);
                xPrefixPower = x.Item1;
                xPrefix = x.Item2;
            }

            //Have a default for time data
            if (q.X != Column.Time && xPrefixPower != 0)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    TransformData(points[i].x, xPrefixPower * -1);
                }
            }
            else
            {
                xPrefixPower = 0;
                xPrefix = "";
            }

            if (!OnlyZ)
            {
                if (!pointsTransformed)
                {
                    (double, string) y = GetTransformFactor(points[0].y);
                    yPrefixPower = y.Item1;
                    yPrefix = y.Item2;
                }

                if (yPrefixPower != 0)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        TransformData(points[i].y, yPrefixPower * -1);
                    }
                }
            }

            if (!OnlyY)
            {
                if (!pointsTransformed)
                {
                    (double, string) z = GetTransformFactor(points[0].z);
                    zPrefixPower = z.Item1;
                    zPrefix = z.Item2;
                }

                if (zPrefixPower != 0)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        TransformData(points[i].z, zPrefixPower * -1);
                    }
                }
            }

            pointsTransformed = true;
        }

        //Local variables for plotting

        /// <summary>
        /// Create Y plot (line)
        /// </summary>
        /// <param name="x">X point list</param>
        /// <param name="y">Y point list</param>
        /// <param name="legend">Line legend</param>
        private void CreateYPlot(List<double> x, List<double> y, string legend)
        {
            CreateYPlot(x.ToArray(), y.ToArray(), legend);
        }

        /// <summary>
        /// Create Y plot (line)
        /// </summary>
        /// <param name="x">X point array</param>
        /// <param name="y">Y point array</param>
        /// <param name="legend">Line legend</param>
        private void CreateYPlot(double[] x, double[] y, string legend)
        {
            if (sPlotY == null)
            {
                sPlotY = new List<ScatterPlot>();
            }
            sPlotY.Add(Plot.AddScatter(
                            x.ToArray(), y.ToArray(),
                            YColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: legend));
            int lastIndex = sPlotY.Count - 1;
            sPlotY[lastIndex].OnNaN     = ScatterPlot.NanBehavior.Ignore;
            sPlotY[lastIndex].Label     = legend;
            sPlotY[lastIndex].YAxisIndex = Plot.LeftAxis.AxisIndex;
            sPlotY[lastIndex].XAxisIndex = Plot.XAxis.AxisIndex;
            Empty = sPlotY[lastIndex].Xs.Count() == 0;
        }

        /// <summary>
        /// Create Y plot (line)
        /// </summary>
        /// <param name="points">Array of points (loop to plot)</param>
        /// <param name="preCountY">Amount of previous Y plot lines</param>
        /// <param name="identifier">Unique identifier for Y lines (i.e. File name or ordinal (Position nr))</param>
        /// <param name="legendY">Y axis legend</param>
        private void CreateYPlot(SplitPoints[] points, int preCountY, List<string> identifier, string legendY = "")
        {
            if (sPlotY == null)
            {
                sPlotY = new List<ScatterPlot>();
            }

            for (var i = 0; i < points.Length; i++)
            {
                var splitpoints = points[i];
                if (splitpoints.y != null && splitpoints.x.Count > 0)
                {
                    string id = "";
                    if (identifier.Count > i) //fix (empty files terminate string)
                    {
                        id = identifier[i];
                    }
                    var title = id + ": " + legendY;

                    sPlotY.Add(Plot.AddScatter(
                            splitpoints.x.ToArray(), splitpoints.y.ToArray(),
                            YColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: title));
                    // Indexing with i + preCountY assumes a line was added for every earlier
                    // element; a skipped element shifts later lines and these indices then point
                    // to another line.
                    sPlotY[i + preCountY].OnNaN = ScatterPlot.NanBehavior.Ignore;
                    sPlotY[i + preCountY].YAxisIndex = Plot.LeftAxis.AxisIndex;
                    sPlotY[i + preCountY].XAxisIndex = Plot.XAxis.AxisIndex;

                    if (shiftPoints)
                    {
                        // Shifting puts each line's first point at X = 0 so runs with different
                        // start times overlap.
                        sPlotY[i + preCountY].OffsetX = -(splitpoints.x.FirstOrDefault());
                    }

                    Empty = sPlotY[i + preCountY].Xs.Count() == 0;
                }
            }
        }

        /// <summary>
        /// Create Z plot (line)
        /// </summary>
        /// <param name="points">Array of points (loop to plot)</param>
        /// <param name="preCountZ">Amount of previous Z plot lines</param>
        /// <param name="legendZ">Z axis legend</param>
        private void CreateZPlot(SplitPoints[] points, int preCountZ, string legendZ = "")
        {
            if (sPlotZ == null)
            {
                sPlotZ = new List<ScatterPlot>();
            }

            for (var i = 0; i < points.Length; i++)
            {
                var splitpoints = points[i];
                if (splitpoints.x.Count > 0)
                {
                    sPlotZ.Add(Plot.AddScatter(
                        splitpoints.x.ToArray(), splitpoints.z.ToArray(),
                        ZColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: legendZ));
                    sPlotZ[i + preCountZ].OnNaN = ScatterPlot.NanBehavior.Ignore;
                    sPlotZ[i + preCountZ].YAxisIndex = Plot.RightAxis.AxisIndex;
                    sPlotZ[i + preCountZ].XAxisIndex = Plot.XAxis.AxisIndex;

                    if (shiftPoints)
                    {
                        sPlotZ[i + preCountZ].OffsetX = -(splitpoints.x.FirstOrDefault());
                    }

                    Empty = sPlotZ[i + preCountZ].Xs.Count() == 0;
                    Plot.YAxis2.MajorGrid
                    (color: Color.FromArgb(153, 0, 0, 0), lineStyle: LineStyle.Dash);
                }
            }
        }

        /// <summary>
        /// Create Z as Y plot (line)
        /// </summary>
        /// <param name="points">Array of points (loop to plot)</param>
        /// <param name="preCountZ">Amount of previous Z plot lines</param>
        /// <param name="legendZ">Z axis legend</param>
        private void CreateZasYPlot(SplitPoints[] points, int preCountZ, string legendZ = "")
        {
            if (sPlotY == null)
            {
                sPlotY = new List<ScatterPlot>();
            }

            for (var i = 0; i < points.Length; i++)
            {
                var splitpoints = points[i];
                if (splitpoints.x.Count > 0)
                {
                    sPlotY.Add(Plot.AddScatter(
                        splitpoints.x.ToArray(), splitpoints.z.ToArray(),
                        ZColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid, label: legendZ));
                    sPlotY[i + preCountZ].OnNaN = ScatterPlot.NanBehavior.Ignore;
                    sPlotY[i + preCountZ].YAxisIndex = Plot.LeftAxis.AxisIndex;
                    sPlotY[i + preCountZ].XAxisIndex = Plot.XAxis.AxisIndex;

                    if (shiftPoints)
                    {
                        sPlotY[i + preCountZ].OffsetX = -(splitpoints.x.FirstOrDefault());
                    }

                    Empty = sPlotY[i + preCountZ].Xs.Count() == 0;
                    Plot.YAxis2.MajorGrid(color: Color.FromArgb(153, 0, 0, 0), lineStyle: LineStyle.Dash);
                }
            }
        }

        /// <summary>
        /// Create Z plot (line)
        /// </summary>
        /// <param name="x">X point list</param>
        /// <param name="y">Y point list</param>
        /// <param name="legend">Line legend</param>
        private void CreateZPlot(List<double> x, List<double> y, string legend)
        {
            CreateZPlot(x.ToArray(), y.ToArray(), legend);
        }

        /// <summary>
        /// Create Z plot (line)
        /// </summary>
        /// <param name="x">X point array</param>
        /// <param name="y">Y point array</param>
        /// <param name="legend">Line legend</param>
        private void CreateZPlot(double[] x, double[] y, string legend)
        {
            if (sPlotZ == null)
            {
                sPlotZ = new List<ScatterPlot>();
            }

            sPlotZ.Add(Plot.AddScatter(x.ToArray(), y.ToArray(),
                     ZColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid));
            int plotIndex = sPlotZ.Count - 1;
            sPlotZ[plotIndex].Label = legend;
            sPlotZ[plotIndex].OnNaN = ScatterPlot.NanBehavior.Ignore;
            sPlotZ[plotIndex].YAxisIndex = Plot.RightAxis.AxisIndex;
            sPlotZ[plotIndex].XAxisIndex = Plot.XAxis.AxisIndex;
            Empty = sPlotZ[plotIndex].Xs.Count() == 0;
        }

        /// <summary>
        /// Plot points to PlotGraph
        /// </summary>
        /// <param name="q">Query object with settings and options</param>
        /// <param name="points">Array of points (single plot)</param>
        /// <param name="title">Title of plot</param>
        /// <param name="plots">Amount of plots (in order i.e. 3 if this is the third line being displayed)</param>
        /// <param name="metaData">PlotMetaData object (determined by AnalysisPlotting / more)</param>
        /// <param name="showX">ShowX param (overwrites if true, show X axis on all graphs/plots)</param>
        /// <param name="onlyY">Only show Y axis (ignore and disable Z axis)</param>
        public void PlotPoints(Query q, SplitPoints points, string title, int plots, PlotMetaData metaData, bool showX = false, bool onlyY = false, bool onlyZ = false, string yOverrideLabel = "", string yOverrideUnit = "", string legendY = "", string legendZ = "")
        {
            if (this.PlotErrorHandling(q, points, plots))
            {
                return;
            }

            //Set generic plot settings
            this.SetPlotSettings(q, title, plots, points, showX, onlyY, onlyZ, yOverrideLabel, yOverrideUnit);

            //Set point plotting settings
            this.SetPointSettings(q, points);

            //Apply metadata
            MetaData.UpdateMetaData(metaData);

            int plotIndex = 0;
            if (plotType == PlotType.Scatter)
            {
                if (q.Y != Column.Zero)
                {
                    if (points.y != null && !onlyZ)
                    {
                        this.CreateYPlot(points.x, points.y, legendY);
                    }
                }

                if (!q.SkipY2)
                {
                    if (points.z != null && !OnlyY && points.z.Count > 0)
                    {
                        if (OnlyZ)
                        {
                            //Force Z plot on Y axis
                            this.CreateYPlot(points.x, points.z, legendZ);
                        }
                        else if (!OnlyY)
                        {
                            this.CreateZPlot(points.x, points.z, legendZ);
                            Plot.YAxis2.MajorGrid(color: Color.FromArgb(153, 0, 0, 0), lineStyle: LineStyle.Dash);
                        }
                    }
                }

            }
            else if (plotType == PlotType.Signal)
            {
                if (q.Y != Column.Zero)
                {
                    if (points.y != null && !onlyZ)
                    {
                        if (signalPlotY == null)
                        {
                            signalPlotY = new List<SignalPlotXY>();
                        }

                        signalPlotY.Add(Plot.AddSignalXY(points.x.ToArray(), points.y.ToArray(), YColour, legendY));
                        plotIndex = signalPlotY.Count - 1;
                        signalPlotY[plotIndex].YAxisIndex = Plot.LeftAxis.AxisIndex;
                        signalPlotY[plotIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                    }
                }

                if (q.Z != Column.Zero)
                {
                    if (points.z != null && !onlyY)
                    {
                        if (onlyZ)
                        {
                            if (signalPlotY == null)
                            {
                                signalPlotY = new List<SignalPlotXY>();
                            }

                            signalPlotY.Add(Plot.AddSignalXY(points.x.ToArray(), points.z.ToArray(), YColour, legendY));
                            plotIndex = signalPlotY.Count - 1;
                            signalPlotY[plotIndex].YAxisIndex = Plot.LeftAxis.AxisIndex;
                            signalPlotY[plotIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                        }
                        else if (!onlyY)
                        {
                            if (signalPlotZ == null)
                            {
                                signalPlotZ = new List<SignalPlotXY>();
                            }

                            signalPlotZ.Add(Plot.AddSignalXY(points.x.ToArray(), points.z.ToArray(), ZColour, legendZ));
                            plotIndex = signalPlotZ.Count - 1;
                            signalPlotZ[plotIndex].YAxisIndex = Plot.RightAxis.AxisIndex;
                            signalPlotZ[plotIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                        }
                    }
                }

            }
            else
            {
                //No actions
                //Error
                this.PlotEmpty("Invalid Plot Type");
                return;
            }

            //Create highlighted point (hover-plottable)
            HighlightedPoint = Plot.AddPoint(0, 0);
            HighlightedPoint.IsVisible = false;
            if (plotType == PlotType.Scatter)
            {
                // These calls only fill the min and max caches for the newest line; their results
                // are not used here.
                GetMinPoint(sPlotY != null ? sPlotY.Count - 1 : 0);
                GetMaxPoint(sPlotZ != null ? sPlotZ.Count - 1 : 0);
            }
            else if (plotType == PlotType.Signal)
            {
                GetMinPoint(signalPlotY != null ? signalPlotY.Count - 1 : 0);
                GetMaxPoint(signalPlotZ != null ? signalPlotZ.Count - 1 : 0);
            }

            var lgnd = Plot.Legend(true, ScottPlot.Alignment.LowerCenter);
            lgnd.Location = ScottPlot.Alignment.UpperCenter;
            lgnd.Orientation = ScottPlot.Orientation.Horizontal;
        }

        /// <summary>
        /// Plot points array (multi point)
        /// </summary>
        /// <param name="q">Query object with settings and options</param>
        /// <param name="points">Array of points (single plot)</param>
        /// <param name="title">Title of plot</param>
        /// <param name="plots">Amount of plots (in order i.e. 3 if this is the third line being displayed)</param>
        /// <param name="metaData">PlotMetaData object (determined by AnalysisPlotting / more)</param>
        /// <param name="showX">ShowX param (overwrites if true, show X axis on all graphs/plots)</param>
        /// <param name="onlyY">Only show Y axis (ignore and disable Z axis)</param>
        public void PlotMultiPoints(Query q, SplitPoints[] points, string title, int plots, PlotMetaData metaData, bool showX = false, bool onlyY = false, bool onlyZ = false, string legendY = "", string legendZ = "")
        {
            if (this.PlotErrorHandling(q, points, plots))
            {
                return;
            }

            //Set generic plot settings
            this.SetPlotSettings(q, title, plots, points, showX, onlyY, onlyZ);

            //Set point plotting settings
            this.SetPointSettings(q, points);

            //Apply metadata
            MetaData.UpdateMetaData(metaData);
            this.multiPlot = true;

            // Counts are read before new lines are added so the new lines' indices are i +
            // previous count.
            int countY = (sPlotY != null) ? sPlotY.Count : 0;
            int countZ = (sPlotZ != null) ? sPlotZ.Count : 0;
            int countSY = (signalPlotY != null) ? signalPlotY.Count : 0;
            int countSZ = (signalPlotZ != null) ? signalPlotZ.Count : 0;

            if (plotType == PlotType.Scatter)
            {
                if (q.Y != Column.Zero)
                {
                    if(!onlyZ)
                        this.CreateYPlot(points, countY, metaData.legends, legendY);
                }

                if (!noZData  && !OnlyY)
                {
                    if (onlyZ)
                    {
                        this.CreateZasYPlot(points, countY, legendY);
                    }
                    else if (!onlyY)
                    {
                        this.CreateZPlot(points, countZ, legendZ);
                    }
                }

            }
            else if (plotType == PlotType.Signal)
            {
                for (var i = 0; i < points.Length; i++)
                {
                    var splitpoints = points[i];
                    if (splitpoints.x.Count > 0)
                    {
                        if (q.Y != Column.Zero)
                        {
                            if (splitpoints.y != null && !onlyZ)
                            {
                                if (signalPlotY == null)
                                {
                                    signalPlotY = new List<SignalPlotXY>();
                                }
                                string id = "";
                                if(metaData.legends.Count > i) //fix empty files terminate string
                                {
                                    id = metaData.legends[i];
                                }
                                var legend = id + ": " + legendY;

                                signalPlotY.Add(Plot.AddSignalXY(splitpoints.x.ToArray(), splitpoints.y.ToArray(), YColour, legend));
                                signalPlotY[i + countSY].YAxisIndex = Plot.LeftAxis.AxisIndex;
                                signalPlotY[i + countSY].XAxisIndex = Plot.XAxis.AxisIndex;
                                Empty = signalPlotY[i + countSY].Ys.Count() == 0;
                                // Signal lines in multi plots always start at X = 0, whether
                                // shiftPoints is set or not.
                                signalPlotY[i + countSY].OffsetX = -(splitpoints.x.First());
                            }
                        }

                        if (!noZData)
                        {
                            if (points[i].z != null && !onlyY)
                            {
                                if (onlyZ)
                                {
                                    if (signalPlotY == null)
                                    {
                                        signalPlotY = new List<SignalPlotXY>();
                                    }
                                    string id = "";
                                    if (metaData.legends.Count > i) //fix
                                    {
                                        id = metaData.legends[i];
                                    }
                                    var legend = id + ": " + legendZ; 


                                    signalPlotY.Add(Plot.AddSignalXY(splitpoints.x.ToArray(), splitpoints.z.ToArray(), YColour, legend));
                                    signalPlotY[i + countSY].YAxisIndex = Plot.LeftAxis.AxisIndex;
                                    signalPlotY[i + countSY].XAxisIndex = Plot.XAxis.AxisIndex;
                                    Empty = signalPlotY[i + countSY].Ys.Count() == 0;
                                    signalPlotY[i + countSY].OffsetX = -(splitpoints.x.First());
                                }
                                else if (!onlyY)
                                {

                                    if (signalPlotZ == null)
                                    {
                                        signalPlotZ = new List<SignalPlotXY>();
                                    }

                                    string id = "";
                                    if (metaData.legends.Count > i) //fix
                                    {
                                        id = metaData.legends[i];
                                    }
                                    var legend = id + ": " + legendZ;                                 

                                    signalPlotZ.Add(Plot.AddSignalXY(splitpoints.x.ToArray(), splitpoints.z.ToArray(), ZColour, legend));
                                    signalPlotZ[i + countSZ].YAxisIndex = Plot.RightAxis.AxisIndex;
                                    signalPlotZ[i + countSZ].XAxisIndex = Plot.XAxis.AxisIndex;
                                    Empty = signalPlotZ[i + countSZ].Ys.Count() == 0;
                                    signalPlotZ[i + countSZ].OffsetX = -(splitpoints.x.First());
                                }
                            }
                        }

                    }
                }
            }
            else
            {
                //No actions - error
                return;
            }

            //Create highlighted point (hover-plottable)
            HighlightedPoint = Plot.AddPoint(0, 0);
            HighlightedPoint.IsVisible = false;

            if (plotType == PlotType.Scatter)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    GetMinPoint(i + countY);
                    GetMaxPoint(i + countZ);
                }
            }
            else
            {
                for (int i = 0; i < points.Length; i++)
                {
                    GetMinPoint(i + countSY);
                    GetMaxPoint(i + countSZ);
                }
            }

            var lgnd = Plot.Legend(true, ScottPlot.Alignment.LowerCenter);
            lgnd.Location = ScottPlot.Alignment.UpperCenter;
            lgnd.Orientation = ScottPlot.Orientation.Horizontal;
        }

        /// <summary>
        /// Add plot (line) on-the-fly
        /// </summary>
        /// <param name="points">Points to add</param>
        /// <returns>Plot index number</returns>
        public int AddPlot(SplitPoints points)
        {
            int plotIndex = 0;
            if (plotType == PlotType.Scatter)
            {
                if (sPlotY != null && points.y != null)
                {
                    // Points given to AddPlot are in original units and are scaled by the stored
                    // prefix powers; time X is left as it is.
                    sPlotY.Add(Plot.AddScatter(
                        timeColumnX ? points.x.ToArray() : points.x.Select(x => x * Math.Pow(10, -xPrefixPower)).ToArray(), points.y.Select(x => x = x * Math.Pow(10, -yPrefixPower)).ToArray(),
                        YColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid));
                    int lastIndex = sPlotY.Count - 1;
                    sPlotY[lastIndex].YAxisIndex = Plot.LeftAxis.AxisIndex;
                    sPlotY[lastIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                    // The returned index is the new line count minus one; when a Z line is also
                    // added, the Z count decides it.
                    plotIndex = sPlotY.Count;
                }
                if (sPlotZ != null && points.z != null)
                {
                    sPlotZ.Add(Plot.AddScatter(
                        timeColumnX ? points.x.ToArray() : points.x.Select(x => x * Math.Pow(10, -xPrefixPower)).ToArray(), points.z.Select(x => x = x * Math.Pow(10, -zPrefixPower)).ToArray(),
                        ZColour, LineWidth, 5, MarkerShape.filledCircle, lineStyle: LineStyle.Solid));
                    int lastIndex = sPlotZ.Count - 1;
                    sPlotZ[lastIndex].YAxisIndex = Plot.RightAxis.AxisIndex;
                    sPlotZ[lastIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                    plotIndex = sPlotZ.Count;
                }

            }
            else if (plotType == PlotType.Signal)
            {
                if (signalPlotY != null && points.y != null)
                {
                    signalPlotY.Add(Plot.AddSignalXY(
                        timeColumnX ? points.x.ToArray() : points.x.Select(x => x * Math.Pow(10, -xPrefixPower)).ToArray(), points.y.Select(x => x = x * Math.Pow(10, -yPrefixPower)).ToArray(),
                        YColour));
                    int lastIndex = signalPlotY.Count - 1;
                    signalPlotY[lastIndex].YAxisIndex = Plot.LeftAxis.AxisIndex;
                    signalPlotY[lastIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                    plotIndex = signalPlotY.Count;
                }
                if (signalPlotZ != null && points.z != null)
                {
                    signalPlotZ.Add(Plot.AddSignalXY(
                        timeColumnX ? points.x.ToArray() : points.x.Select(x => x * Math.Pow(10, -xPrefixPower)).ToArray(), points.z.Select(x => x = x * Math.Pow(10, -zPrefixPower)).ToArray(),
                        ZColour));
                    int lastIndex = signalPlotZ.Count - 1;
                    signalPlotZ[lastIndex].YAxisIndex = Plot.RightAxis.AxisIndex;
                    signalPlotZ[lastIndex].XAxisIndex = Plot.XAxis.AxisIndex;
                    plotIndex = signalPlotZ.Count;
                }
            }

            var lgnd = Plot.Legend(true, ScottPlot.Alignment.LowerCenter);
            lgnd.Location = ScottPlot.Alignment.UpperCenter;
            lgnd.Orientation = ScottPlot.Orientation.Horizontal;
            return plotIndex - 1;
        }

        /// <summary>
        /// Clear plot and internal data
        /// </summary>
        public void ClearPlot()
        {
            this.Plot.Clear();
            this.sPlotY = null;
            this.sPlotZ = null;
            this.signalPlotY = null;
            this.signalPlotZ = null;
            this.baseData = null;
            // New caches are created because cached min and max values belong to the removed
            // lines.
            MinPoints = new Dictionary<int, double>();
            MaxPoints = new Dictionary<int, double>();
            AnalysisPlots = new List<int>();
            ContainsMouse = false;
            SetProjectionStyle = false;

            // Clearing this lets the next plot choose new prefix powers.
            pointsTransformed = false;
        }

        /// <summary>
        /// Base data (first plot in plot)
        /// </summary>
        /// <param name="baseData">Base data (first plot)</param>
        /// <param name="impedanceNumber">Analysis number for impedance</param>
        internal void SetBaseImpedanceData(SplitPoints baseData, int impedanceNumber)
        {
            if (this.baseData == null)
            {
                this.baseData = new List<SplitPoints>();
            }
            // New base data goes to index 0, in front of any earlier entries, and index 0 is what
            // single plots read.
            this.baseData.Insert(0, baseData);
            this.ImpedanceNumber = impedanceNumber;
        }

        /// <summary>
        /// Base data multiple (first plots in plot)
        /// </summary>
        /// <param name="baseData">Base data (first plots)</param>
        /// <param name="impedanceNumbers">Analysis numbers for impedance</param>
        internal void SetMultiBaseImpedanceData(List<SplitPoints> baseData, List<int> impedanceNumbers)
        {
            this.baseData = baseData;
            this.ImpedanceNumbers = impedanceNumbers;
        }

        private List<int> AnalysisPlots = new List<int>();

        /// <summary>
        /// Apply new polynomial fit graph (projection) using current datapoints
        /// </summary>
        /// <param name="order">Polynomial order, i.e. 9</param>
        /// <returns>Analysis result - List of plots added (analysis + analysis data)</returns>
        public List<(AnalysisData analysisData, int currentPlot, int currentLine)> ApplyPolynomial(int order)
        {
            //Base metadata
            List<(AnalysisData analysisData, int currentPlot, int currentLine)> allResults = new List<(AnalysisData analysisData, int currentPlot, int currentLine)>();
            // Without any Y line there is nothing to fit, and an empty result list is returned.
            if (sPlotY == null && signalPlotY == null)
            {
                return allResults;
            }

            List<SplitPoints> lPoints = new List<SplitPoints>();
            var points = GetCorrectData();
            for (int i = 0; i < points.Count; i++)
            {
                //Create points for transfer
                int countLocation = points[i].X.Count;
                GarteniaPoint[] newPoints = new GarteniaPoint[countLocation];
                // Z is copied only when scatter Z lines exist; otherwise Z stays 0 and the Z fit
                // is made on zeros.
                bool zFitAvailable = sPlotZ != null;
                for (int j = 0; j < countLocation; j++)
                {
                    newPoints[j].X = points[i].X[j];
                    newPoints[j].Y = points[i].Y[j];
                    if (zFitAvailable)
                    {
                        newPoints[j].Z = points[i].Z[j];
                    }
                }

                //Get fit data and create array of split points
                AnalysisData result = GetPolyonomialOfData(newPoints, order);
                // A default result with null dataAnalysis marks a failed or empty fit, and such
                // lines get no fit plot and no entry in the result.
                if (result.dataAnalysis != null)
                {
                    //Copy fit data properly to groups
                    List<double> X = new List<double>(result.dataAnalysis.Length);
                    List<double> Y = new List<double>(result.dataAnalysis.Length);
                    List<double> Z = new List<double>(result.dataAnalysis.Length);
                    for (int j = 0; j < result.dataAnalysis.Length; j++)
                    {
                        X.Add(result.dataAnalysis[j].X);
                        Y.Add(result.dataAnalysis[j].Y);
                        Z.Add(result.dataAnalysis[j].Z);
                    }

                    lPoints.Add(new SplitPoints() { x = X, y = Y, z = Z });
                    // currentPlot is the plot field set by SetBasePlotSettings, not the line
                    // index; the line index i counts only non-fit lines.
                    allResults.Add((result, plot, i));
                }
            }

            //Plot data in the same graph
            foreach (SplitPoints split in lPoints)
            {
                // AddPlot rescales the fit data with the stored prefix powers, so fit lines line
                // up with the scaled data lines; its returned index is recorded so the fit is
                // skipped in later fits.
                AnalysisPlots.Add(AddPlot(split));
            }

            //Update plot (refresh runs this too, but needed to apply styles on first of these points)
            SetProjection(plotTypeStyle);

            this.RefreshGraph();
            return allResults;
        }

        /// <summary>
        /// Finds the polynomial which will fit best the dataquery given a certain order
        /// </summary>
        /// <param name="dataQuery">datapoint for which the values need to be fitted</param>
        /// <param name="order">polynomial order</param>
        /// <returns>Analysisdata structure containing all different analysis parameters</returns>
        private AnalysisData GetPolyonomialOfData(GarteniaPoint[] dataQuery, int order)
        {
            //Get length of data-array
            int pointCount = dataQuery.Length;

            //Create empty values in case we fail
            FitQuality fitX = new FitQuality();
            FitQuality fitZ = new FitQuality();
            // The parameter arrays hold order + 1 coefficients, constant term first, matching the
            // result of Fit.Polynomial.
            double[] fittingParametersXY = new double[order + 1];
            double[] fittingParametersXZ = new double[order + 1];
            GarteniaPoint[] analyse = new GarteniaPoint[pointCount];
            
            try
            {
                //Check pointCount
                if (pointCount <= 0)
                {
                    return default(AnalysisData);
                }

                //Create input
                double[] dataX = new double[pointCount];
                double[] dataY = new double[pointCount];
                double[] dataZ = new double[pointCount];
                for (int i = 0; i < pointCount; i++)
                {
                    dataX[i] = dataQuery[i].X;
                    dataY[i] = dataQuery[i].Y;
                    dataZ[i] = dataQuery[i].Z;
                }

                if (pointCount > 0)
                {
                    //Find fitting's
                    double[] results = Fit.Polynomial(dataX, dataY, order, DirectRegressionMethod.QR);
                    double[] resultsZ = Fit.Polynomial(dataX, dataZ, order, DirectRegressionMethod.QR);

                    //Copy results
                    results.CopyTo(fittingParametersXY, 0);
                    resultsZ.CopyTo(fittingParametersXZ, 0);

                    //Create graph points using those fittings
                    if (results.Length > 0)
                    {
                        for (int i = 0; i < pointCount; i++)
                        {
                            analyse[i].X = dataQuery[i].X;
                            // The polynomial is evaluated as c0 + c1 x + c2 x^2 + ..., e.g.
                            // coefficients [1, 2, 3] at x = 2 give 1 + 4 + 12 = 17.
                            double Y = results[0];
                            double Z = resultsZ[0];
                            double x = dataQuery[i].X;
                            for (int order_ = 1; order_ < results.Length; order_++)
                            {
                                var scale = Math.Pow(x, order_);
                                Y += results[order_] * scale;
                                Z += resultsZ[order_] * scale;
                            }
                            analyse[i].Y = Y;
                            analyse[i].Z = Z;
                        }
                    }

                    //Fetch fit quality of X- and Y-axis (primarily X as that should be a datapoint)
                    double[] queryX = new double[pointCount];
                    double[] queryZ = new double[pointCount];
                    for (int j = 0; j < pointCount; j++)
                    {
                        queryX[j] = analyse[j].Y;
                        queryZ[j] = analyse[j].Z;
                    }

                    //see (for y-axis explanation) https://numerics.mathdotnet.com/Regression
                    fitX.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(queryX, dataY);
                    fitX.PopulationStandardError = GoodnessOfFit.PopulationStandardError(queryX, dataY);
                    fitX.R = GoodnessOfFit.R(queryX, dataY);
                    fitX.RSquared = GoodnessOfFit.RSquared(queryX, dataY);
                    // The fitted coefficient count, order + 1, is passed as the degrees-of-freedom
                    // argument, kept below the point count.
                    fitX.StandardError = GoodnessOfFit.StandardError(queryX, dataY, Math.Min(order + 1, pointCount - 1));

                    fitZ.CoefficientOfDetermination = GoodnessOfFit.CoefficientOfDetermination(queryZ, dataZ);
                    fitZ.PopulationStandardError = GoodnessOfFit.PopulationStandardError(queryZ, dataZ);
                    fitZ.R = GoodnessOfFit.R(queryZ, dataZ);
                    fitZ.RSquared = GoodnessOfFit.RSquared(queryZ, dataZ);
                    fitZ.StandardError = GoodnessOfFit.StandardError(queryZ, dataZ, Math.Min(order + 1, pointCount - 1));

                    AnalysisData anlOut = new AnalysisData()
                    {
                        fitQualityY = fitX,
                        fitQualityZ = fitZ,
                        fittingParametersXY = fittingParametersXY,
                        fittingParametersXZ = fittingParametersXZ,
                        dataAnalysis = analyse
                    };

                    return anlOut;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetPolynomialOfXYZ");
                return default(AnalysisData);
            }

            //Will be reached when pointCount <= 0
            return default(AnalysisData);
        }

        #region Logger

        /// <summary>
        /// logger element
        /// </summary>
        internal readonly static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
