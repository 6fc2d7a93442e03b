// A small stand-in for the ScottPlot 4 API that this program uses: axes, their limits and the legend.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using ScottPlot.Plottable;

namespace ScottPlot.Renderable
{
    public enum Edge { Left, Right, Bottom, Top }

    /// <summary>
    /// Limits of one axis in units, and where its data area lies in pixels (from the last layout).
    /// </summary>
    public class AxisDimensions
    {
        public double Min { get; private set; } = -10;
        public double Max { get; private set; } = 10;
        public double Span => Max - Min;
        /// <summary>False until set or autoscaled; an unset axis is autoscaled at the next render.</summary>
        public bool HasBeenSet { get; private set; }
        public float DataOffsetPx { get; private set; }
        public float DataSizePx { get; private set; } = 100;
        public readonly bool IsInverted;

        internal AxisDimensions(bool isInverted) => IsInverted = isInverted;

        public void SetAxis(double min, double max)
        {
            Min = min;
            Max = max;
            HasBeenSet = true;
        }

        public void ResetLimits() => HasBeenSet = false;

        internal void Resize(float offsetPx, float sizePx)
        {
            DataOffsetPx = offsetPx;
            DataSizePx = Math.Max(1, sizePx);
        }

        public float GetPixel(double unit)
        {
            double fraction = (unit - Min) / Span;
            return (float)(DataOffsetPx + (IsInverted ? 1 - fraction : fraction) * DataSizePx);
        }

        public double GetUnit(float pixel)
        {
            double fraction = (pixel - DataOffsetPx) / (double)DataSizePx;
            return Min + (IsInverted ? 1 - fraction : fraction) * Span;
        }

        internal void Pan(float deltaPx)
        {
            double delta = deltaPx * Span / DataSizePx * (IsInverted ? -1 : 1);
            SetAxis(Min - delta, Max - delta);
        }

        /// <summary>Zooms in (factor above 1) or out around the unit under the given pixel.</summary>
        internal void Zoom(double factor, float centrePx)
        {
            double centre = GetUnit(centrePx);
            SetAxis(centre - (centre - Min) / factor, centre + (Max - centre) / factor);
        }
    }

    public class AxisLabel
    {
        public bool IsVisible { get; set; } = true;
        public string Text = "";
        public readonly Drawing.Font Font = new Drawing.Font { Size = 16 };
    }

    public class AxisTicks
    {
        public bool IsVisible { get; set; }
        public readonly Drawing.Font Font = new Drawing.Font { Size = 11 };
    }

    /// <summary>
    /// One of the four plot edges: its line, ticks, tick labels, grid and label.
    /// </summary>
    public class Axis
    {
        private const float TickLength = 5;
        public readonly Edge Edge;
        public readonly AxisDimensions Dims;
        public readonly AxisLabel AxisLabel = new AxisLabel();
        public readonly AxisTicks AxisTicks = new AxisTicks();
        public int AxisIndex { get; }
        public bool IsVisible { get; set; } = true;
        /// <summary>Pixels taken from the figure edge, set by RecalculateAxisSize.</summary>
        public float PixelSize { get; private set; }
        public bool IsHorizontal => Edge == Edge.Bottom || Edge == Edge.Top;

        private System.Drawing.Color lineColor = System.Drawing.Color.Black;
        private bool gridVisible;
        private System.Drawing.Color gridColor = System.Drawing.Color.FromArgb(25, 0, 0, 0);
        private float gridWidth = 1;
        private LineStyle gridStyle = LineStyle.Solid;
        private bool minorLog;
        private bool roundMajorTicks;
        private int minorTickCount;
        private Func<double, string> formatter = value => value.ToString("G6", CultureInfo.InvariantCulture);

        internal Axis(Edge edge, int axisIndex, bool primary)
        {
            Edge = edge;
            AxisIndex = axisIndex;
            Dims = new AxisDimensions(!IsHorizontal);
            gridVisible = primary;
            AxisTicks.IsVisible = primary;
            if (edge == Edge.Top)
                AxisLabel.Font.Bold = true;
        }

        /// <summary>
        /// Styles the major grid; an omitted argument keeps its current value.
        /// </summary>
        public void MajorGrid(bool? enable = null, System.Drawing.Color? color = null, float? lineWidth = null, LineStyle? lineStyle = null)
        {
            gridVisible = enable ?? gridVisible;
            gridColor = color ?? gridColor;
            gridWidth = lineWidth ?? gridWidth;
            gridStyle = lineStyle ?? gridStyle;
        }

