/*
 * Builds a small frameless, top-most window with one white label showing the given text, placed at
 * the top-left of the screen the window is on. All setup happens in the constructor, and the
 * window neither shows nor closes itself.
 */
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex.Panels.StandAlonePanels
{
    /// <summary>
    /// Borderless, always-on-top notice that shows a short message near the top of the screen
    /// </summary>
    public partial class InfoPanel : DockContent
    {
        private const int width = 227;
        private const int height = 20;
        public InfoPanel(string description)
        {
            InitializeComponent();

            Font myFont = new Font("Arial", 15);
            Label myLabel = new Label();
            myLabel.Parent = this;
            myLabel.Text = description;
            myLabel.Font = myFont;
            myLabel.Width = width;
            myLabel.Height = height;
            myLabel.Location = new Point(0, 0);
            myLabel.BackColor = Color.White;


            this.Width = width;
            this.Height = height;

            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.FormBorderStyle = FormBorderStyle.None;

            // While Width and Height are still 227 and 20, the offsets cancel in integer division:
            // 113 - 227/2 = 0 and 10 - 20/2 = 0.
            Rectangle screens = Screen.FromControl(this).Bounds;
            this.Location = new Point(screens.Left + 113 - Width / 2, screens.Top + 10 - Height / 2);
        }
    }
}
