using RalvaBex.Configs;
using RalvaBex.Handlers;
using RalvaBex.Panels;
using RalvaBex.Panels.PanelStates;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// The document panel that holds the plot views; PlotWindowHandler builds the views in its
    /// table layout.
    /// </summary>
    public class PanelMain : DockContent
    {
        private readonly ProcessHandler ProcessHandler;

        public PanelMain(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            Text = "Main";
            CloseButtonVisible = false;
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
            Controls.Add(layout);
            processHandler.PlotWindowHandler.MainPanelTableLayoutPanel = layout;
        }

        /// <summary>
        /// Opens the measurement files given on the command line: fills the measurement table and
        /// selects their rows, which plots them.
        /// </summary>
        public void OpenMeasurement(string[] args)
        {
            var measurements = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements);
            measurements.UpdateTable(true);
            // On start the table's grid selects its first row when it is first shown, so the files
            // are selected once the window is idle.
            System.EventHandler select = null;
            select = (s, e) =>
            {
                Application.Idle -= select;
                foreach (var file in args)
                {
                    measurements.SelectDatabase(Path.GetFileName(file));
                }
            };
            Application.Idle += select;
        }

        public void ApplyState(PanelMainState state)
        {
        }

        public void FillState(PanelMainState state)
        {
        }
    }
}
