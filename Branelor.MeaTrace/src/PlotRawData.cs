using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Extends the Basic Plot with a continuous data trace,
    /// markers and duration bars.
    /// </summary>
    public class PlotRawData : Plot
    {
        /// <summary>
        /// Created in Initialize rather than in a field initializer; every forwarding property
        /// depends on it being non-null.
        /// </summary>
        private RawDataTraceCreator traceCreator;

        public long SignalTick { get { return traceCreator.Tick; } set { traceCreator.Tick = value; } }
        public long ConversionFactor { get { return traceCreator.ConversionFactor; } set { traceCreator.ConversionFactor = value; } }
        public long AxisXMin { get { return traceCreator.AxisXMin; } set { traceCreator.AxisXMin = value; } }
        public long AxisXSpan { get { return traceCreator.AxisXSpan; } set { traceCreator.AxisXSpan = value; } }
        public double AxisYMin { get { return traceCreator.AxisYMin; } set { traceCreator.AxisYMin = value; } }
        public double AxisYSpan { get { return traceCreator.AxisYSpan; } set { traceCreator.AxisYSpan = value; Invalidate(); } }
        public long ConvertedYMax { get { return traceCreator.ConvertedYMax; } }
        public long ConvertedYMin { get { return traceCreator.ConvertedYMin; } }
        public int Offset { get { return traceCreator.Offset; } set { traceCreator.Offset = value; } }
        public bool UseAntiAliasing { get { return traceCreator.UseAntiAliasing; } set { traceCreator.UseAntiAliasing = value; } }
        /// <summary>
        /// Unlike the overlay plot, CurrentTime can be set here; AddData also overwrites it with
        /// each new block's time stamp.
        /// </summary>
        public long CurrentTime { get { return traceCreator.CurrentTime; } set { traceCreator.CurrentTime= value; } }

        public PlotRawData(int id): base(id)
        {
            Initialize();
        }

        /// <summary>Set markers at given times stamps. Make sure that the timestamps which are handed in are 
        /// the time stamps of the first sample on the corresponding pixel.</summary>
        /// <param name="timeStamp">Time stamp to mark</param>
        public void NewMarker(long timeStamp)
        {
            traceCreator.NewMarker(timeStamp);
        }

        /// <summary>Set duration bars for the given time segments. Make sure that the time stamps of from 
        /// and to point to the first sample on the corresponding end pixels.</summary>
        /// <param name="from">Start of time segment</param>
        /// <param name="to">End of time segment</param>
        public void NewDuration(long from, long to)
        {
            traceCreator.NewDuration(from, to);
        }

        /// <summary>Initialize the display with sample data.</summary>
        public void UpdateDisplay()
        {
            traceCreator.UpdateDisplay();
            Invalidate();
        }

        private void Initialize()
        {
            traceCreator = new RawDataTraceCreator();
            // The size at construction is usually zero; the real size arrives later through
            // OnSizeChanged.
            traceCreator.SetSize(Width, Height);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            traceCreator.SetSize(Width, Height);
            base.OnSizeChanged(e);
        }

        public override string ToString()
        {
            return "Basic Data Entry Form";
        }

        public void SetTrace(Color color, int width)
        {
            traceCreator.SetTrace(color, width);
        }
        
        public void SetMarkerColor(Color color)
        {
            traceCreator.SetMarkerColor(color);
        }
        
        /// <summary>Clear all data but keep the settings.</summary>
        public void Clear()
        {
            traceCreator.Clear();
            Invalidate();
        }

        /// <summary>Just clear data to reposition after the display width has been changed.</summary>
        public void ClearMarker()
        {
            traceCreator.ClearMarker();
            Invalidate();
        }

        /// <summary>Extract display data.</summary>
        /// <param name="data">List of sample values</param>
        /// <param name="timeStamp">Timestamp of first sample.</param>
        public void ExtractDisplayData<T>(T[] data, long timeStamp) where T : struct
        {
            if (IsDisposed)
            {
                return;
            }
            // Invalidate comes after AddData, which has already rebuilt the pixel trace through
            // ScaleY.
            traceCreator.AddData(data, timeStamp);
            Invalidate();
        }

        /// <summary>Extracts converted (in percent) display data.
        /// Use only with exactly same sizes for display window (same time and width, same panels).</summary>
        /// <param name="data">List of sample values</param>
        /// <param name="timeStamp">Timestamp of first sample.</param>
        public void ExtractConvertedDisplayData<T>(T[] data, long timeStamp) where T : struct
        {
            if (IsDisposed)
            {
                return;
            }
            traceCreator.AddConvertedData(data, timeStamp);
            Invalidate();
        }

        /// <summary>Main paint method.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The creator draws after the base, so the trace covers the label where they overlap.
            traceCreator.PaintToGraphics(e.Graphics);
        }
    }
}
