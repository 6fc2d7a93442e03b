/*
 * Gives each DataPart value its display name.
 */
using static CyvaLix.Database;
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    public static class PartConfigs
    {
        /// <summary>
        /// The key -1 lies outside the named DataPart values and is shown as UserDefined, OnlyLevel
        /// reads as Task, and Level reads as Cycle &amp; Task. The field is not readonly, so
        /// entries can be changed at run time.
        /// </summary>
        internal static Dictionary<DataPart, string> PartNames = new Dictionary<DataPart, string>
        {
                { (DataPart)(-1), "UserDefined" },
                { DataPart.All, "All" },
                { DataPart.Cycle, "Cycle" },
                { DataPart.OnlyLevel, "Task" },
                { DataPart.Level, "Cycle & Task" },
                { DataPart.CH, "CH" },
                { DataPart.DCH, "DCH" },
                { DataPart.ByChannel, "ByChannel" },
                { DataPart.OSC, "OSC"}
        };
    }
}
