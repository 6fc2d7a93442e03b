/*
 * Switches the dropdown between Basic (0) and Multicycle (1) modes.
 */
namespace RalvaBex.DropDownHandler
{
    public enum DropdownMode
    {
        Basic,
        Multicycle
    }
}
