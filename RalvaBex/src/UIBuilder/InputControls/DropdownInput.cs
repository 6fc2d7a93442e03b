/*
 * A read-only drop-down filled from ListValues that returns the selected item, or null while none
 * is selected; actions run on each selection change.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class DropdownInput : InputControl
    {
        private readonly ComboBox ComboBox = new ComboBox();
        public double Margins = 0.1;

        public DropdownInput(DropwdownInputData inputControlData) : base(inputControlData)
        {
            Controls.Add(ComboBox);
            ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (var value in inputControlData.ListValues)
            {
                ComboBox.Items.Add(value);
            }
            // Runs before the handler is attached, so the initial selection triggers no actions.
            ComboBox.Text = inputControlData.DefaultValue;
            Margins = inputControlData.Margins;
            this.variableName = inputControlData.VariableName;
            Format();
            ComboBox.SelectedValueChanged += (s, e) => ExecuteActions();
        }

        public override void Format()
        {
            base.Format();
            // Margins is a fraction of the width on each side: at width 200 and 0.1 the box is 160
            // wide at left 20; a value of 0.5 leaves no width.
            ComboBox.Size = new Size((int)(Size.Width * (1.0 - 2.0 * Margins)), Height);
            ComboBox.Left = (int)(Size.Width * Margins);
        }

        public override object GetResult()
        {
            return ComboBox.SelectedItem;
        }
    }
}
