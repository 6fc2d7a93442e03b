using System.Runtime.Serialization;
using RalvaBex.Panels.PanelStates;

namespace RalvaBex.ScriptAdaption
{
    /// <summary>
    /// Everything DataHandler saves to and loads from a workspace (.iws) file.
    /// </summary>
    [DataContract]
    public class RalvabexWorkSpace
    {
        [DataMember] public PanelMeasurementsState PanelMeasurementsState { get; set; } = new PanelMeasurementsState();
        [DataMember] public PanelMainState PanelMainState { get; set; } = new PanelMainState();
    }
}
