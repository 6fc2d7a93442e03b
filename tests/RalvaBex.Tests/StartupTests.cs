/*
 * Checks the main window as the running program starts it on the sample folder: the dock panels
 * exist, the measurements table lists cv and eis, and opening a measurement plots it. Other tests
 * change the index or the measurement path, check how the table responds, and restore the folder
 * afterwards so the table again holds two rows.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.Graph;
using RalvaBex.Panels;
using RalvaBex.Properties;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>The main window as the program starts it, on the sample measurement folder.</summary>
    [Collection("Program")]
    public class StartupTests
    {
        private readonly ProgramFixture program;

        public StartupTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void StartCreatesThePanelsAndListsTheFolder()
        {
            // Every one of the six dock panels must already exist at startup.
            foreach (var panel in new[] { DockPanelEnum.Measurements, DockPanelEnum.Fit, DockPanelEnum.Main, DockPanelEnum.Info, DockPanelEnum.SigView, DockPanelEnum.Legend })
                Assert.NotNull(PanelManager.GetDockPanel(panel));
            Assert.Equal(new[] { "cv.idf.sqlite", "eis.idf.sqlite" }, program.ListedFiles());
            // A docked panel is on top at its own centre, not covered by another of the dock panel's controls.
            Assert.True(program.Run(() =>
            {
                var dockPanel = program.Form.DockPanel;
                // Takes the centre of the measurements panel in screen coordinates and converts it
                // to the dock panel's own client coordinates.
                var centre = dockPanel.PointToClient(program.Measurements.PointToScreen(new Point(program.Measurements.Width / 2, program.Measurements.Height / 2)));
                // Hidden children are skipped, so the test passes only if a DockWindow is the
                // visible control at that point.
                return dockPanel.GetChildAtPoint(centre, GetChildAtPointSkip.Invisible) is DockWindow;
            }));
        }

        [Fact]
        public void SelectingAMeasurementPlotsIt()
        {
            program.Run(() => PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).OpenMeasurement(new[] { program.Folder + "cv.idf.sqlite" }));
            // Waits for one selected row and a view 1 graph of the 12 points stored in
            // cv.idf.sqlite.
            program.WaitUntil(() => program.Measurements.DataGridMeasurements.SelectedRows.Count == 1
                && program.ProcessHandler.PlotWindowHandler.GetViewData(1).Any(d => d.X != null && d.X.Count() == 12));
            Assert.Equal("cv.idf.sqlite", program.Run(() => program.Measurements.DataGridMeasurements.SelectedRows[0].Cells["File"].Value));
        }

        [Fact]
        public void AMeasurementWithNoEndTimeIsListedAsOpenEnded()
        {
            // A second row for cv.idf.sqlite whose end time is NULL.
            SampleFolder.Execute(program.Folder + "index.sqlite", "INSERT INTO measurements VALUES ('cv.idf.sqlite',2,'A10001','Cell A','2026-01-09 10:00:00',NULL,'LinearSweep','Cyclic','CV running','Demo','Lab',0,1,9,1,'')");
            try
            {
                program.Run(() => program.Measurements.UpdateTable(true));
                program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 3);
                var row = program.Run(() => program.Measurements.DataGridMeasurements.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Title"].Value == "CV running"));
                // The missing end time is shown as DateTime.MaxValue.
                Assert.Equal(DateTime.MaxValue, program.Run(() => row.Cells["End_Time"].Value));
            }
            finally
            {
                // The row is removed by its title, because its file name is the same as the
                // original cv row.
                SampleFolder.Execute(program.Folder + "index.sqlite", "DELETE FROM measurements WHERE title = 'CV running'");
                program.Form.BeginInvoke((Action)(() => program.Measurements.UpdateTable(true)));
                program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 2);
            }
        }

        [Fact]
        public void FolderWithoutIndexShowsTheMessageAndAnEmptyTable()
        {
            // A new empty directory, so it has no index.sqlite.
            var empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(empty);
            try
            {
                program.Run(() => Settings.Default.MeasurementPath = empty);
                // Posted with BeginInvoke so the test thread stays free to find and close the
                // message box while it is open.
                program.Form.BeginInvoke((Action)(() => program.Measurements.UpdateTable(true)));
                Form box = null;
                // Polls the open forms until one whose type name contains MessageBox appears.
                program.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"))) != null);
                program.Run(box.Close);
                program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 0);
            }
            finally
            {
                // Restores the fixture's folder and waits until both sample files are listed
                // again.
                program.Run(() => Settings.Default.MeasurementPath = program.Folder);
                program.Form.BeginInvoke((Action)(() => program.Measurements.UpdateTable(true)));
                program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 2);
            }
        }
    }
}
