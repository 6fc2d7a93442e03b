/*
 * A double-buffered flow layout panel that forwards height adjustment and layout suspension to an
 * enclosing InputControlContainer. That container passes them on to its own parent, so a change
 * deep inside nested containers can resize or pause the whole chain.
 */
using System.Windows.Forms;

namespace RalvaBex.UIBuilder.InputControls
{
    public class DoubleBufferedFlowLayoutPanel : FlowLayoutPanel
    {
        public DoubleBufferedFlowLayoutPanel() {
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Width left for content: the system vertical scroll bar width is subtracted while that
        /// bar is showing.
        /// </summary>
        public int GetActualWidth() {
            if (VerticalScroll.Visible) {
                return Width - SystemInformation.VerticalScrollBarWidth;
            } else {
                return Width;
            }
        }

        /// <summary>
        /// Does no measuring of its own and always returns 0; it only relays the request to a
        /// parent container when adjustUpward is set.
        /// </summary>
        public int AdjustHeight(bool adjustUpward = false) {
            if (adjustUpward && Parent != null) {
                var inputControlContainer = Parent as InputControlContainer;
                if (inputControlContainer != null) {
                    inputControlContainer.AdjustHeight(adjustUpward);
                }
            }
            return 0;
        }

        /// <summary>
        /// Suspends or resumes this panel first, then the enclosing container, if there is one.
        /// </summary>
        public void SuspendLayoutPropagate(bool suspend) {
            if (suspend)
                this.SuspendLayout();
            else
                this.ResumeLayout();

            if (Parent != null) {
                InputControlContainer inputControlContainer = Parent as InputControlContainer;
                if (inputControlContainer != null) {
                    inputControlContainer.SuspendLayoutPropagate(suspend);
                }
            }
        }

    }
}
