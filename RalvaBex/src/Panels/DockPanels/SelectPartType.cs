/*
 * Internal counterpart of DropdownPart, with the same five members in the same order.
 */
using System.Threading.Tasks;

namespace RalvaBex.Panels.DockPanels
{
    internal enum SelectPartType
    {
        All,
        Task,
        Cycle,
        CHpart,
        DCHpart
    }
}
