/*
 * An integer input made of a caption on the left and a numeric spinner on the right, both on a
 * light grey background inset one pixel from this control. The spinner's range and start value
 * come from the data, and every value change runs the control's actions.
 */
using System.Windows.Forms;
using System.Drawing;

namespace RalvaBex.UIBuilder.InputControls
{
    public class NumberUpDownInputControl : InputControl
    {
        readonly Control backgroundControl = new Control();
        readonly Label TextLabel = new Label();
        readonly NumericUpDown NumericUpDown = new NumericUpDown();

        public NumberUpDownInputControl(NumberUpDownInputControlData inputControlData) : base(inputControlData) {
            this.BackColor = Color.White;

            this.Controls.Add(backgroundControl);
            backgroundControl.Controls.Add(NumericUpDown);
            this.BackColor = Color.Black;
            backgroundControl.Controls.Add(TextLabel);

            TextLabel.Text = inputControlData.DefaultValue;
            backgroundControl.BackColor = Color.LightGray;
            // Minimum and Maximum are set before Value, so the start value is checked against the
            // configured range; an out-of-range start value throws.
            NumericUpDown.Minimum = inputControlData.MinValue;
            NumericUpDown.Maximum = inputControlData.MaxValue;
            NumericUpDown.Value = inputControlData.StartValue;
            this.variableName = inputControlData.VariableName;

            Format();

            // The handler is attached after the start value and Format are applied, so building
            // the control does not run actions.
            NumericUpDown.ValueChanged += (s, e) => {
                ExecuteActions();
            };
        }
        
        public override void Format() {
            base.Format();

            backgroundControl.Size = new Size(Size.Width - 2, Height - 2);
            backgroundControl.Left = 1;
            backgroundControl.Top = 1;

            TextLabel.Size = new Size((int)((Size.Width-4) * 0.5), Height - 4);
            TextLabel.Left = 2;
            TextLabel.Top = 2;

            // The spinner takes half of the background width minus four and starts at that same
            // offset; a background 200 wide gives a spinner 98 wide at left 98.
            NumericUpDown.Size = new Size((backgroundControl.Width-4) / 2, backgroundControl.Height - 4);
            NumericUpDown.Left = (backgroundControl.Width - 4) / 2;
        }

        public override object GetResult() {
            // The decimal value is cast to int, dropping any fraction.
            return (int)NumericUpDown.Value;
        }

        /// <summary>
        /// Strings go to the Text property and ints go to Value; other types are ignored.
        /// </summary>
        public override void SetValue(object value) {
            if (value is string) { NumericUpDown.Text = (string)value; }
            if (value is int) {
                int iValue = (int)value;
                NumericUpDown.Value = iValue;
            }
        }
    }
}
