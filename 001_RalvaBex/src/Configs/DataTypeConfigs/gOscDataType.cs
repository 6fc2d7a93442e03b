namespace RalvaBex.Configs.DataTypeConfigs
{
    /// <summary>
    /// Oscilloscope traces come from a single database and form a data set. Every line name
    /// includes the frequency.
    /// </summary>
    public class gOscDataType : BaseDataType
    {
        public gOscDataType()
        {
            Datatype = DataType.gOsc;
            MultiDB = false;
            Dataset = true;
            // Running and LastCycle use CycleFreq, and every other part uses PartCycleFreq. The
            // frequency keeps apart traces that share a cycle.
            dataTypeDataSetConfigs =
                new System.Collections.Generic.Dictionary<CyvaLix.Database.DataPart, BaseDataType.BaseDataTypeDataPartConfig>
                {
                    {
                        CyvaLix.Database.DataPart.Running,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = CycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.PartAndCycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.LastCycle,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = CycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.LockPreviousParts,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Part1,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.Part2,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrOn,
                        new BaseDataType.BaseDataTypeDataPartConfig
                        {
                            LineNameParts = PartCycleFreq,
                            QueryProcessorId = global::RalvaBex.QueryProcessors.QueryProcessorIds.qpOsc
                        }
                    },
                    {
                        CyvaLix.Database.DataPart.IrOff,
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
        /// These forward to the base class, so the constructor settings decide the results.
        /// </summary>
        public override bool GetIsDataSet(CyvaLix.Database.DataPart datapart) =>
            base.GetIsDataSet(datapart);

        /// <summary>
        /// False, so traces are read from a single database.
        /// </summary>
        public override bool GetIsMultiDB() => base.GetIsMultiDB();

        public override LineNamePart[] GetLineNameParts(CyvaLix.Database.DataPart dataPart) =>
            base.GetLineNameParts(dataPart);

        public override global::RalvaBex.QueryProcessors.QueryProcessorIds GetQueryProcessorId(
            CyvaLix.Database.DataPart dataPart) => base.GetQueryProcessorId(dataPart);
    }
}
