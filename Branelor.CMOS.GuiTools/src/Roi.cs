namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Rectangle of sensors (1-based, x = column, y = row) or of panel pixels (0-based). Callers
    /// change its members in place, so it is a class. Right and Bottom are the first column and
    /// row after the region (Left + Width, Top + Height).
    /// </summary>
    public class Roi
    {
        /// <summary>
        /// Half width, in pixels, of the band around each edge that the border tests take.
        /// </summary>
        public const int BorderTolerance = 2;

        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Right { get { return Left + Width; } }
        public int Bottom { get { return Top + Height; } }

        public Roi()
        {
        }

        public Roi(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Inside the region, leaving out the border band, which belongs to the border tests.
        /// </summary>
        public bool Contains(int x, int y)
        {
            return x > Left + BorderTolerance && x < Right - BorderTolerance && y > Top + BorderTolerance && y < Bottom - BorderTolerance;
        }

        /// <summary>
        /// On the left edge, corners included (Left and Top take the corners they share).
        /// </summary>
        public bool LeftBorder(int x, int y)
        {
            return Near(x, Left) && y >= Top - BorderTolerance && y <= Bottom + BorderTolerance;
        }

        public bool TopBorder(int x, int y)
        {
            return Near(y, Top) && x >= Left - BorderTolerance && x <= Right + BorderTolerance;
        }

        public bool RightBorder(int x, int y)
        {
            return Near(x, Right) && y >= Top - BorderTolerance && y <= Bottom + BorderTolerance;
        }

        public bool BottomBorder(int x, int y)
        {
            return Near(y, Bottom) && x >= Left - BorderTolerance && x <= Right + BorderTolerance;
        }

        private static bool Near(int value, int edge)
        {
            return value >= edge - BorderTolerance && value <= edge + BorderTolerance;
        }
    }
}
