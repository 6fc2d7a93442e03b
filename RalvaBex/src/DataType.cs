/*
 * Data type identifiers; DataTypeInfoManager maps every one except gError.
 */
namespace RalvaBex
{
    public enum DataType
    {
        gError,
        gPoint,
        gEIS,
        gEISFit,
        gCycle,
        gOsc,
        gEISFitPar,
    }
}
