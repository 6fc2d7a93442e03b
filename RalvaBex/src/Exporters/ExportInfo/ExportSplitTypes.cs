/*
 * Four ways to split an export: Cycle, Task, Channel and ScanCycle.
 */
using System.Threading.Tasks;

namespace RalvaBex.Exporters.ExportInfo
{
    public enum ExportSplitTypes
    {
        Cycle,
        Task,
        Channel,
        ScanCycle
    }
}
