/*
 * Drives the running program through its own menus, grids and dropdowns, sharing one
 * ProgramFixture across the "Program" collection. Panels and dialogs are opened by clicking menu
 * items, controls are found by walking the control tree, and results are read back from panel
 * state or by querying the sample SQLite files directly. Control access goes through program.Run,
 * and conditions that settle later go through program.WaitUntil. Because every test in the
 * collection works on the same program instance, state left by one test carries into the next. For
 * that reason Select retries until the selection holds, and the dropdown tests restore "Basic" in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.DropDownHandler;
using RalvaBex.Graph;
using RalvaBex.Handlers;
using RalvaBex.Panels;
using RalvaBex.Panels.DockPanels;
using RalvaBex.Panels.StandAlonePanels;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>The panels PanelConfig registers, each doing its job in the running program.</summary>
    [Collection("Program")]
    public class PanelTests
    {
        private readonly ProgramFixture program;

        /// <summary>
        /// xUnit hands in the collection's shared fixture, so the same program and sample folder
        /// serve every test here.
        /// </summary>
        public PanelTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>Selects the measurement in the table as a click would, again while the start-up listing still resets it.</summary>
        private void Select(string file)
        {
            // Each poll first checks whether exactly this one file is selected; otherwise it sets
            // the grid's current cell on that file's row and returns false so the check runs
            // again.
            program.WaitUntil(() =>
            {
                if (DataHandler.SelectedDBs.Count == 1 && DataHandler.SelectedDBs[0].FileWithoutPath == file)
                    return true;
                var grid = program.Measurements.DataGridMeasurements;
                // First throws if no row's File cell matches, so the file must already be listed;
                // a DataGridView only accepts a visible cell as CurrentCell, hence the Visible
                // filter.
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["File"].Value.ToString() == file).Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                return false;
            });
        }

        /// <summary>Opens a panel or window through the main window's menu, as a user does.</summary>
        private void Open(string menuItem) => program.Run(() => MenuItem(menuItem).PerformClick());

        /// <summary>Opens a dialog through the menu without waiting for it to close.</summary>
        private void OpenDialog(string menuItem) => program.Form.BeginInvoke((Action)(() => MenuItem(menuItem).PerformClick()));

        /// <summary>
        /// Searches only the items one level below each top-level menu and returns the first whose
        /// text matches; First throws when none does.
        /// </summary>
        private ToolStripItem MenuItem(string text) => program.Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
            .SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).First(i => i.Text == text);

        /// <summary>
        /// Depth-first search that tests a control before its children and returns the first match
        /// in child order, or null; FirstOrDefault on the lazy Select stops at the first subtree
        /// that yields a match.
        /// </summary>
        private static Control Find(Control root, Func<Control, bool> match) =>
            match(root) ? root : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

        /// <summary>
        /// Opens a fresh connection to a file in the shared folder; Convert.ToInt64 accepts
        /// whichever numeric type the scalar comes back as.
        /// </summary>
        private long Count(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + program.Folder + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        [Fact]
        public void EveryPanelOpensFromTheMenu()
        {
            // Each name serves both as menu text and as the DockPanelEnum member parsed below, so
            // a menu item whose text differs from its enum member fails here.
            foreach (var name in new[] { "Method", "Legend", "Battery", "Export", "Analyze", "QueryBuilder", "PlotLegend" })
            {
                Open(name);
                Assert.True(program.Run(() => PanelManager.GetDockPanel((DockPanelEnum)Enum.Parse(typeof(DockPanelEnum), name)).Visible), name);
            }
            // Checks the concrete type registered behind the Export entry.
            Assert.IsType<PanelExport2>(PanelManager.GetDockPanel(DockPanelEnum.Export));
            // Closing a window only hides it; the tests leave them open (Mono under Xvfb can hang
            // when a hidden top-level window is shown again).
            foreach (var name in new[] { "Optimizer", "Browse", "Record and channel data views" })
                Open(name);
            // The stand-alone panels are looked up by enum member rather than menu text, since
            // "Record and channel data views" is not an enum name.
            foreach (var panel in new[] { StandAlonePanelEnum.Optimizer, StandAlonePanelEnum.Browse, StandAlonePanelEnum.CurrentRecordView })
                Assert.True(program.Run(() => PanelManager.GetStandAlonePanel(panel).Visible), panel.ToString());
        }

        [Fact]
        public void ColumnSelectionFromTheMenuHidesTheUntickedColumn()
        {
            // Opened through BeginInvoke so the dialog can run while the test goes on to find it
            // among the open forms.
            OpenDialog("ColumnSelection");
            Form form = null;
            // The assignment inside the predicate keeps the found form for the steps below.
            program.WaitUntil(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is ColumSelection)) != null);
            var list = (CheckedListBox)program.Run(() => Find(form, c => c is CheckedListBox));
            var title = program.Run(() => list.Items.IndexOf("Title"));
            var grid = program.Measurements.DataGridMeasurements;
            // Ticking first makes the later hide step meaningful, whatever state an earlier test
            // left the column in.
            program.Run(() => list.SetItemChecked(title, true));
            Assert.True(program.Run(() => grid.Columns["Title"].Visible));
            program.Run(() => list.SetItemChecked(title, false));
            Assert.False(program.Run(() => grid.Columns["Title"].Visible));
            program.Run(() => ((Button)Find(form, c => c.Text == "Close")).PerformClick());
            // Waits until the form leaves Application.OpenForms, so a later dialog search cannot
            // find this one.
            program.WaitUntil(() => !Application.OpenForms.Cast<Form>().Contains(form));
        }

        [Fact]
        public void SettingsClosesOnEachButtonAndOpensAgainWithTheSavedFolder()
        {
            // The first Settings is a dialog; SettingsMenu shows the same form again without one.
            foreach (var button in new[] { "OK", "Cancel", "X", "OK" })
            {
                OpenDialog("Settings");
                Form form = null;
                // Only a visible SettingsForm counts, since each round leaves the form hidden
                // rather than disposed.
                program.WaitUntil(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is SettingsForm && f.Visible)) != null);
                var folder = (TextBox)program.Run(() => Find(form, c => c is TextBox));
                // The box must show the fixture folder in every round, including the one after
                // Cancel, where the text was changed before cancelling.
                Assert.Equal(program.Folder, program.Run(() => folder.Text));
                // Editing before Cancel lets the next round show that the edit was discarded.
                if (button == "Cancel")
                    program.Run(() => folder.Text = program.Folder + "cancelled");
                // X stands for the window's close box, done with Form.Close; the other names click
                // the button with that text.
                program.Run(() => { if (button == "X") form.Close(); else ((Button)Find(form, c => c.Text == button)).PerformClick(); });
                // Each way out must hide the form without disposing it, so the next round can show
                // it again.
                program.WaitUntil(() => !form.Visible && !form.IsDisposed);
            }
        }

        [Fact]
        public void MethodPanelShowsTheSelectedMeasurementsMethod()
        {
            Select("cv.idf.sqlite");
            Open("Method");
            // Joins each row's first two cells as key=value to compare with the method entries
            // stored in the file.
            var rows = program.Run(() => PanelManager.GetDockPanel<PanelMethod>(DockPanelEnum.Method).ParameterGrid.Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToList());
            Assert.Contains("Method=CyclicVoltammetry", rows);
            Assert.Contains("Technique=Standard", rows);
            Assert.False(program.Run(() => PanelManager.GetDockPanel<PanelMethod>(DockPanelEnum.Method).TaskGrid.Visible));
        }

        [Fact]
        public void LegendShowsWithTheActiveMeasurements()
        {
            // The check box is looked up by control name inside the measurements panel; checking
            // it shows the legend and clearing it hides it again.
            var active = (CheckBox)program.Run(() => Find(program.Measurements, c => c.Name == "ActiveMeasurementCheckBox"));
            program.Run(() => active.Checked = true);
            Assert.True(program.Run(() => PanelManager.GetDockPanel(DockPanelEnum.Legend).Visible));
            program.Run(() => active.Checked = false);
            Assert.False(program.Run(() => PanelManager.GetDockPanel(DockPanelEnum.Legend).Visible));
        }

        [Fact]
        public void BatteryPanelShowsMassDensityAndVolume()
        {
            // Adds a batterydata row for measurement 1 to the calc file beside cv.idf.sqlite
            // before the panel reads it.
            using (var connection = new SQLiteConnection("Data Source=" + program.Folder + "cv.calc.sqlite"))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE batterydata(measurement_id INTEGER, activemass REAL, density REAL, area REAL, crate REAL); INSERT INTO batterydata VALUES (1, 0.5, 2, 0, 0)", connection).ExecuteNonQuery();
            }
            // Select returns at once when the CV is already the only selection, so selecting
            // another file first makes the CV selection a real change.
            Select("eis.idf.sqlite");
            Select("cv.idf.sqlite");
            Open("Battery");
            var values = program.Run(() =>
            {
                var row = PanelManager.GetDockPanel<PanelBattery>(DockPanelEnum.Battery).Grid.Rows[0];
                return new[] { row.Cells["ActiveMass"].Value, row.Cells["Density"].Value, row.Cells["Volume"].Value }.Select(Convert.ToDouble).ToArray();
            });
            // Volume is derived: active mass 0.5 divided by density 2 gives 0.25.
            Assert.Equal(new[] { 0.5, 2, 0.25 }, values);
        }

        [Fact]
        public void AnalyzeFitsTheStraightLineOfTheCV()
        {
            Select("cv.idf.sqlite");
            // Cycle 1 of the sample CV lies on y = 1e-6 A + 1e-5 A/V * x; it is drawn into view 1
            // as the plot handler does.
            var query = new Query(Column.Potential, Column.Current, Column.Time, DataPart.Cycle, 0, 1, "", "", "", 1, "", DropdownProjection.separate) { SkipY2 = true };
            // Query and points are built by hand and handed to SetDataSet, so the fitted data is
            // exactly these six points.
            var points = new GraphPanel.SplitPoints { x = new List<double> { 0, 0.2, 0.4, 0.5, 0.3, 0.1 } };
            // Each y is 1e-6 + 1e-5·x; for example, x = 0.2 gives 3e-6.
            points.y = points.x.Select(x => 1e-6 + 1e-5 * x).ToList();
            points.z = points.x.Select(x => 0.0).ToList();
            // The same 1, 1 is passed to Fit below, so the fit reads this data set.
            program.Run(() => program.ProcessHandler.PlotWindowHandler.SetDataSet(query, 1, 1, points, "CV sample", new PlotMetaData()));
            Open("Analyze");
            var results = program.Run(() => PanelManager.GetDockPanel<PanelAnalyze>(DockPanelEnum.Analyze).Fit(1, 1));
            var fit = Assert.Single(results).Item1;
            // The intercept sits at index 0 and the slope at index 1; 12 decimal places still
            // separates 1e-5 from nearby values at this scale.
            Assert.Equal(1e-5, fit.fittingParametersXY[1], 12);
            Assert.Equal(1e-6, fit.fittingParametersXY[0], 12);
            // Points lying exactly on a line give an R² of 1.
            Assert.Equal(1, fit.fitQualityY.RSquared, 9);
        }

        [Fact]
        public void EisFitParPlotsTheProjectionItShows()
        {
            Select("eis.idf.sqlite");
            var main = PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main);
            // The main panel's dropdowns are told apart by an item each contains; Find returns
            // null, and the cast null, when no combo box holds it.
            ComboBox Box(string item) => (ComboBox)Find(main, c => c is ComboBox box && box.Items.Contains(item));
            // The finally restores Basic, so later tests on the shared program start from the
            // basic layout.
            try
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Multicycle");
                program.Run(() => Box("EISfitpar").SelectedItem = "EISfitpar");
                // Choosing EISfitpar switches the projection dropdown to combined/dual on its own,
                // and view 1's data definition must carry the same projection.
                Assert.Equal("combined/dual", program.Run(() => (string)Box("combined/dual").SelectedItem));
                Assert.Equal(DropdownProjection.combineddual, program.Run(() => program.ProcessHandler.PlotWindowHandler.GetDataDefinition(1).DropdownProjection));
            }
            finally
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Basic");
            }
        }

        [Fact]
        public void EisFitParPlotsOnlyTheSelectedParameter()
        {
            Select("eis.idf.sqlite");
            var fit = PanelManager.GetDockPanel<PanelFit>(DockPanelEnum.Fit);
            // The fit is run first so that a fit result exists for EISfitpar to plot; the test
            // waits for the button to be enabled before clicking it.
            program.WaitUntil(() => fit.BtnFitRun.Enabled);
            program.Run(() => fit.BtnFitRun.PerformClick());
            // One result row is the sign that the fit has finished.
            program.WaitUntil(() => fit.FitResultView.Rows.Count == 1);
            var main = PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main);
            ComboBox Box(string item) => (ComboBox)Find(main, c => c is ComboBox box && box.Items.Contains(item));
            try
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Multicycle");
                program.Run(() => Box("EISfitpar").SelectedItem = "EISfitpar");
                // The first text box found in the main panel takes the parameter number.
                program.Run(() => Find(main, c => c is TextBox).Text = "2");
                // One plot per fit of parameter 2 (R2), under the analysis number the fit got
                program.WaitUntil(() => program.ProcessHandler.PlotWindowHandler.GetViewData(1) is var plots && plots.Count > 0 && plots.All(d => d.Title.EndsWith(" Parameter R2 Fit 1")));
            }
            finally
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Basic");
            }
        }

        [Fact]
        public void MulticycleCyclePartPlotsTheChosenCycle()
        {
            Select("cv.idf.sqlite");
            var main = PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main);
            ComboBox Box(string item) => (ComboBox)Find(main, c => c is ComboBox box && box.Items.Contains(item));
            try
            {
                program.Run(() => Box("Multicycle").SelectedItem = "Multicycle");
                program.Run(() => Box("Task & Cycle").SelectedItem = "Cycle");
                // With Multicycle and Cycle chosen, the same text box takes the cycle number.
                program.Run(() => Find(main, c => c is TextBox).Text = "2");
                // The view must hold exactly one plot titled "Cycle 2", so plots of other cycles
                // or of the basic view must be gone.
                program.WaitUntil(() => program.ProcessHandler.PlotWindowHandler.GetViewData(1).Select(d => d.Title).SequenceEqual(new[] { "Cycle 2" }));
                var graph = program.Run(() => program.ProcessHandler.PlotWindowHandler.GetViewData(1)[0]);
                // Rounding removes floating error; currents are scaled by 1e6 first, so 2e-6
                // compares as 2.
                Assert.Equal(new[] { 0.0, 0.2, 0.4, 0.5, 0.3, 0.1 }, graph.X.Select(x => Math.Round(x, 9)));
                Assert.Equal(new[] { 2.0, 4, 6, 7, 5, 3 }, graph.Y.Select(y => Math.Round(y * 1e6, 9)));
            }
            finally
            {
                // The dropdowns are restored in the reverse of the order they were set.
                program.Run(() => Box("Task & Cycle").SelectedItem = "All");
                program.Run(() => Box("Multicycle").SelectedItem = "Basic");
            }
        }

        [Fact]
        public void AnalyzeRefusesAnImpedanceMeasurement()
        {
            Select("eis.idf.sqlite");
            Open("Analyze");
            // An empty result, not an exception, is how the refusal shows.
            Assert.Empty(program.Run(() => PanelManager.GetDockPanel<PanelAnalyze>(DockPanelEnum.Analyze).Fit(1, 1)));
        }

        [Fact]
        public void QueryBuilderBuildsAndDeletesTheCombinedTables()
        {
            Open("QueryBuilder");
            program.Run(() => PanelManager.GetDockPanel<PanelQueryBuilder>(DockPanelEnum.QueryBuilder).BuildButton.PerformClick());
            // The test waits for the combination version key before counting rows, so the count is
            // read only after the build has written its stamp.
            program.WaitUntil(() => Count("cv.idf.sqlite", "SELECT COUNT(*) FROM metadata WHERE key = 'RalvabexDataCombinationVersion'") == 1);
            // The processed table must hold 12 rows, matching the CV's 12 points.
            Assert.Equal(12, Count("cv.idf.sqlite", "SELECT COUNT(*) FROM PointProcessedTable"));
            program.Run(() => PanelManager.GetDockPanel<PanelQueryBuilder>(DockPanelEnum.QueryBuilder).DeleteButton.PerformClick());
            // Delete drops the table itself, so sqlite_master is checked rather than a row count.
            program.WaitUntil(() => Count("cv.idf.sqlite", "SELECT COUNT(*) FROM sqlite_master WHERE name = 'PointProcessedTable'") == 0);
        }

        [Fact]
        public void CurrentRecordShowsTheSelectedMeasurementAndItsPoint()
        {
            Select("cv.idf.sqlite");
            Open("Record and channel data views");
            // The first row of Table describes the selected CV: its title and serial number, plus
            // a y value read as a double.
            var row = program.Run(() => ((CurrentRecordView)PanelManager.GetStandAlonePanel(StandAlonePanelEnum.CurrentRecordView)).Table.Rows[0]);
            Assert.Equal("CV sample", row["title"]);
            Assert.Equal("A10001", row["serialnumber"]);
            Assert.IsType<double>(row["y"]);
        }

        [Fact]
        public void TaskDistributionOfTheSecondSelectedMeasurementReadsItsOwnTasks()
        {
            // Works on its own new sample folder, not the program's, and adds a task count of 1
            // with a Tech and a Label for task 1.
            var folder = SampleFolder.Create();
            using (var connection = new SQLiteConnection("Data Source=" + folder + "eis.idf.sqlite"))
            {
                connection.Open();
                new SQLiteCommand("INSERT INTO method VALUES (1,'Tasks','1'),(1,'Tasks.Tech[1]','EIS'),(1,'Tasks.Label[1]','CH1:')", connection).ExecuteNonQuery();
            }
            // Selected_Number "2" makes this the second selected measurement, with its file
            // resolved in that folder.
            var db = new SelectedDatabase { Row = new MeasurementGridItem(DateTime.Now, DateTime.Now, "", "eis.idf.sqlite", 0, 1, "Impedance", "", "", "", "Constant E", "", "", folder) { Selected_Number = "2" } };
            // GetTaskDistribution is private, so it is reached by reflection on the program's
            // MQPHandler; Invoke wraps any exception it throws in a TargetInvocationException.
            var distribution = (Handlers.TaskDistribution)typeof(MQPHandler).GetMethod("GetTaskDistribution", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(program.ProcessHandler.MQPHandler, new object[] { db });
            // A single impedance entry shows that the EIS task was read from this file's own
            // method rows.
            Assert.Single(distribution.ImpedanceBreakdown);
        }

        [Fact]
        public void AutoOptimizerReducesEveryListedMeasurement()
        {
            // Waits until both sample files are in the table before the optimizer starts.
            program.WaitUntil(() => program.Measurements.DataGridMeasurements.Rows.Count == 2);
            Open("Optimizer");
            var optimizer = (AutoOptimizer)PanelManager.GetStandAlonePanel(StandAlonePanelEnum.Optimizer);
            program.Run(() => optimizer.StartButton.PerformClick());
            // The test takes StartButton showing again as the sign that the run has ended.
            program.WaitUntil(() => optimizer.StartButton.Visible);
            Assert.True(Count("cv.idf.sqlite", "SELECT COUNT(*) FROM point_small") > 0);
            Assert.True(Count("eis.idf.sqlite", "SELECT COUNT(*) FROM point_small") > 0);
        }

        [Fact]
        public void ReduceDataFromTheTableMenuTwiceWritesThePointSmallSetAndOneVersionStamp()
        {
            Select("cv.idf.sqlite");
            for (int run = 0; run < 2; run++)
            {
                // Forms already open are recorded, so the wait finds only the message box this
                // click brings up.
                var before = program.Run(() => Application.OpenForms.Cast<Form>().ToList());
                // BeginInvoke lets the click show its message box while the test keeps polling.
                program.Form.BeginInvoke((Action)(() => program.Measurements.DataGridMeasurements.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Reduce data").PerformClick()));
                Form box = null;
                program.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox") && !before.Contains(f))) != null);
                program.Run(box.Close);
            }
            Assert.True(Count("cv.idf.sqlite", "SELECT COUNT(*) FROM point_small") > 0);
            // After two runs there must be exactly one stamp, equal to the version of the assembly
            // that holds ProcessHandler, so a repeat run replaces the stamp instead of adding one.
            Assert.Equal(1, Count("cv.idf.sqlite", "SELECT COUNT(*) FROM metadata WHERE key = 'RalvabexDatareductionVersion' AND value = '" + typeof(ProcessHandler).Assembly.GetName().Version + "'"));
        }

        [Fact]
        public void BrowseFilterKeepsOneDevice()
        {
            var count = program.Run(() =>
            {
                // A new BrowsePanel is built, filtered and disposed within one program.Run without
                // being shown; only its file list leaves the delegate.
                var browse = new BrowsePanel();
                ((CheckBox)Find(browse, c => c.Text == "SerialNumber")).Checked = true;
                ((ComboBox)Find(browse, c => c is ComboBox combo && combo.Items.Contains("B20002"))).SelectedItem = "B20002";
                ((Button)Find(browse, c => c.Text == "Apply Filter")).PerformClick();
                // DefaultView applies the filter, so its rows are the files the filter kept.
                var files = ((DataTable)browse.Grid.DataSource).DefaultView.Cast<DataRowView>().Select(r => r["file"].ToString()).ToList();
                browse.Dispose();
                return files;
            });
            // Only the impedance file belongs to device B20002.
            Assert.Equal(new[] { "eis.idf.sqlite" }, count);
        }
    }
}
