// A small stand-in for the ScottPlot 4 API that this program uses: the Windows Forms plot control.
using System;
using System.Drawing;
using System.Windows.Forms;
using ScottPlot.WinForms;

namespace ScottPlot
{
    /// <summary>
    /// Shows a Plot and lets the mouse pan (left drag), zoom (right drag, wheel, middle drag or
    /// Alt + left drag rectangle) and autoscale (middle click); right click opens a menu to copy or
    /// save the image. Mouse events are raised in client pixels, which are the figure pixels.
    /// </summary>
    public class FormsPlot : UserControl
    {
        public Plot Plot { get; } = new Plot();
        public Configuration Configuration { get; } = new Configuration();
        protected readonly ContextMenuStrip RightClickMenu = new ContextMenuStrip();

        private Bitmap image;
        private Point? dragStart;
        private Point dragNow;
        private bool dragged;
        private bool rectangleZoom;
        private (double, double, double, double, double, double) startLimits;

        public FormsPlot()
        {
            DoubleBuffered = true;
            RightClickMenu.Items.Add("Copy Image", null, (s, e) => { using (Bitmap bitmap = Plot.Render()) Clipboard.SetImage(bitmap); });
            RightClickMenu.Items.Add("Save Image As...", null, (s, e) => SaveImage());
            RightClickMenu.Items.Add("Autoscale", null, (s, e) => { Plot.AxisAuto(); Refresh(false, false); });
        }

        /// <summary>Renders the plot at the control's size and repaints.</summary>
        public void Refresh(bool lowQuality = false, bool skipIfCurrentlyRendering = false)
        {
            // skipIfCurrentlyRendering is ignored here and every call renders at once, whereas
            // ScottPlot's control drops a request that arrives while another render is in
            // progress.
            if (Width < 1 || Height < 1)
                return;
            Plot.Resize(Width, Height);
            Bitmap old = image;
            image = Plot.Render(lowQuality);
            old?.Dispose();
            Invalidate();
        }

        public (double x, double y) GetMouseCoordinates(int xAxisIndex = 0, int yAxisIndex = 0)
        {
            Point mouse = PointToClient(MousePosition);
            return Plot.GetCoordinate(mouse.X, mouse.Y, xAxisIndex, yAxisIndex);
        }

        private void SaveImage()
        {
            using (var dialog = new SaveFileDialog { Filter = "PNG image|*.png|JPEG image|*.jpg|Bitmap image|*.bmp", FileName = "plot.png" })
                if (dialog.ShowDialog() == DialogResult.OK)
                    Plot.SaveFig(dialog.FileName);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Refresh(false, false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image == null)
                Refresh(false, false);
            if (image != null)
                e.Graphics.DrawImage(image, 0, 0);
            if (rectangleZoom && dragged && dragStart.HasValue)
                using (var pen = new Pen(Color.Red) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    e.Graphics.DrawRectangle(pen, Math.Min(dragStart.Value.X, dragNow.X), Math.Min(dragStart.Value.Y, dragNow.Y),
                        Math.Abs(dragNow.X - dragStart.Value.X), Math.Abs(dragNow.Y - dragStart.Value.Y));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            dragStart = e.Location;
            dragNow = e.Location;
            dragged = false;
            rectangleZoom = (e.Button == MouseButtons.Middle && Configuration.MiddleClickDragZoom)
                || (e.Button == MouseButtons.Left && Configuration.AltLeftClickDragZoom && (ModifierKeys & Keys.Alt) != 0);
            startLimits = (Plot.XAxis.Dims.Min, Plot.XAxis.Dims.Max, Plot.LeftAxis.Dims.Min, Plot.LeftAxis.Dims.Max, Plot.RightAxis.Dims.Min, Plot.RightAxis.Dims.Max);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragStart.HasValue && e.Button != MouseButtons.None)
            {
                int dx = e.X - dragStart.Value.X, dy = e.Y - dragStart.Value.Y;
                dragged |= Math.Abs(dx) + Math.Abs(dy) > 3;
                dragNow = e.Location;
                if (dragged && rectangleZoom)
                    Invalidate();
                else if (dragged && (e.Button == MouseButtons.Left && Configuration.LeftClickDragPan || e.Button == MouseButtons.Right && Configuration.RightClickDragZoom))
                {
                    RestoreStartLimits();
                    if (e.Button == MouseButtons.Left)
                        Plot.AxisPan(dx, dy);
                    else
                        Plot.AxisZoom(Math.Pow(10, dx / 250.0), Math.Pow(10, -dy / 250.0), dragStart.Value.X, dragStart.Value.Y);
                    // No AxesChanged event is raised after pan, zoom or autoscale in this stub,
                    // unlike ScottPlot's FormsPlot.
                    Refresh(true, false);
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (dragStart.HasValue && dragged && rectangleZoom)
            {
                var (x1, y1) = Plot.GetCoordinate(dragStart.Value.X, dragStart.Value.Y);
                var (x2, y2) = Plot.GetCoordinate(e.X, e.Y);
                var (_, z1) = Plot.GetCoordinate(dragStart.Value.X, dragStart.Value.Y, 0, 1);
                var (_, z2) = Plot.GetCoordinate(e.X, e.Y, 0, 1);
                if (x1 != x2 && y1 != y2)
                {
                    Plot.SetAxisLimitsX(Math.Min(x1, x2), Math.Max(x1, x2));
                    Plot.SetAxisLimitsY(Math.Min(y1, y2), Math.Max(y1, y2), 0);
                    Plot.SetAxisLimitsY(Math.Min(z1, z2), Math.Max(z1, z2), 1);
                }
            }
            else if (!dragged && e.Button == MouseButtons.Right)
                RightClickMenu.Show(this, e.Location);
            else if (!dragged && e.Button == MouseButtons.Middle && Configuration.MiddleClickAutoAxis)
                Plot.AxisAuto();
            dragStart = null;
            dragged = false;
            Refresh(false, false);
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (Configuration.ScrollWheelZoom)
            {
                double factor = e.Delta > 0 ? 1.15 : 1 / 1.15;
                Plot.AxisZoom(factor, factor, e.X, e.Y);
                Refresh(false, false);
            }
            base.OnMouseWheel(e);
        }

        private void RestoreStartLimits()
        {
            Plot.SetAxisLimitsX(startLimits.Item1, startLimits.Item2);
            Plot.SetAxisLimitsY(startLimits.Item3, startLimits.Item4, 0);
            Plot.SetAxisLimitsY(startLimits.Item5, startLimits.Item6, 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                image?.Dispose();
                RightClickMenu.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace ScottPlot.WinForms
{
    /// <summary>Mouse switches of the control; the render-quality fields are accepted and unused.</summary>
    public class Configuration
    {
        public bool UseRenderQueue;
        public bool AllowDroppedFramesWhileDragging = true;
        public bool AltLeftClickDragZoom = true;
        public bool LeftClickDragPan = true;
        public bool RightClickDragZoom = true;
        public bool ScrollWheelZoom = true;
        public bool MiddleClickAutoAxis = true;
        public bool MiddleClickDragZoom = true;
        public readonly QualityConfiguration QualityConfiguration = new QualityConfiguration();
    }

    public class QualityConfiguration
    {
        public RenderType MouseInteractiveDragged = RenderType.LowQualityThenHighQualityDelayed;
        public RenderType MouseWheelScrolled = RenderType.LowQualityThenHighQualityDelayed;
        public RenderType AutoAxis = RenderType.LowQualityThenHighQualityDelayed;
    }
}
