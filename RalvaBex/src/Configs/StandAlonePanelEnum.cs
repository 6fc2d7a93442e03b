/*
 * Names nine stand-alone panels, numbered implicitly from CurrentRecordView at 0 to Browse at 8.
 */
using System;

namespace RalvaBex.Configs
{
    public enum StandAlonePanelEnum
    {
        CurrentRecordView,
        Optimizer,
        ColumnSelection,
        Progress,
        Settings,
        DeviceStateMonitor,
        ChannelDataView,
        Base,
        Browse
    }
}
