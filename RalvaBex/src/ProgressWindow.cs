/*
 * A plain form whose designer part adds an action label and progress bar.
 */
using System.Windows.Forms;

namespace RalvaBex
{
    public partial class ProgressWindow : Form
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
