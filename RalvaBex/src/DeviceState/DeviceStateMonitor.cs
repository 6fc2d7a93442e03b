/*
 * Shows each device known to the state service as a grid cell coloured by the device's current
 * state. The constructor copies the service's available devices into DeviceList, draws them and
 * subscribes to the service's add, remove, status and state events. Those handlers reach the grid
 * through DataGrid.Invoke. An added or removed device causes a full redraw, while a state change
 * recolours only that device's cell. Double-clicking a device cell raises
 * OnDeviceCellDoubleClicked with the device's serial number.
 */
using RalvaBex.Handlers;
using RalvaBex.ToolHandling;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalvaBex.DeviceState
{
    public partial class DeviceStateMonitor : Form
    {
        #region Embedded Classes

        public class DeviceCellDoubleClickedArgs : EventArgs
        {
            public string SerialNumber;
        }

        /// <summary>
        /// DoubleBuffered is protected on DataGridView, so a subclass is needed to turn it on and
        /// reduce flicker when the grid is rebuilt.
        /// </summary>
        public class CustomDataGridView : DataGridView
        {
            public CustomDataGridView()
                : base()
            {
                base.DoubleBuffered = true;
            }
        }

        /// <summary>
        /// Row and Col record where DisplayDevices placed the device, so FormatColors and the
        /// double-click handler can find its cell again.
        /// </summary>
        private class DeviceStateMonitorInfo
        {
            public ThriftDataServerManager.DeviceInfo DeviceInfo;
            public DeviceStateService.DeviceStateEnum deviceState;
            public int Row, Col;
            public ThriftDataServerManager.DeviceStatus DeviceStatus;
        }

        #endregion Embedded Classes

        #region Events

        public delegate void DeviceCellDoubleClicked(DeviceCellDoubleClickedArgs e);

        public event DeviceCellDoubleClicked OnDeviceCellDoubleClicked;

        #endregion Events

        #region Delegates

        private delegate void DisplayDevicesDelegate();

        private delegate void FormatColorsDelegate(DeviceStateMonitorInfo item);

        #endregion Delegates

        #region Fields

        /// <summary>
        /// One entry per displayed device, and the list order sets the grid layout; entries are
        /// added and removed by the constructor and the add and remove handlers.
        /// </summary>
        private readonly List<DeviceStateMonitorInfo> DeviceList;
        private readonly FormatColorsDelegate formatColorsDelegate;
        private readonly DisplayDevicesDelegate displayDevicesDelegate;
        private readonly ProcessHandler ProcessHandler;

        #endregion Fields

        #region Constructors

        public DeviceStateMonitor(ProcessHandler processHandler)
        {
            InitializeComponent();
            displayDevicesDelegate = DisplayDevices;
            formatColorsDelegate = FormatColors;
            DeviceList = new List<DeviceStateMonitorInfo>();
            ProcessHandler = processHandler;

            var devices = ToolHandler.stateService.GetAvailableDevices();

            foreach (var device in devices)
            {
                var status = device.DeviceStatus;
                var x = new DeviceStateMonitorInfo { DeviceInfo = device.DeviceInfo, DeviceStatus = status, deviceState = device.DeviceState };
                DeviceList.Add(x);
            }

            DisplayDevices();
            RegisterListeners();

            // The event carries SerialNumber, while the cells show DisplaySerialNumber.
            OnDeviceCellDoubleClicked += ProcessHandler.EventHandler.OnMonitorDeviceCellDoubleClicked;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Only the stored status changes and nothing is redrawn, because cell colours come from
        /// deviceState. Serial numbers not in the list are ignored.
        /// </summary>
        private void OnDeviceStatusChanged(DeviceStatusEventArgs e)
        {
            var count = DeviceList.Count(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
            if (count > 0)
            {
                var item = DeviceList.First(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
                item.DeviceStatus = e.Status;
            }
        }

        private void OnDeviceRemoved(DeviceRemovedEventArgs e)
        {
            var count = DeviceList.Count(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
            if (count > 0)
            {
                var o = DeviceList.Find(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
                DeviceList.Remove(o);
            }
            // The grid is rebuilt even when no entry matched; Invoke runs the redraw on the UI
            // thread and waits for it to finish.
            DataGrid.Invoke(displayDevicesDelegate);
        }

        private void OnDeviceAdded(DeviceAddedEventArgs e)
        {
            // The state comes from the service, not from the event arguments.
            var x = new DeviceStateMonitorInfo { DeviceInfo = e.DeviceInfo, DeviceStatus = e.DeviceStatus, deviceState = ToolHandler.stateService.GetDeviceState(e.DeviceInfo.SerialNumber) };
            DeviceList.Add(x);
            DataGrid.Invoke(displayDevicesDelegate);
        }

        /// <summary>
        /// Devices are placed column by column, filling rows until maxRows and then starting a new
        /// column; with maxRows 20, the 21st device goes to row 0 of column 1. If the grid is
        /// shorter than one cell, maxRows is 0 and every device gets its own column.
        /// </summary>
        private void DisplayDevices()
        {
            DataGrid.Rows.Clear();
            DataGrid.Columns.Clear();

            var colIndex = 0;
            var rowIndex = 0;
            var maxRows = CalcMaxRows();

            for (var i = 0; i < DeviceList.Count; i++)
            {
                var item = DeviceList[i];

                // Setup Rows
                if (DataGrid.RowCount <= rowIndex)
                { DataGrid.RowCount++; }

                // Setup Columns
                if (DataGrid.ColumnCount <= colIndex)
                {
                    DataGrid.RowCount++;
                    var colName = "Col" + colIndex;
                    DataGrid.Columns.Add(colName, colName);
                }

                // Write data
                DataGrid.Rows[rowIndex].Cells[colIndex].Value = item.DeviceInfo.DisplaySerialNumber;
                // Positions are rewritten on every redraw, so they stay correct after a removal
                // shifts later devices.
                item.Row = rowIndex;
                item.Col = colIndex;
                FormatColors(item);

                rowIndex++;
                if (rowIndex >= maxRows)
                {
                    rowIndex = 0;
                    colIndex++;
                }
            }

            DataGrid.ClearSelection();
        }

        private int CalcMaxRows()
        {
            // Each row is taken as the font height plus 9 pixels: a 13-pixel font gives 22-pixel
            // rows, so a 450-pixel grid fits 20 rows.
            var cellHeight = DataGrid.DefaultCellStyle.Font.Height + 9;
            return DataGrid.Height / cellHeight;
        }

        private void FormatColors(DeviceStateMonitorInfo item)
        {
            var config = DevicestatusDisplayConfigManager.GetDisplayConfig(item.deviceState);

            var style = DataGrid.Rows[item.Row].Cells[item.Col].Style;
            style.BackColor = config.BGColor;
            style.ForeColor = config.FontColor;

            style.SelectionBackColor = config.BGColor;
            style.SelectionForeColor = config.FontColor;
        }

        private void DeviceStateMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the form, so it and its subscriptions stay alive for reuse;
            // any other close reason detaches the service handlers.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                DeregisterListeners();
            }
        }

        private void RegisterListeners()
        {
            // Detaching first means repeated calls never leave a handler subscribed twice.
            DeregisterListeners();

            ToolHandler.stateService.OnDeviceAdded += OnDeviceAdded;
            ToolHandler.stateService.OnDeviceRemoved += OnDeviceRemoved;
            ToolHandler.stateService.OnDeviceStatusChanged += OnDeviceStatusChanged;
            ToolHandler.stateService.OnDeviceStateChanged += DoOnDeviceStateChanged;
        }

        private void DoOnDeviceStateChanged(DeviceStateService.DeviceStateEventArgs e)
        {
            var count = DeviceList.Count(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
            if (count > 0)
            {
                var item = DeviceList.First(x => x.DeviceInfo.SerialNumber == e.SerialNumber);
                // The cell is recoloured only on a real change, and through Invoke so the update
                // runs on the UI thread.
                if (item.deviceState != e.State)
                {
                    item.deviceState = e.State;
                    DataGrid.Invoke(formatColorsDelegate, item);
                }
            }
        }

        private void DeregisterListeners()
        {
            ToolHandler.stateService.OnDeviceAdded -= OnDeviceAdded;
            ToolHandler.stateService.OnDeviceRemoved -= OnDeviceRemoved;
            ToolHandler.stateService.OnDeviceStatusChanged -= OnDeviceStatusChanged;
            ToolHandler.stateService.OnDeviceStateChanged -= DoOnDeviceStateChanged;
        }

        private void DataGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Empty cells and header clicks (index -1) match no device, so no event is raised.
            var item = DeviceList.FirstOrDefault(x => x.Col == e.ColumnIndex && x.Row == e.RowIndex);
            if (item == null)
                return;
            OnDeviceCellDoubleClicked?.Invoke(new DeviceCellDoubleClickedArgs { SerialNumber = item.DeviceInfo.SerialNumber });
        }

        #endregion Methods
    }
}
