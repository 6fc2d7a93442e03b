/*
 * Drives the Fitting panel of the shared running program: it opens the sample EIS measurement
 * through the main panel, waits until it is selected and the fit button is enabled, then runs two
 * fits with "Delete previous" ticked. It checks that one result is left and that its parameters
 * are near R1 = 100, R2 = 1000 and C1 = 1e-6. Every control access goes through program.Run, which
 * executes it on the UI thread.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using RalvaBex.Configs;
using RalvaBex.Panels;
using Xunit;
using static RalvaBex.DataHandling.DataHandler;

namespace RalvaBex.Tests
{
    /// <summary>The Fitting panel on the running program with the sample EIS measurement.</summary>
    [Collection("Program")]
    public class FitPanelTests
    {
        private readonly ProgramFixture program;

        public FitPanelTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void FitRunStoresTheAnalysisTheResultListShowsAndTheNextReplacesIt()
        {
            var fit = PanelManager.GetDockPanel<PanelFit>(DockPanelEnum.Fit);
            program.Run(() => PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).OpenMeasurement(new[] { program.Folder + "eis.idf.sqlite" }));
            // Opening a measurement finishes later, so the test polls until an impedance
            // measurement is selected and the run button is enabled.
            program.WaitUntil(() => SelectedDBs.Any(d => d.Method == "Impedance") && fit.BtnFitRun.Enabled);

            // Two fits in a row with "Delete previous" ticked (the default): the second replaces the first.
            Assert.True(program.Run(() => fit.CBDeleteOld.Checked));
            program.Run(() => fit.BtnFitRun.PerformClick());
            program.WaitUntil(() => fit.FitResultView.Rows.Count == 1);
            program.Run(() => fit.BtnFitRun.PerformClick());

            program.WaitUntil(() => fit.FitResultView.Rows.Count == 1);
            // Selecting the only result row fills FitData with its parameters.
            program.Run(() => fit.FitResultView.Rows[0].Selected = true);
            var values = program.Run(() => fit.FitData.Rows.Cast<DataRow>().ToDictionary(r => (string)r["Par"], r => (double)r["Value"]));
            Assert.Equal(new[] { "R1", "R2", "C1" }, values.Keys);
            // The allowed errors are 1 for R1, 10 for R2 and 1e-8 for C1.
            Assert.Equal(100, values["R1"], 1.0);
            Assert.Equal(1000, values["R2"], 10.0);
            Assert.Equal(1e-6, values["C1"], 1e-8);
        }
    }
}
