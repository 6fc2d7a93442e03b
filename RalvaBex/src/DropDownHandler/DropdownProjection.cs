/*
 * Six projection choices: separate or combined, each also in dual and three-D forms.
 */
namespace RalvaBex.DropDownHandler
{
    public enum DropdownProjection
    {
        separate,
        combined,
        separatedual,
        combineddual,
        threeDseparate,
        threeDcombined
    }
}
