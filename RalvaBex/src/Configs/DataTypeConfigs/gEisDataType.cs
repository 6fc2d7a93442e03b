/*
 * Configuration for the gEIS data type. The constructor turns the inherited dataset flag on and
 * the multi-DB flag off, then fills dataTypeDataSetConfigs with one entry for each of nine data
 * parts. Every entry uses the qpEIS query processor. Only the line name parts vary: Nr for All,
 * PartCycle for OnlyLevel and Cycle for the other seven parts. DataTypeInfoManager builds a single
 * instance by reflection, and the four overrides defer to BaseDataType.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gEisDataType : BaseDataType
    {
        /// <summary>
        /// Must stay public and parameterless, because DataTypeInfoManager builds the instance
        /// through GetConstructor with an empty type list.
        /// </summary>
        public gEisDataType()
        {
            Datatype = DataType.gEIS;
            // Dataset on and MultiDB off is the same pair that gEisFit and gOsc set.
            MultiDB = false;
            Dataset = true;
            // Example: DataPart.Level maps to Cycle and qpEIS, and DataPart.OnlyLevel maps to
            // PartCycle and qpEIS. DataPart.All is the one part given Nr, whereas gEisFit gives
            // All Cycle. Changing the query processor for gEIS means editing all nine entries,
            // since each entry repeats it.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Cycle,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpEIS
                        }
                    },
                };
        }

        /// <summary>
        /// Passes through to BaseDataType. DataTypeInfoManager reaches it through a dynamic call on
        /// the cached instance.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        /// <summary>
        /// The line name parts come from BaseDataType. The table above is where this class sets a
        /// value per part.
        /// </summary>
        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
