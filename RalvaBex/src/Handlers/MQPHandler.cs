/*
 * Coordinates measurement plotting across numbered views. It keeps three things: the selected
 * measurements keyed by hold channel and file, the query that each view's dropdowns define, and a
 * per-view-and-file selection of cycles, tasks, channels and fit parameters derived from the
 * measurement database. MeasurementsChanged compares a new selection with the stored one and, on
 * any change, runs HandleQuery over all views and then HandleChange. HandleChange builds or
 * refreshes each selection, loads data through DataStorageHandler, clears the affected plot
 * windows and sends each measurement-view pair to a query processor chosen by process type, in
 * measurement-number order. Two locks guard the shared dictionaries, and the AcceptChange flag
 * makes HandleQuery and MeasurementsChanged return at once while graphs are being refreshed.
 * Separate helpers read oscillation data and point-level signal details for the first selected
 * measurement and format them for display.
 */
using RalvaBex.Configs;
using RalvaBex.Configs.DataTypeConfigs;
using RalvaBex.DataTypes;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.Panels;
using RalvaBex.QueryHandling.DataHandlers;
using RalvaBex.QueryHandling.QueryProcessors;
using RalvaBex.QueryProcessors;
using RalvaBex.ToolHandling;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using static RalvaBex.Configs.MeasurementQueryPlottingData;
using static CyvaLix.Database;

namespace RalvaBex.Handlers
{
    internal class MQPHandler
    {
        /// <summary>
        /// Caps the lines per series in CreateQuerySelection. When a selection is "all", the count
        /// is divided by 128 and rounded up to form the "#n" string given to RangeParser. So 300
        /// levels give "#3", and 128 or fewer give "#1".
        /// </summary>
        private readonly int MAXLINES = 128;
        /// <summary>
        /// Cleared only while HandleChange refreshes graphs. HandleQuery(bool...) and
        /// MeasurementsChanged return immediately while it is false, so any call that reaches them
        /// during RefreshGraphs does nothing.
        /// </summary>
        private bool AcceptChange = true;
        /// <summary>
        /// Guards QueryStatesPerView. HandleQuery(int) takes it alone; HandleChange takes it inside
        /// SelectedMeasurementLock, so the nesting order is SelectedMeasurementLock, then
        /// QueryStateLock.
        /// </summary>
        private readonly object QueryStateLock = new object();
        /// <summary>
        /// Guards SelectedMeasurements during the diff in MeasurementsChanged and the draw pass in
        /// HandleChange. MeasurementsChanged releases it before calling HandleChange, which takes
        /// it again.
        /// </summary>
        private readonly object SelectedMeasurementLock = new object();
        /// <summary>
        /// The key allows the same file under several hold channels. When a key survives,
        /// MeasurementsChanged replaces its value with the newly passed object.
        /// </summary>
        private readonly Dictionary<(int HoldChannel, string File), SelectedDatabase> SelectedMeasurements = new Dictionary<(int HoldChannel, string File), SelectedDatabase>();
        /// <summary>
        /// Holds one QueryState per view number. HandleQuery(int) creates missing entries, and
        /// GetQueryState(int) returns a fresh state for unknown views without storing it.
        /// </summary>
        private readonly Dictionary<int, QueryState> QueryStatesPerView = new Dictionary<int, QueryState>();
        /// <summary>
        /// Holds every measurement that has been queued as a draw operation. Entries leave only
        /// when MeasurementsChanged drops the measurement.
        /// </summary>
        private readonly HashSet<SelectedDatabase> ShownMeasurements = new HashSet<SelectedDatabase>();
        /// <summary>
        /// The key uses the file and not the hold channel, so two hold channels of one file share a
        /// selection per view. Entries are created on first draw by CycleTaskSelection, rebuilt in
        /// full each pass for active measurements, and otherwise rebuilt by UpdateQuerySelection.
        /// </summary>
        private readonly Dictionary<(int View, string File), QuerySelection> QuerySelectionsPerView = new Dictionary<(int View, string File), QuerySelection>();
        private int PrevSelectedMeasurements;
        /// <summary>
        /// Created in the constructor. HandleData, MeasurementsChanged and GetOscData all store and
        /// read measurement data through this instance.
        /// </summary>
        public DataStorageHandler DataStorageHandler;
        /// <summary>
        /// Feeds ProcessTypeToContainerType. General, gPoint, line and capacity all map to Line,
        /// and any process not listed here yields DataContainerType.Error there.
        /// </summary>
        private readonly Dictionary<QueryProcess, DataContainerType> ProcessTypeToContainerTypeDictionary = new Dictionary<QueryProcess, DataContainerType>()
        {
            { QueryProcess.General, DataContainerType.Line },
            { QueryProcess.Oscil, DataContainerType.Osc },
            { QueryProcess.gEis, DataContainerType.EIS },
            { QueryProcess.gEisFit, DataContainerType.EISFit },
            { QueryProcess.gEisFitPar, DataContainerType.EISFitPar },
            { QueryProcess.gPoint, DataContainerType.Line },
            { QueryProcess.line, DataContainerType.Line },
            { QueryProcess.capacity, DataContainerType.Line },
        };
        /// <summary>
        /// Filled once by GetQueryProcessors. General has no entry, because RunQueryFunction gets
        /// General processors from QueryProcessorFactory on each call.
        /// </summary>
        private Dictionary<QueryProcess, BaseQueryProcessor> QueryProcessors;
        private readonly ProcessHandler ProcessHandler;

