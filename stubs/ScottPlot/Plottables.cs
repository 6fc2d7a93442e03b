// A small stand-in for the ScottPlot 4 API that this program uses: the plottables (series, marker, crosshair, annotation, tooltip).
using System;
using System.Collections.Generic;
using System.Drawing;
using ScottPlot.Drawing;
using ScottPlot.Renderable;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// Render and GetAxisLimits here take the two axes' dimensions and return a tuple, whereas
    /// ScottPlot 4's IPlottable renders onto a Bitmap with PlotDimensions and returns an
    /// AxisLimits; the stub also has no ValidateData or GetLegendItems.
    /// </summary>
    public interface IPlottable
    {
        bool IsVisible { get; set; }
        int XAxisIndex { get; set; }
        int YAxisIndex { get; set; }

        /// <summary>Draws into the data area; the graphics is clipped to it.</summary>
        void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims);

        /// <summary>Data extent for autoscaling; NaN where the plottable takes no part.</summary>
        (double xMin, double xMax, double yMin, double yMax) GetAxisLimits();
    }

    /// <summary>
    /// Points joined by a line in the given order, with markers. Xs stay raw; OffsetX is added when drawing.
    /// </summary>
    public class ScatterPlot : IPlottable
    {
        public enum NanBehavior { Throw, Ignore, Gap }

        public double[] Xs { get; }
        public double[] Ys { get; }
        /// <summary>
        /// Only an X offset exists here; ScottPlot's ScatterPlot also has OffsetY.
        /// </summary>
        public double OffsetX { get; set; }
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }
        public string Label { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public Color MarkerColor { get; set; } = Color.Black;
        public LineStyle LineStyle { get; set; } = LineStyle.Solid;
        public MarkerShape MarkerShape { get; set; } = MarkerShape.filledCircle;
        public double LineWidth { get; set; } = 1;
        public float MarkerLineWidth { get; set; } = 1;
        public float MarkerSize { get; set; } = 5;
        public NanBehavior OnNaN = NanBehavior.Throw;

        public ScatterPlot(double[] xs, double[] ys)
        {
            if (xs.Length != ys.Length)
                throw new ArgumentException("xs and ys must have the same length");
            Xs = xs;
            Ys = ys;
        }

        public (double xMin, double xMax, double yMin, double yMax) GetAxisLimits()
        {
            double xMin = double.NaN, xMax = double.NaN, yMin = double.NaN, yMax = double.NaN;
            for (int i = 0; i < Xs.Length; i++)
            {
                double x = Xs[i] + OffsetX, y = Ys[i];
                if (IsFinite(x) && IsFinite(y))
                {
                    xMin = double.IsNaN(xMin) ? x : Math.Min(xMin, x);
                    xMax = double.IsNaN(xMax) ? x : Math.Max(xMax, x);
                    yMin = double.IsNaN(yMin) ? y : Math.Min(yMin, y);
                    yMax = double.IsNaN(yMax) ? y : Math.Max(yMax, y);
                }
            }
            return (xMin, xMax, yMin, yMax);
        }

        private static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        /// <summary>Pixels beyond this stay finite for GDI+ while far outside any figure.</summary>
        protected static float Clamp(float px) => Math.Max(-1e6f, Math.Min(1e6f, px));

        public virtual void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            var segments = new List<List<PointF>> { new List<PointF>() };
            for (int i = 0; i < Xs.Length; i++)
            {
                if (!IsFinite(Xs[i]) || !IsFinite(Ys[i]))
                {
                    if (OnNaN == NanBehavior.Throw)
                        throw new InvalidOperationException("data contains NaN; set OnNaN to Ignore or Gap");
                    if (OnNaN == NanBehavior.Gap)
                        segments.Add(new List<PointF>());
                    continue;
                }
                segments[segments.Count - 1].Add(new PointF(Clamp(xDims.GetPixel(Xs[i] + OffsetX)), Clamp(yDims.GetPixel(Ys[i]))));
            }
            foreach (List<PointF> points in segments)
                RenderPoints(g, points);
        }

        protected void RenderPoints(Graphics g, List<PointF> points)
        {
            if (LineStyle != LineStyle.None && LineWidth > 0 && points.Count > 1)
                using (Pen pen = Tools.Pen(LineColor, LineWidth, LineStyle))
                    g.DrawLines(pen, points.ToArray());
            foreach (PointF point in points)
                Tools.Marker(g, MarkerShape, MarkerColor, MarkerSize, MarkerLineWidth, point);
        }

        /// <summary>Legend sample: a short line with one marker in the middle.</summary>
        internal void RenderSample(Graphics g, RectangleF area)
        {
            float middle = area.Top + area.Height / 2;
            RenderPoints(g, new List<PointF> { new PointF(area.Left, middle), new PointF(area.Right, middle) });
        }

        /// <summary>Nearest point by X distance only (raw Xs, without OffsetX).</summary>
        public virtual (double x, double y, int index) GetPointNearestX(double x)
        {
            int best = 0;
            for (int i = 1; i < Xs.Length; i++)
                if (Math.Abs(Xs[i] - x) < Math.Abs(Xs[best] - x))
                    best = i;
            return (Xs[best], Ys[best], best);
        }

        /// <summary>Nearest point in the plane, Y distances weighted by xyRatio.</summary>
        public (double x, double y, int index) GetPointNearest(double x, double y, double xyRatio = 1)
        {
            int best = 0;
            double bestDistance = double.PositiveInfinity;
            for (int i = 0; i < Xs.Length; i++)
            {
                double dx = Xs[i] - x, dy = (Ys[i] - y) * xyRatio;
                if (dx * dx + dy * dy < bestDistance)
                {
                    bestDistance = dx * dx + dy * dy;
                    best = i;
                }
            }
            return (Xs[best], Ys[best], best);
        }
    }

    /// <summary>
    /// A series with ascending Xs, drawn as per-pixel-column minimum/maximum when denser than the pixels.
    /// </summary>
    public class SignalPlotXY : ScatterPlot
    {
        /// <summary>
        /// The Xs are not checked for ascending order here, though both the binary search and the
        /// per-column drawing need it; ScottPlot's SignalPlotXY rejects unsorted Xs when its data
        /// is validated.
        /// </summary>
        public SignalPlotXY(double[] xs, double[] ys) : base(xs, ys)
        {
            OnNaN = NanBehavior.Ignore;
        }

        public override void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            if (Xs.Length < 2 * xDims.DataSizePx || LineStyle == LineStyle.None || LineWidth <= 0)
            {
                base.Render(g, xDims, yDims);
                return;
            }

            var points = new List<PointF>();
            int column = int.MinValue;
            float first = 0, low = 0, high = 0, last = 0;
            for (int i = 0; i <= Xs.Length; i++)
            {
                int next = i < Xs.Length ? (int)Clamp(xDims.GetPixel(Xs[i] + OffsetX)) : int.MaxValue;
                if (i < Xs.Length && double.IsNaN(Ys[i]))
                    continue;
                if (next != column && column != int.MinValue)
                    points.AddRange(new[] { new PointF(column, first), new PointF(column, low), new PointF(column, high), new PointF(column, last) });
                if (i == Xs.Length)
                    break;
                float y = Clamp(yDims.GetPixel(Ys[i]));
                if (next != column)
                {
                    column = next;
                    first = low = high = y;
                }
                low = Math.Min(low, y);
                high = Math.Max(high, y);
                last = y;
            }
            if (points.Count > 1)
                using (Pen pen = Tools.Pen(LineColor, LineWidth, LineStyle))
                    g.DrawLines(pen, points.ToArray());
        }

        /// <summary>Nearest point by X, found by binary search of the ascending Xs.</summary>
        public override (double x, double y, int index) GetPointNearestX(double x)
        {
            int index = Array.BinarySearch(Xs, x);
            if (index < 0)
            {
                index = ~index;
                if (index == Xs.Length || (index > 0 && x - Xs[index - 1] < Xs[index] - x))
                    index--;
            }
            return (Xs[index], Ys[index], index);
        }
    }

    public class MarkerPlot : IPlottable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Color Color { get; set; } = Color.Black;
        public float MarkerSize { get; set; } = 5;
        public MarkerShape MarkerShape { get; set; } = MarkerShape.filledCircle;
        public string Label { get; set; }
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        public (double xMin, double xMax, double yMin, double yMax) GetAxisLimits() => (X, X, Y, Y);

        public void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
            => Tools.Marker(g, MarkerShape, Color, MarkerSize, 1, new PointF(xDims.GetPixel(X), yDims.GetPixel(Y)));
    }

    /// <summary>
    /// A dashed line across the data area at Position, with its formatted position in a box on the axis.
    /// </summary>
    public abstract class AxisLine
    {
        public double Position { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public Color Color { get => LineColor; set => LineColor = value; }
        public LineStyle LineStyle { get; set; } = LineStyle.Dash;
        public Func<double, string> PositionFormatter { get; set; } = position => position.ToString("F2");
        public readonly Drawing.Font PositionLabelFont = new Drawing.Font { Color = Color.White, Size = 12 };
        public Color PositionLabelBackground { get; set; } = Color.Black;
        /// <summary>Label on the right (or top) axis instead of the left (or bottom) one.</summary>
        public bool PositionLabelOppositeAxis { get; set; }

        internal void RenderLabel(Graphics g, PointF anchor, Alignment alignment)
            => Tools.TextBox(g, PositionFormatter(Position), PositionLabelFont, PositionLabelBackground, PositionLabelBackground, anchor, alignment);
    }

    /// <summary>
    /// HLine and VLine here serve only as the crosshair's parts and cannot be added to a plot,
    /// unlike ScottPlot, where they are plottables of their own.
    /// </summary>
    public class HLine : AxisLine { }

    public class VLine : AxisLine { }

    public class Crosshair : IPlottable
    {
        public readonly HLine HorizontalLine = new HLine();
        public readonly VLine VerticalLine = new VLine();
        public double X { get => VerticalLine.Position; set => VerticalLine.Position = value; }
        public double Y { get => HorizontalLine.Position; set => HorizontalLine.Position = value; }
        public Color LineColor { set { HorizontalLine.LineColor = value; VerticalLine.LineColor = value; } }
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        /// <summary>Kept out of autoscaling, so a crosshair never stretches the axes.</summary>
        public (double xMin, double xMax, double yMin, double yMax) GetAxisLimits() => (double.NaN, double.NaN, double.NaN, double.NaN);

        public void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            float x = xDims.GetPixel(X), y = yDims.GetPixel(Y);
            using (Pen pen = Tools.Pen(VerticalLine.LineColor, 1, VerticalLine.LineStyle))
                g.DrawLine(pen, x, yDims.DataOffsetPx, x, yDims.DataOffsetPx + yDims.DataSizePx);
            using (Pen pen = Tools.Pen(HorizontalLine.LineColor, 1, HorizontalLine.LineStyle))
                g.DrawLine(pen, xDims.DataOffsetPx, y, xDims.DataOffsetPx + xDims.DataSizePx, y);
        }

        /// <summary>Position labels in the axis margins, drawn after the clip is lifted.</summary>
        internal void RenderLabels(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            float x = xDims.GetPixel(X), y = yDims.GetPixel(Y);
            float left = xDims.DataOffsetPx, right = left + xDims.DataSizePx, bottom = yDims.DataOffsetPx + yDims.DataSizePx;
            if (x >= left && x <= right)
                VerticalLine.RenderLabel(g, new PointF(x, bottom), Alignment.UpperCenter);
            if (y >= yDims.DataOffsetPx && y <= bottom)
                HorizontalLine.RenderLabel(g, new PointF(HorizontalLine.PositionLabelOppositeAxis ? right : left, y),
                    HorizontalLine.PositionLabelOppositeAxis ? Alignment.MiddleLeft : Alignment.MiddleRight);
        }
    }

    /// <summary>
    /// Text in a box pinned to a corner of the data area.
    /// </summary>
    public class Annotation : IPlottable
    {
        public string Label { get; set; }
        public readonly Drawing.Font Font = new Drawing.Font();
        public Color BackgroundColor { get; set; } = Color.Yellow;
        public Color BorderColor { get; set; } = Color.Black;
        public Alignment Alignment { get; set; }
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        public (double xMin, double xMax, double yMin, double yMax) GetAxisLimits() => (double.NaN, double.NaN, double.NaN, double.NaN);

        public void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            if (string.IsNullOrEmpty(Label))
                return;
            const float margin = 5;
            string name = Alignment.ToString();
            float x = name.EndsWith("Left") ? xDims.DataOffsetPx + margin : name.EndsWith("Right") ? xDims.DataOffsetPx + xDims.DataSizePx - margin : xDims.DataOffsetPx + xDims.DataSizePx / 2;
            float y = name.StartsWith("Upper") ? yDims.DataOffsetPx + margin : name.StartsWith("Lower") ? yDims.DataOffsetPx + yDims.DataSizePx - margin : yDims.DataOffsetPx + yDims.DataSizePx / 2;
            Tools.TextBox(g, Label, Font, BackgroundColor, BorderColor, new PointF(x, y), Alignment);
        }
    }

    /// <summary>
    /// Text in a box beside the point (X, Y).
    /// </summary>
    public class Tooltip : IPlottable
    {
        public string Label { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public readonly Drawing.Font Font = new Drawing.Font();
        public bool IsVisible { get; set; } = true;
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }

        public (double xMin, double xMax, double yMin, double yMax) GetAxisLimits() => (double.NaN, double.NaN, double.NaN, double.NaN);

        public void Render(Graphics g, AxisDimensions xDims, AxisDimensions yDims)
        {
            // The tooltip is drawn as a plain box 5 pixels right of the point, without the arrow
            // that points at the data point in ScottPlot.
            if (!string.IsNullOrEmpty(Label))
                Tools.TextBox(g, Label, Font, Color.White, Color.Black, new PointF(xDims.GetPixel(X) + 5, yDims.GetPixel(Y)), Alignment.MiddleLeft);
        }
    }
}
