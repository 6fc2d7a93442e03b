/*
 * Maps each DataType value to a configuration class and answers four questions about it for
 * DataTypeInfoManager's callers: whether a data part counts as a dataset, the multi-DB flag, the
 * line name parts and the query processor id. Each class is created lazily by reflection on first
 * request and cached. Each public method first resolves that shared object through
 * GetDataTypeObject, then calls the method of the same name on it.
 */
using System;
using System.Collections.Generic;

namespace RalvaBex.Configs.DataTypeConfigs
{
    internal static class DataTypeInfoManager
    {
        /// <summary>
        /// Cache holding one instance per DataType. It is filled on first use and then shared by
        /// every later call for the life of the process.
        /// </summary>
        private static readonly Dictionary<DataType, BaseDataType> CreatedTypeDictionaries = new Dictionary<DataType, BaseDataType>();

        /// <summary>
        /// Six of the seven DataType values have a class here. gError has none, so any lookup for
        /// it throws KeyNotFoundException, both in GetDataTypeObject and in the casts below.
        /// </summary>
        private static readonly
            Dictionary<DataType, Type> DataTypeToTypeDictionary =
                new Dictionary<DataType, Type>
                {
                    { DataType.gPoint, typeof(gPointDataType) },
                    { DataType.gEIS, typeof(gEisDataType) },
                    { DataType.gEISFit, typeof(gEisFitDataType) },
                    { DataType.gCycle, typeof(gCycleDataType) },
                    { DataType.gOsc, typeof(gOscDataType) },
                    { DataType.gEISFitPar, typeof(gEisFitParDataType) },
                };

        private static BaseDataType GetDataTypeObject(DataType dataType)
        {
            if (CreatedTypeDictionaries.ContainsKey(dataType)) return CreatedTypeDictionaries[dataType];
            // Builds the instance through the mapped class's public parameterless constructor,
            // which every class listed above declares. It is stored before being returned, so the
            // next call for the same DataType takes the early return above.
            CreatedTypeDictionaries.Add(
                dataType,
                DataTypeToTypeDictionary[dataType].GetConstructor(new Type[0]).Invoke(new object[0]) as
                    BaseDataType);
            return CreatedTypeDictionaries[dataType];
        }

        internal static bool GetIsDataSet(DataType dataType, CyvaLix.Database.DataPart dataPart)
        {
            // The cached object is cast to its mapped class, and the call below is bound at run
            // time through dynamic, so the concrete class's override runs.
            dynamic dataTypeObj =
                Convert.ChangeType(GetDataTypeObject(dataType), DataTypeToTypeDictionary[dataType]);

            var booleanResult = dataTypeObj.GetIsDataSet(dataPart);

            return booleanResult;
        }

        internal static bool GetIsMultiDB(DataType dataType)
        {
            dynamic dataTypeObj =
                Convert.ChangeType(GetDataTypeObject(dataType), DataTypeToTypeDictionary[dataType]);

            var booleanResult = dataTypeObj.GetIsMultiDB();

            return booleanResult;
        }

        internal static LineNamePart[] GetLineNameParts(DataType dataType, CyvaLix.Database.DataPart dataPart)
        {
            dynamic dataTypeObj =
                Convert.ChangeType(GetDataTypeObject(dataType), DataTypeToTypeDictionary[dataType]);

            var booleanResult = dataTypeObj.GetLineNameParts(dataPart);

            return booleanResult;
        }

        internal static QueryProcessors.QueryProcessorIds GetQueryProcessorId(DataType dataType, CyvaLix.Database.DataPart dataPart)
        {
            dynamic dataTypeObj =
                Convert.ChangeType(GetDataTypeObject(dataType), DataTypeToTypeDictionary[dataType]);

            var booleanResult = dataTypeObj.GetQueryProcessorId(dataPart);

            return booleanResult;
        }
    }
}
