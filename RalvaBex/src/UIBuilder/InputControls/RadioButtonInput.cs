/*
 * A vertical group of radio buttons, one for each entry in the data's list values, stacked at a
 * fixed row height; the text of the chosen entry is the result.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class RadioButtonInput : InputControl

    {
        readonly List<RadioButton> RadioButtons = new List<RadioButton>();
        /// <summary>
        /// Text of the last clicked button or of the default entry; it stays empty if no entry
        /// matches the default and nothing is clicked.
        /// </summary>
        string SelectedButton = "";
        readonly int controlHeight;

        public RadioButtonInput(RadioButtonInputData inputControlData) : base(inputControlData) {
            controlHeight = inputControlData.Height;

            for (int index = 0; index < inputControlData.ListValues.Count; index++) {
                string item = inputControlData.ListValues[index];
                RadioButton rb = new RadioButton() {
                    Text = item,
                    Top = index * inputControlData.Height
                };
                // Each lambda captures its own item, declared inside the loop, so a click records
                // that button's text.
                rb.Click += (s, e) => {
                    SelectedButton = item;
                };

                // If several entries equal DefaultValue, SelectedButton ends up holding the last
                // of them.
                if (inputControlData.DefaultValue == item) {
                    rb.Checked = true;
                    SelectedButton = item;
                }

                this.Controls.Add(rb);
            }
            this.variableName = inputControlData.VariableName;
            Format();
        }

        /// <summary>
        /// Restacks the rows by child index and gives each the full width; the height becomes row
        /// height times the button count, so 4 buttons at 20 pixels give 80.
        /// </summary>
        public override void Format() {
            base.Format();
            for (int index = 0; index < this.Controls.Count; index++) {
                this.Controls[index].Top = index * controlHeight;
                this.Controls[index].Width = this.Size.Width;
            }
            this.Height = controlHeight * this.Controls.Count;
        }

        public override object GetResult() {
            return SelectedButton;
        }

        public override void SetValue(object value) {
            
        }
    }
}
