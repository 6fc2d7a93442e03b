/*
 * Data for a header; HoverChange enables teal hover colouring on the label and defaults to off.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class HeaderInputData : InputControlData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.HeaderInput;
            }
        }
        public string LabelText = "";
        public bool HoverChange = false;
    }
}
