/*
 * A modal dialog in which the user chooses, for the X axis and for the left and right Y axes,
 * either automatic scaling or a manual min/max range. The ShowDialog overload fills the six
 * numeric inputs with the current ranges, waits until the form closes, and turns the outcome into
 * a ManualScalingInput. On OK it reads the check boxes and inputs; on any other result it asks for
 * automatic scaling everywhere. Each Automatic/Manual pair is kept mutually exclusive by its two
 * CheckedChanged handlers, which also enable or disable that axis's inputs.
 */
using System;
using System.Windows.Forms;

namespace RalvaBex.Panels.StandAlonePanels
{
    public partial class ManualScalingInputForm : Form
    {
        /// <summary>
        /// The dialog's result. A min/max pair is filled only when its AutoScale flag is false; for
        /// automatic axes both values stay null.
        /// </summary>
        public class ManualScalingInput
        {
            public double? MinX;
            public double? MaxX;
            public double? MinYLeft;
            public double? MaxYLeft;
            public double? MinYRight;
            public double? MaxYRight;
            public bool AutoScaleYLeft;
            public bool AutoScaleYRight;
            public bool AutoScaleX;
        }

        /// <summary>
        /// Checking the Manual boxes runs their CheckedChanged handlers, so every axis starts in
        /// manual mode with its inputs enabled and its Automatic box cleared.
        /// </summary>
        public ManualScalingInputForm()
        {
            InitializeComponent();

            ManualXCheckBox.Checked = true;
            ManualYLeftCheckBox.Checked = true;
            ManualYRightCheckBox.Checked = true;

            // With these results set, clicking either button closes the modal dialog and makes
            // ShowDialog return that value; AcceptButton and CancelButton below map Enter and Esc
            // to the same buttons.
            DiscardButton.DialogResult = DialogResult.Cancel;
            SaveButton.DialogResult = DialogResult.OK;

            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;

            AcceptButton = SaveButton;
            CancelButton = DiscardButton;
            Text = "Manual Rescale";
        }

        /// <summary>
        /// Each value must lie within its control's Minimum and Maximum, or setting Value throws:
        /// -100000 to 100000000 for X, and -10000 to 10000 for both Y axes.
        /// </summary>
        public ManualScalingInput ShowDialog(double currentMinX, double currentMaxX,  double currentMinYLeft, double currentMaxYLeft, double currentMinYRight, double currentMaxYRight)
        {
            MinXInput.Value = (decimal)currentMinX;
            MaxXInput.Value = (decimal)currentMaxX;
            MinYLeftInput.Value = (decimal)currentMinYLeft;
            MaxYLeftInput.Value = (decimal)currentMaxYLeft;
            MinYRightInput.Value = (decimal)currentMinYRight;
            MaxYRightInput.Value = (decimal)currentMaxYRight;

            // Any result other than OK, including closing the window from its title bar, gives
            // automatic scaling on all three axes with no ranges.
            var returnValue = new ManualScalingInput {AutoScaleX = true, AutoScaleYLeft = true, AutoScaleYRight = true};

            var dialogResult = ShowDialog();

            if(dialogResult != DialogResult.OK)
            {
                return returnValue;
            }

            return ReturnSuccesResult();
        }

        /// <summary>
        /// Each axis is read on its own from its Automatic box; an unchecked Automatic box means
        /// manual, and the two inputs are converted from decimal to double.
        /// </summary>
        private ManualScalingInput ReturnSuccesResult()
        {
            var returnValue = new ManualScalingInput();

            if (AutomaticYLeftCheckBox.Checked)
            {
                returnValue.AutoScaleYLeft = true;
            }
            else
            {
                returnValue.AutoScaleYLeft = false;
                returnValue.MinYLeft = (double)MinYLeftInput.Value;
                returnValue.MaxYLeft = (double)MaxYLeftInput.Value;
            }

            if (AutomaticYRightCheckBox.Checked)
            {
                returnValue.AutoScaleYRight = true;
            }
            else
            {
                returnValue.AutoScaleYRight = false;
                returnValue.MinYRight = (double)MinYRightInput.Value;
                returnValue.MaxYRight = (double)MaxYRightInput.Value;
            }

            if (AutomaticXCheckBox.Checked)
            {
                returnValue.AutoScaleX = true;
            }
            else
            {
                returnValue.AutoScaleX = false;
                returnValue.MinX = (double)MinXInput.Value;
                returnValue.MaxX = (double)MaxXInput.Value;
            }

            return returnValue;
        }

        /// <summary>
        /// When one box of a pair changes, its handler sets the partner to the opposite value. The
        /// partner's handler then gives this box the value it already holds, which raises no
        /// further event, so the exchange stops after one bounce. Example: checking Automatic X
        /// clears Manual X, whose handler disables the X inputs; this handler then disables them
        /// again.
        /// </summary>
        private void AutomaticXCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (AutomaticXCheckBox.Checked)
            {
                ManualXCheckBox.Checked = false;
                SetXInputs(false);
            }
            else
            {
                ManualXCheckBox.Checked = true;
                SetXInputs(true);
            }
        }

        private void ManualXCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ManualXCheckBox.Checked)
            {
                AutomaticXCheckBox.Checked = false;
                SetXInputs(true);
            }
            else
            {
                AutomaticXCheckBox.Checked = true;
                SetXInputs(false);
            }
        }

        private void AutomaticYLeftCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (AutomaticYLeftCheckBox.Checked)
            {
                ManualYLeftCheckBox.Checked = false;
                SetYLeftInputs(false);
            }
            else
            {
                ManualYLeftCheckBox.Checked = true;
                SetYLeftInputs(true);
            }
        }

        private void ManualYLeftCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ManualYLeftCheckBox.Checked)
            {
                AutomaticYLeftCheckBox.Checked = false;
                SetYLeftInputs(true);
            }
            else
            {
                AutomaticYLeftCheckBox.Checked = true;
                SetYLeftInputs(false);
            }
        }

        private void ManualYRightCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ManualYRightCheckBox.Checked)
            {
                AutomaticYRightCheckBox.Checked = false;
                SetYRightInputs(true);
            }
            else
            {
                AutomaticYRightCheckBox.Checked = true;
                SetYRightInputs(false);
            }
        }

        private void AutomaticYRightCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (AutomaticYRightCheckBox.Checked)
            {
                ManualYRightCheckBox.Checked = false;
                SetYRightInputs(false);
            }
            else
            {
                ManualYRightCheckBox.Checked = true;
                SetYRightInputs(true);
            }
        }

        /// <summary>
        /// Disabled inputs keep their filled-in values, but ReturnSuccesResult does not read them
        /// while Automatic is checked.
        /// </summary>
        private void SetYLeftInputs(bool input)
        {
            MinYLeftInput.Enabled = input;
            MaxYLeftInput.Enabled = input;
        }

        private void SetYRightInputs(bool input)
        {
            MaxYRightInput.Enabled = input;
            MinYRightInput.Enabled = input;
        }

        private void SetXInputs(bool input)
        {
            MinXInput.Enabled = input;
            MaxXInput.Enabled = input;
        }
    }
}
