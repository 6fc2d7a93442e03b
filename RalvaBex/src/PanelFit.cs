/*
 * A dockable panel runs equivalent-circuit fits on impedance measurements and shows their results.
 * Fit models come from the analysis_fitsettings table in config.sqlite under
 * Settings.Default.MeasurementPath, fill ComboBoxFitId, and are created, edited or deleted through
 * the buttons. The Fit button processes each selected database: it copies the chosen model into
 * the database, fits every impedance part, then reloads results through UpdateFitPanel. Results
 * are read from the companion ".calc.sqlite" file into the FitResult grid, the Info log and the
 * reference parameter list. Selecting result rows fills the FitData grid, rebuilds GetFitSelection
 * and refreshes every view set to gEISFit.
 */
using RalvaBex.DataHandling;
using RalvaBex.Configs;
using RalvaBex.Handlers;
using RalvaBex.ToolHandling;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using static RalvaBex.IFITDLL;
using static CyvaLix.Database;
using static RalvaBex.DatabaseHandler;
using static RalvaBex.DataHandling.DataHandler;
using RalvaBex.Properties;
using System.Globalization;

namespace RalvaBex
{
    public partial class PanelFit : DockContent
    {
        internal readonly static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Multiline log box. Parameter names, database and part progress, timings and fit errors
        /// are appended here.
        /// </summary>
        internal TextBox Info;
        internal Button BtnFitRun { get; private set; }
        internal Button BtnFitNew { get; private set; }
        internal Button BtnFitEdit { get; private set; }
        internal Button BtnFitDelete { get; private set; }
        internal CheckBox CBDeleteOld { get; private set; }
        internal ComboBox ComboBoxFitId { get; private set; }
        internal ComboBox ComboBoxPar { get; private set; }
        private Label InfoLabel { get; set; }
        /// <summary>
        /// Backing list for ComboBoxFitId. GetFitParameters refills it from config.sqlite, and its
        /// count decides whether Edit, Delete and Fit are enabled.
        /// </summary>
        internal BindingList<FitParameter> FitParameters = new BindingList<FitParameter>();
        /// <summary>
        /// Reference parameter choices shown in ComboBoxPar. Each key has the form "name (index)"
        /// and each value is the parameter index, e.g. "R (1)" → 1. It is filled by AddParameter
        /// and emptied when measurements change.
        /// </summary>
        internal BindingList<KeyValuePair<string, int>> ParList = new BindingList<KeyValuePair<string, int>>();
        internal DataGridView FitResultView;
        internal DataGridView FitDataView;
        /// <summary>
        /// One row per fit analysis found in the calc databases. Its column order (#, fit, id,
        /// task, cycle, ...) is what FitResultView_SelectionChanged and
        /// FitResultView_CellDoubleClick read by cell index.
        /// </summary>
        private DataTable FitResult;
        /// <summary>
        /// Per-parameter details for the selected result rows. QueryFitData appends to it by column
        /// name.
        /// </summary>
        internal DataTable FitData;
        private readonly ProcessHandler ProcessHandler;
        /// <summary>
        /// Set to true the first time the panel becomes visible. Nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool Active = false;

        //Fit selection is a Dictionary of fit id and list of selected fits
        public Dictionary<int, List<FitSelection>> GetFitSelection { get; } = new Dictionary<int, List<FitSelection>>();
        /// <summary>
        /// One selected fit result. Task is -1 when the result row has no task, Cycle is 0 when it
        /// has no cycle, and Id is the analysis id.
        /// </summary>
        public struct FitSelection
        {
            public int Cycle, Task, Id;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processHandler"></param>
        public PanelFit(ProcessHandler processHandler)
        {
            // Only sets icon, size, dock areas and title. Every child control is built in code
            // below, inside a 3-column, 8-row TableLayoutPanel.
            InitializeComponent();

            // When the measurement grid changes, the parameter list and results are rebuilt from
            // the newly selected databases.
            processHandler.EventHandler.OnDatagridMeasurementsChanged += EventHandler_OnDatagridMeasurementsChanged;
            // The panel cannot be closed by the user; it can only be docked or floated.
            CloseButtonVisible = false;

            ProcessHandler = processHandler;
            // TableLayoutPanel
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 8,
                AutoScroll = true,
            };
            Controls.Add(tableLayoutPanel);

