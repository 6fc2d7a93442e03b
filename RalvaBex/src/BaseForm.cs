/*
 * Builds the main window around one docking surface. The constructor wires ToolHandler's UI
 * scheduler and device state service, creates six dock panels through PanelManager and lays them
 * out, then restores the saved window geometry. The menu reopens dock panels and the stand-alone
 * windows PanelManager registers, and those windows are hidden instead of closed. On closing, the
 * workspace and geometry are saved and the state service is stopped. The form must be constructed
 * on the UI thread, because the scheduler it stores comes from the current synchronization
 * context.
 */
using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.DeviceState;
using RalvaBex.Handlers;
using RalvaBex.Panels;
using RalvaBex.Properties;
using RalvaBex.ToolHandling;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// The main window: hosts the dock panels, opens every panel and window from its menu, and
    /// saves the workspace and window geometry on closing.
    /// </summary>
    public class BaseForm : Form
    {
        public DockPanel DockPanel { get; } = new DockPanel { Dock = DockStyle.Fill, Theme = new PlainTheme(), DocumentStyle = DocumentStyle.DockingWindow };

        internal readonly ProcessHandler ProcessHandler;
        /// <summary>
        /// Holds every stand-alone window this form has shown; a window stays in the set after it
        /// is hidden.
        /// </summary>
        private readonly HashSet<Form> HiddenOnClose = new HashSet<Form>();

        public BaseForm(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            // A scheduler built from the UI thread's synchronization context runs its tasks on
            // that thread. It is stored in a static field of ToolHandler.
            ToolHandler._uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Created after visual styles are set: the service starts a timer.
            ToolHandler.stateService = new DeviceStateService();
            // The service is started only when IsDSMRunning is true. The same check at the end of
            // the layout hides the legend.
            if (ToolHandler.IsDSMRunning())
            {
                ToolHandler.stateService.StartService();
            }

            Size = new Size(1280, 800);
            Controls.Add(DockPanel);
            // The menu strip is added after the DockPanel, so it lies lower in the z-order and is
            // docked to the top first, leaving the rest of the form to the filled DockPanel. The
            // assignment also makes it the form's MainMenuStrip.
            Controls.Add(MainMenuStrip = CreateMenu());

            // The measurement panel is created before the fit panel: both follow the table's
            // selection, and the fit panel reads what the measurement panel refreshes.
            var measurements = PanelManager.CreateDockPanel(DockPanelEnum.Measurements);
            var fit = PanelManager.CreateDockPanel(DockPanelEnum.Fit);
            var main = PanelManager.CreateDockPanel(DockPanelEnum.Main);
            var info = PanelManager.CreateDockPanel(DockPanelEnum.Info);
            var sigView = PanelManager.CreateDockPanel(DockPanelEnum.SigView);
            var legend = PanelManager.CreateDockPanel(DockPanelEnum.Legend);

            // The theme has no tabs, so each panel gets a pane of its own.
            measurements.Show(DockPanel, DockState.DockLeft);
            // Info shares the left side with the measurement panel and takes the bottom fifth of
            // its pane. The legend likewise takes the bottom 30% of the fit pane.
            info.Show(measurements.Pane, DockAlignment.Bottom, 0.2);
            fit.Show(DockPanel, DockState.DockRight);
            legend.Show(fit.Pane, DockAlignment.Bottom, 0.3);
            main.Show(DockPanel, DockState.Document);
            sigView.Show(DockPanel, DockState.DockBottom);
            if (!ToolHandler.IsDSMRunning())
            {
                legend.Hide();
            }

            // A zero width or height means no geometry has been saved yet. The form then keeps
            // 1280x800 and the default start position.
            if (Settings.Default.WindowSize.Width > 0 && Settings.Default.WindowSize.Height > 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = Settings.Default.WindowLocation;
                Size = Settings.Default.WindowSize;
            }
            if (Settings.Default.WindowFullScreen)
            {
                WindowState = FormWindowState.Maximized;
            }
            FormClosing += BaseForm_FormClosing;
        }

        public void SetFormTitle()
        {
            Text = $"RalvaBex {Application.ProductVersion} - {Settings.Default.MeasurementPath}";
        }

        private MenuStrip CreateMenu()
        {
            var menu = new MenuStrip();
            var panels = new ToolStripMenuItem("Panels");
            foreach (DockPanelEnum panel in Enum.GetValues(typeof(DockPanelEnum)))
            {
                // Each foreach iteration has its own panel variable, so each menu item's lambda
                // opens its own panel rather than the last enum value.
                panels.DropDownItems.Add(panel.ToString(), null, (s, e) => ShowDockPanel(panel));
            }
            var windows = new ToolStripMenuItem("Windows");
            foreach (StandAlonePanelEnum panel in Enum.GetValues(typeof(StandAlonePanelEnum)))
            {
                // Settings opens through the process handler, the record and channel views
                // through the prototypes below, and Base is this window. ColumnSelection does
                // what the measurement table's Choose Columns does.
                if (panel == StandAlonePanelEnum.Settings || panel == StandAlonePanelEnum.CurrentRecordView
                    || panel == StandAlonePanelEnum.ChannelDataView || panel == StandAlonePanelEnum.Base)
                    continue;
                // Needs the Measurements panel, which the constructor created through
                // PanelManager.
                if (panel == StandAlonePanelEnum.ColumnSelection)
                    windows.DropDownItems.Add(panel.ToString(), null, (s, e) => PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).ButtonColumns_Click(s, e));
                else
                    windows.DropDownItems.Add(panel.ToString(), null, (s, e) => ShowStandAlonePanel(PanelManager.RegisterStandAlonePanel(panel)));
            }
            // One menu item opens both data views; ViewPrototypes runs after they are shown.
            windows.DropDownItems.Add("Record and channel data views", null, (s, e) =>
            {
                ShowStandAlonePanel(PanelManager.RegisterStandAlonePanel(StandAlonePanelEnum.CurrentRecordView));
                ShowStandAlonePanel(PanelManager.RegisterStandAlonePanel(StandAlonePanelEnum.ChannelDataView));
                ProcessHandler.QueryProcessHandler.ViewPrototypes();
            });
            windows.DropDownItems.Add("Settings", null, (s, e) => ProcessHandler.SettingsMenu());
            menu.Items.AddRange(new ToolStripItem[] { panels, windows });
            return menu;
        }

        private void ShowDockPanel(DockPanelEnum panelName)
        {
            var panel = PanelManager.CreateDockPanel(panelName);
            // A panel without a pane is docked beside the document, to the right of Main's pane
            // and taking 35% of it. A panel that already has a pane is shown there again.
            if (panel.Pane == null)
            {
                var main = PanelManager.GetDockPanel(DockPanelEnum.Main);
                panel.Show(main.Pane, DockAlignment.Right, 0.35);
            }
            else
            {
                panel.Show();
            }
            panel.Activate();
        }

        /// <summary>
        /// Shows a registered window; closing it hides it, so PanelManager's instance stays usable.
        /// </summary>
        private void ShowStandAlonePanel(Form form)
        {
            // HashSet.Add returns false for a form it already holds, so the handler is attached
            // only on the first show.
            if (HiddenOnClose.Add(form))
            {
                form.FormClosing += (s, e) =>
                {
                    // Only a user close is turned into a hide. Closes for other reasons, such as
                    // the application exiting or Windows shutting down, go ahead normally.
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        form.Hide();
                    }
                };
            }
            form.Show();
            form.BringToFront();
        }

        private void BaseForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DataHandler.SaveWorkSpace(StringConfig.StringLookup[StringEnum.WorkspaceFile]);
            Settings.Default.WindowFullScreen = WindowState == FormWindowState.Maximized;
            // Geometry is stored only in the normal state, so closing while maximized or minimized
            // keeps the last normal bounds. For example, closing maximized saves WindowFullScreen
            // as true and leaves the earlier location and size.
            if (WindowState == FormWindowState.Normal)
            {
                Settings.Default.WindowLocation = Location;
                Settings.Default.WindowSize = Size;
            }
            Settings.Default.Save();
            ToolHandler.stateService.StopService();
        }
    }
}
