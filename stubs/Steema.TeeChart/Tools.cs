// A small stand-in for Steema TeeChart (a commercial chart library that cannot be had), written from
// this project's calls: chart tools for a band and a line across the plot, and for dragging the
// points of a series with the mouse.
using System;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart.Tools
{
    public abstract class Tool : IDisposable
    {
        internal TChart chart;

        /// <summary>Drawn before the grid and the series when true.</summary>
        internal virtual bool Behind { get { return false; } }

        internal virtual void Draw(Graphics g, Rectangle plot) { }

        /// <summary>
        /// Takes the tool off its chart, if it is still on one.
        /// </summary>
        public void Dispose()
        {
            if (chart != null) chart.Tools.Remove(this);
        }
    }

    /// <summary>
    /// A band across the plot between Start and End of a vertical axis (the two in either order).
    /// </summary>
    public class ColorBand : Tool
    {
        public ColorBand()
        {
            Pen = new ChartPen(Color.Black);
            Color = Color.LightGray;
        }

        public bool DrawBehind { get; set; }
        public Axis Axis { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        public Color Color { get; set; }
        public ChartPen Pen { get; private set; }

        internal override bool Behind { get { return DrawBehind; } }

        internal override void Draw(Graphics g, Rectangle plot)
        {
            if (Axis == null) return;
            float y0 = Axis.Pixel(Math.Max(Start, End)), y1 = Axis.Pixel(Math.Min(Start, End));
            using (var brush = new SolidBrush(Color))
                g.FillRectangle(brush, plot.Left, y0, plot.Width, y1 - y0);
            if (!Pen.Visible) return;
            using (var pen = new System.Drawing.Pen(Pen.Color, Pen.Width))
            {
                g.DrawLine(pen, plot.Left, y0, plot.Right, y0);
                g.DrawLine(pen, plot.Left, y1, plot.Right, y1);
            }
        }
    }

    /// <summary>
    /// A horizontal line across the plot at Value of a vertical axis.
    /// </summary>
    public class ColorLine : Tool
    {
        public ColorLine()
        {
            Pen = new ChartPen(Color.Red);
        }

        public Axis Axis { get; set; }
        public double Value { get; set; }
        public ChartPen Pen { get; private set; }

        internal override void Draw(Graphics g, Rectangle plot)
        {
            if (Axis == null || !Pen.Visible) return;
            float y = Axis.Pixel(Value);
            using (var pen = new System.Drawing.Pen(Drawing.Paint.Fade(Pen.Color, Pen.Transparency), Pen.Width))
                g.DrawLine(pen, plot.Left, y, plot.Right, y);
        }
    }

    public enum DragPointStyles { Both, X, Y, Filled }

    public delegate void DragPointEventHandler(DragPoint sender, int index);

    /// <summary>
    /// Lets the mouse drag the points of a series: a press within 4 pixels of a point takes it, each
    /// move sets its X and/or Y and raises Drag, and the release lets it go. Filled moves both.
    /// </summary>
    public class DragPoint : Tool
    {
        public DragPoint(Series series)
        {
            Series = series;
            Cursor = Cursors.Hand;
        }

        public Series Series { get; set; }
        public DragPointStyles Style { get; set; }
        public Cursor Cursor { get; set; }

        public event DragPointEventHandler Drag;

        /// <summary>
        /// The index of the point nearest to (x, y) within 4 pixels, or -1.
        /// </summary>
        internal int HitIndex(int x, int y)
        {
            if (Series == null || !Series.Visible || !chart.Series.Contains(Series)) return -1;
            int best = -1;
            double bestDistance = 4.5;
            for (int i = 0; i < Series.Count; i++)
            {
                double dx = chart.Axes.Bottom.Pixel(Series.XValues[i]) - x;
                double dy = chart.Axes.Left.Pixel(Series.YValues[i]) - y;
                double d = Math.Max(Math.Abs(dx), Math.Abs(dy));
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            return best;
        }

        internal void MoveTo(int index, int x, int y)
        {
            if (index >= Series.Count) return;
            if (Style != DragPointStyles.Y) Series.XValues[index] = chart.Axes.Bottom.CalcPosPoint(x);
            if (Style != DragPointStyles.X) Series.YValues[index] = chart.Axes.Left.CalcPosPoint(y);
            Drag?.Invoke(this, index);
        }
    }
}
