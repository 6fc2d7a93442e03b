/*
 * Tests that push query data through the storage path used for plotting, check the resulting
 * points against sample SQLite measurement files, and round-trip a saved workspace. Each pipeline
 * test builds a SelectedDatabase row that points at a sample file, plus a Query and a
 * QuerySelection. Load fills a new DataStorageHandler, and Run then asks the stored data for the
 * selected part ids and maps each id to its points through a callback. Several tests rewrite the
 * sample database with SQL before loading. WorkspaceTests does its steps through the shared
 * program fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalvaBex.DataHandling;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.Panels.PanelStates;
using RalvaBex.QueryHandling.DataHandlers;
using Xunit;
using static CyvaLix.Database;
using static RalvaBex.Graph.GraphPanel;

namespace RalvaBex.Tests
{
    /// <summary>A query for one view, loaded and selected as the plot pipeline does, on the sample folder.</summary>
    public class PipelineTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test calls SampleFolder.Create
        /// for itself before any SQL changes the files.
        /// </summary>
        private readonly string folder = SampleFolder.Create();

        /// <summary>
        /// Only the file name, method, technique and folder vary; both timestamps are the current
        /// time and the other row fields are fixed or empty.
        /// </summary>
        private SelectedDatabase Measurement(string file, string method, string technique) =>
            new SelectedDatabase { Row = new MeasurementGridItem(DateTime.Now, DateTime.Now, "", file, 0, 1, method, "", "", "", technique, "", "", folder) };

        /// <summary>
        /// The query's cycle text is parsed with bounds 0 and the measurement's MaxCycle; the
        /// channel and the analog channel are both fixed to 1.
        /// </summary>
        private QuerySelection Selection(SelectedDatabase db, Query q) =>
            new QuerySelection { cycleSelection = RangeParser.Parse(q.CycleSelection, 0, db.MaxCycle), channelSelection = new[] { 1 }, analogChannelSelection = new[] { 1 } };

        /// <summary>Loads the query's data into a new storage, as the plot pipeline does for a selected measurement.</summary>
        private DataStorageHandler Load(SelectedDatabase db, Query q, QuerySelection selection)
        {
            // The data type and the selection are stored on the query before HandleData reads
            // them.
            q.DataType = DataTypeConfigs.GetDataType(q.X, q.Y, q.Z);
            q.Selection = selection;
            // A new handler for each load means nothing stored by an earlier load is reused.
            var handler = new DataStorageHandler(null);
            // The measurement is added to the handler before HandleData is asked to fill it.
            handler.AddMeasurement(db);
            Assert.True(handler.HandleData(db, q, q.Selection));
            return handler;
        }

        /// <summary>Loads the query's data into a new storage and returns the points of every selected part.</summary>
        private SplitPoints[] Run(SelectedDatabase db, Query q, Func<DataStorage, int, SplitPoints> points)
        {
            // GetData returns the stored data together with its lookup table, and both are needed
            // to resolve which parts the selection picks.
            var handler = Load(db, q, Selection(db, q));
            var (data, lut) = handler.GetData(db.File, db.MeasurementID);
            return data.GetDataSelection(lut, q.Selection, q, db, false).Select(id => points(data, id)).ToArray();
        }

        [Fact]
        public void CvPotentialAndCurrentOfCycleTwoAreThatCyclesPoints()
        {
            var db = Measurement("cv.idf.sqlite", "CyclicVoltammetry", "Standard");
            // The cycle text "2" selects only cycle 2, so exactly one part is expected.
            var q = new Query(Column.Potential, Column.Current, Column.Time, DataPart.Cycle, 0, 0, "2", "", "", 1, "", DropdownProjection.separate);
            var cycle = Assert.Single(Run(db, q, (data, id) => data.GetData(q, db, id)));
            Assert.Equal(new[] { 0.0, 0.2, 0.4, 0.5, 0.3, 0.1 }, cycle.x);
            Assert.Equal(new[] { 2e-6, 4e-6, 6e-6, 7e-6, 5e-6, 3e-6 }, cycle.y);
            // The z column is time, and cycle 2 runs from 7 to 12 s.
            Assert.Equal(new[] { 7.0, 8, 9, 10, 11, 12 }, cycle.z);
        }

        [Fact]
        public void DQdEOfAPointThatRepeatsItsChargeAndPotentialIsZero()
        {
            // Charge becomes time times 1e-6 for every point, then point 2 is given potential 0.0
            // and charge 1e-6, matching the point before it as the test name states.
            SampleFolder.Execute(folder + "cv.idf.sqlite", "UPDATE point SET q = t * 1e-6; UPDATE point SET x = 0.0, q = 1e-6 WHERE point_id = 2");
            var db = Measurement("cv.idf.sqlite", "CyclicVoltammetry", "Standard");
            var q = new Query(Column.Potential, Column.DQDE, Column.Zero, DataPart.Cycle, 0, 0, "1", "", "", 1, "", DropdownProjection.separate);
            var cycle = Assert.Single(Run(db, q, (data, id) => data.GetData(q, db, id)));
            // Index 1 is the second point of cycle 1; with no change in charge or potential, dQ/dE
            // is expected to be 0.
            Assert.Equal(0.0, cycle.y[1]);
        }

        [Fact]
        public void CapacityOfARunningCycleThatDischargesBeforeItChargesKeepsTheFinishedCycles()
        {
            // Cycle 1 charges in task 1; cycle 2, still running, has only reached its discharge task 2.
            SampleFolder.Execute(folder + "cv.idf.sqlite", "UPDATE point SET q = t * 1e-6; UPDATE measurementpart SET level = 2 WHERE measurementpart_id = 2");
            var db = Measurement("cv.idf.sqlite", "CyclicVoltammetry", "Standard");
            var q = new Query(Column.UserCycle, Column.Qc, Column.Qd, DataPart.All, 0, 0, "all", "", "", 1, "", DropdownProjection.separate);
            var selection = Selection(db, q);
            // Both cycles charge in task 1 and discharge in task 2, so cycle 2, which has only
            // reached task 2, has discharged but not yet charged.
            selection.taskDistribution = new Handlers.TaskDistribution
            {
                ChargeTasksPerCycle = new Dictionary<int, List<int>> { [1] = new List<int> { 1 }, [2] = new List<int> { 1 } },
                DisChargeTasksPerCycle = new Dictionary<int, List<int>> { [1] = new List<int> { 2 }, [2] = new List<int> { 2 } }
            };
            // Load is called directly because this selection carries a task distribution that
            // Selection does not build.
            var (data, _) = Load(db, q, selection).GetData(db.File, db.MeasurementID);
            // The user-cycle axis holds only 1.0: the finished cycle is kept and the running cycle
            // 2 gives no point.
            Assert.Equal(new[] { 1.0 }, data.GetData(q, db, 1).x);
        }

        [Fact]
        public void AnalogInputOfARunningMeasurementTakesItsNewPoints()
        {
            // Analog channel 1 gets each point's time as its value, so analog values can be
            // checked against time.
            SampleFolder.Execute(folder + "cv.idf.sqlite", "INSERT INTO analog SELECT point_id, 1, t FROM point");
            var db = Measurement("cv.idf.sqlite", "CyclicVoltammetry", "Standard");
            // An active status marks the measurement as running.
            db.Row.Status = "active";
            var q = new Query(Column.Time, Column.Potential, Column.Analog, DataPart.All, 0, 0, "all", "", "", 1, "", DropdownProjection.separate);
            var handler = Load(db, q, Selection(db, q));
            // Point 13 is added to measurement part 2 after the first load, with analog value
            // 13.0.
            SampleFolder.Execute(db.File, "INSERT INTO point (point_id, measurementpart_id, t, x, y, z) VALUES (13,2,13.0,0.0,1e-06,0); INSERT INTO analog VALUES (13,1,13.0)");
            // The same handler is filled a second time; the assertion below expects the new point
            // to be taken in.
            Assert.True(handler.HandleData(db, q, q.Selection));
            var (data, _) = handler.GetData(db.File, db.MeasurementID);
            // Part 2, analog channel 1: the z values are the times 7 to 12 of the earlier points
            // followed by 13 from the new one.
            Assert.Equal(new[] { 7.0, 8, 9, 10, 11, 12, 13 }, data.GetData(q, db, 2, 1).z);
        }

        [Fact]
        public void EisQueryGivesTheImpedanceOfEachFrequency()
        {
            var db = Measurement("eis.idf.sqlite", "Impedance", "Constant E");
            var q = new Query(Column.Frequency, Column.Z1, Column.Z2, DataPart.All, 0, 0, "all", "", "", 1, "", DropdownProjection.separate);
            // The impedance overload with ImpedancePlotType.ZZ supplies the points here.
            var spectrum = Assert.Single(Run(db, q, (data, id) => data.GetData(q, ImpedancePlotType.ZZ, db, id)));
            Assert.Equal(8, spectrum.x.Count);
            // Equal on doubles without a precision compares exactly, so any change in how these
            // values are computed fails these checks.
            Assert.Equal(100.25323881296517, spectrum.x[0]);
            Assert.Equal(15.91146388830292, spectrum.y[0]);
            Assert.Equal(1099.9605231408796, spectrum.x[7]);
            Assert.Equal(6.2829372667583865, spectrum.y[7]);
        }
    }

    /// <summary>The workspace file, saved and loaded by the running program.</summary>
    [Collection("Program")]
    public class WorkspaceTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "Program" collection.
        /// </summary>
        private readonly ProgramFixture program;

        public WorkspaceTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void SavedWorkspaceRestoresTheMeasurementFilters()
        {
            var file = program.Folder + "test.iws";
            var saved = new PanelMeasurementsState { FromLastSelected = true, FromLastValue = 30, FromProjectSelected = true, FromProjectValue = "Demo" };
            var restored = new PanelMeasurementsState();
            program.Run(() =>
            {
                program.Measurements.ApplyState(saved);
                DataHandler.SaveWorkSpace(file);
                // The filters are cleared before loading, so the values read back can only come
                // from the file.
                program.Measurements.ApplyState(new PanelMeasurementsState());
                Assert.True(DataHandler.LoadWorkSpace(file));
                program.Measurements.FillState(restored);
                // Clearing again keeps these filters out of later tests that use the shared
                // program.
                program.Measurements.ApplyState(new PanelMeasurementsState());
            });
            Assert.True(restored.FromLastSelected);
            Assert.Equal(30, restored.FromLastValue);
            Assert.True(restored.FromProjectSelected);
            Assert.Equal("Demo", restored.FromProjectValue);
            // The device filter was never set, so it must stay false after the round trip.
            Assert.False(restored.FromDeviceSelected);
        }
    }
}
