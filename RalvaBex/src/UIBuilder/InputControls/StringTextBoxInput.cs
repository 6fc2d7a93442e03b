/*
 * A text input with a caption on the left and a text box on the right, built in the Initialize
 * override rather than in the constructor body. Field initializers run before any base
 * constructor, so the label and box already exist when that override runs. Every text change runs
 * the control's actions, and the typed text is the result.
 */
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class StringTextBoxInput : InputControl
    {
        readonly Label TextLabel = new Label();
        readonly TextBox TextBox = new TextBox();

        public StringTextBoxInput(StringTextBoxInputData inputControlData) : base(inputControlData) { }

        protected override void Initialize(InputControlData inputControlData) {
            base.Initialize(inputControlData);

            this.Controls.Add(TextLabel);
            this.Controls.Add(TextBox);

            // LabelText is read only when the data is a text box definition; any other data leaves
            // the caption empty.
            if (inputControlData is StringTextBoxInputData) {
                TextLabel.Text = (inputControlData as StringTextBoxInputData).LabelText;
            }
            TextBox.Text = inputControlData.DefaultValue;
            variableName = inputControlData.VariableName;

            Width = inputControlData.Width;
            Height = inputControlData.Height;

            Format();

            // Attached after the default text is set, so the initial value does not run actions.
            TextBox.TextChanged += (s, e) => {
                ExecuteActions();
            };
        }

        public override void Format() {
            SuspendLayout();
            base.Format();
            // The caption takes 30 percent of the width and the box 70 percent, placed right after
            // the caption; at width 250 that is 75 and 175.
            TextLabel.Size = new System.Drawing.Size((int)(Size.Width * 0.3), Height);

            TextBox.Left = TextLabel.Width;
            TextBox.Size = new System.Drawing.Size((int)(Size.Width * 0.7), Height);
            ResumeLayout();
        }

        public override object GetResult() {
            return TextBox.Text;
        }

        public void SetText(string text) {
            this.TextBox.Text = text;
        }

        /// <summary>
        /// Values that are not strings are ignored.
        /// </summary>
        public override void SetValue(object value) {
            if (value is string) { TextBox.Text = (string)value; }
        }
    }
}
