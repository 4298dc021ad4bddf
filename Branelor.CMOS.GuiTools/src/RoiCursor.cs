using System.Drawing;
using System.Drawing.Drawing2D;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// One ROI rectangle on a MeaField, in panel pixels. It paints its frame, an optional fill
    /// and crosshair lines that run from the frame to the panel edges, and answers the hit tests
    /// MeaField uses to move and resize it.
    /// </summary>
    public class RoiCursor
    {
        public int ID { get; private set; }
        public Roi PixelRegion { get; set; }
        public Size ParentSize { get; set; }
        public Color Color { get; set; }
        public bool Visible { get; set; }
        public bool ShowCrossHairLines { get; set; }
        public int PenWidth { get; set; }
        public DashStyle DashStyle { get; set; }
        public Color RectFillColor { get; set; }
        public int RectFillColorAlpha { get; set; }

        public RoiCursor(int id, Roi pixelRegion, Size parentSize)
        {
            this.ID = id;
            this.PixelRegion = pixelRegion;
            this.ParentSize = parentSize;
            this.Color = Color.Black;
            this.Visible = true;
            this.ShowCrossHairLines = true;
            this.PenWidth = 2;
            this.DashStyle = DashStyle.Solid;
            this.RectFillColor = Color.Transparent;
            this.RectFillColorAlpha = 0;
        }

        public void Paint(Graphics gr)
        {
            if (!this.Visible)
                return;

            Rectangle rect = new Rectangle(PixelRegion.Left, PixelRegion.Top, PixelRegion.Width, PixelRegion.Height);
            if (RectFillColorAlpha > 0)
            {
                using (SolidBrush b = new SolidBrush(Color.FromArgb(RectFillColorAlpha, RectFillColor)))
                    gr.FillRectangle(b, rect);
            }
            using (Pen p = new Pen(this.Color, this.PenWidth))
            {
                p.DashStyle = this.DashStyle;
                gr.DrawRectangle(p, rect);
            }
            if (ShowCrossHairLines)
            {
                // The lines pass through the centre of the cursor and stop at its frame.
                int cx = PixelRegion.Left + PixelRegion.Width / 2;
                int cy = PixelRegion.Top + PixelRegion.Height / 2;
                using (Pen p = new Pen(this.Color, 1))
                {
                    p.DashStyle = DashStyle.Dot;
                    gr.DrawLine(p, 0, cy, PixelRegion.Left, cy);
                    gr.DrawLine(p, PixelRegion.Right, cy, ParentSize.Width, cy);
                    gr.DrawLine(p, cx, 0, cx, PixelRegion.Top);
                    gr.DrawLine(p, cx, PixelRegion.Bottom, cx, ParentSize.Height);
                }
            }
        }

        public bool Containes(int x, int y) { return PixelRegion.Contains(x, y); }

        /// <summary>
        /// Inside the cursor or on any of its borders.
        /// </summary>
        public bool ContainesWithBorder(int x, int y)
        {
            return Containes(x, y) || LeftBorder(x, y) || TopBorder(x, y) || RightBorder(x, y) || BottomBorder(x, y);
        }

        public bool LeftBorder(int x, int y) { return PixelRegion.LeftBorder(x, y); }
        public bool TopBorder(int x, int y) { return PixelRegion.TopBorder(x, y); }
        public bool RightBorder(int x, int y) { return PixelRegion.RightBorder(x, y); }
        public bool BottomBorder(int x, int y) { return PixelRegion.BottomBorder(x, y); }
    }
}
