/*
 * Keeps line records grouped by view and dataset. Each line is numbered from 1 within its
 * view/dataset pair and is found again by that triple. Lines can only be removed per view or per
 * view/dataset. Only AddLine takes the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.LineInfoManagers
{
    abstract class BaseLineInfoManager
    {
        private readonly object LineInfoLock = new object();

        internal List<LineInfo> LineInfos = new List<LineInfo>();
        internal int Count { get { return LineInfos.Count; } }


        /// <summary>
        /// The new number is the existing count for the pair plus one. Example: two lines already
        /// exist for view 1, dataset 0, so the next one gets 3. After ClearViewDBLines(1, 0),
        /// numbering for that pair restarts at 1.
        /// </summary>
        public int AddLine(int view, int dataset, ref int[] pointIdArray, SelectedDatabase db)
        {
            lock (LineInfoLock)
            {
                int lineNo = LineInfos.Where(info => info.View == view && info.DataSet == dataset).Count() + 1;
                LineInfos.Add(new LineInfo { View = view, DataSet = dataset, LineNo = lineNo, pointids = pointIdArray, selectedDatabase = db });
                return lineNo;
            }
        }

        internal LineInfo FindLineInfo(int view, int dataset, int line)
        {
            return LineInfos.FirstOrDefault(lineInfo => lineInfo.View == view && lineInfo.DataSet == dataset && lineInfo.LineNo == line);
        }

        internal void ClearViewLines(int view)
        {
            LineInfos.RemoveAll(info => info.View == view);
        }

        internal void ClearViewDBLines(int view, int dataset)
        {
            LineInfos.RemoveAll(info => info.View == view && info.DataSet == dataset);
        }
    }
}
