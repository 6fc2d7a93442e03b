/*
 * Seven plot styles, from Lines at 0 through Harmonics at 6.
 */
namespace RalvaBex.DropDownHandler
{
    public enum PlotTypeStyleTypes
    {
        Lines,
        LinesDots,
        Dots,
        Special,
        Special2,
        Sig,
        Harmonics
    }
}
