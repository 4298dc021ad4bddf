// A small stand-in for Steema TeeChart (a commercial chart library that cannot be had), written from
// this project's calls: the pens, brushes and fonts of series and tools, and the graphics wrapper
// handed to the paint events.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// The graphics of one chart paint, handed to BeforeDraw, BeforeDrawValues and AfterDraw.
    /// </summary>
    public class Graphics3D
    {
        public Graphics3D(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; private set; }
    }

    public class ChartPen
    {
        public ChartPen(Color color)
        {
            Color = color;
            Width = 1;
            Visible = true;
        }

        public Color Color { get; set; }
        public int Width { get; set; }
        /// <summary>0 (opaque) to 100 (invisible).</summary>
        public int Transparency { get; set; }
        /// <summary>Kept only; the stand-in always draws solid lines.</summary>
        public bool UseStyling { get; set; }
        public bool Visible { get; set; }
    }

    public class ChartBrush
    {
        public Color Color { get; set; }
    }

    public class ChartFont
    {
        public bool Bold { get; set; }
        /// <summary>Color.Empty draws in the axis text colour.</summary>
        public Color Color { get; set; }
    }

    internal static class Paint
    {
        /// <summary>
        /// Applies transparencies given in percent (0 opaque, 100 invisible) to a colour.
        /// </summary>
        internal static Color Fade(Color color, params int[] transparencies)
        {
            double alpha = color.A;
            foreach (int t in transparencies)
                alpha *= (100 - System.Math.Max(0, System.Math.Min(100, t))) / 100.0;
            return Color.FromArgb((int)System.Math.Round(alpha), color);
        }
    }
}
