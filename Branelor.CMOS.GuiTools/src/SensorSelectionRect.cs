/*
 * Wraps a Roi pixel region with an ID and drawing attributes so it can be outlined on a Graphics
 * surface and hit-tested against mouse coordinates. Every containment and border check forwards
 * straight to PixelRegion, so the rectangle's geometry lives entirely in the Roi.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    public class SensorSelectionRect
    {
        string label;
        public Roi PixelRegion { get; set; }
        public int ID { get; private set; }
        public Color Color { get; set; }
        public int PenWidth { get; set; }
        public bool Visible { get; set; }
        public SensorSelectionRect(int id, Roi region)
        {
            this.ID = id;
            this.label = id.ToString();
            this.PixelRegion = region;
            this.Color = Color.Black;
            this.PenWidth = 2;
        }
        /// <summary>
        /// Placeholder with ID -1 and an empty region.
        /// </summary>
        public SensorSelectionRect()
        {
            this.ID = -1;
            this.label = ID.ToString();
            this.PixelRegion = new Roi();
            this.Color = Color.Black;
            this.PenWidth = 2;
        }
        /// <summary>
        /// Draws only the outline, in Color at PenWidth. Neither constructor sets Visible, so it
        /// starts false and nothing is painted until a caller sets it.
        /// </summary>
        public void Paint(Graphics gr)
        {
            if (this.Visible)
            {
                Pen p = new Pen(this.Color, this.PenWidth);
                Font f = new Font(FontFamily.GenericSansSerif, 10);
                gr.DrawRectangle(p, PixelRegion.Left, PixelRegion.Top, PixelRegion.Width, PixelRegion.Height);
                p.Dispose();
                f.Dispose();
            }
        }
        public bool Containes(int x, int y) { return PixelRegion.Contains(x, y); }

        public bool LeftBorder(int x, int y) { return PixelRegion.LeftBorder(x, y); }
        public bool TopBorder(int x, int y) { return PixelRegion.TopBorder(x, y); }

        public bool RightBorder(int x, int y) { return PixelRegion.RightBorder(x, y); }
        public bool BottomBorder(int x, int y) { return PixelRegion.BottomBorder(x, y); }
    }
}
