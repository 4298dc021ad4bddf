// A small stand-in for Steema TeeChart (a commercial chart library that cannot be had), written from
// this project's calls: the FastLine, Line and Points series holding their values and drawing
// themselves plainly with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public enum ValueListOrder { None, Ascending, Descending }
    public enum DrawAllPointsStyle { Lines, MinMax }
    public enum VerticalAxis { Left, Right, Both, Custom }
    public enum HorizontalAxis { Top, Bottom, Both, Custom }
    public enum PointerStyles
    {
        Rectangle, Circle, Triangle, DownTriangle, Cross, DiagCross, Star, Diamond, SmallDot, Nothing,
        LeftTriangle, RightTriangle, Sphere, PolishedSphere, Hexagon
    }

    /// <summary>
    /// The X or Y values of a series.
    /// </summary>
    public class ValueList
    {
        private List<double> values = new List<double>();

        public ValueListOrder Order { get; set; }
        public int Count { get { return values.Count; } }

        public double this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        /// <summary>
        /// A copy of exactly Count values; setting it replaces all values.
        /// </summary>
        public double[] Value
        {
            get { return values.ToArray(); }
            set { values = new List<double>(value); }
        }

        /// <summary>0 for an empty list.</summary>
        public double Minimum
        {
            get
            {
                double min = double.PositiveInfinity;
                foreach (double v in values) min = Math.Min(min, v);
                return values.Count == 0 ? 0 : min;
            }
        }

        public double Maximum
        {
            get
            {
                double max = double.NegativeInfinity;
                foreach (double v in values) max = Math.Max(max, v);
                return values.Count == 0 ? 0 : max;
            }
        }

        internal void Insert(int index, double value) { values.Insert(index, value); }
        internal void RemoveRange(int index, int count) { values.RemoveRange(index, count); }
        internal void Clear() { values.Clear(); }

        /// <summary>
        /// The first index whose value is greater than x, for values in ascending order.
        /// </summary>
        internal int UpperBound(double x)
        {
            int lo = 0, hi = values.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (values[mid] <= x) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// The first index whose value is not less than x, for values in ascending order.
        /// </summary>
        internal int LowerBound(double x)
        {
            int lo = 0, hi = values.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (values[mid] < x) lo = mid + 1; else hi = mid;
            }
            return lo;
        }
    }

    public class SeriesLegend
    {
        public SeriesLegend() { Visible = true; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// Points with X, Y and a colour each. A point coloured Color.Transparent is a null point: no
    /// line is drawn into or out of it. Color.Empty means the series colour.
    /// </summary>
    public abstract class Series
    {
        private List<Color> colors = new List<Color>();
        private Color color = Color.Black;
        private bool visible = true;
        internal TChart chart;

        protected Series()
        {
            XValues = new ValueList { Order = ValueListOrder.Ascending };
            YValues = new ValueList();
            Legend = new SeriesLegend();
            Title = "";
            AutoRepaint = true;
        }

        public string Title { get; set; }
        public Color Color { get { return color; } set { color = value; Repaint(); } }
        public bool Visible { get { return visible; } set { visible = value; Repaint(); } }
        /// <summary>0 (opaque) to 100 (invisible).</summary>
        public int Transparency { get; set; }
        /// <summary>When false, adding points does not repaint the chart.</summary>
        public bool AutoRepaint { get; set; }
        public ValueList XValues { get; private set; }
        public ValueList YValues { get; private set; }
        public SeriesLegend Legend { get; private set; }
        /// <summary>Kept only; every series is drawn on the left and bottom axes.</summary>
        public VerticalAxis VertAxis { get; set; }
        public HorizontalAxis HorizAxis { get; set; }
        public int Count { get { return XValues.Count; } }

        public event PaintChartEventHandler BeforeDrawValues;

        public int Add(double x, double y)
        {
            return Add(x, y, Color.Empty);
        }

        /// <summary>
        /// With ascending X order the point is inserted after all points with X not greater than x.
        /// </summary>
        public int Add(double x, double y, Color color)
        {
            int index = XValues.Count;
            if (XValues.Order == ValueListOrder.Ascending && index > 0 && x < XValues[index - 1])
                index = XValues.UpperBound(x);
            XValues.Insert(index, x);
            YValues.Insert(index, y);
            colors.Insert(index, color);
            if (AutoRepaint) Repaint();
            return index;
        }

        /// <summary>
        /// Deletes count points from index on; a count of 0 or less deletes nothing.
        /// </summary>
        public void Delete(int index, int count)
        {
            count = Math.Min(count, Count - index);
            if (count <= 0) return;
            XValues.RemoveRange(index, count);
            YValues.RemoveRange(index, count);
            colors.RemoveRange(index, count);
            if (AutoRepaint) Repaint();
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
            colors.Clear();
            Repaint();
        }

        public double MinXValue() { return XValues.Minimum; }
        public double MaxXValue() { return XValues.Maximum; }

        internal void Repaint()
        {
            if (chart != null) chart.RequestRepaint();
        }

        internal bool IsNull(int index)
        {
            return index < colors.Count && colors[index] == Color.Transparent;
        }

        internal Color PointColor(int index, Color seriesColor)
        {
            Color c = index < colors.Count ? colors[index] : Color.Empty;
            return c.IsEmpty ? seriesColor : c;
        }

        internal virtual Color LegendColor { get { return Color; } }

        /// <summary>
        /// Raises BeforeDrawValues, then draws the points; the axes are laid out already.
        /// </summary>
        internal void DrawValues(Graphics3D g, TChart chart)
        {
            BeforeDrawValues?.Invoke(this, g);
            Draw(g.Graphics, chart.Axes.Bottom, chart.Axes.Left);
        }

        internal abstract void Draw(Graphics g, Axis horiz, Axis vert);

        /// <summary>
        /// The index range [first, last] of points inside the horizontal axis range plus one point on
        /// each side, for X values in ascending order.
        /// </summary>
        internal void VisibleRange(Axis horiz, out int first, out int last)
        {
            first = Math.Max(0, XValues.LowerBound(horiz.Minimum) - 1);
            last = Math.Min(Count - 1, XValues.UpperBound(horiz.Maximum));
        }
    }

    public abstract class BaseLine : Series
    {
        protected BaseLine()
        {
            LinePen = new ChartPen(Color.Empty);
        }

        public ChartPen LinePen { get; private set; }

        protected Pen MakePen(Color c)
        {
            return new Pen(Drawing.Paint.Fade(c, Transparency, LinePen.Transparency), Math.Max(1, LinePen.Width));
        }
    }

    /// <summary>
    /// A line through many points in X order. With DrawAllPoints off, the points falling on one pixel
    /// column are drawn as one vertical stroke from their minimum to their maximum.
    /// </summary>
    public class FastLine : BaseLine
    {
        public FastLine()
        {
            DrawAllPoints = true;
        }

        public bool DrawAllPoints { get; set; }
        public DrawAllPointsStyle DrawAllPointsStyle { get; set; }

        internal override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            int first, last;
            VisibleRange(horiz, out first, out last);
            if (last - first < 1) return;

            var points = new List<PointF>();
            int column = int.MinValue;
            float top = 0, bottom = 0, end = 0;
            for (int i = first; i <= last; i++)
            {
                float x = horiz.Pixel(XValues[i]);
                float y = vert.Pixel(YValues[i]);
                if (DrawAllPoints)
                {
                    points.Add(new PointF(x, y));
                    continue;
                }
                int col = (int)Math.Floor(x);
                if (col != column)
                {
                    if (column != int.MinValue) AddColumn(points, column, top, bottom, end);
                    column = col;
                    top = bottom = y;
                    points.Add(new PointF(col, y));
                }
                top = Math.Min(top, y);
                bottom = Math.Max(bottom, y);
                end = y;
            }
            if (!DrawAllPoints) AddColumn(points, column, top, bottom, end);
            if (points.Count < 2) return;
            using (Pen pen = MakePen(Color))
                g.DrawLines(pen, points.ToArray());
        }

        private static void AddColumn(List<PointF> points, int column, float top, float bottom, float end)
        {
            points.Add(new PointF(column, top));
            points.Add(new PointF(column, bottom));
            points.Add(new PointF(column, end));
        }
    }

    /// <summary>
    /// A line from point to point; a segment takes the colour of its end point and is left out
    /// when either end is a null point.
    /// </summary>
    public class Line : BaseLine
    {
        internal override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            var pens = new Dictionary<Color, Pen>();
            try
            {
                for (int i = 1; i < Count; i++)
                {
                    if (IsNull(i - 1) || IsNull(i)) continue;
                    double x0 = XValues[i - 1], x1 = XValues[i];
                    if (Math.Max(x0, x1) < horiz.Minimum || Math.Min(x0, x1) > horiz.Maximum) continue;
                    Color c = PointColor(i, Color);
                    Pen pen;
                    if (!pens.TryGetValue(c, out pen))
                        pens.Add(c, pen = MakePen(c));
                    g.DrawLine(pen, horiz.Pixel(x0), vert.Pixel(YValues[i - 1]), horiz.Pixel(x1), vert.Pixel(YValues[i]));
                }
            }
            finally
            {
                foreach (Pen pen in pens.Values) pen.Dispose();
            }
        }
    }

    public class SeriesPointer
    {
        public SeriesPointer()
        {
            Brush = new ChartBrush();
            HorizSize = 4;
            VertSize = 4;
        }

        public ChartBrush Brush { get; private set; }
        public PointerStyles Style { get; set; }
        /// <summary>Half width of the marker in pixels.</summary>
        public int HorizSize { get; set; }
        /// <summary>Half height of the marker in pixels.</summary>
        public int VertSize { get; set; }
    }

    /// <summary>
    /// A marker at each point, filled with the point colour or else the pointer brush colour.
    /// </summary>
    public class Points : Series
    {
        public Points()
        {
            Pointer = new SeriesPointer();
        }

        public SeriesPointer Pointer { get; private set; }

        internal override Color LegendColor
        {
            get { return Pointer.Brush.Color.IsEmpty ? Color : Pointer.Brush.Color; }
        }

        internal override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            if (Pointer.Style == PointerStyles.Nothing) return;
            for (int i = 0; i < Count; i++)
            {
                if (XValues[i] < horiz.Minimum || XValues[i] > horiz.Maximum || IsNull(i)) continue;
                Color c = Drawing.Paint.Fade(PointColor(i, LegendColor), Transparency);
                float x = horiz.Pixel(XValues[i]), y = vert.Pixel(YValues[i]);
                DrawPointer(g, c, x, y, Pointer.HorizSize, Pointer.VertSize);
            }
        }

        private void DrawPointer(Graphics g, Color c, float x, float y, float w, float h)
        {
            using (var brush = new SolidBrush(c))
            using (var pen = new Pen(c))
            {
                switch (Pointer.Style)
                {
                    case PointerStyles.Circle:
                    case PointerStyles.Sphere:
                    case PointerStyles.PolishedSphere:
                        g.FillEllipse(brush, x - w, y - h, 2 * w, 2 * h);
                        break;
                    case PointerStyles.Triangle:
                        g.FillPolygon(brush, new[] { new PointF(x, y - h), new PointF(x + w, y + h), new PointF(x - w, y + h) });
                        break;
                    case PointerStyles.DownTriangle:
                        g.FillPolygon(brush, new[] { new PointF(x, y + h), new PointF(x + w, y - h), new PointF(x - w, y - h) });
                        break;
                    case PointerStyles.LeftTriangle:
                        g.FillPolygon(brush, new[] { new PointF(x - w, y), new PointF(x + w, y - h), new PointF(x + w, y + h) });
                        break;
                    case PointerStyles.RightTriangle:
                        g.FillPolygon(brush, new[] { new PointF(x + w, y), new PointF(x - w, y - h), new PointF(x - w, y + h) });
                        break;
                    case PointerStyles.Diamond:
                        g.FillPolygon(brush, new[] { new PointF(x, y - h), new PointF(x + w, y), new PointF(x, y + h), new PointF(x - w, y) });
                        break;
                    case PointerStyles.Hexagon:
                        g.FillPolygon(brush, new[] { new PointF(x - w / 2, y - h), new PointF(x + w / 2, y - h), new PointF(x + w, y),
                            new PointF(x + w / 2, y + h), new PointF(x - w / 2, y + h), new PointF(x - w, y) });
                        break;
                    case PointerStyles.Cross:
                    case PointerStyles.Star:
                        g.DrawLine(pen, x - w, y, x + w, y);
                        g.DrawLine(pen, x, y - h, x, y + h);
                        if (Pointer.Style == PointerStyles.Star) goto case PointerStyles.DiagCross;
                        break;
                    case PointerStyles.DiagCross:
                        g.DrawLine(pen, x - w, y - h, x + w, y + h);
                        g.DrawLine(pen, x - w, y + h, x + w, y - h);
                        break;
                    case PointerStyles.SmallDot:
                        g.FillRectangle(brush, x - 1, y - 1, 2, 2);
                        break;
                    default:
                        g.FillRectangle(brush, x - w, y - h, 2 * w, 2 * h);
                        break;
                }
            }
        }
    }
}
