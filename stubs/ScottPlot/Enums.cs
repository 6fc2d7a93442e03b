// A small stand-in for the ScottPlot 4 API that this program uses: enums and the Coordinate struct.
using System;

namespace ScottPlot
{
    public enum Alignment { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum Orientation { Horizontal, Vertical }

    public enum LineStyle { None, Solid, Dash, DashDot, DashDotDot, Dot }

    public enum MarkerShape { none, filledCircle, openCircle, filledSquare, openSquare, filledDiamond, eks }

    /// <summary>
    /// Accepted for compatibility; every render here is a single full-quality pass.
    /// </summary>
    public enum RenderType { LowQuality, HighQuality, LowQualityThenHighQualityDelayed }

    /// <summary>
    /// A point in axis units.
    /// </summary>
    public struct Coordinate
    {
        public double X;
        public double Y;

        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public bool IsFinite() => !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsInfinity(X) && !double.IsInfinity(Y);

        public double Distance(Coordinate other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
    }
}
