// A small stand-in for the Windows Forms chart control, written because Mono's is a non-working stub.
// It draws the bound columns of its data source as lines, points or columns on the first chart area,
// with a secondary Y axis and logarithmic axes, using System.Drawing.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] Palette = { Color.RoyalBlue, Color.OrangeRed, Color.SeaGreen, Color.DarkOrchid };
        private object dataSource;

        public Chart()
        {
            Series = new SeriesCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();

        public SeriesCollection Series { get; }

        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                Invalidate();
            }
        }

        public void BeginInit() => SuspendLayout();

        public void EndInit()
        {
            ResumeLayout();
            Invalidate();
        }

        /// <summary>
        /// Reads each series' X and Y members from every record of the data source into its points;
        /// without an X member the points are numbered from 1.
        /// </summary>
        public void DataBind()
        {
            IList list = dataSource is IListSource source ? source.GetList() : dataSource as IList;
            foreach (Series series in Series)
            {
                series.Points.Clear();
                if (list == null || string.IsNullOrEmpty(series.YValueMembers))
                    continue;
                foreach (object item in list)
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    double x = string.IsNullOrEmpty(series.XValueMember) ? series.Points.Count + 1 : Value(properties, series.XValueMember, item);
                    series.Points.Add(new DataPoint(x, Value(properties, series.YValueMembers, item)));
                }
            }
        }

        private static double Value(PropertyDescriptorCollection properties, string member, object item)
        {
            PropertyDescriptor property = properties[member] ?? throw new ArgumentException($"The data source has no member '{member}'.");
            return Convert.ToDouble(property.GetValue(item));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
                return;
            // Only the first chart area is drawn, and every series goes on it. The library chart
            // lays out every area and puts each series in the area its ChartArea property names.
            DataBind();

            ChartArea area = ChartAreas[0];
            Graphics g = e.Graphics;
            Series[] primary = Series.Where(s => s.YAxisType == AxisType.Primary).ToArray();
            Series[] secondary = Series.Where(s => s.YAxisType == AxisType.Secondary).ToArray();
            bool showY2 = area.AxisY2.Enabled == AxisEnabled.True || (area.AxisY2.Enabled == AxisEnabled.Auto && secondary.Length > 0);
            int labelWidth = (int)g.MeasureString("-0.0000E+00", Font).Width;
            Rectangle plot = new Rectangle(labelWidth + 4, Font.Height, Width - labelWidth - 4 - (showY2 ? labelWidth + 4 : Font.Height), Height - 3 * Font.Height);
            if (plot.Width < 10 || plot.Height < 10)
                return;

            area.AxisX.Scale(Series.SelectMany(s => s.Points).Select(p => p.XValue), plot.Width);
            area.AxisY.Scale(primary.SelectMany(s => s.Points).Select(p => p.YValues[0]), plot.Height);
            area.AxisY2.Scale(secondary.SelectMany(s => s.Points).Select(p => p.YValues[0]), plot.Height);

            using (Pen gridPen = new Pen(Color.LightGray))
            using (Brush textBrush = new SolidBrush(ForeColor))
            {
                foreach (double t in area.AxisX.Ticks())
                {
                    float px = area.AxisX.ToPixel(t, plot.Left, plot.Right);
                    if (area.AxisX.MajorGrid.Enabled)
                        g.DrawLine(gridPen, px, plot.Top, px, plot.Bottom);
                    string text = t.ToString("G5");
                    g.DrawString(text, Font, textBrush, px - g.MeasureString(text, Font).Width / 2, plot.Bottom + 2);
                }
                DrawYAxis(g, area.AxisY, plot, plot.Left, false, gridPen, textBrush);
                if (showY2)
                    DrawYAxis(g, area.AxisY2, plot, plot.Right, true, gridPen, textBrush);
            }
            using (Pen axisPen = new Pen(area.AxisX.LineColor))
                g.DrawLine(axisPen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);

            g.SetClip(plot);
            int columnSeries = Series.Count(s => s.ChartType == SeriesChartType.Column);
            int column = 0;
            for (int i = 0; i < Series.Count; i++)
            {
                Series series = Series[i];
                Axis y = series.YAxisType == AxisType.Secondary ? area.AxisY2 : area.AxisY;
                PointF[] points = series.Points.Where(p => area.AxisX.Accepts(p.XValue) && y.Accepts(p.YValues[0]))
                    .Select(p => new PointF(area.AxisX.ToPixel(p.XValue, plot.Left, plot.Right), y.ToPixel(p.YValues[0], plot.Bottom, plot.Top)))
                    .ToArray();
                Color color = Palette[i % Palette.Length];
                // Only Line, Point and Column series are drawn in this stub, and every other chart
                // type draws nothing. The library control renders many more types.
                if (series.ChartType == SeriesChartType.Line && points.Length > 1)
                {
                    using (Pen pen = new Pen(color, 2))
                        g.DrawLines(pen, points);
                }
                else if (series.ChartType == SeriesChartType.Point)
                {
                    using (Brush brush = new SolidBrush(color))
                        foreach (PointF p in points)
                            g.FillEllipse(brush, p.X - 3, p.Y - 3, 7, 7);
                }
                else if (series.ChartType == SeriesChartType.Column)
                {
                    // Columns stand on zero (on the bottom of a log axis or of a range without zero)
                    // and series of columns stand side by side.
                    float baseLine = y.IsLogarithmic ? plot.Bottom : Math.Max(plot.Top, Math.Min(plot.Bottom, y.ToPixel(0, plot.Bottom, plot.Top)));
                    float width = Math.Max(1f, plot.Width / (1.5f * Math.Max(1, points.Length) * columnSeries));
                    float offset = (column++ - (columnSeries - 1) / 2f) * width - width / 2;
                    using (Brush brush = new SolidBrush(color))
                        foreach (PointF p in points)
                            g.FillRectangle(brush, p.X + offset, Math.Min(p.Y, baseLine), width, Math.Max(1f, Math.Abs(baseLine - p.Y)));
                }
            }
            g.ResetClip();
        }

        private void DrawYAxis(Graphics g, Axis axis, Rectangle plot, int x, bool right, Pen gridPen, Brush textBrush)
        {
            foreach (double t in axis.Ticks())
            {
                float py = axis.ToPixel(t, plot.Bottom, plot.Top);
                if (axis.MajorGrid.Enabled)
                    g.DrawLine(gridPen, plot.Left, py, plot.Right, py);
                string text = t.ToString("G5");
                SizeF size = g.MeasureString(text, Font);
                g.DrawString(text, Font, textBrush, right ? x + 2 : x - size.Width - 2, py - size.Height / 2);
            }
            using (Pen axisPen = new Pen(axis.LineColor))
                g.DrawLine(axisPen, x, plot.Top, x, plot.Bottom);
        }
    }
}
