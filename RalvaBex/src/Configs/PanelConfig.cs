/*
 * Holds two fixed tables that map each dock panel enum value and each stand-alone panel enum value
 * to the class that implements it, so code holding only the enum value can get the Type.
 */
using RalvaBex.Panels;
using RalvaBex.Panels.DockPanels;
using RalvaBex.Panels.StandAlonePanels;
using System;
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    static class PanelConfig
    {
        /// <summary>
        /// Twelve dock panels, with Export mapping to PanelExport2. An enum value without an entry
        /// has no Type here, and the indexer throws KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<DockPanelEnum, Type> PanelToTypeDictionary = new Dictionary<DockPanelEnum, Type>
        {
            { DockPanelEnum.Info, typeof(PanelInfo) },
            { DockPanelEnum.Measurements, typeof(PanelMeasurements) },
            { DockPanelEnum.Method, typeof(PanelMethod) },
            { DockPanelEnum.Legend, typeof(PanelLegend) },
            { DockPanelEnum.Battery, typeof(PanelBattery) },
            { DockPanelEnum.SigView, typeof(PanelSigView) },
            { DockPanelEnum.Fit, typeof(PanelFit) },
            { DockPanelEnum.Export, typeof(PanelExport2) },
            { DockPanelEnum.Analyze, typeof(PanelAnalyze) },
            { DockPanelEnum.Main, typeof(PanelMain) },
            { DockPanelEnum.QueryBuilder, typeof(PanelQueryBuilder)},
            { DockPanelEnum.PlotLegend, typeof(PanelPlotLegend) }
        };
        /// <summary>
        /// Nine stand-alone windows; ColumnSelection maps to ColumSelection, and DeviceStateMonitor
        /// maps to the class of that name inside DeviceState.
        /// </summary>
        internal static readonly Dictionary<StandAlonePanelEnum, Type> StandAlonePanelToTypeDictionary = new Dictionary<StandAlonePanelEnum, Type>
        {
            { StandAlonePanelEnum.CurrentRecordView, typeof(CurrentRecordView) },
            { StandAlonePanelEnum.ColumnSelection, typeof(ColumSelection) },
            { StandAlonePanelEnum.Optimizer, typeof(AutoOptimizer) },
            { StandAlonePanelEnum.Progress, typeof(ProgressWindow) },
            { StandAlonePanelEnum.Settings, typeof(SettingsForm) },
            { StandAlonePanelEnum.DeviceStateMonitor, typeof(DeviceState.DeviceStateMonitor) },
            { StandAlonePanelEnum.ChannelDataView, typeof(ChannelDataView) },
            { StandAlonePanelEnum.Base, typeof(BaseForm) },
            { StandAlonePanelEnum.Browse, typeof(BrowsePanel) }
        };
    }

}
