/*
 * Lists seven dark-mode colour slots, numbered implicitly from DarkModeBackColour at 0 to
 * DarkModeGridHoverColour at 6.
 */
namespace RalvaBex.Configs
{
    public enum ColourEnum
    {
        DarkModeBackColour,
        DarkModeTextColour,
        DarkModeGridHeaderBackColour,
        DarkModeGridHeaderTextColour,
        DarkModeGridBackColour,
        DarkModeGridTextColour,
        DarkModeGridHoverColour
    }
}
