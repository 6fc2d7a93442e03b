/*
 * Holds sets of integer IDs (user cycles, scan cycles, tasks, impedances, channels and
 * measurement-part IDs) and a legend list, and merges the sets from another instance.
 * UpdateMetaData unions each set in, or replaces them when remove is true. ResetAll empties the
 * sets.
 */
using System.Collections.Generic;

namespace RalvaBex.Graph
{
    public class PlotMetaData
    {
        internal HashSet<int> userCycles = new HashSet<int>();
        internal HashSet<int> scanCycles = new HashSet<int>();
        internal HashSet<int> tasks = new HashSet<int>();
        internal HashSet<int> impedances = new HashSet<int>();
        internal HashSet<int> channels = new HashSet<int>();
        internal HashSet<int> measurempart_IDs = new HashSet<int>();
        /// <summary>
        /// UpdateMetaData and ResetAll never touch this list, so legends are neither copied nor
        /// cleared with the ID sets.
        /// </summary>
        internal List<string> legends = new List<string>();

        internal PlotMetaData() { }

        /// <summary>
        /// The new instance's sets start empty, so the remove flag changes nothing here and the
        /// result holds the same IDs as newMetaData.
        /// </summary>
        internal PlotMetaData(PlotMetaData newMetaData, bool remove = false)
        {
            UpdateMetaData(newMetaData, remove);
        }

        internal void UpdateMetaData(PlotMetaData newMetaData, bool remove = false)
        {
            // With remove set, the existing IDs are dropped first, so the result equals
            // newMetaData's sets instead of their union with the old ones.
            if (remove)
            {
                ResetAll();
            }

            userCycles.UnionWith(newMetaData.userCycles);
            scanCycles.UnionWith(newMetaData.scanCycles);
            tasks.UnionWith(newMetaData.tasks);
            impedances.UnionWith(newMetaData.impedances);
            channels.UnionWith(newMetaData.channels);
            measurempart_IDs.UnionWith(newMetaData.measurempart_IDs);
        }

        internal void ResetAll()
        {
            userCycles.Clear();
            scanCycles.Clear();
            tasks.Clear();
            impedances.Clear();
            channels.Clear();
            measurempart_IDs.Clear();
        }
    }
}