        /// <summary>
        /// Colours the axis line, ticks, tick labels and label.
        /// </summary>
        public void Color(System.Drawing.Color color)
        {
            lineColor = color;
            AxisLabel.Font.Color = color;
            AxisTicks.Font.Color = color;
        }

        public string Label(string label = null, System.Drawing.Color? color = null, float? size = null, bool? bold = null, string fontName = null)
        {
            AxisLabel.Text = label ?? AxisLabel.Text;
            AxisLabel.Font.Color = color ?? AxisLabel.Font.Color;
            AxisLabel.Font.Size = size ?? AxisLabel.Font.Size;
            AxisLabel.Font.Bold = bold ?? AxisLabel.Font.Bold;
            if (fontName != null)
                AxisLabel.Font.Family = new FontFamily(fontName);
            return AxisLabel.Text;
        }

        public void TickLabelFormat(Func<double, string> tickFormatter) => formatter = tickFormatter;

        public void Ticks(bool enable) => AxisTicks.IsVisible = enable;

        /// <summary>
        /// Minor ticks spaced as log10 of 2..minorTickCount-1 between major ticks (for data given as log10).
        /// </summary>
        public void MinorLogScale(bool enable, bool roundMajorTicks = true, int minorTickCount = 10)
        {
            minorLog = enable;
            this.roundMajorTicks = roundMajorTicks;
            this.minorTickCount = minorTickCount;
        }

        /// <summary>
        /// Measures the pixels this axis needs at the figure edge for its label and tick labels.
        /// </summary>
        public void RecalculateAxisSize()
        {
            float size = 0;
            if (IsVisible)
            using (var bitmap = new Bitmap(1, 1))
            using (var measureGraphics = Graphics.FromImage(bitmap))
            {
                if (AxisLabel.IsVisible && AxisLabel.Text.Length > 0)
                    using (var font = AxisLabel.Font.Create())
                        size += measureGraphics.MeasureString(AxisLabel.Text, font).Height + 4;
                if (AxisTicks.IsVisible)
                    using (var font = AxisTicks.Font.Create())
                        size += TickLength + 3 + GetTicks(out _).Select(tick =>
                        {
                            SizeF textSize = measureGraphics.MeasureString(formatter(tick), font);
                            return IsHorizontal ? textSize.Height : textSize.Width;
                        }).DefaultIfEmpty(0).Max();
            }
            PixelSize = Math.Max(size, Edge == Edge.Right ? 15 : 5);
        }

        /// <summary>
        /// Major ticks on a 1-2-5 step sized for the pixel length of the axis, and minor log ticks.
        /// </summary>
        internal double[] GetTicks(out double[] minorTicks)
        {
            // Ticks are spaced at a fixed 80 pixels on a horizontal axis and 40 pixels on a
            // vertical one in this stub, whereas ScottPlot chooses the spacing by measuring the
            // formatted tick labels so that they do not overlap.
            int count = Math.Max(2, (int)(Dims.DataSizePx / (IsHorizontal ? 80 : 40)));
            double raw = Dims.Span / count;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double normal = raw / magnitude;
            double step = (normal < 1.5 ? 1 : normal < 3 ? 2 : normal < 7 ? 5 : 10) * magnitude;
            if (minorLog && roundMajorTicks)
                step = Math.Max(1, Math.Round(step));
            if (double.IsNaN(step) || double.IsInfinity(step) || step <= 0)
            {
                minorTicks = new double[0];
                return minorTicks;
            }

            var major = new List<double>();
            var minor = new List<double>();
            for (long k = (long)Math.Floor(Dims.Min / step); k * step <= Dims.Max; k++)
            {
                if (k * step >= Dims.Min)
                    major.Add(k * step);
                for (int m = 2; minorLog && m < minorTickCount; m++)
                {
                    double value = k * step + step * Math.Log10(m);
                    if (value >= Dims.Min && value <= Dims.Max)
                        minor.Add(value);
                }
            }
            minorTicks = minor.ToArray();
            return major.ToArray();
        }

        internal void RenderGrid(Graphics g, RectangleF data)
        {
            if (!IsVisible || !gridVisible || gridStyle == LineStyle.None)
                return;
            using (Pen pen = Drawing.Tools.Pen(gridColor, gridWidth, gridStyle))
                foreach (double tick in GetTicks(out _))
                {
                    float px = Dims.GetPixel(tick);
                    if (IsHorizontal)
                        g.DrawLine(pen, px, data.Top, px, data.Bottom);
                    else
                        g.DrawLine(pen, data.Left, px, data.Right, px);
                }
        }

