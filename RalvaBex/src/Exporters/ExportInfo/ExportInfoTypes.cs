/*
 * Five export info kinds, starting with eitError at 0.
 */
namespace RalvaBex.Exporters.ExportInfo
{
    public enum ExportInfoTypes
    {
        eitError,
        eitColumn,
        eitQuery,
        eitOsc,
        eitFit
    }
}
