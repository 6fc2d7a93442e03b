/*
 * Plain holder of integer cycle, level, sequence and channel positions, with no logic of its own.
 */
namespace RalvaBex.QueryHandling.DataHandlers
{
    class CycleIndices
    {
        public int Cycle;
        public int Level;
        public int ChargeCycle;
        public int SequenceIndex;
        public int SequenceDepth;
        public int MuxChannel;
        public int WexChannel;
    }
}
