/*
 * Base for per-data-type settings, where each data part maps to a config giving the order of
 * line-name parts and the query processor id. Virtual getters let subclasses answer differently.
 * The public arrays are preset orderings of LineNamePart values for those configs.
 */
using RalvaBex.QueryProcessors;
using static CyvaLix.Database;
using System.Collections.Generic;

namespace RalvaBex.Configs.DataTypeConfigs
{
    public class BaseDataType
    {
        public LineNamePart[] NrPartCycle = new[] { LineNamePart.DataBaseNumber, LineNamePart.Part, LineNamePart.Cycle };
        public LineNamePart[] NrCyclePart = new[] { LineNamePart.DataBaseNumber, LineNamePart.Cycle, LineNamePart.Part };
        public LineNamePart[] Nr = new[] { LineNamePart.DataBaseNumber };
        public LineNamePart[] PartCycle = new[] { LineNamePart.Part, LineNamePart.Cycle };
        public LineNamePart[] PartCycleFreq = new[] { LineNamePart.Part, LineNamePart.Cycle, LineNamePart.Frequency };
        public LineNamePart[] CycleFreq = new[] { LineNamePart.Cycle, LineNamePart.Frequency };
        public LineNamePart[] NrCycle = new[] { LineNamePart.DataBaseNumber, LineNamePart.Cycle };
        public LineNamePart[] Cycle = new[] { LineNamePart.Cycle };
        protected DataType Datatype;
        protected bool Dataset;
        protected bool MultiDB;
        protected struct BaseDataTypeDataPartConfig
        {
            public DataPart DataPart;
            public LineNamePart[] LineNameParts;
            public QueryProcessorIds QueryProcessorId;
        }
        /// <summary>
        /// Only subclasses assign this; it is null here, so the getters below throw until a
        /// subclass fills it.
        /// </summary>
        protected Dictionary<DataPart, BaseDataTypeDataPartConfig> dataTypeDataSetConfigs;

        /// <summary>
        /// Returns the same Dataset flag for every data part unless a subclass overrides it.
        /// </summary>
        public virtual bool GetIsDataSet(DataPart datapart) => Dataset;
        public virtual bool GetIsMultiDB() => MultiDB;
        /// <summary>
        /// A data part with no config gives null here and qpError from GetQueryProcessorId, so
        /// callers have to handle both.
        /// </summary>
        public virtual LineNamePart[] GetLineNameParts(DataPart dataPart)
        {
            if (dataTypeDataSetConfigs.ContainsKey(dataPart))
                return dataTypeDataSetConfigs[dataPart].LineNameParts;
            else
                return null;
        }

        public virtual QueryProcessorIds GetQueryProcessorId(DataPart dataPart)
        {
            if (dataTypeDataSetConfigs.ContainsKey(dataPart))
                return dataTypeDataSetConfigs[dataPart].QueryProcessorId;
            else
                return QueryProcessorIds.qpError;
        }
    }
}
