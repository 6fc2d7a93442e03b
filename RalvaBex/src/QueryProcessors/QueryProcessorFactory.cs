/*
 * Maps a processor id to a processor class and hands out one lazily built instance per id. Each
 * instance is created by reflection through the constructor that takes a ProcessHandler. The
 * handler only matters on the first request for an id, since later calls return the cached
 * instance and ignore it. An unknown id gives null.
 */
using System;
using System.Collections.Generic;
using RalvaBex.Handlers;
using RalvaBex.QueryHandling.QueryProcessors;

namespace RalvaBex.QueryProcessors
{
    public static class QueryProcessorFactory
    {
        /// <summary>
        /// GetConstructor with these types finds only a public constructor taking exactly one
        /// ProcessHandler, so every class in ClassList needs one.
        /// </summary>
        private static readonly Type[] ConstructorTypes = new Type[] { typeof(ProcessHandler) };

        private static readonly Dictionary<QueryProcessorIds, Type> ClassList = new Dictionary<QueryProcessorIds, Type>()
        {
            {QueryProcessorIds.qpDatabaseLine,  typeof(DatabaseSetQueryProcessor)},
            {QueryProcessorIds.qpDatabaseSet, typeof(DatabaseSetQueryProcessor)},
            {QueryProcessorIds.qpOsc, typeof(OscQueryProcessor)},
            {QueryProcessorIds.qpEISFitPar, typeof(EISFitParProcessor)},
            {QueryProcessorIds.qpEISFit, typeof(EISProcessor)},
            {QueryProcessorIds.qpEIS, typeof(EISProcessor)},
        };

        /// <summary>
        /// The cache is keyed by id rather than by type, so ids that share a class each get their
        /// own instance.
        /// </summary>
        private static readonly Dictionary<QueryProcessorIds, BaseQueryProcessor> InstanceList = new Dictionary<QueryProcessorIds, BaseQueryProcessor>();

        internal static BaseQueryProcessor GetQueryProcessor(QueryProcessorIds queryProcessorId, ProcessHandler ProcessHandler)
        {
            BaseQueryProcessor ret = null;
            if (ClassList.ContainsKey(queryProcessorId))
            {
                if (!InstanceList.ContainsKey(queryProcessorId))
                {
                    var constructor = ClassList[queryProcessorId].GetConstructor(ConstructorTypes);
                    InstanceList.Add(queryProcessorId, (BaseQueryProcessor)constructor.Invoke(new object[] { ProcessHandler }));
                }
                ret = InstanceList[queryProcessorId];
            }

            return ret;
        }
    }
}
