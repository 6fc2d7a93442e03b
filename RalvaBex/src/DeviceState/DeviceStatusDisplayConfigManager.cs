/*
 * Builds a display setting (colours and label) for a device state from the three DeviceStateConfig
 * tables, which share one key.
 */
using System.Drawing;

namespace RalvaBex.DeviceState
{
    static class DevicestatusDisplayConfigManager
    {
        /// <summary>
        /// Passing Error throws KeyNotFoundException, because the tables have no entry for it.
        /// </summary>
        internal static DeviceStatusDisplayConfig GetDisplayConfig(DeviceStateService.DeviceStateEnum MeasStatus)
        {
            DeviceStatusDisplayConfig result = new DeviceStatusDisplayConfig
            {
                BGColor = DeviceStateConfig.DeviceStateBGColor[MeasStatus],
                FontColor = DeviceStateConfig.DeviceStateFontColor[MeasStatus],
                Label = DeviceStateConfig.DeviceStateLabel[MeasStatus],
            };

            return result;
        }
    }

    class DeviceStatusDisplayConfig
    {
        internal Color BGColor { get; set; }
        internal Color FontColor { get; set; }
        internal string Label { get; set; }
    }
}
