/*
 * Lists ListValues as 3D check boxes that toggle on a single click, and reports the checked
 * entries as a list of strings. Actions run on every toggle.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class CheckedListBoxInput : InputControl
    {
        private readonly Control backgroundControl = new Control();
        private readonly CheckedListBox ListBox = new CheckedListBox();

        public CheckedListBoxInput(CheckedListBoxInputData inputControlData) : base(inputControlData)
        {
            BackColor = Color.White;
            Controls.Add(backgroundControl);
            backgroundControl.Controls.Add(ListBox);
            ListBox.CheckOnClick = true;
            ListBox.ThreeDCheckBoxes = true;
            this.variableName = inputControlData.VariableName;
            Format();
            // ItemCheck fires before the checked state changes, so actions are posted to run
            // after the change has been applied.
            ListBox.ItemCheck += (s, e) => ListBox.BeginInvoke(new MethodInvoker(() => ExecuteActions()));
            foreach (var value in inputControlData.ListValues)
            {
                ListBox.Items.Add(value);
            }
        }

        public override void Format()
        {
            base.Format();
            // Uses the same one-pixel inset as the check box control, leaving a white border
            // around the list.
            backgroundControl.Size = new Size(Size.Width - 2, Height - 2);
            backgroundControl.Left = 1;
            backgroundControl.Top = 1;
            ListBox.Size = new Size(backgroundControl.Width - 4, backgroundControl.Height);
            ListBox.Left = 4;
        }

        public override object GetResult()
        {
            // The cast to string holds because every item comes from the string ListValues; ToList
            // returns a new list, which is empty when nothing is checked.
            return ListBox.CheckedItems.Cast<string>().ToList();
        }


        public override void SetValue(object value)
        {
           
        }
    }
}
