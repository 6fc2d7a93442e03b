/*
 * Data for a check box; InitialCheckedValue sets whether the box starts ticked, and it is unticked
 * by default.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class CheckBoxInputData : InputControlData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.CheckBoxInput;
            }
        }
        public bool InitialCheckedValue = false;
    }
}
