/*
 * Debug indicator: a fixed 200x20 box holding a small square and a text label. Proc shows the
 * square's inner fill, and a WinForms Timer hides it again after a given number of seconds. Every
 * Proc call restarts the timer, so calls in quick succession extend the lit period from the latest
 * call instead of adding up.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.DebugTools
{
    class EventBox : Control
    {
        // Sizing
        private const int height = 20;
        private const int width = 200;

        private const int outerBorder = 2;
        /// <summary>
        /// Inner area after the 2-pixel frame on each side: width 200 - 4 = 196, height 20 - 4 =
        /// 16.
        /// </summary>
        private const int innerWidth = width - 2 * outerBorder;
        private const int innerHeight = height - 2 * outerBorder;

        // objects
        private readonly Control InnerBox;
        private readonly Label TextLabel;
        private readonly Control BoxOutline;
        private readonly Control BoxInner;

        private readonly Color backColour = Color.Black;
        private readonly Font font = new Font("Arial", 10);

        private readonly Timer UpdateLoop = new Timer
        {
            Interval = 1000,
            Enabled = false
        };
        internal EventBox(Color BackgroundColour, Color BoxOutlineColour, Color BoxInnerColour, string description)
        {
            Height = height;
            Width = width;

            BackColor = backColour;

            InnerBox = new Control
            {
                Parent = this,
                BackColor = BackgroundColour,
                Location = new Point(outerBorder, outerBorder),
                Width = innerWidth,
                Height = innerHeight,
            };
            // A 16x16 square inside InnerBox, placed at x = -2, so its left two pixels lie outside
            // its parent.
            BoxOutline = new Control
            {
                Parent = InnerBox,
                BackColor = BoxOutlineColour,
                Height = innerHeight,
                Width = innerHeight,
                Location = new Point(-outerBorder, 0)
            };
            // The fill is 16 - 4 = 12 pixels square, offset 2 pixels inside the outline, and stays
            // hidden until Proc shows it.
            BoxInner = new Control
            {
                Parent = BoxOutline,
                BackColor = BoxInnerColour,
                Height = BoxOutline.Height - 2 * outerBorder,
                Width = BoxOutline.Width - 2 * outerBorder,
                Location = new Point(outerBorder, outerBorder),
                Visible = false,
            };
            // The label sits to the right of the square, 196 - 16 = 180 pixels wide, starting at x
            // = 16 + 2 = 18.
            TextLabel = new Label
            {
                Parent = InnerBox,
                Text = description,
                Font = font,
                Visible = true,
                Height = innerHeight,
                Width = InnerBox.Width - BoxOutline.Width,
                Location = new Point(BoxOutline.Width + outerBorder, 0),
                TextAlign = ContentAlignment.MiddleLeft
            };
            // Stopping inside Tick makes the timer fire only once for each Proc call.
            UpdateLoop.Tick += new System.EventHandler((s, e) =>
            {
                UpdateLoop.Stop();
                UpdateLoop.Enabled = false;
                BoxInner.Visible = false;
            });
        }

        /// <summary>
        /// shineDuration is in seconds and becomes milliseconds here, so the default of 1 gives
        /// 1000 ms. WinForms Timer.Interval must be at least 1, so the value must be positive.
        /// </summary>
        internal void Proc(int shineDuration = 1)
        {
            BoxInner.Visible = true;
            // Stopping before the new interval is set restarts the countdown from zero rather than
            // letting an earlier, shorter wait end the light early.
            UpdateLoop.Stop();
            UpdateLoop.Enabled = false;
            UpdateLoop.Interval = shineDuration * 1000;
            UpdateLoop.Enabled = true;
            UpdateLoop.Start();
        }
    }
}
