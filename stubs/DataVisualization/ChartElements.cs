// A small stand-in for the Windows Forms chart control (its areas, axes and series), written because
// Mono's is a non-working stub. Only the members the program uses are here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Point, Line, Column }

    public enum AxisType { Primary, Secondary }

    public enum AxisEnabled { Auto, True, False }

    public enum IntervalAutoMode { FixedCount, VariableCount }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
    }

    public class Axis
    {
        public IntervalAutoMode IntervalAutoMode { get; set; }
        public bool IsStartedFromZero { get; set; } = true;
        public bool IsLogarithmic { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public Grid MajorGrid { get; } = new Grid();
        public AxisEnabled Enabled { get; set; }

        // Scale of the last drawing, in axis units (decades on a logarithmic axis).
        internal double Min, Max, Step;

        internal bool Accepts(double v) => !double.IsNaN(v) && !double.IsInfinity(v) && (!IsLogarithmic || v > 0);

        internal double Transform(double v) => IsLogarithmic ? Math.Log10(v) : v;

        /// <summary>
        /// Picks a range and a round tick step for the values; a fixed count aims at five intervals,
        /// a variable count at one per 50 pixels of axis length.
        /// </summary>
        internal void Scale(IEnumerable<double> values, int pixels)
        {
            double lo = double.MaxValue, hi = double.MinValue;
            foreach (double v in values)
            {
                if (!Accepts(v))
                    continue;
                lo = Math.Min(lo, Transform(v));
                hi = Math.Max(hi, Transform(v));
            }
            if (lo > hi)
            {
                lo = 0;
                hi = 1;
            }
            if (IsStartedFromZero && !IsLogarithmic)
            {
                lo = Math.Min(lo, 0);
                hi = Math.Max(hi, 0);
            }
            if (lo == hi)
            {
                lo -= 1;
                hi += 1;
            }
            int count = IntervalAutoMode == IntervalAutoMode.FixedCount ? 5 : Math.Max(2, pixels / 50);
            double raw = (hi - lo) / count;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            Step = raw <= magnitude ? magnitude : raw <= 2 * magnitude ? 2 * magnitude : raw <= 5 * magnitude ? 5 * magnitude : 10 * magnitude;
            if (IsLogarithmic)
                Step = Math.Max(1, Math.Round(Step));
            Min = Math.Floor(lo / Step) * Step;
            Max = Math.Ceiling(hi / Step) * Step;
        }

        internal float ToPixel(double v, float from, float to) => (float)(from + (Transform(v) - Min) / (Max - Min) * (to - from));

        internal IEnumerable<double> Ticks()
        {
            for (int i = 0; Min + i * Step <= Max + Step / 1e6; i++)
            {
                double t = Math.Round((Min + i * Step) / Step) * Step;
                yield return IsLogarithmic ? Math.Pow(10, t) : t;
            }
        }
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisX2 { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
    }

    public class DataPoint
    {
        public DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }

        public double XValue { get; }
        public double[] YValues { get; }
    }

    public class Series
    {
        internal Chart Owner;
        private SeriesChartType chartType = SeriesChartType.Column;

        public Series(string name) => Name = name;

        public string Name { get; }
        public string XValueMember { get; set; }
        public string YValueMembers { get; set; }
        public AxisType YAxisType { get; set; }

        public SeriesChartType ChartType
        {
            get => chartType;
            set
            {
                chartType = value;
                Owner?.Invalidate();
            }
        }

        /// <summary>
        /// Filled from the chart's data source by Chart.DataBind.
        /// </summary>
        public List<DataPoint> Points { get; } = new List<DataPoint>();
    }

    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart owner;

        internal SeriesCollection(Chart owner) => this.owner = owner;

        public Series Add(string name)
        {
            Series series = new Series(name);
            Add(series);
            return series;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            owner.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.Invalidate();
        }
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
    }
}
