/*
 * Marks data as a button so UIUtils.Create builds a ButtonInput from it.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class ButtonInputData : InputControlData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.ButtonInput;
            }
        }
    }
}