        internal void Render(Graphics g, RectangleF data)
        {
            if (!IsVisible)
                return;
            float edge = Edge == Edge.Left ? data.Left : Edge == Edge.Right ? data.Right : Edge == Edge.Top ? data.Top : data.Bottom;
            float outward = Edge == Edge.Left || Edge == Edge.Top ? -1 : 1;
            using (var pen = new Pen(lineColor))
            {
                if (IsHorizontal)
                    g.DrawLine(pen, data.Left, edge, data.Right, edge);
                else
                    g.DrawLine(pen, edge, data.Top, edge, data.Bottom);

                if (AxisTicks.IsVisible)
                    using (var font = AxisTicks.Font.Create())
                    using (var brush = new SolidBrush(AxisTicks.Font.Color))
                    {
                        double[] major = GetTicks(out double[] minor);
                        foreach (double tick in minor)
                            DrawTick(g, pen, Dims.GetPixel(tick), edge, outward * TickLength / 2);
                        foreach (double tick in major)
                        {
                            float px = Dims.GetPixel(tick);
                            DrawTick(g, pen, px, edge, outward * TickLength);
                            string text = formatter(tick);
                            SizeF size = g.MeasureString(text, font);
                            float offset = TickLength + 2;
                            if (IsHorizontal)
                                g.DrawString(text, font, brush, px - size.Width / 2, outward > 0 ? edge + offset : edge - offset - size.Height);
                            else
                                g.DrawString(text, font, brush, outward > 0 ? edge + offset : edge - offset - size.Width, px - size.Height / 2);
                        }
                    }
            }

            if (AxisLabel.IsVisible && AxisLabel.Text.Length > 0)
                using (var font = AxisLabel.Font.Create())
                using (var brush = new SolidBrush(AxisLabel.Font.Color))
                using (var format = new StringFormat { Alignment = StringAlignment.Center })
                {
                    SizeF size = g.MeasureString(AxisLabel.Text, font);
                    float outer = edge + outward * PixelSize;
                    if (IsHorizontal)
                    {
                        g.DrawString(AxisLabel.Text, font, brush, data.Left + data.Width / 2, outward > 0 ? outer - size.Height - 2 : outer + 2, format);
                        return;
                    }
                    g.TranslateTransform(outward > 0 ? outer - size.Height - 2 : outer + 2, data.Top + data.Height / 2);
                    g.RotateTransform(outward > 0 ? 90 : -90);
                    g.DrawString(AxisLabel.Text, font, brush, 0, outward > 0 ? -size.Height : 0, format);
                    g.ResetTransform();
                }
        }

        private void DrawTick(Graphics g, Pen pen, float px, float edge, float length)
        {
            if (IsHorizontal)
                g.DrawLine(pen, px, edge, px, edge + length);
            else
                g.DrawLine(pen, edge, px, edge + length, px);
        }
    }

    public class Legend
    {
        public bool IsVisible { get; set; }
        public Alignment Location { get; set; } = Alignment.LowerRight;
        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public readonly Drawing.Font Font = new Drawing.Font { Size = 12 };

        /// <summary>
        /// Draws one entry (line and marker sample, then label) per labelled series inside the data area.
        /// </summary>
        internal void Render(Graphics g, RectangleF data, IEnumerable<ScatterPlot> items)
        {
            // Only ScatterPlot series can appear in this legend, whereas ScottPlot's legend lists
            // every plottable that gives a labelled legend item.
            ScatterPlot[] labelled = items.Where(item => !string.IsNullOrEmpty(item.Label)).ToArray();
            if (!IsVisible || labelled.Length == 0)
                return;
            using (var font = Font.Create())
            using (var brush = new SolidBrush(Font.Color))
            {
                const float sample = 20, pad = 5;
                float rowHeight = g.MeasureString("X", font).Height;
                var places = new List<PointF>();
                float x = 0, y = 0, width = 0;
                foreach (ScatterPlot item in labelled)
                {
                    float itemWidth = sample + pad + g.MeasureString(item.Label, font).Width;
                    if (x > 0 && (Orientation == Orientation.Vertical || x + itemWidth > data.Width - 2 * pad))
                    {
                        x = 0;
                        y += rowHeight;
                    }
                    places.Add(new PointF(x, y));
                    x += itemWidth + pad;
                    width = Math.Max(width, x);
                }
                var box = new SizeF(width + pad, y + rowHeight + 2 * pad);
                string name = Location.ToString();
                float left = name.EndsWith("Left") ? data.Left + pad : name.EndsWith("Right") ? data.Right - pad - box.Width : data.Left + (data.Width - box.Width) / 2;
                float top = name.StartsWith("Upper") ? data.Top + pad : name.StartsWith("Lower") ? data.Bottom - pad - box.Height : data.Top + (data.Height - box.Height) / 2;
                g.FillRectangle(Brushes.White, left, top, box.Width, box.Height);
                g.DrawRectangle(Pens.Black, left, top, box.Width, box.Height);
                for (int i = 0; i < labelled.Length; i++)
                {
                    float itemX = left + pad + places[i].X, middle = top + pad + places[i].Y + rowHeight / 2;
                    labelled[i].RenderSample(g, new RectangleF(itemX, middle - rowHeight / 2, sample, rowHeight));
                    g.DrawString(labelled[i].Label, font, brush, itemX + sample + pad, middle - rowHeight / 2);
                }
            }
        }
    }
}

