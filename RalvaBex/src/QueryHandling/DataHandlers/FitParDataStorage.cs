/*
 * Groups the points of one fit parameter, with its name and unit, by fit number. AddPoint creates
 * a fit's container on first use and appends (x, y, 0), so the third component is always zero.
 */
using RalvaBex.Configs;
using System.Collections.Generic;

namespace RalvaBex.QueryHandling.DataHandlers
{
    class FitParDataStorage
    {
        public string Par;
        public string Unit;
        public Dictionary<int, SplitPointsContainer> SplitPoints;

        public FitParDataStorage()
        {
            SplitPoints = new Dictionary<int, SplitPointsContainer>();
        }

        public void AddPoint(int fit, double x, double y)
        {
            if (!SplitPoints.ContainsKey(fit))
            {
                SplitPoints.Add(fit, new SplitPointsContainer());
            }
            SplitPoints[fit].Add((x, y, 0));
        }
    }
}
