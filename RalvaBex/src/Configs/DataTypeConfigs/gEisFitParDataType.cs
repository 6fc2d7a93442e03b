/*
 * Configuration for the gEISFitPar data type. The constructor turns both the inherited multi-DB
 * flag and the dataset flag off, then fills dataTypeDataSetConfigs with one entry for each of nine
 * data parts. Every entry holds the same pair, the Nr line name parts and the qpEISFitPar query
 * processor, so no data part is configured differently from another. DataTypeInfoManager builds
 * one instance by reflection, and the four overrides here pass straight through to BaseDataType.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gEisFitParDataType : BaseDataType
    {
        /// <summary>
        /// Must stay public and parameterless, because DataTypeInfoManager creates the instance
        /// through GetConstructor with an empty type list.
        /// </summary>
        public gEisFitParDataType()
        {
            Datatype = DataType.gEISFitPar;
            // gEisFitPar is the only class here that sets both flags false. gCycle also has
            // Dataset false but sets MultiDB true.
            MultiDB = false;
            Dataset = false;
            // Nine entries covering All, OnlyLevel, Cycle, Level, CH, DCH, ByChannel, OSC and
            // IrRatio, each with Nr and qpEISFitPar. A DataPart value not listed gets no
            // configuration from this class.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEISFitPar
                        }
                    },
                };
        }

        /// <summary>
        /// Passes through to BaseDataType. DataTypeInfoManager reaches this override through its
        /// dynamic call.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        /// <summary>
        /// The line name parts come from BaseDataType. The table above sets Nr for every listed
        /// part.
        /// </summary>
        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
