/*
 * Each Selected flag records whether its filter is on, paired with the value of that filter.
 */
using System.Runtime.Serialization;

namespace RalvaBex.Panels.PanelStates
{
    /// <summary>
    /// The filter boxes of the Measurements panel, as saved in the workspace file.
    /// </summary>
    [DataContract]
    public class PanelMeasurementsState
    {
        /// <summary>
        /// The property names are the stored member names, so renaming one stops its value being
        /// read from workspace files saved before the rename.
        /// </summary>
        [DataMember] public bool FromDeviceSelected { get; set; }
        [DataMember] public string FromDeviceValue { get; set; }
        [DataMember] public bool FromLastSelected { get; set; }
        [DataMember] public decimal FromLastValue { get; set; }
        [DataMember] public bool FromProjectSelected { get; set; }
        [DataMember] public string FromProjectValue { get; set; }
        [DataMember] public bool FromTechniqueSelected { get; set; }
        [DataMember] public string MethodValue { get; set; }
        [DataMember] public string TechinqueValue { get; set; }
    }
}
