/*
 * Definition for a text box input, adding the caption text shown to the left of the box.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class StringTextBoxInputData : InputControlData
    {
        public override InputControlType InputControlType => InputControlType.StringTextBoxInput;

        public string LabelText = "";
    }
}
