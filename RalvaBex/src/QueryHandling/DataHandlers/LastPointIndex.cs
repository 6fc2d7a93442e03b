using System.Collections.Generic;

namespace RalvaBex.QueryHandling.DataHandlers
{
    /// <summary>
    /// Last point_id seen per measurement part, so a later read can tell whether new points
    /// arrived.
    /// </summary>
    class LastPointIndex
    {
        private readonly Dictionary<int, int> LastPointDictionary = new Dictionary<int, int>();

        /// <summary>
        /// Overwrites any earlier value, so the last call wins even if its ID is smaller.
        /// </summary>
        internal void AddPoint(int measurementpart_id, int point_id)
        {
            if (LastPointDictionary.ContainsKey(measurementpart_id))
            {
                LastPointDictionary[measurementpart_id] = point_id;
            }
            else
            {
                LastPointDictionary.Add(measurementpart_id, point_id);
            }
        }

        /// <summary>
        /// Gets the point_id of the last point
        /// </summary>
        /// <returns>Returns -1 if the measurementpart_id has no recorded point, else returns point_id</returns>
        internal int GetPoint(int measurementpart_id)
        {
            if (!LastPointDictionary.ContainsKey(measurementpart_id))
            {
                return -1;
            }
            return LastPointDictionary[measurementpart_id];
        }
    }
}
