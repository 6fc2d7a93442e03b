/*
 * Turns a data part into a task type, and a task type into the matching per-cycle task dictionary
 * from a TaskDistribution, so the two methods can be chained.
 */
using TaskDistribution = RalvaBex.Handlers.TaskDistribution;
using static CyvaLix.Database;
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    public static class TaskConfig
    {
        /// <summary>
        /// Charge and DisCharge get their own dictionaries; Normal and any other value fall back to
        /// TasksPerCycleDistribution.
        /// </summary>
        public static Dictionary<int, List<int>> GetCorrectDistribution(TaskDistribution taskDistribution, TaskType taskType)
        {
            // Normal tasks will override measurementsettings
            switch (taskType)
            {
                case TaskType.Charge:
                    return taskDistribution.ChargeTasksPerCycle;
                case TaskType.DisCharge:
                    return taskDistribution.DisChargeTasksPerCycle;
                default:
                    return taskDistribution.TasksPerCycleDistribution;
            }
        }
        /// <summary>
        /// Only CH and DCH map to Charge and DisCharge. Every other data part, such as Cycle or
        /// All, is Normal, so chaining it with GetCorrectDistribution reads
        /// TasksPerCycleDistribution.
        /// </summary>
        public static TaskType GetTaskType(DataPart datapart)
        {
            switch (datapart)
            {
                case DataPart.CH:
                    return TaskType.Charge;
                case DataPart.DCH:
                    return TaskType.DisCharge;
                default:
                    return TaskType.Normal;
            }
        }
    }
}
