/*
 * Builds a container's child controls from a list of data objects, choosing the control class from
 * each item's InputControlType and recursing into nested containers. Layout is suspended for the
 * whole build, and each item is added under its VariableName. Initial values are applied only
 * after all controls exist, and the panel is then formatted to its parent's width.
 */
using RalvaBex.UIBuilder.InputControls;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder
{
    public static class UIUtils
    {
        public static void Create(InputControlContainer panel, List<InputControlData> inputcontroldata, bool clear = false)
        {
            // With no initial values, an empty dictionary is passed, so ApplyInitialValues still
            // runs but receives nothing.
            Create(panel, inputcontroldata, new Dictionary<string, dynamic>(), clear);
        }
        public static void Create(InputControlContainer panel, List<InputControlData> inputcontroldata, Dictionary<string, dynamic> initialValues, bool clear = false)
        {
            panel.SuspendLayout();
            // Without clear, existing controls are kept. Nested containers always clear, and a
            // collapsible container keeps its header because its ClearControls re-adds it.
            if (clear)
            {
                panel.ClearControls();
            }
            foreach (var inputControlData in inputcontroldata)
            {
                // An item whose type matches no branch, such as Undefined, is skipped. The as
                // casts depend on the data class matching its type; a mismatch passes null into
                // the control constructor, where InputControl reads its Width.
                if (inputControlData.InputControlType == InputControlType.StringTextBoxInput)
                {
                    panel.AddControl(new StringTextBoxInput(inputControlData as StringTextBoxInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.DropdownInput)
                {
                    panel.AddControl(new DropdownInput(inputControlData as DropwdownInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.RadioButtonInput)
                {
                    panel.AddControl(new RadioButtonInput(inputControlData as RadioButtonInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.HeaderInput)
                {
                    panel.AddControl(new HeaderInput(inputControlData as HeaderInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.CheckBoxInput)
                {
                    panel.AddControl(new CheckBoxInput(inputControlData as CheckBoxInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.ButtonInput)
                {
                    panel.AddControl(new ButtonInput(inputControlData as ButtonInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.NumberUpDown)
                {
                    panel.AddControl(new NumberUpDownInputControl(inputControlData as NumberUpDownInputControlData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.CheckedInputListBox)
                {
                    panel.AddControl(new CheckedListBoxInput(inputControlData as CheckedListBoxInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.LabelInput)
                {
                    panel.AddControl(new LabelInput(inputControlData as LabelInputData), inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.Container)
                {
                    InputControlContainer container = new InputControlContainer(inputControlData as InputControlContainerData);
                    // Children are built into the new container before it is added to panel, and
                    // they share the same initialValues dictionary.
                    UIUtils.Create(container, (inputControlData as InputControlContainerData).containerControls, initialValues, true);
                    panel.AddControl(container, inputControlData.VariableName);
                }
                else if (inputControlData.InputControlType == InputControlType.CollapseContainer)
                {
                    CollapseableInputControlContainer container = new CollapseableInputControlContainer(inputControlData as CollapseableInputControlContainerData);
                    UIUtils.Create(container, (inputControlData as CollapseableInputControlContainerData).containerControls, initialValues, true);
                    panel.AddControl(container, inputControlData.VariableName);
                }
            }
            // Runs after the loop, so every control created above already exists when values are
            // applied.
            panel.ApplyInitialValues(initialValues);
            panel.ResumeLayout();
            // Skipped when the panel has no parent; with a parent 400 wide, the panel is formatted
            // to 385.
            if (panel.Parent != null)
            {
                //needed because scrollbars add to width
                panel.Format(panel.Parent.Width - 15);
            }
        }
    }
}
