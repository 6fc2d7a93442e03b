/*
 * Definition for a radio button group; its list values and default come from the shared input
 * settings.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class RadioButtonInputData : InputControlData
    {
        public override InputControlType InputControlType => InputControlType.RadioButtonInput;
    }
}
