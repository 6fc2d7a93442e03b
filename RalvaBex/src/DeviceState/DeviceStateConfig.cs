/*
 * Lookup tables that map each displayable device state to a background colour, a text colour and a
 * short label. DevicestatusDisplayConfigManager reads all three tables with the same key to build
 * one display setting. Only six of the seven DeviceStateEnum values have entries. Error has no
 * entry, so indexing any of these dictionaries with Error throws KeyNotFoundException.
 */
using static RalvaBex.DeviceState.DeviceStateService;
using System.Collections.Generic;
using System.Drawing;

namespace RalvaBex.DeviceState
{
    static class DeviceStateConfig
    {
        /// <summary>
        /// The colour pairs are matched by key across the two tables. For example, OVL gets white
        /// text on red and OCPorRest gets black text on yellow.
        /// </summary>
        internal static Dictionary<DeviceStateEnum, Color> DeviceStateBGColor = new Dictionary<DeviceStateEnum, Color>()
        {
            {DeviceStateEnum.Idle, Color.White},
            {DeviceStateEnum.OVL, Color.Red},
            {DeviceStateEnum.EIS, Color.Purple},
            {DeviceStateEnum.OCPorRest, Color.Yellow},
            {DeviceStateEnum.Charging, Color.Green},
            {DeviceStateEnum.DisCharging, Color.Blue}
        };

        internal static Dictionary<DeviceStateEnum, Color> DeviceStateFontColor = new Dictionary<DeviceStateEnum, Color>()
        {
            {DeviceStateEnum.Idle, Color.Black},
            {DeviceStateEnum.OVL, Color.White},
            {DeviceStateEnum.EIS, Color.White},
            {DeviceStateEnum.OCPorRest, Color.Black},
            {DeviceStateEnum.Charging, Color.White},
            {DeviceStateEnum.DisCharging, Color.White}
        };

        /// <summary>
        /// Keys here must match the colour tables. A state added to DeviceStateEnum needs an entry
        /// in all three tables before it can be displayed.
        /// </summary>
        internal static Dictionary<DeviceStateEnum, string> DeviceStateLabel = new Dictionary<DeviceStateEnum, string>()
        {
            {DeviceStateEnum.Idle, "Idle"},
            {DeviceStateEnum.OVL, "Overload"},
            {DeviceStateEnum.EIS, "EIS"},
            {DeviceStateEnum.OCPorRest, "OCP/Rest"},
            {DeviceStateEnum.Charging, "Charge"},
            {DeviceStateEnum.DisCharging, "Discharge"}
        };
    }
}
