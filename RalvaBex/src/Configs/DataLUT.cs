/*
 * Builds in-memory lookup tables from one measurement's measurementpart rows, then uses them to
 * choose part ids for a query and to flag which ids a view treats as reduced. CreateLUT must run
 * first: FillLUT indexes each row id under its level, charge cycle, cycle and wex channel, and
 * keeps the reverse map from id to those values. GetIDList unions the sets that match a query's
 * selections. SplitPointIDS groups ids by their looked-up values, counts point rows per group with
 * a range-based WHERE clause, and stores per-view flags that GetReduced reads.
 */
using static CyvaLix.Database;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace RalvaBex.Configs
{
    class DataLUT
    {
        internal static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// When the early return is skipped for an active database, the tables are not cleared
        /// first, so new ids join the existing sets and ids already in ReverseLookup keep their
        /// first values.
        /// </summary>
        internal void CreateLUT(SelectedDatabase db)
        {
            // No need to re-create the LUT if it's already created, unless the database is active
            if (ReverseLookup.Count > 0 && !db.Active)
                return;

            // Versions above 6 add muxchannel and wexchannel as columns 7 and 8; older databases
            // get 0 for both, so all their ids fall under WexChannels key 0.
            bool allData = db.DBVersionNumber > 6;
            string query = $"SELECT measurementpart_id, cycle, level, tstep, sequenceindex, sequencedepth, usercycle {(allData ? ", muxchannel, wexchannel" : "")} FROM measurementpart WHERE measurement_id = {db.MeasurementID}";
            List<int> ids = new List<int>();
            DatabaseHandler.RunQueryReader(db.File,
                query,
                (reader) =>
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                        FillLUT(reader.GetInt32(0),
                            new CycleIndices
                            {
                                Cycle = reader.GetInt32(1),
                                Level = reader.GetInt32(2),
                                SequenceIndex = reader.GetInt32(4),
                                SequenceDepth = reader.GetInt32(5),
                                ChargeCycle = reader.GetInt32(6),
                                MuxChannel = allData ? reader.GetInt32(7) : 0,
                                WexChannel = allData ? reader.GetInt32(8) : 0
                            });
                    }
                });


        }

        private void FillLUT(int listIndex, CycleIndices cycleIndices)
        {

            TryAdd(cycleIndices.ChargeCycle, listIndex, ref ChargeCycles);
            TryAdd(cycleIndices.Level, listIndex, ref Levels);
            TryAdd(cycleIndices.Cycle, listIndex, ref Scans);
            TryAdd(cycleIndices.WexChannel, listIndex, ref WexChannels);

            if (!ReverseLookup.ContainsKey(listIndex)) 
                ReverseLookup.Add(listIndex, cycleIndices);
        }
        /// <summary>
        /// Creates a key's set on first use; the HashSet stores a repeated id only once.
        /// </summary>
        private void TryAdd(int index, int value, ref Dictionary<int, HashSet<int>> dictionary)
        {
            if (!dictionary.ContainsKey(index))
                dictionary.Add(index, new HashSet<int>());
            dictionary[index].Add(value);
        }
        /// <summary>
        /// Level passes both tests below, so it returns the ids of the selected tasks joined with
        /// those of the selected charge cycles. A null selection or an unknown key adds nothing,
        /// and data parts outside these branches, other than All, give an empty list.
        /// </summary>
        public List<int> GetIDList(Query query)
        {
            HashSet<int> ids = new HashSet<int>();
            if (ReverseLookup.Count == 0)
                return ids.ToList();
            // When datapart is constant: sequencedepth = 1 or measurementcycle = 1
            if (query.Dpart == DataPart.All)
                return ReverseLookup.Keys.ToList();

            if (query.Dpart == DataPart.OnlyLevel || query.Dpart == DataPart.Level)
            {
                if (query.Selection.taskSelection != null)
                    foreach (int i in query.Selection.taskSelection)
                        if (Levels.ContainsKey(i))
                            ids.UnionWith(Levels[i]);
            }
            if (query.Dpart == DataPart.Cycle || query.Dpart == DataPart.Level || query.Dpart == DataPart.CH || query.Dpart == DataPart.DCH)
            {
                if (query.Selection.cycleSelection != null)
                    foreach (int i in query.Selection.cycleSelection)
                        if (ChargeCycles.ContainsKey(i))
                            ids.UnionWith(ChargeCycles[i]);
            }
            return ids.ToList();
        }
        // Useful when pointcount is below datapointsplit
        public void SplitPointIDS(Query q, List<int> pointIDs, bool reduced)
        {
            // Every id gets the same flag; Dictionary.Add throws if pointIDs holds an id twice.
            if (reducedResult.ContainsKey(q.View))
                reducedResult[q.View].Clear();
            else
                reducedResult.Add(q.View, new Dictionary<int, bool>());

            foreach (int i in pointIDs)
                reducedResult[q.View].Add(i, reduced);
        }

        /// <summary>
        /// Every id must be in ReverseLookup, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void SplitPointIDS(SQLiteConnection conn, Query q, List<int> pointIDs)
        {
            Dictionary<int, HashSet<int>> SplitIDS = new Dictionary<int, HashSet<int>>();

            if (reducedResult.ContainsKey(q.View))
                reducedResult[q.View].Clear();
            else
                reducedResult.Add(q.View, new Dictionary<int, bool>());

            // The view's flags were just cleared, so this only drops repeated ids.
            pointIDs = pointIDs.Except(reducedResult[q.View].Keys).ToList();

            // The -1 starts make the first id open group 0. OnlyLevel opens a new group when level
            // or charge cycle changes from the previous id; Cycle, CH and DCH open one only when
            // charge cycle changes. Level runs both blocks, but the second can't open a group the
            // first did not, so it splits like OnlyLevel. Example: ids 1, 2, 3 with (level, cycle)
            // (1, 1), (1, 1), (2, 1) give {1, 2} and {3} for OnlyLevel but one group for Cycle.
            // Other data parts store no flags.
            int pLevel = -1;
            int pChargeCycle = -1;
            int partCount = -1;
            foreach (int id in pointIDs)
            {
                if (q.Dpart == DataPart.OnlyLevel || q.Dpart == DataPart.Level)
                {
                    if (ReverseLookup[id].Level != pLevel
                        || ReverseLookup[id].ChargeCycle != pChargeCycle)
                    {
                        pLevel = ReverseLookup[id].Level;
                        pChargeCycle = ReverseLookup[id].ChargeCycle;
                        partCount++;
                        SplitIDS.Add(partCount, new HashSet<int>());
                    }
                    SplitIDS[partCount].Add(id);
                }
                if (q.Dpart == DataPart.Cycle || q.Dpart == DataPart.CH || q.Dpart == DataPart.DCH || q.Dpart == DataPart.Level)
                {
                    if (ReverseLookup[id].ChargeCycle != pChargeCycle)
                    {
                        pLevel = ReverseLookup[id].Level;
                        pChargeCycle = ReverseLookup[id].ChargeCycle;
                        partCount++;
                        SplitIDS.Add(partCount, new HashSet<int>());
                    }
                    SplitIDS[partCount].Add(id);
                }
            }

            foreach (HashSet<int> vs in SplitIDS.Values)
            {
                string whereStatement = GetWhereStatement(vs.ToList());
                // A group counts as reduced only above 10,000,000 point rows, and all its ids
                // share that flag.
                bool reduced = DatabaseHandler.RunNumberQuery(conn, "SELECT COUNT(*) FROM point WHERE " + whereStatement) > 10000000;
                foreach (int i in vs)
                    reducedResult[q.View].Add(i, reduced);
            }
        }
        /// <summary>
        /// Views or ids never recorded read as not reduced.
        /// </summary>
        public bool GetReduced(Query q, int id) => reducedResult.ContainsKey(q.View) && reducedResult[q.View].ContainsKey(id) && reducedResult[q.View][id];
        private readonly Dictionary<int, Dictionary<int, bool>> reducedResult = new Dictionary<int, Dictionary<int, bool>>();
        public Dictionary<int, HashSet<int>> Levels = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, HashSet<int>> ChargeCycles = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, HashSet<int>> WexChannels = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, HashSet<int>> Scans = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, HashSet<int>> Impedance = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, CycleIndices> ReverseLookup = new Dictionary<int, CycleIndices>();
        /// <summary>
        /// Creates a where statement with a range condition for each sequence of IDs (joined by ORs) plus all remaining IDs in IN (idA,idB) format
        /// Why? Many single OR conditions prevent an index lookup and force a slow table scan.
        /// </summary>
        public string GetWhereStatement(List<int> ids)
        {
            // Example: ids 5, 6, 7, 10, 12, 13 give runs 5-7, 10 and 12-13, so three range
            // conditions joined by OR, the middle one running from 10 to 10. An empty list gives
            // an empty string; SplitPointIDS never passes one, since each of its groups holds at
            // least one id.
            var seqIdTuple = GetSequences(ids);
            List<List<int>> sequences = seqIdTuple.Item1;
            List<int> nonSequencedIDs = seqIdTuple.Item2;

            List<string> statements = new List<string>();
            foreach (var seq in sequences)
                statements.Add($" (measurementpart_id >= {seq.Min()} AND measurementpart_id <= {seq.Max()}) ");

            if (nonSequencedIDs.Count > 0)
                statements.Add(" measurementpart_id in (" + string.Join(",", nonSequencedIDs) + ") ");
               
            return string.Join(" OR ", statements);
        }

        /// <summary>
        /// Finds sequences in a list of integers.
        /// Sequences are lists of  multiple integers where diff ==1.
        /// Usually a couple of large sequences are found in list of ids. The non sequenced numbers return as value2.
        /// </summary>
        private (List<List<int>>, List<int>) GetSequences(List<int> listOfInts)
        {
            var listOfSequences = new List<List<int>>();
            var listOfIds = new List<int>();
            // Sequences are lists of  multiple integers where diff ==1.
            if (listOfInts.Count > 0)
            {
                List<int> sequenceList = new List<int>() { listOfInts[0] };

                // A run grows only when the next id is one above its last, so unsorted or repeated
                // ids (3, 3) start new runs and a lone id becomes a run of one.
                for (int i = 1; i < listOfInts.Count; i++)
                {
                    if (listOfInts[i] == sequenceList.Last() + 1)
                        sequenceList.Add(listOfInts[i]);
                    else
                    {
                        listOfSequences.Add(sequenceList);
                        // Start a new sequence list
                        sequenceList = new List<int>() { listOfInts[i] };
                    }
                }
                listOfSequences.Add(sequenceList);
            }
            HashSet<int> values = new HashSet<int>(listOfInts);
            HashSet<int> sequences = new HashSet<int>(listOfSequences.SelectMany((seq) => seq));

            listOfIds.AddRange(values.Except(sequences));
            return (listOfSequences, listOfIds);
        }
    }
}
