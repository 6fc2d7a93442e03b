/*
 * Picks whether a colour applies as the foreground (0) or the background (1).
 */
namespace RalvaBex.Configs
{
    public enum ColourType
    {
        ForeColour,
        BackColour
    }
}
