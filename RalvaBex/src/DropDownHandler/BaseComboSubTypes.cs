/*
 * Names six sub-states of a base combo, starting with Unloaded at 0.
 */
using System.Threading.Tasks;

namespace RalvaBex.DropDownHandler
{
    public enum BaseComboSubTypes
    {
        Unloaded,
        Default,
        ShowSimple,
        ShowAdvanced,
        Task,
        Cycle
    }
}
