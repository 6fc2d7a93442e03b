/*
 * Shows bold text that works as a clickable header: clicking the label runs the actions with its
 * text, and HoverChange turns the text teal while the pointer is over it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class HeaderInput : InputControl
    {
        private readonly Label TextLabel = new Label();

        public HeaderInput(HeaderInputData inputControlData) : base(inputControlData)
        {
            Controls.Add(TextLabel);
            TextLabel.Text = inputControlData.DefaultValue;
            TextLabel.Font = new Font(TextLabel.Font.FontFamily, 8.0f, FontStyle.Bold);
            this.variableName = inputControlData.VariableName;
            Width = inputControlData.Width;
            Height = inputControlData.Height;
            Format();
            // Keeps the label filling the control after every resize, including one made by base
            // Format, which re-enters here once and then finds the size unchanged.
            SizeChanged += (s, e) => Format();
            TextLabel.Click += (s, e) => ExecuteActions();
            if(inputControlData.HoverChange)
            {
                TextLabel.MouseEnter += (s, e) => TextLabel.ForeColor = Color.Teal;
                TextLabel.MouseLeave += (s, e) => TextLabel.ForeColor = Color.Black;
            }
        }

        public override void Format()
        {
            base.Format();
            TextLabel.Size = new Size(this.Size.Width, this.Height);
        }

        public override object GetResult()
        {
            return TextLabel.Text;

        }

        /// <summary>
        /// Only strings change the text; the collapsible container uses this to swap its marker.
        /// </summary>
        public override void SetValue(dynamic value)
        {
            if (value is string)
            {
                TextLabel.Text = value;
            }
        }
    }
}
