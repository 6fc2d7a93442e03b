/*
 * Relays events to the panels. DataGridMeasurementsChanged raises OnDatagridMeasurementsChanged
 * for the panels subscribed to it, and SelectedDatabasesChanged refreshes the Info panel.
 * RegisterDeviceEventListeners ties the device-state service's events to one Measurements panel,
 * and each handler is queued on ToolHandler._uiScheduler rather than run on the service's thread.
 */
using RalvaBex.Configs;
using RalvaBex.DeviceState;
using RalvaBex.Panels;
using RalvaBex.ToolHandling;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaBex.Handlers
{
    /// <summary>
    /// Passes the measurement table's selection and the device-state service's events on to the
    /// panels; device events arrive on the service's threads and are handed to the UI thread.
    /// </summary>
    public class EventHandler
    {
        private readonly ProcessHandler ProcessHandler;

        public event Action OnDatagridMeasurementsChanged;

        public EventHandler(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
        }

        public void DataGridMeasurementsChanged()
        {
            OnDatagridMeasurementsChanged?.Invoke();
        }

        public void SelectedDatabasesChanged()
        {
            // The null-conditional call skips the refresh when GetDockPanel returns null.
            PanelManager.GetDockPanel<PanelInfo>(DockPanelEnum.Info)?.UpdateInfoBox();
        }

        public void RegisterDeviceEventListeners(PanelMeasurements panel)
        {
            var service = ToolHandler.stateService;
            if (service == null)
                return;
            // Each call adds another set of handlers, so registering the same panel twice makes
            // every event reach it twice.
            service.OnDeviceStateChanged += e => OnUIThread(() => panel.DoOnDeviceStateChanged(e));
            service.OnMeasurementAdded += e => OnUIThread(() => panel.AddActiveOnly(e));
            service.OnDeviceStatusChanged += e => OnUIThread(() => panel.UpdateStopDevice(e));
        }

        public void OnMonitorDeviceCellDoubleClicked(DeviceStateMonitor.DeviceCellDoubleClickedArgs e)
        {
            var panel = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements);
            panel.Show();
            panel.SelectDevice(e.SerialNumber);
        }

        private static void OnUIThread(Action action)
        {
            // StartNew only queues the action and returns at once, so the service's thread never
            // waits for the panel.
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, ToolHandler._uiScheduler);
        }
    }
}
