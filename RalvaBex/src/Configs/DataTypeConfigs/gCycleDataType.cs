/*
 * Configuration for the gCycle data type. The constructor turns the inherited multi-DB flag on and
 * the dataset flag off, then fills dataTypeDataSetConfigs with one entry for each of nine data
 * parts. Every entry holds the same pair, the Nr line name parts and the qpDatabaseSet query
 * processor, so the data part chosen changes neither value. DataTypeInfoManager creates a single
 * instance by reflection and reuses it, and the four overrides here only pass through to
 * BaseDataType.
 */
namespace RalvaBex.Configs.DataTypeConfigs
{
    public class gCycleDataType : BaseDataType
    {
        /// <summary>
        /// This constructor must stay public and parameterless, because DataTypeInfoManager builds
        /// the instance through GetConstructor with an empty type list and invokes it with no
        /// arguments.
        /// </summary>
        public gCycleDataType()
        {
            Datatype = DataType.gCycle;
            // MultiDB is true here, as in gPoint. The other four configuration classes set it
            // false.
            this.MultiDB = true;
            // Dataset is false here, as in gEisFitPar. gEis, gEisFit and gOsc set it true, while
            // gPoint leaves it unset and overrides GetIsDataSet instead.
            Dataset = false;
            // Keyed by data part, with entries for All, OnlyLevel, Cycle, Level, CH, DCH,
            // ByChannel, OSC and IrRatio. A DataPart value not listed here gets no configuration
            // from this class, so a new part needs an entry here and in each sibling class.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.All,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OnlyLevel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Cycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Level,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.CH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.DCH,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.ByChannel,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.OSC,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrRatio,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = Nr,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpDatabaseSet
                        }
                    },
                };
        }

        /// <summary>
        /// Passes straight through to BaseDataType. DataTypeInfoManager reaches this override
        /// through its dynamic call after looking up the cached gCycle instance.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        /// <summary>
        /// MultiDB was set true in the constructor. The result itself comes from BaseDataType.
        /// </summary>
        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
