/*
 * Twelve input control kinds, from Undefined at 0 to LabelInput at 11, including two container
 * kinds.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public enum InputControlType
    {
        Undefined,
        Container,
        CollapseContainer,
        StringTextBoxInput,
        DropdownInput,
        RadioButtonInput,
        CheckBoxInput,
        HeaderInput,
        ButtonInput,
        NumberUpDown,
        CheckedInputListBox,
        LabelInput
    }
}
