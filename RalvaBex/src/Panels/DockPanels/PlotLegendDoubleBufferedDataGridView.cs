/*
 * A DataGridView set up as a plot legend. It draws double-buffered, selects whole rows, and keeps
 * a fixed layout whose columns fill the width.
 */
using System.Windows.Forms;

namespace RalvaBex.Panels.DockPanels
{
    public class PlotLegendDoubleBufferedDataGridView : DataGridView
    {
        public PlotLegendDoubleBufferedDataGridView()
        {
            this.DoubleBuffered           = true;
            // Cells enter edit mode only when code calls BeginEdit, so clicks and keystrokes never
            // open a cell editor.
            this.EditMode                 = DataGridViewEditMode.EditProgrammatically;
            this.AllowUserToAddRows       = false;
            this.AllowUserToOrderColumns  = false;
            this.AllowUserToResizeColumns = false;
            this.AllowUserToResizeRows    = false;
            this.AutoSizeColumnsMode      = DataGridViewAutoSizeColumnsMode.Fill;
            this.SelectionMode            = DataGridViewSelectionMode.FullRowSelect;
            this.ShowEditingIcon          = false;
            this.RowHeadersVisible        = false;
            this.AllowUserToOrderColumns  = false;
        }
    }
}
