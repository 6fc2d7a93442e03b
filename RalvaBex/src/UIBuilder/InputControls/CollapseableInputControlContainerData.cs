/*
 * Data for a collapsible container; HeaderText is shown after the [+] or [-] marker, and
 * InitialCollapse chooses the starting state.
 */
namespace RalvaBex.UIBuilder.InputControls
{
    public class CollapseableInputControlContainerData : InputControlContainerData
    {
        public override InputControlType InputControlType
        {
            get
            {
                return InputControlType.CollapseContainer;
            }
        }
        public string HeaderText = "";
        public bool InitialCollapse = false;
    }
}
