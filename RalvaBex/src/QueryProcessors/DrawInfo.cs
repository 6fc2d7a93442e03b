/*
 * Holds one plot series: its legend title, the points and metadata gathered for it, and whether
 * reduced data was added.
 */
using RalvaBex.Configs;
using RalvaBex.Graph;

namespace RalvaBex.QueryProcessors
{
    public class DrawInfo
    {
        public string PlotTitle;
        public SplitPointsContainer Data = new SplitPointsContainer();
        public PlotMetaData MetaData = new PlotMetaData();
        public bool Reduced;

        public DrawInfo(string title)
        {
            PlotTitle = title;
        }
    }
}
