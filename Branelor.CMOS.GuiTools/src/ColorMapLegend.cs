using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Vertical colour bar of a map palette, with the maximum label above it and the minimum
    /// label below it. The first palette colour is drawn at the bottom (minimum).
    /// </summary>
    public class ColorMapLegend : Control
    {
        private List<Color> palette = new List<Color>() { Color.White };
        private string labelMin = "";
        private string labelMax = "";

        public ColorMapLegend()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public string LabelMin
        {
            get { return labelMin; }
            set { labelMin = value; Invalidate(); }
        }

        public string LabelMax
        {
            get { return labelMax; }
            set { labelMax = value; Invalidate(); }
        }

        /// <summary>
        /// Takes a copy of the palette; an empty or missing palette leaves the bar white.
        /// </summary>
        public void Create(List<Color> colorPalette)
        {
            palette = colorPalette != null && colorPalette.Count > 0 ? new List<Color>(colorPalette) : new List<Color>() { Color.White };
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            int textHeight = Font.Height + 4;
            int barWidth = 16;
            Rectangle bar = new Rectangle((Width - barWidth) / 2, textHeight, barWidth, Height - 2 * textHeight);
            if (bar.Height <= 0)
                return;

            // Each palette colour gets an equal share of the bar height, from the bottom up.
            for (int i = 0; i < palette.Count; i++)
            {
                int bottom = bar.Bottom - i * bar.Height / palette.Count;
                int top = bar.Bottom - (i + 1) * bar.Height / palette.Count;
                using (SolidBrush b = new SolidBrush(palette[i]))
                    g.FillRectangle(b, bar.Left, top, bar.Width, bottom - top);
            }
            g.DrawRectangle(Pens.Black, bar.Left, bar.Top, bar.Width - 1, bar.Height - 1);

            using (StringFormat f = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (SolidBrush b = new SolidBrush(ForeColor))
            {
                g.DrawString(labelMax, Font, b, new RectangleF(0, 0, Width, textHeight), f);
                g.DrawString(labelMin, Font, b, new RectangleF(0, bar.Bottom, Width, textHeight), f);
            }
        }
    }
}
