/*
 * A container whose first control is a clickable header; clicking it toggles between the 23-pixel
 * header row alone and the full data.Height. The header is registered under a reserved variable
 * name and re-added after every clear, so it survives UIUtils.Create rebuilding the contents. On
 * each toggle the enclosing flow panel is asked to AdjustHeight, with layout suspended on this
 * container until the change is complete.
 */
using System;
using System.Collections.Generic;

namespace RalvaBex.UIBuilder.InputControls
{
    class CollapseableInputControlContainer : InputControlContainer
    {
        CollapseableInputControlContainerData data;
        bool collapsed;
        public CollapseableInputControlContainer(CollapseableInputControlContainerData data) : base(data)
        {
            this.data = data;
            this.flowLayoutPanel.FlowDirection = data.FlowDirection;
            this.flowLayoutPanel.AutoScroll = data.AutoScroll;
            this.AddControl(CreateHeaderInput(), "__Container_Header");
            HandleCollapse(data.InitialCollapse);
        }

        public override void ClearControls()
        {
            SuspendLayout();
            base.ClearControls();
            this.AddControl(CreateHeaderInput(), "__Container_Header");
            ResumeLayout();
        }

        /// <summary>
        /// The [+] or [-] marker reflects collapsed when the header is created; the click action
        /// later rewrites it through SetValue.
        /// </summary>
        HeaderInput CreateHeaderInput()
        {
            HeaderInput headerInput = new HeaderInput(new HeaderInputData
            {
                VariableName = "__Container_Header",
                DefaultValue = $"{(collapsed ? "[+]" : "[-]")} {data.HeaderText}",
                HoverChange = true,
                Actions = new List<Action<object>> { _ =>
                {
                    SuspendLayout(); //make sure we dont show partial calculations
                    SuspendLayoutPropagate(true); //make sure we dont add any partial layouts for this control
                    HandleCollapse(!collapsed);
                    // Finds the header by its reserved name and refreshes its marker to match the
                    // new state.
                    foreach (var controlList in GetControl("__Container_Header"))
                    {
                        if (controlList is HeaderInput)
                        {
                            (controlList as HeaderInput).SetValue($"{(collapsed ? "[+]" : "[-]")} {data.HeaderText}");
                        }
                    }
                    if(Parent is DoubleBufferedFlowLayoutPanel)
                    (Parent as DoubleBufferedFlowLayoutPanel).AdjustHeight(true);
                    SuspendLayoutPropagate(false);
                    ResumeLayout();
                }
                }
            });
            return headerInput;
        }

        void HandleCollapse(bool collapse)
        {
            this.collapsed = collapse;
            this.Height = collapsed ? 23 : data.Height;
        }

        /// <summary>
        /// While collapsed, reports the fixed header height without measuring children, so hidden
        /// controls add nothing to the parent's total.
        /// </summary>
        public override int AdjustHeight(bool adjustUpwards = false)
        {
            if (collapsed)
                return 23;
            else
                return base.AdjustHeight();
        }
    }
}
