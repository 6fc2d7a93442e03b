/*
 * Shows the stored method of the first selected measurement. The parameter grid lists every
 * parameter, with sub-parameters given a dotted prefix, and the task grid appears only for a
 * CycliScan method that it can display. The panel rebuilds on each OnDatagridMeasurementsChanged.
 * While the measurement is active, device-state task changes for its serial number move the
 * active-task mark, and these updates are queued on the UI scheduler.
 */
using RalvaBex.DataHandling;
using RalvaBex.DeviceState;
using RalvaBex.Handlers;
using RalvaBex.Methods;
using RalvaBex.Methods.Grids;
using RalvaBex.Methods.Service;
using RalvaBex.ToolHandling;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel with the stored method of the first selected measurement: its parameters and,
    /// for a CycliScan method, the task grid with the device's active task marked.
    /// </summary>
    public class PanelMethod : DockContent
    {
        internal readonly DataGridView ParameterGrid = new DataGridView { Dock = DockStyle.Top, Height = 150, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        internal readonly CycliscanMethodGrid TaskGrid = new CycliscanMethodGrid { Dock = DockStyle.Fill, Visible = false };
        /// <summary>
        /// Starts empty, so task events are ignored until a measurement has been shown; it is not
        /// cleared when the selection empties.
        /// </summary>
        private string SerialNumber = "";

        public PanelMethod(ProcessHandler processHandler)
        {
            Text = "Method";
            HideOnClose = true;
            ParameterGrid.Columns.Add("Parameter", "Parameter");
            ParameterGrid.Columns.Add("Value", "Value");
            // The fill grid is added before the top-docked grid because WinForms docks the
            // last-added control first; the parameter grid therefore takes the top and the task
            // grid fills the rest.
            Controls.Add(TaskGrid);
            Controls.Add(ParameterGrid);
            processHandler.EventHandler.OnDatagridMeasurementsChanged += ShowSelected;
            if (ToolHandler.stateService != null)
            {
                // The check and the grid update both run on the UI scheduler, the same thread that
                // sets SerialNumber in ShowSelected.
                ToolHandler.stateService.OnDeviceTaskChanged += e => Task.Factory.StartNew(() =>
                {
                    if (e.SerialNumber == SerialNumber) TaskGrid.SetActiveTask(e.Task);
                }, CancellationToken.None, TaskCreationOptions.None, ToolHandler._uiScheduler);
            }
            ShowSelected();
        }

        /// <summary>
        /// Follows the measurement table: shows the method of the first selected measurement.
        /// </summary>
        public void ShowSelected()
        {
            ParameterGrid.Rows.Clear();
            TaskGrid.Visible = false;
            if (DataHandler.SelectedDBs.Count == 0) return;
            var db = DataHandler.SelectedDBs[0];
            int hash = DatabaseHandler.Open(db.File);
            // A hash of 0 means the file did not open; the parameter grid stays empty and
            // SerialNumber keeps its previous value.
            if (hash == 0) return;
            SerialNumber = db.SerialNumber;
            ShowMethod(MethodService.GetMethodFromDB(hash, db.MeasurementID));
            // The active-task mark is only requested from the service for a measurement that is
            // still running.
            if (db.Active && ToolHandler.stateService != null)
            {
                TaskGrid.SetActiveTask(ToolHandler.stateService.GetDeviceActiveTask(SerialNumber));
            }
        }

        public void ShowMethod(DefaultMethod method)
        {
            AddParameters(method.MethodParameters, "");
            // Because of the short-circuit, TaskGrid.ShowMethod is only called for a CycliScan
            // method, and the grid is shown only if that call returns true.
            TaskGrid.Visible = MethodService.IsCycliscanMethod(method) && TaskGrid.ShowMethod(method);
        }

        private void AddParameters(MethodParameterList parameters, string prefix)
        {
            foreach (var parameter in parameters)
            {
                ParameterGrid.Rows.Add(prefix + parameter.Name, parameter.StringValue);
                if (parameter.SubParameters != null)
                {
                    // Nested names get the parent's path, so a sub-parameter Time under Step is
                    // listed as Step.Time.
                    AddParameters(parameter.SubParameters, prefix + parameter.Name + ".");
                }
            }
        }
    }
}
