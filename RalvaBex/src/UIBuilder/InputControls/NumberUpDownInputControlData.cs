/*
 * Definition for a numeric spinner input, giving its start value and a range that defaults to 0
 * through 100.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class NumberUpDownInputControlData : InputControlData
    {
        public override InputControlType InputControlType => InputControlType.NumberUpDown;

        public bool InitialCheckedValue;
        public int StartValue;
        public int MinValue;
        public int MaxValue = 100;
    }
}
