using RalvaBex.Handlers;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel for the combined point tables (PointProcessedTable) that TableCombinator builds
    /// in every measurement file of the index, or deletes again; both run in the background.
    /// </summary>
    public class PanelQueryBuilder : DockContent
    {
        internal readonly Button BuildButton = new Button { Text = "Build combined tables", Dock = DockStyle.Top };
        internal readonly Button DeleteButton = new Button { Text = "Delete combined tables", Dock = DockStyle.Top };

        public PanelQueryBuilder(ProcessHandler processHandler)
        {
            Text = "Query Builder";
            HideOnClose = true;
            BuildButton.Click += (s, e) => processHandler.TableCombinator.ProcessIndexMeasurements();
            DeleteButton.Click += (s, e) => processHandler.TableCombinator.DeleteTables();
            Controls.Add(DeleteButton);
            Controls.Add(BuildButton);
        }
    }
}
