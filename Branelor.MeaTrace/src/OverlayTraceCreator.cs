/*
 * Turns cutouts of samples into overlaid traces that are centred in the plot and expire after a
 * buffer time. AddCutout and AddCutoutList bin each cutout's samples into min/max plot points and
 * queue them with their timestamp. ScaleY then rebuilds the pixel-space traces from every queued
 * cutout, and PaintToGraphics draws them. The queue, the traces, the bin counter and the running
 * min/max are all shared. Queue and traces are read and written under traceLock; the counter and
 * running min/max are changed inside it except in Clear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace Branelor.MeaTrace
{

    /// <summary>
    /// Draws traces of overlayed plots using a fixed time grid.
    /// </summary>
    public class OverlayTraceCreator : TraceCreator 
    {
        /// <summary>
        /// Cutouts whose timestamp is more than this far behind the newest time are dropped, both
        /// when a cutout is added and in SetCurrentTime.
        /// </summary>
        public long OverlayBufferTime { get; set; }

        public bool DisplaySampleCount { get; set; }


        /// <summary>
        /// Holds all overlays ever added.
        /// </summary>
        Queue<CutoutInfo> yData;

        /// <summary>
        /// Contains all overlays in displayed form.
        /// </summary>
        List<TraceInfo> traces;

        /// <summary>
        /// Returns the number of overlay traces.
        /// </summary>
        public int NumTraces
        {
            // Counts queued cutouts, not drawn traces; the two can differ until ScaleY runs.
            get { return yData.Count; }
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public OverlayTraceCreator()
            : base()
        {
            yData = new Queue<CutoutInfo>();
            traces = new List<TraceInfo>();
        }

        /// <summary>
        /// Clears all overlays, but keeps the number of samples.
        /// </summary>
        protected override void ClearContent()
        {
            // Only the queue is emptied; the pixel traces and a partly filled bin in sampleCounter
            // stay until ScaleY or Clear runs.
            lock (traceLock)
            {
                yData.Clear();
            }
        }

        /// <summary>
        /// Clears all content.
        /// </summary>
        public void Clear()
        {
            lock (traceLock)
            {
                yData.Clear();
                traces.Clear();
                // Resetting the counter makes the next cutout start a fresh min/max bin instead of
                // finishing a leftover one.
                sampleCounter = 0;
            }
            currentYMax = Int32.MinValue;
            currentYMin = Int32.MaxValue;
        }


        /// <summary>
        /// Updates the time of all overlays.
        /// </summary>
        /// <param name="timeStamp">Actual time of the first chart.</param>
        public void SetCurrentTime(long timeStamp)
        {
            // An unchanged time skips pruning, and ScaleY runs only when a cutout was actually
            // removed.
            if (CurrentTime != timeStamp)
            {
                currentTime = timeStamp;
                lock (traceLock)
                {
                    int count = yData.Count;
                    // Pruning stops at the first cutout still inside the window, so it relies on
                    // cutouts being queued oldest first. Example: with a buffer of 1000000 and a
                    // current time of 2500000, a cutout at 1400000 is 1100000 old and is removed.
                    while (yData.Count > 0 && (CurrentTime - yData.Peek().Timestamp) > OverlayBufferTime)
                        yData.Dequeue();
                    if (yData.Count != count)
                        ScaleY();
                }
            }
        }

        /// <summary>
        /// Adds a list of cutouts as overlays.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        /// <param name="color"></param>
        /// <param name="convertData"></param>
        public void AddCutoutList<T>(IEnumerable<T[]> data, long timeStamp, Color? color, bool convertData) where T : struct
        {
            foreach (T[] cutout in data)
                AddCutoutInternal(cutout, timeStamp, color ?? penColor, convertData);
            // The traces are rebuilt once for the whole list rather than once per cutout.
            ScaleY();
        }

        /// <summary>
        /// Adds a cutout as an overlay.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        /// <param name="color"></param>
        /// <param name="convertData"></param>
        public void AddCutout<T>(T[] data, long timeStamp, Color? color, bool convertData) where T : struct
        {
            // A null color falls back to penColor.
            AddCutoutInternal(data, timeStamp, color ?? penColor, convertData);
            ScaleY();
        }

        /// <summary>
        /// Adds a cutout as an overlay.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        /// <param name="color"></param>
        private void AddCutoutInternal<T>(T[] data, long timeStamp, Color color, bool convertData) where T : struct
        {
            lock (traceLock)
            {
                // currentTime becomes the time of each bin and grows by Tick per sample, while
                // timeStamp stays the cutout's key for expiry.
                currentTime = timeStamp;
                List<PlotPoint> points = new List<PlotPoint>();
                foreach (T sample in data)
                {
                    // sampleCounter and the running min/max carry across cutouts. With
                    // samplesPerPixel = 3 and 10 samples, three points are made and one sample
                    // stays in the open bin for the next cutout.
                    sampleCounter++;
                    long value = Convert.ToInt64(sample);
                    if (value > currentYMax)
                        currentYMax = value;
                    if (value < currentYMin)
                        currentYMin = value;
                    if (sampleCounter >= samplesPerPixel)
                    {
                        sampleCounter = 0;

						if(convertData)
						{
							currentYMin = currentYMin * ConversionFactor;
							currentYMax = currentYMax * ConversionFactor;
						}

                        points.Add(new PlotPoint(CurrentTime, currentYMin, currentYMax));
                        // Resetting to the opposite extremes lets the next sample set both min and
                        // max.
                        currentYMax = Int64.MinValue;
                        currentYMin = Int64.MaxValue;
                    }
                    currentTime += Tick;
                }
                // A cutout too short to close a bin is not queued.
                if (points.Count > 0)
                    yData.Enqueue(new CutoutInfo(timeStamp, points, color));
                while (yData.Count > 0 && (timeStamp - yData.Peek().Timestamp) > OverlayBufferTime)
                    yData.Dequeue();


            }

        }



        /// <summary>
        /// The area in pixels, reserved for an overlay of a certain length.
        /// </summary>
        /// <param name="numSamples"></param>
        /// <returns></returns>
        public Rectangle GetDrawArea(int numSamples)
        {
            // n points span n - 1 steps, and the area is centred in the width left after Offset.
            // Example: width 800, Offset 50, step 1, 101 points gives width 100, left (800 - 50 -
            // 100) / 2 = 325, and x = 375.
            int width = (int)((double)(samplesPerPixel > 1? 1: GetPixelsPerSample()) * (double)(numSamples -1));
            int left = (this.width - Offset - width)/2;
            return new Rectangle(Offset+left, 0, width, this.height);
        }

        /// <summary>
        /// Adds all traces of the overlays in pixel space.
        /// </summary>
        protected override void ScaleY()
        {
            lock (traceLock)
            {
                traces.Clear();
                convertedYMin = Int64.MaxValue;
                convertedYMax = Int64.MinValue;
                if (yData.Count > 0)
                {
                    foreach (CutoutInfo cutout in yData)
                    {
                        if (cutout.YData.Count == 0)
                            continue;
                        List<Point> points = new List<Point>();
                        // When several samples share a pixel, each point moves one pixel;
                        // otherwise each point moves by the pixels per sample.
                        int pixelIncrement = samplesPerPixel > 1? 1: GetPixelsPerSample();
                        Rectangle area = GetDrawArea(cutout.YData.Count);

                        int x = area.Left;
                        if (cutout.YData.Count > 0)
                        {
                            foreach (PlotPoint point in cutout.YData)
                            {
                                // Min and max at the same x draw a vertical stroke, and the
                                // polyline links consecutive strokes.
                                int y1 = PointToPixel(point.Min);
                                int y2 = PointToPixel(point.Max);
                                points.Add(new Point(x, y1));
                                points.Add(new Point(x, y2));
                                x += pixelIncrement;
                                // The converted extremes are recomputed from every queued point on
                                // each rebuild.
                                convertedYMin = Math.Min((long)point.Min, convertedYMin);
                                convertedYMax = Math.Max((long)point.Max, convertedYMax);
                            }
                        }
                        if (points.Count > 0)
                            traces.Add(new TraceInfo(points.ToArray(), cutout.Color));
                    }
                }
            }




        }




        public void PaintToGraphics(Graphics g)
        {
            if (this.UseAntiAliasing)
                g.SmoothingMode = SmoothingMode.AntiAlias;
            lock (traceLock)
            {
                foreach (TraceInfo toDraw in traces)
                {
                    using (Pen pen = new Pen(toDraw.Color, (float)penWidth))
                    {
                        // DrawLines needs at least two points, so a trace with only one point is
                        // skipped.
                        if (toDraw.Points.Length > 1)
                            g.DrawLines(pen, toDraw.Points);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one cutout's binned min/max points before pixel conversion, with the add time used
        /// for expiry.
        /// </summary>
        class CutoutInfo
        {
            public CutoutInfo(long timestamp, List<PlotPoint> yData, Color color)
            {
                Timestamp = timestamp;
                YData = yData;
                Color = color;
            }

            public long Timestamp { get; }
            public List<PlotPoint> YData { get; }
            public Color Color { get; }
        }

        /// <summary>
        /// A finished pixel-space polyline and its color, as drawn by PaintToGraphics.
        /// </summary>
        class TraceInfo
        {
            public TraceInfo(Point[] points, Color color)
            {
                Points = points;
                Color = color;
            }

            public Point[] Points { get; }
            public Color Color { get; }
        }
    }


}
