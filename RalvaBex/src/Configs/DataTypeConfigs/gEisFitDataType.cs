/*
 * Configuration for the gEISFit data type. The constructor turns the inherited dataset flag on and
 * the multi-DB flag off, then fills dataTypeDataSetConfigs with one entry for each of nine data
 * parts. Every entry uses the qpEISFit query processor. The line name parts are PartCycle for
 * OnlyLevel and Cycle for all eight other parts, including All. DataTypeInfoManager creates one
 * instance by reflection and caches it, and the four overrides only call the BaseDataType
 * versions.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gEisFitDataType : BaseDataType
    {
        /// <summary>
        /// Must stay public and parameterless, because DataTypeInfoManager invokes the constructor
        /// it finds through GetConstructor with an empty type list.
        /// </summary>
        public gEisFitDataType()
        {
            Datatype = DataType.gEISFit;
            // Same flag pair as gEis and gOsc: MultiDB off, Dataset on.
            MultiDB = false;
            Dataset = true;
            // Example: DataPart.All maps to Cycle and qpEISFit, where gEis maps All to Nr.
            // DataPart.OnlyLevel is the single part given PartCycle. Each entry repeats the query
            // processor, so changing it means editing all nine entries.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFit
                        }
                    },
                };
        }

        /// <summary>
        /// Passes through to BaseDataType. DataTypeInfoManager reaches it dynamically after
        /// resolving the cached gEISFit instance.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        /// <summary>
        /// The query processor id comes from BaseDataType. The table above assigns qpEISFit to
        /// every listed part.
        /// </summary>
        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
