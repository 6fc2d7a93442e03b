/*
 * Dockable WinForms panel that lists measurements in a grid backed by a DataTable whose columns
 * mirror MeasurementGridItem's properties. Completed measurements come from index.sqlite under the
 * configured measurement path, filtered by the panel's checkboxes and combo boxes through SQL
 * built in GetShowQuery. Active ones come from device state reported by ToolHandler.stateService
 * and get Status "active", so the view's sort puts them first. Selection changes go through
 * ProcessHandler's event handler back into UpdateSelectedDBSelection, which numbers the selected
 * rows and publishes them to DataHandler.SelectedDBs and the MQP handler. The BuildingList,
 * Updating, UpdatesEnabled and SelectionCheckChangedEnabled flags stop refreshes from re-entering
 * while code changes the list or the filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.DataReducer;
using RalvaBex.Handlers;
using RalvaBex.DataHandling;
using RalvaBex.DeviceState;
using RalvaBex.Panels;
using RalvaBex.Panels.PanelStates;
using RalvaBex.Properties;
using RalvaBex.ToolHandling;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    public class PanelMeasurements : DockContent
    {
        /// <summary>
        /// Context menu entries for the grid; the constructor creates them and appends them to
        /// contextMenuStrip1 in display order, so their order in the menu follows the order of
        /// those Add calls.
        /// </summary>
        private readonly ToolStripMenuItem MenuOpenExplorer;
        private readonly ToolStripMenuItem MenuOpenDB;
        private readonly ToolStripMenuItem MenuOpenCalcDB;
        private readonly ToolStripMenuItem MenuCopyDB;
        private readonly ToolStripMenuItem MenuCopyCalcDB;
        private readonly ToolStripMenuItem MenuCopyBothDB;
        private readonly ToolStripMenuItem MenuChooseColumns;
        private readonly ToolStripMenuItem MenuOpenInIS;

        /// <summary>
        /// WinForms timers, so their Tick handlers run on the UI thread; the constructor creates
        /// and starts dsmTimer, loadTimer and liveTimer.
        /// </summary>
        private readonly System.Windows.Forms.Timer dsmTimer;
        private readonly System.Windows.Forms.Timer loadTimer;
        private readonly System.Windows.Forms.Timer measurementTimer;
        private readonly System.Windows.Forms.Timer indexTimer;
        private readonly System.Windows.Forms.Timer liveTimer;

        /// <summary>
        /// When false, UpdateTable returns at once, so checkbox changes made in code (see
        /// UnselectRadioButtons) do not rebuild the list.
        /// </summary>
        public bool UpdatesEnabled { get; set; } = true;
        /// <summary>
        /// Re-entrancy guard for UpdateSelectedDBSelection; cell writes made during that method can
        /// trigger selection events that would otherwise call it again.
        /// </summary>
        private bool Updating = false;

        /// <summary>
        /// Rows selected at the last UpdateSelectedDBSelection pass, in the order they were added;
        /// that order decides the numbers written into the Selected_Number column.
        /// </summary>
        private readonly Dictionary<DataGridViewRow, bool> SelectedRows = new Dictionary<DataGridViewRow, bool>();
        /// <summary>
        /// Data source of the grid; its columns are created by reflection in the constructor, one
        /// per MeasurementGridItem property, with matching names and types.
        /// </summary>
        private readonly MeasurementDataTable GridItems = new MeasurementDataTable();
        /// <summary>
        /// True while rows are being loaded in bulk; the selection handler and
        /// DoOnDeviceStateChanged do nothing while it is set, so partial lists are never published
        /// as a selection.
        /// </summary>
        public bool BuildingList = false;
        private readonly ProcessHandler ProcessHandler;
        private IContainer components;
        private GroupBox GroupBoxShow;
        private ContextMenuStrip contextMenuStrip1;
        private GroupBox gbxFilter;
        internal ComboBox ComboBoxProject;
        internal ComboBox ComboBoxTechnique;
        internal CheckBox chkReducedData;
        internal CheckBox chkFromLast;
        internal CheckBox chkTechnique;
        internal ComboBox ComboBoxDevices;
        internal ComboBox ComboBoxMethod;
        internal NumericUpDown TextBoxDays;
        internal CheckBox chkProject;
        internal CheckBox chkDevice;
        private Label label1;
        private Panel pnlMeasureGrid;
        internal CustomDataGridView DataGridMeasurements;
        private Button ButtonColumns;
        private CheckBox completedMeasurementsCheckBox;
        private CheckBox ActiveMeasurementCheckBox;

        public delegate void SenderEventDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised by OnSelectionCheckChangedHandler when a filter checkbox changes; the constructor
        /// subscribes CheckBox_CheckChanged, which rebuilds the table.
        /// </summary>
        public event SenderEventDelegate OnSelectionCheckChanged;

        /// <summary>
        /// Finds the first grid row whose Serial_Number text equals SerialNo and makes it the only
        /// selected row; when no row matches, the current selection is left alone.
        /// </summary>
        public void SelectDevice(string SerialNo)
        {
            var row = DataGridMeasurements.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells["Serial_Number"].Value.ToString() == SerialNo);
            if (row != null)
            {
                DataGridMeasurements.ClearSelection();
                DataGridMeasurements.Rows[row.Index].Selected = true;
            }
        }
        /// <summary>
        /// Cleared by ApplyState so the filter checkboxes it sets do not each rebuild the table;
        /// also checked by the technique combo handler.
        /// </summary>
        private bool SelectionCheckChangedEnabled = true;
        #region Constructor

        public PanelMeasurements(ProcessHandler processHandler)
        {
            this.InitializeComponent();

            #region Event Handlers

            this.DataGridMeasurements.DataError += this.DataGridMeasurements_DataError;
            #endregion

            #region Initialize Datatable
            this.DataGridMeasurements.AutoGenerateColumns = true;
            // Each public property of MeasurementGridItem becomes a column of the same name and
            // type. Code further down looks columns up by these names ("File", "Status",
            // "Selected_Number" and others), so renaming a property changes those lookups.
            foreach (var p in typeof(MeasurementGridItem).GetProperties())
            {
                this.GridItems.Columns.Add(new DataColumn()
                {
                    ColumnName = p.Name,
                    DataType = p.PropertyType
                });
            }

            // Descending Status puts rows marked "active" above rows with an empty status, then
            // newest start time, then highest measurement ID. AddRow, BuildMeasurementList and
            // AddActiveOnly reapply this same sort string.
            this.GridItems.DefaultView.Sort = "Status DESC, Start_Time DESC, Measurement_ID DESC";
            this.DataGridMeasurements.DataSource = this.GridItems;

            // Columns exist here only because AutoGenerateColumns was set before DataSource; with
            // no columns the method returns without doing anything.
            this.ToggleColumnVisiblity();
            #endregion
            #region darkMode

            // Dark mode colours every child control's text recursively, then gives the columns
            // button black text.
            if (Settings.Default.DarkMode)
            {
                BackColor = ColourConfig.ColourLookup[ColourEnum.DarkModeBackColour];
                ColourConfig.RecursiveColouring(this.Controls, ColourConfig.ColourLookup[ColourEnum.DarkModeTextColour], RalvaBex.Configs.ColourType.ForeColour);
                ButtonColumns.ForeColor = Color.Black;
                ColourConfig.ColourDataGridView(DataGridMeasurements);
            }
            #endregion

            // Any selection-change notification from the process handler ends in
            // UpdateSelectedDBSelection, including the one this panel raises from its own
            // SelectionChanged handler.
            processHandler.EventHandler.OnDatagridMeasurementsChanged += EventHandler_OnDatagridMeasurementsChanged;
            this.ProcessHandler = processHandler;

            this.CloseButtonVisible = false;

            this.DataGridMeasurements.RowHeadersVisible = false;
            this.DataGridMeasurements.AllowUserToResizeRows = false;
            this.DataGridMeasurements.CellMouseEnter += this.DataGridMeasurements_CellMouseEnter;
            this.DataGridMeasurements.CellMouseLeave += this.DataGridMeasurements_CellMouseLeave;

            this.MenuOpenExplorer = new ToolStripMenuItem("Open Folder");
            this.MenuOpenExplorer.Click += this.MenuOpenInExplorer_Click;
            this.contextMenuStrip1.Items.Add(this.MenuOpenExplorer);

            this.MenuOpenInIS = new ToolStripMenuItem("Open in GarteniaSoft");
            this.MenuOpenInIS.Click += this.MenuOpenInIS_Click;
            this.contextMenuStrip1.Items.Add(this.MenuOpenInIS);

            this.MenuOpenDB = new ToolStripMenuItem("Open DB");
            this.MenuOpenDB.Click += this.MenuOpenDB_Click;
            this.contextMenuStrip1.Items.Add(this.MenuOpenDB);

            this.MenuOpenCalcDB = new ToolStripMenuItem("Open calc DB");
            this.MenuOpenCalcDB.Click += this.MenuOpenCalcDB_Click;
            this.contextMenuStrip1.Items.Add(this.MenuOpenCalcDB);

            this.MenuCopyDB = new ToolStripMenuItem("Copy DB");
            this.MenuCopyDB.Click += this.MenuCopyDB_Click;
            this.contextMenuStrip1.Items.Add(this.MenuCopyDB);

            this.MenuCopyCalcDB = new ToolStripMenuItem("Copy calc DB");
            this.MenuCopyCalcDB.Click += this.MenuCopyCalcDB_Click;
            this.contextMenuStrip1.Items.Add(this.MenuCopyCalcDB);

            this.MenuCopyBothDB = new ToolStripMenuItem("Copy DB + calc DB");
            this.MenuCopyBothDB.Click += this.MenuCopyBothDB_Click;
            this.contextMenuStrip1.Items.Add(this.MenuCopyBothDB);

            this.contextMenuStrip1.Items.Add(new ToolStripMenuItem("Reduce data", null, this.MenuReduceData_Click));
            this.contextMenuStrip1.Items.Add(new ToolStripMenuItem("Reduce data (custom)", null, this.MenuReduceDataCustom_Click));

            this.chkReducedData.Visible = false;
            this.MenuChooseColumns = new ToolStripMenuItem("Choose Columns");
            this.MenuChooseColumns.Click += this.ButtonColumns_Click;
            this.contextMenuStrip1.Items.Add(this.MenuChooseColumns);

            this.DataGridMeasurements.SelectionChanged += this.DataGridMeasurements_SelectionChanged;
            this.DataGridMeasurements.RowPrePaint += DataGridMeasurements_RowPrePaint;

            // Both the enabled state and the checked state of the active checkbox follow whether
            // the DSM process is running when the panel is created.
            this.ActiveMeasurementCheckBox.Enabled = ToolHandler.IsDSMRunning();
            this.ActiveMeasurementCheckBox.Checked = ToolHandler.IsDSMRunning();

            // Every five seconds calls HandleRadioButtons, which asks ToolHandler whether DSM is
            // running.
            this.dsmTimer = new System.Windows.Forms.Timer { Interval = 5000 };
            this.dsmTimer.Tick += (s, e) => this.HandleRadioButtons();
            this.dsmTimer.Enabled = true;

            this.HandleRadioButtons();

            // Fires once: the first tick stops the timer, about 100 ms after construction.
            this.loadTimer = new System.Windows.Forms.Timer { Interval = 100 };
            this.loadTimer.Tick += (s, e) =>
            {
                this.loadTimer.Stop();
            };
            this.loadTimer.Enabled = true;

            // While the active checkbox is checked, asks the process handler every 500 ms to
            // update live measurements; RadioButtonShowChanged turns it on and off with that
            // checkbox.
            this.liveTimer = new System.Windows.Forms.Timer { Interval = 500, Enabled = ActiveMeasurementCheckBox.Checked };
            this.liveTimer.Tick += (s, e) => this.ProcessHandler.UpdateLiveMeasurements();

            this.ProcessHandler.EventHandler.RegisterDeviceEventListeners(this);

            this.ActiveMeasurementCheckBox.CheckedChanged += this.RadioButtonShowChanged;
            this.completedMeasurementsCheckBox.CheckedChanged += this.RadioButtonShowChanged;
            this.TextBoxDays.ValueChanged += this.TextBoxDays_ValueChanged;
            this.OnSelectionCheckChanged += this.CheckBox_CheckChanged;
            this.chkReducedData.CheckedChanged += this.CheckBoxReducedData_CheckChanged;
        }

        #endregion

        /// <summary>
        /// Rebuilds the selection numbering and the published selection whenever the process
        /// handler reports that the grid selection changed.
        /// </summary>
        private void EventHandler_OnDatagridMeasurementsChanged()
        {
            UpdateSelectedDBSelection();
        }
        #region dataGridView

        /// <summary>
        /// Setting ThrowException to false keeps the grid from throwing for a bad cell value; the
        /// error is only logged.
        /// </summary>
        private void DataGridMeasurements_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;

            DeviceStateService.logger.Error(e.Exception, "Exception in DataGridView table:");
        }
        #endregion


        /// <summary>
        /// Clears the selection at once, then looks for the row on a worker task and does the
        /// selection and scroll back on ToolHandler._uiScheduler. Nothing is selected while the
        /// process handler is checking live measurements. The scroll target is the first entry of
        /// SelectedRows, which is the row just selected because the selection was cleared first.
        /// </summary>
        public void SelectDatabase(string file)
        {
            DataGridMeasurements.ClearSelection();
            Task.Factory.StartNew(() =>
            {
                if (!ProcessHandler.CheckLiveMeasurements)
                {
                    var row = DataGridMeasurements.Rows.Cast<DataGridViewRow>().Where(r => r.Cells["File"].Value.ToString().Equals(file)).First();

                    Task.Factory.StartNew(() =>
                    {
                        row.Selected = true;
                        DataGridMeasurements.FirstDisplayedScrollingRowIndex = DataGridMeasurements.SelectedRows[0].Index;
                    }, System.Threading.CancellationToken.None, TaskCreationOptions.None, ToolHandler._uiScheduler);

                }
            });
        }
        /// <summary>
        /// Rebuilds the numbered selection. It clears old numbers, copies the grid's selected rows
        /// into SelectedRows, writes 1, 2, 3 … into Selected_Number while walking those rows in
        /// reverse, and builds one SelectedDatabase per row. The list goes into
        /// DataHandler.SelectedDBs and, keyed by (MeasurementID, FileWithoutPath), to
        /// MQPHandler.MeasurementsChanged. Any exception is logged and resets Updating so later
        /// calls are not blocked.
        /// </summary>
        public void UpdateSelectedDBSelection()
        {
            try
            {
                if (Updating) return;
                Updating = true;
                // Old numbers are only blanked when a previous selection existed; with an empty
                // SelectedRows no cell holds a number to clear.
                if (SelectedRows.Count > 0)
                {
                    foreach (DataGridViewRow r in DataGridMeasurements.Rows)
                    {
                        if (r.Index >= 0)
                            DataGridMeasurements.Rows[r.Index].Cells["Selected_Number"].Value = "";
                    }
                }
                SelectedRows.Clear();
                foreach (DataGridViewRow r in DataGridMeasurements.SelectedRows)
                {
                    SelectedRows.Add(r, true);
                }

                var selectedValueTuple = new Dictionary<(int MeasurementID, string Filename), SelectedDatabase>();

                DataHandler.SelectedDBs.Clear();
                int i = 1;

                // Walks the keys in reverse of the order they were added: if rows A, B, C were
                // added in that order, C gets 1, B gets 2 and A gets 3.
                foreach (DataGridViewRow r in SelectedRows.Keys.Reverse())
                {
                    // The cell write is done under ToolHandler.TableLock, the lock shared with
                    // other code that touches the table.
                    lock (ToolHandler.TableLock)
                    {
                        r.Cells["Selected_Number"].Value = $@"{i++}";
                    }
                    var selected = new SelectedDatabase
                    {
                        Row = new MeasurementGridItem(r)
                    };

                    DataHandler.SelectedDBs.Add(selected);
                    // The key must be unique within one pass; a second row with the same
                    // measurement ID and file name makes Add throw, and the catch below then skips
                    // MeasurementsChanged for this pass.
                    selectedValueTuple.Add((selected.MeasurementID, selected.FileWithoutPath), selected);
                }

                this.ProcessHandler.MQPHandler.MeasurementsChanged(selectedValueTuple);
                Updating = false;
            }
            catch (Exception ex)
            {
                Updating = false;
                DeviceStateService.logger.Error(ex, "=UpdateSelectedDBSelection | Failed to update database seleciton");
            }
        }

        /// <summary>
        /// Passes the "use working data" checkbox change on to the query process handler; the
        /// constructor hides this checkbox.
        /// </summary>
        private void CheckBoxReducedData_CheckChanged(object sender, EventArgs e)
        {
            this.ProcessHandler.QueryProcessHandler.CheckBoxReduceData();
        }

        public void SelectDefaultOption()
        {
            // Do not implement
        }

        #region Event Handlers Context Menu

        /// <summary>
        /// Row hover highlight: light blue in normal mode, the configured hover colour in dark
        /// mode. The header row (index -1) is skipped.
        /// </summary>
        private void DataGridMeasurements_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
                this.DataGridMeasurements.Rows[e.RowIndex].DefaultCellStyle.BackColor = Settings.Default.DarkMode ? ColourConfig.ColourLookup[ColourEnum.DarkModeGridHoverColour] : Color.FromArgb(217, 235, 249);
        }

        /// <summary>
        /// Undoes the hover highlight by setting the row back to the mode's normal background, so
        /// any other row colour set earlier is replaced too.
        /// </summary>
        private void DataGridMeasurements_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
                this.DataGridMeasurements.Rows[e.RowIndex].DefaultCellStyle.BackColor = Settings.Default.DarkMode ? ColourConfig.ColourLookup[ColourEnum.DarkModeGridBackColour] : Color.White;
        }

        #endregion

        /// <summary>
        /// Applies per-column visibility from the ShowColumn* user settings and takes each header
        /// text from the description attribute of that setting. Selected_Number is always shown and
        /// cannot be sorted, because its values describe selection order. Device_State is shown
        /// only in active mode, and Path, Status and Path_Addition are always hidden. The early
        /// return covers the case where the grid has not generated its columns yet.
        /// </summary>
        public void ToggleColumnVisiblity()
        {
            if (this.DataGridMeasurements.Columns.Count == 0) return;

            this.DataGridMeasurements.Columns["Path"].Visible = false;
            this.DataGridMeasurements.Columns["File"].Visible = Settings.Default.ShowColumnFile;
            this.DataGridMeasurements.Columns["File"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnFile"]);
            this.DataGridMeasurements.Columns["Measurement_ID"].Visible = Settings.Default.ShowColumnMeasurementId;
            this.DataGridMeasurements.Columns["Measurement_ID"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnMeasurementId"]);

            this.DataGridMeasurements.Columns["Selected_Number"].Visible = true;
            this.DataGridMeasurements.Columns["Selected_Number"].HeaderText = @"#";
            this.DataGridMeasurements.Columns["Selected_Number"].MinimumWidth = 20;
            this.DataGridMeasurements.Columns["Selected_Number"].SortMode = DataGridViewColumnSortMode.NotSortable;
            
            this.DataGridMeasurements.Columns["Serial_Number"].Visible = Settings.Default.ShowColumnSerialNumber;
            this.DataGridMeasurements.Columns["Serial_Number"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnSerialNumber"]);
            this.DataGridMeasurements.Columns["Channel_Name"].Visible = Settings.Default.ShowColumnChannelName;
            this.DataGridMeasurements.Columns["Channel_Name"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnChannelName"]);
            this.DataGridMeasurements.Columns["Technique"].Visible = Settings.Default.ShowColumnTechnique;
            this.DataGridMeasurements.Columns["Technique"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnTechnique"]);
            this.DataGridMeasurements.Columns["Method"].Visible = Settings.Default.ShowColumnMethod;
            this.DataGridMeasurements.Columns["Method"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnMethod"]);
            this.DataGridMeasurements.Columns["Start_Time"].Visible = Settings.Default.ShowColumnStartTime;
            this.DataGridMeasurements.Columns["Start_Time"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnStartTime"]);
            this.DataGridMeasurements.Columns["End_Time"].Visible = Settings.Default.ShowColumnEndTime;
            this.DataGridMeasurements.Columns["End_Time"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnEndTime"]);
            
            
            this.DataGridMeasurements.Columns["Title"].Visible = Settings.Default.ShowColumnTitle;
            this.DataGridMeasurements.Columns["Title"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnTitle"]);
            this.DataGridMeasurements.Columns["Project"].Visible = Settings.Default.ShowColumnProject;
            this.DataGridMeasurements.Columns["Project"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnProject"]);
            this.DataGridMeasurements.Columns["Operator"].Visible = Settings.Default.ShowColumnOperator;
            this.DataGridMeasurements.Columns["Operator"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnOperator"]);
            this.DataGridMeasurements.Columns["File_Size"].Visible = Settings.Default.ShowColumnFilesize;
            this.DataGridMeasurements.Columns["File_Size"].HeaderText = SettingsExtensions.AttributeDescription<Settings>(Settings.Default.Properties["ShowColumnFilesize"]);

            this.DataGridMeasurements.Columns["Device_State"].Visible = this.ActiveMeasurementCheckBox.Checked;
            this.DataGridMeasurements.Columns["Status"].Visible = false;
            this.DataGridMeasurements.Columns["Path_Addition"].Visible = false;
        }

        /// <summary>
        /// Turns a value into text for a single-quoted SQL literal by doubling each single quote,
        /// so "O'Brien" becomes "O''Brien"; a null value becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds the SELECT for the index database. The cut-off date is now minus the whole number
        /// of days in TextBoxDays: 7 gives start_time &gt;= now-7d in "yyyy-MM-dd HH:mm:ss", a
        /// format whose text order matches time order. "measurement_id = measurement_id" is always
        /// true and lets every optional filter start with AND. Passing a file and an ID ≥ 0 narrows
        /// the result to that one measurement, and the active UI filters still apply.
        /// </summary>
        internal string GetShowQuery(int IndexDBVer, string specificMeasurement = "", int specificID = -1)
        {
            var qt = DateTime.Now.AddDays(-1.0 * (int)this.TextBoxDays.Value);

            // From index version 4 a recursive CTE turns each measurement into one row per
            // channel. The seed row carries wexchannels as wexchannel, and each recursion step
            // adds a copy with that number minus one while it is above 1. A measurement with
            // wexchannels = 3 therefore yields rows 3, 2 and 1, which the final ORDER BY returns
            // in ascending channel order. Version 5 and later also select the path column as
            // column 13, where HandleIndexEvent reads it.
            if (IndexDBVer >= 4)
            {
                return $@"WITH cte AS
                                (
                                    SELECT 
                                        file, 
                                        measurement_id, 
                                        serialnumber, 
                                        device_alias, 
                                        start_time, 
                                        end_time, 
                                        technique, 
                                        method, 
                                        title, 
                                        project, 
                                        operator, 
                                        filesize, 
                                        muxchannel, 
                                        dbver, 
                                        wexchannels[wexchannel]
                                        {(IndexDBVer >= 5 ? ", path" : "")}
                                    FROM
                                        measurements
                                    UNION ALL
                                    SELECT 
                                        cte.file, 
                                        cte.measurement_id, 
                                        cte.serialnumber, 
                                        cte.device_alias, 
                                        cte.start_time, 
                                        cte.end_time, 
                                        cte.technique, 
                                        cte.method, 
                                        cte.title, 
                                        cte.project, 
                                        cte.operator, 
                                        cte.filesize, 
                                        cte.muxchannel, 
                                        cte.dbver, 
                                        cte.wexchannel-1[subchannel]
                                        {(IndexDBVer >= 5 ? ", cte.path" : "")}
                                    FROM 
                                        cte 
                                    INNER JOIN measurements m
                                    ON 
                                        cte.file = m.file AND 
                                        cte.measurement_id = m.measurement_id
                                    WHERE
                                        cte.wexchannel > 1
                                )
                                SELECT 
                                    file, 
                                    measurement_id, 
                                    serialnumber, 
                                    device_alias as channelname, 
                                    start_time, 
                                    end_time, 
                                    technique, 
                                    method, 
                                    title, 
                                    project, 
                                    operator, 
                                    filesize, 
                                    wexchannel [subchannel]
                                    {(IndexDBVer >= 5 ? ", path" : "")}
                                FROM cte
                                WHERE measurement_id = measurement_id {(specificMeasurement.Length > 0 && specificID > -1 ? $"AND measurement_id = {specificID} AND file = '{SqlText(specificMeasurement)}'" : "")}
                                {(this.chkFromLast.Checked ? $"AND start_time>='{qt:yyyy-MM-dd HH:mm:ss}' " : "")}
                                {(this.chkDevice.Checked ? $"AND serialnumber ='{SqlText(this.ComboBoxDevices.SelectedValue)}' " : "")}
                                {(this.chkProject.Checked ? $"AND project ='{SqlText(this.ComboBoxProject.SelectedValue)}' " : "")}
                                {(this.chkTechnique.Checked ? "AND method ='" + SqlText(this.ComboBoxMethod.Text) + "' " : "")}
                                {(this.chkTechnique.Checked ? "AND technique ='" + SqlText(this.ComboBoxTechnique.Text) + "' " : "")}
                                ORDER BY start_time DESC, file ASC, measurement_id ASC , wexchannel ASC";
            }
            
            // For index versions below 4 the rows come straight from measurements with a constant
            // subchannel of 1 and no path column. The same filters apply in the same order.
            return $@"SELECT file, measurement_id, serialnumber, device_alias as channelname, start_time, end_time, technique, method, title, project, operator, filesize, 1 as subchannel FROM measurements WHERE measurement_id = measurement_id {(specificMeasurement.Length > 0 && specificID > -1 ? $"AND measurement_id = {specificID} AND file = '{SqlText(specificMeasurement)}'" : "")}{(this.chkFromLast.Checked ? $"AND start_time>='{qt:yyyy-MM-dd HH:mm:ss}' " : "")}{(this.chkDevice.Checked ? $"AND serialnumber ='{SqlText(this.ComboBoxDevices.SelectedValue)}' " : "")}{(this.chkProject.Checked ? $"AND project ='{SqlText(this.ComboBoxProject.SelectedValue)}' " : "")}{(this.chkTechnique.Checked ? $"AND method ='{SqlText(this.ComboBoxMethod.Text)}' " : "")}{(this.chkTechnique.Checked ? $"AND technique ='{SqlText(this.ComboBoxTechnique.Text)}' " : "")}ORDER BY start_time DESC";
        }

        /// <summary>
        /// Builds the full database file path of the first selected row. An empty Path uses
        /// Settings.Default.MeasurementPath, and a trailing backslash is added to a non-empty
        /// Path_Addition. Example: base "C:\m\", addition "run1", file "a.idf.sqlite" gives
        /// "C:\m\run1\a.idf.sqlite". The base is joined without a separator, so it must already end
        /// in one. With nothing selected the index access throws, and the callers' catch blocks log
        /// it.
        /// </summary>
        private void GetSelectedFile(out string dbFile)
        {
            var thisRow = this.DataGridMeasurements.SelectedRows[0];
            // Join the filepath and filename together
            var filePath = thisRow.Cells["Path"].Value.ToString() == "" ? Settings.Default.MeasurementPath : thisRow.Cells["Path"].Value.ToString();
            var pathAddition = thisRow.Cells["Path_Addition"].Value.ToString();
            if (pathAddition.Length > 0 && !pathAddition.EndsWith("\\"))
            {
                pathAddition += "\\";
            }
            dbFile = filePath + pathAddition + thisRow.Cells["File"].Value.ToString();
        }

        /// <summary>
        /// Measurement ID of the first selected row, converted to int.
        /// </summary>
        private int GetSelectedMeasurementID()
        {
            return Convert.ToInt32(this.DataGridMeasurements.SelectedRows[0].Cells["Measurement_ID"].Value);
        }

        /// <summary>
        /// Each menu handler below resolves the first selected row's file through GetSelectedFile
        /// and only logs the message if anything throws.
        /// </summary>
        private void MenuOpenInExplorer_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                IOHandling.OpenInExplorer(dbFile);
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        private void MenuCopyDB_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                IOHandling.AddFileToClipboard(new List<string>() { dbFile });
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// The calc database is found by replacing ".idf.sqlite" with ".calc.sqlite" in the file
        /// name; a name without that suffix stays unchanged.
        /// </summary>
        private void MenuCopyCalcDB_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                IOHandling.AddFileToClipboard(new List<string>() { dbFile.Replace(".idf.sqlite", ".calc.sqlite") });
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Puts both the measurement database and its calc database on the clipboard in a single
        /// call.
        /// </summary>
        private void MenuCopyBothDB_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                string calcFile = dbFile.Replace(".idf.sqlite", ".calc.sqlite");
                IOHandling.AddFileToClipboard(new List<string> { dbFile, calcFile.Replace(".idf.sqlite", ".calc.sqlite") });
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs the default reducer (CodeDataReducerV1, range 0.1) on the selected measurement.
        /// ReduceMeasurement runs on a worker task while the UI thread stays free, and the progress
        /// window stays open until it finishes. Afterwards it shows processed and resulting point
        /// counts with the elapsed seconds, or the reducer's error message (empty when none is
        /// set).
        /// </summary>
        private async void MenuReduceData_Click(object sender, EventArgs e)
        {
            try
            {
                DataReducerRequest drRequest = new DataReducerRequest();
                var progress = new ProgressWindowHandler();
                drRequest.DataReducerProgress = progress;
                this.GetSelectedFile(out string dbFilename);
                drRequest.MeasurementID = GetSelectedMeasurementID();
                drRequest.RangePerc = 0.1;
                drRequest.FileName = dbFilename;
                BaseDataReducer dr = new CodeDataReducerV1();
                var start = DateTime.Now;
                bool result = false;
                progress.WindowTitle = "Optimizing Data";
                progress.UserText = "Optimizing Data, this may take a few minutes";
                progress.ShowWindow(this);
                await Task.Factory.StartNew(() =>
                {
                    result = dr.ReduceMeasurement(drRequest);
                });

                progress.CloseWindow();
                var end = DateTime.Now;
                var span = end.Subtract(start);
                if (result)
                {
                    MessageBox.Show($"Points Processed: {drRequest.Result.ProcessedRecords} \n Resulting Points: {drRequest.Result.ReducedRecords} \n Timing Diff: {span.TotalSeconds}");
                }
                else
                {
                    MessageBox.Show(drRequest.Result.errMsg ?? "");
                }
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Hands the selected file and measurement ID to CustomOptimizationForm, which runs the
        /// custom reduction.
        /// </summary>
        private void MenuReduceDataCustom_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                CustomOptimizationForm co = new CustomOptimizationForm();
                co.OptimizeDB(dbFile, GetSelectedMeasurementID());

            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other menu handlers, this one builds a path for every selected row, with the
        /// same rules as GetSelectedFile, and has no try/catch. The braced block after the if is
        /// not governed by it, so every row is added.
        /// </summary>
        private void MenuOpenInIS_Click(object sender, EventArgs e)
        {
            var dbFiles = new List<string>();
            // Join the filepath and filename together
            foreach (DataGridViewRow row in this.DataGridMeasurements.SelectedRows)
            {
                var filePath = row.Cells["Path"].Value.ToString() == "" ? Settings.Default.MeasurementPath : row.Cells["Path"].Value.ToString();
                var pathAddition = row.Cells["Path_Addition"].Value.ToString();
                if (pathAddition.Length > 0 && !pathAddition.EndsWith("\\")) pathAddition += "\\";
                {
                    dbFiles.Add(filePath + pathAddition + row.Cells["File"].Value.ToString());
                }
            }

            IOHandling.OpenInIviumsoft(dbFiles);
        }

        private void MenuOpenDB_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                IOHandling.OpenDB(dbFile);
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }

        private void MenuOpenCalcDB_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetSelectedFile(out string dbFile);
                dbFile = dbFile.Replace(".idf.sqlite", ".calc.sqlite");
                IOHandling.OpenDB(dbFile);
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex.Message);
            }
        }
        #region interface

        /// <summary>
        /// Saves the filter state. Each value is stored only when its checkbox is checked;
        /// otherwise an empty string is stored, or 1 for the day count.
        /// </summary>
        public void FillState(PanelMeasurementsState state)
        {
            state.FromDeviceSelected = this.chkDevice.Checked;
            state.FromDeviceValue = this.chkDevice.Checked ? this.ComboBoxDevices.Text : string.Empty;
            state.FromLastSelected = this.chkFromLast.Checked;
            state.FromLastValue = this.chkFromLast.Checked ? this.TextBoxDays.Value : 1;
            state.FromProjectSelected = this.chkProject.Checked;
            state.FromProjectValue = this.chkProject.Checked ? this.ComboBoxProject.Text : string.Empty;
            state.FromTechniqueSelected = this.chkTechnique.Checked;
            state.MethodValue = this.chkTechnique.Checked ? this.ComboBoxMethod.Text : string.Empty;
            state.TechinqueValue = this.chkTechnique.Checked ? this.ComboBoxTechnique.Text : string.Empty;
        }

        /// <summary>
        /// Restores the filters while SelectionCheckChangedEnabled is false, so setting the four
        /// checkboxes does not rebuild the table four times. The flag is reset in finally even if a
        /// value is rejected. A stored value is applied only when its checkbox is checked, which
        /// matches what FillState saved.
        /// </summary>
        public void ApplyState(PanelMeasurementsState state)
        {
            this.SelectionCheckChangedEnabled = false;
            try
            {
                this.chkDevice.Checked = state.FromDeviceSelected;
                if (this.chkDevice.Checked)
                    this.ComboBoxDevices.Text = state.FromDeviceValue;

                this.chkFromLast.Checked = state.FromLastSelected;
                if (this.chkFromLast.Checked)
                    this.TextBoxDays.Value = state.FromLastValue;

                this.chkProject.Checked = state.FromProjectSelected;
                if (this.chkProject.Checked)
                    this.ComboBoxProject.Text = state.FromProjectValue;

                this.chkTechnique.Checked = state.FromTechniqueSelected;
                if (this.chkTechnique.Checked)
                {
                    this.ComboBoxMethod.Text = state.MethodValue;
                    this.ComboBoxTechnique.Text = state.TechinqueValue;
                }
            }
            finally
            {
                this.SelectionCheckChangedEnabled = true;
            }
        }
        #endregion
        /// <summary>
        /// Opens the column chooser as a modal dialog placed just right of the button. Every change
        /// it reports reapplies ToggleColumnVisiblity at once, not only when the dialog closes.
        /// </summary>
        internal void ButtonColumns_Click(object sender, EventArgs e)
        {
            using (var form = new ColumSelection())
            {
                form.OnSelectionChanged += this.OnColumnSelectionChanged;
                form.StartPosition = FormStartPosition.Manual;
                form.Top = this.ButtonColumns.Top;
                form.Left = this.ButtonColumns.Right + 4;
                form.ShowDialog();
            }
        }

        private void OnColumnSelectionChanged(object sender, EventArgs e)
        {
            this.ToggleColumnVisiblity();
        }

        internal void SetSubChannelVisible(bool value)
        {
        }

        /// <summary>
        /// Shared CheckedChanged handler of the four filter checkboxes; it passes the change on to
        /// OnSelectionCheckChanged subscribers only while SelectionCheckChangedEnabled is true.
        /// </summary>
        private void OnSelectionCheckChangedHandler(object sender, EventArgs e)
        {
            if (this.SelectionCheckChangedEnabled)
                this.OnSelectionCheckChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Selection changes made while the list is being rebuilt are ignored; BuildMeasurementList
        /// and AddActiveOnly call UpdateSelectedDBSelection themselves once they finish.
        /// </summary>
        private void DataGridMeasurements_SelectionChanged(object sender, EventArgs e)
        {
            if (!(BuildingList))
            {
                this.ProcessHandler.EventHandler.DataGridMeasurementsChanged();
            }
        }

        /// <summary>
        /// Before each row paints, rows whose Status is "active" get a light green background and
        /// the others the grid's default; FormatStatusFor then colours the selection-number cell by
        /// device state.
        /// </summary>
        private void DataGridMeasurements_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            if (this.DataGridMeasurements.Columns.Contains("Device_State"))
            {
                var row = this.DataGridMeasurements.Rows[e.RowIndex];
                row.DefaultCellStyle.BackColor = row.Cells["Status"].Value.ToString() == "active" ? Color.LightGreen : this.DataGridMeasurements.DefaultCellStyle.BackColor;
                this.FormatStatusFor(row);
            }
        }
        /// <summary>
        /// An empty Device_State keeps Idle. Text that does not parse leaves the enum's zero value
        /// from TryParse. For Idle the cell style is not changed; any other state takes its
        /// background and font colours from DevicestatusDisplayConfigManager and uses them for the
        /// selected look as well, so the state stays visible when the row is selected.
        /// </summary>
        private void FormatStatusFor(DataGridViewRow row)
        {
            var state = DeviceStateService.DeviceStateEnum.Idle;
            if (row.Cells["Device_State"].Value.ToString() != string.Empty)
            {
                Enum.TryParse(row.Cells["Device_State"].Value.ToString(), out state);
            }

            if (state == DeviceStateService.DeviceStateEnum.Idle)
            {
                return;
            }
            var d = DevicestatusDisplayConfigManager.GetDisplayConfig(state);
            var style = row.Cells["Selected_Number"].Style;
            style.BackColor = d.BGColor;
            style.ForeColor = d.FontColor;
            style.SelectionBackColor = d.BGColor;
            style.SelectionForeColor = d.FontColor;
        }

        /// <summary>
        /// Called every five seconds by dsmTimer and once from the constructor.
        /// </summary>
        private void HandleRadioButtons()
        {
            ToolHandler.IsDSMRunning();
        }

        #region Model
        /// <summary>
        /// Clears both show checkboxes with UpdatesEnabled off, so the CheckedChanged handlers
        /// still run but UpdateTable returns at once and no rebuild happens.
        /// </summary>
        public void UnselectRadioButtons()
        {
            this.UpdatesEnabled = false;
            this.completedMeasurementsCheckBox.Checked = false;
            this.ActiveMeasurementCheckBox.Checked = false;
            this.UpdatesEnabled = true;
        }

        /// <summary>
        /// Runs when either show checkbox changes. The live timer follows the active checkbox. In
        /// active mode it reads the measurement path from DSM, saves it to settings if it differs
        /// and notifies the process handler, then turns on live checking. A missing DSM or a failed
        /// read only logs and leaves live checking as it was. The legend panel is shown in active
        /// mode and hidden otherwise, and then the list and the selection are rebuilt.
        /// </summary>
        private void RadioButtonShowChanged(object sender, EventArgs e)
        {
            this.liveTimer.Enabled = this.ActiveMeasurementCheckBox.Checked;
            if (this.ActiveMeasurementCheckBox.Checked)
            {
                try
                {
                    if (!ToolHandler.IsDSMRunning()) throw new ArgumentException("DSM is not running");
                    var measureFile = ToolHandler.stateService.GetMeasurementPath();
                    if (Settings.Default.MeasurementPath != measureFile)
                    {
                        Settings.Default.MeasurementPath = measureFile;
                        Settings.Default.Save();
                        this.ProcessHandler.UpdatedSettingMeasurementPath();
                    }

                    this.ProcessHandler.CheckLiveMeasurements = true;
                }
                catch (Exception ex)
                {
                    DeviceStateService.logger.Error(ex, "Failed to get MeasurementPath from DSM");
                }

                PanelManager.GetDockPanel<PanelLegend>(DockPanelEnum.Legend).Show();
            }
            else
            {
                this.ProcessHandler.CheckLiveMeasurements = false;
                PanelManager.GetDockPanel<PanelLegend>(DockPanelEnum.Legend)?.Hide();
            }

            this.UpdateTable();
            EventHandler_OnDatagridMeasurementsChanged();
        }

        /// <summary>
        /// Does nothing when updates are disabled or RefreshList is false; otherwise it rebuilds
        /// the whole list.
        /// </summary>
        public void UpdateTable(bool RefreshList = true)
        {
            if (!this.UpdatesEnabled) { return; }

            if (RefreshList)
            {
                this.BuildMeasurementList();
            }
        }

        /// <summary>
        /// True only when the active checkbox is both checked and enabled; the constructor disables
        /// it when DSM is not running.
        /// </summary>
        public bool ActiveChecked()
        {
            return this.ActiveMeasurementCheckBox.Checked && this.ActiveMeasurementCheckBox.Enabled;
        }

        public void AddRow(MeasurementGridItem item)
        {
            AddRow(new List<MeasurementGridItem>() { item });
        }
        /// <summary>
        /// Appends rows and reapplies the standard sort so new active rows move into place. Layout
        /// is suspended during the append, and the grid is refreshed after. Failures are logged
        /// rather than thrown.
        /// </summary>
        public void AddRow(List<MeasurementGridItem> items)
        {
            try
            {
                this.DataGridMeasurements.SuspendLayout();
                this.GridItems.AddRange(items);

                this.GridItems.DefaultView.Sort = "Status DESC, Start_Time DESC, Measurement_ID DESC";

                this.DataGridMeasurements.ResumeLayout();
                this.DataGridMeasurements.Refresh();
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, $"Failed to AddRow to measurementTable");
            }
        }

        /// <summary>
        /// Returns null unless active mode is on, updates are enabled and the ID is non-zero. It
        /// first reads the row from index.sqlite. If the index has no such row, it reads the
        /// measurement's own database file directly. That fallback has no file size (0), and start
        /// and end times that fail to parse become DateTime.MinValue and DateTime.MaxValue. The
        /// active flag sets Status to "active".
        /// </summary>
        public MeasurementGridItem CreateRow(string path, int measurementID, bool active = false)
        {
            MeasurementGridItem item = null;
            if (!ActiveMeasurementCheckBox.Checked) return item;

            if (!this.UpdatesEnabled) return item;
            if (measurementID == 0) return item;

            var cn = DatabaseHandler.OpenDB(Settings.Default.MeasurementPath + "index.sqlite");
            var version = this.GetIndexDatabaseVersion(cn);

            // Unlike GetShowQuery, this reads the raw row with muxchannel and dbver at columns 12
            // and 13, the channel count at 14 and, from version 5, the path at 15.
            string sel = $@"SELECT 
                                    file, 
                                    measurement_id, 
                                    serialnumber, 
                                    device_alias, 
                                    start_time, 
                                    end_time, 
                                    technique, 
                                    method, 
                                    title, 
                                    project, 
                                    operator, 
                                    filesize, 
                                    muxchannel, 
                                    dbver, 
                                    wexchannels[wexchannel]
                                    {(version >= 5 ? ", path" : "")}
                                FROM
                                    measurements
                                WHERE
                                    file = '{SqlText(path)}' AND
                                    measurement_id = '{measurementID}'";
            try
            {
                DatabaseHandler.RunQueryReader(cn, sel, (reader) =>
                 {
                     try
                     {
                         if (reader.Read())
                         {
                             var file = ToolHandler.ConvertObjectInput<string>(reader.GetValue(0));
                             var id = ToolHandler.ConvertObjectInput<int>(reader.GetValue(1));
                             var serial = ToolHandler.ConvertObjectInput<string>(reader.GetValue(2));
                             var alias = ToolHandler.ConvertObjectInput<string>(reader.GetValue(3));
                             var startTime = ToolHandler.ConvertObjectInput<string>(reader.GetValue(4));
                             var endTime = ToolHandler.ConvertObjectInput<string>(reader.GetValue(5));
                             var technique = ToolHandler.ConvertObjectInput<string>(reader.GetValue(6));
                             var method = ToolHandler.ConvertObjectInput<string>(reader.GetValue(7));
                             var title = ToolHandler.ConvertObjectInput<string>(reader.GetValue(8));
                             var project = ToolHandler.ConvertObjectInput<string>(reader.GetValue(9));
                             var operatorName = ToolHandler.ConvertObjectInput<string>(reader.GetValue(10));
                             var size = ToolHandler.ConvertObjectInput<int>(reader.GetValue(11));
                             var mux = ToolHandler.ConvertObjectInput<int>(reader.GetValue(12));
                             var dbver = ToolHandler.ConvertObjectInput<int>(reader.GetValue(13));
                             var subchannel = ToolHandler.ConvertObjectInput<int>(reader.GetValue(14));
                             var path2 = version >= 5 ? ToolHandler.ConvertObjectInput<string>(reader.GetValue(15)) : "";
                             item = new MeasurementGridItem(startTime, endTime, alias, file, size, id, method, operatorName, project, serial, technique, title, active ? "active" : "", Settings.Default.MeasurementPath, path2);
                         }
                     }
                     catch (Exception ex)
                     {
                         DeviceStateService.logger.Error(ex, "< OnMeasurementAdded");
                     }

                 });
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "< OnMeasurementAdded");
            }
            // The index connection is closed whether the query succeeded or not, and before the
            // fallback opens the measurement file.
            DatabaseHandler.CloseDB(cn);
            if (item == null)
            {
                // Reads one measurement straight from its own database: times from the measurement
                // table, technique, method, title, project and operator from key/value rows in
                // method, the serial number from devicerecord and the alias from metadata. The
                // LEFT JOINs keep the measurement row when a key is missing.
                string sel2 = @"SELECT ifnull(a.start_time,''), ifnull(a.end_time,''), b.v, c.v, d.v, ifnull(e.v,''), ifnull(f.v,''), ifnull(g.v, ''), ifnull(h.value, '')
                                    FROM measurement a
                                    LEFT OUTER JOIN method b ON a.measurement_id = b.measurement_id AND b.k = 'Technique'
                                    LEFT OUTER JOIN method c ON a.measurement_id = c.measurement_id AND c.k = 'Method'
                                    LEFT OUTER JOIN method d ON a.measurement_id = d.measurement_id AND d.k = 'Title'
                                    LEFT OUTER JOIN method e ON a.measurement_id = e.measurement_id AND e.k = '_Project'
                                    LEFT OUTER JOIN method f ON a.measurement_id = f.measurement_id AND f.k = '_Operator'
                                    LEFT OUTER JOIN devicerecord g ON a.measurement_id = g.measurement_id AND g.k = 'SerialNumber'
                                    LEFT OUTER JOIN metadata h ON h.key = 'DeviceAlias'
                                    WHERE a.measurement_id = " + measurementID;
                DatabaseHandler.RunQueryReader(Settings.Default.MeasurementPath + path, sel2, (reader) =>
                {
                    if (reader.Read())
                    {
                        // Strips ".0000" from the stored time text before parsing.
                        var start_ok = DateTime.TryParse(reader.GetString(0).Replace(".0000", ""), out DateTime start);
                        var end_ok = DateTime.TryParse(reader.GetString(1).Replace(".0000", ""), out DateTime end);
                        // Despite the variable's name, column 7 is the devicerecord SerialNumber
                        // value. Its first two characters are removed before it is passed as the
                        // serial number, and an empty value stays empty.
                        string op = reader.GetString(7);
                        op = op.Length > 0 ? op.Remove(0, 2) : "";
                        item = new MeasurementGridItem(start_ok ? start : DateTime.MinValue, end_ok ? end : DateTime.MaxValue, reader.GetString(8), path,  0/*size*/, measurementID, reader.GetString(3), reader.GetString(6), reader.GetString(5), op, reader.GetString(2), reader.GetString(4), active ? "active" : "", Settings.Default.MeasurementPath, "");

                    }
                });
            }

            return item;
        }
        public MeasurementGridItem CreateRow(MeasurementAddedEventArgs e, bool active = false)
        {
            return this.CreateRow(e.FileName, e.Id, active);
        }
        /// <summary>
        /// Full rebuild. Completed rows from the index are loaded first, so that
        /// GetAvailableDevices (with initialGrab) finds rows already in the grid for running
        /// measurements and marks them active instead of adding copies. BuildingList keeps
        /// selection events quiet until the end, and then one UpdateSelectedDBSelection publishes
        /// the result.
        /// </summary>
        public void BuildMeasurementList()
        {
            this.BuildingList = true;

            this.GridItems.Clear();

            this.DataGridMeasurements.SuspendLayout();

            if (this.completedMeasurementsCheckBox.Checked)
            {
                this.GridItems.AddRange(this.GetMeasurementsFromIndexDB());
            }

            if (this.ActiveMeasurementCheckBox.Checked)
            {
                this.GridItems.AddRange(this.GetAvailableDevices(true, true));
            }

            this.ToggleColumnVisiblity();
            if (this.ActiveMeasurementCheckBox.Checked)
            {
                this.GridItems.DefaultView.Sort = "Status DESC, Start_Time DESC, Measurement_ID DESC";
            }

            this.DataGridMeasurements.ResumeLayout();
            this.DataGridMeasurements.Refresh();
            this.BuildingList = false;
            this.UpdateSelectedDBSelection();
        }
        /// <summary>
        /// Returns new rows for measuring devices whose measurement file is not in the grid yet,
        /// each with Device_State filled in. A device whose file is already shown has its newest
        /// row (highest Measurement_ID) marked active with its state, but only on an initial grab.
        /// Devices are processed in serial-number order. The method pauses the calling thread for
        /// 100 ms first, and any error is logged, returning what has been collected so far.
        /// </summary>
        List<MeasurementGridItem> GetAvailableDevices(bool measuringOnly, bool initialGrab = false)
        {
            List<MeasurementGridItem> toAddList = new List<MeasurementGridItem>();
            Thread.Sleep(100);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                var measuringDevices = ToolHandler.stateService.GetActiveDevices();
                ToolHandler.stateService.GetAvailableDevices();

                foreach (var device in measuringDevices.OrderBy(d=> d.DeviceInfo.SerialNumber))
                {
                    if (device.DeviceStatus.Measuring)
                    {
                        var row = this.DataGridMeasurements.Rows.Cast<DataGridViewRow>().Where(x => x.Cells["File"].Value.ToString() == device.MeasFile)?.OrderByDescending(i => i.Cells["Measurement_ID"].Value).FirstOrDefault();
                        if (row == null)
                        {
                            var tt = this.CreateRow(new MeasurementAddedEventArgs()
                            {
                                FileName = device.MeasFile,
                                Id = device.MeasId,
                                SerialNumber = device.DeviceInfo.SerialNumber
                            }, true);
                            // CreateRow returns null when active mode is off, updates are
                            // disabled, the ID is 0 or no row could be read; such devices are
                            // skipped.
                            if (tt == null) continue;
                            tt.Device_State = device.DeviceState.ToString();
                            toAddList.Add(tt);

                            continue;
                        }
                        else
                        {
                            if (initialGrab)
                            {
                                row.Cells["Status"].Value = "active";
                                row.Cells["Device_State"].Value = device.DeviceState.ToString();
                            }

                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Exception in GetAvailableDevices");
            }

            stopwatch.Stop();
            return toAddList;
        }

        /// <summary>
        /// Unlike UnselectRadioButtons, this leaves UpdatesEnabled on, so each checkbox that
        /// changes rebuilds the list through RadioButtonShowChanged.
        /// </summary>
        public void Uncheck()
        {
            this.completedMeasurementsCheckBox.Checked = false;
            this.ActiveMeasurementCheckBox.Checked = false;
        }
        #endregion


        /// <summary>
        /// Updates the newest row (highest Measurement_ID) for the event's file: Device_State gets
        /// the new state, and Status becomes "active" for any state other than Idle and empty for
        /// Idle. The grid is then repainted on the UI scheduler. Events that arrive during a
        /// rebuild are dropped, and so are events for files not in the grid.
        /// </summary>
        internal async void DoOnDeviceStateChanged(DeviceStateService.DeviceStateEventArgs e)
        {

            if (BuildingList) return;
            try
            {
                var found = DataGridMeasurements.Rows
                    .Cast<DataGridViewRow>()
                    .Where(x => x.Cells["File"].Value?.ToString() == e.MeasFile)?
                    .OrderByDescending(i => i.Cells["Measurement_ID"].Value)
                    .FirstOrDefault();
                if (found != null)
                {
                    found.Cells["Device_State"].Value = e.State.ToString();
                    if (e.State != DeviceStateService.DeviceStateEnum.Idle)
                    {
                        found.Cells["Status"].Value = "active";
                    }
                    else
                    {
                        found.Cells["Status"].Value = "";
                    }

                    await Task.Factory.StartNew(() => DataGridMeasurements.Refresh(), System.Threading.CancellationToken.None, TaskCreationOptions.None, ToolHandler._uiScheduler);

                }
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Failed to change device state in datagridview");
            }
        }
        /// <summary>
        /// Adds rows for a newly started measurement. An ID of 0 only clears BuildingList. New rows
        /// come first from GetAvailableDevices. If none matches the event's file and ID, it waits
        /// 500 ms and queries the index for that one measurement, giving each row its device state
        /// by serial number and marking it active. Because GetShowQuery keeps the UI filters, a
        /// measurement outside them adds nothing.
        /// </summary>
        internal void AddActiveOnly(MeasurementAddedEventArgs e)
        {
            if (e.Id == 0)
            {
                this.BuildingList = false;
                return;
            }
            int indexDBver;
            this.BuildingList = true;
            this.DataGridMeasurements.SuspendLayout();
            var toAddList = this.GetAvailableDevices(true);

            if (toAddList.Find(x => x.File == e.FileName && x.Measurement_ID == e.Id) == null)
            {
                Thread.Sleep(500);
                var db = DatabaseHandler.OpenDB(Settings.Default.MeasurementPath + "index.sqlite");

                if (db != null)
                {
                    indexDBver = this.GetIndexDatabaseVersion(db);

                    var sel = this.GetShowQuery(indexDBver, e.FileName, e.Id);

                    DatabaseHandler.RunQueryReader(db, sel, (reader) =>
                       {
                           while (reader.Read())
                           {
                               var item = this.HandleIndexEvent(indexDBver, reader);
                               toAddList.Add(item);
                               // pull the Devicestate for this serialnumber
                               try
                               {
                                   var device = ToolHandler.stateService.GetActiveDevices().Find(x => x.DeviceInfo.SerialNumber == item.Serial_Number);
                                   if (device != null)
                                   {
                                       item.Device_State = device.DeviceState.ToString();
                                   }
                               }
                               catch (Exception ex)
                               {
                                   DeviceStateService.logger.Error(ex, $"= AddActiveOnly failed to get devicestatus for file {item.File} id {item.Measurement_ID}");
                               }

                               item.Status = "active";
                           }
                       });
                    DatabaseHandler.CloseDB(db);
                }
            }

            if (toAddList.Count > 0)
            {
                foreach (var i in toAddList)
                {
                    // Rows without a start time get the current time, so under the start-time sort
                    // they are shown as newest.
                    if (i.Start_Time == DateTime.MinValue) i.Start_Time = DateTime.Now;
                    this.GridItems.Add(i);
                }
                this.DataGridMeasurements.ResumeLayout();

                if (this.ActiveMeasurementCheckBox.Checked)
                {
                    this.GridItems.DefaultView.Sort = "Status DESC, Start_Time DESC, Measurement_ID DESC";
                }

                this.DataGridMeasurements.Refresh();
                this.UpdateSelectedDBSelection();

            }
            this.BuildingList = false;
        }

        /// <summary>
        /// When a device stops, every row with its serial number is removed, unless completed
        /// measurements are shown; in that case the rows stay. The grid is then repainted on the UI
        /// scheduler.
        /// </summary>
        internal async void UpdateStopDevice(DeviceStatusEventArgs e)
        {

            try
            {
                var found = DataGridMeasurements.Rows
                    .Cast<DataGridViewRow>()
                    .Where(x => x.Cells["Serial_Number"].Value.ToString() == e.SerialNumber)?
                    .ToList();
                if (found != null)
                {
                    foreach (var f in found)
                    {
                        if (!this.completedMeasurementsCheckBox.Checked)
                        {
                            this.DataGridMeasurements.Rows.Remove(f);
                        }
                    }

                    await Task.Factory.StartNew(() => DataGridMeasurements.Refresh(), System.Threading.CancellationToken.None, TaskCreationOptions.None, ToolHandler._uiScheduler);
                }
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Failed to change device state in datagridview");
            }
        }


        /// <summary>
        /// Maps one row of a GetShowQuery result to a grid item with an empty status. Columns 0–11
        /// are read in query order. Column 12 (subchannel) is not read, and column 13 is read as
        /// the path only from index version 5, the version where the query adds it.
        /// </summary>
        MeasurementGridItem HandleIndexEvent(int indexVersion, SQLiteDataReader reader)
        {
            var file = ToolHandler.ConvertObjectInput<string>(reader.GetValue(0));
            var id = ToolHandler.ConvertObjectInput<int>(reader.GetValue(1));
            var serial = ToolHandler.ConvertObjectInput<string>(reader.GetValue(2));
            var alias = ToolHandler.ConvertObjectInput<string>(reader.GetValue(3));
            var startTime = ToolHandler.ConvertObjectInput<string>(reader.GetValue(4));
            var endTime = ToolHandler.ConvertObjectInput<string>(reader.GetValue(5));
            var technique = ToolHandler.ConvertObjectInput<string>(reader.GetValue(6));
            var method = ToolHandler.ConvertObjectInput<string>(reader.GetValue(7));
            var title = ToolHandler.ConvertObjectInput<string>(reader.GetValue(8));
            var project = ToolHandler.ConvertObjectInput<string>(reader.GetValue(9));
            var operatorName = ToolHandler.ConvertObjectInput<string>(reader.GetValue(10));
            var size = ToolHandler.ConvertObjectInput<int>(reader.GetValue(11));

            string path2 = indexVersion >= 5 ? ToolHandler.ConvertObjectInput<string>(reader.GetValue(13)) : "";

            return new MeasurementGridItem(startTime, endTime, alias, file, size, id, method, operatorName, project, serial, technique, title, "", Settings.Default.MeasurementPath, path2);
        }

        /// <summary>
        /// Loads every index row that matches the current filters. If index.sqlite or its
        /// measurements table is missing, it shows a message naming the configured path and returns
        /// an empty list; an unopenable database also gives an empty list, without a message.
        /// </summary>
        List<MeasurementGridItem> GetMeasurementsFromIndexDB()
        {
            List<MeasurementGridItem> items = new List<MeasurementGridItem>();

            if (!File.Exists(Settings.Default.MeasurementPath + "index.sqlite") ||
                !DatabaseHandler.CheckTable(Settings.Default.MeasurementPath + "index.sqlite", "measurements"))
            {
                MessageBox.Show("The target location [" + Settings.Default.MeasurementPath + "] does not contain an index database. You can change the target location in settings.");
                return items;
            }

            var db = DatabaseHandler.OpenDB(Settings.Default.MeasurementPath + "index.sqlite");
            if (db == null) return new List<MeasurementGridItem>();
            int indexDBver = this.GetIndexDatabaseVersion(db);

            string sel = this.GetShowQuery(indexDBver);

            DatabaseHandler.RunQueryReader(db, sel, (reader) =>
              {
                  while (reader.Read())
                  {
                      items.Add(HandleIndexEvent(indexDBver, reader));
                  }
              });
            DatabaseHandler.CloseDB(db);
            return items;
        }
        private int GetIndexDatabaseVersion(SQLiteConnection db)
        {
            int version = 5;
            try
            {
                using (var command = new SQLiteCommand("PRAGMA user_version;", db))
                {
                    version = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                version = 0;
                DeviceStateService.logger.Error(ex, "Exception retrieving database version db={0}:", db.FileName);
            }
            return version;
        }
        /// <summary>
        /// Changing the day count switches "From Last" on when it is off; that CheckedChanged then
        /// rebuilds the table through OnSelectionCheckChanged. When it is already on, the table is
        /// rebuilt here, so either way there is a single rebuild.
        /// </summary>
        private void TextBoxDays_ValueChanged(object sender, EventArgs e)
        {
            if (!this.chkFromLast.Checked)
            {
                this.chkFromLast.Checked = true;
            }
            else
            {
                this.UpdateTable();
            }
        }

        private void CheckBox_CheckChanged(object sender, EventArgs e)
        {
            this.UpdateTable();
        }

        /// <summary>
        /// Fills the device combo from the distinct serial numbers in the index. Its
        /// SelectedIndexChanged handler is detached while the data source is replaced, so binding
        /// does not switch the device filter on or rebuild the table. From index version 2 the
        /// display text adds the alias when it differs from the serial ignoring case: serial "A1"
        /// with alias "lab" shows "A1 lab", and serial "A1" with alias "a1" shows "A1". Older
        /// indexes show the bare serial, passed through ComboBoxDevices_Format.
        /// </summary>
        private void AddSelectDeviceOptions()
        {
            try
            {
                this.ComboBoxDevices.SelectedIndexChanged -= this.ComboBoxDevices_SelectedIndexChanged;

                var file = Settings.Default.MeasurementPath + "index.sqlite";
                var db = DatabaseHandler.OpenDB(file);
                int version = 0;
                using (var command = new SQLiteCommand("PRAGMA user_version;", db))
                {
                    version = Convert.ToInt32(command.ExecuteScalar());
                }

                var sql = "SELECT serialnumber FROM measurements GROUP BY serialnumber";
                if (version >= 2)
                {
                    sql = @"SELECT DISTINCT serialnumber,
                                CASE WHEN Upper(serialnumber) != Upper(device_alias) THEN
                                    serialnumber || "" "" ||  device_alias
                                ELSE
                                    serialnumber
                                END as dserialnumber
                             FROM
                                measurements a
                            GROUP BY
                                serialnumber";
                }
                var dt = new DataTable();
                DatabaseHandler.RunAdapterQuery(db, sql).Fill(dt);
                this.ComboBoxDevices.DataSource = dt.DefaultView;
                DatabaseHandler.CloseDB(db);

                if (version >= 2)
                {
                    this.ComboBoxDevices.DisplayMember = "dserialnumber";
                    this.ComboBoxDevices.ValueMember = "serialnumber";
                    this.ComboBoxDevices.Format -= this.ComboBoxDevices_Format;
                }
                else
                {
                    this.ComboBoxDevices.DisplayMember = "serialnumber";
                    this.ComboBoxDevices.ValueMember = "serialnumber";
                    this.ComboBoxDevices.Format += this.ComboBoxDevices_Format;
                }

                this.ComboBoxDevices.SelectedIndexChanged += this.ComboBoxDevices_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Exception in AddSelectDeviceOptions");
            }
        }

        /// <summary>
        /// Adds derived text to serials that start with "C" or "R", taken from characters at
        /// positions 4 and 5. "C12345" becomes "C12345 Ic-4-5", and "R12345" becomes "R12345
        /// Oc-0-5". Such serials need at least six characters, or the index throws; other serials
        /// are shown unchanged.
        /// </summary>
        public void ComboBoxDevices_Format(object sender, ListControlConvertEventArgs e)
        {
            var value = (string)((System.Data.DataRowView)e.ListItem).Row.ItemArray[0];
            if (value.StartsWith("C"))
            {
                var c2 = value.ToCharArray();
                value = $"{value} Ic-{c2[4]}-{c2[5]}";
            }
            else if (value.StartsWith("R"))
            {
                var c2 = value.ToCharArray();
                value = $"{value} Oc-0-{c2[5]}";
            }
            e.Value = value;
        }

        /// <summary>
        /// Same pattern as the day count: picking a device either switches the device filter on,
        /// which rebuilds through the checkbox event, or rebuilds directly when the filter is
        /// already on.
        /// </summary>
        private void ComboBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.chkDevice.Checked)
            {
                this.chkDevice.Checked = true;
            }
            else
            {
                this.UpdateTable();
            }
        }

        /// <summary>
        /// Fills the method combo with key/value pairs shown by their Value. The method handler is
        /// attached before SelectedIndex = 0 so the technique list is filled for the first method.
        /// The technique handler is attached only afterwards, so this first fill does not switch
        /// the technique filter on.
        /// </summary>
        private void AddSelectTechniqueOptions()
        {
            try
            {
                this.ComboBoxTechnique.SelectedIndexChanged -= this.ComboBoxTechniques_SelectedIndexChanged;
                this.ComboBoxMethod.SelectedIndexChanged -= this.ComboBoxMethods_SelectedIndexChanged;

                this.ComboBoxMethod.Items.Clear();
                this.ComboBoxMethod.DisplayMember = "Value";
                foreach (var methodName in MethodConfig.MethodNames)
                {
                    this.ComboBoxMethod.Items.Add(methodName);
                }

                this.ComboBoxMethod.SelectedIndexChanged += this.ComboBoxMethods_SelectedIndexChanged;

                this.ComboBoxMethod.SelectedIndex = 0;
                this.ComboBoxTechnique.SelectedIndexChanged += this.ComboBoxTechniques_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Exception in AddSelectProjectOptions");
            }
        }

        /// <summary>
        /// Ignored while ApplyState is restoring filters; otherwise it switches the technique
        /// filter on or rebuilds the table.
        /// </summary>
        private void ComboBoxTechniques_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!SelectionCheckChangedEnabled) return;
            if (!this.chkTechnique.Checked)
            {
                this.chkTechnique.Checked = true;
            }
            else
            {
                this.UpdateTable();
            }
        }

        /// <summary>
        /// Refills the technique combo with the techniques listed for the selected method and
        /// selects the first one. Once the technique handler is attached, that selection goes
        /// through it, so changing the method also refreshes the list. The method's technique list
        /// must not be empty, or setting index 0 throws.
        /// </summary>
        private void ComboBoxMethods_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ComboBoxTechnique.Items.Clear();
            foreach (var v in MethodConfig.MethodTechniques[((KeyValuePair<MethodsEnum, string>)this.ComboBoxMethod.SelectedItem).Key])
            {
                this.ComboBoxTechnique.Items.Add(MethodConfig.TechniqueNames[v]);
            }
            this.ComboBoxTechnique.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the project combo from the distinct project values in the index, with the change
        /// handler detached during binding for the same reason as the device list.
        /// </summary>
        private void AddSelectProjectOptions()
        {
            try
            {
                this.ComboBoxProject.SelectedIndexChanged -= this.ComboBoxProjects_SelectedIndexChanged;

                var sql = "SELECT project FROM measurements GROUP BY project";
                var file = Settings.Default.MeasurementPath + "index.sqlite";
                var dt = new DataTable();
                var db = DatabaseHandler.OpenDB(file);
                DatabaseHandler.RunAdapterQuery(db, sql).Fill(dt);
                DatabaseHandler.CloseDB(db);


                this.ComboBoxProject.DataSource = dt.DefaultView;
                this.ComboBoxProject.DisplayMember = "project";
                this.ComboBoxProject.ValueMember = "project";

                this.ComboBoxProject.SelectedIndexChanged += this.ComboBoxProjects_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                DeviceStateService.logger.Error(ex, "Exception in AddSelectProjectOptions");
            }
        }

        private void ComboBoxProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.chkProject.Checked)
            {
                this.chkProject.Checked = true;
            }
            else
            {
                this.UpdateTable();
            }
        }

        /// <summary>
        /// Rebuilds all three filter lists; the device and project lists read index.sqlite under
        /// the current measurement path.
        /// </summary>
        public void AddOptions()
        {
            this.AddSelectDeviceOptions();
            this.AddSelectProjectOptions();
            this.AddSelectTechniqueOptions();
        }

        private void UpdateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }




        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Both show checkboxes and the working-data checkbox start checked, and
        /// the day count runs from 1 to 3650 with a default of 1. The grid allows only full-row
        /// selection and programmatic edits, with no user-added or user-deleted rows. The four
        /// filter checkboxes share OnSelectionCheckChangedHandler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelMeasurements));
            this.GroupBoxShow = new System.Windows.Forms.GroupBox();
            this.completedMeasurementsCheckBox = new System.Windows.Forms.CheckBox();
            this.ActiveMeasurementCheckBox = new System.Windows.Forms.CheckBox();
            this.ButtonColumns = new System.Windows.Forms.Button();
            this.gbxFilter = new System.Windows.Forms.GroupBox();
            this.ComboBoxProject = new System.Windows.Forms.ComboBox();
            this.ComboBoxTechnique = new System.Windows.Forms.ComboBox();
            this.chkReducedData = new System.Windows.Forms.CheckBox();
            this.chkFromLast = new System.Windows.Forms.CheckBox();
            this.chkTechnique = new System.Windows.Forms.CheckBox();
            this.ComboBoxDevices = new System.Windows.Forms.ComboBox();
            this.ComboBoxMethod = new System.Windows.Forms.ComboBox();
            this.TextBoxDays = new System.Windows.Forms.NumericUpDown();
            this.chkProject = new System.Windows.Forms.CheckBox();
            this.chkDevice = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pnlMeasureGrid = new System.Windows.Forms.Panel();
            this.DataGridMeasurements = new CustomDataGridView();
            this.GroupBoxShow.SuspendLayout();
            this.gbxFilter.SuspendLayout();
            ((ISupportInitialize)(this.TextBoxDays)).BeginInit();
            this.pnlMeasureGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridMeasurements)).BeginInit();
            this.SuspendLayout();
            // 
            // GroupBoxShow
            // 
            this.GroupBoxShow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.GroupBoxShow.Controls.Add(this.completedMeasurementsCheckBox);
            this.GroupBoxShow.Controls.Add(this.ActiveMeasurementCheckBox);
            this.GroupBoxShow.Controls.Add(this.ButtonColumns);
            this.GroupBoxShow.Controls.Add(this.gbxFilter);
            this.GroupBoxShow.Dock = System.Windows.Forms.DockStyle.Top;
            this.GroupBoxShow.Location = new System.Drawing.Point(0, 0);
            this.GroupBoxShow.Name = "GroupBoxShow";
            this.GroupBoxShow.Padding = new System.Windows.Forms.Padding(1);
            this.GroupBoxShow.Size = new System.Drawing.Size(267, 243);
            this.GroupBoxShow.TabIndex = 1;
            this.GroupBoxShow.TabStop = false;
            this.GroupBoxShow.Text = "Show";
            // 
            // completedMeasurementsCheckBox
            // 
            this.completedMeasurementsCheckBox.AutoSize = true;
            this.completedMeasurementsCheckBox.Checked = true;
            this.completedMeasurementsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.completedMeasurementsCheckBox.Location = new System.Drawing.Point(13, 42);
            this.completedMeasurementsCheckBox.Name = "completedMeasurementsCheckBox";
            this.completedMeasurementsCheckBox.Size = new System.Drawing.Size(148, 17);
            this.completedMeasurementsCheckBox.TabIndex = 14;
            this.completedMeasurementsCheckBox.Text = "Completed Measurements";
            this.completedMeasurementsCheckBox.UseVisualStyleBackColor = true;
            // 
            // ActiveMeasurementCheckBox
            // 
            this.ActiveMeasurementCheckBox.AutoSize = true;
            this.ActiveMeasurementCheckBox.Checked = true;
            this.ActiveMeasurementCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ActiveMeasurementCheckBox.Location = new System.Drawing.Point(13, 18);
            this.ActiveMeasurementCheckBox.Name = "ActiveMeasurementCheckBox";
            this.ActiveMeasurementCheckBox.Size = new System.Drawing.Size(128, 17);
            this.ActiveMeasurementCheckBox.TabIndex = 13;
            this.ActiveMeasurementCheckBox.Text = "Active Measurements";
            this.ActiveMeasurementCheckBox.UseVisualStyleBackColor = true;
            // 
            // ButtonColumns
            // 
            this.ButtonColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonColumns.Location = new System.Drawing.Point(161, 201);
            this.ButtonColumns.Name = "ButtonColumns";
            this.ButtonColumns.Size = new System.Drawing.Size(94, 22);
            this.ButtonColumns.TabIndex = 11;
            this.ButtonColumns.Text = "Choose Columns";
            this.ButtonColumns.UseVisualStyleBackColor = true;
            this.ButtonColumns.Click += new System.EventHandler(this.ButtonColumns_Click);
            // 
            // gbxFilter
            // 
            this.gbxFilter.Controls.Add(this.ComboBoxProject);
            this.gbxFilter.Controls.Add(this.ComboBoxTechnique);
            this.gbxFilter.Controls.Add(this.chkReducedData);
            this.gbxFilter.Controls.Add(this.chkFromLast);
            this.gbxFilter.Controls.Add(this.chkTechnique);
            this.gbxFilter.Controls.Add(this.ComboBoxDevices);
            this.gbxFilter.Controls.Add(this.ComboBoxMethod);
            this.gbxFilter.Controls.Add(this.TextBoxDays);
            this.gbxFilter.Controls.Add(this.chkProject);
            this.gbxFilter.Controls.Add(this.chkDevice);
            this.gbxFilter.Controls.Add(this.label1);
            this.gbxFilter.Location = new System.Drawing.Point(4, 63);
            this.gbxFilter.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.gbxFilter.Name = "gbxFilter";
            this.gbxFilter.Size = new System.Drawing.Size(258, 138);
            this.gbxFilter.TabIndex = 10;
            this.gbxFilter.TabStop = false;
            // 
            // ComboBoxProject
            // 
            this.ComboBoxProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxProject.FormattingEnabled = true;
            this.ComboBoxProject.Location = new System.Drawing.Point(118, 62);
            this.ComboBoxProject.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.ComboBoxProject.Name = "ComboBoxProject";
            this.ComboBoxProject.Size = new System.Drawing.Size(132, 21);
            this.ComboBoxProject.TabIndex = 11;
            // 
            // ComboBoxTechnique
            // 
            this.ComboBoxTechnique.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxTechnique.FormattingEnabled = true;
            this.ComboBoxTechnique.Location = new System.Drawing.Point(118, 112);
            this.ComboBoxTechnique.Name = "ComboBoxTechnique";
            this.ComboBoxTechnique.Size = new System.Drawing.Size(132, 21);
            this.ComboBoxTechnique.TabIndex = 13;
            // 
            // chkReducedData
            // 
            this.chkReducedData.AutoSize = true;
            this.chkReducedData.Checked = true;
            this.chkReducedData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkReducedData.Location = new System.Drawing.Point(5, 114);
            this.chkReducedData.Name = "chkReducedData";
            this.chkReducedData.Size = new System.Drawing.Size(162, 17);
            this.chkReducedData.TabIndex = 16;
            this.chkReducedData.Text = "Use working data if available";
            this.chkReducedData.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.chkReducedData.UseVisualStyleBackColor = true;
            // 
            // chkFromLast
            // 
            this.chkFromLast.AutoSize = true;
            this.chkFromLast.Location = new System.Drawing.Point(5, 15);
            this.chkFromLast.Name = "chkFromLast";
            this.chkFromLast.Size = new System.Drawing.Size(72, 17);
            this.chkFromLast.TabIndex = 8;
            this.chkFromLast.Text = "From Last";
            this.chkFromLast.UseVisualStyleBackColor = true;
            this.chkFromLast.CheckedChanged += new System.EventHandler(this.OnSelectionCheckChangedHandler);
            // 
            // chkTechnique
            // 
            this.chkTechnique.AutoSize = true;
            this.chkTechnique.Location = new System.Drawing.Point(5, 89);
            this.chkTechnique.Name = "chkTechnique";
            this.chkTechnique.Size = new System.Drawing.Size(103, 17);
            this.chkTechnique.TabIndex = 12;
            this.chkTechnique.Text = "From Technique";
            this.chkTechnique.UseVisualStyleBackColor = true;
            this.chkTechnique.CheckedChanged += new System.EventHandler(this.OnSelectionCheckChangedHandler);
            // 
            // ComboBoxDevices
            // 
            this.ComboBoxDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxDevices.FormattingEnabled = true;
            this.ComboBoxDevices.Location = new System.Drawing.Point(118, 37);
            this.ComboBoxDevices.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.ComboBoxDevices.Name = "ComboBoxDevices";
            this.ComboBoxDevices.Size = new System.Drawing.Size(132, 21);
            this.ComboBoxDevices.TabIndex = 5;
            // 
            // ComboBoxMethod
            // 
            this.ComboBoxMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxMethod.FormattingEnabled = true;
            this.ComboBoxMethod.Location = new System.Drawing.Point(118, 87);
            this.ComboBoxMethod.Name = "ComboBoxMethod";
            this.ComboBoxMethod.Size = new System.Drawing.Size(132, 21);
            this.ComboBoxMethod.TabIndex = 14;
            // 
            // TextBoxDays
            // 
            this.TextBoxDays.AutoSize = true;
            this.TextBoxDays.Location = new System.Drawing.Point(118, 12);
            this.TextBoxDays.Margin = new System.Windows.Forms.Padding(0);
            this.TextBoxDays.Maximum = new decimal(new int[] {
            3650,
            0,
            0,
            0});
            this.TextBoxDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.TextBoxDays.Name = "TextBoxDays";
            this.TextBoxDays.Size = new System.Drawing.Size(100, 20);
            this.TextBoxDays.TabIndex = 1;
            this.TextBoxDays.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chkProject
            // 
            this.chkProject.AutoSize = true;
            this.chkProject.Location = new System.Drawing.Point(5, 64);
            this.chkProject.Name = "chkProject";
            this.chkProject.Size = new System.Drawing.Size(85, 17);
            this.chkProject.TabIndex = 9;
            this.chkProject.Text = "From Project";
            this.chkProject.UseVisualStyleBackColor = true;
            this.chkProject.CheckedChanged += new System.EventHandler(this.OnSelectionCheckChangedHandler);
            // 
            // chkDevice
            // 
            this.chkDevice.AutoSize = true;
            this.chkDevice.Location = new System.Drawing.Point(5, 40);
            this.chkDevice.Name = "chkDevice";
            this.chkDevice.Size = new System.Drawing.Size(86, 17);
            this.chkDevice.TabIndex = 10;
            this.chkDevice.Text = "From Device";
            this.chkDevice.UseVisualStyleBackColor = true;
            this.chkDevice.CheckedChanged += new System.EventHandler(this.OnSelectionCheckChangedHandler);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(221, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "days";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // pnlMeasureGrid
            // 
            this.pnlMeasureGrid.Controls.Add(this.DataGridMeasurements);
            this.pnlMeasureGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMeasureGrid.Location = new System.Drawing.Point(0, 243);
            this.pnlMeasureGrid.Name = "pnlMeasureGrid";
            this.pnlMeasureGrid.Size = new System.Drawing.Size(267, 513);
            this.pnlMeasureGrid.TabIndex = 2;
            // 
            // DataGridMeasurements
            // 
            this.DataGridMeasurements.AllowUserToAddRows = false;
            this.DataGridMeasurements.AllowUserToDeleteRows = false;
            this.DataGridMeasurements.AllowUserToOrderColumns = true;
            this.DataGridMeasurements.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DataGridMeasurements.BackgroundColor = System.Drawing.Color.White;
            this.DataGridMeasurements.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridMeasurements.ContextMenuStrip = this.contextMenuStrip1;
            this.DataGridMeasurements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridMeasurements.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.DataGridMeasurements.Location = new System.Drawing.Point(0, 0);
            this.DataGridMeasurements.Name = "DataGridMeasurements";
            this.DataGridMeasurements.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridMeasurements.ShowEditingIcon = false;
            this.DataGridMeasurements.Size = new System.Drawing.Size(267, 513);
            this.DataGridMeasurements.TabIndex = 1;
            // 
            // PanelMeasurements
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(267, 756);
            this.Controls.Add(this.pnlMeasureGrid);
            this.Controls.Add(this.GroupBoxShow);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)(((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PanelMeasurements";
            this.Text = "Measurements";
            this.GroupBoxShow.ResumeLayout(false);
            this.GroupBoxShow.PerformLayout();
            this.gbxFilter.ResumeLayout(false);
            this.gbxFilter.PerformLayout();
            ((ISupportInitialize)(this.TextBoxDays)).EndInit();
            this.pnlMeasureGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridMeasurements)).EndInit();
            this.ResumeLayout(false);

        }
        #region classes
        /// <summary>
        /// Double-buffered grid that caps full-row selection: a row is marked selected only while
        /// fewer than 128 rows are selected, and deselection always goes through. With 128 rows
        /// selected, selecting another one leaves it unselected.
        /// </summary>
        public class CustomDataGridView : DataGridView
        {
            public CustomDataGridView()
            {
                this.DoubleBuffered = true;
            }

            protected override void SetSelectedRowCore(int rowIndex, bool selected)
            {
                base.SetSelectedRowCore(rowIndex, selected && this.SelectedRows.Count < 128);
            }
        }
        #endregion
    }
}
