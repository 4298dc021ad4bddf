namespace Branelor.DataStream
{
    /// <summary>
    /// A rectangle of sensors on the chip grid (1-based; x = column, y = row); all four bounds are inclusive.
    /// </summary>
    public class Frame
    {
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public int Width { get { return Right - Left + 1; } }
        public int Height { get { return Bottom - Top + 1; } }

        public Frame()
        {
        }

        public Frame(Frame source)
        {
            Left = source.Left;
            Top = source.Top;
            Right = source.Right;
            Bottom = source.Bottom;
        }

        public Frame(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// True when the region lies wholly inside this frame.
        /// </summary>
        public bool Containes(Frame region)
        {
            return Containes(region.Left, region.Top) && Containes(region.Right, region.Bottom);
        }

        /// <summary>
        /// True when the sensor (x, y) lies inside this frame.
        /// </summary>
        public bool Containes(int x, int y)
        {
            return x >= Left && x <= Right && y >= Top && y <= Bottom;
        }
    }

    /// <summary>
    /// One sensor position on the chip grid.
    /// </summary>
    public struct Location
    {
        public int X;
        public int Y;

        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