        public MQPHandler(ProcessHandler processHandler)
        {
            // Must be set before GetQueryProcessors runs, because that method passes
            // this.ProcessHandler to every processor it builds.
            this.ProcessHandler = processHandler;

            this.DataStorageHandler = new DataStorageHandler(processHandler);
            GetQueryProcessors();
        }
        /// <summary>
        /// Refreshes the query state of one view (view &gt; 0) or of every view 1..NrOfViews, and
        /// collects the views whose state changed. It redraws them through HandleChange only when
        /// implementChanges is set. fitChange stays true only while every handled view reports a
        /// query change without a legend change. For example, view 1 giving (false, true) and view
        /// 2 giving (true, true) make it false, so legends are then redrawn.
        /// </summary>
        public void HandleQuery(bool implementChanges = false, bool skipLegendChange = false, bool legendChangeForce = false, int view = -1)
        {
            if (!AcceptChange)
            {
                return;
            }
            List<int> changedViews = new List<int>();
            bool fitChange = true;
            if (view > 0)
            {
                (bool legendChange, bool fitChange) res = this.HandleQuery(view);
                fitChange &= !res.legendChange && res.fitChange;
                // For a single view this condition reduces to res.fitChange, so a legend-only
                // change does not add the view here, unlike in the all-views loop.
                if ((res.legendChange && res.fitChange) || res.fitChange)
                {
                    changedViews.Add(view);
                }
            }
            else
            {
                for (int i = 1; i <= Properties.Settings.Default.NrOfViews; i++)
                {
                    (bool legendChange, bool fitChange) res = this.HandleQuery(i);
                    fitChange &= !res.legendChange && res.fitChange;
                    // In the all-views loop, a legend change, a query change or legendChangeForce
                    // is enough to add the view.
                    if ((res.legendChange || res.fitChange) || legendChangeForce)
                    {
                        changedViews.Add(i);
                    }
                }
            }
            if (implementChanges && changedViews.Count > 0)
            {
                // Legend work is skipped when the caller asks for it or when every handled view
                // changed only its query.
                HandleChange(changedViews, skipLegendChange: skipLegendChange | fitChange);
            }
        }
        /// <summary>
        /// Draw operations are collected under both locks, the active views are cleared, and then
        /// processors run in ascending measurement number. With liveTimerProc, inactive
        /// measurements get no selection or data load, and a view is redrawn only after HandleData
        /// reports a change for a measurement. Without it, every view that has a stored query is
        /// redrawn. allViews replaces changedViews with all view numbers.
        /// </summary>
        public void HandleChange(List<int> changedViews, bool allViews = false, bool skipLegendChange = false, bool fitChange = false, bool newMeasurement = false, bool liveTimerProc = false)
        {
            if (allViews)
            {
                changedViews = Enumerable.Range(1, Properties.Settings.Default.NrOfViews).ToList();
            }
            List<DrawOperation> DrawOperations = new List<DrawOperation>();
            HashSet<int> activeViews = new HashSet<int>();
            HashSet<int> inactiveMeas = new HashSet<int>();
            bool plotActive = false;
            int selectedMeasurementCount = SelectedMeasurements.Count;
            LegendChange(selectedMeasurementCount);
            try
            {

                lock (SelectedMeasurementLock)
                {
                    // Keyed by measurement Number rather than by file, so measurements that share
                    // a Number share one flag. Once a view reports a change, every later view of
                    // that measurement in this pass is also marked active.
                    Dictionary<int, bool> measurementRedrawRequired = new Dictionary<int, bool>();
                    foreach (SelectedDatabase db in SelectedMeasurements.Values)
                    {
                        if (!measurementRedrawRequired.ContainsKey(db.Number))
                        {
                            measurementRedrawRequired.Add(db.Number, false);
                        }
                        lock (QueryStateLock)
                        {
                            foreach (var queryState in QueryStatesPerView)
                            {
                                // In a live pass, inactive measurements are only collected so that
                                // their numbers can be passed to Clear.
                                if (liveTimerProc && !db.Active)
                                {
                                    inactiveMeas.Add(db.Number);
                                }
                                else
                                {
                                    // Records that at least one measurement-view pair is being
                                    // drawn. A live pass with none returns before clearing
                                    // anything.
                                    plotActive = true;
                                    PanelManager.GetDockPanel<PanelInfo>(DockPanelEnum.Info).UpdateInfoBox();
                                    // On first sight of this (view, file), a full selection is
                                    // built, including a task distribution read from the database.
                                    if (!QuerySelectionsPerView.ContainsKey((queryState.Value.Query.View, db.File)))
                                    {
                                        QuerySelectionsPerView.Add((queryState.Value.Query.View, db.File), CycleTaskSelection(db, queryState.Value.Query, db.MaxCycle));
                                    }
                                    else if (db.Active)
                                    {
                                        // Active measurements get a full rebuild every pass,
                                        // re-reading cycles, fit count and task distribution. The
                                        // old entry is removed first because Dictionary.Add throws
                                        // on an existing key.
                                        if (QuerySelectionsPerView.ContainsKey((queryState.Value.Query.View, db.File)))
                                        {
                                            QuerySelectionsPerView.Remove((queryState.Value.Query.View, db.File));
                                        }

                                        QuerySelectionsPerView.Add((queryState.Value.Query.View, db.File), CycleTaskSelection(db, queryState.Value.Query, db.MaxCycle));
                                    }
                                    else
                                    {
                                        // Inactive measurements keep their stored cycles, fit
                                        // count and task distribution.
                                        UpdateQuerySelection(db, queryState.Value.Query);
                                    }
                                    // qpid chooses the processor for General processes in
                                    // RunQueryFunction.
                                    QueryProcessorIds qpid = DataTypeInfoManager.GetQueryProcessorId(queryState.Value.Query.DataType, queryState.Value.Query.Dpart);
                                    QueryProcess queryProcess = GetProcessType(queryState.Value.Query, qpid);

                                    if (!skipLegendChange)
                                    {
                                        LegendChange(db, QuerySelectionsPerView[(queryState.Value.Query.View, db.File)]);
                                    }

                                    // Read after the branches above, so this is the selection just
                                    // stored for this pair.
                                    QuerySelection selection = QuerySelectionsPerView[(queryState.Value.Query.View, db.File)];
                                    try
                                    {
                                        // The flag is ORed across views, so one reported change
                                        // keeps it true. A failing load is logged, and the draw
                                        // operation is still queued.
                                        measurementRedrawRequired[db.Number] |= HandleData(db, queryState.Value.Query, selection);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e, "Exception in HandleData for {0}", db.File);
                                    }
                                    DrawOperations.Add(new DrawOperation { QueryProcess = queryProcess, Measurement = db, Query = queryState.Value.Query, Selection = selection, QueryProcessorId = qpid });
                                    // With liveTimerProc false the view is always added. In a live
                                    // pass db is active at this point, so only a reported data
                                    // change adds the view.
                                    if (measurementRedrawRequired[db.Number] || !db.Active || !liveTimerProc)
                                    {
                                        activeViews.Add(queryState.Value.Query.View);
                                    }
                                }
                            }
                        }
                    }
                    // Returning here skips the graph refresh and leaves PrevSelectedMeasurements
                    // unchanged.
                    if (liveTimerProc && !plotActive)
                    {
                        return;
                    }
                    ////////////start drawing
                    if (liveTimerProc)
                    {
                        foreach (int view in activeViews)
                        {
                            this.ProcessHandler.PlotWindowHandler.Clear(view, inactiveMeas.ToList());
                        }
                    }
                    else
                    {
                        foreach (int view in activeViews)
                        {
                            this.ProcessHandler.PlotWindowHandler.Clear(view);
                        }
                    }
                    // Every queued measurement is marked as shown, even when its view is not in
                    // activeViews and no processor runs for it.
                    foreach (DrawOperation t in DrawOperations.OrderBy(x => x.Measurement.Number))
                    {
                        ShownMeasurements.Add(t.Measurement);
                        if (activeViews.Contains(t.Query.View))
                        {
                            // A failing processor is logged, and the remaining operations still
                            // draw.
                            try
                            {
                                RunQueryFunction(t.QueryProcess, t.Measurement, t.Query, t.Selection, t.QueryProcessorId, this.ProcessHandler);
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex, "Exception in RunQueryFunction {0}", t.Measurement.File);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in HandleChange");
            }
            // The refresh runs outside both locks with AcceptChange cleared, so HandleQuery and
            // MeasurementsChanged ignore any call made during it.
            AcceptChange = false;
            foreach (int view in activeViews)
            {
                this.ProcessHandler.PlotWindowHandler.RefreshGraphs(view, QueryStatesPerView[view]);
            }
            AcceptChange = true;
            this.PrevSelectedMeasurements = this.SelectedMeasurements.Count;
        }
        /// <summary>
        /// The returned flag tells HandleChange whether a live pass must redraw the view of this
        /// measurement.
        /// </summary>
        public bool HandleData(SelectedDatabase db, Query q, QuerySelection selection)
        {
            return DataStorageHandler.HandleData(db, q, selection);
        }
        /// <summary>
        /// Compares the incoming measurements with SelectedMeasurements. A change is a removed key,
        /// a new key, or a surviving key whose MeasurementID differs. A surviving key with the same
        /// MeasurementID still has its stored object and DataStorageHandler entry replaced, but
        /// triggers no redraw. Returns at once while AcceptChange is false.
        /// </summary>
        public void MeasurementsChanged(Dictionary<(int HoldChannel, string File), SelectedDatabase> measurements)
        {
            if (!AcceptChange)
            {
                return;
            }

            bool MeasurementsChanged = false;
            // Keys are gathered first because removing entries from SelectedMeasurements while
            // enumerating its Keys would throw.
            List<(int, string)> DeleteMeasurementKeys = new List<(int, string)>();
            lock (SelectedMeasurementLock)
            {
                //remove deleted measurements
                foreach ((int, string) key in SelectedMeasurements.Keys)
                {
                    if (!measurements.ContainsKey(key))
                    {
                        DeleteMeasurementKeys.Add(key);
                    }
                }

                foreach ((int, string) key in DeleteMeasurementKeys)
                {
                    // The removal uses the object stored under the key, before that key is dropped
                    // below.
                    if (ShownMeasurements.Contains(SelectedMeasurements[key]))
                    {
                        ShownMeasurements.Remove(SelectedMeasurements[key]);
                    }
                    DataStorageHandler.RemoveMeasurement(SelectedMeasurements[key]);
                    SelectedMeasurements.Remove(key);
                    MeasurementsChanged = true;
                }

                //add new measurements
                foreach (var kvp in measurements)
                {
                    if (!SelectedMeasurements.ContainsKey(kvp.Key))
                    {
                        SelectedMeasurements.Add(kvp.Key, kvp.Value);
                        DataStorageHandler.AddMeasurement(kvp.Value);
                        MeasurementsChanged = true;
                    }
                    else
                    {
                        // Only a different MeasurementID under the same key counts as a change.
                        MeasurementsChanged |= SelectedMeasurements[kvp.Key].MeasurementID != kvp.Value.MeasurementID;
                        // AddMeasurement is also called for surviving keys, so DataStorageHandler
                        // receives the newest object each time.
                        DataStorageHandler.AddMeasurement(kvp.Value);
                        SelectedMeasurements[kvp.Key] = kvp.Value;
                    }

                    //set dropdown menu buttons for transformation in view 1
                    if (kvp.Value.Number == 1)
                    {
                        UpdateMeasurementDropdownStates(kvp.Value);
                    }
                }
            }
            // MultiSelect is updated on every call, even when nothing changed.
            ToolHandler.PlotHelper.MultiSelect = SelectedMeasurements.Count > 1;
            if (MeasurementsChanged)
            {
                // HandleQuery() with defaults only refreshes query states because implementChanges
                // is false. HandleChange then redraws all views, and the selection event fires
                // last.
                this.HandleQuery();
                this.HandleChange(new List<int>(), true);
                this.ProcessHandler.EventHandler.SelectedDatabasesChanged();
            }

        }
        /// <summary>
        /// SetAnalogTransform is called twice per view, once with the transform type and once with
        /// the transform values of this measurement.
        /// </summary>
        private void UpdateMeasurementDropdownStates(SelectedDatabase measurement)
        {
            //transform menu buttons per view
            for (int i = 1; i <= Properties.Settings.Default.NrOfViews; i++)
            {
                this.ProcessHandler.PlotWindowHandler.SetAnalogTransform(i, measurement.TransformType);
                this.ProcessHandler.PlotWindowHandler.SetAnalogTransform(i, measurement.TransformValues);
            }

            //channel menu buttons per view
            int mux = 0;
            int wex = 0;
            // Channel maxima are read only for DBVersionNumber above 5. Otherwise mux and wex stay
            // 0 and the channel box is turned off. For example, mux 1 with wex 3 enables it, and
            // mux 1 with wex 1 disables it.
            if (measurement.DBVersionNumber > 5)
            {
                string query = $@"SELECT MAX(muxchannel), MAX(wexchannel) FROM measurementpart WHERE measurement_id = {measurement.MeasurementID} ";
                try
                {
                    DatabaseHandler.RunQueryReader(measurement.File, query, (SQLiteDataReader reader) =>
                    {
                        while (reader.Read())
                        {
                            mux = reader.GetInt32(0);
                            wex = reader.GetInt32(1);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A failed query is logged, and the channel box is then set from whatever
                    // values were read before the failure.
                    logger.Error(ex, "Failed to get channel");
                }
            }
            for (int i = 1; i <= Properties.Settings.Default.NrOfViews; i++)
            {
                this.ProcessHandler.PlotWindowHandler.SetChannelBox(i, mux > 1 || wex > 1);
            }

            //EIS menu buttons per view
            if (measurement.Method == "Impedance")
            {
                this.ProcessHandler.PlotWindowHandler.SetImpedanceDropwdownState();
            }
            else
            {
                this.ProcessHandler.PlotWindowHandler.SetBaseDropdownState();
            }
        }
        private void LegendChange(SelectedDatabase db, QuerySelection selection)
        {
        }

        private void LegendChange(int count)
        {
        }

        /// <summary>The measurement GetOscData reads; null while none is selected.</summary>
        public SelectedDatabase FirstSelectedMeasurement => SelectedMeasurements.Values.FirstOrDefault();
        /// <summary>
        /// Returns oscillation or harmonics data for one point of the first selected measurement,
        /// together with that point's signal details. It returns (null, empty) for views whose data
        /// type is gEISFitPar, gError or gOsc, when nothing is selected, or when the point is not
        /// found. The view must exist in QueryStatesPerView, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public (SplitPointsContainer, SignalViewData) GetOscData(int point, int set, int view, bool harmonics)
        {
            if (QueryStatesPerView[view].Query.DataType == DataType.gEISFitPar || QueryStatesPerView[view].Query.DataType == DataType.gError || QueryStatesPerView[view].Query.DataType == DataType.gOsc)
            {
                return (null, new SignalViewData());
            }
            if (SelectedMeasurements.Count > 0)
            {
                SelectedDatabase db = FirstSelectedMeasurement;
                (DataStorage data, DataLUT lut) = this.DataStorageHandler.GetData(db.File, db.MeasurementID);
                Dictionary<int, SplitPointsContainer> oscData = harmonics ? data.GetHarmonicsData(set) : data.GetOscData(set);
                // With no stored data for this set, a query set to gOsc (and, for harmonics, to
                // the harmonics columns) asks HandleData to load just this set, and the data is
                // read again.
                if (oscData.Count == 0)
                {
                    Query q = new Query(QueryStatesPerView[view].Query)
                    {
                        DataType = DataType.gOsc
                    };
                    if (harmonics)
                    {
                        q.X = Column.HarmonicsFrequency;
                        q.Y = Column.HarmonicsIabs;
                        q.Z = Column.HarmonicsEabs;
                    }
                    // This is the view query's Selection, with oscSelection replaced by the single
                    // requested set.
                    QuerySelection qs = QueryStatesPerView[view].Query.Selection;
                    qs.oscSelection = new List<int>() { set };
                    this.HandleData(db, q, qs);
                    oscData = harmonics ? data.GetHarmonicsData(set) : data.GetOscData(set);
                }
                // point is a 1-based position among the point ids that have x data, sorted
                // ascending. With ids 12, 15 and 20, point 2 shows id 15. When point exceeds the
                // count, point itself is used as the id.
                int pointToShow = point;
                List<int> pointIDs = oscData.Where(x => x.Value.splitPoints.x.Count > 0).Select(x => x.Key).ToList();
                pointIDs.Sort();
                if (pointIDs.Count >= point)
                {
                    pointToShow = pointIDs[point - 1];
                }
                if (oscData.ContainsKey(pointToShow))
                {
                    return (oscData[pointToShow], this.GetSignalViewData(db, pointToShow));
                }
            }
            return (null, new SignalViewData());
        }
        /// <summary>
        /// Returns gError when the view has no state or no query yet.
        /// </summary>
        public DataType GetDataTypeFromView(int view)
        {
            if (this.QueryStatesPerView.ContainsKey(view))
            {
                if (this.QueryStatesPerView[view].Query != null)
                {
                    return this.QueryStatesPerView[view].Query.DataType;
                }
            }
            return DataType.gError;
        }
        private void GetQueryProcessors()
        {
            // line and gPoint each get their own DatabaseSetQueryProcessor, and gEis and gEisFit
            // each get their own EISProcessor.
            this.QueryProcessors = new Dictionary<QueryProcess, BaseQueryProcessor>()
            {
                { QueryProcess.line, new DatabaseSetQueryProcessor(this.ProcessHandler) },
                { QueryProcess.gPoint, new DatabaseSetQueryProcessor(this.ProcessHandler) },
                { QueryProcess.gEis, new EISProcessor(this.ProcessHandler) },
                { QueryProcess.gEisFit, new EISProcessor(this.ProcessHandler) },
                { QueryProcess.gEisFitPar, new EISFitParProcessor(this.ProcessHandler) },
                { QueryProcess.Oscil, new OscQueryProcessor(this.ProcessHandler) },
                { QueryProcess.capacity, new CapacityProcessor(this.ProcessHandler) },
            };
        }
        private void RunQueryFunction(QueryProcess queryProcess, SelectedDatabase db, Query q, QuerySelection selection, QueryProcessorIds qpid, ProcessHandler ProcessHandler)
        {
            // gEis and gEisFit both go to the gEis entry. A null processor from the factory, or
            // any unlisted process, does nothing. The ProcessHandler parameter is used only for
            // the factory.
            switch (queryProcess)
            {
                case QueryProcess.General:
                    QueryProcessorFactory.GetQueryProcessor(qpid, ProcessHandler)?.ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.Oscil:
                    this.QueryProcessors[QueryProcess.Oscil].ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.gEis:
                case QueryProcess.gEisFit:
                    this.QueryProcessors[QueryProcess.gEis].ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.gEisFitPar:
                    this.QueryProcessors[QueryProcess.gEisFitPar].ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.gPoint:
                    this.QueryProcessors[QueryProcess.gPoint].ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.line:
                    this.QueryProcessors[QueryProcess.line].ProcessQuery(db, q, selection);
                    break;
                case QueryProcess.capacity:
                    this.QueryProcessors[QueryProcess.capacity].ProcessQuery(db, q, selection);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Update the query state of a view
        /// </summary>
        /// <param name="view">The view to update the query state for</param>
        /// <returns>A tuple with two booleans, legendChange indicating if a legend update is needed, fitChange indicating if the dropdown query changed</returns>
        public (bool legendChange, bool fitChange) HandleQuery(int view)
        {
            // The lock covers creating, reading, updating and storing the state, so HandleChange
            // never iterates a view mid-update. The state is written back because GetQueryState
            // may replace it through ref.
            lock (this.QueryStateLock)
            {
                if (!this.QueryStatesPerView.ContainsKey(view))
                {
                    this.QueryStatesPerView.Add(view, new QueryState());
                }
                QueryState queryState = this.QueryStatesPerView[view];
                (bool legendChange, bool fitChange) res = this.GetQueryState(view, ref queryState);


                this.QueryStatesPerView[view] = queryState;
                return res;
            }
        }
        public (bool legendChange, bool fitChange) GetQueryState(int view, ref QueryState queryState)
        {
            // The dropdown query is read first, so queryState.Query already holds the new query
            // when PlotWindowHandler.GetDropdownQueryState reads the state that yields the legend
            // flag.
            bool fitChange = this.GetDropdownQuery(view, ref queryState);
            bool legendChange = this.ProcessHandler.PlotWindowHandler.GetDropdownQueryState(view, ref queryState);
            return (legendChange, fitChange);
        }
        /// <summary>
        /// Gets the dropdown queryState
        /// </summary>
        /// <param name="view">The view to update the query state for</param>
        /// <param name="queryState">The query state to compare against, updated with the new query</param>
        /// <returns>Returns true if queryState is not equal to the old queryState</returns>
        private bool GetDropdownQuery(int view, ref QueryState queryState)
        {
            Query query = this.ProcessHandler.PlotWindowHandler.GetDataDefinition(view);
            // With no definition for the view, no change is reported and queryState is left as it
            // was.
            if (query == null)
            {
                return false;
            }
            if (query.Dpart != DataPart.None)
            {
                // An unknown X, Y and Z combination gives gError. It is shown to the user, but the
                // query is still stored and compared.
                query.DataType = DataTypeConfigs.GetDataType(query.X, query.Y, query.Z);
                if (query.DataType == DataType.gError)
                {
                    MessageBox.Show($"Datatype not defined for {query.X}{query.Y}{query.Z}");
                }
                query.DataSet = DataTypeInfoManager.GetIsDataSet(query.DataType, query.Dpart);
                query.Dselect = 0;
                if (query.Dpart == DataPart.All && query.DataType != DataType.gEIS)
                    query.Dselect = 0;
                else
                    query.Dselect = 0;

                //E_tag vs i_tag hackery

                if (query.X == Column.tag)
                {
                    // With X as tag, these Y columns force DataPart.All, which in turn selects all
                    // cycles below.
                    if (query.Y == Column.HarmonicsIabs || query.Y == Column.canalog5 || query.Y == Column.canalog6 || query.Y == Column.canalog7 || query.Y == Column.canalog8 || query.Y == Column.canalog9 || query.Y == Column.Analog_Input4)
                    {
                        query.Dpart = DataPart.All;
                    }
                }
            }
            // Applies both to a chosen DataPart.All and to one forced above.
            if (query.Dpart == DataPart.All)
            {
                query.CycleSelection = "all";
            }
            // Read from the signal view panel's button on each call.
            query.SigViewEnabled = PanelManager.GetDockPanel<PanelSigView>(DockPanelEnum.SigView).BtnSigView.Checked;
            ToolHandler.Log($"view={query.View} x={query.X} y={query.Y} z={query.Z} part={query.Dpart} cycle={query.Dcycle} cycleselection={query.CycleSelection} taskselection={query.TaskSelection} set={query.DataSet}");
            // A change means either no previous query or a difference in any of these 19 fields.
            // Fields outside them, such as SigViewEnabled and Dcycle, are stored but never count
            // as a change on their own.
            var res = queryState.Query == null ||
                queryState.Query.X != query.X ||
                queryState.Query.Y != query.Y ||
                queryState.Query.Z != query.Z ||
                queryState.Query.Dpart != query.Dpart ||
                queryState.Query.TaskSelection != query.TaskSelection ||
                queryState.Query.CycleSelection != query.CycleSelection ||
                queryState.Query.ChannelSelection != query.ChannelSelection ||
                queryState.Query.OscSelection != query.OscSelection ||
                queryState.Query.ParSelection != query.ParSelection ||
                queryState.Query.AnalogChannelSelection != query.AnalogChannelSelection ||
                queryState.Query.ImpedancePlotType != query.ImpedancePlotType ||
                queryState.Query.DropdownProjection != query.DropdownProjection ||
                queryState.Query.TransformA != query.TransformA ||
                queryState.Query.TransformB != query.TransformB ||
                queryState.Query.TransformC != query.TransformC ||
                queryState.Query.Volume != query.Volume ||
                queryState.Query.UseVolume != query.UseVolume ||
                queryState.Query.Mass != query.Mass ||
                queryState.Query.UseMass != query.UseMass;
            // The new query replaces the old one even when nothing differs, so later reads see the
            // latest SigViewEnabled.
            queryState.Query = query;
            return res;
        }

        protected QuerySelection CycleTaskSelection(SelectedDatabase db, Query q, int cycles)
        {
            QuerySelection selection = CreateQuerySelection(db, q, cycles);
            selection.taskDistribution = GetTaskDistribution(db);
            // Also stored on q, so the view's query carries the selection that GetOscData later
            // reuses.
            q.Selection = selection;
            return selection;
        }
        /// <summary>
        /// Walks the task entries of the method table once per scan cycle. It numbers charge
        /// cycles, lists tasks per cycle, per charge phase and per discharge phase, and numbers
        /// impedance tasks. Counters are not reset between passes, so cycle and impedance numbers
        /// keep growing across passes. Tasks before the first charge label go to cycle 0.
        /// </summary>
        private TaskDistribution GetTaskDistribution(SelectedDatabase db)
        {
            int maxCycles = 0;
            int numTasks = 0;
            // Impedance parts are numbered from 1.
            int ImpedanceCount = 1;

            bool isCharge = false;
            bool isDischarge = false;
            bool inPulseLoop = false;
            Dictionary<int, List<int>> cycleToTaskIndexDict = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> chargeStepTaskIndices = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> dischargeStepTaskIndices = new Dictionary<int, List<int>>();
            Dictionary<int, List<ImpedanceBreakdown>> dispImpedanceBreakdown = new Dictionary<int, List<ImpedanceBreakdown>>();
            Dictionary<int, List<ImpedanceBreakdown>> dispTaskSelectionBreakdown = new Dictionary<int, List<ImpedanceBreakdown>>();

            SQLiteConnection conn = DatabaseHandler.OpenDB(db.File);
            try
            {
                numTasks = this.GetNumberOfTasks(db);
                int cycles = GetNumberOfScanCycles(db);
                // With no tasks (a missing or unparsable count), every dictionary stays empty and
                // Cycles is 0.
                if (numTasks > 0)
                {
                    for (int j = 1; j <= cycles; j++)
                    {
                        int numCyclesInLoop = 0;
                        int loopdepth = 0;
                        for (int i = 1; i <= numTasks; ++i)
                        {
                            object loopTrans = DatabaseHandler.RunQuery(conn, $"SELECT v FROM method WHERE k='Tasks.Loop[{i}]' AND measurement_id={db.MeasurementID}");
                            // A LoopStart is entered only outside a loop, so revisiting the start
                            // task after a jump back does not restart the count.
                            if (loopTrans != null && !inPulseLoop && loopdepth < i)
                            {
                                if ((string)loopTrans == "LoopStart")
                                {
                                    object numCycles = DatabaseHandler.RunQuery(conn, $"SELECT v FROM method WHERE k='Tasks.Cycles[{i}]' AND measurement_id={db.MeasurementID}");
                                    inPulseLoop = true;
                                    loopdepth = i;
                                    // Cycles[i] must be an integer string. Otherwise int.Parse
                                    // throws, and the outer catch ends the walk with partial
                                    // results.
                                    numCyclesInLoop = int.Parse((string)numCycles);
                                }
                            }
                            object taskTypeO = DatabaseHandler.RunQuery(conn, $"SELECT v FROM method WHERE k='Tasks.Label[{i}]' AND measurement_id={db.MeasurementID}");
                            if (taskTypeO != null)
                            {
                                // A CH1: or CH2: label while not charging opens a new charge
                                // cycle. Consecutive charge labels stay in the same cycle.
                                if (!isCharge)
                                {
                                    if ((string)taskTypeO == "CH1:" || (string)taskTypeO == "CH2:")
                                    {
                                        isCharge = true;
                                        isDischarge = false;
                                        ++maxCycles;
                                    }
                                }
                                // Every labelled task is listed under the current cycle, including
                                // tasks repeated by loops.
                                if (!cycleToTaskIndexDict.ContainsKey(maxCycles))
                                {
                                    cycleToTaskIndexDict.Add(maxCycles, new List<int>());
                                }
                                cycleToTaskIndexDict[maxCycles].Add(i);

                                // After a discharge label, later tasks go to the discharge list of
                                // the cycle until the next CH label opens a new cycle.
                                if (isDischarge)
                                {
                                    dischargeStepTaskIndices[maxCycles].Add(i);
                                }
                                if (isCharge)
                                {
                                    // The first DCH1: or DCH2: label ends the charge phase. Every
                                    // other label while charging, including the opening CH label
                                    // itself, counts as a charge step.
                                    if ((string)taskTypeO == "DCH1:" || (string)taskTypeO == "DCH2:")
                                    {
                                        if (!dischargeStepTaskIndices.ContainsKey(maxCycles))
                                        {
                                            dischargeStepTaskIndices.Add(maxCycles, new List<int>());
                                        }
                                        dischargeStepTaskIndices[maxCycles].Add(i);
                                        isCharge = false;
                                        isDischarge = true;
                                    }
                                    else
                                    {
                                        if (!chargeStepTaskIndices.ContainsKey(maxCycles))
                                        {
                                            chargeStepTaskIndices.Add(maxCycles, new List<int>());
                                        }
                                        chargeStepTaskIndices[maxCycles].Add(i);
                                    }
                                }
                            }
                            object ch = DatabaseHandler.RunQuery(conn, $"SELECT v FROM method WHERE k='Tasks.Tech[{i}]' AND measurement_id={db.MeasurementID}");
                            if (ch != null)
                            {
                                // Each EIS or DC+AC task is recorded twice: under its impedance
                                // number with its charge cycle, and under its charge cycle with
                                // its impedance number. For example, EIS tasks 4 and 9 in cycle 1
                                // give ImpedanceBreakdown {1: task 4, 2: task 9} and
                                // ImpedanceDistribution {1: [4 as part 1, 9 as part 2]}.
                                if ((string)ch == "EIS" || (string)ch == "DC+AC")
                                {
                                    if (!dispTaskSelectionBreakdown.ContainsKey(ImpedanceCount))
                                    {
                                        dispTaskSelectionBreakdown.Add(ImpedanceCount, new List<ImpedanceBreakdown>());
                                    }
                                    dispTaskSelectionBreakdown[ImpedanceCount].Add(new ImpedanceBreakdown { Level = i, chargeCycle = maxCycles });
                                    if (!dispImpedanceBreakdown.ContainsKey(maxCycles))
                                    {
                                        dispImpedanceBreakdown.Add(maxCycles, new List<ImpedanceBreakdown>());
                                    }
                                    dispImpedanceBreakdown[maxCycles].Add(new ImpedanceBreakdown { Level = i, ImpedancePart = ImpedanceCount });
                                    ++ImpedanceCount;
                                }
                            }
                            if (loopTrans != null)
                            {
                                // Take a LoopStart at task 3 with Cycles 2 and a LoopEnd at task
                                // 5. Tasks 3 to 5 are walked, the count drops to 1, and i is set
                                // to 2 so the for-increment resumes at 3. At the second LoopEnd
                                // the count reaches 0, and the walk continues at task 6.
                                if (inPulseLoop && (string)loopTrans == "LoopEnd")
                                {
                                    --numCyclesInLoop;
                                    if (numCyclesInLoop <= 0)
                                    {
                                        inPulseLoop = false;
                                    }
                                    else
                                    {
                                        i = loopdepth - 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in TaskDistribution");
            }
            // Reached after success or after a logged exception, so a partial distribution is
            // returned with StatusToken 1 either way.
            DatabaseHandler.CloseDB(conn);
            return new TaskDistribution()
            {
                StatusToken = 1,
                Cycles = maxCycles,
                TotalTasks = numTasks,
                TasksPerCycleDistribution = cycleToTaskIndexDict,
                ChargeTasksPerCycle = chargeStepTaskIndices,
                DisChargeTasksPerCycle = dischargeStepTaskIndices,
                ImpedanceDistribution = dispImpedanceBreakdown,
                ImpedanceBreakdown = dispTaskSelectionBreakdown
            };
        }
        /// <summary>
        /// Returns 0 when the Tasks key is missing, NULL, not an integer, or when the query throws.
        /// </summary>
        private int GetNumberOfTasks(SelectedDatabase db)
        {
            int result = 0;
            try
            {
                object tasksObject = DatabaseHandler.RunQuery(db.File, $"SELECT v FROM method WHERE k='Tasks' AND measurement_id = {db.MeasurementID}");
                if (tasksObject != null)
                {
                    if (tasksObject != DBNull.Value)
                    {
                        int.TryParse((string)tasksObject, out result);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get task number");
            }
            return result;
        }

        /// <summary>
        /// Returns the highest cycle in measurementpart for this measurement. It returns 1 when
        /// there are no rows (MAX gives NULL) or when the query fails.
        /// </summary>
        private int GetNumberOfScanCycles(SelectedDatabase db)
        {
            int result = 1;
            try
            {
                object scanCycles = DatabaseHandler.RunQuery(db.File, $"SELECT MAX(cycle) FROM measurementpart WHERE measurement_id = {db.MeasurementID}");
                if (scanCycles != null)
                {
                    if (scanCycles != DBNull.Value)
                    {
                        result = Convert.ToInt32(scanCycles);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get task number");
            }
            return result;
        }

        /// <summary>
        /// Create a QuerySelection based on the given parameters
        /// </summary>
        /// <param name="db">The Database object</param>
        /// <param name="q">The query instance</param>
        /// <param name="cycles">The amount of cycles available</param>
        /// <param name="fits">the amount of fitted measurements</param>
        /// <returns></returns>
        private QuerySelection CreateQuerySelection(SelectedDatabase db, Query q, int cycles, int fits = -1)
        {
            // Selections not set below stay empty lists. That covers tasks outside level parts,
            // oscillation and analog channels whose query string is null, and fit parameters when
            // there are none.
            IEnumerable<int> cycleSelection, oscSelection = new List<int>(), analogChannelSelection = new List<int>();
            IEnumerable<int> fitParsSelection = new List<int>();
            //for gEIS and gAll default tasks = 0
            IEnumerable<int> taskSelection = new List<int>();
            IEnumerable<int> channelSelection = new List<int>();
            DataPart dp = q.Dpart;

            // Tasks are selected only for level data parts or gEISFitPar, within 1..db.MaxLevel.
            if (dp == DataPart.OnlyLevel || dp == DataPart.Level || q.DataType == DataType.gEISFitPar)
            {

                if (q.TaskSelection != "all" && q.TaskSelection != "All")
                {
                    taskSelection = RangeParser.Parse(q.TaskSelection, 1, db.MaxLevel);
                }
                else
                {
                    // For "all" or "All" with MaxLevel 300, ceil(300 / 128) = 3, so "#3" is parsed
                    // over 1..300.
                    int taskSelectionValue = Math.Max((int)Math.Ceiling((double)db.MaxLevel / MAXLINES), 1);
                    taskSelection = RangeParser.Parse($"#{taskSelectionValue}", 1, db.MaxLevel);
                }
            }
            SelectedDatabase.ChannelData usedChannels = db.GetUsedChannel();
            // The highest used channel bounds the channel range, or 1 when none are reported. An
            // empty ChannelSelection counts as all.
            int maxCh = usedChannels.UsedChannel != null && usedChannels.UsedChannel.Length != 0 ? db.GetUsedChannel().UsedChannel.Max() : 1;
            if (q.ChannelSelection != "all" && q.ChannelSelection != "All" && q.ChannelSelection != "")
            {
                channelSelection = RangeParser.Parse(q.ChannelSelection, 1, maxCh);
            }
            else
            {
                int channel = Math.Max((int)Math.Ceiling((double)maxCh / MAXLINES), 1);
                channelSelection = RangeParser.Parse($"#{channel}", 1, maxCh);
            }
            // Explicit cycle ranges may start at cycle 0, while the "all" form starts at 1.
            if (q.CycleSelection != "all" && q.CycleSelection != "All")
            {
                cycleSelection = RangeParser.Parse(q.CycleSelection, 0, cycles);
            }
            else
            {
                int cycleSelectionValue = Math.Max((int)Math.Ceiling((double)cycles / MAXLINES), 1);
                cycleSelection = RangeParser.Parse($"#{cycleSelectionValue}", 1, cycles);
            }

            if (q.OscSelection != null)
            {
                // Oscillation and analog selections accept only lowercase "all"; "All" reaches
                // RangeParser as an explicit range.
                if (q.OscSelection != "all")
                {
                    oscSelection = RangeParser.Parse(q.OscSelection, 0, cycles);
                }
                else
                {
                    int oscSelectionValue = Math.Max((int)Math.Ceiling((double)cycles / MAXLINES), 1);
                    oscSelection = RangeParser.Parse($"#{oscSelectionValue}", 1, cycles);
                }
            }
            if (q.AnalogChannelSelection != null)
            {
                if (q.AnalogChannelSelection != "all")
                {
                    analogChannelSelection = RangeParser.Parse(q.AnalogChannelSelection, 0, db.AnalogChannelCount);
                }
                else
                {
                    int analogChannelSelectionValue = Math.Max((int)Math.Ceiling((double)db.AnalogChannelCount / MAXLINES), 1);
                    analogChannelSelection = RangeParser.Parse($"#{analogChannelSelectionValue}", 1, db.AnalogChannelCount);
                }
            }
            int fitPars = fits;
            if (fitPars < 0)
            {
                // When no fit count is passed, it is read from the path made by replacing
                // ".idf.sqlite" with ".calc.sqlite". A path without that suffix is used unchanged.
                // The count is the length of the first entry's fit data list, and 0 when there is
                // none.
                OpenDBHashSingleID(db.File.Replace(".idf.sqlite", ".calc.sqlite"), db.MeasurementID, out int hash);
                Dictionary<int, List<FitParData>> dict = GetFitParData(hash);
                fitPars = dict.Count > 0 ? dict[dict.Keys.FirstOrDefault()].Count : 0;
            }
            // With no fit parameters the parameter selection stays empty.
            if (fitPars > 0)
            {
                if (q.ParSelection != "all" && q.ParSelection != "All")
                {
                    fitParsSelection = RangeParser.Parse(q.ParSelection, 0, fitPars);
                }
                else
                {
                    int parSelection = Math.Max((int)Math.Ceiling((double)fitPars / MAXLINES), 1);
                    fitParsSelection = RangeParser.Parse($"#{parSelection}", 1, fitPars);
                }
            }
            QuerySelectionSpecialViewState state = new QuerySelectionSpecialViewState();
            bool foundDocument = false;

            // The panel state comes from the first right-docked window: FitPanel or LegendPanel is
            // true when its first visible pane is captioned "Fitting" or "Legend". A right-docked
            // window with no visible panes keeps the default state, and no such window sets both
            // to false.
            foreach (WeifenLuo.WinFormsUI.Docking.DockWindow item in ProcessHandler.BaseForm.DockPanel.DockWindows)
            {
                if (item.DockState == WeifenLuo.WinFormsUI.Docking.DockState.DockRight)
                {
                    foundDocument = true;
                    if (item.VisibleNestedPanes.Count > 0)
                    {
                        state = new QuerySelectionSpecialViewState
                        {
                            FitPanel = item.VisibleNestedPanes.First().CaptionText == "Fitting",
                            LegendPanel = item.VisibleNestedPanes.First().CaptionText == "Legend",
                        };
                    }
                    break;
                }
            }
            if (!foundDocument)
            {
                state = new QuerySelectionSpecialViewState
                {
                    FitPanel = false,
                    LegendPanel = false,
                };
            }
            // cycles and fitPars are stored so that UpdateQuerySelection can rebuild the selection
            // without reading the database. MultiSelect reflects the selection count at build
            // time.
            return new QuerySelection
            {
                cycleSelection = cycleSelection,
                taskSelection = taskSelection,
                channelSelection = channelSelection,
                oscSelection = oscSelection,
                parSelection = fitParsSelection,
                analogChannelSelection = analogChannelSelection,
                cycles = cycles,
                mergeTasks = false,
                FitSelectionDictionary = PanelManager.GetDockPanel<PanelFit>(DockPanelEnum.Fit).GetFitSelection,
                QuerySelectionSpecialViewState = state,
                plotsCombined = q.DropdownProjection == DropdownProjection.combined || q.DropdownProjection == DropdownProjection.combineddual,
                MultiSelect = SelectedMeasurements.Count > 1,
                fitPars = fitPars
            };
        }
        /// <summary>
        /// Rebuilds a selection from the current dropdowns but keeps the stored cycles, fit count
        /// and task distribution. This avoids re-reading the database for measurements that no
        /// longer change; a fit count of 0 is read again, as a fit may have been made since.
        /// </summary>
        protected void UpdateQuerySelection(SelectedDatabase db, Query q)
        {
            // Requires an existing entry for (view, file); HandleChange calls this only in that
            // case.
            QuerySelection oldSelection = QuerySelectionsPerView[(q.View, db.File)];

            // Passing -1 makes CreateQuerySelection read the fit count again.
            QuerySelection selection = CreateQuerySelection(db, q, oldSelection.cycles, oldSelection.fitPars > 0 ? oldSelection.fitPars : -1);
            // The task distribution is carried over from the old selection, so the task walk is
            // not repeated.
            selection.taskDistribution = oldSelection.taskDistribution;
            QuerySelectionsPerView[(q.View, db.File)] = selection;
            q.Selection = selection;
        }

        public QueryState GetQueryState(int view)
        {
            // Unknown views get a new QueryState that is not stored.
            if (!this.QueryStatesPerView.ContainsKey(view))
            {
                return new QueryState();
            }
            return this.QueryStatesPerView[view];
        }
        public List<SelectedDatabase> GetSelectedMeasurements()
        {
            return this.SelectedMeasurements.Values.ToList();
        }
        public SelectedDatabase GetSelectedMeasurementsWithPath(string key)
        {
            // Returns the first entry whose File equals key exactly, and null when none does.
            return this.SelectedMeasurements.FirstOrDefault(x => x.Value.File == key).Value;
        }

        public DataContainerType ProcessTypeToContainerType(QueryProcess processType)
        {
            // Returns Error for processes missing from the map.
            if (!this.ProcessTypeToContainerTypeDictionary.ContainsKey(processType))
            {
                return DataContainerType.Error;
            }
            return this.ProcessTypeToContainerTypeDictionary[processType];
        }


        #region signalviewgettersetter
        /// <summary>
        /// Reads frequency-response details for one point of the measurement and adds derived
        /// phase, magnitude, date, range and status text. Any exception is logged and yields an
        /// empty SignalViewData.
        /// </summary>
        private SignalViewData GetSignalViewData(SelectedDatabase db, int pointID)
        {
            SignalViewData res = new SignalViewData();
            try
            {
                object boostTypeObj = DatabaseHandler.RunQuery(db.File, $"SELECT v FROM method WHERE k='_BoostType'");
                int boostType = 0;
                // A missing _BoostType leaves boostType at 0, so the range byte is used as read.
                if (boostTypeObj != null)
                {
                    boostType = Convert.ToInt32(boostTypeObj);
                }
                string query = $@"SELECT pf.point_id,
                                pf.f,
                                pf.cr,
                                pf.devicestatus,
                                pf.gainx,
                                pf.gainy,
                                pf.config2,
                                pf.date1,
                                pf.date2,
                                pf.z1,
                                pf.z2,
                                pf.fraquality,
                                pf.ohr,
                                pf.bcr FROM pointfra as pf
INNER JOIN point ON point.point_id = pf.point_id
INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {db.MeasurementID} AND point.point_id = {pointID}";
                DatabaseHandler.RunQueryReader(db.File, query, (SQLiteDataReader reader) =>
                {
                    // Only the first row is used; with no row the default SignalViewData is
                    // returned.
                    if (reader.Read())
                    {
                        double cr = reader.GetDouble(2);
                        double deviceStatus = reader.GetDouble(3);
                        double z1 = reader.GetDouble(9);
                        double z2 = reader.GetDouble(10);
                        // Date is built from date1 plus date2 divided by 10, read as an OLE
                        // Automation date and formatted as yyyy-MM-dd HH:mm:ss.
                        double date1 = reader.GetDouble(7);
                        double date2 = reader.GetDouble(8);
                        double BCR = reader.GetDouble(13);
                        // BCR is truncated to int and shifted right by 4 bits; the result is shown
                        // in brackets after the range text, so BCR 37 gives 2.
                        var nr = (int)BCR >> 4;
                        // Zabs is the magnitude of (z1, z2): 3 and 4 give 5.
                        res = new SignalViewData
                        {
                            PointID = (uint)reader.GetInt32(0),
                            Frequency = reader.GetDouble(1),
                            Cr = cr,
                            Status = deviceStatus,
                            GainX = reader.GetDouble(4),
                            GainY = reader.GetDouble(5),
                            Config2 = reader.GetDouble(6),
                            Date1 = date1,
                            Date2 = date2,
                            Z1 = z1,
                            Z2 = z2,
                            FraQuality = reader.GetDouble(11),
                            Ohr = reader.GetDouble(12),
                            BCR = BCR,
                            Phase = this.CalcPhase(z1, z2),
                            Zabs = Math.Sqrt(Math.Pow(z1, 2) + Math.Pow(z2, 2)),

                            Date = DateTime.FromOADate(date1 + (date2 / 10.0)).ToString("yyyy-MM-dd HH:mm:ss"),

                            CrString = $"{GetCurrentRangeText((uint)cr, boostType)} ({nr})",
                            StatusString = GetStatusString((int)deviceStatus)
                        };
                    }
                });

            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in getting sig view extra data");
            }
            return res;
        }
        /// <summary>
        /// Uses only the low byte of cr. With boostType above 0, one is subtracted with byte wrap,
        /// so 0x00 becomes 0xff and maps to "100A". Bytes outside the listed cases give an empty
        /// string.
        /// </summary>
        private static string GetCurrentRangeText(uint cr, int boostType)
        {
            string result = "";
            byte b0 = (byte)cr;
            if (boostType > 0)
            {
                b0 -= 1;
            }
            switch (b0)
            {
                case 0xfe:
                    result = "1000A"; break;
                case 0xff:
                    result = "100A"; break;
                case 0x00:
                    result = "10A"; break;
                case 0x01:
                    result = "1A"; break;
                case 0x02:
                    result = "100mA"; break;
                case 0x03:
                    result = "10mA"; break;
                case 0x04:
                    result = "1mA"; break;
                case 0x05:
                    result = "100uA"; break;
                case 0x06:
                    result = "10uA"; break;
                case 0x07:
                    result = "1uA"; break;
                case 0x08:
                    result = "100nA"; break;
                case 0x09:
                    result = "10nA"; break;
                case 0x0a:
                    result = "1nA"; break;
                case 0x0b:
                    result = "100pA"; break;
                case 0x0c:
                    result = "10pA"; break;
                case 0x0d:
                    result = "1pA"; break;
                case 0x0e:
                    result = "100fA"; break;
                case 0x0f:
                    result = "10fA"; break;
            }

            return result;
        }
        /// <summary>
        /// Each set bit among 0x20, 0x04 and 0x10 appends its tag with a trailing space, in that
        /// order. So 0x24 gives "Eovl Iovl ", and 0 gives "OK".
        /// </summary>
        private static string GetStatusString(int status)
        {
            string result = string.Empty;
            if ((status & 0x20) != 0)
            {
                result += "Eovl ";
            }
            if ((status & 0x04) != 0)
            {
                result += "Iovl ";
            }
            if ((status & 0x10) != 0)
            {
                result += "Ext ";
            }
            if (result == string.Empty)
            {
                result = "OK";
            }
            return result;
        }
        /// <summary>
        /// Converts the two impedance components to a phase angle in degrees, chosen by quadrant.
        /// For example, z1 1 with z2 -1 gives -45, and z1 -1 with z2 1 gives 135.
        /// </summary>
        private double CalcPhase(double z1, double z2)
        {
            double phaseAngleNormalised = 0.0;
            double phaseAngle = 0.0;

            if (z1 != 0.0)
            {
                phaseAngleNormalised = Math.Atan(Math.Abs(z2 / z1));
            }
            else
            {
                // With z1 zero, z2 divided by its own magnitude gives its sign, so z2 -2 gives
                // -90. When z2 is also zero the result is NaN, which the last check replaces with
                // 0.
                phaseAngle = (Math.PI / 2.0) * z2 / Math.Abs(z2);
            }

            if (z2 == 0.0)
            {
                if (z1 > 0.0)
                {
                    phaseAngle = 0.0;
                }
                else
                {
                    phaseAngle = Math.PI;
                }
            }

            if (z1 > 0.0)
            {
                if (z2 > 0.0)
                {
                    phaseAngle = phaseAngleNormalised;
                }
                else
                {
                    phaseAngle = -phaseAngleNormalised;
                }
            }
            // With a negative z1, a positive z2 lands between 90 and 180, and any other z2 lands
            // between -180 and -90. So z1 -2 with z2 0 gives -180.
            if (z1 < 0.0)
            {
                if (z2 > 0.0)
                {
                    phaseAngle = Math.PI - phaseAngleNormalised;
                }
                else
                {
                    phaseAngle = phaseAngleNormalised - Math.PI;
                }
            }
            if (z1 == 0.0 && z2 == 0.0)
            {
                phaseAngle = 0.0;
            }
            return phaseAngle * 180.0 / Math.PI;
        }
        #endregion
    }
}