namespace ScottPlot.Drawing
{
    public class Font
    {
        public FontFamily Family { get; set; } = FontFamily.GenericSansSerif;
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;
        public float Size { get; set; } = 12;
        public bool Bold { get; set; }

        internal System.Drawing.Font Create() => new System.Drawing.Font(Family, Size, Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
    }

    internal static class Tools
    {
        internal static Pen Pen(System.Drawing.Color color, double width, LineStyle style)
        {
            var pen = new Pen(color, (float)width);
            pen.DashStyle = style == LineStyle.Dash ? DashStyle.Dash : style == LineStyle.DashDot ? DashStyle.DashDot
                : style == LineStyle.DashDotDot ? DashStyle.DashDotDot : style == LineStyle.Dot ? DashStyle.Dot : DashStyle.Solid;
            return pen;
        }

        internal static void Marker(Graphics g, MarkerShape shape, System.Drawing.Color color, float size, float lineWidth, PointF p)
        {
            if (shape == MarkerShape.none || size <= 0)
                return;
            float r = size / 2;
            var square = new RectangleF(p.X - r, p.Y - r, size, size);
            PointF[] diamond = { new PointF(p.X, p.Y - r), new PointF(p.X + r, p.Y), new PointF(p.X, p.Y + r), new PointF(p.X - r, p.Y) };
            // Only the six shapes in this switch are drawn; any other marker shape draws nothing
            // in this stub, whereas ScottPlot draws its other marker shapes, such as triangles and
            // crosses.
            using (var brush = new SolidBrush(color))
            using (var pen = new Pen(color, Math.Max(1, lineWidth)))
                switch (shape)
                {
                    case MarkerShape.filledCircle: g.FillEllipse(brush, square); break;
                    case MarkerShape.openCircle: g.DrawEllipse(pen, square); break;
                    case MarkerShape.filledSquare: g.FillRectangle(brush, square); break;
                    case MarkerShape.openSquare: g.DrawRectangle(pen, square.X, square.Y, size, size); break;
                    case MarkerShape.filledDiamond: g.FillPolygon(brush, diamond); break;
                    case MarkerShape.eks:
                        g.DrawLine(pen, p.X - r, p.Y - r, p.X + r, p.Y + r);
                        g.DrawLine(pen, p.X - r, p.Y + r, p.X + r, p.Y - r);
                        break;
                }
        }

        /// <summary>
        /// Draws text in a bordered box whose corner (or centre) given by alignment sits at the anchor.
        /// </summary>
        internal static void TextBox(Graphics g, string text, Font font, System.Drawing.Color background, System.Drawing.Color border, PointF anchor, Alignment alignment)
        {
            using (var systemFont = font.Create())
            using (var brush = new SolidBrush(font.Color))
            using (var fill = new SolidBrush(background))
            using (var pen = new Pen(border))
            {
                SizeF size = g.MeasureString(text, systemFont);
                string name = alignment.ToString();
                float x = name.EndsWith("Left") ? anchor.X : name.EndsWith("Right") ? anchor.X - size.Width : anchor.X - size.Width / 2;
                float y = name.StartsWith("Upper") ? anchor.Y : name.StartsWith("Lower") ? anchor.Y - size.Height : anchor.Y - size.Height / 2;
                g.FillRectangle(fill, x, y, size.Width, size.Height);
                g.DrawRectangle(pen, x, y, size.Width, size.Height);
                g.DrawString(text, systemFont, brush, x, y);
            }
        }
    }
}
