/*
 * Five basic show choices, with Default at 0, then EI, IE, tI and tE.
 */
namespace RalvaBex.DropDownHandler
{
    public enum DropdownShowBasic
    {
        Default,
        EI,
        IE,
        tI,
        tE
    }
}
