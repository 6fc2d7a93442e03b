/*
 * Runs tests against the running program on the shared sample folder: each test adds the eis_osc
 * impedance measurement (eight points with oscillation samples) to the index and opens it, then
 * checks the signal view and the main view. Tests read oscillation data directly from the handler,
 * through the signal view's graph, and as multicycle graphs in view 1, each with and without
 * harmonics. Every test removes the index row afterwards and waits for the table to list only the
 * two files created by SampleFolder.Create, so the other tests in the "Program" collection see the
 * folder as it started.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.Graph;
using RalvaBex.Panels;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>The oscillation samples of impedance points (eis_osc) in the running program: the signal view and the main view.</summary>
    [Collection("Program")]
    public class SignalViewTests
    {
        private readonly ProgramFixture program;

        public SignalViewTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Writes to the index database that the running program lists, so a refresh of its table
        /// picks up the change.
        /// </summary>
        private void Index(string sql) => SampleFolder.Execute(program.Folder + "index.sqlite", sql);

        /// <summary>
        /// Depth-first search through the control tree: it returns the root when it matches,
        /// otherwise the first match found in the children in order, or null when nothing matches.
        /// </summary>
        private static Control Find(Control root, Func<Control, bool> match) =>
            match(root) ? root : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

        /// <summary>Lists and opens eis_osc (its impedance plotted in view 1), runs the steps, then unlists it.</summary>
        private void WithOscMeasurement(Action steps)
        {
            // The measurement file is built only once per folder and kept for later tests; only
            // its index row is added and removed each time.
            if (!File.Exists(program.Folder + "eis_osc.idf.sqlite"))
                SampleFolder.Make(program.Folder + "eis_osc.idf.sqlite", "measurement_schema.sql", "eis_osc.sql");
            Index("INSERT INTO measurements VALUES ('eis_osc.idf.sqlite',1,'B20004','Cell D','2026-01-08 11:00:00','2026-01-08 11:05:00','Constant E','Impedance','EIS osc','Demo','Lab',0,1,9,1,'')");
            try
            {
                program.Run(() => PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).OpenMeasurement(new[] { program.Folder + "eis_osc.idf.sqlite" }));
                // Opening is asynchronous, so this waits for the selection, the impedance data
                // type in view 1 and a plotted graph with all eight impedance points.
                program.WaitUntil(() => DataHandler.SelectedDBs.Count == 1 && DataHandler.SelectedDBs[0].FileWithoutPath == "eis_osc.idf.sqlite"
                    && program.ProcessHandler.MQPHandler.GetDataTypeFromView(1) == DataType.gEIS
                    && program.ProcessHandler.PlotWindowHandler.GetViewData(1).Any(d => d.X != null && d.X.Count() == 8));
                steps();
            }
            finally
            {
                // Runs even when the steps fail, so a leftover row cannot change the row count
                // that other tests expect.
                Index("DELETE FROM measurements WHERE file = 'eis_osc.idf.sqlite'");
                // The refresh is posted with BeginInvoke, and the wait for two rows (cv and eis)
                // confirms that it has taken effect.
                program.Form.BeginInvoke((Action)(() => program.Measurements.UpdateTable(true)));
                program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 2);
            }
        }

        [Fact]
        public void TrackedPointGivesItsWaveformAndHarmonics() => WithOscMeasurement(() =>
        {
            // Point 4 (193 Hz) of impedance part 1 in view 1, as the signal view asks for it.
            var (wave, metadata) = program.Run(() => program.ProcessHandler.MQPHandler.GetOscData(4, 1, 1, false));
            // Without harmonics the result is the raw waveform: 32 samples, with the first two y
            // and z values checked exactly.
            Assert.Equal(32, wave.splitPoints.x.Count);
            Assert.Equal(new[] { 0, 529.0156 }, wave.splitPoints.y.Take(2));
            Assert.Equal(new[] { 800, 840.1852 }, wave.splitPoints.z.Take(2));
            Assert.Equal((4u, 4.0, 40.0), (metadata.PointID, metadata.GainX, metadata.GainY));
            var harmonics = program.Run(() => program.ProcessHandler.MQPHandler.GetOscData(4, 1, 1, true)).Item1.splitPoints;
            // With harmonics, x holds multiples of the point's frequency, so entry 1 is the second
            // harmonic, 2 × 193.0698 Hz, compared to 9 decimals.
            Assert.Equal(2 * 193.06977288832496, harmonics.x[1], 9);
            Assert.Equal(new double[] { 1000, 800, 50 }, harmonics.y.Take(3).Select(v => Math.Round(v)));
            Assert.Equal(new double[] { 800, 0, 100 }, harmonics.z.Take(3).Select(v => Math.Round(v)));
        });

        [Fact]
        public void SignalViewFetchesAgainWhenItsHarmonicsBoxChangesOnTheSamePoint() => WithOscMeasurement(() =>
        {
            var sig = PanelManager.GetDockPanel<PanelSigView>(DockPanelEnum.SigView);
            var graph = (GraphPanel)program.Run(() => Find(sig, c => c is GraphPanel));
            // The harmonics box is cleared first, so the first fetch gives the 32-sample waveform.
            program.Run(() => { sig.BtnSigView.Checked = true; sig.BtnHarmonics.Checked = false; sig.UpdateSignalView(1, 1, 4, 1, 1); });
            Assert.Equal(32, program.Run(() => graph.GetData()[0].X.Length));
            // Same arguments as before, with only the box changed; the length dropping from 32 to
            // 15 shows the view fetched again instead of keeping the earlier graph.
            program.Run(() => { sig.BtnHarmonics.Checked = true; sig.UpdateSignalView(1, 1, 4, 1, 1); });
            Assert.Equal(15, program.Run(() => graph.GetData()[0].X.Length));
        });

        [Fact]
        public void SignalViewFetchesAgainWhenAnotherMeasurementIsSelected() => WithOscMeasurement(() =>
        {
            var sig = PanelManager.GetDockPanel<PanelSigView>(DockPanelEnum.SigView);
            var graph = (GraphPanel)program.Run(() => Find(sig, c => c is GraphPanel));
            program.Run(() => { sig.BtnSigView.Checked = true; sig.BtnHarmonics.Checked = false; sig.UpdateSignalView(1, 1, 4, 1, 1); });
            Assert.Equal(32, program.Run(() => graph.GetData()[0].X.Length));
            program.Run(() => PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).OpenMeasurement(new[] { program.Folder + "eis.idf.sqlite" }));
            program.WaitUntil(() => DataHandler.SelectedDBs.Count == 1 && DataHandler.SelectedDBs[0].FileWithoutPath == "eis.idf.sqlite");
            // The arguments are the same as before, but the selection is now eis, so the graph
            // must come back empty rather than still show the eis_osc waveform.
            program.Run(() => sig.UpdateSignalView(1, 1, 4, 1, 1)); // eis holds no oscillation samples
            Assert.Empty(program.Run(() => graph.GetData()[0].X));
        });

        [Fact]
        public void MulticycleOscShowsTheHarmonicsWhileTicked() => WithOscMeasurement(() =>
        {
            var main = PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main);
            // Finds a combo box by an item it offers, since the boxes are not reached by name.
            ComboBox Box(string item) => (ComboBox)Find(main, c => c is ComboBox box && box.Items.Contains(item));
            // Counts the view 1 graphs with exactly the given number of samples.
            bool Graphs(int count, int length) => program.ProcessHandler.PlotWindowHandler.GetViewData(1).Count(d => d.X != null && d.X.Length == length) == count;
            try
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Multicycle");
                program.Run(() => Box("Osc").SelectedItem = "Osc");
                // Eight graphs, one per impedance point, matching the eight X values awaited when
                // the measurement opened.
                program.WaitUntil(() => Graphs(8, 32)); // the waveform of each impedance point
                var harmonicsBox = (CheckBox)program.Run(() => Find(main, c => c.Text == "Show Harmonics"));
                program.Run(() => harmonicsBox.Checked = true);
                program.WaitUntil(() => Graphs(8, 15));
                var graph = program.Run(() => program.ProcessHandler.PlotWindowHandler.GetViewData(1).Single(d => d.Title == "Impedance 1 193.07Hz"));
                // Dividing by the fundamental gives 1, 2, 3 for the first three harmonics.
                Assert.Equal(new[] { 1, 2, 3.0 }, graph.X.Take(3).Select(x => Math.Round(x / 193.069772888325, 9)));
                Assert.Equal(new double[] { 1000, 800, 50 }, graph.Y.Take(3).Select(v => Math.Round(v)));
                Assert.Equal(new double[] { 800, 0, 100 }, graph.Z.Take(3).Select(v => Math.Round(v)));
                program.Run(() => harmonicsBox.Checked = false);
                program.WaitUntil(() => Graphs(8, 32));
            }
            finally
            {
                // Switching back to Basic keeps the multicycle mode from carrying over into other
                // tests.
                program.Run(() => Box("Multicycle").SelectedItem = "Basic");
            }
        });
    }
}
