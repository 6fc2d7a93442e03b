/*
 * Settings for a container: its child definitions, flow direction, scrolling, frame and inner
 * colours, and width and height limits. The limits default to 0 and int.MaxValue, so Clamp leaves
 * sizes unchanged until they are set.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class InputControlContainerData : InputControlData
    {
        public override InputControlType InputControlType => InputControlType.Container;

        public List<InputControlData> containerControls = new List<InputControlData>();
        public FlowDirection FlowDirection = FlowDirection.TopDown;
        public bool AutoScroll = true;
        public Color BorderColour = Color.White;
        public Color InnerColour = SystemColors.ControlLightLight;
        public bool AdjustHeight = true;

        public int MinimumWidth = 0;
        public int MaximumWidth = int.MaxValue;
        public int MinimumHeight = 0;
        public int MaximumHeight = int.MaxValue;
    }
}
