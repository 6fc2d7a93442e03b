/*
 * Tests that PlotGraph, as created by GraphPanel.PlotPoints, draws CV points at the right pixels
 * and scales its axes to the data. Plot reads one cycle's points directly from the sample
 * database, wraps them in SplitPoints, and plots them on a 640x480 panel. It then takes the
 * panel's first child control as the graph, sizes it, and refreshes it. Line requires exactly one
 * scatter plot, and AssertLimitsContain checks that both axes span all of that line's points,
 * including its X offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using ScottPlot.Plottable;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>PlotGraph drawing a query's points from the sample CV measurement.</summary>
    [Collection("Program")]
    public class PlotGraphTests
    {
        private readonly string folder = SampleFolder.Create();
        private readonly GraphPanel panel = new GraphPanel { Size = new Size(640, 480) };

        private PlotGraph Plot(Column x, Column y, int cycle)
        {
            Assert.True(OpenDBHash(folder + "cv.idf.sqlite", out var hash));
            // The points array can be longer than the number read, so only the first count entries
            // are used below.
            Assert.True(GetDataXYZNew(hash, 1, x, y, Column.Time, DataPart.Cycle, 0, cycle, out var points, out var count, out _));
            CloseDBHash(hash);
            // SkipY2 is set here, where z holds time, while the Y2 test below leaves it unset;
            // Line needs a single scatter plot.
            var query = new Query(x, y, Column.Time, DataPart.Cycle, 0, cycle, "", "", "", 1, "", DropdownProjection.separate) { SkipY2 = true };
            var split = new GraphPanel.SplitPoints
            {
                x = points.Take(count).Select(p => p.X).ToList(),
                y = points.Take(count).Select(p => p.Y).ToList(),
                z = points.Take(count).Select(p => p.Z).ToList()
            };
            panel.PlotPoints(query, split, "CV sample", 1, new PlotMetaData());
            // The graph is read back as the panel's first child control.
            var graph = (PlotGraph)panel.Controls[0];
            // The graph is given the panel's size, so rendering and pixel lookups use 640x480.
            graph.Size = panel.Size;
            graph.RefreshGraph();
            return graph;
        }

        private static ScatterPlot Line(PlotGraph graph) => graph.Plot.GetPlottables().OfType<ScatterPlot>().Single();

        private static void AssertLimitsContain(PlotGraph graph, ScatterPlot line)
        {
            // Drawn x values are the stored Xs shifted by OffsetX, so limits are compared in axis
            // coordinates.
            double[] xs = line.Xs.Select(x => x + line.OffsetX).ToArray();
            // Using double.MinValue as the lower bound turns InRange into a check that the axis
            // minimum is at or below the smallest x.
            Assert.InRange(graph.Plot.XAxis.Dims.Min, double.MinValue, xs.Min());
            Assert.InRange(graph.Plot.XAxis.Dims.Max, xs.Max(), double.MaxValue);
            Assert.InRange(graph.Plot.YAxis.Dims.Min, double.MinValue, line.Ys.Min());
            Assert.InRange(graph.Plot.YAxis.Dims.Max, line.Ys.Max(), double.MaxValue);
        }

        [Fact]
        public void CvCycleIsDrawnInTheLineColourAtItsPoints()
        {
            PlotGraph graph = Plot(Column.Potential, Column.Current, 1);
            ScatterPlot line = Line(graph);
            Assert.Equal(6, line.Xs.Length);
            AssertLimitsContain(graph, line);

            // The plot is rendered once, and every point is checked against that one bitmap.
            using (Bitmap image = graph.Plot.Render())
                for (int i = 0; i < line.Xs.Length; i++)
                {
                    (float px, float py) = graph.Plot.GetPixel(line.Xs[i] + line.OffsetX, line.Ys[i]);
                    // GetPixel returns float pixels, so the round trip is exact to float precision.
                    (double x, double y) = graph.Plot.GetCoordinate(px, py);
                    Assert.Equal(line.Xs[i] + line.OffsetX, x, 3);
                    Assert.Equal(line.Ys[i], y, 3);
                    // The antialiased line is darkest within a pixel of the exact point.
                    Color darkest = (from dx in new[] { -1, 0, 1 } from dy in new[] { -1, 0, 1 }
                                     select image.GetPixel((int)Math.Round(px) + dx, (int)Math.Round(py) + dy))
                                    .OrderBy(c => c.GetBrightness()).First();
                    // The summed RGB difference must stay under 120 out of a possible 765, which
                    // allows for antialiasing.
                    Assert.True(Math.Abs(darkest.R - line.LineColor.R) + Math.Abs(darkest.G - line.LineColor.G) + Math.Abs(darkest.B - line.LineColor.B) < 120,
                        $"point {i} at ({px}, {py}) is {darkest}");
                }
        }

        [Fact]
        public void PointsWithOnlyY2ValuesDrawTheY2Line()
        {
            var query = new Query(Column.Potential, Column.Current, Column.Time, DataPart.Cycle, 0, 1, "", "", "", 1, "", DropdownProjection.separate);
            // y is left unset, so only x and the z values are given.
            var split = new GraphPanel.SplitPoints { x = new List<double> { 0, 0.2, 0.4 }, z = new List<double> { 1, 2, 3 } };
            panel.PlotPoints(query, split, "CV sample", 1, new PlotMetaData());
            var graph = (PlotGraph)panel.Controls[0];
            // With no y values, the drawn line takes its Ys from z.
            Assert.Equal(new double[] { 1, 2, 3 }, Line(graph).Ys);
        }

        [Fact]
        public void ClearThenNewSeriesAutoscalesToTheNewData()
        {
            PlotGraph graph = Plot(Column.Potential, Column.Current, 1);
            // Clearing before the second plot means autoscaling must drop the limits of the first
            // series.
            panel.ClearPlot();
            graph = Plot(Column.Time, Column.Potential, 2);
            ScatterPlot line = Line(graph);
            AssertLimitsContain(graph, line);
            // Time runs 7..12 s in cycle 2, so the potential range of the cleared plot is gone.
            Assert.True(graph.Plot.XAxis.Dims.Min > 1, $"X starts at {graph.Plot.XAxis.Dims.Min}");
        }
    }
}
