using System.Runtime.Serialization;

namespace RalvaBex.Panels.PanelStates
{
    /// <summary>
    /// The state of the Main panel saved in the workspace file; PanelMain fills and applies it.
    /// </summary>
    [DataContract]
    public class PanelMainState
    {
    }
}
