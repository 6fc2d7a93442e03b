/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
namespace RalvaBex.DropDownHandler
{
    class PopupCombo
    {
        public PopupCombo()
        {
        }
    }
}
