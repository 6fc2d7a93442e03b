/*
 * Keys for five string settings, from Path at 0 to MeasurementPath at 4.
 */
namespace RalvaBex.Configs
{
    public enum StringEnum
    {
        Path,
        HelpFile,
        WorkspaceFile,
        SubKey,
        MeasurementPath
    }
}
