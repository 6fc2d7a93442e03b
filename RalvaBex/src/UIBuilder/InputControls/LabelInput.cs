/*
 * A read-only label input. Its shown text starts as the data's DefaultValue, and GetResult returns
 * whatever text is displayed, including text later set through SetValue.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class LabelInput : InputControl
    {
        private readonly Label TextLabel = new Label();

        public LabelInput(LabelInputData inputControlData) : base(inputControlData) {
            Controls.Add(TextLabel);
            TextLabel.Text = inputControlData.DefaultValue;
            // Keeps the current font family but fixes the size at 8 points.
            TextLabel.Font = new Font(TextLabel.Font.FontFamily, 8);
            variableName = inputControlData.VariableName;

            Width = inputControlData.Width;
            Height = inputControlData.Height;
            
            Format();
        }

        public override void Format() {
            base.Format();
            TextLabel.Size = new Size(Size.Width, Height);
        }

        public override object GetResult() {
            return TextLabel.Text;
        }

        /// <summary>
        /// Values that are not strings are ignored and leave the text unchanged.
        /// </summary>
        public override void SetValue(object value) {
            if (value is string) { TextLabel.Text = (string)value; }
        }
    }
}