            // Row 0 
            Label label0 = new Label
            {
                Text = "Equivalent circuit",
                TextAlign = ContentAlignment.MiddleLeft,
            };
            tableLayoutPanel.Controls.Add(label0, 0, 0);

            ComboBoxFitId = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
            };
            tableLayoutPanel.Controls.Add(ComboBoxFitId, 1, 0);
            tableLayoutPanel.SetColumnSpan(ComboBoxFitId, 2);
            
            // Row 1
            BtnFitNew = new Button
            {
                Text = "New",
                Dock = DockStyle.Fill,
            };
            tableLayoutPanel.Controls.Add(BtnFitNew, 0, 1);
            BtnFitNew.Click += BtnFitNew_Click;

            // Edit, Delete and Fit start disabled. GetFitParameters enables Edit and Delete once
            // models exist, and UpdateFitPanel enables Fit.
            BtnFitEdit = new Button
            {
                Text = "Edit",
                Dock = DockStyle.Fill,
                Enabled = false,
            };
            tableLayoutPanel.Controls.Add(BtnFitEdit, 1, 1);
            BtnFitEdit.Width = BtnFitNew.Width;
            BtnFitEdit.Click += BtnFitEdit_Click;

            BtnFitDelete = new Button
            {
                Text = "Delete",
                Dock = DockStyle.Fill,
                Enabled = false,
            };
            tableLayoutPanel.Controls.Add(BtnFitDelete, 2, 1);
            BtnFitDelete.Click += BtnFitDelete_Click;

            // Row 2 
            BtnFitRun = new Button
            {
                Text = "Fit",
                Dock = DockStyle.Fill,
                Enabled = false,
            };
            tableLayoutPanel.Controls.Add(BtnFitRun, 0, 2);

            CBDeleteOld = new CheckBox
            {
                Text="Delete previous",
                Dock=DockStyle.Fill,
                Checked = true,
            };
            tableLayoutPanel.Controls.Add(CBDeleteOld, 1, 2);
            tableLayoutPanel.SetColumnSpan(CBDeleteOld, 2);

            // Row 3
            Info = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Height = 150,
            };
            tableLayoutPanel.Controls.Add(Info, 0, 3);
            tableLayoutPanel.SetColumnSpan(Info, 3);
            
            // Row 4
            Label label1 = new Label
            {
                Text = "Reference Par",
                TextAlign = ContentAlignment.MiddleLeft
            };
            tableLayoutPanel.Controls.Add(label1, 0, 4);

