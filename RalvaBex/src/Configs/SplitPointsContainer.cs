/*
 * Wraps a GraphPanel.SplitPoints made of three parallel lists, x, y and z, and keeps them aligned
 * by writing to all three together. Each constructor either starts with empty lists and appends
 * from points, containers or SplitPoints arrays, or takes its lists from a single source. The Add,
 * Insert and AddRange methods extend the lists, and GetPointData reads one (x, y, z) triple back
 * by index.
 */
using RalvaBex.Graph;
using static CyvaLix.Database;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.Configs
{
    public class SplitPointsContainer
    {
        public GraphPanel.SplitPoints splitPoints;

        public SplitPointsContainer()
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = new List<double>(),
                y = new List<double>(),
                z = new List<double>(),
            };
        }

        public SplitPointsContainer(IviumPoint[] data)
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = new List<double>(),
                y = new List<double>(),
                z = new List<double>(),
            };
            AddIviumPointRange(data);
        }
        public SplitPointsContainer(SplitPointsContainer[] data)
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = new List<double>(),
                y = new List<double>(),
                z = new List<double>(),
            };
            AddRanges(data);
        }
        public SplitPointsContainer(GraphPanel.SplitPoints[] data)
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = new List<double>(),
                y = new List<double>(),
                z = new List<double>(),
            };
            AddRanges(data);
        }
        /// <summary>
        /// Unlike the other constructors, this one reuses the caller's list objects instead of
        /// copying them. Later Adds on this container therefore also show up in the source
        /// SplitPoints, and the reverse holds too.
        /// </summary>
        public SplitPointsContainer(GraphPanel.SplitPoints data)
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = data.x,
                y = data.y,
                z = data.z
            };
        }
        /// <summary>
        /// Each list is copied, so changes to the new container do not affect data and changes to
        /// data do not affect the new container.
        /// </summary>
        public SplitPointsContainer(SplitPointsContainer data)
        {
            splitPoints = new GraphPanel.SplitPoints
            {
                x = new List<double>(data.splitPoints.x),
                y = new List<double>(data.splitPoints.y),
                z = new List<double>(data.splitPoints.z),
            };
        }

        public void AddIviumPoint(IviumPoint point)
        {
            splitPoints.x.Add(point.X);
            splitPoints.y.Add(point.Y);
            splitPoints.z.Add(point.Z);
        }

        public void Add((double X, double Y, double Z) point)
        {
            splitPoints.x.Add(point.X);
            splitPoints.y.Add(point.Y);
            splitPoints.z.Add(point.Z);
        }

        /// <summary>
        /// index must be between 0 and Count(), otherwise List.Insert throws. Because all three
        /// lists have the same length, either all three inserts succeed or the first one throws.
        /// </summary>
        public void InsertIviumPoint(IviumPoint point, int index)
        {
            splitPoints.x.Insert(index, point.X);
            splitPoints.y.Insert(index, point.Y);
            splitPoints.z.Insert(index, point.Z);
        }

        public void AddIviumPointRange(IviumPoint[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                AddIviumPoint(data[i]);
            }
        }

        /// <summary>
        /// Appends the other container's lists in order, so a container with 3 points added to one
        /// with 2 points gives 5 points, with the added points at indices 2 to 4.
        /// </summary>
        public void AddRange(SplitPointsContainer data)
        {
            splitPoints.x.AddRange(data.splitPoints.x);
            splitPoints.y.AddRange(data.splitPoints.y);
            splitPoints.z.AddRange(data.splitPoints.z);
        }
        public void AddRange(GraphPanel.SplitPoints data)
        {
            splitPoints.x.AddRange(data.x);
            splitPoints.y.AddRange(data.y);
            splitPoints.z.AddRange(data.z);
        }

        public void AddRanges(SplitPointsContainer[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                AddRange(data[i]);
            }
        }
        public void AddRanges(GraphPanel.SplitPoints[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                AddRange(data[i]);
            }
        }

        /// <summary>
        /// An index at or past the end returns (0, 0, 0) instead of throwing. Example: with Count()
        /// = 3, index 3 gives (0, 0, 0). A negative index is not caught and throws from the list
        /// indexer.
        /// </summary>
        public (double X, double Y, double Z) GetPointData(int index)
        {
            if (splitPoints.x.Count <= index) { return (0, 0, 0); }
            return (splitPoints.x[index], splitPoints.y[index], splitPoints.z[index]);
        }

        /// <summary>
        /// Only x is counted. This matches y and z as long as the lists are changed only through
        /// the methods here, which always write to all three together.
        /// </summary>
        public int Count()
        {
            return splitPoints.x.Count;
        }
    }
}
