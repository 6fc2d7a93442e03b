using System.Windows.Forms;

namespace RalvaBex.Graph
{
    /// <summary>
    /// Double buffering reduces flicker while the graph grid is laid out and repainted.
    /// </summary>
    public class DoubleBufferedTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferedTableLayoutPanel() {
            this.DoubleBuffered = true;
        }
    }
}
