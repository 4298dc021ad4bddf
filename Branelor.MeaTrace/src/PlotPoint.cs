/*
 * Holds one display column: its timestamp plus the lowest and highest sample values gathered.
 */
namespace Branelor.MeaTrace
{
    struct PlotPoint
    {
        public PlotPoint(long timestamp, double min, double max)
        {
            Timestamp = timestamp;
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
        public long Timestamp { get; }
    }
}
