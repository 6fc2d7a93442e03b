/*
 * Definition for a label input, adding a label text field to the shared input settings.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class LabelInputData : InputControlData
    {
        public override InputControlType InputControlType => InputControlType.LabelInput;

        public string LabelText = "";
    }
}
