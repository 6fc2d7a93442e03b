/*
 * Applies manual scaling input to a plot of three points, (1,10), (2,20) and (3,30). One call sets
 * both X limits and autoscales Y; the next autoscales X and sets the left Y limits.
 */
using System.Drawing;
using RalvaBex.Graph;
using Xunit;
using static RalvaBex.Panels.StandAlonePanels.ManualScalingInputForm;

namespace RalvaBex.Tests
{
    /// <summary>The manual rescale dialog's result applied to a plot.</summary>
    [Collection("Program")]
    public class CustomFormsPlotTests
    {
        [Fact]
        public void ManualLimitsAreSetAndAutomaticAxesFollowTheData()
        {
            var plot = new CustomFormsPlot { Size = new Size(400, 300) };
            plot.Plot.AddScatter(new[] { 1.0, 2.0, 3.0 }, new[] { 10.0, 20.0, 30.0 });
            plot.Refresh(false, false);

            plot.ApplyScaling(new ManualScalingInput { MinX = -5, MaxX = 50, AutoScaleYLeft = true, AutoScaleYRight = true });
            Assert.Equal(-5, plot.Plot.XAxis.Dims.Min);
            Assert.Equal(50, plot.Plot.XAxis.Dims.Max);
            // Autoscaling the left axis fits the data range 10 to 30 plus a small margin, so each
            // limit may lie up to 2 outside it.
            Assert.InRange(plot.Plot.LeftAxis.Dims.Min, 8, 10);
            Assert.InRange(plot.Plot.LeftAxis.Dims.Max, 30, 32);

            plot.ApplyScaling(new ManualScalingInput { AutoScaleX = true, MinYLeft = 0, MaxYLeft = 100, AutoScaleYRight = true });
            // X now follows the data, which starts at 1, so the minimum sits at or just below 1.
            Assert.InRange(plot.Plot.XAxis.Dims.Min, 0.9, 1);
            Assert.Equal(100, plot.Plot.LeftAxis.Dims.Max);
        }
    }
}
