/*
 * Four ways to separate an export, with the same members and values as ExportSplitTypes.
 */
using RalvaBex.DropDownHandler;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace RalvaBex.Exporters.ExportInfo
{
    public enum ExportSeparateTypes
    {
        Cycle,
        Task,
        Channel,
        ScanCycle
    }
}
