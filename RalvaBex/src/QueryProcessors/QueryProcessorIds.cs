/*
 * Eight query processor ids; qpError is 0, so a default value reads as the error id.
 */
namespace RalvaBex.QueryProcessors
{
    public enum QueryProcessorIds
    {
        qpError,
        qpDatabaseLine,
        qpDatabaseSet,
        qpOsc,
        qpEISFitPar,
        qpEISFit,
        qpEIS,
        RawData
    }

}
