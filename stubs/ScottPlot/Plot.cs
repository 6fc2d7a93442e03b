// A small stand-in for the ScottPlot 4 API that this program uses: the plot (plottables, axes, autoscale, layout, rendering).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace ScottPlot
{
    public class Plot
    {
        public readonly Axis BottomAxis = new Axis(Edge.Bottom, 0, true);
        public readonly Axis TopAxis = new Axis(Edge.Top, 1, false);
        public readonly Axis LeftAxis = new Axis(Edge.Left, 0, true);
        public readonly Axis RightAxis = new Axis(Edge.Right, 1, false);
        public Axis XAxis => BottomAxis;
        /// <summary>The top axis; its label is the plot title.</summary>
        public Axis XAxis2 => TopAxis;
        public Axis YAxis => LeftAxis;
        public Axis YAxis2 => RightAxis;
        public int Width { get; private set; }
        public int Height { get; private set; }

        private readonly List<IPlottable> plottables = new List<IPlottable>();
        private readonly Legend legend = new Legend();
        private Axis[] Axes => new[] { BottomAxis, TopAxis, LeftAxis, RightAxis };

        public Plot(int width = 800, int height = 600)
        {
            Resize(width, height);
        }

        public void Resize(int width, int height)
        {
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            Layout();
        }

        public MarkerPlot AddPoint(double x, double y, Color? color = null, float size = 5, MarkerShape shape = MarkerShape.filledCircle, string label = null)
            => Add(new MarkerPlot { X = x, Y = y, Color = color ?? Color.Black, MarkerSize = size, MarkerShape = shape, Label = label });

        public Crosshair AddCrosshair(double x, double y) => Add(new Crosshair { X = x, Y = y });

        public Annotation AddAnnotation(string label, Alignment alignment = Alignment.UpperLeft) => Add(new Annotation { Label = label, Alignment = alignment });

        public Tooltip AddTooltip(string label, double x, double y) => Add(new Tooltip { Label = label, X = x, Y = y });

        public ScatterPlot AddScatter(double[] xs, double[] ys, Color? color = null, float lineWidth = 1, float markerSize = 5,
            MarkerShape markerShape = MarkerShape.filledCircle, LineStyle lineStyle = LineStyle.Solid, string label = null)
            => Add(new ScatterPlot(xs, ys)
            {
                LineColor = color ?? Color.Black, MarkerColor = color ?? Color.Black, LineWidth = lineWidth, MarkerSize = markerSize,
                MarkerShape = markerShape, LineStyle = lineStyle, Label = label
            });

        public SignalPlotXY AddSignalXY(double[] xs, double[] ys, Color? color = null, string label = null)
            => Add(new SignalPlotXY(xs, ys) { LineColor = color ?? Color.Black, MarkerColor = color ?? Color.Black, Label = label });

        private T Add<T>(T plottable) where T : IPlottable
        {
            plottables.Add(plottable);
            return plottable;
        }

        public void Add(IPlottable plottable) => plottables.Add(plottable);

        public void Remove(IPlottable plottable) => plottables.RemoveAll(item => item == plottable);

        public IPlottable[] GetPlottables() => plottables.ToArray();

        /// <summary>Removes every plottable and unsets the limits, so the next render autoscales.</summary>
        public void Clear()
        {
            plottables.Clear();
            AxisAuto();
        }

        public Legend Legend(bool? enable = true, Alignment? location = Alignment.LowerRight)
        {
            legend.IsVisible = enable ?? legend.IsVisible;
            legend.Location = location ?? legend.Location;
            return legend;
        }

        private AxisDimensions XDims(int xAxisIndex) => (xAxisIndex == 1 ? TopAxis : BottomAxis).Dims;

        private AxisDimensions YDims(int yAxisIndex) => (yAxisIndex == 1 ? RightAxis : LeftAxis).Dims;

        /// <summary>Units of a figure pixel on the given axis pair, from the last layout.</summary>
        public (double x, double y) GetCoordinate(float xPixel, float yPixel, int xAxisIndex = 0, int yAxisIndex = 0)
            => (XDims(xAxisIndex).GetUnit(xPixel), YDims(yAxisIndex).GetUnit(yPixel));

        /// <summary>Figure pixel of a point on the given axis pair, from the last layout.</summary>
        public (float xPixel, float yPixel) GetPixel(double x, double y, int xAxisIndex = 0, int yAxisIndex = 0)
            => (XDims(xAxisIndex).GetPixel(x), YDims(yAxisIndex).GetPixel(y));

        public void SetAxisLimitsX(double xMin, double xMax, int xAxisIndex = 0) => XDims(xAxisIndex).SetAxis(xMin, xMax);

        public void SetAxisLimitsY(double yMin, double yMax, int yAxisIndex = 0) => YDims(yAxisIndex).SetAxis(yMin, yMax);

        /// <summary>The X axis is autoscaled again at the next render.</summary>
        public void AxisAutoX(int xAxisIndex = 0) => XDims(xAxisIndex).ResetLimits();

        /// <summary>The Y axis is autoscaled again at the next render.</summary>
        public void AxisAutoY(int yAxisIndex = 0) => YDims(yAxisIndex).ResetLimits();

        public void AxisAuto()
        {
            foreach (Axis axis in Axes)
                axis.Dims.ResetLimits();
        }

        /// <summary>Moves the bottom, left and right axes by a mouse drag in pixels.</summary>
        public void AxisPan(float dxPixels, float dyPixels)
        {
            BottomAxis.Dims.Pan(dxPixels);
            LeftAxis.Dims.Pan(dyPixels);
            RightAxis.Dims.Pan(dyPixels);
        }

        /// <summary>Zooms the bottom, left and right axes around a pixel (factor above 1 zooms in).</summary>
        public void AxisZoom(double xFactor, double yFactor, float xPixel, float yPixel)
        {
            BottomAxis.Dims.Zoom(xFactor, xPixel);
            LeftAxis.Dims.Zoom(yFactor, yPixel);
            RightAxis.Dims.Zoom(yFactor, yPixel);
        }

        /// <summary>
        /// Every unset axis gets the extent of the visible plottables on it, plus a margin
        /// (5% of the span for X, 10% for Y); an axis without data keeps -10..10.
        /// </summary>
        private void AutoscaleUnsetAxes()
        {
            foreach (Axis axis in Axes.Where(axis => !axis.Dims.HasBeenSet))
            {
                double min = double.PositiveInfinity, max = double.NegativeInfinity;
                foreach (IPlottable plottable in plottables.Where(p => p.IsVisible && (axis.IsHorizontal ? p.XAxisIndex : p.YAxisIndex) == axis.AxisIndex))
                {
                    var limits = plottable.GetAxisLimits();
                    double low = axis.IsHorizontal ? limits.xMin : limits.yMin, high = axis.IsHorizontal ? limits.xMax : limits.yMax;
                    if (!double.IsNaN(low) && !double.IsNaN(high))
                    {
                        min = Math.Min(min, low);
                        max = Math.Max(max, high);
                    }
                }
                if (min > max)
                    continue;
                double pad = max > min ? (max - min) * (axis.IsHorizontal ? 0.05 : 0.1) / 2 : (min == 0 ? 1 : Math.Abs(min) * 0.1);
                axis.Dims.SetAxis(min - pad, max + pad);
            }
        }

        /// <summary>The data area is what the four axes leave of the figure.</summary>
        private RectangleF Layout()
        {
            foreach (Axis axis in Axes)
                axis.RecalculateAxisSize();
            var data = new RectangleF(LeftAxis.PixelSize, TopAxis.PixelSize,
                Math.Max(1, Width - LeftAxis.PixelSize - RightAxis.PixelSize), Math.Max(1, Height - TopAxis.PixelSize - BottomAxis.PixelSize));
            BottomAxis.Dims.Resize(data.Left, data.Width);
            TopAxis.Dims.Resize(data.Left, data.Width);
            LeftAxis.Dims.Resize(data.Top, data.Height);
            RightAxis.Dims.Resize(data.Top, data.Height);
            return data;
        }

        public Bitmap Render(bool lowQuality = false)
        {
            var bitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                Render(g, lowQuality);
            return bitmap;
        }

        /// <summary>
        /// Draws the figure on a transparent background: white data area, grid, plottables
        /// (in insertion order, clipped to the data area), axes, crosshair labels and legend.
        /// </summary>
        public void Render(Graphics g, bool lowQuality = false)
        {
            AutoscaleUnsetAxes();
            RectangleF data = Layout();
            g.SmoothingMode = lowQuality ? SmoothingMode.None : SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.FillRectangle(Brushes.White, data);
            foreach (Axis axis in Axes)
                axis.RenderGrid(g, data);

            IPlottable[] visible = plottables.Where(p => p.IsVisible).ToArray();
            g.SetClip(data);
            foreach (IPlottable plottable in visible)
                plottable.Render(g, XDims(plottable.XAxisIndex), YDims(plottable.YAxisIndex));
            g.ResetClip();

            foreach (Axis axis in Axes)
                axis.Render(g, data);
            foreach (Crosshair crosshair in visible.OfType<Crosshair>())
                crosshair.RenderLabels(g, XDims(crosshair.XAxisIndex), YDims(crosshair.YAxisIndex));
            legend.Render(g, data, visible.OfType<ScatterPlot>());
        }

        /// <summary>Saves the rendered figure; the file extension picks PNG, JPEG or BMP.</summary>
        public void SaveFig(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            ImageFormat format = extension == ".jpg" || extension == ".jpeg" ? ImageFormat.Jpeg : extension == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png;
            using (Bitmap bitmap = Render())
                bitmap.Save(filePath, format);
        }
    }
}
