namespace RalvaBex.UIBuilder.InputControls
{
    /// <summary>
    /// Describes a DropdownInput; ListValues supplies the items and DefaultValue the preselected
    /// one.
    /// </summary>
    public class DropwdownInputData : InputControlData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.DropdownInput;
            }
        }
        public double Margins = 0.1; //Margin as ratio based on control width
    }
}
