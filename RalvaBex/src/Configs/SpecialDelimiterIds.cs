/*
 * Names two special delimiters: sdTab is 0 and sdSpace is 1.
 */
namespace RalvaBex.Configs
{
    public enum SpecialDelimiterIds
    {
        sdTab,
        sdSpace,
    }
}
