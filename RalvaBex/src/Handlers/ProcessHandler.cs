/*
 * Acts as the application's root. Its constructor creates the shared handlers, builds the main
 * form, loads startup state and then blocks in Application.Run until the form closes. Other
 * objects reach each other through the readonly handler fields, and PanelManager receives this
 * instance before the main form is registered. StartUp upgrades settings, finds the measurement
 * path, creates the config database, sets up the live-measurement timer and loads the workspace
 * into the measurements panel. The remaining members work out a method's channel count, manage the
 * settings dialog, add table columns and keep the live timer running.
 */
using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.DropDownHandler;
using RalvaBex.Methods;
using RalvaBex.Panels;
using RalvaBex.Panels.StandAlonePanels;
using RalvaBex.Properties;
using RalvaBex.QueryHandling.DatabaseWorkers;
using CyvaLix;
using NLog;
using Microsoft.Win32;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;
using static RalvaBex.Configs.StringConfig;
using static RalvaBex.Methods.MethodStrings;

namespace RalvaBex.Handlers
{
    public class ProcessHandler
    {
        /// <summary>
        /// Registered through PanelManager in the constructor and passed to Application.Run.
        /// </summary>
        internal readonly BaseForm BaseForm;
        internal readonly EventHandler EventHandler;
        internal readonly QueryProcessHandling QueryProcessHandler;
        internal readonly OptimisationHandler OptimisationHandler;
        internal readonly MQPHandler MQPHandler;
        internal readonly PlotWindowHandler PlotWindowHandler;
        internal readonly TableCombinator TableCombinator;

        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created in StartUp with a 500 ms interval. It runs only while CheckLiveMeasurements was
        /// true the last time Enabled was assigned.
        /// </summary>
        public System.Windows.Forms.Timer LiveMeasurementsTimer;
        public System.Windows.Forms.Timer GetActivePointPolyViewTimer; // timer for fit polynomial func.
        /// <summary>
        /// Read at startup and on every tick to decide whether the timer stays enabled.
        /// </summary>
        public bool CheckLiveMeasurements = false;

        private Task AutoOptimizerTask;
        private bool AutoOptimize = false;


        // info about redrawing
        public bool Redraw = false;

        // UI references
        private SettingsForm form;

        // =============================================================================== Setup =============================================================================== //
        #region Startup

        public ProcessHandler(string[] args)
        {
            logger.Info("Starting RalvaBex version {0}", Application.ProductVersion);
            // The program's own assembly version, which Application.ProductVersion shows when
            // RalvaBex.exe is the entry assembly (no informational or file version is set).
            ToolHandling.ToolHandler.ProductVersion = typeof(ProcessHandler).Assembly.GetName().Version;

            // These three settings are forced off on every start, replacing any saved value.
            Settings.Default.UseMaxSize = false;
            Settings.Default.DontUseReducedSet = false;
            Settings.Default.DarkMode = false;

            EventHandler = new EventHandler(this);
            QueryProcessHandler = new QueryProcessHandling();

            PanelManager.SetProcessHandler(this);

            OptimisationHandler = new OptimisationHandler();
            TableCombinator = new TableCombinator();
            MQPHandler = new MQPHandler(this);
            PlotWindowHandler = new PlotWindowHandler(this);

            // Both calls must come before the first window is created, which happens when BaseForm
            // is registered next.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            BaseForm = PanelManager.RegisterStandAlonePanel<BaseForm>(StandAlonePanelEnum.Base);
            StartUp();
            // Command-line arguments are opened as measurements; without any, the measurements
            // table is filled instead.
            if (args.Length > 0)
            {
                PanelManager.GetDockPanel<PanelMain>(DockPanelEnum.Main).OpenMeasurement(args);
            }
            else
            {
                PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).UpdateTable(true);
            }
            logger.Info("Started RalvaBex version {0}", Application.ProductVersion);
            // Blocks until the main form closes, so the constructor returns only at application
            // exit.
            Application.Run(BaseForm);
        }

