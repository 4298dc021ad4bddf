// A small stand-in for Steema TeeChart (a commercial chart library that cannot be had), written from
// this project's calls: the left and bottom axes, mapping values to pixels and back, with automatic
// or custom labels that can be hit-tested.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class Axes
    {
        internal Axes(TChart chart)
        {
            Left = new Axis(chart, false);
            Bottom = new Axis(chart, true);
        }

        public Axis Left { get; private set; }
        public Axis Bottom { get; private set; }
    }

    public class AxisTitle
    {
        public AxisTitle() { Text = ""; }
        public string Text { get; set; }
    }

    public class AxisLabelItem
    {
        internal AxisLabelItem(double value, string text)
        {
            Value = value;
            Text = text;
            Font = new ChartFont();
        }

        public double Value { get; private set; }
        public string Text { get; private set; }
        public object Tag { get; set; }
        public ChartFont Font { get; private set; }
    }

    /// <summary>
    /// Custom labels; when there are any, they replace the automatic labels of the axis.
    /// </summary>
    public class AxisLabelsItems : IEnumerable<AxisLabelItem>
    {
        private readonly List<AxisLabelItem> items = new List<AxisLabelItem>();

        public int Count { get { return items.Count; } }
        public AxisLabelItem this[int index] { get { return items[index]; } }

        public AxisLabelItem Add(double value, string text)
        {
            var item = new AxisLabelItem(value, text);
            items.Add(item);
            return item;
        }

        public void Clear() { items.Clear(); }

        public IEnumerator<AxisLabelItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class AxisLabels
    {
        private readonly Axis axis;
        private bool visible = true;

        internal AxisLabels(Axis axis)
        {
            this.axis = axis;
            Items = new AxisLabelsItems();
        }

        public bool Visible { get { return visible; } set { visible = value; axis.Chart.RequestRepaint(); } }
        public AxisLabelsItems Items { get; private set; }

        /// <summary>
        /// Hit-tests the custom labels as laid out for the last paint. Returns -1 on a miss, else the
        /// number of drawn labels that come after the hit one in Items.
        /// </summary>
        public int Clicked(int x, int y)
        {
            if (!Visible || Items.Count == 0) return -1;
            axis.Chart.EnsureLayout();
            AxisMark hit = axis.Marks.Find(m => m.Item >= 0 && m.Bounds.Contains(x, y));
            if (hit == null) return -1;
            return axis.Marks.FindAll(m => m.Item > hit.Item).Count;
        }
    }

    /// <summary>
    /// One label as laid out: its value, text, font and colour, its index in the custom Items (or
    /// -1) and its text rectangle in control coordinates.
    /// </summary>
    internal class AxisMark
    {
        public double Value;
        public string Text;
        public Font Font;
        public Color Color;
        public int Item = -1;
        public Rectangle Bounds;
    }

    /// <summary>
    /// A vertical (left) or horizontal (bottom) axis. Minimum maps to the bottom or left end of the
    /// plot, moved inwards by MinimumOffset pixels; Maximum to the other end, moved inwards by
    /// MaximumOffset pixels.
    /// </summary>
    public class Axis
    {
        private readonly bool horizontal;
        private double minimum, maximum = 1;

        internal Axis(TChart chart, bool horizontal)
        {
            Chart = chart;
            this.horizontal = horizontal;
            Automatic = true;
            Labels = new AxisLabels(this);
            Title = new AxisTitle();
            Marks = new List<AxisMark>();
        }

        internal TChart Chart { get; private set; }
        internal List<AxisMark> Marks { get; private set; }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; Automatic = false; Chart.RequestRepaint(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Automatic = false; Chart.RequestRepaint(); }
        }

        /// <summary>
        /// When true, the range is taken from the visible series at each paint.
        /// </summary>
        public bool Automatic { get; set; }
        public int MinimumOffset { get; set; }
        public int MaximumOffset { get; set; }
        /// <summary>The smallest step between automatic labels; 0 chooses one.</summary>
        public double Increment { get; set; }
        public AxisLabels Labels { get; private set; }
        public AxisTitle Title { get; private set; }

        /// <summary>
        /// Sets both ends (in either order) and turns Automatic off.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            minimum = Math.Min(min, max);
            maximum = Math.Max(min, max);
            Automatic = false;
            Chart.RequestRepaint();
        }

        /// <summary>The pixel of a value, in control coordinates.</summary>
        public int CalcYPosValue(double value)
        {
            return (int)Pixel(value);
        }

        public int CalcXPosValue(double value)
        {
            return (int)Pixel(value);
        }

        /// <summary>The value at a pixel, the inverse of CalcXPosValue/CalcYPosValue.</summary>
        public double CalcPosPoint(int pixel)
        {
            double start, end;
            PixelRange(out start, out end);
            return minimum + (pixel - start) / (end - start) * Range;
        }

        private double Range
        {
            get { return maximum > minimum ? maximum - minimum : 1; }
        }

        private void PixelRange(out double start, out double end)
        {
            Rectangle plot = Chart.Plot;
            if (horizontal)
            {
                start = plot.Left + MinimumOffset;
                end = plot.Right - MaximumOffset;
            }
            else
            {
                start = plot.Bottom - MinimumOffset;
                end = plot.Top + MaximumOffset;
            }
            if (start == end) end = start + 1;
        }

        /// <summary>The pixel of a value, rounded to a whole pixel.</summary>
        internal float Pixel(double value)
        {
            double start, end;
            PixelRange(out start, out end);
            double p = start + (value - minimum) / Range * (end - start);
            return (float)Math.Round(Math.Max(-1e6, Math.Min(1e6, p)));
        }

        /// <summary>
        /// Takes the range from the X (bottom axis) or Y (left axis) values of the visible series.
        /// </summary>
        internal void AutoRange(IEnumerable<Styles.Series> series)
        {
            if (!Automatic) return;
            double min = double.PositiveInfinity, max = double.NegativeInfinity;
            foreach (Styles.Series s in series)
            {
                if (!s.Visible || s.Count == 0) continue;
                Styles.ValueList values = horizontal ? s.XValues : s.YValues;
                min = Math.Min(min, values.Minimum);
                max = Math.Max(max, values.Maximum);
            }
            if (double.IsInfinity(min)) return;
            if (min == max) { min -= 1; max += 1; }
            minimum = min;
            maximum = max;
        }

        /// <summary>
        /// Builds the labels for an axis of the given pixel length, with their text sizes.
        /// </summary>
        internal void MakeMarks(int length)
        {
            Marks.Clear();
            if (!Labels.Visible) return;
            if (Labels.Items.Count > 0)
            {
                for (int i = 0; i < Labels.Items.Count; i++)
                {
                    AxisLabelItem item = Labels.Items[i];
                    if (item.Value < minimum || item.Value > maximum) continue;
                    Marks.Add(new AxisMark
                    {
                        Value = item.Value,
                        Text = item.Text ?? "",
                        Font = item.Font.Bold ? Chart.BoldFont : Chart.Font,
                        Color = item.Font.Color.IsEmpty ? Chart.ForeColor : item.Font.Color,
                        Item = i
                    });
                }
            }
            else
            {
                double step = Step(length);
                int decimals = 0;
                while (decimals < 9 && Math.Abs(step * Math.Pow(10, decimals) - Math.Round(step * Math.Pow(10, decimals))) > 1e-6)
                    decimals++;
                long k0 = (long)Math.Ceiling(minimum / step - 1e-9), k1 = (long)Math.Floor(maximum / step + 1e-9);
                for (long k = k0; k <= k1 && k - k0 < 500; k++)
                {
                    double v = k == 0 ? 0 : k * step;
                    Marks.Add(new AxisMark { Value = v, Text = v.ToString("F" + decimals, CultureInfo.InvariantCulture), Font = Chart.Font, Color = Chart.ForeColor });
                }
            }
            foreach (AxisMark m in Marks)
            {
                Size size = TextRenderer.MeasureText(m.Text, m.Font);
                m.Bounds = new Rectangle(0, 0, size.Width, size.Height);
            }
        }

        /// <summary>
        /// A step of 1, 2 or 5 times a power of ten giving labels about 30 (vertical) or 80
        /// (horizontal) pixels apart, and at least Increment.
        /// </summary>
        private double Step(int length)
        {
            double raw = Range / Math.Max(1, length / (horizontal ? 80 : 30));
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / power;
            double step = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * power;
            return Math.Max(step, Increment);
        }

        internal int MarksWidth()
        {
            int w = 0;
            foreach (AxisMark m in Marks) w = Math.Max(w, m.Bounds.Width);
            return w;
        }

        /// <summary>
        /// Places the label rectangles beside the plot rectangle.
        /// </summary>
        internal void PlaceMarks(Rectangle plot)
        {
            foreach (AxisMark m in Marks)
            {
                int p = (int)Pixel(m.Value);
                Size s = m.Bounds.Size;
                m.Bounds = horizontal
                    ? new Rectangle(p - s.Width / 2, plot.Bottom + 4, s.Width, s.Height)
                    : new Rectangle(plot.Left - 4 - s.Width, p - s.Height / 2, s.Width, s.Height);
            }
        }

        /// <summary>
        /// Draws grid lines, tick marks, labels and the title.
        /// </summary>
        internal void Draw(Graphics g, Rectangle plot)
        {
            using (var grid = new Pen(Color.FromArgb(225, 225, 225)))
            {
                foreach (AxisMark m in Marks)
                {
                    float p = Pixel(m.Value);
                    if (horizontal)
                    {
                        g.DrawLine(grid, p, plot.Top, p, plot.Bottom);
                        g.DrawLine(Pens.Black, p, plot.Bottom, p, plot.Bottom + 3);
                    }
                    else
                    {
                        g.DrawLine(grid, plot.Left, p, plot.Right, p);
                        g.DrawLine(Pens.Black, plot.Left - 3, p, plot.Left, p);
                    }
                    using (var brush = new SolidBrush(m.Color))
                        g.DrawString(m.Text, m.Font, brush, m.Bounds.Location);
                }
            }
            if (Title.Text == "") return;
            SizeF size = g.MeasureString(Title.Text, Chart.Font);
            if (horizontal)
            {
                g.DrawString(Title.Text, Chart.Font, Brushes.Black, plot.Left + (plot.Width - size.Width) / 2, plot.Bottom + 6 + Chart.Font.Height);
            }
            else
            {
                var state = g.Save();
                g.TranslateTransform(2, plot.Top + (plot.Height + size.Width) / 2);
                g.RotateTransform(-90);
                g.DrawString(Title.Text, Chart.Font, Brushes.Black, 0, 0);
                g.Restore(state);
            }
        }
    }
}
