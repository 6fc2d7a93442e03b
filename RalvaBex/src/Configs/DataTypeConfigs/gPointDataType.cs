/*
 * Configuration for the gPoint data type. The constructor turns the inherited multi-DB flag on and
 * fills dataTypeDataSetConfigs with one entry for each of nine data parts, but leaves the dataset
 * flag unset. Whether a part is a dataset is instead decided by this class's own GetIsDataSet
 * override, which treats every part except All as a dataset. All is also the only part given Nr
 * and the qpDatabaseLine processor. DataTypeInfoManager creates one instance by reflection, and
 * the other three overrides defer to BaseDataType.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gPointDataType : BaseDataType
    {
        /// <summary>
        /// Must stay public and parameterless, because DataTypeInfoManager builds the instance
        /// through GetConstructor with an empty type list.
        /// </summary>
        public gPointDataType()
        {
            Datatype = DataType.gPoint;
            // MultiDB is true here, as in gCycle. Dataset is not assigned in this constructor.
            this.MultiDB = true;
            // Three distinct settings appear. All maps to Nr with qpDatabaseLine. OnlyLevel maps
            // to NrCyclePart with qpDatabaseSet. The remaining seven parts map to NrCycle with
            // qpDatabaseSet. Example: DataPart.CH yields NrCycle and qpDatabaseSet.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseLine
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCyclePart,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = NrCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                };
        }

        /// <summary>
        /// Computed from the argument alone, without reading the Dataset field. DataPart.All gives
        /// false, and every other part, such as Cycle or IrRatio, gives true. This matches the
        /// table, where All is the only part using qpDatabaseLine rather than qpDatabaseSet.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            datapart != CyvaLix.Database.DataPart.All;

        /// <summary>
        /// Passes through to BaseDataType, with MultiDB set true in the constructor.
        /// </summary>
        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        /// <summary>
        /// The query processor id comes from BaseDataType. The table above is where qpDatabaseLine
        /// and qpDatabaseSet are assigned per part.
        /// </summary>
        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
