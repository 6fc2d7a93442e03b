/*
 * Read-only text panel with one line per selected measurement, rebuilt in full from
 * DataHandler.SelectedDBs when UpdateInfoBox is called.
 */
using RalvaBex.DataHandling;
using RalvaBex.Handlers;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel with a line of information on each selected measurement.
    /// </summary>
    public class PanelInfo : DockContent
    {
        private readonly TextBox InfoBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public PanelInfo(ProcessHandler processHandler)
        {
            Text = "Info";
            CloseButtonVisible = false;
            Controls.Add(InfoBox);
        }

        public void UpdateInfoBox()
        {
            // Measurements without a Row are left out, so the panel can list fewer lines than
            // there are selected measurements.
            var lines = DataHandler.SelectedDBs.Where(db => db.Row != null).Select(db =>
                $"{db.Number}: {db.Row.Title} | {db.Row.Technique} ({db.Row.Method}) | {db.Row.Serial_Number} | {db.Row.Start_Time:g} - {db.Row.End_Time:g} | {db.File} #{db.MeasurementID}");
            var text = string.Join("\r\n", lines);
            // When called off the control's thread, the text is posted with BeginInvoke, which
            // returns without waiting for the box to update.
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() => InfoBox.Text = text));
            else
                InfoBox.Text = text;
        }
    }
}
