/*
 * Configuration for the gOsc data type. The constructor turns the inherited dataset flag on and
 * the multi-DB flag off, then fills dataTypeDataSetConfigs with one entry for each of nine data
 * parts. Every entry uses the qpOsc query processor. The line name parts are CycleFreq for All and
 * Cycle, and PartCycleFreq for the other seven parts. DataTypeInfoManager creates one instance by
 * reflection and reuses it, and the four overrides only call the BaseDataType versions.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gOscDataType : BaseDataType
    {
        /// <summary>
        /// Must stay public and parameterless, because DataTypeInfoManager invokes it through
        /// GetConstructor with an empty type list.
        /// </summary>
        public gOscDataType()
        {
            Datatype = DataType.gOsc;
            // Same flag pair as gEis and gEisFit: MultiDB off, Dataset on.
            MultiDB = false;
            Dataset = true;
            // Example: DataPart.Cycle maps to CycleFreq and qpOsc, while DataPart.Level maps to
            // PartCycleFreq and qpOsc. gOsc is the only class here whose line name parts differ
            // between the Cycle part and the Level part. Each entry repeats qpOsc, so changing the
            // processor means editing all nine.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = CycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = CycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                };
        }

        /// <summary>
        /// Passes through to BaseDataType. DataTypeInfoManager reaches it dynamically on the cached
        /// gOsc instance.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        /// <summary>
        /// The query processor id comes from BaseDataType. The table above assigns qpOsc to every
        /// listed part.
        /// </summary>
        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
