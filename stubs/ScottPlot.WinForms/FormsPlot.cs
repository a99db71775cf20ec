// Stand-in for ScottPlot.WinForms' FormsPlot, which no registry here serves. It paints the real
// ScottPlot Plot (rendered through SkiaSharp) at the control's size; all plotting is ScottPlot's.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ScottPlot.WinForms
{
    public class FormsPlot : UserControl
    {
        public Plot Plot { get; } = new Plot();

        public float DisplayScale { get; set; }

        // The stand-in has no right-click menu of its own, so there is nothing to clear.
        public FormsPlotMenu Menu { get; } = new FormsPlotMenu();

        public FormsPlot()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width < 1 || Height < 1) return;
            // Rendering also records the layout that Plot.GetCoordinates uses.
            byte[] bitmap = Plot.GetImageBytes(Width, Height, ImageFormat.Bmp);
            using (var stream = new MemoryStream(bitmap))
            using (var image = new Bitmap(stream))
                e.Graphics.DrawImage(image, 0, 0, Width, Height);
        }
    }

    public class FormsPlotMenu
    {
        public void Clear() { }
    }
}
