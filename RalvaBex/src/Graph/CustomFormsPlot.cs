using RalvaBex.Panels.StandAlonePanels;
using NLog;
using static RalvaBex.Panels.StandAlonePanels.ManualScalingInputForm;

namespace RalvaBex.Graph
{
    /// <summary>
    /// Plot control with a "Manual Rescale..." item in its right-click menu, which sets the axis
    /// limits of this plot from ManualScalingInputForm.
    /// </summary>
    public class CustomFormsPlot : ScottPlot.FormsPlot
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public CustomFormsPlot()
        {
            RightClickMenu.Items.Add("Manual Rescale...", null, (s, e) => ManualRescale());
        }

        /// <summary>
        /// Opens the dialog with the current limits and applies its result: given limits are set,
        /// axes on automatic are autoscaled again (X index 0, left Y index 0, right Y index 1).
        /// </summary>
        private void ManualRescale()
        {
            ManualScalingInput input;
            using (ManualScalingInputForm form = new ManualScalingInputForm())
            {
                input = form.ShowDialog(Plot.XAxis.Dims.Min, Plot.XAxis.Dims.Max, Plot.LeftAxis.Dims.Min, Plot.LeftAxis.Dims.Max, Plot.RightAxis.Dims.Min, Plot.RightAxis.Dims.Max);
            }
            ApplyScaling(input);
        }

        internal void ApplyScaling(ManualScalingInput input)
        {
            logger.Debug($"ApplyScaling X:{input.MinX}..{input.MaxX} YL:{input.MinYLeft}..{input.MaxYLeft} YR:{input.MinYRight}..{input.MaxYRight}");
            if (input.AutoScaleX)
                Plot.AxisAutoX(Plot.XAxis.AxisIndex);
            else
                Plot.SetAxisLimitsX(input.MinX.Value, input.MaxX.Value, Plot.XAxis.AxisIndex);

            if (input.AutoScaleYLeft)
                Plot.AxisAutoY(Plot.LeftAxis.AxisIndex);
            else
                Plot.SetAxisLimitsY(input.MinYLeft.Value, input.MaxYLeft.Value, Plot.LeftAxis.AxisIndex);

            if (input.AutoScaleYRight)
                Plot.AxisAutoY(Plot.RightAxis.AxisIndex);
            else
                Plot.SetAxisLimitsY(input.MinYRight.Value, input.MaxYRight.Value, Plot.RightAxis.AxisIndex);

            Refresh(false, false);
        }
    }
}
