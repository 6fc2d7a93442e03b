/*
 * Wraps a WinForms Button as an input control whose value is its caption. The caption comes from
 * DefaultValue and can be replaced by SetValue, and every registered action receives it when the
 * button is clicked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class ButtonInput : InputControl
    {
        private readonly Button Button = new Button();
        public ButtonInput(ButtonInputData inputControlData) : base(inputControlData)
        {
            Controls.Add(Button);
            Button.Text = inputControlData.DefaultValue;
            Button.BackColor = Color.LightGray;
            this.variableName = inputControlData.VariableName;
            Format();
            // Subscribed last, so setting the initial caption above triggers no actions.
            Button.Click += (s, e) => ExecuteActions();
        }

        public override void Format()
        {
            base.Format();
            Button.Size = new Size(this.Size.Width, this.Height);
        }

        public override object GetResult()
        {
            return Button.Text;

        }

        public override void SetValue(dynamic value)
        {
            if (value is string)
            {
                Button.Text = value;
            }
        }
    }
}