        /// <summary>
        /// reads the standard settings and sets up the application, including the main dock-panels
        /// </summary>
        private void StartUp()
        {
            // Settings are upgraded first, so the measurement path read next comes from the
            // migrated values.
            UpgradeSettings();

            GetMeasurementPath();

            Database.CreateConfigDB(Settings.Default.MeasurementPath);

            // enable a timer to check if ivium software is busy. If so read the remeasured info.
            LiveMeasurementsTimer = new System.Windows.Forms.Timer
            {
                Enabled = false,
                Interval = 500
            };
            LiveMeasurementsTimer.Tick += LiveMeasurementsTimer_Tick;
            // The timer is created disabled and then follows CheckLiveMeasurements, which is false
            // unless changed before this point.
            LiveMeasurementsTimer.Enabled = CheckLiveMeasurements;
            
            // -- ff backup of de fit settings
            PanelManager.GetDockPanel<PanelFit>(DockPanelEnum.Fit).GetFitParameters();
            
            // info in title bar
            PanelManager.GetStandAlonePanel<BaseForm>(StandAlonePanelEnum.Base).SetFormTitle();
            
            // info in table
            PanelMeasurements measurementsPanel = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements);
            measurementsPanel.AddOptions();

            // fill in the table
            measurementsPanel.UpdatesEnabled = false;
                // Table updates are switched off while the workspace loads. The default option is
                // selected only when loading fails.
                if (!DataHandler.LoadWorkSpace(StringConfig.StringLookup[StringEnum.WorkspaceFile]))
                {
                    measurementsPanel.SelectDefaultOption();
                }
            measurementsPanel.UpdatesEnabled = true;
        }

        /// <summary>
        /// Shows a modal dialog the first time and refreshes the table unless it was cancelled.
        /// Later calls show the same form instance non-modally.
        /// </summary>
        public void SettingsMenu()
        {
            if (form == null)
            {
                form = new SettingsForm
                {
                    ProcessHandler = this
                };
                if (form.ShowDialog() != DialogResult.Cancel)
                {
                    PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).UpdateTable();
                }
            }
            else
            {
                form.Show();
            }
        }

        /// <summary>
        /// Re-runs the path-dependent parts of StartUp after the measurement path changes: config
        /// database, fit parameters, table options and data. The browse panel's list is refreshed
        /// only if that panel exists.
        /// </summary>
        internal void UpdatedSettingMeasurementPath()
        {
            Database.CreateConfigDB(Settings.Default.MeasurementPath);

            PanelFit panelFit = PanelManager.GetDockPanel<PanelFit>(DockPanelEnum.Fit);
            panelFit.ClearAll();
            panelFit.GetFitParameters();

            PanelMeasurements measurementsPanel = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements);
            measurementsPanel.AddOptions();
            measurementsPanel.UpdateTable(true);
            PanelManager.GetStandAlonePanel<BrowsePanel>(StandAlonePanelEnum.Browse)?.List();
        }

        private void UpgradeSettings()
        {
            if (Settings.Default.UpgradeRequired)
            {
                // Upgrade migrates user settings stored by an earlier assembly version. The flag
                // is then cleared and saved so this happens once.
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
        }

        #endregion
        #region MethodEvaluation

        /// <summary>
        /// Evaluates the method, will return the number of measurement channels
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="MeasurementId"></param>
        /// <returns>int > 0 for channelcount</returns>
        public int GetChannelCount(string filename, int MeasurementId)
        {
            // Starts at 1, or 4 if WE4 is set, or the NChannels sub-parameter if WE32_allchannels
            // is set; peripheral channels are then added. For example, WE4 true plus "8 channels"
            // gives 12. WE4 is checked first, so WE32_allchannels is ignored whenever WE4 is
            // present, even if WE4 is false.
            int channelcount = 1;
            int iviumhandle = DatabaseHandler.Open(filename);
            // The parameter count is read first to size the array that GetMethodParameters fills.
            Database.GetMethodParameterCount(iviumhandle, MeasurementId, out int nrOfParameters);
            Database.MethodParameter[] mp = new Database.MethodParameter[nrOfParameters];
            Database.GetMethodParameters(iviumhandle, MeasurementId, mp);
            DefaultMethod method = new DefaultMethod();
            method.Import(mp, nrOfParameters);

            if (method.MethodParameters.ContainsParam(WE4))
            {
                if (method.MethodParameters.ParamByName( WE4).BoolValue)
                {
                    channelcount = 4;
                }
            }
            else if (method.MethodParameters.ContainsParam( WE32_allchannels))
            {
                MethodParameter allchannels = method.MethodParameters.ParamByName( WE32_allchannels);
                if (allchannels.BoolValue)
                {
                    channelcount = allchannels.SubParameters.ParamByName( NChannels).IntValue;
                }
            }
            // adding in peripheral parameters if exist
            if (method.MethodParameters.ContainsParam( EISperipheral))
            {
                // Lowercased so the match ignores case; any other value adds no channels.
                switch (method.MethodParameters.ParamByName( EISperipheral).StringValue.ToLower())
                {
                    case "2 channels":
                        channelcount += 2;
                        break;
                    case "4 channels":
                        channelcount += 4;
                        break;
                    case "8 channels":
                        channelcount += 8;
                        break;
                }
            }
            return channelcount;
        }
        #endregion
        #region InterfaceItemActions
        /// <summary>
        /// Runs only when no path is stored. It reads InstallLocation from the registry and appends
        /// the configured suffix. Any exception is logged and the path stays empty.
        /// </summary>
        private void GetMeasurementPath()
        {
            if (Settings.Default.MeasurementPath.Length == 0)
            {
                try
                {
                    // Selecting the 64-bit view on 64-bit Windows reads the native key even from a
                    // 32-bit process instead of the redirected one.
                    RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                    {
                        using (var key = hklm.OpenSubKey(StringConfig.StringLookup[StringEnum.SubKey]))
                        {
                            if (key != null)
                            {
                                object val = key.GetValue("InstallLocation");
                                if (val != null)
                                {
                                    Settings.Default.MeasurementPath = val as string + StringConfig.StringLookup[StringEnum.MeasurementPath];
                                    Settings.Default.Save();
                                }
                            }
                            else
                            {
                                logger.Error("Did not find an IviumSoft 4 installation");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e,"Exception in GetMeasurementPath");
                }
            }
        }
        #endregion
        #region Control Regions

        public void StartAutoOptimizer()
        {
            // Only one task is created while AutoOptimizerTask is set.
            if (AutoOptimizerTask == null)
            {
                AutoOptimize = true;
                AutoOptimizerTask = Task.Factory.StartNew(() =>
                {
                }
                , TaskCreationOptions.LongRunning);
            }
        }

        public void StopAutoOptimizer()
        {
            // Waits until the task is no longer in the Running state before clearing the field, so
            // a later StartAutoOptimizer can create a new one.
            if (AutoOptimizerTask != null)
            {
                AutoOptimize = false;
                do
                {
                }
                while (AutoOptimizerTask.Status == TaskStatus.Running);
                AutoOptimizerTask = null;
            }
        }
        #endregion
        #region Data Setup

        /// <summary>
        /// Adds each column from MeasurementColumnDictionary in enum order, skipping names already
        /// present. It then moves "#" to position 0 and "serialnumber" to position 1. Both columns
        /// must exist after the loop, or the indexers return null.
        /// </summary>
        public void AddColumns(ref DataTable datatable)
        {
            foreach (MeasurementColumnEnum columnEnum in Enum.GetValues(typeof(MeasurementColumnEnum)))
            {
                (string, Type) columnValue = MeasurementColumnConfig.MeasurementColumnDictionary[columnEnum];
                AddColumn(ref datatable, columnValue.Item1, columnValue.Item2);
            }

            datatable.Columns["#"].AllowDBNull = true;

            datatable.Columns["#"].SetOrdinal(0);
            datatable.Columns["serialnumber"].SetOrdinal(1);
        }

        /// <summary>
        /// Existing columns are left untouched, so calling AddColumns twice adds nothing new.
        /// </summary>
        private void AddColumn(ref DataTable datatable, string columnName, Type t)
        {
            if (!datatable.Columns.Contains(columnName))
            {
                datatable.Columns.Add(columnName, t);
            }
        }

        #endregion
        #region LiveUpdates


        /// <summary>
        /// controls the update of the table with measurements, if measurements are busy update measurements else update more slow.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LiveMeasurementsTimer_Tick(object sender, EventArgs e)
        {
            // Switching Enabled off and back on restarts the interval. If CheckLiveMeasurements is
            // now false, the timer stays off.
            LiveMeasurementsTimer.Enabled = false;
            LiveMeasurementsTimer.Enabled = CheckLiveMeasurements;
        }

        public void UpdateLiveMeasurements()
        {
            // Passes null and a fixed set of flags to MQPHandler.HandleChange.
            this.MQPHandler.HandleChange(null, true, false, false, false, true);
        }
        #endregion
    }
}
