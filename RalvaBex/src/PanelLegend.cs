using RalvaBex.DeviceState;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel with the colours of the device states that the measurement table paints into
    /// its live rows; shown while active measurements are listed.
    /// </summary>
    public class PanelLegend : DockContent
    {
        public PanelLegend()
        {
            Text = "Legend";
            HideOnClose = true;
            Controls.Add(new DeviceStateLegendGrid { Dock = DockStyle.Fill });
        }
    }
}
