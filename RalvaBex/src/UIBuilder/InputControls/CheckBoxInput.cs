/*
 * Shows a check box on a grey panel inset inside a white control and reports the checked bool as
 * its result. SetValue takes a bool for the tick or a string for the label, and ignores other
 * types.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class CheckBoxInput : InputControl
    {
        private readonly Control backgroundControl = new Control();
        private readonly CheckBox CheckBox = new CheckBox();

        public CheckBoxInput(CheckBoxInputData inputControlData) : base(inputControlData)
        {
            BackColor = Color.White;
            Controls.Add(backgroundControl);
            backgroundControl.Controls.Add(CheckBox);
            backgroundControl.BackColor = Color.LightGray;
            CheckBox.Text = inputControlData.DefaultValue;
            CheckBox.Checked = inputControlData.InitialCheckedValue;
            CheckBox.ForeColor = Color.Black;
            this.variableName = inputControlData.VariableName;
            Format();
            // Attached after the initial state is set, so InitialCheckedValue fires no actions;
            // later SetValue(bool) calls that change the tick do fire them.
            CheckBox.CheckedChanged += (s, e) => ExecuteActions();
        }

        public override void Format()
        {
            base.Format();
            // A one-pixel inset leaves a white border: at 200x23 the panel is 198x21 at (1,1) and
            // the box is 194 wide from left 4.
            backgroundControl.Size = new Size(Size.Width - 2, Height - 2);
            backgroundControl.Left = 1;
            backgroundControl.Top = 1;
            CheckBox.Size = new Size(backgroundControl.Width - 4, backgroundControl.Height);
            CheckBox.Left = 4;
        }

        public override object GetResult()
        {
            return CheckBox.Checked;
        }

        public override void SetValue(dynamic value)
        {
            if (value is bool)
            {
                CheckBox.Checked = value;
            }
            if (value is string)
            {
                CheckBox.Text = value;
            }
        }
    }
}
