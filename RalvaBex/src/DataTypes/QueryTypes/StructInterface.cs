/*
 * Bundles the selections behind a query: integer sets for cycles, oscillations, tasks, parameters,
 * channels and analog channels, plus task-merge and plot-combination flags, a task distribution,
 * integer-keyed fit selections and the visibility of two special panels.
 */
using System.Collections.Generic;

namespace RalvaBex.DataTypes.QueryTypes
{
    public struct QuerySelectionSpecialViewState
    {
        public bool LegendPanel, FitPanel;
    }

    /// <summary>
    /// Because this is a struct, copying it copies the references to its sequences and dictionary,
    /// not their contents, so the copies share those collections.
    /// </summary>
    public struct QuerySelection
    {
        public IEnumerable<int> cycleSelection;
        public IEnumerable<int> oscSelection;
        public IEnumerable<int> taskSelection;
        public IEnumerable<int> parSelection;
        public IEnumerable<int> channelSelection;
        public IEnumerable<int> analogChannelSelection;

        public bool mergeTasks;
        public int num_tasks;
        public int cycles;
        public Handlers.TaskDistribution taskDistribution;
        public bool plotsCombined;
        public Dictionary<int, List<PanelFit.FitSelection>> FitSelectionDictionary;
        public QuerySelectionSpecialViewState QuerySelectionSpecialViewState;
        public bool MultiSelect;
        public int fitPars;
    }
}
