using RalvaBex.Handlers;
using System.Windows.Forms;

namespace RalvaBex.Panels.StandAlonePanels
{
    /// <summary>
    /// Window that reduces the data of every measurement in the measurement table (the point_small
    /// sets the plots use for big files), with a stop button and progress.
    /// </summary>
    public class AutoOptimizer : Form
    {
        internal readonly Button StartButton = new Button { Text = "Start", Dock = DockStyle.Top };
        internal readonly Button StopButton = new Button { Text = "Stop", Dock = DockStyle.Top, Visible = false };
        internal readonly ProgressBar Progress = new ProgressBar { Dock = DockStyle.Top, Visible = false };

        public AutoOptimizer(ProcessHandler processHandler)
        {
            Text = "Data reduction of all measurements";
            Size = new System.Drawing.Size(350, 130);
            StartButton.Click += (s, e) => processHandler.OptimisationHandler.RunMassReduction(StartButton, StopButton, Progress);
            StopButton.Click += (s, e) => processHandler.OptimisationHandler.CancelOperation();
            Controls.Add(Progress);
            Controls.Add(StopButton);
            Controls.Add(StartButton);
        }
    }
}
