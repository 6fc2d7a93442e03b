/*
 * Describes how tasks spread over cycles: the cycle and task counts, integer-keyed lists of all,
 * charge and discharge tasks, and integer-keyed lists of impedance breakdowns.
 */
using System.Collections.Generic;

namespace RalvaBex.Handlers
{
    public struct TaskDistribution
    {
        public int StatusToken;
        public int Cycles;
        public int TotalTasks;
        public Dictionary<int, List<int>> TasksPerCycleDistribution;
        public Dictionary<int, List<int>> ChargeTasksPerCycle;
        public Dictionary<int, List<int>> DisChargeTasksPerCycle;
        public Dictionary<int, List<ImpedanceBreakdown>> ImpedanceDistribution;
        public Dictionary<int, List<ImpedanceBreakdown>> ImpedanceBreakdown;

    }

}