            ComboBoxPar = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
            };
            tableLayoutPanel.Controls.Add(ComboBoxPar, 1, 4);
            // The combo shows the "name (index)" key. With no ValueMember set, SelectedItem is the
            // whole KeyValuePair, which is what GetSelectedFitPar casts it to.
            ComboBoxPar.DataSource = ParList;
            ComboBoxPar.DisplayMember = "Key";

            // Row 5 
            InfoLabel = new Label
            {
                AutoSize = true,
                Text = "Set view to 'EISfit' to plot selected data" + Environment.NewLine,

            };
            tableLayoutPanel.Controls.Add(InfoLabel, 0, 5);
            tableLayoutPanel.SetColumnSpan(InfoLabel, 3);

            // Row 6 
            FitResultView = new DataGridView
            {
                BackgroundColor = Color.White,
                Dock = DockStyle.Fill,
                Height = 300,
                RowHeadersVisible = false,
                AllowUserToResizeRows = false,
                AllowUserToAddRows = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            };
            tableLayoutPanel.Controls.Add(FitResultView, 0, 6);
            tableLayoutPanel.SetColumnSpan(FitResultView, 3);
            // The grids must exist before their tables are created, because each Create method
            // binds its table's DefaultView to the grid.
            CreateNewFitResult();

            // Row 7
            FitDataView = new DataGridView
            {
                BackgroundColor = Color.White,
                Dock = DockStyle.Fill,
                RowHeadersVisible = false,
                AllowUserToResizeRows = false,
                AllowUserToAddRows = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            };
            tableLayoutPanel.Controls.Add(FitDataView, 0, 7);
            tableLayoutPanel.SetColumnSpan(FitDataView, 3);
            // This handler is attached before the table is bound, so binding errors are never left
            // without a handler.
            FitDataView.DataError += FitDataView_DataError;
            CreateNewFitData();

            //Events
            BtnFitRun.Click += BtnFitRun_Click;
            FitResultView.SelectionChanged += FitResultView_SelectionChanged;
            FitResultView.CellDoubleClick += FitResultView_CellDoubleClick;
            // Picking another reference parameter reruns the data-reduction query, so dependent
            // plots use the new parameter.
            ComboBoxPar.SelectedIndexChanged += CheckBoxReducedData_CheckChanged;

            // Dark mode recolours every child control recursively once. Controls added later are
            // not recoloured here.
            if (Settings.Default.DarkMode)
            {
                BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                ColourConfig.RecursiveColouring(Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeTextColour], ColourType.ForeColour, false);
                ColourConfig.RecursiveColouring(Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour], ColourType.BackColour, false);
            }

            VisibleChanged += (s, e) => { if (Visible) Active = true; };
            AutoScroll = true;
        }

        /// <summary>
        /// Clearing ParList and refilling it through UpdateFitPanel changes the combo selection
        /// many times. The handler is detached for the duration so CheckBoxReduceData is not run
        /// once per change.
        /// </summary>
        private void EventHandler_OnDatagridMeasurementsChanged()
        {
            ComboBoxPar.SelectedIndexChanged -= CheckBoxReducedData_CheckChanged; // Temporarily remove
            Info.Clear();
            ParList.Clear();
            UpdateFitPanel();
            ComboBoxPar.SelectedIndexChanged += CheckBoxReducedData_CheckChanged; // Re-add
        }

        /// <summary>
        /// Despite its name, this is attached to ComboBoxPar.SelectedIndexChanged, not to a check
        /// box.
        /// </summary>
        public void CheckBoxReducedData_CheckChanged(object sender, EventArgs e)
        {
            ProcessHandler.QueryProcessHandler.CheckBoxReduceData();
        }

        /// <summary>
        /// Because the handler is empty, the grid's default error dialog is not shown when a cell
        /// value cannot be converted.
        /// </summary>
        private void FitDataView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // A workaround for some weird update problems getting value 0 for a bool type
        }

        #region Grid functions
        private void CreateNewFitData()
        {
            // The invariant culture keeps number formatting in this table independent of the
            // user's regional settings.
            FitData = new DataTable { Locale = CultureInfo.InvariantCulture };
            FitData.Columns.Add("#", typeof(int));
            FitData.Columns.Add("id", typeof(int));
            FitData.Columns.Add("Par", typeof(string));
            FitData.Columns.Add("Fixed", typeof(bool));
            FitData.Columns.Add("Value", typeof(double));
            FitData.Columns.Add("Error", typeof(double));
            FitData.Columns.Add("Min", typeof(double));
            FitData.Columns.Add("Max", typeof(double));
            FitData.Columns.Add("Unit", typeof(string));
            FitData.Columns["#"]?.SetOrdinal(0);
            FitData.Columns["id"]?.SetOrdinal(1);
            FitDataView.DataSource = FitData.DefaultView;
            FitDataView.Refresh();
        }

        private void CreateNewFitResult()
        {
            // The task and cycle columns accept DBNull for results whose measurement part has no
            // level or user cycle. FitResultView_SelectionChanged maps those nulls to -1 and 0.
            FitResult = new DataTable();
            FitResult.Columns.Add("#", typeof(int));
            FitResult.Columns.Add("fit", typeof(int));
            FitResult.Columns.Add("id", typeof(int));
            FitResult.Columns.Add(new DataColumn("task", typeof(int)) { AllowDBNull = true });
            FitResult.Columns.Add(new DataColumn("cycle", typeof(int)) { AllowDBNull = true });
            FitResult.Columns.Add("chisquare", typeof(double));
            FitResult.Columns.Add("iterations", typeof(int));
            FitResultView.DataSource = FitResult.DefaultView;
            FitResultView.Refresh();
        }
        #endregion

        #region Showing fit results
        internal void AddParameter(int DBNumber, int AnalysisID, string ParName, int ParID)
        {
            // Builds the list key, e.g. ParName "Rct" with ParID 2 gives "Rct (2)". The same name
            // and index from several analyses is listed only once.
            string parname = string.Format("{0} ({1})", ParName, ParID);
            if (ParList.Count(x => x.Key == parname) == 0)
            { 
                ParList.Add(new KeyValuePair<string, int>(parname, ParID));
            }

            // Unlike ParList, the log gets one line for every call, duplicates included.
            Info.AppendText($"#{DBNumber} id {AnalysisID} fit parameter {ParID} = {ParName + Environment.NewLine}");
        }

        internal KeyValuePair<string, int> GetSelectedFitPar()
        {
            var selectedPar = new KeyValuePair<string, int>();
            // Invoke runs the read on the UI thread and returns once it is done, also when called
            // from the UI thread itself.
            Invoke(new Action(() =>
            {
                // When nothing is selected (for example while ParList is empty), the first
                // parameter under the name "R" is used as the reference.
                if (ComboBoxPar.SelectedValue != null)
                    selectedPar = (KeyValuePair<string, int>)ComboBoxPar.SelectedItem;
                else
                    selectedPar = new KeyValuePair<string, int>("R", 1);
            }));
            return selectedPar;
        }

        internal void AddFitResult(int fitId, int nr, int id, string task, string cycle, string chisquare, string iterations)
        {
            // Empty strings become DBNull. If a conversion throws, the error is logged and the row
            // is still added; fields after the failing one stay null.
            var dataRow = FitResult.NewRow();
            try
            {
                dataRow["#"] = nr;
                dataRow["fit"] = fitId;
                dataRow["id"] = id;
                dataRow["task"] = task.Length > 0 ? Convert.ToInt32(task) : DBNull.Value;
                dataRow["cycle"] = cycle.Length > 0 ? Convert.ToInt32(cycle) : DBNull.Value;
                dataRow["chisquare"] = chisquare != "" ? Convert.ToDouble(chisquare) : DBNull.Value;
                dataRow["iterations"] = iterations != "" ? Convert.ToInt32(iterations) : DBNull.Value;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to convert data");
            }
            FitResult.Rows.Add(dataRow);
        }
        #endregion

        /// <summary>
        /// ClearAll also empties the model list behind ComboBoxFitId; ClearResults keeps it.
        /// Neither touches ParList or the Info log.
        /// </summary>
        internal void ClearAll()
        {
            FitParameters.Clear();
            FitResult?.Clear();
            FitData?.Clear();
        }

        internal void ClearResults()
        {
            FitResult?.Clear();
            FitData?.Clear();
        }

        #region Load fit settings
        /// <summary>
        /// Reloads fit parameters
        /// </summary>
        internal void GetFitParameters()
        {
            try
            {
                int currentFitId = 0;

                // Remembers the currently chosen model id so the same model can be reselected
                // after the reload.
                if (ComboBoxFitId.Items.Count > 0)
                { currentFitId = ((FitParameter)ComboBoxFitId.SelectedItem).FitId; }
                // Detaches the combo before FitParameters is cleared and refilled, so the binding
                // does not follow each intermediate change.
                ComboBoxFitId.DataSource = null;
                FitParameters.Clear();
                string database = Settings.Default.MeasurementPath + "config.sqlite";
                string sqlite = "SELECT analysisfit_id, description FROM analysis_fitsettings";
                RunQueryReader(database, sqlite, reader =>
                {
                    while (reader.Read())
                    {
                        FitParameters.Add(new FitParameter
                        {
                            FitId = reader.GetInt32(0),
                            Description = reader.GetString(1),
                        });
                    }
                });

                // Binds to properties named Text and FitId on FitParameter. The data source is set
                // last so both members are in place when binding starts.
                ComboBoxFitId.DisplayMember = "Text";
                ComboBoxFitId.ValueMember = "FitId";
                ComboBoxFitId.DataSource = FitParameters;

                if (currentFitId > 0)
                {
                    // Single requires exactly one model with the remembered id. Otherwise it
                    // throws, the catch logs it, and Edit and Delete keep their previous state.
                    FitParameter currentFit = FitParameters.Where(p => p.FitId == currentFitId).Single();
                    ComboBoxFitId.SelectedItem = currentFit;
                }

                BtnFitEdit.Enabled = FitParameters.Count > 0;
                BtnFitDelete.Enabled = FitParameters.Count > 0;
            }
            catch (Exception e) { logger.Error(e, "Exception in GetFitParameters"); }

        }
        #endregion

        #region Fit button events
        private void BtnFitNew_Click(object sender, EventArgs e)
        {
            try
            {
                // An id of -1 asks the editor for a new model. The list is reloaded afterwards so
                // the saved model appears in the combo.
                CreateEditor(Settings.Default.MeasurementPath + "config.sqlite", -1, false);
                GetFitParameters();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateEditor");
            }
        }

        private void BtnFitEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the editor on the selected model, then reloads so a changed description is
                // shown.
                CreateEditor(Settings.Default.MeasurementPath + "config.sqlite", ((FitParameter)ComboBoxFitId.SelectedItem).FitId, false);
                GetFitParameters();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in CreateEditor");
            }
        }

        private void BtnFitDelete_Click(object sender, EventArgs e)
        {
            try
            {
                FitParameter fitParameter = (FitParameter)ComboBoxFitId.SelectedItem;
                if (MessageBox.Show($"Are you sure you want to delete equivalent circuit {fitParameter.FitId} '{fitParameter.Description}'?",
                    "Delete fit model",
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    string database = Settings.Default.MeasurementPath + "config.sqlite";
                    // Deletes the model row from config.sqlite only after the user confirms with
                    // Yes.
                    string sqlite = $"DELETE FROM analysis_FitSettings WHERE analysisfit_id={fitParameter.FitId}";
                    RunQuery(database, sqlite);
                    // Moves the selection to the first entry before the list is reloaded from the
                    // database and reselected by its remembered id.
                    ComboBoxFitId.SelectedIndex = 0;
                    GetFitParameters();
                }
            }
            catch (Exception ex) { logger.Error(ex, "Exception on delete model"); }
        }
        #endregion

        #region Fitting
        private void BtnFitRun_Click(object sender, EventArgs e)
        {
            // Does nothing when no databases are selected; the Fit button is enabled only when
            // some are.
            if (SelectedDBs.Count > 0)
            {
                DateTime dt = DateTime.Now;
                Info.AppendText($"Started ftting at {dt}{Environment.NewLine}");
                try
                {
                    foreach (SelectedDatabase selectedDB in SelectedDBs)
                    {
                        // Only CycliScan or Mixed Mode techniques and the Impedance method hold
                        // impedance data; any other database only gets a log line.
                        if (selectedDB.Technique == "CycliScan" || selectedDB.Method == "Impedance" || selectedDB.Technique == "Mixed Mode")
                        {
                            Info.AppendText($"DB: " + selectedDB.FileWithoutPath + Environment.NewLine);
                            // The returned id identifies the open database in all later calls
                            // until Close at the end of this iteration.
                            int dbId = Open(selectedDB.File, false);

                            GetNumberOfImpedanceParts(dbId, selectedDB.MeasurementID, out int countOfTechs);
                            Info.AppendText($"Number of impedance parts: {countOfTechs}" + Environment.NewLine);

                            // With no impedance parts, the database is only opened and closed
                            // again.
                            if (countOfTechs > 0)
                            {
                                // Create fit tables
                                CreateFittingTables(dbId);

                                // Set fit setting parameters
                                int selectedFitId = ((FitParameter)ComboBoxFitId.SelectedItem).FitId;
                                uint index = 0;
                                // Copies the chosen model into the measurement database. index is
                                // the number it receives there; it stays 0 when the copy fails,
                                // and is then passed to every ProcessFitId call.
                                CopyFitSettingsToCalcDB(selectedFitId, dbId, ref index);
                                if (index != 0)
                                {
                                    // Clearing old results
                                    if (CBDeleteOld.Checked)
                                    {
                                        Info.AppendText($"Deleting old analysis..." + Environment.NewLine);
                                        // Previous fit analyses for this measurement are removed
                                        // only when "Delete previous" is checked; otherwise new
                                        // results are added next to them.
                                        ClearFittingAnalysis(dbId, selectedDB.MeasurementID);
                                    }

                                    // Empties both grids; they are refilled from the databases by
                                    // UpdateFitPanel once every database is processed.
                                    ClearResults(); ;
                                    
                                    // Get impedance parts
                                    var impedanceParts = new ImpedancePart[countOfTechs];
                                    // Fills the preallocated array with one entry per impedance
                                    // part: its measurement part id and its first and last point
                                    // id.
                                    GetImpedanceParts(dbId, selectedDB.MeasurementID, impedanceParts, countOfTechs);
                                    
                                    // Process fitting
                                    var i = 0;
                                    foreach (var impedancePart in impedanceParts)
                                    {
                                        // Logs each part with a 3-wide running number, e.g. "  0:
                                        // part 12 start 1 end 60".
                                        Info.AppendText($"{i++,3}: part {impedancePart.MeasurementPartId} start {impedancePart.PointIdStart} end {impedancePart.PointIdEnd}" + Environment.NewLine);

                                        ProcessFitId(selectedDB.File,
                                                    selectedDB.MeasurementID,
                                                    impedancePart.MeasurementPartId,
                                                    impedancePart.PointIdStart,
                                                    impedancePart.PointIdEnd,
                                                    (int)index);
                                    }
                                }
                                else
                                {
                                    Info.AppendText("Failed to copy fit model" + Environment.NewLine);
                                }
                            }
                            // Each database is closed before the next one is opened, whether or
                            // not a model was copied.
                            DatabaseHandler.Close(dbId, false, false);
                        }
                        else
                        {
                            Info.AppendText($"DB: " + selectedDB.FileWithoutPath + $" is not an impedance, Mixed Mode or CycliScan method" + Environment.NewLine);
                        }
                    }
                    DateTime now = DateTime.Now;
                    // The elapsed time uses hours, minutes and seconds, e.g. a 75-second run logs
                    // "00:01:15s".
                    Info.AppendText($"Finished fitting at {now} it took {now - dt:hh\\:mm\\:ss}s" + Environment.NewLine);
                    // Reloads results from all selected databases so the newly written fits appear
                    // in the grids.
                    UpdateFitPanel();
                }
                catch (Exception ex)
                {
                    // Any exception stops the remaining databases. The message is written to the
                    // Info log as well as the logger.
                    logger.Error(ex, "Exception in BtnFitRun_Click");
                    Info.AppendText($"Fitting failed " + ex.Message + Environment.NewLine);
                }
            }
        }
        #endregion

        #region Update fit panel
        public void UpdateFitPanel()
        {
            try
            {
                ClearResults();

                // Fit is enabled only when at least one model and at least one selected database
                // exist.
                BtnFitRun.Enabled = FitParameters.Count > 0 && SelectedDBs.Count > 0;
                foreach (SelectedDatabase selectedDB in SelectedDBs)
                {
                    if (selectedDB.Technique == "CycliScan" || selectedDB.Method == "Impedance" || selectedDB.Technique == "Mixed Mode")
                    {
                        QueryFitResults(selectedDB);

                    } 
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in UpdateFitParameters");
            }
        }

        #region Query results
        public void QueryFitResults(SelectedDatabase db)
        {
            // Results live in a companion file next to the measurement, e.g. "run1.idf.sqlite" →
            // "run1.calc.sqlite".
            SQLiteConnection calcDB = OpenDB(db.File.Replace(".idf.sqlite", ".calc.sqlite"));
            bool hasfitresults = false;
            // Checks that an analysis table exists first, because a calc database with no fits yet
            // does not have one.
            string query = $"SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'analysis'";
            RunQueryReader(calcDB, query, reader =>
            {
                hasfitresults = reader.HasRows;
            });

            if (hasfitresults)
            {
                SQLiteConnection mainDB = OpenDB(db.File);
                // Type 6 rows are the fit analyses of this measurement. Each one adds a result
                // row, and its parameter names go to ParList and the Info log.
                query = $"SELECT analysisfit_id, analysis_id, measurementpart_id FROM analysis WHERE type = 6 AND measurement_id={db.MeasurementID}";

                RunQueryReader(calcDB, query, reader =>
                {
                    while (reader.Read())
                    {
                        int fitId = reader.GetInt32(0);
                        int id = reader.GetInt32(1);
                        int part = reader.GetInt32(2);
                        // The main measurement database supplies task and cycle for each part,
                        // which is why it is opened alongside the calc database.
                        GetPartInfo(mainDB, part, out string task, out string cycle);
                        ShowAnalysisValues(calcDB, fitId, db.Number, id, task, cycle);
                        ShowFitParameters(calcDB, db.Number, id);
                    }
                });
                CloseDB(mainDB);
            }
            CloseDB(calcDB);

            // Leaves no result row selected after loading, so FitData stays empty until the user
            // picks rows.
            FitResultView.ClearSelection();
        }

        private void GetPartInfo(SQLiteConnection mainDB, int part, out string task, out string cycle)
        {
            task = "";
            cycle = "";
            // A part id of 0 or below is not looked up; task and cycle stay empty and become
            // DBNull in the result row.
            if (part > 0)
            {
                try
                {
                    using (var command = new SQLiteCommand($"SELECT level, usercycle FROM measurementpart WHERE measurementpart_id={part}", mainDB))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The part's level is shown as the task, and its user cycle as the
                                // cycle.
                                task = reader.GetInt32(0).ToString();
                                cycle = reader.GetInt32(1).ToString();
                            }
                        }
                    }
                }
                catch (Exception ex) { logger.Error(ex, "Exception in GetPartInfo"); }

            }
        }

        private void ShowAnalysisValues(SQLiteConnection calcDB, int fitID, int nr, int id, string task, string cycle)
        {
            // Chi-square and iteration count are stored as key/value rows; a missing value gives
            // an empty string, which AddFitResult stores as DBNull.
            string chisquare = GetAnalysisValue(calcDB, id, "Chisquare");
            string iterations = GetAnalysisValue(calcDB, id, "Iterations");
            AddFitResult(fitID, nr, id, task, cycle, chisquare, iterations);
        }

        private string GetAnalysisValue(SQLiteConnection connection, int id, string key)
        {
            string result = "";
            try
            {
                string sqlite = $"SELECT v FROM analysis_data WHERE k='{key}' AND analysis_id={id}";
                // The callback receives a single value; null or DBNull becomes "". Any query error
                // is logged and "" is returned.
                RunQuery(connection, sqlite, value => result = (value != null && value != DBNull.Value) ? Convert.ToString(value) : "");
            }
            catch (Exception e) { logger.Error(e,"Exception in GetAnalysisValue"); }
            return result;
        }

        private void ShowFitParameters(SQLiteConnection calcDB, int number, int id)
        {
            // LIKE 'Fit.Par%' matches every key that starts with "Fit.Par".
            string query = $"SELECT v FROM analysis_data WHERE k LIKE 'Fit.Par%' AND analysis_id={id}";
            // Parameter indices start at 1 and follow the reader's row order, because the query
            // has no ORDER BY; the index is not taken from the key.
            int index = 1;
            RunQueryReader(calcDB, query, reader =>
            {
                while (reader.Read())
                {
                    string par = reader.GetString(0);
                    AddParameter(number, id, par, index++);
                }
            });
        }

        #endregion
        #endregion

        public void FitResultView_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Both the parameter grid and the selection map are rebuilt from scratch on every
                // change, including when the selection becomes empty.
                FitData.Clear();
                GetFitSelection.Clear();

                foreach (DataGridViewRow row in FitResultView.SelectedRows)
                {
                    // Reads cells by position, which matches the FitResult column order: #, fit,
                    // id, task, cycle.
                    int nr = (int)row.Cells[0].Value;
                    int fitId = (int)row.Cells[1].Value;
                    int analysisId = (int)row.Cells[2].Value;
                    object taskValue = row.Cells[3].Value;
                    object cycleValue = row.Cells[4].Value;

                    // A missing task becomes -1 and a missing cycle becomes 0 in the stored
                    // selection.
                    int task = taskValue == DBNull.Value ? -1 : Convert.ToInt32(taskValue);
                    int cycle = cycleValue == DBNull.Value ? 0 : Convert.ToInt32(cycleValue);
                    // The "#" column holds the database number. Single throws unless exactly one
                    // selected database has it, and the catch then logs the error.
                    SelectedDatabase db = SelectedDBs.Where(d => d.Number == nr).Single();

                    QueryFitData(db.File, analysisId, nr);
                    
                    // Groups selections by fit model. For example, two selected rows of fit 3 give
                    // one key 3 holding two FitSelection entries.
                    if (!GetFitSelection.ContainsKey(fitId))
                        GetFitSelection.Add(fitId, new List<FitSelection>());

                    GetFitSelection[fitId].Add(new FitSelection
                    {
                        Cycle = cycle,
                        Task = task,
                        Id = analysisId,
                    });
                }

                // Runs once per selection change, after all rows are collected, not once per row.
                ForceFitSelection();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in FitResultView_SelectionChanged");
            }
        }

        private void ForceFitSelection()
        {
            // Force updating views which are set to (e)EISFit
            List<int> viewsToUpdate = new List<int> { };
            // Collects each view number from 1 to NrOfViews whose data type is gEISFit, e.g. with
            // four views where views 2 and 4 show gEISFit the list is [2, 4].
            foreach (int viewNumber in Enumerable.Range(1, Settings.Default.NrOfViews)) // Enumerator for views
            {
                if (ProcessHandler.MQPHandler.GetDataTypeFromView(viewNumber) == DataType.gEISFit)
                    viewsToUpdate.Add(viewNumber);
            }

            ProcessHandler.MQPHandler.HandleQuery(false, false, false, -1);
            // Only the collected views are told about the fit change; an empty list still runs the
            // query above.
            ProcessHandler.MQPHandler.HandleChange(viewsToUpdate, fitChange: true);

        }

        private void QueryFitData(string db, int id, int nr)
        {
            SQLiteConnection calcDB = OpenDB(db.Replace(".idf.sqlite", ".calc.sqlite"));
            string query = $"SELECT v FROM analysis_data WHERE k='Fit' AND analysis_id={id}";
            // The 'Fit' key holds the number of parameters; a missing value means none are loaded.
            object count = RunQuery(calcDB, query);
            uint par = (uint)((count != null && count != DBNull.Value) ? Convert.ToUInt32(count) : 0);
            for (int i = 1; i <= par; i++)
            {
                // Each subquery returns the single value for parameter i. Joining them gives one
                // row whose column names match FitData, so Fill can append it by name. If any key
                // is missing, its subquery is empty and no row is added for that parameter. With
                // "=" the % in 'Fit.Error%' is matched literally.
                query = $@"SELECT {nr} AS '#', {id} AS id, * FROM
(SELECT v AS Par FROM analysis_data WHERE k = 'Fit.Par[{i}]' AND analysis_id={id}),
(SELECT v AS Fixed FROM analysis_data WHERE k = 'Fit.Fixed[{i}]' AND analysis_id={id}),
(SELECT v AS Value FROM analysis_data WHERE k = 'Fit.Value[{i}]' AND analysis_id={id}),
(SELECT v AS Error FROM analysis_data WHERE k = 'Fit.Error%[{i}]' AND analysis_id={id}),
(SELECT v AS Min FROM analysis_data WHERE k = 'Fit.Min[{i}]' AND analysis_id={id}),
(SELECT v AS Max FROM analysis_data WHERE k = 'Fit.Max[{i}]' AND analysis_id={id}),
(SELECT v AS Unit FROM analysis_data WHERE k = 'Fit.Unit[{i}]' AND analysis_id={id})";

                var adapter = RunAdapterQuery(calcDB, query);
                adapter.Fill(FitData);
            }
            CloseDB(calcDB);
        }

        private void FitResultView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // A row index of -1 is the header row, which opens nothing.
                if (e.RowIndex > -1)
                {
                    DataGridViewRow row = FitResultView.Rows[e.RowIndex];
                    int nr = (int)row.Cells[0].Value;
                    int analysis_id = (int)row.Cells[2].Value;
                    SelectedDatabase db = SelectedDBs.Where(d => d.Number == nr).Single();
                    string calcDB = db.File.Replace(".idf.sqlite", ".calc.sqlite");
                    string query = $"SELECT analysis_id, analysisfit_id, measurement_id, measurementpart_id, point_start, point_end FROM analysis WHERE analysis_id={analysis_id}";

                    int analysis_id2 = -1, analysisfit_id = -1, measurement_id = -1, measurementpart_id = -1, point_start = -1, point_end = -1;
                    // If several rows matched, the last one read would win. When none match,
                    // analysis_id2 stays -1 and no form is opened.
                    RunQueryReader(calcDB, query, reader =>
                    {
                        while (reader.Read())
                        {
                            analysis_id2 = reader.GetInt32(0);
                            analysisfit_id = reader.GetInt32(1);
                            measurement_id = reader.GetInt32(2);
                            measurementpart_id = reader.GetInt32(3);
                            point_start = reader.GetInt32(4);
                            point_end = reader.GetInt32(5);
                        }

                        if (analysis_id2 != -1)
                        {
                            // The form is created inside the reader callback, so it opens while
                            // the query is still being read.
                            CreateForm(db.File, measurement_id, measurementpart_id, analysisfit_id, analysis_id, point_start, point_end, true);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in FitResultView_CellDoubleClick");
            }
        }
    }
}
