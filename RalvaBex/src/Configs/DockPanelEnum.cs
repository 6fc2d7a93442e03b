/*
 * Names twelve dockable panels, with values running implicitly from Info at 0 to PlotLegend at 11.
 */
namespace RalvaBex.Configs
{
    public enum DockPanelEnum
    {
        Info,
        Measurements,
        Method,
        Legend,
        Battery,
        SigView,
        Fit,
        Export,
        Analyze,
        Main,
        QueryBuilder,
        PlotLegend
    }
}
