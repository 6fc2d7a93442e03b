/*
 * Base for the input controls: it stores size, variable name and actions from the data, and
 * subclasses report values through GetResult and fire ExecuteActions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class InputControl : Control
    {
        public string variableName;

        protected List<Action<dynamic>> Actions;
        public InputControl(InputControlData inputControlData)
        {
            SuspendLayout();
            Initialize(inputControlData);
            ResumeLayout();
        }

        protected virtual void Initialize(InputControlData inputControlData)
        {
            Width = inputControlData.Width;
            Height = inputControlData.Height;
            this.variableName = inputControlData.VariableName;
            // A null list becomes empty so ExecuteActions can iterate without checks.
            this.Actions = inputControlData.Actions ?? new List<Action<dynamic>>();
        }

        public virtual dynamic GetResult()
        {
            //Base class
            return null;
        }

        protected void ExecuteActions()
        {
            // GetResult runs once per action, so each action sees the current value.
            foreach (var action in Actions)
            {
                action(GetResult());
            }
        }

        public virtual void SetValue(dynamic value)
        {

        }

        public virtual void Format()
        {
            if (this.Parent != null)
            {
                // Inside a flow panel the width becomes its usable width minus 10, so 300 gives
                // 290; elsewhere the size is left alone.
                if(this.Parent is DoubleBufferedFlowLayoutPanel)
                this.Size = new System.Drawing.Size((this.Parent as DoubleBufferedFlowLayoutPanel).GetActualWidth()-10, Height); //If fixed, do not use full width
            }
        }
    }
}
