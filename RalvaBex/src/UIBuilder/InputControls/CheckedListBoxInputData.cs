/*
 * Marks data as a checked list; its entries come from the inherited ListValues field.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class CheckedListBoxInputData : InputControlData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.CheckedInputListBox;
            }
        }
    }
}
