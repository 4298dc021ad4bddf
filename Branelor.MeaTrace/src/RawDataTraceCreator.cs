using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// This class creates the trace.
    /// </summary>
    public class RawDataTraceCreator : TraceCreator
    {
        /// <summary>
        /// Starts as red until SetMarkerColor is called; markers and duration bars both use this
        /// color.
        /// </summary>
        private Color brushColor = Color.Red;
        private System.Collections.Generic.List<PlotPoint> yData;
        private System.Collections.Generic.List<Point> trace;
        private System.Collections.Generic.SortedSet<long> marker;
        private System.Collections.Generic.List<int> markerPixel;
        private System.Collections.Generic.Dictionary<long, long> durations;
        private System.Collections.Generic.List<Point> durationPixel;

        public RawDataTraceCreator() : base()
        {
            yData = new List<PlotPoint>();
            trace = new List<Point>();
            marker = new SortedSet<long>();
            markerPixel = new List<int>();
            durations = new Dictionary<long, long>();
            durationPixel = new List<Point>();
            Offset = 0;
        }

        /// <summary> Extract display trace form samples.</summary>
        /// <param name="data">One list of samples of arbitrary type.</param>
        public void AddData<T>(T[] data, long timeStamp) where T : struct
        {
            // With no drawable width, incoming samples are dropped and sampleCounter does not
            // advance.
            if (width - Offset <= 0) return;
            lock (traceLock)
            {
                currentTime = timeStamp;
                // Maximum number of data points to show
                int nPoints = (int)(AxisXSpan / Tick / samplesPerPixel);
                // Process all new samples
                foreach (T sample in data)
                {
                    sampleCounter += 1;
                    long value = Convert.ToInt64(sample);
                    if (value > currentYMax)
                    {
                        currentYMax = value;
                    }
                    if (value < currentYMin)
                    {
                        currentYMin = value;
                    }
                    // Each column keeps the minimum and maximum of samplesPerPixel samples, so
                    // spikes narrower than one pixel stay visible. A partial group carries over
                    // into the next call.
                    if (sampleCounter >= samplesPerPixel)
                    {
                        sampleCounter = 0;
                        // The time stamp is the time of the last sample in the group, and the
                        // conversion factor is applied to the min and max here, once.
                        yData.Add(new PlotPoint(currentTime, currentYMin * ConversionFactor, currentYMax * ConversionFactor));
                        currentYMax = long.MinValue;
                        currentYMin = long.MaxValue;
                        // Only the newest nPoints columns are kept, so the trace scrolls from
                        // right to left.
                        if (yData.Count > nPoints)
                        {
                            yData.RemoveRange(0, yData.Count - nPoints);
                        }
                    }
                    currentTime += Tick;
                }
            }
            ScaleY();
        }

        /// <summary> Extract display trace form converted samples.</summary>
        /// <remarks>Does not use the ConversionFactor.</remarks>
        /// <param name="data">One list of samples of arbitrary type.</param>
        public void AddConvertedData<T>(T[] data, long timeStamp) where T : struct
        {
            // This check uses == 0, so a negative width, which AddData rejects, is let through
            // here.
            if (width - Offset == 0) return;
            lock (traceLock)
            {
                currentTime = timeStamp;
                // Maximum number of data points to show
                int nPoints = (int)(AxisXSpan / Tick / samplesPerPixel);
                // Process all new samples
                foreach (T sample in data)
                {
                    sampleCounter += 1;
                    long value = Convert.ToInt64(sample);
                    if (value > currentYMax)
                    {
                        currentYMax = value;
                    }
                    if (value < currentYMin)
                    {
                        currentYMin = value;
                    }
                    if (sampleCounter >= samplesPerPixel)
                    {
                        sampleCounter = 0;
                        // The values are stored without ConversionFactor because they are already
                        // converted.
                        yData.Add(new PlotPoint(currentTime, currentYMin, currentYMax));
                        currentYMax = Int64.MinValue;
                        currentYMin = Int64.MaxValue;
                        if (yData.Count > nPoints)
                        {
                            yData.RemoveRange(0, yData.Count - nPoints);
                        }
                    }
                    currentTime += Tick;
                }
            }
            ScaleY();
        } 

        /// <summary>Sets the color used for markers and duration bars.</summary>
        /// <param name="color">Marker color.</param>
        public void SetMarkerColor(Color color)
        {
            lock (traceLock)
            {
                brushColor = color;
            }
        }
        /// <summary>Clear the saved sample data.</summary>
        protected override void ClearContent()
        {
            lock (traceLock)
            {
                yData.Clear();
                marker.Clear();
                durations.Clear();
                markerPixel.Clear();
                durationPixel.Clear();
            }
        }

        /// <summary>Resets all data.</summary>
        public new void Clear()
        {
            lock (traceLock)
            {
                // Raw data
                yData.Clear();
                trace.Clear();
                marker.Clear();
                markerPixel.Clear();
                durations.Clear();
                durationPixel.Clear();
                sampleCounter = 0;
            }
            // Internal values
            currentYMax = int.MinValue;
            currentYMin = int.MaxValue;
        }

        ///<summary>Clear marker and duration data after width of display has been changed.</summary>
        public void ClearMarker()
        {
            lock (traceLock)
            {
                // Raw data
                marker.Clear();
                markerPixel.Clear();
                durations.Clear();
                durationPixel.Clear();
            }
        }

        /// <summary>Paints the content to the surface of the controls.</summary>
        public void PaintToGraphics(Graphics g)
        {
            if (UseAntiAliasing)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }
            lock (traceLock)
            {
                using (Pen p = new Pen(penColor, penWidth))
                {
                    using (SolidBrush b = new SolidBrush(brushColor))
                    {
                        // Show trace
                        if (trace.Count > 1)
                        {
                            // DrawLines needs at least two points, and each column adds two
                            // points, so a single column is enough to draw.
                            g.DrawLines(p, trace.ToArray());
                        }

                        // Show markers
                        foreach (int pixel in markerPixel)
                        {
                            // A marker is a 3 pixel wide bar, 6 pixels tall, at the bottom edge of
                            // the plot.
                            g.FillPolygon(b, new Point[] {   new Point(pixel - 1, height - 1),
                                                    new Point(pixel - 1, height - 7),
                                                    new Point(pixel + 1, height - 7),
                                                    new Point(pixel + 1, height - 1)});
                        }
                        // Show duration
                        foreach (Point segment in durationPixel)
                        {
                            // A duration is a 2 pixel tall bar at 10 to 12 pixels above the
                            // bottom, from start pixel X to end pixel Y.
                            g.FillPolygon(b, new Point[] {  new Point(segment.X, height - 10),
                                                    new Point(segment.X, height - 12),
                                                    new Point(segment.Y, height - 12),
                                                    new Point(segment.Y, height - 10)});
                        }
                    }
                }
            }
        }

        /// <summary>Sets a new position marker.</summary>
        /// <param name="timeStamp">Time to mark.</param>
        public void NewMarker(long timeStamp)
        {
            lock (traceLock)
            {
                // The SortedSet keeps markers in time order and ignores duplicate time stamps,
                // which ExtractMarkerPixel relies on for its single forward scan.
                marker.Add(timeStamp);
            }
        }

        /// <summary>Defines a time period to be marked on the display.</summary>
        /// <param name="from">Start of segment.</param>
        /// <param name="to">End of segment</param>
        public void NewDuration(long from, long to)
        {
            lock (traceLock)
            {
                // Only one duration is kept per start time; a second call with the same start
                // replaces the end.
                durations[from] = to;
            }
        }

        /// <summary>
        /// Creates new data for display. 
        /// The given data is created from the recording data.
        /// This method ensures that only one thread per instance executes at any time.
        /// </summary>
        protected override void ScaleY()
        {
            lock (traceLock)
            {
                int x = Offset;
                // Columns are placed pixelIncrement pixels apart, starting at Offset.
                int pixelIncrement = GetPixelsPerSample();
                trace.Clear();
                convertedYMin = long.MaxValue;
                convertedYMax = long.MinValue;
                if (yData.Count > 0)
                {
                    // Create trace.
                    foreach (PlotPoint p in yData)
                    {
                        int y1 = PointToPixel(p.Min);
                        int y2 = PointToPixel(p.Max);
                        // Two points at the same x draw a vertical min to max stroke for each
                        // column.
                        trace.Add(new Point(x, y1));
                        trace.Add(new Point(x, y2));
                        x += pixelIncrement;
                        // Save actual min and max values
                        convertedYMin = Math.Min((long)p.Min, convertedYMin);
                        convertedYMax = Math.Max((long)p.Max, convertedYMax);
                    }
                }
                // Add markers
                if (marker.Count > 0 && yData.Count > 0)
                {
                    ExtractMarkerPixel(pixelIncrement);
                }
                // Add durations
                if (durations.Count > 0 && yData.Count > 0)
                {
                    RemoveUnusedDurations();
                }
                // This runs even with no data, and in that case each duration spans 0 to 0.
                ExtractDurationPixels(pixelIncrement);
            }
        }

        private void ExtractMarkerPixel(int pixelIncrement)
        {
            markerPixel.Clear();
            // Remove timestamps from start of display buffer
            marker.RemoveWhere((x) => x <= yData[0].Timestamp - samplesPerPixel * Tick);
            int pos = 0;
            foreach (long ts in marker)
            {
                // pos is not reset between markers; because the markers are sorted, the search
                // only moves forward, so the whole scan is linear.
                for (; pos < yData.Count; pos++)
                {
                    if (yData[pos].Timestamp > ts)
                    {
                        // A marker goes on the first column with a later time stamp, placed as the
                        // trace points are, from Offset.
                        markerPixel.Add(Offset + pos * pixelIncrement);
                        break;
                    }
                }
            }
        }

        private void ExtractDurationPixels(int pixelIncrement)
        {
            foreach (KeyValuePair<long, long> segment in durations)
            {
                if (yData.Count > 0)
                {
                    if (segment.Key > yData[yData.Count - 1].Timestamp)
                    {
                        // Start beyond last shown time stamp
                        continue;
                    }
                }

                // By default the bar covers the whole visible range: it starts at column 0 if the
                // start is earlier than the data, and runs to Count if no end is found.
                Point visible = new Point(0, yData.Count);
                // Search for start
                for (int pos = 0; pos < yData.Count; ++pos)
                {
                    if (yData[pos].Timestamp >= segment.Key)
                    {
                        visible.X = pos;
                        break;
                    }
                }
                // Search for end
                for (int pos = visible.X; pos < yData.Count; ++pos)
                {
                    if (yData[pos].Timestamp >= segment.Value)
                    {
                        // The bar ends on the first column at or after the end time.
                        visible.Y = pos;
                        break;
                    }
                }
                // Placed as the markers are: Offset plus column index times pixelIncrement.
                durationPixel.Add(new Point(Offset + visible.X * pixelIncrement, Offset + visible.Y * pixelIncrement));
            }
        }

        private void RemoveUnusedDurations()
        {
            durationPixel.Clear();
            List<long> obsoleteSegments = new List<long>();
            // Remove non intersecting durations
            foreach (KeyValuePair<long, long> segment in durations)
            {
                // A duration that ended before the first visible column is removed from the
                // dictionary, not just hidden.
                if (segment.Value <= yData[0].Timestamp - samplesPerPixel * Tick)
                {
                    obsoleteSegments.Add(segment.Key);
                }
            }
            // Keys are collected first because a Dictionary cannot be modified while it is being
            // enumerated.
            foreach (long ts in obsoleteSegments)
            {
                durations.Remove(ts);
            }
        }
    }
}
