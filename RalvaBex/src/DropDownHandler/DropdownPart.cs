/*
 * Five parts that match SelectPartType member for member, so their numeric values line up.
 */
namespace RalvaBex.DropDownHandler
{
    public enum DropdownPart
    {
        all,
        task,
        cycle,
        CHpart,
        DCHpart
    }
}
