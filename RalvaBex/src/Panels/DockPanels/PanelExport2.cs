using RalvaBex.Handlers;
using RalvaBex.Panels.StandAlonePanels;

namespace RalvaBex.Panels.DockPanels
{
    /// <summary>
    /// The Export dock panel: the export UI of ExportForm.
    /// </summary>
    public class PanelExport2 : ExportForm
    {
        public PanelExport2(ProcessHandler processHandler) : base(processHandler)
        {
            HideOnClose = true;
        }
    }
}
